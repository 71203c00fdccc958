// Stand-in for the Unity engine's physics queries: colliders are their world bounds (axis-aligned boxes), and
// Raycast/RaycastAll/SphereCast/OverlapSphere test the enabled colliders on active objects, with layer masks.
// No simulation: a Rigidbody only keeps its settings.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        // The layer names the game uses; the first ones are the engine's built-in layers.
        static readonly string[] s_Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "Mech",
        };

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(s_Names, layerName);
        }
        public static string LayerToName(int layer) { return layer >= 0 && layer < s_Names.Length ? s_Names[layer] : ""; }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        /// <summary>
        /// This always gives the hit collider's own transform. Unity gives the transform of the
        /// attached Rigidbody when the collider has one.
        /// </summary>
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> s_All = new List<Collider>();

        public Collider() { s_All.Add(this); }
        internal override void AfterClone() { s_All.Add(this); }
        internal override void OnDestroyInternal()
        {
            base.OnDestroyInternal();
            s_All.Remove(this);
        }

        public bool enabled { get; set; } = true;
        /// <summary>Kept only: queries hit triggers too, as the engine's default does.</summary>
        public bool isTrigger { get; set; }

        /// <summary>A unit box around the object, scaled with it; a BoxCollider uses its own center and size.</summary>
        public virtual Bounds bounds { get { return WorldBounds(transform, Vector3.zero, Vector3.one); } }

        /// <summary>The world axis-aligned box around a local box of the given center and size.</summary>
        internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 size)
        {
            Quaternion r = t.rotation;
            Vector3 s = t.lossyScale;
            Vector3 e = Vector3.Scale(s, size * 0.5f);
            Vector3 x = r * new Vector3(e.x, 0f, 0f), y = r * new Vector3(0f, e.y, 0f), z = r * new Vector3(0f, 0f, e.z);
            Vector3 extents = new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x), Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
            return new Bounds(t.position + r * Vector3.Scale(s, center), extents * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds { get { return WorldBounds(transform, center, size); } }
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public RigidbodyConstraints constraints { get; set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        static IEnumerable<Collider> Candidates(int layerMask)
        {
            foreach (Collider c in Collider.s_All)
            {
                if (c.m_Destroyed || !c.enabled || c.m_GameObject == null || !c.m_GameObject.activeInHierarchy) continue;
                if ((layerMask & (1 << c.m_GameObject.layer)) == 0) continue;
                yield return c;
            }
        }

        /// <summary>Where a ray entering box b from outside meets it (a ray that starts inside does not hit it).</summary>
        static bool Enter(Bounds b, Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            Vector3 mn = b.min, mx = b.max;
            for (int i = 0; i < 3; i++)
            {
                float o = origin[i], d = dir[i];
                if (Mathf.Abs(d) < 1E-9f)
                {
                    if (o < mn[i] || o > mx[i]) return false;
                    continue;
                }
                float t1 = (mn[i] - o) / d, t2 = (mx[i] - o) / d;
                if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0f || tmin > maxDistance) return false;
            distance = tmin;
            Vector3 n = Vector3.zero;
            n[axis] = dir[axis] > 0f ? -1f : 1f;
            normal = n;
            return true;
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return hits;
            foreach (Collider c in Candidates(layerMask))
            {
                Bounds b = c.bounds;
                // The sphere is swept as the collider's box grown by the radius on every side.
                // Near box edges and corners this reports hits earlier, or where Unity's exact
                // sphere sweep would miss.
                if (radius > 0f) b.Expand(radius * 2f);
                if (!Enter(b, origin, dir, maxDistance, out float d, out Vector3 n)) continue;
                hits.Add(new RaycastHit { point = origin + dir * d - n * radius, normal = n, distance = d, collider = c });
            }
            return hits;
        }

        static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            if (hits.Count == 0) return false;
            hitInfo = hits[0];
            foreach (RaycastHit h in hits)
                if (h.distance < hitInfo.distance) hitInfo = h;
            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Nearest(Cast(origin, direction, 0f, maxDistance, layerMask), out hitInfo);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, 0f, maxDistance, layerMask).Count > 0;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, maxDistance, layerMask);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, 0f, maxDistance, layerMask).ToArray();
        }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Nearest(Cast(origin, direction, radius, maxDistance, layerMask), out hitInfo);
        }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Candidates(layerMask))
                if (c.bounds.SqrDistance(position) <= radius * radius) found.Add(c);
            return found.ToArray();
        }
    }
}
