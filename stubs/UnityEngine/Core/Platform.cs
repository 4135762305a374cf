// Stand-in for the Unity engine's Application, Screen, Input, Debug, SystemInfo and Random: the phone's side
// is set by the host (data folder, screen size, touches, keys, focus).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { Android = 11, IPhonePlayer = 8 }

    public static class Application
    {
        static string dataPath;
        public static bool HasQuit;
        public static int targetFrameRate = -1;

        /// <summary>
        /// Version and identifier are fixed strings in this stub, while Unity reads them from the
        /// build's player settings.
        /// </summary>
        public static string version { get { return "1.0"; } }
        public static string identifier { get { return "com.example.game"; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }

        public static string persistentDataPath
        {
            get
            {
                string p = dataPath ?? Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                p = Path.GetFullPath(string.IsNullOrEmpty(p) ? "data" : p);
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static void SetDataPath(string path) { dataPath = path; }
        /// <summary>
        /// Only prints the URL, while Unity hands it to the device to open.
        /// </summary>
        public static void OpenURL(string url) { Console.Out.WriteLine("[url] " + url); }

        public static void Quit()
        {
            HasQuit = true;
            EngineLoop.Broadcast("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        public static void SetFocus(bool focus)
        {
            EngineLoop.Broadcast("OnApplicationFocus", focus);
            EngineLoop.Broadcast("OnApplicationPause", !focus);
        }

        internal static void Reset() { HasQuit = false; targetFrameRate = -1; }
    }

    public static class Screen
    {
        public static int width = 1080, height = 1920;
        /// <summary>
        /// Always the whole screen here, while Unity reports the device's safe area, which can
        /// exclude notches and rounded corners.
        /// </summary>
        public static Rect safeArea { get { return new Rect(0, 0, width, height); } }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Escape = 27 }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly Touch[] none = new Touch[0];
        static Touch[] pending = none, current = none;
        static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>();
        public static bool multiTouchEnabled = true;

        public static Touch[] touches { get { return (Touch[])current.Clone(); } }
        public static int touchCount { get { return current.Length; } }
        public static Touch GetTouch(int index) { return current[index]; }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }

        // Host: touches seen during the next frame only; a key down for the next frame only.
        public static void SetTouches(params Touch[] touches) { pending = touches ?? none; }
        public static void PressKey(KeyCode k) { pendingKeys.Add(k); }

        internal static void Apply()
        {
            current = !multiTouchEnabled && pending.Length > 1 ? new[] { pending[0] } : pending;
            pending = none;
            keys.UnionWith(pendingKeys);
            pendingKeys.Clear();
        }

        internal static void Clear() { current = none; keys.Clear(); }
        internal static void Reset() { Clear(); pending = none; pendingKeys.Clear(); multiTouchEnabled = true; }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return false; } }
        public static void Log(object message) { Console.Out.WriteLine("[log] " + message); }
        public static void LogWarning(object message) { Console.Out.WriteLine("[warning] " + message); }
        public static void LogError(object message) { Console.Out.WriteLine("[error] " + message); }
        public static void LogException(Exception exception) { Console.Out.WriteLine("[exception] " + exception); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                string f = Path.Combine(Application.persistentDataPath, "device_id");
                if (!File.Exists(f)) File.WriteAllText(f, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(f).Trim();
            }
        }
        public static string deviceModel { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public static class Random
    {
        const int Seed = 12345;
        /// <summary>
        /// A fixed seed makes every run give the same sequence until InitState, while Unity seeds
        /// its generator differently on each start.
        /// </summary>
        static System.Random rng = new System.Random(Seed);

        public static void InitState(int seed) { rng = new System.Random(seed); }
        /// <summary>
        /// NextDouble never returns 1, so value stays below 1 and float Range never returns max,
        /// while Unity's value and float Range can return both ends.
        /// </summary>
        public static float value { get { return (float)rng.NextDouble(); } }
        public static int Range(int min, int max) { return max > min ? rng.Next(min, max) : min; }
        public static float Range(float min, float max) { return min + (max - min) * value; }

        internal static void Reset() { rng = new System.Random(Seed); }
    }
}
