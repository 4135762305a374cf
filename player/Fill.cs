// The scene's wiring, as the Unity editor would have saved it: every serialized field of a game script
// that a builder left null gets a blank placeholder, so the scripts find what they read.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Player
{
    public static class Fill
    {
        /// <summary>
        /// DeclaredOnly means each class in the chain that Object walks reports only its own
        /// fields, so none is visited twice.
        /// </summary>
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Only components from the assembly that defines GameController are filled; Unity's own
        /// components are left alone.
        /// </summary>
        static readonly Assembly Game = typeof(GameController).Assembly;

        // Array fields the code indexes, by field name, with the lengths the scenes give them.
        public static readonly Dictionary<string, int> Lengths = new Dictionary<string, int>
        {
            { "shopCoinsBtn", 4 }, { "gunsBtnRefs", 12 },
            { "settingsIcons", 8 }, { "gunBtnImg", 12 }, { "gunIconImg", 12 }, { "gunBtnSprOn", 12 },
            { "gunBtnSprOff", 12 }, { "gunMats", 12 }, { "gunMesh", 12 }, { "gunPosY", 12 }, { "stars", 3 },
            { "pickUpStar", 3 }, { "shoot", 12 }, { "bolids", 8 }, { "shells", 4 }, { "bulletsFX", 3 },
            { "coinsFX", 3 }, { "colliders", 1 }, { "canvases", 1 }, { "objectsToScale", 1 },
        };

        // Fills every game script on go and its children.
        public static void Tree(GameObject go)
        {
            // Passing true includes inactive children. Stopping at MonoBehaviour keeps Unity's
            // base-class fields out of the walk.
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
                if (mb.GetType().Assembly == Game)
                    Object(mb, mb.gameObject, typeof(MonoBehaviour));
        }

        static void Object(object target, GameObject owner, Type stop)
        {
            // The walk covers the runtime type and its bases, up to but not including stop. Plain
            // serializable objects pass object as stop, so their whole chain is covered.
            for (Type t = target.GetType(); t != stop && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    // Only fields that Unity would serialize are considered: public or marked
                    // [SerializeField], not readonly, and not [NonSerialized].
                    if (f.IsInitOnly || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.IsDefined(typeof(NonSerializedAttribute)))
                        continue;
                    Type ft = f.FieldType;
                    if (ft.IsArray)
                    {
                        Array a = f.GetValue(target) as Array;
                        int length;
                        // Lengths matches on the field name alone, in every class. A shorter array
                        // is grown and its elements are copied: a 5-element gunsBtnRefs becomes 12
                        // long, keeps slots 0–4, and its slots 5–11 are filled as
                        // "gunsBtnRefs_5"…"gunsBtnRefs_11". A longer array is kept as it is.
                        if (Lengths.TryGetValue(f.Name, out length) && (a == null || a.Length < length))
                        {
                            Array b = Array.CreateInstance(ft.GetElementType(), length);
                            if (a != null) Array.Copy(a, b, a.Length);
                            f.SetValue(target, a = b);
                        }
                        // Any other null array becomes empty, so code that loops over it sees zero
                        // elements instead of null.
                        if (a == null)
                            f.SetValue(target, a = Array.CreateInstance(ft.GetElementType(), 0));
                        // A slot stays null when Blank has nothing for the element type.
                        for (int i = 0; i < a.Length; i++)
                            if (a.GetValue(i) == null)
                                a.SetValue(Blank(ft.GetElementType(), owner, f.Name + "_" + i), i);
                    }
                    else if (f.GetValue(target) == null)
                        f.SetValue(target, Blank(ft, owner, f.Name));
                }
        }

        // A blank object of the asked type: a child object for scene objects and components, an asset for
        // materials, sprites, textures and clips, the shared asset for the game's settings assets.
        public static object Blank(Type type, GameObject owner, string name)
        {
            if (type == typeof(string))
                return "";
            if (type == typeof(GameObject))
                return Child(owner, name);
            if (type == typeof(Transform) || type == typeof(RectTransform))
                return Child(owner, name, type == typeof(RectTransform)).transform;
            // Bodies and colliders are taken from the owner itself, not from a child; one is added
            // only when the owner has none.
            if (type == typeof(Rigidbody) || typeof(Collider).IsAssignableFrom(type))
                return owner.GetComponent(type) ?? owner.AddComponent(type);
            if (typeof(Component).IsAssignableFrom(type))
            {
                // A game component that already exists in the active scene is reused: a field
                // typed GameController gets the existing controller, not a new one.
                if (type.Assembly == Game && UnityEngine.Object.FindObjectOfType(type) != null)
                    return UnityEngine.Object.FindObjectOfType(type);
                GameObject child = Child(owner, name);
                Component c = child.AddComponent(type);
                if (c is Renderer renderer)
                    renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = name };
                // The new game script is filled in turn, so placeholders can nest several levels
                // deep.
                if (c is MonoBehaviour && type.Assembly == Game)
                    Tree(child);
                return c;
            }
            if (type == typeof(Material))
                return new Material(Shader.Find("Standard")) { name = name };
            if (type == typeof(Sprite))
                return Assets.BlankSprite(name);
            if (type == typeof(Texture) || type == typeof(Texture2D))
                return new Texture2D(4, 4) { name = name };
            // This makes a 60-second mono clip: 44100 × 60 = 2,646,000 samples at 44100 Hz.
            if (type == typeof(AudioClip))
                return AudioClip.Create(name, 44100 * 60, 1, 44100, false);
            if (type == typeof(Mesh))
                return new Mesh { name = name };
            // Every settings-typed field points at the one cached, loaded instance from Assets.
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return Assets.Shared(type);
            // GetConstructor with EmptyTypes finds only a public parameterless constructor.
            // Game-assembly objects are filled with the same owner, so their child placeholders
            // hang under that owner.
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute)) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object o = Activator.CreateInstance(type);
                if (type.Assembly == Game)
                    Object(o, owner, typeof(object));
                return o;
            }
            // Any other type, such as an interface, yields null, and the caller leaves the field
            // null.
            return null;
        }

        public static GameObject Child(GameObject owner, string name, bool rect = false)
        {
            // A child gets a RectTransform when one is asked for or when the owner is itself a UI
            // object.
            var go = rect || owner.GetComponent<RectTransform>() != null ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            // Passing false keeps the child's fresh local transform, so it sits exactly at its
            // owner.
            go.transform.SetParent(owner.transform, false);
            return go;
        }
    }
}
