#if true

using UnityEngine;
using System.Collections.Generic;
using AudienceNetwork;
using AudienceNetwork.Utility;

using Facebook.Unity;

namespace ELBELIA
{
    public class NetworkFacebook : AdNetwork
    {
        private GameObject _handler;

        private string _imagePlacementId;
        private bool _imageLoaded;
        private bool _imageClosed;

        private InterstitialAd interstitialAd;

        private string _videoPlacementId;
        private bool _videoLoaded;
        private bool _videoClosed;
        private bool _rewardsReceived;
        private RewardedVideoAd rewardedVideo;

        private string _bannerPlacementId;

        private AdView bannerAdView;

        public NetworkFacebook(GameObject handler, NetworkParams[] parameters)
        {
            _handler = handler;

            if (enableTestMode)
            {
                AdSettings.AddTestDevice("YOUR_TEST_DEVICE_HASH");
            }
            
            Initialize(parameters);
        }

        public override void InitImage(string[] parameters)
        {
            _imagePlacementId = parameters[0];
            
            DebugLog("Init Image with imagePlacementId: " + _imagePlacementId);
            
            if (string.IsNullOrEmpty(_imagePlacementId))
            {
                DebugLog("Failed to initialize Image. placementId is null or empty.");
                return;
            }

            InitImageWithUnitId(_imagePlacementId);
        }

        public override void InitVideo(string[] parameters)
        {
            _videoPlacementId = parameters[0];

            DebugLog("Init Video with videoPlacementId: " + _videoPlacementId);
            
            if (string.IsNullOrEmpty(_videoPlacementId))
            {
                DebugLog("Failed to initialize Image. placementId is null or empty.");
                return;
            }

            InitVideoWithUnitId(_videoPlacementId);
        }

        public override void InitBanner(string[] parameters)
        {
            _bannerPlacementId = parameters[0];
            
            DebugLog("Init Banner with bannerPlacementId: " + _bannerPlacementId);
            
            if (parameters.Length > 1)
            {
                _bannerReloadTime = float.Parse(parameters[1], System.Globalization.CultureInfo.InvariantCulture);
                DebugLog("reload time:" + _bannerReloadTime + ", parameter: " + parameters[1]);
            }
            
            if (string.IsNullOrEmpty(_bannerPlacementId))
            {
                DebugLog("Failed to initialize Banner. placementId is null or empty.");
            }
        }

        public override bool IsAdAvailable(string placeId, string adType, bool incrementRuns = false)
        {
            bool available = false;
            switch (adType)
            {
                case "image":
                    // A failed load leaves no image: ask for a new one, so a later check can find it.
                    if (interstitialAd == null && !string.IsNullOrEmpty(_imagePlacementId)) InitImageWithUnitId(_imagePlacementId);
                    available = interstitialAd != null && _imageLoaded;
                    if (!available)
                    {
                        DebugLog("Image is NOT available.");
                    }
                    else
                    {
                        DebugLog("Image is available.");
                    }
                    return available;
                case "video":
                    if (rewardedVideo == null && !string.IsNullOrEmpty(_videoPlacementId)) InitVideoWithUnitId(_videoPlacementId);
                    available = rewardedVideo != null && _videoLoaded;
                    if (!available)
                    {
                        DebugLog("Video is NOT available.");
                    }
                    else
                    {
                        DebugLog("Video is available.");
                    }
                    return available;
                case "banner":
                    available = true;
                        DebugLog("Banner is available.");
                    return available;
            }

            return available;
        }

        public override bool PlayAd(string placeId, string adType, Dictionary<string, string> parameters = null)
        {
            bool success = false;
            switch (adType)
            {
                case "image":
                    if (interstitialAd != null && _imageLoaded)
                    {
                        DebugLog("Image Show");
                        success = true;
                        startedPlaceId = placeId;
                        _imageLoaded = false;
                        _imageClosed = false;
                        interstitialAd.Show();
                    }
                    break;
                case "video":
                    if (rewardedVideo != null && _videoLoaded)
                    {
                        DebugLog("Video Show");
                        success = true;
                        startedPlaceId = placeId;
                        _videoLoaded = false;
                        _videoClosed = false;
                        _rewardsReceived = false;
                        rewardedVideo.Show();
                    }
                    break;
                case "banner":
                    
                    _bannerPosition = BannerPosition.top;
                    if (parameters != null && parameters.ContainsKey("am.kAdsSettingsPlacePosition"))
                    {
                        _bannerPosition = int.Parse(parameters["am.kAdsSettingsPlacePosition"]);
                    }

                    DebugLog("Banner Show: " + _bannerPosition);
                

                    StartBannerWithUnitId(_bannerPlacementId);

                    break;
            }
            return success;
        }


        public override void CancelBanner()
        {
            DebugLog("CancelBanner: " + _bannerPosition);
            
            _bannerCanceled = true;
            _bannerState = 0;
                
            AdBannerHidden();
            if (bannerAdView != null)
            {
                try
                {
                    bannerAdView.Dispose();
                }
                finally
                {
                    bannerAdView = null;
                }
            }
        }

        public override void UpdateBanner()
        {
            if (bannerAdView != null && _bannerState != 0)
            {
                DebugLog("UpdateBanner position: " + _bannerPosition);
                bannerAdView.LoadAd();
            }
        }

        private void InitImageWithUnitId(string adUnitId)
        {
            #if !UNITY_EDITOR && (UNITY_ANDROID || UNITY_IPHONE)
            DebugLog("Initialize Image using placementId: " + adUnitId);
            
            if (interstitialAd != null)
            {
                interstitialAd.Dispose();
            }
            
            this.interstitialAd = new InterstitialAd(adUnitId);
            
            interstitialAd.Register(_handler);

            // Set delegates
            interstitialAd.InterstitialAdDidLoad = (delegate ()
            {
                DebugLog("Image ad loaded.");
                this._imageLoaded = true;
            });
            interstitialAd.InterstitialAdDidFailWithError = (delegate (string error)
            {
                DebugLog("Image ad failed to load with error: " + (error != null ? error : "null"));
                this.interstitialAd.Dispose();
                this.interstitialAd = null;
            });
            interstitialAd.InterstitialAdWillLogImpression = (delegate ()
            {
                DebugLog("Image ad logged impression.");
            });
            interstitialAd.InterstitialAdDidClick = (delegate ()
            {
                DebugLog("Image ad clicked.");
            });
            interstitialAd.InterstitialAdDidClose = (delegate ()
            {
                 DebugLog("Image ad closed.");
                 if (!this._imageClosed)
                 {
                     this._imageClosed = true;

                     AdFinished(startedPlaceId);
                     
                     this.InitImageWithUnitId(this._imagePlacementId);
                 }
            });
            interstitialAd.InterstitialAdActivityDestroyed = (delegate ()
            {
                DebugLog("Image activity destroyed.");
                 if (!this._imageClosed)
                 {
                     this._imageClosed = true;

                     AdFinished(startedPlaceId);
                     
                     this.InitImageWithUnitId(this._imagePlacementId);
                 }
            });

            // Initiate load of an ad.
            interstitialAd.LoadAd();
            #endif
        }

        private void InitVideoWithUnitId(string adUnitId)
        {
            #if !UNITY_EDITOR && (UNITY_ANDROID || UNITY_IPHONE)
            DebugLog("Initialize Video using placementId: " + adUnitId);
            
            if (rewardedVideo != null)
            {
                rewardedVideo.Dispose();
            }
            
            this.rewardedVideo = new RewardedVideoAd(adUnitId);
            rewardedVideo.Register(_handler);

            rewardedVideo.RewardedVideoAdDidLoad = (delegate ()
            {
                DebugLog("Video ad loaded.");
                this._videoLoaded = true;
            });
            rewardedVideo.RewardedVideoAdComplete = (delegate ()
            {
                DebugLog("Video ad complete.");
                this._rewardsReceived = true;

            });
            rewardedVideo.RewardedVideoAdDidFailWithError = (delegate (string error)
            {
                DebugLog("Video ad failed to load with error: " + (error != null ? error : "null"));
                this.rewardedVideo.Dispose();
                this.rewardedVideo = null;
            });
            rewardedVideo.RewardedVideoAdWillLogImpression = (delegate ()
            {
                DebugLog("Video ad logged impression.");
            });
            rewardedVideo.RewardedVideoAdDidClick = (delegate ()
            {
                DebugLog("Video ad clicked.");
            });
            rewardedVideo.RewardedVideoAdDidClose = (delegate ()
            {
                DebugLog("Video ad closed.");
                if (!this._videoClosed)
                {
                    this._videoClosed = true;

                    if (_rewardsReceived)
                        RewardsReceived(startedPlaceId);
                    
                    AdFinished(startedPlaceId);
                    
                    this.InitVideoWithUnitId(this._videoPlacementId);
                }
            });
            rewardedVideo.RewardedVideoAdActivityDestroyed = (delegate ()
            {
                DebugLog("Video activity destroyed.");
                 if (!this._videoClosed)
                 {
                     this._videoClosed = true;

                     AdFinished(startedPlaceId);
                     
                     this.InitVideoWithUnitId(this._videoPlacementId);
                 }
            });

            // Initiate load of an ad.
            rewardedVideo.LoadAd();
            #endif
        }

        private void StartBannerWithUnitId(string placementId)
        {
            #if !UNITY_EDITOR && (UNITY_ANDROID || UNITY_IPHONE)
            DebugLog("StartBannerWithUnitId: " + placementId);
            _bannerCanceled = false;
            
            if (bannerAdView == null)
            {
                bannerAdView = new AdView(placementId, AdSize.BANNER_HEIGHT_50);
                bannerAdView.Register(_handler);

                // Set delegates
                bannerAdView.AdViewDidLoad = (delegate ()
                {
                    DebugLog("Banner loaded. Canceled: " + _bannerCanceled);

                    if (!_bannerCanceled && _bannerState == 0 && bannerAdView != null)
                    {
                        double pos = (_bannerPosition == BannerPosition.top) ? 0 : AdUtility.convert(Screen.height) - 50;
                        bannerAdView.Show(pos);
                        _bannerState = (_bannerPosition == BannerPosition.top) ? 1 : -1;
                        AdBannerShown(_bannerPosition);
                    }
                
                });
                bannerAdView.AdViewDidFailWithError = (delegate (string error)
                {
                    DebugLog("Banner failed to load with error: " + (error != null ? error : "null"));
                    CancelBanner();

                });
                bannerAdView.AdViewWillLogImpression = (delegate ()
                {
                    DebugLog("Banner logged impression.");
                });
                bannerAdView.AdViewDidClick = (delegate ()
                {
                    DebugLog("Banner clicked.");
                });
                bannerAdView.AdViewDidFinishClick = (delegate ()
                {
                    DebugLog("Banner finish click.");
                });

            }
            bannerAdView.LoadAd();
            #endif
        }


        /// <summary>
        /// Facebook Analytics
        /// </summary>

        public override void InitTracking(string[] parameters)
        {
            if (parameters != null && parameters.Length > 0)
            {
                _revenueMultiplier = float.Parse(parameters[0], System.Globalization.CultureInfo.InvariantCulture);
            }
                
            DebugLog("Init Tracking, revenue multiplier: " + _revenueMultiplier);

            InitFacebook();

        }

        private static InitDelegate gp;
        
        public override void ActivateApp()
        {
            DebugLog("Activate App");

            InitFacebook();

        }

        public override bool TrackPurchase(string productId, float revenue, string currencyCode)
        {
            if (!FB.IsInitialized)
                return false;

            DebugLog("Track purchase: " + productId + ", revenue: " + revenue + " " + currencyCode);
            
            FB.LogPurchase(revenue * _revenueMultiplier, currencyCode);

            return true;
        }

        public override bool TrackEvent(string eventKey, Dictionary<string, object> dic = null)
        {
            if (!FB.IsInitialized)
                return false;

            DebugLog("Track event: " + eventKey);

            if (dic == null)
                FB.LogAppEvent(eventKey);
            else
            {
                Dictionary<string, string> stringParams = new Dictionary<string, string>();

                foreach (KeyValuePair<string, object> entry in dic)
                {
                    stringParams.Add(entry.Key, System.Convert.ToString(entry.Value, System.Globalization.CultureInfo.InvariantCulture));
                }
                
                FB.LogAppEvent(eventKey, 0, dic);
            }
            
            return true;
        }


        private void InitFacebook()
        {
            if(FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                //Handle FB.Init
                FB.Init( delegate()
                {
                    FB.ActivateApp();
                });
            }

        }

    }

}

#endif
