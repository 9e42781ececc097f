// Stand-in for UnityEngine renderers (Unity is not here): Renderer, MeshRenderer, SpriteRenderer, LineRenderer and MeshFilter
// keep their data; `material` gives a per-renderer copy as in Unity; bounds come from the mesh and the transform. Nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private MaterialPropertyBlock m_PropertyBlock;
        [System.NonSerialized] private bool[] m_Instanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; SetInstanced(0, false); }
        }

        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); m_Instanced = null; } }

        public Material material
        {
            get { if (m_Materials.Length == 0) return null; Instance(0); return m_Materials[0]; }
            set { sharedMaterial = value; SetInstanced(0, value != null); }
        }

        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Instance(i); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; m_Instanced = new bool[m_Materials.Length]; for (int i = 0; i < m_Instanced.Length; i++) m_Instanced[i] = m_Materials[i] != null; }
        }

        public Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                Mesh mesh = mf != null ? mf.sharedMesh : null;
                // Without a MeshFilter mesh this is a zero-size box at the transform's position,
                // even for a SpriteRenderer or LineRenderer, whose bounds Unity takes from the
                // sprite or the line points.
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds;
                Vector3 min = local.min, max = local.max;
                Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
                // Transforms all eight corners of the mesh's local box; corner i takes max on x, y
                // and z where bits 1, 2 and 4 are set, so rotation and scale widen the world box.
                for (int i = 1; i < 8; i++)
                    world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
                return world;
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { m_PropertyBlock = properties == null ? null : properties.Copy(); }

        private void Instance(int i)
        {
            if (m_Instanced != null && i < m_Instanced.Length && m_Instanced[i]) return;
            if (m_Materials[i] != null)
            {
                Material copy = new Material(m_Materials[i]);
                copy.name = m_Materials[i].name + " (Instance)";
                m_Materials = (Material[])m_Materials.Clone();
                m_Materials[i] = copy;
            }
            SetInstanced(i, true);
        }

        private void SetInstanced(int i, bool value)
        {
            if (m_Instanced == null || m_Instanced.Length != m_Materials.Length) System.Array.Resize(ref m_Instanced, m_Materials.Length);
            m_Instanced[i] = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[2];
        public float startWidth = 1f;
        public float endWidth = 1f;

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_Positions[index] = position;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }
}
