// Stand-in for the Google Mobile Ads SDK: ads load at once, a shown interstitial closes on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public enum AdPosition { TopLeft, BottomLeft }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public class AdRequest
    {
        public List<string> TestDevices { get; } = new List<string>();

        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public abstract class AdBase
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        /// <summary>
        /// Handlers added to this and OnAdLeavingApplication are dropped and never run, while the
        /// SDK raises them on failure and on leaving the app.
        /// </summary>
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad { add { } remove { } }
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication { add { } remove { } }

        protected AdBase(string adUnitId) { AdUnitId = adUnitId; }

        public string AdUnitId { get; }
        protected bool loaded, destroyed;

        /// <summary>
        /// The request is ignored; the ad counts as loaded and raises OnAdLoaded inside this call.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            if (destroyed) return;
            loaded = true;
            Debug.Log("[ads] google loaded " + AdUnitId);
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        protected void Open()
        {
            OnAdOpening?.Invoke(this, EventArgs.Empty);
        }

        protected void Close()
        {
            if (!destroyed) OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy() { destroyed = true; loaded = false; }
    }

    public class InterstitialAd : AdBase
    {
        public InterstitialAd(string adUnitId) : base(adUnitId) { }

        public bool IsLoaded() { return loaded && !destroyed; }

        public void Show()
        {
            if (!IsLoaded()) return;
            loaded = false;
            Debug.Log("[ads] google interstitial shown " + AdUnitId);
            Open();
            NextFrame.Run(Close);
        }
    }

    public class BannerView : AdBase
    {
        readonly AdPosition position;

        public BannerView(string adUnitId, AdSize size, AdPosition position) : base(adUnitId) { this.position = position; }

        public bool IsShown { get; private set; }

        public void Show()
        {
            IsShown = loaded && !destroyed;
            Debug.Log("[ads] google banner shown " + AdUnitId + " at " + position);
        }
    }
}
