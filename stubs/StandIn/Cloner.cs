// Stand-in only, not Unity API: Object.Instantiate's whole-hierarchy copy. Fields by reflection (stand-in types: all but
// [NonSerialized]; game types: Unity-serialized ones); references into the original hierarchy point at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
    internal static class Cloner
    {
        static readonly Assembly s_standIn = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_plain = new Dictionary<Type, bool>();
        const BindingFlags k_fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static Object Instantiate(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Create(so.GetType());
                CopyFields(so, copy, map);
                copy.m_name = so.m_name + "(Clone)";
                return copy;
            }
            var srcRoot = original is GameObject g ? g : ((Component)original).m_gameObject;
            var pairs = new List<(Component, Component)>();
            var root = CloneTree(srcRoot, map, pairs);
            root.m_name = srcRoot.m_name + "(Clone)";
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map);

            var t = root.m_transform;
            bool wasActive = root.activeInHierarchy;
            var scene = parent != null ? parent.m_gameObject.m_scene : Lifecycle.CreationScene;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            else { scene?.m_roots.Add(root); }
            Lifecycle.SetScene(root, scene);
            if (setPose) { t.position = position; t.rotation = rotation; }
            else if (parent == null) { t.m_localPosition = srcRoot.m_transform.position; t.m_localRotation = srcRoot.m_transform.rotation; }
            // While a scene builder is still running, the copy gets no Awake or OnEnable here;
            // BuildScene activates the scene's roots once the build ends. With no scene (asset
            // mode) none run here at all. Unity runs Awake inside Instantiate itself.
            if (root.activeInHierarchy && scene != null && !scene.m_building) Lifecycle.Activate(root);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.m_name, (SceneData)null) { m_activeSelf = src.m_activeSelf, m_tag = src.m_tag, m_layer = src.m_layer };
            map[src] = dst;
            foreach (var c in src.m_components)
            {
                if (c.m_destroyed) continue;
                Component copy;
                if (c is Transform)
                {
                    if (c.GetType() != typeof(Transform)) dst.ReplaceTransform(c.GetType());
                    copy = dst.m_transform;
                }
                else
                {
                    copy = (Component)Create(c.GetType());
                    copy.m_gameObject = dst;
                    dst.m_components.Add(copy);
                }
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.m_transform.m_children)
            {
                var cc = CloneTree(child.m_gameObject, map, pairs);
                cc.m_transform.m_parent = dst.m_transform;
                dst.m_transform.m_children.Add(cc.m_transform);
            }
            return dst;
        }

        static object Create(Type type)
        {
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
        }

        static FieldInfo[] Fields(Type type)
        {
            if (s_fields.TryGetValue(type, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(k_fields))
                {
                    if (f.IsNotSerialized || f.IsLiteral) continue;
                    if (type.IsValueType || t.Assembly == s_standIn) { list.Add(f); continue; }
                    if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !UnitySerializable(f.FieldType)) continue;
                    list.Add(f);
                }
            return s_fields[type] = list.ToArray();
        }

        // Unity's serializer never leaves a serialized string, list, array or [Serializable] class field null.
        internal static void InitSerialized(object o, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Fields(o.GetType()))
            {
                if (f.GetValue(o) != null || f.DeclaringType.Assembly == s_standIn) continue;
                var t = f.FieldType;
                if (t == typeof(string)) f.SetValue(o, "");
                else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract)
                {
                    var v = Create(t);
                    if (!t.IsGenericType) InitSerialized(v, depth + 1);
                    f.SetValue(o, v);
                }
            }
        }

        static bool UnitySerializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && UnitySerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return UnitySerializable(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericType) return false;
            return t.Assembly == s_standIn || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || v is Type || v is MemberInfo) return v;
            if (t.IsValueType)
            {
                if (IsPlain(t)) return v;
                var box = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, box, map);
                return box;
            }
            // A [Serializable] object that is reached twice in the copied fields becomes one
            // shared copy, because the map is checked here and filled below. Unity's serializer
            // without [SerializeReference] gives each field its own separate copy.
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = r;
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map), i);
                return r;
            }
            if (t.IsGenericType && v is IList list && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                map[v] = r;
                foreach (var e in list) r.Add(CopyValue(e, map));
                return r;
            }
            if (t.IsGenericType && v is IDictionary dict && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var r = (IDictionary)Activator.CreateInstance(t);
                map[v] = r;
                foreach (DictionaryEntry e in dict) r[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                return r;
            }
            if (!t.IsDefined(typeof(SerializableAttribute), false)) return v;
            var copy = Create(t);
            map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }

        static bool IsPlain(Type t)
        {
            if (s_plain.TryGetValue(t, out var p)) return p;
            s_plain[t] = true;
            p = true;
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!(f.FieldType.IsPrimitive || f.FieldType.IsEnum || (f.FieldType.IsValueType && IsPlain(f.FieldType)))) { p = false; break; }
            return s_plain[t] = p;
        }
    }
}
