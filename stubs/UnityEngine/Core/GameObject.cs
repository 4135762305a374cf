// Stand-in for the Unity engine's GameObject: a named, layered, tagged holder of components with activation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool self = true, keep, asset;
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Component.owner = this;
            components.Add(new Transform());
            EngineLoop.objects.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return self; } }
        public bool activeInHierarchy
        {
            get { Transform p = transform.parent; return self && (p is null ? !asset : p.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (self == value) return;
            self = value;
            EngineLoop.TouchTree(this);
        }

        /// <summary>
        /// An undefined tag just compares false here, while Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string tag) { return this.tag == tag; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform) && transform is RectTransform) return transform;
            Component.owner = this;
            var c = (Component)Activator.CreateInstance(type, true);
            Component.owner = null;
            if (c is RectTransform r)
            {
                r.Take(transform);
                components[0] = r;
                return r;
            }
            components.Add(c);
            EngineLoop.Touch(this);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(string type)
        {
            foreach (Component c in components) if (c.GetType().Name == type) return c;
            return null;
        }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return Tree(includeInactive).OfType<T>().FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Tree(includeInactive).OfType<T>().ToArray(); }
        /// <summary>
        /// Inactive parents are searched too here; Unity's version skips inactive GameObjects by
        /// default.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; !(t is null); t = t.parent)
                foreach (Component c in t.gameObject.components) if (c is T found) return found;
            return default(T);
        }

        IEnumerable<Component> Tree(bool inactive)
        {
            if (!inactive && !activeInHierarchy) yield break;
            foreach (Component c in components.ToArray()) yield return c;
            foreach (Transform t in transform.children.ToArray())
                foreach (Component c in t.gameObject.Tree(inactive)) yield return c;
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            foreach (Component c in components.ToArray()) any |= EngineLoop.Call(c, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>
        /// Matches the whole name only here; Unity also accepts a hierarchy path such as a/b.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject g in EngineLoop.objects) if (IsAlive(g) && g.activeInHierarchy && g.name == name) return g;
            return null;
        }
    }
}
