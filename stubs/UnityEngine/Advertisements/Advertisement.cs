// Stand-in for the Unity Ads SDK: ads are ready once initialized, and a shown ad finishes at once
// (ShowResult.Finished, reported after the caller's frame code, at the end of the frame).
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public class BannerLoadOptions
    {
        public Action loadCallback { get; set; }
        public Action<string> errorCallback { get; set; }
    }

    public class BannerOptions
    {
        public Action showCallback { get; set; }
        public Action hideCallback { get; set; }
    }

    public static class Advertisement
    {
        private static readonly List<Action> due = new List<Action>();

        static Advertisement()
        {
            EngineLoop.LateTick += dt =>
            {
                Action[] now = due.ToArray();
                due.Clear();
                foreach (Action a in now) a();
            };
            EngineLoop.Resetting += () =>
            {
                due.Clear();
                isInitialized = false;
                Banner.isLoaded = false;
            };
        }

        /// <summary>
        /// Always true here; the SDK gives true only on platforms it supports.
        /// </summary>
        public static bool isSupported { get { return true; } }
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode)
        {
            Debug.Log("Advertisement: initialized with game id " + gameId + (testMode ? " (test mode)" : ""));
            // Set at once here; the real SDK initializes in the background.
            isInitialized = true;
        }

        public static bool IsReady(string placementId)
        {
            // Any non-empty placement id counts, whether configured or not.
            return isInitialized && !string.IsNullOrEmpty(placementId);
        }

        public static void Show(string placementId, ShowOptions options)
        {
            ShowResult result = IsReady(placementId) ? ShowResult.Finished : ShowResult.Failed;
            Debug.Log("Advertisement: show " + placementId + " -> " + result);
            if (options != null && options.resultCallback != null)
                Later(() => options.resultCallback(result));
        }

        private static void Later(Action a) { due.Add(a); }

        public static class Banner
        {
            public static bool isLoaded { get; internal set; }

            public static void Load(string placementId, BannerLoadOptions options)
            {
                bool ok = IsReady(placementId);
                isLoaded = ok;
                if (options == null) return;
                if (ok && options.loadCallback != null) Later(options.loadCallback);
                if (!ok && options.errorCallback != null) Later(() => options.errorCallback("banner " + placementId + " not available"));
            }

            public static void Show(string placementId)
            {
                // Only logs; nothing is drawn.
                Debug.Log("Advertisement: banner " + placementId + (isLoaded ? " shown" : " not loaded"));
            }

            public static void Hide(bool destroy)
            {
                Debug.Log("Advertisement: banner hidden");
                if (destroy) isLoaded = false;
            }
        }
    }
}
