// Stand-in of the Unity player loop and scene: the list of live scene objects and scripts, one frame per RunFrame
// (queued actions, Start, FixedUpdate, Update, Invoke, coroutines, LateUpdate, end-of-frame destroys, time),
// MonoBehaviour messages found by reflection whatever their access modifier, level loading, and the growth of blank
// placeholder objects. Exceptions thrown by anything the engine calls are logged with Debug.LogException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>
        /// Unity's Time.deltaTime follows the real time each frame took. Here RunFrame hands this
        /// fixed step to Time.Advance every frame, so game time moves by one thirtieth of a second
        /// per frame, unless the value is set, however long the frame really took.
        /// </summary>
        public static float FrameTime { get; set; } = 1f / 30f;
        public static string ResourcesRoot { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        static string persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
        public static string PersistentDataPath { get { return persistentDataPath; } set { persistentDataPath = value; PlayerPrefs.Unload(); } }
        public static event Action<MonoBehaviour> ComponentStarting;
        // raised when a blank placeholder prefab is made for a Resources path (the start binds its scripts here)
        public static event Action<string, GameObject> PrefabLoaded;
        internal static void OnPrefabLoaded(string path, GameObject prefab) { if (PrefabLoaded != null) PrefabLoaded(path, prefab); }
        public static bool QuitRequested { get; internal set; }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static List<Action> nextFrame = new List<Action>();
        static bool inFrame;
        static int phase;
        const int PhaseFixed = 0, PhaseUpdate = 1, PhaseEnd = 2;
        static string pendingLevel;
        static AsyncOperation pendingLevelOp;

        class InvokeEntry { public MonoBehaviour mb; public string name; public float due, rate; public int frame; public bool done; }

        public static bool IsPlaceholder(GameObject go) { return go != null && go.m_Placeholder; }
        // the object is known whole (the start lists all its scripts): it stops growing what it is asked for
        public static void Complete(GameObject go) { go.m_Placeholder = false; }
        public static IEnumerable<GameObject> AllObjects() { return objects.Where(g => !g.m_Destroyed).ToArray(); }

        public static void NextFrame(Action a) { lock (objects) nextFrame.Add(a); }
        // the first mouse button, held or not, at a screen point; and a key pressed for the next frame
        public static void Pointer(Vector3 screenPoint, bool held) { Input.mPos = screenPoint; Input.mHeld = held; }
        public static void PressKey(KeyCode key) { Input.mKey = key; }

        public static void Reset()
        {
            foreach (GameObject g in objects.Where(g => !g.m_Destroyed && (object)g.m_Transform.m_Parent == null).ToArray()) DestroyNow(g);
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear();
            lock (objects) nextFrame.Clear();
            pendingLevel = null; pendingLevelOp = null;
            QuitRequested = false;
            Time.Reset();
            Resources.ClearCache();
            Application.ResetLevels();
            PlayerPrefs.Unload();
        }

        internal static void ApplicationQuit()
        {
            // Unlike Unity, nothing closes here and the loop keeps running. OnApplicationQuit goes
            // at once to every awake script that is not destroyed, whether its object is active or
            // not, and the flag is all that is left for the code that drives RunFrame.
            QuitRequested = true;
            foreach (MonoBehaviour mb in LiveBehaviours()) Call(mb, "OnApplicationQuit");
        }
        static MonoBehaviour[] LiveBehaviours() { return behaviours.Where(b => !b.m_Destroyed && b.m_Awoken).ToArray(); }

        // ---- the frame ----
        public static void RunFrame()
        {
            if (inFrame) return;
            inFrame = true;
            try
            {
                Time.Advance(FrameTime);
                List<Action> actions;
                lock (objects) { actions = nextFrame; nextFrame = new List<Action>(); }
                foreach (Action a in actions) Guard(a);
                if (pendingLevel != null) DoLoadLevel();
                StartPending();
                phase = PhaseFixed;
                // Unity calls FixedUpdate once for each whole fixed time step that has passed, so
                // zero or more times per frame. Here it runs exactly once per RunFrame, before
                // Update, and coroutines waiting on WaitForFixedUpdate resume right after it.
                CallAll("FixedUpdate");
                RunCoroutines(PhaseFixed);
                StartPending();
                phase = PhaseUpdate;
                CallAll("Update");
                RunInvokes();
                RunCoroutines(PhaseUpdate);
                CallAll("LateUpdate");
                RunDestroys();
                phase = PhaseEnd;
                RunCoroutines(PhaseEnd);
                RunDestroys();
                objects.RemoveAll(g => g.m_Destroyed);
                behaviours.RemoveAll(b => b.m_Destroyed);
                Input.EndFrame();
            }
            finally { inFrame = false; }
        }

        static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        static void StartPending()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var pending = behaviours.Where(CanStart).ToList();
                if (pending.Count == 0) return;
                foreach (MonoBehaviour mb in pending)
                {
                    if (!CanStart(mb)) continue;
                    mb.m_Started = true;
                    if (ComponentStarting != null) Guard(() => ComponentStarting(mb));
                    IEnumerator routine = Call(mb, "Start") as IEnumerator;
                    if (routine != null && !mb.m_Destroyed) StartCoroutine(mb, routine);
                }
            }
        }
        static bool CanStart(MonoBehaviour mb) { return !mb.m_Started && mb.m_Awoken && !mb.m_Destroyed && mb.m_Enabled && mb.m_GameObject.activeInHierarchy; }

        static void CallAll(string method)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.m_Started && !mb.m_Destroyed && mb.m_Enabled && Lookup(mb.GetType(), method, false) != null && mb.m_GameObject.activeInHierarchy)
                    Call(mb, method);
        }

        // ---- reflection ----
        static readonly Dictionary<(Type, string, bool), MethodInfo[]> methods = new Dictionary<(Type, string, bool), MethodInfo[]>();

        // the most derived methods of that name with no parameter (or one, when withArg)
        static MethodInfo[] Lookup(Type type, string name, bool withArg)
        {
            var key = (type, name, withArg);
            MethodInfo[] found;
            if (methods.TryGetValue(key, out found)) return found;
            found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo[] ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && !m.ContainsGenericParameters && m.GetParameters().Length <= (withArg ? 1 : 0)).ToArray();
                if (ms.Length > 0) { found = ms; break; }
            }
            methods[key] = found;
            return found;
        }

        internal static MethodInfo FindMethod(Type type, string name) { MethodInfo[] ms = Lookup(type, name, false); return ms != null ? ms[0] : null; }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        static object Call(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo[] ms = Lookup(mb.GetType(), name, args.Length > 0);
            if (ms == null) return null;
            MethodInfo m = ms.OrderByDescending(x => x.GetParameters().Length).First();
            return Invoke(mb, m, m.GetParameters().Length == 0 ? null : args);
        }

        // SendMessage: every script of an active object that has the method (0 or 1 parameter)
        internal static bool Message(GameObject go, string name, object value)
        {
            if (go.m_Destroyed || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb == null || mb.m_Destroyed) continue;
                MethodInfo[] ms = Lookup(mb.GetType(), name, true);
                if (ms == null) continue;
                any = true;
                MethodInfo m = ms.FirstOrDefault(x => x.GetParameters().Length == 1 && (value == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                    ?? ms.FirstOrDefault(x => x.GetParameters().Length == 0) ?? ms[0];
                object[] args = null;
                if (m.GetParameters().Length == 1)
                {
                    Type pt = m.GetParameters()[0].ParameterType;
                    args = new[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
                }
                Invoke(mb, m, args);
            }
            return any;
        }

        // ---- objects and components ----
        internal static void Register(GameObject go)
        {
            if (go.m_InScene) return;
            go.m_InScene = true;
            objects.Add(go);
            foreach (Component c in go.m_Components) if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
            foreach (Transform t in go.m_Transform.m_Children) Register(t.m_GameObject);
        }

        internal static Component Create(Type type)
        {
            try { return (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
            {
                Debug.LogError("AddComponent: can't add component '" + type + "' to " + go.m_Name);
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && !go.m_Components.Any(c => !c.m_Destroyed && req.IsInstanceOfType(c))) AddComponent(go, req);
            Component comp = Create(type);
            comp.m_GameObject = go;
            go.m_Components.Add(comp);
            InitSerialized(comp);
            if (go.m_Placeholder) FillReferences(comp);
            MonoBehaviour mb = comp as MonoBehaviour;
            if ((object)mb != null && go.m_InScene)
            {
                behaviours.Add(mb);
                if (go.activeInHierarchy) Activate(mb);
            }
            return comp;
        }

        // as Unity's serializer: serialized arrays and lists start empty, strings "", [Serializable] classes new
        static void InitSerialized(Component c)
        {
            for (Type t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Object.IsSerialized(f) || f.GetValue(c) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(c, "");
                    else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                    else if (ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null) f.SetValue(c, Activator.CreateInstance(ft));
                }
        }

        // ---- placeholders ----
        internal static bool CanGrow(Type t)
        {
            return typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters
                && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform);
        }

        static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();
        internal static Type FindType(string name)
        {
            Type found;
            if (typesByName.TryGetValue(name, out found)) return found;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] ts;
                try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(t => t != null).ToArray(); }
                found = ts.FirstOrDefault(t => (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t));
                if (found != null) break;
            }
            typesByName[name] = found;
            return found;
        }

        /// <summary>
        /// Unity never creates objects on lookup. Here a blank placeholder child is made on the
        /// parent's layer, and it joins the scene when the parent is in it. Being a placeholder
        /// itself, it has its unset references filled whenever AddComponent runs on it.
        /// </summary>
        internal static Transform GrowChild(Transform parent, string name)
        {
            GameObject go = new GameObject(name, false);
            go.m_Placeholder = true;
            go.m_Layer = parent.m_GameObject.m_Layer;
            go.m_Transform.m_Parent = parent;
            parent.m_Children.Add(go.m_Transform);
            if (parent.m_GameObject.m_InScene) Register(go);
            return go.m_Transform;
        }

        internal static GameObject NewPlaceholder(string name)
        {
            GameObject go = new GameObject(name, false);
            go.m_Placeholder = true;
            return go;
        }

        // unset serialized references of a component on a placeholder: children named after the fields
        static readonly List<Type> filling = new List<Type>();
        static void FillReferences(Component c)
        {
            Type type = c.GetType();
            // FillReferences runs from inside AddComponent, so anything that adds a component
            // while a fill is under way can re-enter it. This guard lets at most two types fill at
            // once and never the same type twice, which keeps the chain short.
            if (filling.Count >= 2 || filling.Contains(type)) return;
            filling.Add(type);
            try
            {
                for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                        Type ft = f.FieldType;
                        bool isGo = ft == typeof(GameObject);
                        if (!isGo && !(ft == typeof(Transform) || CanGrow(ft))) continue;
                        if (!isGo && filling.Any(s => ft.IsAssignableFrom(s) || s.IsAssignableFrom(ft))) continue;
                        // Unity leaves an unset reference null. Here a field that the code itself
                        // assigns (see SetByCode) is also left null, so a grown child never takes
                        // the place of an object the code would hand in at run time.
                        if ((f.GetValue(c) as Object) != null || c.m_Destroyed || SetByCode(f)) continue;
                        Transform child = c.m_GameObject.m_Transform.Find(f.Name);
                        if ((object)child == null) continue;
                        f.SetValue(c, isGo ? (object)child.m_GameObject : child.m_GameObject.GetComponent(ft));
                    }
            }
            finally { filling.Remove(type); }
        }

        // a field that the code stores into in a method (constructors aside) -- in any class of the assembly that declares
        // it (a panel handing itself to its detail view, a battle giving its transcript the controller) -- or a field holding
        // a View of a type that the code hands around so (a screen of its own, never a part of another's prefab) is the
        // code's to set (a runtime object), not a reference that the prefab holds
        static readonly Dictionary<Assembly, Dictionary<int, FieldInfo>> storedFields = new Dictionary<Assembly, Dictionary<int, FieldInfo>>();
        static bool SetByCode(FieldInfo f)
        {
            bool view = false;
            for (Type t = f.FieldType.BaseType; t != null; t = t.BaseType) view |= t.Name == "View";
            Dictionary<int, FieldInfo> stored = Stored(f.DeclaringType.Assembly);
            return stored.ContainsKey(f.MetadataToken) || (view && stored.Values.Any(s => s.FieldType == f.FieldType));
        }

        // the fields that the methods of an assembly store into, by token
        static Dictionary<int, FieldInfo> Stored(Assembly scope)
        {
            Dictionary<int, FieldInfo> stored;
            if (storedFields.TryGetValue(scope, out stored)) return stored;
            storedFields[scope] = stored = new Dictionary<int, FieldInfo>();
            foreach (Type nt in scope.GetTypes())
                foreach (MethodInfo m in nt.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    byte[] il = m.GetMethodBody() == null ? null : m.GetMethodBody().GetILAsByteArray();
                    if (il == null) continue;
                    for (int i = 0; i + 4 < il.Length; i++)  // stfld <field token>
                        if (il[i] == 0x7D && il[i + 4] == 0x04)
                            try { stored[BitConverter.ToInt32(il, i + 1)] = m.Module.ResolveField(BitConverter.ToInt32(il, i + 1)); }
                            catch (ArgumentException) { }  // bytes that only look like one
                }
            return stored;
        }

        internal static GameObject FindGameObject(string name)
        {
            string[] parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            bool path = name.IndexOf('/') >= 0;
            GameObject found = FindPath(parts, path, true);
            // As in Unity, an object that exists but is inactive gives null. Where Unity would
            // return null for a name that matches nothing at all, active or not, this grows a
            // placeholder root instead.
            if (found != null || FindPath(parts, path, false) != null) return found;
            // the scene is a blank placeholder: a missing object is created
            GameObject root = objects.FirstOrDefault(g => !g.m_Destroyed && (object)g.m_Transform.m_Parent == null && g.m_Name == parts[0]);
            if (root == null)
            {
                root = NewPlaceholder(parts[0]);
                // A grown root with this name gets the tag of Unity's default scene camera.
                // Camera.main looks for that tag, so it can find this object once it has an
                // enabled Camera.
                if (root.m_Name == "Main Camera") root.m_Tag = "MainCamera";
                Register(root);
            }
            Transform t = parts.Length > 1 ? root.m_Transform.Find(string.Join("/", parts, 1, parts.Length - 1)) : root.m_Transform;
            return (object)t != null && t.m_GameObject.activeInHierarchy ? t.m_GameObject : null;
        }

        static GameObject FindPath(string[] parts, bool path, bool activeOnly)
        {
            foreach (GameObject g in objects)
            {
                if (g.m_Destroyed || (activeOnly && !g.activeInHierarchy)) continue;
                if (!path) { if (g.m_Name == parts[0]) return g; continue; }
                if ((object)g.m_Transform.m_Parent != null || g.m_Name != parts[0]) continue;
                Transform t = g.m_Transform;
                for (int i = 1; i < parts.Length && (object)t != null; i++)
                {
                    Transform next = null;
                    foreach (Transform c in t.m_Children)
                        if (c.m_GameObject.m_Name == parts[i] && !c.m_GameObject.m_Destroyed && (!activeOnly || c.m_GameObject.m_ActiveSelf)) { next = c; break; }
                    t = next;
                }
                if ((object)t != null) return t.m_GameObject;
            }
            return null;
        }

        // ---- activation ----
        static void Activate(MonoBehaviour mb)
        {
            if (!mb.m_Awoken) { mb.m_Awoken = true; Call(mb, "Awake"); }
            if (mb.m_Enabled && !mb.m_EnableCalled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) { mb.m_EnableCalled = true; Call(mb, "OnEnable"); }
        }

        internal static void Activate(GameObject go)
        {
            if (!go.m_InScene || go.m_Destroyed) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb != null && !mb.m_Destroyed) Activate(mb);
            }
            foreach (Transform t in go.m_Transform.m_Children.ToArray())
                if (t.m_GameObject.m_ActiveSelf && ReferenceEquals(t.m_Parent, go.m_Transform) && go.activeInHierarchy) Activate(t.m_GameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb == null) continue;
                StopCoroutines(mb);
                if (mb.m_EnableCalled) { mb.m_EnableCalled = false; Call(mb, "OnDisable"); }
            }
            foreach (Transform t in go.m_Transform.m_Children.ToArray())
                if (t.m_GameObject.m_ActiveSelf) Deactivate(t.m_GameObject);
        }

        internal static void EnableBehaviour(MonoBehaviour mb) { Activate(mb); }
        internal static void DisableBehaviour(MonoBehaviour mb)
        {
            if (mb.m_EnableCalled) { mb.m_EnableCalled = false; Call(mb, "OnDisable"); }
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object obj, float delay) { destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

        static void RunDestroys()
        {
            var due = destroys.Where(d => d.Value <= Time.time).ToList();
            destroys.RemoveAll(d => d.Value <= Time.time);
            foreach (var d in due) DestroyNow(d.Key);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if ((object)go != null)
            {
                if (!go.m_InScene) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
                var all = new List<GameObject>();
                Collect(go, all);
                foreach (GameObject g in all)
                    foreach (Component c in g.m_Components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if ((object)mb != null && mb.m_EnableCalled) { mb.m_EnableCalled = false; Call(mb, "OnDisable"); }
                    }
                foreach (GameObject g in all)
                    foreach (Component c in g.m_Components.ToArray()) EndComponent(c);
                foreach (GameObject g in all) g.m_Destroyed = true;
                Transform p = go.m_Transform.m_Parent;
                if ((object)p != null) p.m_Children.Remove(go.m_Transform);
            }
            else if ((object)comp != null)
            {
                MonoBehaviour mb = comp as MonoBehaviour;
                if ((object)mb != null && mb.m_EnableCalled) { mb.m_EnableCalled = false; Call(mb, "OnDisable"); }
                EndComponent(comp);
                if ((object)comp.m_GameObject != null) comp.m_GameObject.m_Components.Remove(comp);
            }
            else obj.m_Destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform t in go.m_Transform.m_Children) Collect(t.m_GameObject, all);
        }

        static void EndComponent(Component c)
        {
            if (c.m_Destroyed) return;
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null)
            {
                StopCoroutines(mb);
                foreach (InvokeEntry e in invokes) if (ReferenceEquals(e.mb, mb)) e.done = true;
                if (mb.m_Awoken) Call(mb, "OnDestroy");
            }
            c.m_Destroyed = true;
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour mb, string name, float delay, float rate)
        {
            if (FindMethod(mb.GetType(), name) == null) { Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called."); return; }
            invokes.Add(new InvokeEntry { mb = mb, name = name, due = Time.time + delay, rate = rate, frame = Time.frameCount });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            foreach (InvokeEntry e in invokes) if (ReferenceEquals(e.mb, mb) && (name == null || e.name == name)) e.done = true;
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (e.done || e.frame >= Time.frameCount || Time.time < e.due) continue;
                if (e.rate > 0f) { e.due += e.rate; e.frame = Time.frameCount; } else e.done = true;
                if (!e.mb.m_Destroyed) Call(e.mb, e.name);
            }
            invokes.RemoveAll(e => e.done);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (mb.m_Destroyed || !mb.m_GameObject.m_InScene || !mb.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(mb, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine co in coroutines) if (ReferenceEquals(co.m_Owner, mb)) co.m_Done = true;
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator e = co.m_Stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.m_Done = true; return; }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count > 0) continue;
                    co.m_Done = true;
                    foreach (Coroutine w in coroutines.ToArray())
                        if (!w.m_Done && ReferenceEquals(w.m_Wait, co)) { w.m_Wait = null; Step(w); }
                    return;
                }
                object y = e.Current;
                IEnumerator inner = y as IEnumerator;
                if (inner != null) { co.m_Stack.Push(inner); continue; }
                co.m_Wait = y;
                co.m_Phase = PhaseUpdate;
                co.m_ResumeFrame = Time.frameCount + 1;
                if (y is WaitForSeconds) co.m_ResumeTime = Time.time + ((WaitForSeconds)y).m_Seconds;
                else if (y is WaitForFixedUpdate) co.m_Phase = PhaseFixed;
                else if (y is WaitForEndOfFrame) { co.m_Phase = PhaseEnd; if (inFrame && phase < PhaseEnd) co.m_ResumeFrame = Time.frameCount; }
                else if (y is Coroutine || y is WWW || y is AsyncOperation) co.m_ResumeFrame = Time.frameCount;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            object w = co.m_Wait;
            if (w is WaitForSeconds) return Time.time >= co.m_ResumeTime;
            if (w is Coroutine) return ((Coroutine)w).m_Done;
            if (w is WWW) return ((WWW)w).isDone;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            return true;
        }

        static void RunCoroutines(int which)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.m_Done && co.m_Phase == which && Time.frameCount >= co.m_ResumeFrame && Ready(co)) Step(co);
            coroutines.RemoveAll(c => c.m_Done);
        }

        // ---- levels ----
        internal static void LoadLevel(string name, AsyncOperation op)
        {
            pendingLevel = name;
            pendingLevelOp = op;
        }
        internal static bool LoadingLevel { get { return pendingLevel != null; } }

        static void DoLoadLevel()
        {
            string name = pendingLevel;
            AsyncOperation op = pendingLevelOp;
            foreach (GameObject g in objects.Where(g => !g.m_Destroyed && (object)g.m_Transform.m_Parent == null && !g.m_DontDestroy).ToArray()) DestroyNow(g);
            objects.RemoveAll(g => g.m_Destroyed);
            behaviours.RemoveAll(b => b.m_Destroyed);
            Application.SetLoadedLevel(name);
            pendingLevel = null;
            pendingLevelOp = null;
            if (op != null) op.m_Done = true;
            int level = Application.loadedLevel;
            foreach (MonoBehaviour mb in LiveBehaviours())
                if (mb.m_GameObject.activeInHierarchy) Call(mb, "OnLevelWasLoaded", level);
        }
    }
}
