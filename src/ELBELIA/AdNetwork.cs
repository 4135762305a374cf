/*
 * Base for ad network plugins: a constructor hands typed parameter groups to Initialize, which
 * routes each by its type string to an Init method that subclasses override. By default, ad
 * queries and playback report nothing available and tracking reports success. Subclasses raise
 * reward, finish and banner events through the protected helpers, which skip null place ids and
 * absent subscribers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELBELIA
{
	[Serializable]
	public struct NetworkParams
	{
		/// <summary>
		/// Picks the Init method: image, video, banner, corner or tracking; any other value is
		/// ignored.
		/// </summary>
		public string type;
		public string[] parameters;

		public NetworkParams(string t, string[] p)
		{
			type = t;
			parameters = p;
		}
	}

	public class AdNetwork
	{
		public event Action<string> OnRewardsReceived;
		public event Action<string> OnAdFinished;
		public event Action<AdNetwork> OnAdBannerChanged;

		protected bool enableTestMode;
        protected string startedPlaceId;
		
		protected int _bannerPosition;
		protected bool _bannerCanceled;
		protected int _bannerState;
		protected float _bannerReloadTime;

        protected float _revenueMultiplier = 1f;

		public AdNetwork() { }

		/// <summary>
		/// Initialize is virtual and called here, so an override runs before the subclass
		/// constructor body.
		/// </summary>
		public AdNetwork(NetworkParams[] parameters)
		{
			Initialize(parameters);
		}

        public int bannerState
        {
            get
            {
                return _bannerState;
            }
        }

        public float bannerReloadTime
        {
            get
            {
                return _bannerReloadTime;
            }
        }

		protected virtual void Initialize(NetworkParams[] parameters)
		{
			// A null array throws here; a repeated type calls its Init method again.
			foreach (NetworkParams p in parameters)
			{
				switch(p.type)
				{
					case "image":
						InitImage(p.parameters);
						break;
					case "video":
						InitVideo(p.parameters);
						break;
					case "banner":
						InitBanner(p.parameters);
						break;
					case "corner":
						InitCorner(p.parameters);
						break;
					case "tracking":
						InitTracking(p.parameters);
						break;
				}
			}
		}

		public virtual void InitImage(string[] parameters)
		{

		}

		public virtual void InitVideo(string[] parameters)
		{

		}

		public virtual void InitBanner(string[] parameters)
		{

		}

		public virtual void InitCorner(string[] parameters)
		{

		}

		public virtual void InitTracking(string[] parameters)
		{
		}

		public virtual void ActivateApp()
		{
		}

		/// <summary>
		/// With neither this nor PlayAd overridden, a network never shows an ad.
		/// </summary>
		public virtual bool IsAdAvailable(string placeId, string adType, bool incrementRuns = false)
		{
			return false;
		}

		public virtual bool PlayAd(string placeId, string adType, Dictionary<string, string> parameters = null)
		{
			return false;
		}


		public virtual void CancelBanner()
		{
		}

		public virtual void UpdateBanner()
		{
		}

		public virtual void CancelAds()
		{
		}

		public virtual string LogsColor()
		{
			return "lime";
		}

		public virtual bool TrackPurchase(string productId, float revenue, string currencyCode)
		{
			return true;
		}

		public virtual bool TrackEvent(string eventKey, Dictionary<string, object> dic = null)
		{
			return true;
		}

		protected void RewardsReceived(string placeId)
		{
			if (placeId != null && OnRewardsReceived != null)
				OnRewardsReceived(placeId);
		}


		protected void AdFinished(string placeId)
		{
			if (placeId != null && OnAdFinished != null)
				OnAdFinished(placeId);
		}

		/// <summary>
		/// Shown and hidden raise the same event carrying this network, so the event alone does not
		/// say which happened; bPosition is only logged.
		/// </summary>
		protected void AdBannerShown(int bPosition)
		{
			DebugLog("AdBannerShown bPosition: " + bPosition);
			if (OnAdBannerChanged != null)
				OnAdBannerChanged(this);
		}

		protected void AdBannerHidden()
		{
			DebugLog("AdBannerHidden");
			if (OnAdBannerChanged != null)
				OnAdBannerChanged(this);
		}

		public void DebugLog(string text)
		{
		}
	}
}
