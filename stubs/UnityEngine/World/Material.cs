// Stand-in for the Unity engine's Shader and Material (shader properties kept by name; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// This always gives a new shader, even for a name no shader has, unlike Unity, which
        /// returns null.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        Dictionary<string, object> props;
        internal Renderer instanceOf;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            props = new Dictionary<string, object>(source.P);
        }

        public Shader shader { get; set; }

        Dictionary<string, object> P { get { return props ?? (props = new Dictionary<string, object>()); } }

        T Get<T>(string key) { object v; return P.TryGetValue(key, out v) ? (T)v : default(T); }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

        public void SetFloat(string name, float value) { P[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetColor(string name, Color value) { P[name] = value; }
        public Color GetColor(string name) { return Get<Color>(name); }
        public void SetTexture(string name, Texture value) { P[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name); }
        public void SetTextureOffset(string name, Vector2 value) { P[name + "_ST"] = value; }
        public Vector2 GetTextureOffset(string name) { return Get<Vector2>(name + "_ST"); }
    }
}
