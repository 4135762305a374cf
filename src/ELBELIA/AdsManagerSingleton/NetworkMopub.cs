/*
 * Shows banner ads only, through the MoPub plugin, using unit IDs handed to InitBanner. InitBanner
 * copies the IDs, subscribes handlers to MoPubManager events and loads the plugins. PlayAd and
 * UpdateBanner create a banner for a randomly chosen ID, and onAdLoaded shows it and records its
 * side in _bannerState. On failure the banner is destroyed and another random ID is tried while
 * the static retry counter, reset to 2 by PlayAd, is not negative.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELBELIA.AdsManagerSingleton
{
	public class NetworkMopub : AdNetwork
	{
		public NetworkMopub(NetworkParams[] parameters) : base(parameters)
		{

		}

		///////////////////////////////////////////////////////////////// INITIALIZATIONS

		public override void InitBanner(string[] parameters)
		{
			DebugLog("Init Banner parameters count: " + parameters.Length);
			// An empty array is only logged and execution continues, leaving adUnitIds empty, so
			// IsAdAvailable then reports no banner.
			if (parameters.Length == 0)
			{
				DebugLog("Failed to initialize Banner. UnitID is null or empty.");
			}

			adUnitIds = new string[parameters.Length];
			Array.Copy(parameters, adUnitIds, parameters.Length);

			// Listen to all MoPub events
			MoPubManager.onAdLoadedEvent += onAdLoaded;
			MoPubManager.onAdFailedEvent += onAdFailed;
			MoPubManager.onAdClickedEvent += onAdClicked;
			MoPubManager.onAdExpandedEvent += onAdExpanded;
			MoPubManager.onAdCollapsedEvent += onAdCollapsed;

			// Create Banner
			MoPub.loadBannerPluginsForAdUnits(this.adUnitIds);
		}

		///////////////////////////////////////////////////////////////// CHECK AD AVAILABILITY

		public override bool IsAdAvailable(string placeId, string adType, bool incrementRuns = false)
		{
			bool isAvialable = false;
			switch (adType)
			{
			case AdsManager.kAdsSettingsTypeBanner:
				// Availability depends only on having at least one unit ID; no load state is
				// checked.
				isAvialable = adUnitIds != null && adUnitIds.Length > 0;
				if (isAvialable)
				{
					DebugLog("Banner is available.");
				} else
				{
					DebugLog("Banner is NOT available.");
				}
				break;
			}
			return isAvialable;
		}

		///////////////////////////////////////////////////////////////// PLAY ADS PART

		public override bool PlayAd(string placeId, string adType, Dictionary<string,string> parameters = null)
		{
			// Always returns false, because the banner appears later when onAdLoaded shows it.
			bool isAdShouldBeShown = false;
			switch (adType)
			{
			case AdsManager.kAdsSettingsTypeBanner:
				_bannerPosition = BannerPosition.top;
				if (parameters != null && parameters.ContainsKey(AdsManager.kAdsSettingsPlacePosition))
				{
					_bannerPosition = int.Parse(parameters[AdsManager.kAdsSettingsPlacePosition]);
				}
				// Allows two retries after the first failure, so one PlayAd makes at most three
				// attempts.
				bannerFailCounter = 2;
				// The integer Random.Range excludes its upper bound, so any index from 0 to
				// Length-1 can be picked.
				shownBannetId = adUnitIds[UnityEngine.Random.Range(0, adUnitIds.Length)];
				DebugLog("Banner Show: " + shownBannetId + ", position: " + _bannerPosition);
				MoPub.createBanner(shownBannetId, _bannerPosition == BannerPosition.top ? MoPubAdPosition.TopCenter : MoPubAdPosition.BottomCenter);
				break;
			}
			return isAdShouldBeShown;
		}

		public override void CancelBanner()
		{
			DebugLog("CancelBanner: " + _bannerPosition);

			// Hides and reports only a banner that was shown, then destroys whatever banner was
			// created, loaded or not.
			if (_bannerState != 0)
			{
				MoPub.showBanner(shownBannetId, false);
				_bannerState = 0;
				AdBannerHidden();
			}

			if (shownBannetId != null)
			{
				MoPub.destroyBanner(shownBannetId);
			}
			shownBannetId = null;
		}

		public override void UpdateBanner()
		{
			// Swaps to a new random ID only while a banner is shown; _bannerState stays non-zero,
			// so onAdLoaded will not call showBanner or AdBannerShown for the replacement.
			if (shownBannetId != null && _bannerState != 0)
			{
				MoPub.destroyBanner(shownBannetId);
				shownBannetId = adUnitIds[UnityEngine.Random.Range(0, adUnitIds.Length)];
				DebugLog("UpdateBanner: " + shownBannetId + ", position: " + _bannerPosition);
				MoPub.createBanner(shownBannetId, _bannerPosition == BannerPosition.top ? MoPubAdPosition.TopCenter : MoPubAdPosition.BottomCenter);
			}
		}

		void onAdLoaded (float height)
		{
			DebugLog("Banner onAdLoaded: " + height);
			if (_bannerState == 0)
			{
				MoPub.showBanner(shownBannetId, true);
				_bannerState = _bannerPosition == BannerPosition.top ? 1 : -1;
				AdBannerShown(_bannerPosition);
			}
		}

		void onAdFailed (string errorMsg)
		{
			DebugLog("Banner onAdFailed error: " + errorMsg);
			// Resetting the state first lets a successful retry go through the show path in
			// onAdLoaded again.
			if (_bannerState != 0)
			{
				_bannerState = 0;
				AdBannerHidden();
			}
			bannerFailCounter--;
			if (shownBannetId != null) MoPub.destroyBanner(shownBannetId);
			shownBannetId = null;
			// With the counter at 2 from PlayAd, retries run at 1 and 0; the third failure takes
			// it to -1 and leaves no banner.
			if (bannerFailCounter >= 0)
			{
				shownBannetId = adUnitIds[UnityEngine.Random.Range(0, adUnitIds.Length)];
				MoPub.createBanner(shownBannetId, _bannerPosition == BannerPosition.top ? MoPubAdPosition.TopCenter : MoPubAdPosition.BottomCenter);
			}
		}

		void onAdClicked (string adUnitId)
		{
			DebugLog("Banner onAdClicked: " + adUnitId);
		}

		void onAdExpanded (string adUnitId)
		{
			DebugLog("Banner onAdExpanded: " + adUnitId);
		}

		void onAdCollapsed (string adUnitId)
		{
			DebugLog("Banner onAdCollapsed: " + adUnitId);
		}

		string[] adUnitIds;
		/// <summary>
		/// Being static, the retry budget is shared by every instance of this class.
		/// </summary>
		static int bannerFailCounter = 2;
		string shownBannetId;
	}
}
