// Stand-in for the MoPub SDK (banners only): a created banner loads at once and shows when asked.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum MoPubAdPosition { TopCenter, BottomCenter }

public static class MoPubManager
{
    public static event Action<float> onAdLoadedEvent;
    /// <summary>
    /// These events drop their handlers and never fire, unlike the MoPub plugin's.
    /// </summary>
    public static event Action<string> onAdFailedEvent { add { } remove { } }
    public static event Action<string> onAdClickedEvent { add { } remove { } }
    public static event Action<string> onAdExpandedEvent { add { } remove { } }
    public static event Action<string> onAdCollapsedEvent { add { } remove { } }

    static MoPubManager() { EngineLoop.Resetting += () => onAdLoadedEvent = null; }

    internal static void AdLoaded(float height) { onAdLoadedEvent?.Invoke(height); }
}

public static class MoPub
{
    // Banner ad unit id -> shown.
    public static readonly Dictionary<string, bool> Banners = new Dictionary<string, bool>();

    static MoPub() { EngineLoop.Resetting += Banners.Clear; }

    public static void loadBannerPluginsForAdUnits(string[] adUnitIds)
    {
        Debug.Log("[ads] mopub banner units " + string.Join(",", adUnitIds));
    }

    public static void createBanner(string adUnitId, MoPubAdPosition position)
    {
        Banners[adUnitId] = false;
        Debug.Log("[ads] mopub banner loaded " + adUnitId + " at " + position);
        // Loads at once with a fixed height of 50, not after a network request.
        MoPubManager.AdLoaded(50f);
    }

    public static void showBanner(string adUnitId, bool shouldShow)
    {
        if (Banners.ContainsKey(adUnitId)) Banners[adUnitId] = shouldShow;
    }

    public static void destroyBanner(string adUnitId)
    {
        Banners.Remove(adUnitId);
    }
}
