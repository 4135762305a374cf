/*
 * Connects the AdNetwork interface to Unity Ads and Unity Analytics. InitImage, InitVideo and
 * InitBanner each take a game ID followed by placement IDs, store the placements, and pass the
 * game ID to ConfigureWithGameId, which starts Unity Ads at most once. IsAdAvailable rotates
 * through the image or video placements until it finds one that is ready and leaves the rotation
 * index on it. PlayAd then shows that placement and advances the index, and the completion
 * callbacks report back through the base class's AdFinished and RewardsReceived. Banners load
 * asynchronously and are shown when loaded, unless CancelBanner has run in the meantime.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;

namespace ELBELIA
{
    public class NetworkUnity : AdNetwork
    {
        /// <summary>
        /// Set only after Advertisement.Initialize has been called. Later init calls then skip
        /// configuration, so the first game ID that starts Unity Ads stays in use.
        /// </summary>
        private bool configured;
        public string _gameId;

        // IMAGES
        private string[] _placementsImage;
        /// <summary>
        /// Points at the next image placement to check or show. IsAdAvailable and PlayAd share it
        /// and keep it within 0 to _placementsImage.Length - 1 by wrapping to 0.
        /// </summary>
        private int placementImgIndex;

        // VIDEO
        private string[] _placementsVideo;
        private int placementVidIndex;

        // BANNER
        private string _placementBanner;

        public NetworkUnity(NetworkParams[] parameters) : base(parameters)
        {

        }

        /// <summary>
        /// parameters[0] is the game ID and every later entry is a placement ID. For example, {"g",
        /// "p1", "p2"} stores {"p1", "p2"}. With fewer than two entries, the stored placements stay
        /// as they were and no configuration happens.
        /// </summary>
        public override void InitImage(string[] parameters)
        {
            if (parameters.Length >= 2)
            {
                DebugLog("Init Image with gameId: " + parameters[0]);
                _placementsImage = new string[parameters.Length - 1];
                for (int i = 0; i < _placementsImage.Length; i++)
                {
                    DebugLog("Image placementId: " + parameters[i + 1]);
                    _placementsImage[i] = parameters[i + 1];
                }
                ConfigureWithGameId(parameters[0]);
            }
            else
            {
                DebugLog("Failed to initialize Image. PlacementsIds are empty.");
            }
        }

        /// <summary>
        /// Same layout as InitImage: entry 0 is the game ID and the remaining entries become the
        /// video placements.
        /// </summary>
        public override void InitVideo(string[] parameters)
        {
            if (parameters.Length >= 2)
            {
                DebugLog("Init Video with gameId: " + parameters[0]);
                _placementsVideo = new string[parameters.Length - 1];
                for (int i = 0; i < _placementsVideo.Length; i++)
                {
                    DebugLog("Video placementId: " + parameters[i + 1]);
                    _placementsVideo[i] = parameters[i + 1];
                }
                ConfigureWithGameId(parameters[0]);
            }
            else
            {
                DebugLog("Failed to initialize Video. PlacementsIds are empty.");
            }
        }

        /// <summary>
        /// Only parameters[1] is used as the banner placement; any further entries are ignored.
        /// </summary>
        public override void InitBanner(string[] parameters)
        {
            if (parameters.Length >= 2)
            {
                DebugLog("Init Banner with gameId: " + parameters[0] + ", placementId: " + parameters[1]);
                _placementBanner = parameters[1];
                ConfigureWithGameId(parameters[0]);
            }
            else
            {
                DebugLog("Failed to initialize Banner. PlacementId is null or empty.");
            }
        }

        /// <summary>
        /// Returns without touching _gameId once configured is set or when gameId is null or empty.
        /// Before that, every call overwrites _gameId, including calls made while the platform is
        /// unsupported.
        /// </summary>
        private void ConfigureWithGameId(string gameId)
        {
            if (configured || string.IsNullOrEmpty(gameId))
                return;

            _gameId = gameId;

            if (string.IsNullOrEmpty(_gameId))
            {
                DebugLog("Failed to initialize Unity Ads. Game ID is null or empty.");
            }
            else if (!Advertisement.isSupported)
            {
                DebugLog("Unable to initialize Unity Ads. Platform not supported.");
            }
            else if (Advertisement.isInitialized)
            {
                DebugLog("Unity Ads is already initialized.");
            }
            else
            {
                DebugLog("Unity: Initialize Unity Ads using Game ID " + _gameId + " with Test Mode " + (enableTestMode ? "enabled" : "disabled"));
                Advertisement.Initialize(_gameId, enableTestMode);
                configured = true;
            }
        }

        /// <summary>
        /// Returns false until Unity Ads is initialized and for any adType other than image, video
        /// or banner. For image and video, it checks at most Length placements starting at the
        /// current index and stops at the first one that is ready. For example, with 3 placements
        /// and the index at 1, if p[1] is not ready and p[2] is, the index ends at 2 and the method
        /// returns true. If no placement is ready, the index wraps back to where it started.
        /// </summary>
        public override bool IsAdAvailable(string placeId, string adType, bool incrementRuns = false)
        {
            if (!Advertisement.isInitialized)
            {
                return false;
            }
            var result = false;
            switch (adType)
            {
                case "image":
                    if (_placementsImage != null)
                    {
                        for (int i = 0; i < _placementsImage.Length; i++)
                        {
                            result = Advertisement.IsReady(_placementsImage[placementImgIndex]);
                            if (result)
                                break;
                            placementImgIndex++;
                            if (placementImgIndex >= _placementsImage.Length)
                            {
                                placementImgIndex = 0;
                            }
                        }
                    }
                    if (result == false)
                    {
                        DebugLog("Image is NOT available");
                    }
                    else
                    {
                        DebugLog("Image is available");
                    }
                    break;
                case "video":
                    if (_placementsVideo != null)
                    {
                        for (int i = 0; i < _placementsVideo.Length; i++)
                        {
                            result = Advertisement.IsReady(_placementsVideo[placementVidIndex]);
                            if (result)
                                break;
                            placementVidIndex++;
                            if (placementVidIndex >= _placementsVideo.Length)
                            {
                                placementVidIndex = 0;
                            }
                        }
                    }
                    if (result == false)
                    {
                        DebugLog("Video is NOT available");
                    }
                    else
                    {
                        DebugLog("Video is available");
                    }
                    break;
                case "banner":
                    result = true;
                    DebugLog("Banner is available.");
                    break;
            }
            return result;
        }

        /// <summary>
        /// Calls IsAdAvailable first so the index points at a ready placement, then checks
        /// readiness again before showing. startedPlaceId records the caller's placeId so the
        /// finish callbacks can report it. After showing, the index moves on, so the next show
        /// starts from the following placement. The banner case starts the banner but leaves ret
        /// false.
        /// </summary>
        public override bool PlayAd(string placeId, string adType, Dictionary<string, string> parameters = null)
        {
            if (!Advertisement.isInitialized)
            {
                return false;
            }
            bool ret = false;
            if (IsAdAvailable(placeId, adType) == true)
            {
                ShowOptions opts;
                switch (adType)
                {
                    case "image":
                        if (Advertisement.IsReady(_placementsImage[placementImgIndex]))
                        {
                            DebugLog("Image Show");
                            ret = true;
                            startedPlaceId = placeId;
                            opts = new ShowOptions();
                            opts.resultCallback = OnImageFinished;
                            Advertisement.Show(_placementsImage[placementImgIndex], opts);
                            placementImgIndex++;
                            if (placementImgIndex >= _placementsImage.Length)
                            {
                                placementImgIndex = 0;
                            }
                        }
                        break;
                    case "video":
                        if (Advertisement.IsReady(_placementsVideo[placementVidIndex]))
                        {
                            DebugLog("Video Show");
                            ret = true;
                            startedPlaceId = placeId;
                            opts = new ShowOptions();
                            opts.resultCallback = OnVideoFinished;
                            Advertisement.Show(_placementsVideo[placementVidIndex], opts);
                            placementVidIndex++;
                            if (placementVidIndex >= _placementsVideo.Length)
                            {
                                placementVidIndex = 0;
                            }
                        }
                        break;
                    case "banner":
                        // This path always places the banner at the bottom.
                        _bannerPosition = BannerPosition.bottom;
                        DebugLog("Banner Show: " + _bannerPosition);
                        StartBanner();
                        break;
                }
            }
            else
            {
                DebugLog("Can't Play " + adType + ", Not Available");
            }
            return ret;
        }

        /// <summary>
        /// Clears the cancel flag and shows the banner at once if it is already loaded. Otherwise
        /// it starts a load, and OnBannerLoaded shows the banner only if CancelBanner has not set
        /// the flag in the meantime.
        /// </summary>
        private void StartBanner()
        {
            DebugLog("StartBanner");
            _bannerCanceled = false;
            if (Advertisement.Banner.isLoaded)
            {
                ShowBanner();
            }
            else
            {
                BannerLoadOptions opts = new BannerLoadOptions();
                opts.loadCallback = OnBannerLoaded;
                opts.errorCallback = OnBannerError;
                Advertisement.Banner.Load(_placementBanner, opts);
            }
        }

        private void ShowBanner()
        {
            BannerOptions opts = new BannerOptions();
            opts.showCallback = OnBannerShown;
            opts.hideCallback = OnBannerHidden;
            Advertisement.Banner.Show(_placementBanner);
            // _bannerState is 0 while no shown banner has been reported, 1 for top and -1 for any
            // other position. Because AdBannerShown fires only on the change from 0, repeated
            // shows report once until CancelBanner resets the state.
            if (_bannerState == 0)
            {
                _bannerState = _bannerPosition == BannerPosition.top ? 1 : -1;
                AdBannerShown(_bannerPosition);
            }
        }

        /// <summary>
        /// Setting _bannerCanceled stops a load that is still pending from showing the banner.
        /// Resetting _bannerState lets the next show report AdBannerShown again.
        /// </summary>
        public override void CancelBanner()
        {
            DebugLog("CancelBanner: " + _bannerPosition);
            _bannerCanceled = true;
            _bannerState = 0;
            AdBannerHidden();
            // Passing false hides the banner without destroying it, so a later StartBanner finds
            // it loaded and shows it without loading again.
            Advertisement.Banner.Hide(false);
        }

        /// <summary>
        /// Every result, including Skipped and Failed, ends in AdFinished for the recorded place.
        /// Image ads never grant a reward.
        /// </summary>
        private void OnImageFinished(ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    DebugLog("Image completed.");
                    break;
                case ShowResult.Skipped:
                    DebugLog("Image was skipped.");
                    break;
                case ShowResult.Failed:
                    DebugLog("Image failed to show.");
                    break;
            }
            if (startedPlaceId != null)
            {
                AdFinished(startedPlaceId);
            }
        }

        /// <summary>
        /// A reward is granted only when the video result is Finished. AdFinished follows for every
        /// result, and startedPlaceId is not cleared here.
        /// </summary>
        private void OnVideoFinished(ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    DebugLog("Video completed.");
                    break;
                case ShowResult.Skipped:
                    DebugLog("Video was skipped.");
                    break;
                case ShowResult.Failed:
                    DebugLog("Video failed to show.");
                    break;
            }
            if (startedPlaceId != null)
            {
                if (result == ShowResult.Finished)
                {
                    RewardsReceived(startedPlaceId);
                }
                AdFinished(startedPlaceId);
            }
        }

        private void OnBannerLoaded()
        {
            DebugLog("Banner loaded. Canceled: " + _bannerCanceled);
            if (!_bannerCanceled)
            {
                ShowBanner();
            }
        }

        /// <summary>
        /// A load error is only logged: the banner stays hidden and _bannerState is unchanged.
        /// </summary>
        private void OnBannerError(string message)
        {
            DebugLog("Banner Error:" + message);
        }

        private void OnBannerShown()
        {
            DebugLog("Banner Shown.");
        }

        private void OnBannerHidden()
        {
            DebugLog("Banner Hidden.");
        }

        /// <summary>
        /// An optional parameters[0] overrides the revenue multiplier, read with a dot decimal on any
        /// locale; float.Parse throws on text it cannot parse.
        /// </summary>
        public override void InitTracking(string[] parameters)
        {
            if (parameters != null && parameters.Length > 0)
            {
                _revenueMultiplier = float.Parse(parameters[0], System.Globalization.CultureInfo.InvariantCulture);
            }
            DebugLog("Init Tracking, revenue multiplier: " + _revenueMultiplier);
            // Both tracking methods below return false and send nothing while Analytics.enabled is
            // off.
            Analytics.enabled = true;
        }

        public override bool TrackPurchase(string productId, float revenue, string currencyCode)
        {
            if (!Analytics.enabled)
                return false;
            DebugLog("Track purchase: " + productId + ", revenue: " + revenue + " " + currencyCode);
            // Revenue is scaled in float arithmetic before conversion to decimal. For example,
            // 1.99 with a multiplier of 0.5 sends about 0.995.
            Analytics.Transaction(productId, (decimal)(revenue * _revenueMultiplier), currencyCode);
            return true;
        }

        public override bool TrackEvent(string eventKey, System.Collections.Generic.Dictionary<string, object> dic = null)
        {
            if (!Analytics.enabled)
                return false;
            DebugLog("Track event: " + eventKey);
            // A null dictionary uses the overload that takes no parameters, so the event is sent
            // with no attached data.
            if (dic == null)
            {
                Analytics.CustomEvent(eventKey);
            }
            else
            {
                Analytics.CustomEvent(eventKey, dic);
            }
            return true;
        }
    }
}
