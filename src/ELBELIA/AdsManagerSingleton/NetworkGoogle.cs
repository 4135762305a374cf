/*
 * Serves interstitial image, interstitial video and banner ads through the GoogleMobileAds.Api
 * types. The Init methods store a unit ID taken from parameters[1]. Image and video then create an
 * interstitial and start loading it, while the banner only keeps its ID until PlayAd builds the
 * view. IsAdAvailable recreates a missing interstitial and reports whether it has loaded, and
 * PlayAd shows it and records startedPlaceId. A load failure destroys the interstitial and nulls
 * it. A close reports AdFinished when a place is recorded, then loads a replacement before
 * destroying the shown ad.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELBELIA.AdsManagerSingleton
{
	public class NetworkGoogle : AdNetwork
	{
		public NetworkGoogle(NetworkParams[] parameters) : base(parameters)
		{
		}

		///////////////////////////////////////////////////////////////// INITIALIZATIONS

		public override void InitImage(string[] parameters)
		{
			// The unit ID is read from index 1 and index 0 is never read, so the array needs at
			// least two entries or indexing throws.
			_imageUnitId = parameters[1];
			DebugLog("Init Image with imageUnitId: " + _imageUnitId);
			// An empty ID is kept in the field, and IsAdAvailable checks it before trying to
			// create an interstitial, so no ad is ever requested for this type.
			if (string.IsNullOrEmpty(_imageUnitId))
			{
				DebugLog("Failed to initialize Image. UnitID is null or empty.");
				return;
			}

			InitImageWithUnitId(_imageUnitId);
		}

		public override void InitVideo(string[] parameters)
		{
			_videoUnitId = parameters[1];
			DebugLog("Init Video with videoUnitId: " + _videoUnitId);
			if (string.IsNullOrEmpty(_videoUnitId))
			{
				DebugLog("Failed to initialize Video. UnitID is null or empty.");
				return;
			}

			InitVideoWithUnitId(_videoUnitId);
		}

		public override void InitBanner(string[] parameters)
		{
			// Only the ID is stored here; the BannerView is created later by StartBannerWithUnitId
			// when PlayAd asks for a banner.
			_bannerUnitId = parameters[1];
			DebugLog("Init Banner with bannerUnitId: " + _bannerUnitId);
			if (string.IsNullOrEmpty(_bannerUnitId))
			{
				DebugLog("Failed to initialize Banner. UnitID is null or empty.");
				return;
			}
		}

		///////////////////////////////////////////////////////////////// CHECK AD AVAILABILITY

		public override bool IsAdAvailable(string placeId, string adType, bool incrementRuns = false)
		{
			bool isAvialable = false;
			switch (adType)
			{
			case AdsManager.kAdsSettingsTypeImage:
				// A failed load leaves no image: ask for a new one, so a later check can find it.
				if (interstitialImage == null && !string.IsNullOrEmpty(_imageUnitId)) InitImageWithUnitId(_imageUnitId);
				// IsLoaded is false straight after a fresh request, so the check that recreates a
				// failed ad still reports it unavailable, and only a later check can find it
				// loaded.
				isAvialable = interstitialImage != null && interstitialImage.IsLoaded();
				if (!isAvialable)
				{
					DebugLog("Image is NOT available.");
				} else
				{
					DebugLog("Image is available.");
				}
				break;

			case AdsManager.kAdsSettingsTypeVideo:
				if (interstitialVideo == null && !string.IsNullOrEmpty(_videoUnitId)) InitVideoWithUnitId(_videoUnitId);
				isAvialable = interstitialVideo != null && interstitialVideo.IsLoaded();
				if (!isAvialable)
				{
					DebugLog("Video is NOT available.");
				} else
				{
					DebugLog("Video is available.");
				}
				break;

			case AdsManager.kAdsSettingsTypeBanner:
				// Banners are requested on demand in PlayAd, so this case reports them available
				// with no load check.
				isAvialable = true;
				DebugLog("Banner is available.");
				break;
			}
			return isAvialable;
		}

		///////////////////////////////////////////////////////////////// PLAY ADS PART

		public override bool PlayAd(string placeId, string adType, Dictionary<string,string> parameters = null)
		{
			// Only an interstitial that has already loaded returns true; the banner case always
			// returns false because its result arrives later in BannerLoaded.
			bool isAdShouldBeShown = false;
			switch (adType)
			{
			case AdsManager.kAdsSettingsTypeImage:
				if (interstitialImage != null && interstitialImage.IsLoaded())
				{
					DebugLog("Image Show.");
					isAdShouldBeShown = true;
					// Kept so the close callback can report AdFinished for the place that started
					// the show.
					startedPlaceId = placeId;
					interstitialImage.Show();
				}
				break;

			case AdsManager.kAdsSettingsTypeVideo:
				if (interstitialVideo != null && interstitialVideo.IsLoaded())
				{
					DebugLog("Video Show.");
					isAdShouldBeShown = true;
					startedPlaceId = placeId;
					interstitialVideo.Show();
				}
				break;

			case AdsManager.kAdsSettingsTypeBanner:
				// Defaults to top; a supplied position is parsed with int.Parse, which throws on
				// text that is not a number, and any value other than top gives a bottom-left
				// banner.
				_bannerPosition = BannerPosition.top;
				if (parameters != null && parameters.ContainsKey(AdsManager.kAdsSettingsPlacePosition))
				{
					_bannerPosition = int.Parse(parameters[AdsManager.kAdsSettingsPlacePosition]);
				}
				DebugLog("Banner Show: " + _bannerPosition);
				// An existing BannerView is reused, so a changed position takes effect only after
				// CancelBanner has destroyed the old view.
				StartBannerWithUnitId(_bannerUnitId);
				break;
			}
			return isAdShouldBeShown;
		}

		public override void CancelBanner()
		{
			DebugLog("CancelBanner: " + _bannerPosition);
			if (bannerView != null)
			{
				bannerView.Destroy();
			}
			// Clearing the reference makes the next PlayAd build a fresh view at the current
			// position.
			bannerView = null;

			// AdBannerHidden fires only when BannerLoaded had marked a banner as shown, so
			// cancelling a banner that never loaded stays silent.
			if (_bannerState != 0)
			{
				_bannerState = 0;
				AdBannerHidden();
			}
		}

		///////////////////////////////////////////////////////////////// INTERNAL AD IMAGE LOADERS

		private GoogleMobileAds.Api.AdRequest CreateAdRequest()
		{
			var requestBuilder = new GoogleMobileAds.Api.AdRequest.Builder();

			var request = requestBuilder.Build();

			// In test mode four fixed device IDs are added to the request's TestDevices list.
			if (enableTestMode)
			{
				request.TestDevices.Add("TEST_DEVICE_ID_1");
				request.TestDevices.Add("TEST_DEVICE_ID_2");
				request.TestDevices.Add("TEST_DEVICE_ID_3");
				request.TestDevices.Add("TEST_DEVICE_ID_4");
			}

			return request;
		}

		private void InitImageWithUnitId(string adUnitId)
		{
			// Overwrites interstitialImage with a new ad and starts loading it; any previous
			// instance must be destroyed by the caller, as ImageClosed does after this returns.
			DebugLog("Initialize Image using UnitID: " + adUnitId);

			// Create an interstitial.
			interstitialImage = new GoogleMobileAds.Api.InterstitialAd(adUnitId);

			// Register for ad events.
			interstitialImage.OnAdLoaded += ImageLoaded;
			interstitialImage.OnAdFailedToLoad += ImageFailedToLoad;
			interstitialImage.OnAdOpening += ImageOpened;
			interstitialImage.OnAdClosed += ImageClosed;
			interstitialImage.OnAdLeavingApplication += ImageClicked;

			//// Load an interstitial ad.
			interstitialImage.LoadAd(CreateAdRequest());
		}

		private void InitVideoWithUnitId(string adUnitId)
		{
			DebugLog("Initialize Video using UnitID: " + adUnitId);

			// Create an interstitial.
			interstitialVideo = new GoogleMobileAds.Api.InterstitialAd(adUnitId);

			// Register for ad events.
			interstitialVideo.OnAdLoaded += VideoLoaded;
			interstitialVideo.OnAdFailedToLoad += VideoFailedToLoad;
			interstitialVideo.OnAdOpening += VideoOpened;
			interstitialVideo.OnAdClosed += VideoClosed;
			interstitialVideo.OnAdLeavingApplication += VideoClicked;

			//// Load an interstitial ad.
			interstitialVideo.LoadAd(CreateAdRequest());
		}

		private void StartBannerWithUnitId(string adUnitId)
		{
			DebugLog("Initialize Banner using UnitID :" + adUnitId);

			// The view and its handlers are created only once, so later calls issue a new load on
			// the same view without subscribing the handlers again.
			if (bannerView == null)
			{
				// Create a banner.
				bannerView = new GoogleMobileAds.Api.BannerView(adUnitId, GoogleMobileAds.Api.AdSize.Banner, _bannerPosition == BannerPosition.top ? GoogleMobileAds.Api.AdPosition.TopLeft : GoogleMobileAds.Api.AdPosition.BottomLeft);

				// Register for ad events.
				bannerView.OnAdLoaded += BannerLoaded;
				bannerView.OnAdFailedToLoad += BannerFailedToLoad;
				bannerView.OnAdOpening += BannerOpened;
				bannerView.OnAdClosed += BannerClosed;
				bannerView.OnAdLeavingApplication += BannerClicked;
			}

			bannerView.LoadAd(CreateAdRequest());
		}

		///////////////////////////////////////////////////////////////// AD CALLBACKS

		public void ImageLoaded(object sender, EventArgs args)
		{
			DebugLog("Image loaded.");
		}

		public void ImageFailedToLoad(object sender, GoogleMobileAds.Api.AdFailedToLoadEventArgs args)
		{
			DebugLog("Image failed to load: " + args.Message);

			// The field is cleared before Destroy so the next IsAdAvailable check sees null and
			// requests a new interstitial.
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

			// The shown ad is held in a local because InitImageWithUnitId overwrites the field,
			// and it is destroyed only after its replacement has started loading.
			var imgInterstitial = interstitialImage;
			// Clearing startedPlaceId after the report keeps a later close from finishing the same
			// place twice.
			if (startedPlaceId != null)
			{
				AdFinished(startedPlaceId);
				startedPlaceId = null;
			}
			InitImageWithUnitId(_imageUnitId);
			imgInterstitial.Destroy();
		}

		public void ImageClicked(object sender, System.EventArgs args)
		{
			DebugLog("Image clicked.");
		}

		public void VideoLoaded(object sender, EventArgs args)
		{
			DebugLog("Video loaded.");
		}

		public void VideoFailedToLoad(object sender, GoogleMobileAds.Api.AdFailedToLoadEventArgs args)
		{
			DebugLog("Video failed to load: " + args.Message);

			var vidInterstitial = interstitialVideo;
			interstitialVideo = null;
			vidInterstitial.Destroy();
		}

		public void VideoOpened(object sender, EventArgs args)
		{
			DebugLog("Video opened.");
		}

		public void VideoClosed(object sender, EventArgs args)
		{
			DebugLog("Video closed.");

			// Follows the same order as ImageClosed: report, start the replacement, then destroy
			// the ad that was shown.
			var vidInterstitial = interstitialVideo;
			if (startedPlaceId != null)
			{
				AdFinished(startedPlaceId);
				startedPlaceId = null;
			}
			InitVideoWithUnitId(_videoUnitId);
			vidInterstitial.Destroy();
		}

		public void VideoClicked(object sender, EventArgs args)
		{
			DebugLog("Video clicked.");
		}

		public void BannerLoaded(object sender, EventArgs args)
		{
			DebugLog("Banner loaded.");

			// The state-0 guard stops a reload of an already shown banner from calling Show and
			// AdBannerShown again; the state becomes 1 for top and -1 for bottom.
			if (_bannerState == 0)
			{
				// show banner
				bannerView.Show();
				_bannerState = (_bannerPosition == BannerPosition.top) ? 1 : -1;
				AdBannerShown(_bannerPosition);
			}
		}

		public void BannerFailedToLoad(object sender, GoogleMobileAds.Api.AdFailedToLoadEventArgs args)
		{
			DebugLog("Banner failed to load: " + args.Message);
			// CancelBanner destroys and nulls the view, so the next PlayAd starts over with a new
			// BannerView.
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

		/// <summary>
		/// Each ad object stays null until its Init or PlayAd path creates it, and goes back to
		/// null on a load failure or a cancel.
		/// </summary>
		private string _imageUnitId;
		private GoogleMobileAds.Api.InterstitialAd interstitialImage;

		private string _videoUnitId;
		private GoogleMobileAds.Api.InterstitialAd interstitialVideo;

		private string _bannerUnitId;
		private GoogleMobileAds.Api.BannerView bannerView;
	}
}
