// Stand-in for UnityEngine.Object (Unity is not here): names, fake-null once destroyed,
// Instantiate (whole-hierarchy clone, see StandIn/Cloner.cs), Destroy at end of frame, FindObjectOfType(s).
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        [NonSerialized] internal int m_instanceId = ++s_nextId;
        [NonSerialized] internal string m_name = "";
        [NonSerialized] internal bool m_destroyed;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_name;
        internal virtual void SetName(string value) { m_name = value; }
        public override string ToString() => (object)this != null && !m_destroyed ? $"{name} ({GetType().FullName})" : "null";
        public override int GetHashCode() => m_instanceId;
        /// <summary>
        /// Here Equals returns false for two distinct destroyed objects, although == calls them
        /// equal, unlike Unity, whose Equals also calls them equal because both count as null.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && m_destroyed);

        internal static bool IsAlive(Object o) => (object)o != null && !o.m_destroyed;
        public static implicit operator bool(Object exists) => IsAlive(exists);
        public static bool operator ==(Object x, Object y)
        {
            bool ax = IsAlive(x), ay = IsAlive(y);
            return ax && ay ? ReferenceEquals(x, y) : ax == ay;
        }
        public static bool operator !=(Object x, Object y) => !(x == y);

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, default, default);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true, position, rotation);

        public static void Destroy(Object obj) => Lifecycle.QueueDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Lifecycle.QueueDestroy(obj, t);

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var o in Lifecycle.FindLive(typeof(T), true)) return (T)o;
            return null;
        }
        public static Object FindObjectOfType(Type type)
        {
            foreach (var o in Lifecycle.FindLive(type, true)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in Lifecycle.FindLive(typeof(T))) list.Add((T)o);
            return list.ToArray();
        }
    }
}
