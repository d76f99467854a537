// Stand-in for Unity's UnityEngine.Collider kinds: each has world bounds that Physics.Raycast tests; there is no simulation.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;

        // Axis-aligned world bounds; a bare collider is a point at its position.
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds { get { return Renderer.ToWorld(transform, new Bounds(center, size)); } }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        // The shared mesh's bounds, or a unit box without a mesh.
        public override Bounds bounds
        {
            get { return Renderer.ToWorld(transform, sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one)); }
        }
    }
}
