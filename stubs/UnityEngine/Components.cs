// Stand-in of the Unity engine's built-in components that the game uses: Camera (projection math on its transform),
// Animator/Animation (parameters and state held; a missing clip lasts one second), colliders, renderers, particles,
// AudioSource, Light, Cloth, NavMeshAgent. They hold what they are given; nothing is drawn, played or simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f, fieldOfView = 60f, depth;
        const float nearClipPlane = 0.3f;
        public int cullingMask = -1;

        // the enabled cameras of active objects, by depth (as Unity renders them)
        public static Camera[] allCameras
        {
            get
            {
                var live = new List<Camera>();
                foreach (Camera c in FindObjectsOfType<Camera>()) if (c.enabled) live.Add(c);
                live.Sort((a, b) => a.depth.CompareTo(b.depth));
                return live.ToArray();
            }
        }
        // the first enabled camera tagged "MainCamera"
        public static Camera main
        {
            get { foreach (Camera c in allCameras) if (c.gameObject.tag == "MainCamera") return c; return null; }
        }

        // the camera renders the whole screen
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

        // camera space: x right, y up, z forward (the distance in front of the camera); scale is ignored, as Unity
        Vector3 ToCamera(Vector3 p) { return Quaternion.Inverse(transform.rotation) * (p - transform.position); }
        Vector3 FromCamera(Vector3 c) { return transform.position + transform.rotation * c; }
        float HalfHeightAt(float z) { return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = ToCamera(p);
            float hh = HalfHeightAt(c.z), hw = hh * aspect;
            if (hh == 0f) return new Vector3(0.5f, 0.5f, c.z);
            return new Vector3(0.5f + c.x / hw * 0.5f, 0.5f + c.y / hh * 0.5f, c.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float hh = HalfHeightAt(v.z), hw = hh * aspect;
            return FromCamera(new Vector3((v.x - 0.5f) * 2f * hw, (v.y - 0.5f) * 2f * hh, v.z));
        }
        public Vector3 ScreenToViewportPoint(Vector3 s) { return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z); }
        public Vector3 ViewportToScreenPoint(Vector3 v) { return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
        public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
        // from the near plane: along the view direction (orthographic) or away from the camera's position
        public Ray ScreenPointToRay(Vector3 s)
        {
            Vector3 v = ScreenToViewportPoint(s);
            Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return new Ray(near, orthographic ? transform.rotation * Vector3.forward : near - transform.position);
        }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime, length;
    }

    public class Animator : Behaviour
    {
        // the clips are missing art: every state plays a blank clip of this length (seconds)
        const float BlankClipLength = 1f;
        // a list (not a dictionary) so that Instantiate gives the copy its own parameters
        List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
        float stateStart = Time.time;
        public float speed = 1f;

        void Set(string name, object v)
        {
            int i = parameters.FindIndex(p => p.Key == name);
            if (i >= 0) parameters[i] = new KeyValuePair<string, object>(name, v); else parameters.Add(new KeyValuePair<string, object>(name, v));
        }
        public void SetInteger(string name, int v) { Set(name, v); }
        public void SetFloat(string name, float v) { Set(name, v); }
        public void SetBool(string name, bool v) { Set(name, v); }
        public bool GetBool(string name) { int i = parameters.FindIndex(p => p.Key == name); return i >= 0 && parameters[i].Value is bool && (bool)parameters[i].Value; }
        public int GetInteger(string name) { int i = parameters.FindIndex(p => p.Key == name); return i >= 0 && parameters[i].Value is int ? (int)parameters[i].Value : 0; }

        public void Play(string state) { stateStart = Time.time; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            AnimatorStateInfo s = new AnimatorStateInfo();
            s.length = BlankClipLength;
            s.normalizedTime = (Time.time - stateStart) * speed / BlankClipLength;
            return s;
        }
    }

    public class Animation : Behaviour
    {
        // the clip is missing art: there is nothing to play
        public bool Play() { return true; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
    }

    public class SphereCollider : Collider { }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
    }

    public class PolygonCollider2D : Behaviour
    {
        public Vector2[] points = new Vector2[0];
    }

    public class Renderer : Component
    {
        Material[] mMaterials = new Material[0];
        bool[] mOwn = new bool[0];
        public bool enabled = true;

        // as Unity: the first read gives this renderer its own copies of the shared materials
        public Material material
        {
            get { if (mMaterials.Length == 0) { mMaterials = new Material[] { new Material() }; mOwn = new bool[] { true }; } return materials[0]; }
            set { mMaterials = new Material[] { value }; mOwn = new bool[1]; }
        }
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < mMaterials.Length; i++)
                    if (mMaterials[i] != null && !mOwn[i]) { mMaterials[i] = new Material(mMaterials[i]); mOwn[i] = true; }
                return (Material[])mMaterials.Clone();
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class ParticleRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        readonly Vector3[] positions = new Vector3[2];
        Color startColor = Color.white, endColor = Color.white;
        public void SetPosition(int index, Vector3 p) { positions[index] = p; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public class ParticleSystem : Component
    {
        public bool loop = true;
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        public AudioClip clip;
        public float volume = 1f, minDistance = 1f, maxDistance = 500f;

        // no sound is made: a source plays its clip from Play until Stop or Pause
        public bool isPlaying { get { return playing; } }
        public void Play() { playing = clip != null; }
        public void Stop() { playing = false; }
        public void Pause() { playing = false; }
        public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume) { }
    }

    public class Light : Behaviour { }

    public class Cloth : Component
    {
        public Vector3 randomAcceleration;
    }

    public class NavMeshPath
    {
        internal Vector3[] mCorners = new Vector3[0];
        public Vector3[] corners { get { return (Vector3[])mCorners.Clone(); } }
    }

    // no navigation mesh exists here: a path is the straight line from the agent to its destination
    public class NavMeshAgent : Behaviour
    {
        public NavMeshPath path;
        public bool SetDestination(Vector3 target)
        {
            path = new NavMeshPath();
            path.mCorners = new Vector3[] { transform.position, target };
            return true;
        }
    }
}
