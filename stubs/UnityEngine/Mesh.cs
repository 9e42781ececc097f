// Stand-in for UnityEngine.Mesh (Unity is not here): keeps vertex data (copies in and out, as Unity) and its bounds.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Color[] m_Colors = new Color[0];
        private Vector2[] m_Uv = new Vector2[0];
        private int[] m_Triangles = new int[0];
        private Bounds m_Bounds;

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = Copy(value); RecalculateBounds(); } }
        /// <summary>
        /// This accepts an array of any length. Unity rejects a colors array whose length differs
        /// from the vertex count and logs an error.
        /// </summary>
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = Copy(value); } }
        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                foreach (int i in value ?? new int[0])
                    if (i < 0 || i >= m_Vertices.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
                m_Triangles = Copy(value);
            }
        }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public void MarkDynamic() { }

        public void Clear() { m_Vertices = new Vector3[0]; m_Colors = new Color[0]; m_Uv = new Vector2[0]; m_Triangles = new int[0]; m_Bounds = new Bounds(); }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        private static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
    }
}
