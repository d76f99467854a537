// Stand-in for Unity's UnityEngine.Physics queries, RaycastHit and LayerMask: rays against the enabled colliders' world bounds.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (RaycastHit h in Hits(ray.origin, ray.direction, maxDistance, layerMask))
            {
                if (!found || h.distance < hitInfo.distance) { hitInfo = h; found = true; }
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
        {
            Vector3 d = end - start;
            return Raycast(new Ray(start, d), out hitInfo, d.magnitude, layerMask);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Hits(ray.origin, ray.direction, maxDistance, layerMask).ToArray();
        }

        // Every enabled collider on an active object, in the mask, that the ray enters within maxDistance.
        static List<RaycastHit> Hits(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            if (direction == Vector3.zero) { return hits; }
            Vector3 dir = direction.normalized;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) { continue; }
                float distance;
                Vector3 normal;
                // Every collider is tested as its axis-aligned world bounds, so a rotated box or a
                // mesh is hit wherever its bounding box is; Unity tests the collider's own shape.
                if (Enter(c.bounds, origin, dir, out distance, out normal) && distance <= maxDistance)
                {
                    hits.Add(new RaycastHit(c, origin + dir * distance, normal, distance));
                }
            }
            return hits;
        }

        // Slab test: where the ray enters the box from outside, and the face's normal.
        static bool Enter(Bounds b, Vector3 o, Vector3 d, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            Vector3 min = b.min, max = b.max;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = o[axis], da = d[axis];
                if (Mathf.Abs(da) < 1e-8f)
                {
                    if (oa < min[axis] || oa > max[axis]) { return false; }
                    continue;
                }
                float t1 = (min[axis] - oa) / da, t2 = (max[axis] - oa) / da;
                Vector3 n = Vector3.zero;
                n[axis] = -Mathf.Sign(da);
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tNear) { tNear = t1; normal = n; }
                if (t2 < tFar) { tFar = t2; }
                if (tNear > tFar) { return false; }
            }
            if (tNear < 0f) { return false; }
            distance = tNear;
            return true;
        }
    }

    public struct RaycastHit
    {
        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Collider collider { get; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public struct LayerMask
    {
        // Unity's built-in layers and, at free indices, the layer names the game uses.
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Enemies", "Floor", "Shield", "Knife", "Popups", "NGUI 3D UI", "MenuBackground part I"
        };

        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }

        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }

        /// <summary>
        /// Names come from the fixed table above, not from the project's layer settings as in
        /// Unity, so a layer missing from that table gives -1 here and adds nothing to GetMask.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            int i = System.Array.IndexOf(names, layerName);
            return string.IsNullOrEmpty(layerName) ? -1 : i;
        }

        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Length ? names[layer] : ""; }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) { mask |= 1 << layer; }
            }
            return mask;
        }
    }
}
