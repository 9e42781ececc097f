// Stand-in for UnityEngine.GameObject (Unity is not here): components, activation, tag/layer, scene,
// Find by path, SendMessage. Lifecycle calls go through StandIn/Lifecycle.cs.
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_components = new List<Component>();
        [NonSerialized] internal Transform m_transform;
        [NonSerialized] internal bool m_activeSelf = true;
        [NonSerialized] internal string m_tag = "Untagged";
        [NonSerialized] internal int m_layer;
        [NonSerialized] internal SceneData m_scene;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Lifecycle.CreationScene) { }
        internal GameObject(string name, SceneData scene)
        {
            m_name = name;
            m_transform = new Transform { m_gameObject = this };
            m_components.Add(m_transform);
            m_scene = scene;
            scene?.m_roots.Add(this);
            Lifecycle.Register(this);
        }

        public GameObject gameObject => this;
        public Transform transform => m_transform;
        public Scene scene => new Scene(m_scene);
        public string tag { get => m_tag; set => m_tag = value; }
        /// <summary>
        /// Any int is kept as the layer in this stub, while Unity accepts only 0 to 31 and reports
        /// an error for other values.
        /// </summary>
        public int layer { get => m_layer; set => m_layer = value; }
        /// <summary>
        /// A tag that is not defined just compares unequal in this stub, while Unity reports the
        /// tag as not defined.
        /// </summary>
        public bool CompareTag(string tag) => m_tag == tag;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }
        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            Lifecycle.OnActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!type.IsInstanceOfType(m_transform)) ReplaceTransform(type);
                return m_transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Cloner.InitSerialized(c);
            c.m_gameObject = this;
            m_components.Add(c);
            Lifecycle.OnComponentAdded(c);
            return c;
        }
        internal void ReplaceTransform(Type type)
        {
            var old = m_transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_gameObject = this;
            t.m_localPosition = old.m_localPosition; t.m_localRotation = old.m_localRotation; t.m_localScale = old.m_localScale;
            t.m_parent = old.m_parent;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = t;
            t.m_children.AddRange(old.m_children);
            foreach (var c in t.m_children) c.m_parent = t;
            m_components[m_components.IndexOf(old)] = t;
            m_transform = t;
            old.m_destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_components) if (c is T t && !c.m_destroyed) return t;
            return default;
        }
        public T[] GetComponents<T>() => m_components.FindAll(c => c is T && !c.m_destroyed).ConvertAll(c => (T)(object)c).ToArray();
        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
            return null;
        }
        public T GetComponentInChildren<T>()
        {
            var list = new List<T>();
            Collect(this, list, true);
            return list.Count > 0 ? list[0] : default;
        }
        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            Collect(this, list, false);
            return list.ToArray();
        }
        static bool Collect<T>(GameObject go, List<T> list, bool firstOnly)
        {
            if (!go.activeInHierarchy) return false;
            foreach (var c in go.m_components)
                if (c is T t && !c.m_destroyed) { list.Add(t); if (firstOnly) return true; }
            foreach (var child in go.m_transform.m_children)
                if (Collect(child.m_gameObject, list, firstOnly) && firstOnly) return true;
            return false;
        }
        public T GetComponentInParent<T>()
        {
            for (var t = m_transform; t != null; t = t.m_parent)
            {
                if (!t.m_gameObject.activeInHierarchy) continue;
                var c = t.m_gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed) received |= Lifecycle.SendMessage(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        public static GameObject Find(string name)
        {
            var parts = name.TrimStart('/').Split('/');
            foreach (var scene in Lifecycle.LoadedScenes)
                foreach (var root in scene.m_roots)
                {
                    if (!root.m_activeSelf) continue;
                    var found = name.Contains('/') ? FindPath(root, parts) : FindAnywhere(root, name);
                    if (found != null) return found;
                }
            return null;
        }
        static GameObject FindPath(GameObject root, string[] parts)
        {
            if (root.m_name != parts[0]) return null;
            var go = root;
            for (int i = 1; i < parts.Length && go != null; i++)
            {
                GameObject next = null;
                foreach (var c in go.m_transform.m_children)
                    if (c.m_gameObject.m_activeSelf && c.m_gameObject.m_name == parts[i]) { next = c.m_gameObject; break; }
                go = next;
            }
            return go;
        }
        static GameObject FindAnywhere(GameObject go, string name)
        {
            if (go.m_name == name) return go;
            foreach (var c in go.m_transform.m_children)
                if (c.m_gameObject.m_activeSelf && FindAnywhere(c.m_gameObject, name) is GameObject f) return f;
            return null;
        }
        /// <summary>
        /// A tag that is not defined finds nothing and gives null in this stub, unlike Unity, which
        /// throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var t in Lifecycle.FindLive(typeof(Transform)))
                if (((Transform)t).m_gameObject.m_tag == tag) return ((Transform)t).m_gameObject;
            return null;
        }
    }
}
