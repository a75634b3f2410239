// Stand-in of the Unity engine's physics queries (Physics, RaycastHit, Collision) and LayerMask. Rays hit the enabled
// box colliders of active objects (the only shape that the game sizes); nothing else is simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray.origin, ray.direction, out hit, float.PositiveInfinity); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance)
        {
            hit = new RaycastHit();
            direction = direction.normalized;
            float best = distance;
            foreach (GameObject go in EngineHost.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (BoxCollider box in go.GetComponents<BoxCollider>())
                {
                    float t;
                    if (box.enabled && Enter(box, origin, direction, out t) && t <= best)
                    {
                        best = t;
                        hit.collider = box;
                        hit.point = origin + direction * t;
                    }
                }
            }
            return hit.collider != null;
        }

        // the distance along the ray where it enters the box (slab test in the box's own space; a flat side still counts)
        static bool Enter(BoxCollider box, Vector3 origin, Vector3 direction, out float t)
        {
            Transform tr = box.transform;
            Vector3 lo = tr.InverseTransformPoint(origin), ld = tr.InverseTransformPoint(origin + direction) - lo;
            Vector3 lmin = box.center - box.size * 0.5f, lmax = box.center + box.size * 0.5f;
            float[] o = { lo.x, lo.y, lo.z }, d = { ld.x, ld.y, ld.z }, min = { lmin.x, lmin.y, lmin.z }, max = { lmax.x, lmax.y, lmax.z };
            float near = 0f, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) { t = 0f; return false; }
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            t = near;
            return near <= far;
        }
    }

    // what OnCollisionEnter receives (never sent here: nothing collides)
    public class Collision
    {
        public Collider collider;
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
    }

    public static class LayerMask
    {
        // the project's tag manager (its named layers) is missing: Unity's built-in layers keep their numbers and
        // every other name gets the next free user layer (8..31), the same for the whole run
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 } };
        static int nextUserLayer = 8;

        public static int NameToLayer(string name)
        {
            if (string.IsNullOrEmpty(name)) return -1;
            lock (layers)
            {
                int l;
                if (layers.TryGetValue(name, out l)) return l;
                if (nextUserLayer > 31) return -1;
                layers[name] = nextUserLayer;
                return nextUserLayer++;
            }
        }
    }
}
