// Stand-in for Unity's UnityEngine.Mesh and MeshFilter: vertex data and bounds are kept; nothing is drawn.
namespace UnityEngine
{
    public class Mesh : Object
    {
        [SerializeField] Vector3[] m_Vertices = new Vector3[0];

        public int[] triangles = new int[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Bounds bounds;
        // Stand-in: meshes made at run time are readable, as in Unity; an imported asset may be set otherwise.
        public bool isReadable = true;

        public Mesh() { }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
        }

        public int vertexCount { get { return m_Vertices.Length; } }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) { b.Encapsulate(v); }
            bounds = b;
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            triangles = new int[0];
            normals = new Vector3[0];
            uv = new Vector2[0];
            bounds = new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        bool instanced;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        // As in Unity, reading mesh copies the shared mesh once for this filter alone.
        public Mesh mesh
        {
            get
            {
                if (!instanced && m_Mesh != null)
                {
                    Mesh src = m_Mesh;
                    m_Mesh = new Mesh { name = src.name + " Instance", vertices = src.vertices, triangles = (int[])src.triangles.Clone(),
                        normals = (Vector3[])src.normals.Clone(), uv = (Vector2[])src.uv.Clone(), bounds = src.bounds, isReadable = src.isReadable };
                }
                instanced = true;
                return m_Mesh;
            }
            set { m_Mesh = value; instanced = true; }
        }
    }
}
