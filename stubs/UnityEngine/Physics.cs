// Stand-in of the Unity engine's physics queries (Physics, RaycastHit, Collision) and LayerMask. The stand-in scene has
// no physics world: every ray hits nothing.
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
        public static bool Raycast(Ray ray, out RaycastHit hit) { hit = new RaycastHit(); return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance) { hit = new RaycastHit(); return false; }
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
