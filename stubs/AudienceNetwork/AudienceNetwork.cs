// Stand-in for the Audience Network SDK: ads load at once, a shown ad finishes (reward, close) on the next frame.
using System;
using GoogleMobileAds;
using UnityEngine;

namespace AudienceNetwork
{
    public enum AdSize { BANNER_HEIGHT_50 }

    public static class AdSettings
    {
        public static void AddTestDevice(string deviceHash) { Debug.Log("[ads] audience network test device " + deviceHash); }
    }

    public abstract class AudienceAd : IDisposable
    {
        protected readonly string placementId;
        protected bool loaded, disposed;

        protected AudienceAd(string placementId) { this.placementId = placementId; }

        /// <summary>
        /// Does nothing in this stub, unlike the SDK, which ties the ad to the given object.
        /// </summary>
        public void Register(GameObject gameObject) { }

        public void Dispose() { disposed = true; loaded = false; }

        protected bool Load(Action didLoad)
        {
            if (disposed) return false;
            loaded = true;
            Debug.Log("[ads] audience network loaded " + placementId);
            didLoad?.Invoke();
            return true;
        }

        protected bool Play(Action impression, Action finish)
        {
            if (!loaded || disposed) return false;
            loaded = false;
            Debug.Log("[ads] audience network shown " + placementId);
            impression?.Invoke();
            NextFrame.Run(() => { if (!disposed) finish(); });
            return true;
        }
    }

    public class InterstitialAd : AudienceAd
    {
        public Action InterstitialAdDidLoad, InterstitialAdWillLogImpression, InterstitialAdDidClick,
            InterstitialAdDidClose, InterstitialAdActivityDestroyed;
        /// <summary>
        /// Never called in this stub, where loading cannot fail, unlike the SDK, which reports
        /// failed requests such as having no ad to fill.
        /// </summary>
        public Action<string> InterstitialAdDidFailWithError;

        public InterstitialAd(string placementId) : base(placementId) { }

        public bool LoadAd() { return Load(InterstitialAdDidLoad); }

        public bool Show() { return Play(InterstitialAdWillLogImpression, () => InterstitialAdDidClose?.Invoke()); }
    }

    public class RewardedVideoAd : AudienceAd
    {
        public Action RewardedVideoAdDidLoad, RewardedVideoAdComplete, RewardedVideoAdWillLogImpression,
            RewardedVideoAdDidClick, RewardedVideoAdDidClose, RewardedVideoAdActivityDestroyed;
        public Action<string> RewardedVideoAdDidFailWithError;

        public RewardedVideoAd(string placementId) : base(placementId) { }

        public bool LoadAd() { return Load(RewardedVideoAdDidLoad); }

        public bool Show()
        {
            return Play(RewardedVideoAdWillLogImpression, () =>
            {
                RewardedVideoAdComplete?.Invoke();
                RewardedVideoAdDidClose?.Invoke();
            });
        }
    }

    public class AdView : AudienceAd
    {
        public Action AdViewDidLoad, AdViewWillLogImpression, AdViewDidClick, AdViewDidFinishClick;
        public Action<string> AdViewDidFailWithError;

        public AdView(string placementId, AdSize size) : base(placementId) { }

        public bool IsShown { get; private set; }

        public bool LoadAd() { return Load(AdViewDidLoad); }

        /// <summary>
        /// Only logs and sets IsShown, so no banner appears, unlike the SDK, which draws one at y.
        /// </summary>
        public bool Show(double y)
        {
            if (disposed) return false;
            IsShown = true;
            Debug.Log("[ads] audience network banner shown " + placementId + " at y " + y);
            return true;
        }
    }
}

namespace AudienceNetwork.Utility
{
    public static class AdUtility
    {
        // Pixels to density-independent points; the stand-in screen has density 1.
        public static double convert(double deviceSize) { return deviceSize; }
    }
}
