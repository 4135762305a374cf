// Stand-in for the Unity engine's Object (identity, "destroyed equals null", Instantiate as a deep copy,
// Destroy), ScriptableObject and TextAsset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal static int generation;
        int id = ++lastId;
        internal int gen = generation;
        internal bool destroyed;
        string objName = "";

        public virtual string name { get { return objName; } set { objName = value; } }
        public int GetInstanceID() { return id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return id; }

        protected internal virtual void OnEngineDestroy() { }

        /// <summary>
        /// An object whose gen no longer equals the static generation counts as destroyed here even
        /// if Destroy was never called on it, a rule Unity does not have.
        /// </summary>
        internal static bool IsAlive(Object o) { return !(o is null) && !o.destroyed && o.gen == generation; }
        public static implicit operator bool(Object o) { return IsAlive(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool la = IsAlive(a), lb = IsAlive(b);
            return la && lb ? ReferenceEquals(a, b) : la == lb;
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (IsAlive(obj)) EngineLoop.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { EngineLoop.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsAlive(go)) go.transform.root.gameObject.keep = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineLoop.FindAll(type)) return o;
            return null;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Object o in EngineLoop.FindAll(typeof(T))) list.Add((T)o);
            return list.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays, null, null);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, true, position, rotation);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, true, position, rotation);
        }

        static Object Clone(Object original, Transform parent, bool stays, Vector3? pos, Quaternion? rot)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src is null)
            {
                // An object without a GameObject is copied shallowly in this stub, so lists,
                // arrays and other reference fields stay shared between original and clone,
                // whereas Unity's Instantiate copies serialized fields into the clone.
                Object o = (Object)original.MemberwiseClone();
                o.id = ++lastId;
                o.name = original.name + "(Clone)";
                return o;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            EngineLoop.Suspend();
            try
            {
                root = CopyTree(src, map);
                foreach (KeyValuePair<object, object> p in new List<KeyValuePair<object, object>>(map))
                    if (p.Key is Component c)
                    {
                        CopyFields(c, p.Value, map);
                        if (c is Behaviour b) ((Behaviour)p.Value).on = b.on;
                    }
                root.name = src.name + "(Clone)";
                Transform t = root.transform;
                if (pos != null) { t.localPosition = pos.Value; t.localRotation = rot.Value; }
                else if (parent is null || stays) { t.localPosition = src.transform.position; t.localRotation = src.transform.rotation; }
                if (!(parent is null)) t.SetParent(parent, stays);
            }
            finally { EngineLoop.Resume(); }
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, self = src.self };
            map[src] = go;
            foreach (Component c in src.components)
            {
                if (c is Transform)
                {
                    if (c is RectTransform) go.AddComponent(typeof(RectTransform));
                    go.transform.CopyFrom((Transform)c);
                    map[c] = go.transform;
                }
                else map[c] = go.AddComponent(c.GetType());
            }
            foreach (Transform child in src.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        // Game scripts: public and [SerializeField] fields of serializable types; stand-ins: every field.
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            Assembly stubs = typeof(Object).Assembly;
            for (Type t = from.GetType(); t != typeof(object) && !Core(t); t = t.BaseType)
            {
                bool stub = t.Assembly == stubs;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (stub || (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && Serialized(f.FieldType))
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        static bool Core(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(RectTransform);
        }

        static bool Serialized(Type t)
        {
            // Nested containers such as an array of arrays or a list of lists pass this check
            // here, though Unity does not serialize them, so Instantiate copies such fields in
            // this stub where Unity would leave them at their defaults.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serialized(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(Object).Assembly
                || SerialClass(t);
        }

        static bool SerialClass(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v is Object && !map.ContainsKey(v) || v.GetType().IsValueType) return v;
            if (map.TryGetValue(v, out object done)) return done;
            Type t = v.GetType();
            if (v is Delegate d)
            {
                Delegate r = null;
                foreach (Delegate x in d.GetInvocationList())
                    r = Delegate.Combine(r, x.Target != null && map.TryGetValue(x.Target, out object nt) ? Delegate.CreateDelegate(x.GetType(), nt, x.Method) : x);
                return r;
            }
            if (v is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = n;
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                map[v] = l;
                foreach (object e in (IList)v) l.Add(CopyValue(e, map));
                return l;
            }
            if (t.Assembly != typeof(Object).Assembly && !SerialClass(t)) return v;
            object copy = New(t);
            map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }

        internal static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.Call(so, "Awake");
            EngineLoop.Call(so, "OnEnable");
            return so;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }
}
