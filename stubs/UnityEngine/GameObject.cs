// Stand-in of the Unity engine's GameObject: name, tag, layer, its components (Transform first), activeSelf /
// activeInHierarchy with SetActive driving OnEnable/OnDisable, AddComponent / GetComponent(s) (also in children and
// parents), GameObject.Find, SendMessage. A placeholder object (from a blank
// prefab or scene) grows on demand: GetComponent of a missing concrete component adds it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's GameObject, keeping its Transform first in the component list and handing
    /// component creation, activation, messages and lookups by name to EngineHost.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal readonly Transform m_Transform;
        internal bool m_ActiveSelf = true, m_Placeholder, m_InScene, m_DontDestroy;
        internal string m_Tag = "Untagged";
        internal int m_Layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { EngineHost.Register(this); }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool unused)
        {
            m_Name = name ?? "";
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (!m_InScene || was == now) return;
            if (now) EngineHost.Activate(this); else EngineHost.Deactivate(this);
        }

        /// <summary>
        /// Any string is stored as the tag in this stub, unlike Unity, which throws when the tag is
        /// not defined.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }
        public int layer { get { return m_Layer; } set { m_Layer = value; } }
        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType) { return EngineHost.AddComponent(this, componentType); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            // A placeholder adds a missing growable component here instead of returning null,
            // unlike Unity's GetComponent, which never adds one.
            return m_Placeholder && EngineHost.CanGrow(type) ? AddComponent(type) : null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components) if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            Type t = m_Placeholder ? EngineHost.FindType(type) : null;
            return t != null && EngineHost.CanGrow(t) ? AddComponent(t) : null;
        }
        public T[] GetComponents<T>() { return m_Components.Where(c => !c.m_Destroyed && c is T).Cast<T>().ToArray(); }

        // a placeholder grows the missing component on itself
        public T GetComponentInChildren<T>()
        {
            Component c = Collect(typeof(T), false, true).FirstOrDefault();
            if ((object)c == null && m_Placeholder && EngineHost.CanGrow(typeof(T))) c = AddComponent(typeof(T));
            return (T)(object)c;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Collect(typeof(T), includeInactive, false).Cast<T>().ToArray(); }

        IEnumerable<Component> Collect(Type type, bool includeInactive, bool first)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (Component c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) { yield return c; if (first) yield break; }
            foreach (Transform child in m_Transform.m_Children.ToArray())
                if (includeInactive || child.m_GameObject.m_ActiveSelf)
                    foreach (Component c in child.m_GameObject.Collect(type, includeInactive, first)) yield return c;
        }

        public T GetComponentInParent<T>()
        {
            // Inactive objects up the chain are searched too in this stub, unlike Unity, which by
            // default skips components on inactive objects.
            for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
                foreach (Component c in t.m_GameObject.m_Components) if (!c.m_Destroyed && c is T) return (T)(object)c;
            return default(T);
        }

        // ---- shortcut properties (Unity 4) ----
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }

        // ---- messages ----
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!EngineHost.Message(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- find ----
        public static GameObject Find(string name) { return EngineHost.FindGameObject(name); }
    }
}
