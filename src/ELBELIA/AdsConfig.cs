/*
 * Shared constants for the remotely configured advertising layer: settings-file groups, analytics
 * network flags, ad type and placement names, reward ids, network names, setting keys and banner
 * positions. It also declares a callback type that receives an HMImageController and a clicked
 * flag. Nothing here runs. Most classes are internal, so they are visible only inside this
 * assembly.
 */
using UnityEngine;

namespace ELBELIA
{
	/// <summary>
	/// Backed by byte. Undefined, with value 0, is the default.
	/// </summary>
	public enum AdsSettingsGroup : byte
	{
		Undefined,
		Sourses,
		Places,
		Crosspromo,
		Config
	}

	/// <summary>
	/// Bit flags combine with |. AppsFlyer is 1, Facebook 2 and Unity 4, so ForPurchases is 3,
	/// ForAnalytics 6 and All 7. Test membership with (value &amp; flag) != 0.
	/// </summary>
	[System.Flags]
	public enum AnalyticsNetwork
	{
		Undefined = 0,
		AppsFlyer = 1,
		Facebook = 1 << 1,
		Unity = 1 << 2,
		ForPurchases = AppsFlyer | Facebook,
		ForAnalytics = Facebook | Unity,
		All = ForAnalytics | ForPurchases
	}
	internal static class AdType
	{
		public const string video = "video";
		public const string image = "image";
		public const string banner = "banner";
		public const string corner = "corner";
		public const string tracking = "tracking";
	}

	internal static class AdPlace
	{
		/// <summary>
		/// Placement names all begin with p_, like the reward ids below, and no string is shared
		/// between the two sets.
		/// </summary>
		public const string showVideo = "p_watch_video";
		public const string alert = "p_alert";
		public const string gameOver = "p_game_over";
		public const string startup = "p_startup";
		public const string mainMenu = "p_return_main";
		public const string banner = "p_banner";
		public const string cornerMainMenu = "p_corner_main_menu";
		public const string cornerGameOver = "p_corner_game_over";
	}

	internal static class RewardId
	{
		public const string revive = "p_revive";
		public const string skip = "p_skip";
		public const string upgrade = "p_upgrade";
		public const string doubleReward = "p_double_reward";
		public const string unlock = "p_unlock";
		public const string tryForFree = "p_try_for_free";
		public const string openChest = "p_open_chest";
	}


	internal static class AdNetworkName
	{
		/// <summary>
		/// Lower-case network identifiers. happy and crosspromo sit beside the ad networks and also
		/// match the :happy and :crosspromo group markers below.
		/// </summary>
		public const string happy = "happy";
		public const string crosspromo = "crosspromo";
		public const string unity = "unity";
		public const string adColony = "adcolony";
		public const string facebook = "facebook";
		public const string google = "google";
		public const string applovin = "applovin";
		public const string mopub = "mopub";
		public const string appodeal = "appodeal";
		public const string appsflyer = "appsflyer";
	}

	internal static class AdKeys
	{
		public const string kAdsSettingsUrlRelease = "https://ads-settings.example/ads_settings.txt";
		public const string kAdsSettingsUrlDebug = "https://ads-settings.example/ads_settings_test.txt";

		public const string kSignSalt = "<SIGN_SALT>";
		public const string kSignName = "timestamp";
		public const string kAdsSettingsName = "ads_settings.txt";

		/// <summary>
		/// Keys with the am. prefix form one naming family, separate from the short lower-case keys
		/// further down.
		/// </summary>
		public const string kAdsSettingsSavedMD5 = "am.kAdsSettingsSavedMD5";

		/// <summary>
		/// Every group marker begins with a colon. Config, Sourses, Places and Crosspromo each have
		/// one marker here. :happy has no AdsSettingsGroup member, and Undefined has no marker.
		/// </summary>
		public const string kAdsSettingsGroupConfig = ":cfg";
		public const string kAdsSettingsGroupSourses = ":sources";
		public const string kAdsSettingsGroupPlaces = ":places";
		public const string kAdsSettingsGroupHappy = ":happy";
		public const string kAdsSettingsGroupCrosspromo = ":crosspromo";

		public const string kAdsSettingsBannerDelay = "b_delay";

		public const string kAdsSettingsSourceId = "am.kAdsSettingsSourceId";
		public const string kAdsSettingsSourceType = "am.kAdsSettingsSourceType";
		public const string kAdsSettingsSourceNetwork = "am.kAdsSettingsSourceNetwork";
		public const string kAdsSettingsSourceSettings = "am.kAdsSettingsSourceSettings";

		public const string kAdsSettingsPlaceRuns = "am.kAdsSettingsPlaceRuns";
		public const string kAdsSettingsPlacePosition = "am.kAdsSettingsPlacePosition";
		public const string kAdsSettingsPlaceOffset = "am.kAdsSettingsPlaceOffset";
		public const string kAdsSettingsPlaceAnimation = "am.kAdsSettingsPlaceAnimation";
		public const string kAdsSettingsPlaceDelay = "am.kAdsSettingsPlaceDelay";
		public const string kAdsSettingsPlaceDelayTime = "am.kAdsSettingsPlaceDelayTime";
		public const string kAdsSettingsPlaceVersions = "am.kAdsSettingsPlaceVersions";

		/// <summary>
		/// The value says Image where the constant name says Item, so a search by either wording
		/// needs to allow for that.
		/// </summary>
		public const string kAdsSettingsCrosspromoItemRuns = "am.kAdsSettingsCrosspromoImageRuns";
		public const string kAdsSettingsCrosspromoItemChance = "am.kAdsSettingsCrosspromoItemChance";
		public const string kAdsSettingsCrosspromoItemShows = "am.kAdsSettingsCrosspromoItemShows";
			
		/// <summary>
		/// Hm keys are plain words, and delay, disable, affTkn and cmpTkn each appear as both a
		/// setting key and an item key, so the same string is used at both levels.
		/// </summary>
		public const string kHmSettingsReset = "reset";
		public const string kHmSettingsDelay = "delay";
		public const string kHmSettingsDisable = "disable";
		public const string kHmSettingsCornerTime = "c_time";
		public const string kHmSettingsAffToken = "affTkn";
		public const string kHmSettingsCmpToken = "cmpTkn";

		public const string kHmItemId = "hmItemId";
		public const string kHmItemName = "pic";
		public const string kHmItemBaseUrl = "base";
		public const string kHmItemAction = "action";
		public const string kHmItemCloseAction = "close";
		public const string kHmItemChance = "chance";
		public const string kHmItemRuns = "runs";
		public const string kHmItemMax = "max";
		public const string kHmItemPriority = "priority";
		public const string kHmItemPlaces = "places";
		public const string kHmItemVersion = "version";
		public const string kHmItemDisable = "disable";
		public const string kHmItemDelay = "delay";
		public const string kHmItemAffToken = "affTkn";
		public const string kHmItemCmpToken = "cmpTkn";

		/// <summary>
		/// Same string as AdType.corner.
		/// </summary>
		public const string kCornerId = "corner";
	}

	internal static class BannerPosition
	{
		/// <summary>
		/// Plain ints rather than an enum, so any int compiles where a position is expected. Only 0
		/// and 1 are named.
		/// </summary>
		public const int top = 0;
		public const int bottom = 1;
	}

	public delegate void HMImageClosedCallback(HMImageController imageController, bool clicked);
}
