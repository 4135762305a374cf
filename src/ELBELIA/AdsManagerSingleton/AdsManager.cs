/*
 * Reads the signed ads settings file (cached copy, else the bundled one; refreshed from the
 * server), creates one AdNetwork per source and shows each place from the first of its sources
 * that has an ad. File lines are tab-separated: a name, then values; a "key=value" field is a
 * parameter. :sources  network type params... | :places  placeId type source... key=value...
 * :happy  setting value | type key=value... (in-house items) | :cfg  b_delay seconds
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ELBELIA.AdsManagerSingleton
{
	public class AdsManager : Singleton<AdsManager>
	{
		public const string kAdsSettingsTypeImage = AdType.image;
		public const string kAdsSettingsTypeVideo = AdType.video;
		public const string kAdsSettingsTypeBanner = AdType.banner;
		public const string kAdsSettingsTypeCorner = AdType.corner;

		public const string kAdsSettingsPlacePosition = AdKeys.kAdsSettingsPlacePosition;
		public const string kAdsSettingsPlaceOffset = AdKeys.kAdsSettingsPlaceOffset;
		public const string kAdsSettingsPlaceAnimation = AdKeys.kAdsSettingsPlaceAnimation;

		const float kBannerHeight = 150f; // pixels: a 50 dp banner at 3x

		public event Action<string> OnPlaceStarted;
		public event Action<string> OnPlaceFinished;
		public event Action<bool, float> OnCanvasChanged; // banner on screen, its share of the screen height

		class Place
		{
			public string type;
			public List<string> sources;
			public Dictionary<string, string> parameters;
		}

		Dictionary<string, AdNetwork> _networks = new Dictionary<string, AdNetwork>();
		Dictionary<string, Place> _places = new Dictionary<string, Place>();
		AdNetwork _bannerNetwork;
		float _bannerDelay;
		float _bannerTime;
		bool _loaded;
		bool _playing;
		string _finishedWhilePlaying;

		public bool BannerOnScreen { get; private set; }

		public string basePath
		{
			get { return Application.persistentDataPath + "/ads/"; }
		}

		static string BundledPath
		{
			get { return Path.Combine(AppContext.BaseDirectory, "ELBELIA", "AdsManagerSingleton", AdKeys.kAdsSettingsName); }
		}

		static string CachedPath
		{
			get { return Path.Combine(Application.persistentDataPath, AdKeys.kAdsSettingsName); }
		}

		public void UpdateSettings()
		{
			if (!_loaded && !ApplySettings(ReadText(CachedPath)))
				ApplySettings(ReadText(BundledPath));
			StartCoroutine(DownloadSettings());
		}

		public bool IsAdAvailable(string placeId)
		{
			Place place;
			if (!_places.TryGetValue(placeId, out place))
				return false;
			foreach (string source in place.sources)
			{
				AdNetwork net;
				if (_networks.TryGetValue(source, out net) && net.IsAdAvailable(placeId, place.type))
					return true;
			}
			return false;
		}

		public bool StartAdAtPlace(string placeId)
		{
			Place place;
			if (!_places.TryGetValue(placeId, out place))
				return false;
			foreach (string source in place.sources)
			{
				AdNetwork net;
				if (!_networks.TryGetValue(source, out net) || !net.IsAdAvailable(placeId, place.type, true))
					continue;
				if (place.type == kAdsSettingsTypeBanner)
				{
					// banners report back through OnAdBannerChanged only
					if (_bannerNetwork != null && _bannerNetwork != net)
						_bannerNetwork.CancelBanner();
					_bannerNetwork = net;
					net.PlayAd(placeId, place.type, place.parameters);
					return true;
				}
				// a network may finish the ad inside PlayAd: started is told first, then finished
				_playing = true;
				_finishedWhilePlaying = null;
				bool shown = net.PlayAd(placeId, place.type, place.parameters);
				_playing = false;
				if (!shown)
					continue;
				if (place.type != kAdsSettingsTypeCorner && OnPlaceStarted != null)
					OnPlaceStarted(placeId);
				if (_finishedWhilePlaying != null)
					PlaceFinished(_finishedWhilePlaying);
				return true;
			}
			return false;
		}

		public void CancelBanner()
		{
			if (_bannerNetwork != null)
				_bannerNetwork.CancelBanner();
			_bannerNetwork = null;
		}

		public void CancelAllAds()
		{
			CancelBanner();
			foreach (AdNetwork net in _networks.Values)
				net.CancelAds();
		}

		public void DownloadAndSaveImage(string baseUrl, string pic)
		{
			StartCoroutine(DownloadImage(baseUrl, pic));
		}

		IEnumerator DownloadImage(string baseUrl, string pic)
		{
			WWW www = new WWW(baseUrl + pic);
			while (!www.isDone)
				yield return null;
			if (!string.IsNullOrEmpty(www.error) || www.bytes == null || www.bytes.Length == 0)
				yield break;
			string path = basePath + pic;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, www.bytes);
		}

		IEnumerator DownloadSettings()
		{
			WWW www = new WWW(AdKeys.kAdsSettingsUrlRelease);
			while (!www.isDone)
				yield return null;
			if (!string.IsNullOrEmpty(www.error) || StringExt.VerifySignature(www.text) == PlayerPrefs.GetString(AdKeys.kAdsSettingsSavedMD5))
				yield break;
			if (ApplySettings(www.text))
			{
				Directory.CreateDirectory(Application.persistentDataPath);
				File.WriteAllText(CachedPath, www.text);
			}
		}

		void Update()
		{
			if (!BannerOnScreen || _bannerNetwork == null || _bannerDelay <= 0f)
				return;
			_bannerTime += Time.deltaTime;
			if (_bannerTime >= _bannerDelay)
			{
				_bannerTime = 0f;
				_bannerNetwork.UpdateBanner();
			}
		}

		static string ReadText(string path)
		{
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		bool ApplySettings(string text)
		{
			string hash = StringExt.VerifySignature(text);
			if (hash == null)
			{
				if (text != null)
					Debug.Log("AdsManager: ads settings refused, wrong signature");
				return false;
			}
			CancelAllAds();

			var sources = new Dictionary<string, List<NetworkParams>>();
			var hmSettings = new Dictionary<string, string>();
			var hmData = new Dictionary<string, List<Dictionary<string, string>>>();
			_places = new Dictionary<string, Place>();
			_bannerDelay = 0f;
			string group = null;
			foreach (string line in text.Split('\r', '\n'))
			{
				string[] fields = line.Trim().Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (fields.Length == 0 || fields[0].StartsWith("#") || fields[0].StartsWith(AdKeys.kSignName))
					continue;
				string name = fields[0];
				if (name.StartsWith(":"))
				{
					group = name;
					continue;
				}
				var values = new List<string>();
				var pairs = new Dictionary<string, string>();
				for (int i = 1; i < fields.Length; i++)
				{
					int eq = fields[i].IndexOf('=');
					if (eq > 0)
						pairs[fields[i].Substring(0, eq)] = fields[i].Substring(eq + 1);
					else
						values.Add(fields[i]);
				}
				switch (group)
				{
				case AdKeys.kAdsSettingsGroupConfig:
					if (name == AdKeys.kAdsSettingsBannerDelay && values.Count > 0)
						_bannerDelay = StringExt.ToFloat(values[0]);
					break;
				case AdKeys.kAdsSettingsGroupSourses:
					if (!sources.ContainsKey(name))
						sources[name] = new List<NetworkParams>();
					if (values.Count > 0)
						sources[name].Add(new NetworkParams(values[0], values.GetRange(1, values.Count - 1).ToArray()));
					break;
				case AdKeys.kAdsSettingsGroupPlaces:
					if (values.Count > 0)
						_places[name] = new Place { type = values[0], sources = values.GetRange(1, values.Count - 1), parameters = pairs };
					break;
				case AdKeys.kAdsSettingsGroupHappy:
					if (pairs.Count > 0)
					{
						if (!hmData.ContainsKey(name))
							hmData[name] = new List<Dictionary<string, string>>();
						hmData[name].Add(pairs);
					}
					else if (values.Count > 0)
						hmSettings[name] = values[0];
					break;
				}
			}

			_networks = new Dictionary<string, AdNetwork>();
			foreach (var source in sources)
			{
				AdNetwork net = CreateNetwork(source.Key, source.Value.ToArray(), hmSettings, hmData);
				if (net == null)
					continue;
				net.OnAdFinished += PlaceFinished;
				net.OnAdBannerChanged += BannerChanged;
				_networks[source.Key] = net;
			}
			PlayerPrefs.SetString(AdKeys.kAdsSettingsSavedMD5, hash);
			PlayerPrefs.Save();
			_loaded = true;
			return true;
		}

		AdNetwork CreateNetwork(string name, NetworkParams[] parameters, Dictionary<string, string> hmSettings, Dictionary<string, List<Dictionary<string, string>>> hmData)
		{
			switch (name)
			{
			case AdNetworkName.google:
				return new NetworkGoogle(parameters);
			case AdNetworkName.unity:
				return new NetworkUnity(parameters);
			case AdNetworkName.facebook:
				return new NetworkFacebook(gameObject, parameters);
			case AdNetworkName.mopub:
				return new NetworkMopub(parameters);
			case AdNetworkName.happy:
				return new NetworkRalnolor(hmSettings, hmData, parameters);
			case AdNetworkName.crosspromo:
				return new NetworkCrosspromo();
			case "tapjoy":
				return new NetworkTapjoy();
			case "flurry":
				return new NetworkFlurry();
			}
			return null;
		}

		void PlaceFinished(string placeId)
		{
			if (_playing)
				_finishedWhilePlaying = placeId;
			else if (OnPlaceFinished != null)
				OnPlaceFinished(placeId);
		}

		void BannerChanged(AdNetwork network)
		{
			bool onScreen = false;
			foreach (AdNetwork net in _networks.Values)
				onScreen |= net.bannerState != 0;
			BannerOnScreen = onScreen;
			_bannerTime = 0f;
			if (OnCanvasChanged != null)
				OnCanvasChanged(onScreen, onScreen ? kBannerHeight / Screen.height : 0f);
		}
	}
}
