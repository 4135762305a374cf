// Stand-in for the Unity engine's scene loading: the host registers a builder per scene; loading destroys every
// object not kept by DontDestroyOnLoad, then runs the builder (Awake/OnEnable once the builder returns).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        sealed class Entry { public string name; public Action build; }

        static readonly Dictionary<int, Entry> scenes = new Dictionary<int, Entry>();
        static readonly List<KeyValuePair<AsyncOperation, int>> pending = new List<KeyValuePair<AsyncOperation, int>>();
        /// <summary>
        /// Before the first load the active scene has an empty name and build index -1, while in
        /// Unity a scene is always loaded and active at startup.
        /// </summary>
        static Scene current = new Scene { name = "", buildIndex = -1 };

        public static void RegisterScene(int buildIndex, string name, Action build) { scenes[buildIndex] = new Entry { name = name, build = build }; }
        public static Scene GetActiveScene() { return current; }

        public static void LoadScene(int sceneBuildIndex) { Queue(sceneBuildIndex, -1); }
        public static void LoadScene(string sceneName) { Queue(IndexOf(sceneName), -1); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Queue(sceneBuildIndex, Time.frameCount); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Queue(IndexOf(sceneName), Time.frameCount); }

        static int IndexOf(string name)
        {
            foreach (KeyValuePair<int, Entry> e in scenes) if (e.Value.name == name) return e.Key;
            return -1;
        }

        static AsyncOperation Queue(int index, int frame)
        {
            var op = new AsyncOperation { frame = frame };
            if (scenes.ContainsKey(index)) pending.Add(new KeyValuePair<AsyncOperation, int>(op, index));
            else Debug.LogError("Scene " + index + " couldn't be loaded because it has not been added to the build settings");
            return op;
        }

        // End of a frame: loads complete in order; an async one once activation is allowed and a frame has passed.
        internal static void FinishLoads()
        {
            while (pending.Count > 0 && pending[0].Key.allowSceneActivation && pending[0].Key.frame < Time.frameCount)
            {
                AsyncOperation op = pending[0].Key;
                int index = pending[0].Value;
                pending.RemoveAt(0);
                EngineLoop.UnloadScene();
                current = new Scene { name = scenes[index].name, buildIndex = index };
                op.isDone = true;
                EngineLoop.Suspend();
                try { scenes[index].build(); }
                finally { EngineLoop.Resume(); }
            }
        }

        internal static void Reset()
        {
            pending.Clear();
            current = new Scene { name = "", buildIndex = -1 };
        }
    }
}
