// Stand-in for UnityEngine.Transform (Unity is not here): parent/children and local/world TRS math;
// enumerates its children.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal List<Transform> m_children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
        public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => m_localRotation = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Multiplies the scales axis by axis and ignores the rotations between levels; Unity
        /// derives lossyScale from the world matrix, so the two differ under a rotated parent with
        /// non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => m_parent == null ? m_localScale : Mul(m_parent.lossyScale, m_localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = m_localPosition + m_localRotation * Mul(m_localScale, p);
            return m_parent == null ? v : m_parent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(m_localRotation) * (v - m_localPosition), m_localScale);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformVector(Vector3 v)
        {
            var w = m_localRotation * Mul(m_localScale, v);
            return m_parent == null ? w : m_parent.TransformVector(w);
        }
        public Vector3 InverseTransformVector(Vector3 v)
        {
            var w = m_parent == null ? v : m_parent.InverseTransformVector(v);
            return Div(Quaternion.Inverse(m_localRotation) * w, m_localScale);
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) => m_localRotation = m_localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 worldPosition)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, Vector3.up);
        }

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_parent)) return;
            for (var p = parent; p != null; p = p.m_parent)
                if (p == this) { Debug.LogError("SetParent: a transform can't be its own ancestor"); return; }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool wasActive = m_gameObject.activeInHierarchy;
            if (m_parent != null) m_parent.m_children.Remove(this);
            else m_gameObject.m_scene?.m_roots.Remove(m_gameObject);
            m_parent = parent;
            if (parent != null)
            {
                parent.m_children.Add(this);
                Lifecycle.SetScene(m_gameObject, parent.m_gameObject.m_scene);
            }
            else m_gameObject.m_scene?.m_roots.Add(m_gameObject);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                m_localScale = parent == null ? ws : Div(ws, parent.lossyScale);
            }
            Lifecycle.OnHierarchyChanged(m_gameObject, wasActive);
        }
        IList Siblings => m_parent != null ? m_parent.m_children : m_gameObject.m_scene?.m_roots;
        object Self => m_parent != null ? this : (object)m_gameObject;
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetSiblingIndex(int index)
        {
            var list = Siblings;
            if (list == null) return;
            list.Remove(Self);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), Self);
        }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.m_children) if (c.m_gameObject.m_name == part) { next = c; break; }
                if ((t = next) == null) return null;
            }
            return t;
        }
        /// <summary>
        /// Iterates a copy taken at the call, so reparenting children inside the loop still visits
        /// each original child once; Unity's enumerator reads the live child list by index.
        /// </summary>
        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
    }

    public class RectTransform : Transform
    {
        internal Vector2 m_sizeDelta = new Vector2(100f, 100f);

        public Vector2 sizeDelta { get => m_sizeDelta; set => m_sizeDelta = value; }
        public Vector2 anchoredPosition
        {
            get => new Vector2(m_localPosition.x, m_localPosition.y);
            // Unity measures anchoredPosition from the anchor reference point; here, with no
            // anchors kept, it is only localPosition's x and y, and z is left as it was.
            set => m_localPosition = new Vector3(value.x, value.y, m_localPosition.z);
        }
        /// <summary>
        /// Unity's rect depends on the pivot and anchors; here the pivot is always the centre and
        /// the size is sizeDelta, so the default (100,100) gives (-50,-50,100,100).
        /// </summary>
        public Rect rect => new Rect(-m_sizeDelta.x * 0.5f, -m_sizeDelta.y * 0.5f, m_sizeDelta.x, m_sizeDelta.y);
    }
}
