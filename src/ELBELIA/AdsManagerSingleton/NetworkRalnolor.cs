/*
 * Serves image and corner ads from entry dictionaries in _hmData, keyed by ad type, with shared
 * options in _hmSettings. The Init methods queue picture downloads. IsAdAvailable and ShowHmItem
 * both rely on HasHmItemToShow, which filters entries by place, version, show cap, run counts and
 * file presence, orders them by priority and picks one through a saved chance counter. ShowHmItem
 * opens an HMImageController, tracks it in hmItems and raises PlayerPrefs counters. HmItemClosed
 * then reports AdFinished and applies the entry's click or close action, which can disable or
 * delay the item.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ELBELIA.AdsManagerSingleton
{
	public class NetworkRalnolor : AdNetwork
	{
		public NetworkRalnolor(Dictionary<string, string> hmSettings, Dictionary<string, List<Dictionary<string, string>>> hmData, NetworkParams[] parameters)
		{
			_hmSettings = hmSettings;
			_hmData = hmData;

			// Only a "reset" value of exactly 1 calls ResetAllSettings; an absent key or any other
			// number skips it.
			if (_hmSettings.ContainsKey("reset") && _hmSettings["reset"].ToInt() == 1)
			{
				ResetAllSettings();
			}

			// Called after both dictionaries are stored, so anything it invokes on this object can
			// already read them.
			Initialize(parameters);
		}

		///////////////////////////////////////////////////////////////// INITIALIZATIONS

		public override void InitImage(string[] parameters)
		{
			if (!_hmData.ContainsKey(AdsManager.kAdsSettingsTypeImage) || _hmData[AdsManager.kAdsSettingsTypeImage].Count == 0) return;

			// Prefetches only the entry each listed place would pick right now; checkFile is false
			// so entries whose picture is not yet on disk can be chosen, and Contains drops an
			// entry that several places pick.
			string[] downloadForPlaceIds = { "p_watch_image", "p_game_over", "p_startup", "p_return_main", "p_alert" };
			List<Dictionary<string,string>> itemsToDownload = new List<Dictionary<string, string>>(downloadForPlaceIds.Length);

			foreach (string placeId in downloadForPlaceIds)
			{
				Dictionary<string,string> hmItem = HasHmItemToShow(AdsManager.kAdsSettingsTypeImage, placeId, false);
				if (hmItem != null && !itemsToDownload.Contains(hmItem))
				{
					itemsToDownload.Add(hmItem);
				}
			}

			DownloadImages(itemsToDownload);
		}

		public override void InitCorner(string[] parameters)
		{
			if (!_hmData.ContainsKey(AdsManager.kAdsSettingsTypeCorner) || _hmData[AdsManager.kAdsSettingsTypeCorner].Count == 0) return;

			// Every corner entry is downloaded, not only the ones some place would pick.
			DownloadImages(_hmData[AdsManager.kAdsSettingsTypeCorner]);
		}

		///////////////////////////////////////////////////////////////// CHECK AD AVAILABILITY

		public override bool IsAdAvailable(string placeId, string adType, bool incrementRuns = false)
		{
			// With checkFile true an entry counts only when its picture already exists, and
			// incrementRuns raises the place's run counter before the run filters read it.
			return HasHmItemToShow(adType, placeId, true, incrementRuns) != null;
		}

		///////////////////////////////////////////////////////////////// PLAY ADS PART

		public override bool PlayAd(string placeId, string adType, Dictionary<string,string> parameters = null)
		{
			DebugLog("PlayAd: " + adType);

			bool result = ShowHmItem(adType, placeId, parameters);
			// Image plays set startedPlaceId even when ShowHmItem returned false, while corners
			// leave it untouched.
			if (adType != AdsManager.kAdsSettingsTypeCorner)
			{
				startedPlaceId = placeId;
			}
			return result;
		}

		public override void CancelAds()
		{
			// Walks from the end so the loop stays valid if closing an item removes it from
			// hmItems, as HmItemClosed does.
			for (int i = hmItems.Count - 1; i >= 0; i--)
			{
				hmItems[i].BtnClosePressed();
			}
		}

		///////////////////////////////////////////////////////////////// CUSTOM LOGIC

		void ResetAllSettings()
		{
		}

		void DownloadImage(Dictionary<string,string> imageData)
		{
			// An entry without "base" or "pic" is ignored; the local path is basePath plus pic,
			// and a download starts only when no file exists there.
			string baseUrl = imageData.ContainsKey("base") ? imageData["base"] : null;
			string picUrl = imageData.ContainsKey("pic") ? imageData["pic"] : null;
			if (picUrl == null || baseUrl == null)
			{
				return;
			}
			string imagePath = AdsManager.Instance.basePath + picUrl;
			if (!System.IO.File.Exists(imagePath))
			{
				AdsManager.Instance.DownloadAndSaveImage(baseUrl, picUrl);
			}
		}
		void DownloadImages(List<Dictionary<string,string>> imagesList)
		{
			// Paths already requested in this call are remembered, so two entries sharing a
			// picture cause one download.
			List<string> downloaded = new List<string>(imagesList.Count);
			foreach (var imageData in imagesList)
			{
				string baseUrl = imageData.ContainsKey("base") ? imageData["base"] : null;
				string picUrl = imageData.ContainsKey("pic") ? imageData["pic"] : null;
				if (picUrl == null || baseUrl == null)
				{
					continue;
				}
				string imagePath = AdsManager.Instance.basePath + picUrl;
				if (!downloaded.Contains(imagePath) && !System.IO.File.Exists(imagePath))
				{
					downloaded.Add(imagePath);
					AdsManager.Instance.DownloadAndSaveImage(baseUrl, picUrl);
				}
			}
		}

		/// <summary>
		/// Tokens are checked in order and the first match decides: "-x" rejects x, while "+x" or a
		/// bare "x" accepts it. Given ["-p_alert","p_startup"], p_alert gives false, p_startup
		/// gives true, and p_game_over gives false because a plus token exists but none matched. A
		/// list of only minus tokens accepts anything not excluded.
		/// </summary>
		bool FitPlusMinus(string str, string[] pmArray)
		{
			bool hasPluses = false;
			foreach (string pm in pmArray)
			{
				if (pm[0] == '-')
				{
					string mStr = pm.Substring(1, pm.Length - 1);
					if (mStr == str)
					{
						return false; // - attribute found
					}
				}
				else
				{
					hasPluses = true; // we have a "+" in the attribute list
					string pStr = pm[0] == '+' ? pm.Substring(1, pm.Length - 1) : pm;
					if (pStr == str)
					{
						return true; // + attribute found
					}
				}
			}
			return !hasPluses; // if we have pluses and haven't found one - return false, otherwise - true
		}

		/// <summary>
		/// Returns one eligible entry of adType for placeId, or null. Filters run in this order:
		/// required keys, not already on screen, places and version lists, the "max" cap, a
		/// positive "chance", run counts and, when checkFile is set, the picture on disk.
		/// </summary>
		Dictionary<string,string> HasHmItemToShow(string adType, string placeId, bool checkFile = true, bool incrementRuns = false)
		{
			if (incrementRuns)
			{
				// This per-place counter grows on each check that asks for it, and the run filters
				// below compare against it.
				int newRuns = PlayerPrefs.GetInt("am.kAdsSettingsHappyImageRuns_" + placeId) + 1;
				PlayerPrefs.SetInt("am.kAdsSettingsHappyImageRuns_" + placeId, newRuns);
			}

			if (!_hmData.ContainsKey(adType)) return null;

			List<Dictionary<string,string>> hmData = _hmData[adType];

			if (hmData == null) return null;

			string version = UnityEngine.Application.version;
			List<Dictionary<string,string>> availableItems = new List<Dictionary<string,string>>(hmData.Count);
			foreach (Dictionary<string,string> imageData in hmData)
			{
				string hmItemId = imageData.ContainsKey("hmItemId") ? imageData["hmItemId"] : null;
				string picUrl = imageData.ContainsKey("pic") ? imageData["pic"] : null;

				if (picUrl == null || hmItemId == null || !imageData.ContainsKey("action"))
				{
					continue;
				}

				// The reference comparison skips the exact dictionary an open controller is
				// showing, so one entry is never on screen twice at once.
				bool isShowing = false;
				foreach (HMImageController itm in hmItems)
				{
					if (itm.imageData == imageData)
					{
						DebugLog("hmItems.Contains: " + hmItemId);
						isShowing = true;
						break;
					}
				}
				if (isShowing)
				{
					continue;
				}

				if (imageData.ContainsKey("places"))
				{
					string[] places = imageData["places"].Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
					if (!FitPlusMinus(placeId, places))
					{
						DebugLog("placeId do not FitPlusMinus: " + placeId);
						continue;
					}
				}

				if (imageData.ContainsKey("version"))
				{
					string[] versions = imageData["version"].Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
					if (!FitPlusMinus(version, versions))
					{
						DebugLog("version do not FitPlusMinus: " + version);
						continue;
					}
				}

				// A missing or non-positive "max" means no cap; otherwise the shows count raised
				// in ShowHmItem must stay below it.
				int imageMax = imageData.ContainsKey("max") ? imageData["max"].ToInt() : 0;
				if (imageMax > 0)
				{
					int imageShows = PlayerPrefs.GetInt("am.kAdsSettingsHappyItemShows_" + hmItemId);
					if (imageShows >= imageMax)
					{
						DebugLog("shows >= imageMax: " + imageShows + " " + imageMax);
						continue;
					}
				}

				// An entry with no "chance", or a chance of 0 or less, is never picked.
				string imageChance = imageData.ContainsKey("chance") ? imageData["chance"] : "0";
				int imageChanceValue = imageChance.ToInt();
				if (imageChanceValue <= 0)
				{
					DebugLog("imageChanceValue <= 0: " + imageChanceValue);
					continue;
				}

				int happyItemRuns = PlayerPrefs.GetInt("am.kAdsSettingsHappyImageRuns_" + placeId);

				// HmItemClosed stores -1 for a disabled item and a target place-run count for a
				// delayed one. With place runs at 5 and a delay of 3 it stores 8, and the item is
				// skipped until the place counter reaches 8.
				int savedRuns = PlayerPrefs.GetInt("am.kAdsSettingsHappyImageRuns_" + hmItemId);
				if (savedRuns < 0 || savedRuns > happyItemRuns)
				{
					DebugLog("savedRuns < 0 || savedRuns > happyItemRuns: " + savedRuns + " " + happyItemRuns);
					continue;
				}

				// "runs" is the number of place runs needed before the entry can appear at all.
				int runs = imageData.ContainsKey("runs") ? imageData["runs"].ToInt() : 0;
				if (runs > happyItemRuns)
				{
					DebugLog("runs > happyItemRuns: " + runs + " " + happyItemRuns);
					continue;
				}

				if (checkFile)
				{
					string imagePath = AdsManager.Instance.basePath + picUrl;
					if (!System.IO.File.Exists(imagePath))
					{
						DebugLog("File is not Exists " + imagePath);
						continue;
					}
				}

				// Insertion by descending priority; at each equal-priority item the new one goes
				// in front with probability one half, so ties end up in random order.
				int priority = imageData.ContainsKey("priority") ? imageData["priority"].ToInt() : 0;
				bool inserted = false;
				for (int i = 0; i < availableItems.Count; i++)
				{
					var data = availableItems[i];
					int dataPriority = data.ContainsKey("priority") ? data["priority"].ToInt() : 0;
					if (priority > dataPriority || (priority == dataPriority && UnityEngine.Random.value < 0.5f))
					{
						availableItems.Insert(i, imageData);
						inserted = true;
						break;
					}
				}
				if (!inserted)
				{
					availableItems.Add(imageData);
				}
			}

			if (availableItems.Count == 0)
			{
				return null;
			}

			// An item can be picked while its saved chance count is below its "chance", and
			// ShowHmItem raises that count on each show. Once every candidate is used up, the
			// second pass resets all their counts to 0 and picks again. With chances A=2 and B=1
			// and A first, shows run A, A, B, then a reset brings A back.
			for (int zeroChanceChecked = 0; zeroChanceChecked < 2; zeroChanceChecked++) // if zeroChanceChecked == 1 - set all chances to 0 before trying again
			{
				if (zeroChanceChecked == 1)
				{
					foreach (var data in availableItems)
					{
						PlayerPrefs.SetInt("am.kAdsSettingsHappyItemChance_" + data["hmItemId"], 0);
					}
				}

				foreach (var data in availableItems)
				{
					int imageChance = data.ContainsKey("chance") ? data["chance"].ToInt() : 0;

					int savedChance = PlayerPrefs.GetInt("am.kAdsSettingsHappyItemChance_" + data["hmItemId"]);
					if (savedChance >= imageChance)
					{
						DebugLog("savedChance >= imageChance " + savedChance + " " + imageChance);
						continue;
					}

					return data;
				}
			}

			return null;
		}

		bool ShowHmItem(string adType, string placeId, Dictionary<string,string> parameters = null)
		{
			DebugLog("ShowHmItem: " + adType + " " + placeId);

			// The default checkFile of true means only entries whose picture exists are shown.
			Dictionary<string,string> imageData = HasHmItemToShow(adType, placeId);
			if (imageData == null)
			{
				return false;
			}

			string imagePath = AdsManager.Instance.basePath + imageData["pic"];

			HMImageController imageController = null;
			if (adType == AdsManager.kAdsSettingsTypeImage)
			{
				imageController = HMImageController.ShowImage(imagePath);
			}
			else if (adType == AdsManager.kAdsSettingsTypeCorner)
			{
				// Corner ads read their settings from parameters, so it must be non-null here;
				// absent keys default to 0, 0 and Vector2.zero, and a missing "c_time" passes -1.
				int position = parameters.ContainsKey(AdsManager.kAdsSettingsPlacePosition) ? parameters[AdsManager.kAdsSettingsPlacePosition].ToInt() : 0;
				int animation = parameters.ContainsKey(AdsManager.kAdsSettingsPlaceAnimation) ? parameters[AdsManager.kAdsSettingsPlaceAnimation].ToInt() : 0;
				UnityEngine.Vector2 offset = parameters.ContainsKey(AdsManager.kAdsSettingsPlaceOffset) ? parameters[AdsManager.kAdsSettingsPlaceOffset].ToVector2() : UnityEngine.Vector2.zero;
				float time = _hmSettings.ContainsKey("c_time") ? _hmSettings["c_time"].ToFloat() : -1;
				imageController = HMImageController.ShowCorner(imagePath, position, animation, offset, time);
			}

			// Only a created controller counts as a show: it is tracked and tied to its entry and
			// place, and the item's chance and shows counters each go up by one.
			if (imageController != null)
			{
				hmItems.Add(imageController);
				imageController.imageData = imageData;
				imageController.placeId = placeId;
				imageController.imageClosedCallback = HmItemClosed;

				string chancePrefKey = "am.kAdsSettingsHappyItemChance_" + imageData["hmItemId"];
				int savedChance = PlayerPrefs.GetInt(chancePrefKey) + 1;
				PlayerPrefs.SetInt(chancePrefKey, savedChance);

				string showsPrefKey = "am.kAdsSettingsHappyItemShows_" + imageData["hmItemId"];
				int savedShows = PlayerPrefs.GetInt(showsPrefKey) + 1;
				PlayerPrefs.SetInt(showsPrefKey, savedShows);

				// Looks ahead to the entry that would be picked next, ignoring file presence, and
				// prefetches its picture; the item just shown is now in hmItems, so it is
				// excluded. If that entry's action is "image:<id>", the picture it would open is
				// fetched too.
				Dictionary<string,string> hmItem = HasHmItemToShow(adType, placeId, false);
				string[] action = null;
				if (hmItem != null)
				{
					DownloadImage(hmItem);
					action = hmItem.ContainsKey("action") ? hmItem["action"].Split(':') : null;
				}
				if (action != null && action.Length > 1 && action[0] == "image")
				{
					// Rejoining with ':' keeps an ID that itself contains colons, so "image:a:b"
					// gives "a:b".
					string hmItemId = string.Join(":", action, 1, action.Length - 1);
					List<Dictionary<string,string>> hmImages = _hmData.ContainsKey("image") ? _hmData["image"] : null;
					if (hmImages != null)
					{
						foreach (var hmImage in hmImages)
						{
							string currentId = hmImage.ContainsKey("hmItemId") ? hmImage["hmItemId"] : null;
							if (hmItemId == currentId)
							{
								DownloadImage(hmImage);
								break;
							}
						}
					}
				}

				return true;
			}
			return false;
		}

		/// <summary>
		/// Runs when a controller closes: a click selects the entry's "action", otherwise its
		/// optional "close" value, and that value decides whether the item is disabled, delayed or
		/// opens something.
		/// </summary>
		void HmItemClosed(HMImageController imageController, bool clicked)
		{
			DebugLog("HmItemClosed: " + clicked);
			if (startedPlaceId != null)
			{
				AdFinished(startedPlaceId);
				startedPlaceId = null;
			}

			// Removed first, so the closed entry is no longer treated as on screen by any ad
			// started from the actions below.
			hmItems.Remove(imageController);

			string action = null; // url, image, disable, delay, message
			string actionValue = null; // if action url - actionValue is url
			if (clicked)
			{
				// "delay:5" splits into the action "delay" and the value "5"; extra parts are
				// rejoined so values may contain ':'.
				string[] actionAndValue = imageController.imageData["action"].Split(':');

				action = actionAndValue[0];
				if (actionAndValue.Length > 1)
				{
					actionValue = string.Join(":", actionAndValue, 1, actionAndValue.Length - 1);
				}
			}
			else
			{
				// On a plain close actionValue stays null, so a "delay" close falls back to the
				// default of 3 runs.
				action = imageController.imageData.ContainsKey("close") ? imageController.imageData["close"] : null;
			}

			string hmItemId = imageController.imageData["hmItemId"];

			// Popup close click logic
			if (action != null)
			{
				if (action == "close")
				{
					return;
				}

				if (action == "disable")
				{
					// -1 fails the savedRuns < 0 filter in HasHmItemToShow on every later check,
					// so the item is never picked again.
					PlayerPrefs.SetInt("am.kAdsSettingsHappyImageRuns_" + hmItemId, -1);
					return;
				}

				if (action == "delay")
				{
					// The stored target is the place's current runs plus the delay, which the run
					// filter waits for.
					int delayRuns = string.IsNullOrEmpty(actionValue) ? 3 : actionValue.ToInt();
					int savedRuns = PlayerPrefs.GetInt("am.kAdsSettingsHappyImageRuns_" + imageController.placeId);
					PlayerPrefs.SetInt("am.kAdsSettingsHappyImageRuns_" + hmItemId, savedRuns + delayRuns);
					return;
				}

				bool showingPage = false;
				// all other actions - we need to show page
				if (action == "url" && !string.IsNullOrEmpty(actionValue))
				{
					DebugLog("Open url: " + actionValue);

					// "&at=" and "&ct=" are added only when missing, taking the entry's token
					// before the one in _hmSettings; the "&" form assumes the url already has a
					// query string.
					if (!actionValue.Contains("&at="))
					{
						string url_at = null;
						if (imageController.imageData.ContainsKey("affTkn"))
						{
							url_at = imageController.imageData["affTkn"];
						} else if (_hmSettings.ContainsKey("affTkn"))
						{
							url_at = _hmSettings["affTkn"];
						}

						if (url_at != null)
						{
							actionValue += "&at=" + url_at;
						}
					}
					if (!actionValue.Contains("&ct="))
					{
						string url_ct = null;
						if (imageController.imageData.ContainsKey("cmpTkn"))
						{
							url_ct = imageController.imageData["cmpTkn"];
						} else if (_hmSettings.ContainsKey("cmpTkn"))
						{
							url_ct = _hmSettings["cmpTkn"];
						}

						if (url_ct != null)
						{
							actionValue += "&ct=" + url_ct;
						}
					}

					UnityEngine.Application.OpenURL(actionValue);
					showingPage = true;
				}
				else if (action == "message" && !string.IsNullOrEmpty(actionValue))
				{
					showingPage = true;
				}
				else if (action == "image" && !string.IsNullOrEmpty(actionValue) && !string.IsNullOrEmpty(actionValue))
				{
					// Opens the image entry whose hmItemId equals actionValue directly, bypassing
					// the filters and counters of ShowHmItem; the new controller also closes
					// through this method.
					List<Dictionary<string,string>> hmImages = _hmData.ContainsKey("image") ? _hmData["image"] : null;
					if (hmImages != null)
					{
						foreach (var imageData in hmImages)
						{
							string currentId = imageData.ContainsKey("hmItemId") ? imageData["hmItemId"] : null;
							if (actionValue == currentId)
							{
								string imagePath = AdsManager.Instance.basePath + imageData["pic"];
								HMImageController newController = HMImageController.ShowImage(imagePath);
								if (newController != null)
								{
									newController.imageData = imageData;
									newController.placeId = imageController.placeId;
									newController.imageClosedCallback = HmItemClosed;
									hmItems.Add(newController);
								}
								break;
							}
						}
					}
					showingPage = true;
				}
				else if (action == "place" && !string.IsNullOrEmpty(actionValue))
				{
					// Try to show place with name "actionValue"
					AdsManager.Instance.StartAdAtPlace(actionValue);
					showingPage = true;
				}

				// After something was shown, a "disable" of 1 (the entry's value wins over
				// settings) retires the item, and otherwise a positive "delay" pushes it back as
				// the delay action does. Unknown actions or empty values show nothing and change
				// no counters.
				if (showingPage)
				{
					bool disable = false;
					if (imageController.imageData.ContainsKey("disable"))
					{
						disable = imageController.imageData["disable"].ToInt() == 1;
					} else if (_hmSettings.ContainsKey("disable"))
					{
						disable = _hmSettings["disable"].ToInt() == 1;
					}
					if (disable)
					{
						PlayerPrefs.SetInt("am.kAdsSettingsHappyImageRuns_" + hmItemId, -1);
						return;
					}


					int delayRuns = 0;
					if (imageController.imageData.ContainsKey("delay"))
					{
						delayRuns = imageController.imageData["delay"].ToInt();
					} else if (_hmSettings.ContainsKey("delay"))
					{
						delayRuns = _hmSettings["delay"].ToInt();
					}
					if (delayRuns > 0)
					{
						int savedRuns = PlayerPrefs.GetInt("am.kAdsSettingsHappyImageRuns_" + imageController.placeId);
						PlayerPrefs.SetInt("am.kAdsSettingsHappyImageRuns_" + hmItemId, savedRuns + delayRuns);
						return;
					}
				}
			}
		}

		/// <summary>
		/// _hmData maps ad type keys to entry lists, and hmItems holds the controllers currently on
		/// screen.
		/// </summary>
		Dictionary<string, List<Dictionary<string, string>>> _hmData;
		Dictionary<string, string> _hmSettings;
		List<HMImageController> hmItems = new List<HMImageController>(5);
	}
}
