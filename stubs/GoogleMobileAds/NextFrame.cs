// Helper of the ad SDK stand-ins: runs an ad's closing callbacks on the next engine frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds
{
    internal static class NextFrame
    {
        static readonly List<Action> queue = new List<Action>();

        static NextFrame()
        {
            EngineLoop.LateTick += dt =>
            {
                var due = queue.ToArray();
                queue.Clear();
                foreach (var a in due) a();
            };
            EngineLoop.Resetting += queue.Clear;
        }

        public static void Run(Action action) { queue.Add(action); }
    }
}
