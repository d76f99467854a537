// Stand-in for Unity's UnityEngine.Renderer and its kinds: materials, visibility and bounds are kept and reported; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];
        bool instanced;

        public bool enabled = true;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) { m_Materials = new Material[1]; } m_Materials[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        // As in Unity, reading material copies the shared ones once for this renderer alone.
        public Material material
        {
            get { Instantiate(); return sharedMaterial; }
            set { sharedMaterial = value; instanced = true; }
        }

        public Material[] materials
        {
            get { Instantiate(); return sharedMaterials; }
            set { sharedMaterials = value; instanced = true; }
        }

        // World bounds; a renderer without geometry is a point at its position.
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        void Instantiate()
        {
            if (instanced) { return; }
            for (int i = 0; i < m_Materials.Length; i++)
            {
                if (m_Materials[i] != null) { m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" }; }
            }
            instanced = true;
        }

        // The axis-aligned world box around local bounds under a transform.
        internal static Bounds ToWorld(Transform t, Bounds local)
        {
            Vector3 c = local.center, e = local.extents;
            Bounds b = new Bounds(t.TransformPoint(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            }
            return b;
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                return f != null && f.sharedMesh != null ? ToWorld(transform, f.sharedMesh.bounds) : base.bounds;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] Bounds m_LocalBounds;
        [SerializeField] bool m_HasLocalBounds;

        public Mesh sharedMesh;

        // The mesh's bounds unless set.
        public Bounds localBounds
        {
            get { return m_HasLocalBounds || sharedMesh == null ? m_LocalBounds : sharedMesh.bounds; }
            set { m_LocalBounds = value; m_HasLocalBounds = true; }
        }

        public override Bounds bounds { get { return ToWorld(transform, localBounds); } }
    }

    /// <summary>
    /// Bounds are not overridden, so a sprite renderer reports a zero-size box at its position,
    /// whereas Unity's encloses the sprite.
    /// </summary>
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] List<Vector3> m_Positions = new List<Vector3> { Vector3.zero, Vector3.zero };

        public int positionCount
        {
            get { return m_Positions.Count; }
            set { while (m_Positions.Count < value) { m_Positions.Add(Vector3.zero); } if (m_Positions.Count > value) { m_Positions.RemoveRange(value, m_Positions.Count - value); } }
        }

        public void SetPosition(int index, Vector3 position)
        {
            // An index past the end grows the line here; Unity logs an error instead and leaves
            // the positions as they are.
            if (index >= positionCount) { positionCount = index + 1; }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index) { return m_Positions[index]; }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;

        // Removes the trail points laid so far: there are none kept here.
        public void Clear() { }
    }
}
