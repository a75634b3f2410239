// Stand-in of the Unity engine's Object: name, instance id, Unity's fake null (a destroyed object == null and is
// false), Instantiate (deep copy of a hierarchy and of what Unity serializes in its components, references inside
// the copied hierarchy remapped to the copies), Destroy (end of frame) / DestroyImmediate, DontDestroyOnLoad and
// FindObjectOfType(s).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal int m_InstanceID = System.Threading.Interlocked.Increment(ref lastId);
        internal bool m_Destroyed;
        internal string m_Name = "";

        public string name
        {
            get { Component c = this as Component; return c != null && (object)c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name; }
            set { Component c = this as Component; if (c != null && (object)c.m_GameObject != null) c.m_GameObject.m_Name = value ?? ""; else m_Name = value ?? ""; }
        }

        public int GetInstanceID() { return m_InstanceID; }
        public override int GetHashCode() { return m_InstanceID; }
        public override bool Equals(object other) { Object o = other as Object; return (other == null || (object)o != null) && CompareBaseObjects(this, o); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool CompareBaseObjects(Object a, Object b)
        {
            bool aNull = (object)a == null, bNull = (object)b == null;
            if (aNull && bNull) return true;
            if (bNull) return a.m_Destroyed;
            if (aNull) return b.m_Destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator ==(Object a, Object b) { return CompareBaseObjects(a, b); }
        public static bool operator !=(Object a, Object b) { return !CompareBaseObjects(a, b); }
        public static implicit operator bool(Object o) { return !CompareBaseObjects(o, null); }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) { return Clone(original, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, true, position, rotation); }

        static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject;
            if ((object)src == null && original is Component) src = ((Component)original).m_GameObject;
            if ((object)src == null)
            {
                ConstructorInfo copyCtor = original.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { original.GetType() }, null);
                // Objects outside a hierarchy are copied with a constructor that takes their own
                // type if there is one, or else with MemberwiseClone, which leaves every
                // reference-type field shared with the original; Unity copies the object's
                // serialized data instead.
                Object copy = copyCtor != null ? (Object)copyCtor.Invoke(new object[] { original }) : (Object)original.MemberwiseClone();
                copy.m_InstanceID = System.Threading.Interlocked.Increment(ref lastId);
                copy.m_Destroyed = false;
                copy.m_Name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(src, null, map);
            root.m_Name = src.m_Name + "(Clone)";
            foreach (var kv in map.ToList())
            {
                Component sc = kv.Key as Component;
                if (sc != null && !(sc is Transform)) CopyFields(sc, kv.Value, map);
            }
            if (place) { root.transform.m_LocalPosition = position; root.transform.m_LocalRotation = rotation; }
            EngineHost.Register(root);
            if (root.m_ActiveSelf) EngineHost.Activate(root);
            Object result;
            return map.TryGetValue(original, out result) ? result : root;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.m_Name, false);
            map[src] = go;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.m_Tag = src.m_Tag;
            go.m_Layer = src.m_Layer;
            go.m_Placeholder = src.m_Placeholder;
            Transform st = src.transform, t = go.transform;
            map[st] = t;
            t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; t.m_LocalScale = st.m_LocalScale;
            if ((object)parent != null) { t.m_Parent = parent; parent.m_Children.Add(t); }
            foreach (Component c in src.m_Components)
            {
                if (c is Transform) continue;
                Component nc = (Component)EngineHost.Create(c.GetType());
                nc.m_GameObject = go;
                go.m_Components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in st.m_Children) CloneTree(child.m_GameObject, t, map);
            return go;
        }

        // engine components (declared in this assembly) keep all their state; script fields follow Unity's serializer
        static void CopyFields(Component src, Object dst, Dictionary<Object, Object> map)
        {
            ((Component)dst).CopyBase(src);
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engine && !IsSerialized(f)) continue;
                    object v = CopyValue(f.GetValue(src), map, engine, 0);
                    if (v != Skip) f.SetValue(dst, v);
                }
            }
        }

        static readonly object Skip = new object();

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) return true;
            // auto-property state of stand-in components (Unity would keep it in a serialized field)
            return f.Name.EndsWith(">k__BackingField") && IsSimple(f.FieldType);
        }

        static bool IsSimple(Type t) { return t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.IsValueType && t.Assembly == typeof(Object).Assembly) || typeof(Object).IsAssignableFrom(t); }

        static object CopyValue(object v, Dictionary<Object, Object> map, bool shallow, int depth)
        {
            // A null value stays null in the copy. Unity's serializer keeps no null in a field
            // whose type is a serializable class, so the Unity copy gets a new default instance
            // there.
            if (v == null) return null;
            Object o = v as Object;
            if ((object)o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            Type t = v.GetType();
            if (t.IsValueType || v is string) return v;
            Delegate d = v as Delegate;
            if (d != null)
            {
                if (!shallow && depth == 0) return Skip;
                Object target = d.Target as Object; Object mt;
                if ((object)target != null && map.TryGetValue(target, out mt) && d.GetInvocationList().Length == 1)
                    return Delegate.CreateDelegate(t, mt, d.Method);
                return v;
            }
            if (depth > 8) return v;
            Array a = v as Array;
            if (a != null)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { object e = CopyValue(a.GetValue(i), map, shallow, depth + 1); na.SetValue(e == Skip ? null : e, i); }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) { object c = CopyValue(e, map, shallow, depth + 1); nl.Add(c == Skip ? null : c); }
                return nl;
            }
            if (shallow) return v;
            if (!t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(object).Assembly) return Skip;
            // The copy takes the value's runtime type, so a derived instance stays derived.
            // Unity's serializer, when SerializeReference is not used, stores the value by the
            // field's declared type.
            object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral) continue;
                    object fv = CopyValue(f.GetValue(v), map, false, depth + 1);
                    if (fv != Skip) f.SetValue(n, fv);
                }
            return n;
        }

        // ---- Destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            EngineHost.QueueDestroy(obj, t);
        }
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub. In Unity it must be true before an asset
        /// can be destroyed.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (obj != null) EngineHost.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component) go = ((Component)target).m_GameObject;
            // The flag goes on the root of whatever hierarchy holds the target. Unity acts only on
            // root GameObjects and their components; for other objects it logs a warning and does
            // nothing.
            if ((object)go != null) go.transform.root.m_GameObject.m_DontDestroy = true;
        }

        // ---- Find ----
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var list = new List<Object>();
            foreach (GameObject go in EngineHost.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) list.Add(go);
                foreach (Component c in go.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            return list.ToArray();
        }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
    }
}
