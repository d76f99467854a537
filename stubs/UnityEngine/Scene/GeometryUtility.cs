// Stand-in for Unity's UnityEngine.GeometryUtility and Plane: a camera's view frustum as planes and the box test against them.
namespace UnityEngine
{
    public struct Plane
    {
        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        public Plane(Vector3 a, Vector3 b, Vector3 c) : this(Vector3.Cross(b - a, c - a), a) { }

        public Vector3 normal { get; set; }
        public float distance { get; set; }

        public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(normal, point) + distance; }
    }

    public static class GeometryUtility
    {
        // Left, right, bottom, top, near, far; normals point into the frustum.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            float n = camera.nearClipPlane, f = camera.farClipPlane;
            Vector3 c = camera.transform.position, fwd = camera.transform.forward;
            Vector3 nbl = camera.ViewportToWorldPoint(new Vector3(0f, 0f, n)), nbr = camera.ViewportToWorldPoint(new Vector3(1f, 0f, n));
            Vector3 ntl = camera.ViewportToWorldPoint(new Vector3(0f, 1f, n)), ntr = camera.ViewportToWorldPoint(new Vector3(1f, 1f, n));
            Vector3 fbl = camera.ViewportToWorldPoint(new Vector3(0f, 0f, f)), ftr = camera.ViewportToWorldPoint(new Vector3(1f, 1f, f));
            Vector3 fbr = camera.ViewportToWorldPoint(new Vector3(1f, 0f, f)), ftl = camera.ViewportToWorldPoint(new Vector3(0f, 1f, f));
            return new[]
            {
                new Plane(nbl, ntl, fbl),
                new Plane(nbr, fbr, ntr),
                new Plane(nbl, fbl, nbr),
                new Plane(ntl, ntr, ftl),
                new Plane(fwd, c + fwd * n),
                new Plane(-fwd, c + fwd * f)
            };
        }

        // False when the box lies wholly behind any plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 center = bounds.center, e = bounds.extents;
            foreach (Plane p in planes)
            {
                Vector3 nrm = p.normal;
                float reach = e.x * Mathf.Abs(nrm.x) + e.y * Mathf.Abs(nrm.y) + e.z * Mathf.Abs(nrm.z);
                if (p.GetDistanceToPoint(center) + reach < 0f) { return false; }
            }
            return true;
        }
    }
}
