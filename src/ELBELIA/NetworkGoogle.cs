#if true
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ELBELIA
{
    public class NetworkGoogle : AdNetwork
    {
        private string _appId;
        private bool _appInitialized;

        private string _imageUnitId;
        private InterstitialAd interstitialImage;

        private bool _rewardsReceived;
        private string _videoUnitId;
        private RewardBasedVideoAd rewardVideo;

        private string _bannerUnitId;
        private bool _bannerLoaded;

        private int tryReload = 1;

        private BannerView bannerView;

        public NetworkGoogle(NetworkParams[] parameters) : base(parameters)
        {
        }

        #region ------------------ Mobile Ads Initialization

        private void InitMobileAds(string appId)
        {
            if (_appInitialized)
                return;

            _appInitialized = true;
            _appId = appId;

            MobileAds.Initialize(_appId);
        }

        #endregion

        #region ------------------ IMAGE

        public override void InitImage(string[] parameters)
        {
            InitMobileAds(parameters[0]);

            _imageUnitId = parameters.Length > 1 ? parameters[1] : null;

            DebugLog("Init Image with imageUnitId: " + _imageUnitId);

            if (string.IsNullOrEmpty(_imageUnitId))
            {
                DebugLog("Failed to initialize Image. UnitID is null or empty.");
                return;
            }

            InitImageWithUnitId(_imageUnitId);
        }

        public override void InitVideo(string[] parameters)
        {
            InitMobileAds(parameters[0]);

            _videoUnitId = parameters.Length > 1 ? parameters[1] : null;

            DebugLog("Init Video with videoUnitId: " + _videoUnitId);

            if (string.IsNullOrEmpty(_videoUnitId))
            {
                DebugLog("Failed to initialize Video. UnitID is null or empty.");
                return;
            }


            rewardVideo = RewardBasedVideoAd.Instance;
            rewardVideo.OnAdLoaded += VideoLoaded;
            rewardVideo.OnAdFailedToLoad += VideoFailedToLoad;
            rewardVideo.OnAdOpening += VideoOpened;
            rewardVideo.OnAdStarted += VideoStarted;
            rewardVideo.OnAdRewarded += VideoRewarded;
            rewardVideo.OnAdClosed += VideoClosed;
            rewardVideo.OnAdLeavingApplication += VideoLeftApplication;

            // Load the rewarded video ad with the request.
            AdRequest request = new AdRequest.Builder().Build();
            rewardVideo.LoadAd(request, _videoUnitId);
        }

        /// <summary>
        /// Banner...
        /// </summary>
        /// <param name="parameters"></param>
        public override void InitBanner(string[] parameters)
        {

            InitMobileAds(parameters[0]);
            _bannerUnitId = parameters.Length > 1 ? parameters[1] : null;

            DebugLog("Init Banner with bannerUnitId: " + _bannerUnitId);

            if (string.IsNullOrEmpty(_bannerUnitId))
            {
                DebugLog("Failed to initialize Banner. UnitID is null or empty.");
            }
        }

        public override bool IsAdAvailable(string placeId, string adType, bool incrementRuns = false)
        {
            bool available = false;
            switch (adType)
            {
                case "image":
                    // A failed load leaves no image: ask for a new one, so a later check can find it.
                    if (interstitialImage == null && !string.IsNullOrEmpty(_imageUnitId)) InitImageWithUnitId(_imageUnitId);
                    available = interstitialImage != null && interstitialImage.IsLoaded();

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
                    available = rewardVideo != null && rewardVideo.IsLoaded();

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
                    if (interstitialImage != null && interstitialImage.IsLoaded()) {
                        DebugLog("Image Show.");
                        success = true;
                        startedPlaceId = placeId;
                        interstitialImage.Show();
                    }
                    break;
                case "video":
                    if (rewardVideo != null && rewardVideo.IsLoaded())
                    {
                        DebugLog("Video Show.");
                        success = true;
                        _rewardsReceived = false;
                        startedPlaceId = placeId;
                        rewardVideo.Show();
                    }
                    break;
                case "banner":
                    
                    _bannerPosition = BannerPosition.top;
                    if (parameters != null && parameters.ContainsKey("am.kAdsSettingsPlacePosition"))
                    {
                        _bannerPosition = int.Parse(parameters["am.kAdsSettingsPlacePosition"]);
                    }

                    DebugLog("Banner Show: " + _bannerPosition);
                
                
                    StartBannerWithUnitId(_bannerUnitId);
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

            if (_bannerLoaded && bannerView != null)
            {
                try
                {
                    bannerView.Destroy();
                    bannerView = null;
                }
                catch(Exception e)
                {
                    DebugLog(e.Message);
                }
            }
        }

        public override void UpdateBanner()
        {
            if (_bannerLoaded && bannerView != null && _bannerState != 0)
            {
                DebugLog("UpdateBanner position: " + _bannerPosition);
                bannerView.LoadAd(CreateAdRequest());
            }
        }



        #region ------------------ Utility

        private AdRequest CreateAdRequest()
        {
            var request = new AdRequest.Builder().Build();

            if (enableTestMode)
            {
                request.TestDevices.Add("YOUR_TEST_DEVICE_ID_1");
                request.TestDevices.Add("YOUR_TEST_DEVICE_ID_2");
                request.TestDevices.Add("YOUR_TEST_DEVICE_ID_3");
                request.TestDevices.Add("YOUR_TEST_DEVICE_ID_4");
                request.TestDevices.Add("YOUR_TEST_DEVICE_ID_5");
            }

            return request;
        }
        #endregion


        #region ------------------ Interstitial Methods

        private void InitImageWithUnitId(string adUnitId)
        {

            DebugLog("Initialize Image using UnitID: " + adUnitId);

            interstitialImage = new InterstitialAd(adUnitId);

            interstitialImage.OnAdLoaded += ImageLoaded;

            interstitialImage.OnAdFailedToLoad += ImageFailedToLoad;

            interstitialImage.OnAdOpening += ImageOpened;

            interstitialImage.OnAdClosed += ImageClosed;

            interstitialImage.OnAdLeavingApplication += ImageClicked;

            interstitialImage.LoadAd(CreateAdRequest());
        }

        #endregion

        #endregion



        #region ------------------ BANNER

        private void StartBannerWithUnitId(string adUnitId)
        {
            DebugLog("StartBannerWithUnitId: " + adUnitId);
            _bannerCanceled = false;
            _bannerLoaded = false;

            if (bannerView == null)
            {
                bannerView = new BannerView
                    (
                        adUnitId,
                        AdSize.Banner,
                        (_bannerPosition == BannerPosition.top) ? AdPosition.Top : AdPosition.Bottom
                    );
                bannerView.OnAdLoaded += BannerLoaded;
                bannerView.OnAdFailedToLoad += BannerFailedToLoad;
                bannerView.OnAdOpening += BannerOpened;
                bannerView.OnAdClosed += BannerClosed;
                bannerView.OnAdLeavingApplication += BannerClicked;

            }
            else
            {
                bannerView.SetPosition((_bannerPosition == BannerPosition.top) ? AdPosition.Top : AdPosition.Bottom);
            }
            bannerView.LoadAd(CreateAdRequest());

        }

        #endregion



        #region ------------------ CALLBACK

        #region -------------------------> IMAGE

        public void ImageLoaded(object sender, EventArgs args)
        {
            DebugLog("Image loaded.");
        }

        public void ImageFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            DebugLog("Image failed to load: " + args.Message);

            var imgInterstitial = interstitialImage;
            interstitialImage = null;
            imgInterstitial.Destroy();
        }

        public void ImageOpened(object sender, EventArgs args)
        {
            DebugLog("Image opened.");
        }

        public void ImageClosed(object sender, EventArgs args)
        {
            DebugLog("Image closed.");
            var imgInterstitial = interstitialImage;


            if (startedPlaceId != null)
            {
                AdFinished(startedPlaceId);
            }

            InitImageWithUnitId(_imageUnitId);

            imgInterstitial.Destroy();

        }

        public void ImageClicked(object sender, EventArgs args)
        {
            DebugLog("Image clicked.");
        }

        #endregion

        #region -------------------------> VIDEO

        public void VideoLoaded(object sender, EventArgs args)
        {
            DebugLog("Video loaded.");
            tryReload = 1;
        }

        public void VideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            DebugLog("Video failed to load: " + args.Message);

            if (tryReload > 0)
            {
                tryReload--;
                // In order to reuse RewardBasedVideoAd object, you must load ad using
                // `Load` method again.
                AdRequest request = new AdRequest.Builder().Build();
                rewardVideo.LoadAd(request, _videoUnitId);
            }
            else
            {
                rewardVideo = null;
            }
        }

        public void VideoOpened(object sender, EventArgs args)
        {
            DebugLog("Video opened.");
        }

        public void VideoClosed(object sender, EventArgs args)
        {
            DebugLog("Video closed.");

            if (startedPlaceId != null)
            {
                if (_rewardsReceived)
                    RewardsReceived(startedPlaceId);

                AdFinished(startedPlaceId);
            }

            AdRequest request = new AdRequest.Builder().Build();
            rewardVideo.LoadAd(request, _videoUnitId);
        }

        public void VideoStarted(object sender, EventArgs args)
        {
            DebugLog("Video Started.");

        }

        public void VideoRewarded(object sender, Reward args)
        {
            DebugLog("Video received reward " + args.Amount + " " + args.Type);

            _rewardsReceived = true;
        }

        public void VideoLeftApplication(object sender, EventArgs args)
        {
            DebugLog("Video left application");
        }

        #endregion

        #region -------------------------> BANNER

        public void BannerLoaded(object sender, EventArgs args)
        {

            //Show the banner
            DebugLog("Banner loaded. Canceled: " + _bannerCanceled);

            if (_bannerCanceled)
            {
                
                _bannerLoaded = false;

                if (bannerView != null)
                {
                    try
                    {
                        bannerView.Destroy();
                        bannerView = null;
                    }
                    catch(Exception e)
                    {
                        DebugLog(e.Message);
                    }
                }
                
            }
            else
            {
                _bannerLoaded = true;
                if (bannerView != null && _bannerState == 0)
                {
                    
                    bannerView.Show();
                    _bannerState = (_bannerPosition == BannerPosition.top) ? 1 : -1;
                    
                    AdBannerShown(_bannerPosition);
                }
            }
        }

        public void BannerFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            DebugLog("Banner failed to load: " + args.Message);
            CancelBanner();

        }

        public void BannerOpened(object sender, EventArgs args)
        {
            DebugLog("Banner opened.");
        }

        public void BannerClosed(object sender, EventArgs args)
        {
            DebugLog("Banner closed.");
        }

        public void BannerClicked(object sender, EventArgs args)
        {
            DebugLog("Banner clicked.");
        }
        #endregion


        #endregion

    }
}

#endif
