// Stand-in for the Unity engine's Camera (settings only; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();

        public float fieldOfView = 60f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
        public Rect rect = new Rect(0, 0, 1, 1);
        RenderTexture target;

        static Camera() { EngineLoop.Resetting += () => cameras.Clear(); }

        public Camera() { cameras.Add(this); }

        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => !Object.IsAlive(c));
                return cameras.Find(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
            }
        }

        public RenderTexture targetTexture { get { return target; } set { target = value; } }

        public float aspect
        {
            get
            {
                if (target != null) return (float)target.width / target.height;
                return Screen.width * rect.width / (Screen.height * rect.height);
            }
        }

        /// <summary>
        /// This draws nothing and leaves targetTexture untouched, unlike Unity.
        /// </summary>
        public void Render() { }
    }
}
