/*
 * Keeps one persistent game object that stores all player progress and settings in SPlayerPrefs
 * and links the time, ads, Facebook, Parse, sharing, notification and game-services plugins. The
 * first access to instance finds or creates that object, subscribes it to TimeManager and
 * AdsManager events, and runs UpdateData, which seeds first-run values and starts time, ads,
 * Facebook and leaderboard sign-in. Most properties read and write storage directly on every
 * access, and several setters raise static events so other scripts can react to coin, sound,
 * notification, login and best-score changes. Special offers run as four timed windows tracked by
 * TimeManager keys. Local reminder notifications are scheduled when the app loses focus and
 * cancelled when it regains it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using VoxelBusters.NativePlugins;
using Facebook.Unity;
using System;
using ELBELIA;
using ELBELIA.TimeManagerSingleton;
using ELBELIA.AdsManagerSingleton;
using Parse;

/// <summary>
/// Unity component kept as a single instance across scene loads, reached by other scripts through
/// the static instance property.
/// </summary>
public class DataManager : MonoBehaviour
{
    /// <summary>
    /// Cached singleton, set by Init either to an object found in the scene or to a newly created
    /// one.
    /// </summary>
    private static DataManager _instance;            //returning instance

    static object _lock = new object ();

    /// <summary>
    /// The fast path returns the cached instance without locking; only a null cache falls through
    /// to Init under _lock, and Init checks for null again before searching or creating.
    /// </summary>
    public static DataManager instance {
        get {
            if (_instance != null)          //if we already have our instance - return it
                return _instance;

            lock (_lock) {                //preventing multi thread issues 
                return Init ();
            }
        }
    }

    /// <summary>
    /// An instance already in the scene is returned as found. Only an object created here gets
    /// DontDestroyOnLoad, Initialize and UpdateData, in that order, so the TimeManager callback is
    /// subscribed before UpdateData calls UpdateNow.
    /// </summary>
    public static DataManager Init ()                     //Initializing instance
    {
        if (_instance == null) {
            _instance = (DataManager)FindObjectOfType (typeof(DataManager));

            if (_instance == null) {                         //creating one if we don't have object in scene
                GameObject obj = new GameObject ();
                _instance = obj.AddComponent<DataManager> ();
                // Names the new object after the class so it can be found in the hierarchy.
                obj.name = typeof(DataManager).ToString ();


                // Keeps the created object alive when scenes change, so the stored state and the
                // event subscriptions outlive any one scene.
                DontDestroyOnLoad (obj);
           
                _instance.Initialize ();
                _instance.UpdateData ();
            }
        }
        return _instance;
    }

    //Init
    public void Initialize ()
    {                   
        // Each call adds one more handler to each of these events; Init calls it once, for the
        // instance it creates.
        Singleton<TimeManager>.Instance.OnTimeManagerUpdated += OnTimeManagerReady;
        Singleton<AdsManager>.Instance.OnPlaceStarted += OnAdPlaceStarted;
        Singleton<AdsManager>.Instance.OnPlaceFinished += OnAdPlaceFinished;
    }

    /// <summary>
    /// Ad playback forces music off through OnMusicMute(true) without changing the stored musicMute
    /// setting.
    /// </summary>
    void OnAdPlaceStarted (string placeId)
    {
        Debug.Log ("!!! ADS !!!");
        if (OnMusicMute != null)
            OnMusicMute (true);
    }
    
    /// <summary>
    /// Restores the player's stored musicMute rather than simply unmuting, so a player who had
    /// muted music stays muted after the ad.
    /// </summary>
    void OnAdPlaceFinished (string placeId)
    {        
        if (OnMusicMute != null)
            OnMusicMute (musicMute);
    }

    /// <summary>
    /// Order matters: UpdateDMVars seeds first-run values before anything reads them. Setting
    /// curScore to 0 at the end clears the stored score, and through CheckCurScore that also logs a
    /// score event of "0".
    /// </summary>
    public void UpdateData ()
    {
        UpdateDMVars ();
        Singleton<TimeManager>.Instance.UpdateNow ();
        Singleton<AdsManager>.Instance.UpdateSettings ();
        // A non-empty stored gcID sets toConnectToFB before FBHelper.CheckFB runs.
        if (!string.IsNullOrEmpty (gcID))
            toConnectToFB = true;
        FBHelper.instance.CheckFB ();
        RunGameCenter ();
        curScore = 0;
    }

    void TestMethodForDebug ()
    {
        DataManagerClean ();
    }

    #region MainManagerHolder
    /// <summary>
    /// Runs each time TimeManager reports an update, so the free gift is rechecked whenever the
    /// time source refreshes.
    /// </summary>
    void OnTimeManagerReady (MonoBehaviour timeManager)
    {
        Log.Green ("OnTimeManagerReady");
        CheckGiftFree ();
    }

    /// <summary>
    /// True when AdsManager reports an ad ready for the "p_watch_video" placement.
    /// </summary>
    public bool AdsVideoAvailable ()
    {
        return Singleton<AdsManager>.Instance.IsAdAvailable ("p_watch_video");
    }
    #endregion
    #region Common

    public string fbInviteUrl {
        get {
            // Falls back to DefaultSettings.fbInviteURL until a value has been stored.
            return SPlayerPrefs.GetString ("fiur", DefaultSettings.fbInviteURL);
        }
        set {
            SPlayerPrefs.SetString ("fiur", value);
        }
    }

    private List<Hashtable> specialOffer = null;
    /// <summary>
    /// Offers are read once through SpecialOffers.readOffers on first access and then cached.
    /// Assigning replaces the cache, and assigning null makes the next read load them again.
    /// </summary>
    public List<Hashtable> SpecialOffer {
        get {
            if (specialOffer == null) {
                specialOffer = SpecialOffers.readOffers ();
            }
            return specialOffer;
        } set {
            specialOffer = value;
        }
    }
    #endregion

    #region DataManagerSC

    // GAME DATA
    public const string leaderboardId = "YOUR_LEADERBOARD_ID";
    public const string storeURL = "https://play.google.com/store/apps/details?id=com.ralnolor.tapgun";

    //game related params
    const string KEY_GAME_FIRST_RUN = "kgfr";
    /// <summary>
    /// Short storage keys. Each property below uses exactly one of them, so changing a key's text
    /// leaves values already saved under the old text unreachable.
    /// </summary>
    const string KEY_GAME_CUR_COINS = "kgcc";
    const string KEY_GAME_CUR_SCORE = "kgcs";
    const string KEY_GAME_CUR_SKIN = "kgcsk";
    const string KEY_GAME_BEST_SCORE = "kgbs";
    const string KEY_GAME_SHOW_TUTOR = "kgst";

    //NONGame
    const string KEY_NON_GAME_OFFER_INDEX = "kngoi";
    //common params
    const string KEY_NON_GAME_ALL_GUNS = "kngag";
    const string KEY_NON_GAME_ALL_LVLS = "kngal";
    const string KEY_NON_GAME_SOUND_MUTE = "kngsm";
    const string KEY_NON_GAME_MUSIC_MUTE = "kngmm";
    const string KEY_NON_GAME_NOTIFY_MUTE = "kngnm";
    const string KEY_NON_GAME_LOOTBOX_FREE = "knglf";
    const string KEY_NON_GAME_FREE_GIFT_AMMOUNT = "kngfga";
    const string KEY_NON_GAME_VIDEO_REWARD_AMMOUNT = "kngvra";
    const string KEY_NON_GAME_USER_FB_LOGGED = "kngufl";
    const string KEY_NON_GAME_USER_NICK_NAME_FB = "kngunnf";
    const string KEY_NON_GAME_CHECK_STRENGTH_ANDROID = "kngcsa";
    const string KEY_NON_GAME_CHECK_STRENGTH_IOS = "kngcsi";
    const string KEY_NON_GAME_COINS_AMMOUNT = "kngga";
    const string KEY_NON_GAME_CONTINUE_COST = "kngcos";
    const string KEY_NON_GAME_OFFER_ARRAY = "kngoa";
    const string KEY_NON_GAME_USER_PAYING = "kngup";
    const string KEY_NON_GAME_FBID_ID = "kngfi";
    const string KEY_NON_GAME_GC_ID = "knggi";
    const string KEY_NON_GAME_FIRST_LOOTBOX = "kngfl";
    const string KEY_GAME_FIRST_LOOTBOX = "kgfl";
    const string KEY_NON_GAME_LOOTBOX_TIME = "knglt";

    /// <summary>
    /// Keys for the twelve gun states, numbered in the same order as the gun properties from
    /// Glock_GUN to Blaster_GUN.
    /// </summary>
    const string KEY_NON_GAME_GUN_1 = "kngg1";
    const string KEY_NON_GAME_GUN_2 = "kngg2";
    const string KEY_NON_GAME_GUN_3 = "kngg3";
    const string KEY_NON_GAME_GUN_4 = "kngg4";
    const string KEY_NON_GAME_GUN_5 = "kngg5";
    const string KEY_NON_GAME_GUN_6 = "kngg6";
    const string KEY_NON_GAME_GUN_7 = "kngg7";
    const string KEY_NON_GAME_GUN_8 = "kngg8";
    const string KEY_NON_GAME_GUN_9 = "kngg9";
    const string KEY_NON_GAME_GUN_10 = "kngg10";
    const string KEY_NON_GAME_GUN_11 = "kngg11";
    const string KEY_NON_GAME_GUN_12 = "kngg12";

    /// <summary>
    /// Copy of the first-run flag as read by UpdateDMVars; 0 means FirstRun has not yet written its
    /// flag.
    /// </summary>
    int firstRun = 0;
    public int curLvl = 1;

    public int trySkinIndex = 0;

    // music params
    public float gameMusicSeconds = 0.0f;
    public bool curBestScore = false;
    public int curSessionGame = 0;
    public float timeToOfferEnd = 0;
    public bool fromHomeToLevels = false;

    public bool toConnectToFB = false;
    public int curArenaIndex = 0;
    public bool curShowShopNotif = false;
    public bool curArenaTheSame = false;

    public byte[] curScreenShot;

    public bool playLvl = false;

    public delegate void DataManagerAction ();

    /// <summary>
    /// Static events shared by every listener. Each one is raised by its property setter after the
    /// new value is written, so a handler that reads the property sees the new value.
    /// </summary>
    public static event DataManagerAction OnCoinsChanged;
    public static event DataManagerAction OnSoundMuteChanged;
    public static event DataManagerAction OnNotifyMuteChanged;
    public static event DataManagerAction OnUserLoggedChanged;
    public static event DataManagerAction OnBestScoreChanged;
    /// <summary>
    /// Carries the mute state to apply; raised by the musicMute setter and by the ad start and
    /// finish handlers.
    /// </summary>
    public static event System.Action<bool> OnMusicMute;


    private static LocalUser.AuthenticationCompletion nf;

    private static GameServices.GameServiceViewClosed ng;

    public List<int> allGuns {
        get {
            // Stored int list, read from storage on each access and falling back to
            // DefaultSettings.allGuns when nothing is saved; allLvls and allCoinsAmmount follow
            // the same pattern with their own defaults.
            return SPlayerPrefs.GetIntArray (KEY_NON_GAME_ALL_GUNS, DefaultSettings.allGuns);
        }
        set {
            SPlayerPrefs.SetIntArray (KEY_NON_GAME_ALL_GUNS, value);
        }
    }

    public List<int> allLvls {
        get {
            return SPlayerPrefs.GetIntArray (KEY_NON_GAME_ALL_LVLS, DefaultSettings.allLvls);
        }
        set {
            SPlayerPrefs.SetIntArray (KEY_NON_GAME_ALL_LVLS, value);
        }
    }

    public List<int> allCoinsAmmount {
        get {
            return SPlayerPrefs.GetIntArray (KEY_NON_GAME_COINS_AMMOUNT, DefaultSettings.CoinsCostAmmount);
        }
        set {
            SPlayerPrefs.SetIntArray (KEY_NON_GAME_COINS_AMMOUNT, value);
        }
    }

    public string[] OfferArray {
        get {
            // The default single entry "0" is how CheckSpecialOffer recognises that no schedule
            // exists yet. A built schedule holds four entries of the form index, dash, offset,
            // such as "1-100".
            return SPlayerPrefs.GetStringArray (KEY_NON_GAME_OFFER_ARRAY, "0");
        }
        set {
            SPlayerPrefs.SetStringArray (KEY_NON_GAME_OFFER_ARRAY, value);
        }
    }

    public bool userNickNameFB {
        get {
            return SPlayerPrefs.GetBool (KEY_NON_GAME_USER_NICK_NAME_FB, false);           
        }
        set {
            SPlayerPrefs.SetBool (KEY_NON_GAME_USER_NICK_NAME_FB, value);
        }
    }

    public bool showTutor {
        get {
            return SPlayerPrefs.GetBool (KEY_GAME_SHOW_TUTOR, true);           
        }
        set {
            SPlayerPrefs.SetBool (KEY_GAME_SHOW_TUTOR, value);
        }
    }

    public bool firstLootbox {
        get {
            return SPlayerPrefs.GetBool (KEY_NON_GAME_FIRST_LOOTBOX, false);           
        }
        set {
            SPlayerPrefs.SetBool (KEY_NON_GAME_FIRST_LOOTBOX, value);
        }
    }

    public bool firstGameLootbox {
        get {
            return SPlayerPrefs.GetBool (KEY_GAME_FIRST_LOOTBOX, false);           
        }
        set {
            SPlayerPrefs.SetBool (KEY_GAME_FIRST_LOOTBOX, value);
        }
    }

    //  GAME VARIABLES

    public int curCoins {
        get {
            return SPlayerPrefs.GetInt (KEY_GAME_CUR_COINS, 0);          
        }
        set {
            // Every write raises OnCoinsChanged, including the seeding in FirstRun, whether or not
            // the value actually changed.
            SPlayerPrefs.SetInt (KEY_GAME_CUR_COINS, value);
            if (OnCoinsChanged != null)
                OnCoinsChanged ();
        }
    }

    public int curScore {
        get {
            return SPlayerPrefs.GetInt (KEY_GAME_CUR_SCORE, 0);
        }
        set {
            // Each assignment also reports the score to analytics through CheckCurScore, so every
            // write logs one event.
            SPlayerPrefs.SetInt (KEY_GAME_CUR_SCORE, value);
            CheckCurScore ();
        }
    }

    public int continueCost {
        get {
            return SPlayerPrefs.GetInt (KEY_NON_GAME_CONTINUE_COST, DefaultSettings.ReviveCost);
           
        }
        set {
            SPlayerPrefs.SetInt (KEY_NON_GAME_CONTINUE_COST, value);
        }
    }

    public int bestScore {
        get {
            return SPlayerPrefs.GetInt (KEY_GAME_BEST_SCORE, 0);
        }
        // Writable only through UpdateBestScore; each write raises OnBestScoreChanged.
        private set {
            SPlayerPrefs.SetInt (KEY_GAME_BEST_SCORE, value);
            if (OnBestScoreChanged != null)
                OnBestScoreChanged ();
        }
    }

    public int curSkin {
        get {
            return SPlayerPrefs.GetInt (KEY_GAME_CUR_SKIN, 0);
        }
        set {
            SPlayerPrefs.SetInt (KEY_GAME_CUR_SKIN, value);
        }
    }

    public int giftFree {
        get {
            // Defaults to 1, so a fresh install starts with the free gift available; CheckGiftFree
            // sets it back to 1 when the gift timer runs out.
            return SPlayerPrefs.GetInt (KEY_NON_GAME_LOOTBOX_FREE, 1);
        }
        set {
            SPlayerPrefs.SetInt (KEY_NON_GAME_LOOTBOX_FREE, value);
        }
    }

    public int freeGiftAmmount {
        get {
            return SPlayerPrefs.GetInt (KEY_NON_GAME_FREE_GIFT_AMMOUNT, DefaultSettings.FreeGiftAmmount);
        }
        set {
            SPlayerPrefs.SetInt (KEY_NON_GAME_FREE_GIFT_AMMOUNT, value);
        }
    }

    public int videoRewardAmmount {
        get {
            return SPlayerPrefs.GetInt (KEY_NON_GAME_VIDEO_REWARD_AMMOUNT, DefaultSettings.VideoRewardAmmount);
        }
        set {
            SPlayerPrefs.SetInt (KEY_NON_GAME_VIDEO_REWARD_AMMOUNT, value);
        }
    }

    public int curOfferIndex {
        get {
            // 0 means no live offer; 1 to 4 name the window whose TimeManager key GetOfferTime and
            // RemoveOffer use.
            return SPlayerPrefs.GetInt (KEY_NON_GAME_OFFER_INDEX, 0);
        }
        set {
            SPlayerPrefs.SetInt (KEY_NON_GAME_OFFER_INDEX, value);
        }
    }

    // MODE PREFERENCE

    public bool soundMute {
        get {
            return SPlayerPrefs.GetBool (KEY_NON_GAME_SOUND_MUTE, false);
           
        }
        set {
            SPlayerPrefs.SetBool (KEY_NON_GAME_SOUND_MUTE, value);
            if (OnSoundMuteChanged != null)
                OnSoundMuteChanged ();
        }
    }

    public bool musicMute {
        get {
            return SPlayerPrefs.GetBool (KEY_NON_GAME_MUSIC_MUTE, false);
           
        }
        set {
            // Stores the setting first, then passes the new value to OnMusicMute listeners.
            SPlayerPrefs.SetBool (KEY_NON_GAME_MUSIC_MUTE, value);
            if (OnMusicMute != null)
                OnMusicMute (value);
        }
    }

    public bool notifyMute {
        get {
            // Defaults to true, so reminders stay off until the player turns them on. The setter
            // runs NotifyMutePressed before OnNotifyMuteChanged fires; NotifyMutePressed logs the
            // choice, may ask for permission, and cancels scheduled notifications when muting.
            return SPlayerPrefs.GetBool (KEY_NON_GAME_NOTIFY_MUTE, true);
           
        }
        set {
            SPlayerPrefs.SetBool (KEY_NON_GAME_NOTIFY_MUTE, value);
            NotifyMutePressed ();
            if (OnNotifyMuteChanged != null)
                OnNotifyMuteChanged ();
        }
    }

    public bool userFBLogged {
        get {
            return SPlayerPrefs.GetBool (KEY_NON_GAME_USER_FB_LOGGED, false);
           
        }
        set {
            SPlayerPrefs.SetBool (KEY_NON_GAME_USER_FB_LOGGED, value);
            if (OnUserLoggedChanged != null)
                OnUserLoggedChanged ();
        }
    }

    public bool userPaying {
        get {
            return true;
        }
        set {
            SPlayerPrefs.SetBool (KEY_NON_GAME_USER_PAYING, value);
        }
    }

    public string fbID {
        get {
            return SPlayerPrefs.GetString (KEY_NON_GAME_FBID_ID, string.Empty);
           
        }
        set {
            SPlayerPrefs.SetString (KEY_NON_GAME_FBID_ID, value);
        }
    }

    public string gcID {
        get {
            return SPlayerPrefs.GetString (KEY_NON_GAME_GC_ID, string.Empty);
           
        }
        set {
            SPlayerPrefs.SetString (KEY_NON_GAME_GC_ID, value);
        }
    }

    public int IAPCheckStrengthDroid {
        get {
            // Stored integer that defaults to 2 when unset; the iOS property below behaves the
            // same way under its own key.
            return SPlayerPrefs.GetInt (KEY_NON_GAME_CHECK_STRENGTH_ANDROID, 2);
        }
        set {
            SPlayerPrefs.SetInt (KEY_NON_GAME_CHECK_STRENGTH_ANDROID, value);
        }
    }

    public int IAPCheckStrengthIOS {
        get {
            return SPlayerPrefs.GetInt (KEY_NON_GAME_CHECK_STRENGTH_IOS, 2);
        }
        set {
            SPlayerPrefs.SetInt (KEY_NON_GAME_CHECK_STRENGTH_IOS, value);
        }
    }

    /// GAME GUNS STATE
    public string Glock_GUN {
        get {
            // Each gun's state is a string under its own key, defaulting to the matching
            // DefaultSettings value; the eleven gun properties below repeat this with their own
            // keys.
            return SPlayerPrefs.GetString (KEY_NON_GAME_GUN_1, DefaultSettings.Glock_GUN);
        }
        set {
            SPlayerPrefs.SetString (KEY_NON_GAME_GUN_1, value);
        }
    }

    public string Revolver_GUN {
        get {
            return SPlayerPrefs.GetString (KEY_NON_GAME_GUN_2, DefaultSettings.Revolver_GUN);
        }
        set {
            SPlayerPrefs.SetString (KEY_NON_GAME_GUN_2, value);
        }
    }

    public string Uzi_GUN {
        get {
            return SPlayerPrefs.GetString (KEY_NON_GAME_GUN_3, DefaultSettings.Uzi_GUN);
        }
        set {
            SPlayerPrefs.SetString (KEY_NON_GAME_GUN_3, value);
        }
    }

    public string Shotgun_GUN {
        get {
            return SPlayerPrefs.GetString (KEY_NON_GAME_GUN_4, DefaultSettings.Shotgun_GUN);
        }
        set {
            SPlayerPrefs.SetString (KEY_NON_GAME_GUN_4, value);
        }
    }

    public string Fnp_GUN {
        get {
            return SPlayerPrefs.GetString (KEY_NON_GAME_GUN_5, DefaultSettings.Fnp_GUN);
        }
        set {
            SPlayerPrefs.SetString (KEY_NON_GAME_GUN_5, value);
        }
    }

    public string Mp5_GUN {
        get {
            return SPlayerPrefs.GetString (KEY_NON_GAME_GUN_6, DefaultSettings.Mp5_GUN);
        }
        set {
            SPlayerPrefs.SetString (KEY_NON_GAME_GUN_6, value);
        }
    }

    public string Aka_GUN {
        get {
            return SPlayerPrefs.GetString (KEY_NON_GAME_GUN_7, DefaultSettings.Aka_GUN);
        }
        set {
            SPlayerPrefs.SetString (KEY_NON_GAME_GUN_7, value);
        }
    }

    public string Desert_GUN {
        get {
            return SPlayerPrefs.GetString (KEY_NON_GAME_GUN_8, DefaultSettings.Desert_GUN);
        }
        set {
            SPlayerPrefs.SetString (KEY_NON_GAME_GUN_8, value);
        }
    }

    public string Ump_GUN {
        get {
            return SPlayerPrefs.GetString (KEY_NON_GAME_GUN_9, DefaultSettings.Ump_GUN);
        }
        set {
            SPlayerPrefs.SetString (KEY_NON_GAME_GUN_9, value);
        }
    }

    public string Muskete_GUN {
        get {
            return SPlayerPrefs.GetString (KEY_NON_GAME_GUN_10, DefaultSettings.Muskete_GUN);
        }
        set {
            SPlayerPrefs.SetString (KEY_NON_GAME_GUN_10, value);
        }
    }

    public string Stricker_GUN {
        get {
            return SPlayerPrefs.GetString (KEY_NON_GAME_GUN_11, DefaultSettings.Stricker_GUN);
        }
        set {
            SPlayerPrefs.SetString (KEY_NON_GAME_GUN_11, value);
        }
    }

    public string Blaster_GUN {
        get {
            return SPlayerPrefs.GetString (KEY_NON_GAME_GUN_12, DefaultSettings.Blaster_GUN);
        }
        set {
            SPlayerPrefs.SetString (KEY_NON_GAME_GUN_12, value);
        }
    }

    public List<List<int>> lvlsCoins {
        get {
            // Stored as a list of int lists under a key written inline rather than as one of the
            // constants above.
            return SPlayerPrefs.GetListIntArray ("knglscs", string.Empty);
        }
        set {
            SPlayerPrefs.SetListIntArray ("knglscs", value);
        }
    }

    //  DMVARS
    void UpdateDMVars ()
    {                
        // A flag of 0 means FirstRun has never completed. The else branch also reseeds when the
        // flag is set but the coins key is missing, so a set flag never leaves the player on the
        // coins default of 0.
        firstRun = SPlayerPrefs.GetInt (KEY_GAME_FIRST_RUN);
        if (firstRun == 0) {
            FirstRun ();
        } else {
            if (!DMHasKey (KEY_GAME_CUR_COINS)) {
                FirstRun ();
            }
        }
    }

    void FirstRun ()
    {        
        // Seeds 10000 starting coins, which raises OnCoinsChanged, and turns the tutorial on. The
        // flag is written last, so if seeding stops before that point it runs again on the next
        // launch.
        curCoins = 10000;
        showTutor = true;

        SPlayerPrefs.SetInt (KEY_GAME_FIRST_RUN, 1);
    }

    void CheckGiftFree ()
    {
        // Acts only when the gift timer key exists. Once TimeManager's value for that key is 0 or
        // below, the key is removed and giftFree is set to 1. A missing key leaves giftFree as it
        // is.
        if (Singleton<TimeManager>.Instance.HasKey (DefaultSettings.KEY_NONGAME_LOOTBOX_FREE_TIME)) {
            int timeToFire = Singleton<TimeManager>.Instance.FireTimeWithTimeInterval (DefaultSettings.giftFreeTime, DefaultSettings.KEY_NONGAME_LOOTBOX_FREE_TIME);
            if (timeToFire <= 0) {
                Singleton<TimeManager>.Instance.RemoveKey (DefaultSettings.KEY_NONGAME_LOOTBOX_FREE_TIME);
                giftFree = 1;
            }
        }
    }

    void OnApplicationFocus (bool hasFocus)                 
    {
        // Losing focus schedules the reminder set and regaining focus cancels all local
        // notifications, so the schedule is rebuilt from the current timers on every trip to the
        // background.
        if (!hasFocus)                                                 //if we have gone to background
            SetLocalNotifications ();
        else {                                                         // back to the game
            RemoveLocalNotifications ();
        }
    }

    void CheckSpecialOffer ()
    {
        // A one-entry OfferArray, which is the stored default, means no schedule yet, so four
        // windows are laid out one after another. With cooldown 100, duration 50 and interval 200
        // they start at 100, 350, 600 and 850, each one duration plus one interval after the one
        // before.
        if (OfferArray.Length == 1) {

            int firstNext = DefaultSettings.OfferFirstCoolDown;
            int secondNext = firstNext + DefaultSettings.OfferDuration + DefaultSettings.OfferInterval;
            int thirdNext = secondNext + DefaultSettings.OfferDuration + DefaultSettings.OfferInterval;
            int forthNext = thirdNext + DefaultSettings.OfferDuration + DefaultSettings.OfferInterval;

            string first = "1-" + firstNext;
            string second = "2-" + secondNext;
            string third = "3-" + thirdNext;
            string forth = "4-" + forthNext;

            OfferArray = new string[]{ first, second, third, forth};

            // Each window's offset is also written as a TimeManager timestamp key; in this class
            // only OfferArray's length is ever read.
            Singleton<TimeManager>.Instance.ResetTimeStampForKey (DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_1_TIME, firstNext);            
            Singleton<TimeManager>.Instance.ResetTimeStampForKey (DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_2_TIME, secondNext);
            Singleton<TimeManager>.Instance.ResetTimeStampForKey (DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_3_TIME, thirdNext);
            Singleton<TimeManager>.Instance.ResetTimeStampForKey (DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_4_TIME, forthNext);
        } else {
            // A window counts as live when its value lies strictly between 0 and OfferDuration.
            // The ifs below are independent, so when several windows read as live the
            // highest-numbered one wins.
            int firstTime = Singleton<TimeManager>.Instance.FireTimeWithTimeInterval (DefaultSettings.OfferDuration, DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_1_TIME);
            int secondTime = Singleton<TimeManager>.Instance.FireTimeWithTimeInterval (DefaultSettings.OfferDuration, DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_2_TIME);
            int thirdTime = Singleton<TimeManager>.Instance.FireTimeWithTimeInterval (DefaultSettings.OfferDuration, DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_3_TIME);
            int forthTime = Singleton<TimeManager>.Instance.FireTimeWithTimeInterval (DefaultSettings.OfferDuration, DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_4_TIME);
           
            if (firstTime < DefaultSettings.OfferDuration && firstTime > 0) {
                curOfferIndex = 1;
            }
            if (secondTime < DefaultSettings.OfferDuration && secondTime > 0) {
                curOfferIndex = 2;
            }
            if (thirdTime < DefaultSettings.OfferDuration && thirdTime > 0) {
                curOfferIndex = 3;
            }
            if (forthTime < DefaultSettings.OfferDuration && forthTime > 0) {
                curOfferIndex = 4;
            }

            // A fourth value at or below 0 ends the season: the index is cleared and
            // SetNewSeasonOffers lays out a new four-window schedule.
            if (forthTime <= 0) {
                curOfferIndex = 0;
                SetNewSeasonOffers ();
            }

            // Any live window raises curShowShopNotif; this method only ever sets it to true.
            if (curOfferIndex > 0)
                curShowShopNotif = true;
           
        }
    }

    void SetNewSeasonOffers ()
    {
        // Same layout as the first schedule, except the first window starts after OfferInterval
        // instead of OfferFirstCoolDown. With interval 200 and duration 50 the offsets are 200,
        // 450, 700 and 950.
        int firstNext = DefaultSettings.OfferInterval;
        int secondNext = firstNext + DefaultSettings.OfferDuration + DefaultSettings.OfferInterval;
        int thirdNext = secondNext + DefaultSettings.OfferDuration + DefaultSettings.OfferInterval;
        int forthNext = thirdNext + DefaultSettings.OfferDuration + DefaultSettings.OfferInterval;

        string first = "1-" + firstNext;
        string second = "2-" + secondNext;
        string third = "3-" + thirdNext;
        string forth = "4-" + forthNext;

        OfferArray = new string[]{ first, second, third, forth};

        Singleton<TimeManager>.Instance.ResetTimeStampForKey (DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_1_TIME, firstNext);            
        Singleton<TimeManager>.Instance.ResetTimeStampForKey (DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_2_TIME, secondNext);
        Singleton<TimeManager>.Instance.ResetTimeStampForKey (DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_3_TIME, thirdNext);
        Singleton<TimeManager>.Instance.ResetTimeStampForKey (DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_4_TIME, forthNext);
    }

    public void RemoveOffer ()
    {
        // Removes the TimeManager key for the current window only. curOfferIndex is left
        // unchanged, and an index of 0 does nothing.
        if (curOfferIndex == 1) {            
            Singleton<TimeManager>.Instance.RemoveKey (DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_1_TIME);
        } else if (curOfferIndex == 2) {            
            Singleton<TimeManager>.Instance.RemoveKey (DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_2_TIME);
        } else if (curOfferIndex == 3) {            
            Singleton<TimeManager>.Instance.RemoveKey (DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_3_TIME);
        } else if (curOfferIndex == 4) {            
            Singleton<TimeManager>.Instance.RemoveKey (DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_4_TIME);
        }
    }

    public void CheckOffer ()
    {
        int firstTime = Singleton<TimeManager>.Instance.FireTimeWithTimeInterval (DefaultSettings.OfferDuration, DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_1_TIME);
        int secondTime = Singleton<TimeManager>.Instance.FireTimeWithTimeInterval (DefaultSettings.OfferDuration, DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_2_TIME);
        int thirdTime = Singleton<TimeManager>.Instance.FireTimeWithTimeInterval (DefaultSettings.OfferDuration, DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_3_TIME);
        int forthTime = Singleton<TimeManager>.Instance.FireTimeWithTimeInterval (DefaultSettings.OfferDuration, DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_4_TIME);
        Log.White ("1:" + firstTime + " 2:" + secondTime + " 3:" + thirdTime + " 4:" + forthTime);
        
        // Unlike CheckSpecialOffer, this else-if chain lets the lowest-numbered live window win,
        // and it sets the index to 0 when no window is live.
        if (firstTime < DefaultSettings.OfferDuration && firstTime > 0) {
            curOfferIndex = 1;
        } else if (secondTime < DefaultSettings.OfferDuration && secondTime > 0) {
            curOfferIndex = 2;
        } else if (thirdTime < DefaultSettings.OfferDuration && thirdTime > 0) {
            curOfferIndex = 3;
        } else if (forthTime < DefaultSettings.OfferDuration && forthTime > 0) {
            curOfferIndex = 4;
        } else {
            curOfferIndex = 0;
        }
        
        // An ended fourth window resets OfferArray to the single "0" entry, so the next
        // CheckSpecialOffer call builds a fresh schedule starting from OfferFirstCoolDown.
        if (forthTime <= 0) {
            curOfferIndex = 0;
            OfferArray = new string[]{ "0" };
        }
    }

    public int GetOfferTime ()
    {
        // Returns TimeManager's value for the current window. When curOfferIndex is not 1 to 4 it
        // returns -1000, which is below any value CheckOffer treats as live.
        if (curOfferIndex == 1) {
            return Singleton<TimeManager>.Instance.FireTimeWithTimeInterval (DefaultSettings.OfferDuration, DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_1_TIME);
        } else if (curOfferIndex == 2) {
            return Singleton<TimeManager>.Instance.FireTimeWithTimeInterval (DefaultSettings.OfferDuration, DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_2_TIME);
        } else if (curOfferIndex == 3) {
            return Singleton<TimeManager>.Instance.FireTimeWithTimeInterval (DefaultSettings.OfferDuration, DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_3_TIME);
        } else if (curOfferIndex == 4) {
            return Singleton<TimeManager>.Instance.FireTimeWithTimeInterval (DefaultSettings.OfferDuration, DefaultSettings.KEY_NONGAME_SPECIAL_OFFER_4_TIME);
        } else {
            return -1000;
        }
    }

    public void ShareWithImage (Texture2D tex)
    {
        ShareSheet _shareSheet = new ShareSheet ();
        // Says "point" for a score of exactly 1 and "points" otherwise; the store link and the
        // given texture are attached, and the popover is anchored at the last touch before the
        // view opens.
        _shareSheet.Text = "I’ve got " + curScore + (curScore == 1 ? " point" : " points") + " in #tapguns! Can you beat my score? #ralnolor";
        _shareSheet.URL = storeURL;
        _shareSheet.AttachImage (tex);
        
        NPBinding.UI.SetPopoverPointAtLastTouchPosition ();
        NPBinding.Sharing.ShowView (_shareSheet, FinishedSharing);
    }

    public void ShareWithScreen ()
    {
        ShareSheet _shareSheet = new ShareSheet ();
        _shareSheet.Text = "Yo! Can you imagine, these are my medals in #tapguns! Come and play with me! #ralnolor";
        _shareSheet.URL = storeURL;
        // Same flow as ShareWithImage, but attaches a screenshot through AttachScreenShot instead
        // of a supplied texture.
        _shareSheet.AttachScreenShot ();
        
        NPBinding.UI.SetPopoverPointAtLastTouchPosition ();
        NPBinding.Sharing.ShowView (_shareSheet, FinishedSharing);
    }

    void FinishedSharing (eShareResult _result)
    {
        // Both share views report here; the name of the result enum value is sent as the analytics
        // parameter.
        LogEventWithParams (LogKeys.SharingComplete, _result.ToString ());
    }

    public bool NotificationsEnabledInSystem ()
    {
        NotificationType notificationType = NPBinding.NotificationService.EnabledNotificationTypes ();
        // Tests only the Alert bit of the enabled types, so badge or sound permission alone counts
        // as disabled.
        if ((notificationType & NotificationType.Alert) == NotificationType.Alert)
            return true;
 
        return false;
    }

    void SetLocalNotifications ()
    {
        // Nothing is scheduled without system alert permission or while notifyMute is on.
        // Otherwise three return reminders are always scheduled, at two days, two days plus a
        // week, and two days plus two weeks. Random.Range with int bounds excludes the upper
        // bound, so each random index stays inside its text array.
        if (NotificationsEnabledInSystem ()) {
            if (!notifyMute) {
                // gift notification
                int timeToGift = Singleton<TimeManager>.Instance.FireTimeWithTimeInterval (DefaultSettings.giftFreeTime, DefaultSettings.KEY_NONGAME_LOOTBOX_FREE_TIME);
                // Gift reminders are scheduled only while the gift timer still has time left: one
                // when the timer runs out, then two more at a day and at a week from now, not from
                // the gift time.
                if (timeToGift > 0) {
                    ScheduleLocalNotification (timeToGift, DefaultSettings.FreeGiftNotifText [UnityEngine.Random.Range (0, DefaultSettings.FreeGiftNotifText.Length)]);
                    ScheduleLocalNotification (DefaultSettings.InSecondsDay, DefaultSettings.FreeGiftNotifText [UnityEngine.Random.Range (0, DefaultSettings.FreeGiftNotifText.Length)]);
                    ScheduleLocalNotification (DefaultSettings.InSecondsWeek, DefaultSettings.FreeGiftNotifText [UnityEngine.Random.Range (0, DefaultSettings.FreeGiftNotifText.Length)]);
                }

                // get back
                ScheduleLocalNotification (DefaultSettings.InSecondsDay * 2, DefaultSettings.ReturnNotifText [UnityEngine.Random.Range (0, DefaultSettings.ReturnNotifText.Length)]);
                ScheduleLocalNotification (DefaultSettings.InSecondsDay * 2 + DefaultSettings.InSecondsWeek, DefaultSettings.ReturnNotifText [UnityEngine.Random.Range (0, DefaultSettings.ReturnNotifText.Length)]);
                ScheduleLocalNotification (DefaultSettings.InSecondsDay * 2 + DefaultSettings.InSecondsWeek * 2, DefaultSettings.ReturnNotifText [UnityEngine.Random.Range (0, DefaultSettings.ReturnNotifText.Length)]);
            }
        }
    }

    void RemoveLocalNotifications ()
    {
        NPBinding.NotificationService.CancelAllLocalNotification ();
    }

    void ScheduleLocalNotification (long _fireAfterSec, string message)
    {
        // Schedules one non-repeating notification at the current local time plus _fireAfterSec
        // seconds. message is used as both the alert body and the Android title, and the user-info
        // dictionary is empty.
        IDictionary _userData = new Dictionary<string,string> ();

        var _iOSProperties = new CrossPlatformNotification.iOSSpecificProperties ();
        _iOSProperties.HasAction = false;

        CrossPlatformNotification.AndroidSpecificProperties _androidProperties = new CrossPlatformNotification.AndroidSpecificProperties ();
        _androidProperties.ContentTitle = message;
        _androidProperties.TickerText = "ticker ticks over here";
        _androidProperties.LargeIcon = "48.png";

        CrossPlatformNotification _notif = new CrossPlatformNotification ();
        _notif.AlertBody = message;
        _notif.FireDate = DateTime.Now.AddSeconds (_fireAfterSec);
        _notif.RepeatInterval = eNotificationRepeatInterval.NONE;
        _notif.UserInfo = _userData;
        _notif.iOSProperties = _iOSProperties;
        _notif.AndroidProperties = _androidProperties;
        NPBinding.NotificationService.ScheduleLocalNotification (_notif);
    }

    public void AskUser ()
    {
        // Registers alert, badge and sound together; NotifyMutePressed calls this when the player
        // turns reminders on without system alert permission.
        var allNotifTypes = NotificationType.Alert | NotificationType.Badge | NotificationType.Sound;
        NPBinding.NotificationService.RegisterNotificationTypes (allNotifTypes);
    }



    public void AskRateUs ()
    {
        HMNativeReviewRequest.RequestReview ();
    }

    void RunGameCenter ()
    {

        Debug.Log ("GC: Trying GC");
        // Returns at once when game services are unavailable. Otherwise it starts authentication,
        // whose callback only logs the outcome, and ReportScoreToGC skips reporting until sign-in
        // has succeeded.
        if (NPBinding.GameServices.IsAvailable () == false) {
            Debug.Log ("GC: Not available or canceled");
            return;
        }


        NPBinding.GameServices.LocalUser.Authenticate ((bool _success, string _error) => {
            if (_success) {
                Debug.Log ("GC: Sign-In Successfully");
                Debug.Log ("GC: Local User Details : " + NPBinding.GameServices.LocalUser.ToString ());

            } else
                Debug.Log ("GC: Sign-In Failed with error " + _error);
        });
    }

    void ReportScoreToGC ()
    {
        // Sends curScore, not bestScore, to the leaderboard with global ID "HIGH_SCORE", and
        // returns without reporting when the local user is not signed in.
        if (!NPBinding.GameServices.LocalUser.IsAuthenticated) {
            return;
        }
        NPBinding.GameServices.ReportScoreWithGlobalID ("HIGH_SCORE", curScore, (bool _success, string _error) => {
            if (_success) {
                Debug.Log (string.Format ("GC: Request to report score to all leaderboard finished successfully."));
                Debug.Log (string.Format ("GC: New score= {0}.", curScore));
            } else {
                Debug.Log (string.Format ("GC: Request to report score to all leaderboard with GID= {0} failed.", "HIGH_SCORE"));
                Debug.Log (string.Format ("GC: Error= {0}.", _error.ToString ()));
            }
        });
    }

    public void ShowLeaderboard ()
    {
        // Opens the all-time view of the same leaderboard ID used for reporting; any error passed
        // to the callback is ignored.
        NPBinding.GameServices.ShowLeaderboardUIWithGlobalID ("HIGH_SCORE", eLeaderboardTimeScope.ALL_TIME, (string _error) => {
                      
        });
    }

    #endregion
    #region DMHelpers

    public bool touchesEnabled {
        get {
            // Needs a current EventSystem in the scene. Reading uses isActiveAndEnabled, which is
            // also false when the EventSystem's object is inactive, while writing only toggles the
            // component.
            return UnityEngine.EventSystems.EventSystem.current.isActiveAndEnabled;
        }
        set {
            UnityEngine.EventSystems.EventSystem.current.enabled = value;
        }
    }

    public void DataManagerClean ()
    {
        // Deletes both stores, including the first-run flag, so the next UpdateDMVars run seeds
        // coins and the tutorial again.
        SPlayerPrefs.DeleteAll ();
        SecPlayerPrefs.SecurePlayerPrefs.DeleteAll ();
    }

    public bool DMHasKey (string key)
    {
        if (SPlayerPrefs.HasKey (key))
            return true;
        return false;
    }

    void CheckCurScore ()
    {
        // Groups the score for analytics. Below 100 it rounds to the nearest ten: 47 gives 4.7,
        // rounds to 5, and is sent as "50". From 100 to 150 it rounds the part above 100: 123
        // gives 2.3 and is sent as "120". Above 150 it sends "OVER". Mathf.Round takes halves to
        // the even neighbour, so 45 is sent as "40".
        if (curScore <= 150) {
            if (curScore < 100) {
                float curScoreTruncated = ((float)curScore / 10);
                LogEventWithParams (LogKeys.GameScore, (Mathf.Round (curScoreTruncated) * 10).ToString ());
            } else {
                float curScoreTruncated = ((float)(curScore - 100) / 10);
                LogEventWithParams (LogKeys.GameScore, (Mathf.Round (curScoreTruncated) * 10 + 100).ToString ());
            }
        } else
            LogEventWithParams (LogKeys.GameScore, "OVER");
    }

    #endregion
    #region Score

    public void UpdateScores ()
    {
    
        // Pushes progress to Parse through ParseManager first, then reports the score to the
        // leaderboard.
        ParseManager.instance.UpdUserProgress ();
        ReportScoreToGC ();
    }

    public void UpdateBestScore (int score)
    {
        // Stores score as given, with no comparison against the current best, and raises
        // OnBestScoreChanged through the private setter.
        bestScore = score;
    }

    #endregion
    #region Settings

    void NotifyMutePressed ()
    {
        // Called by the notifyMute setter after the new value is stored, so notifyMute already
        // holds the new state here. Muting logs the off event; unmuting logs the on event and asks
        // for permission when alerts are not enabled.
        if (notifyMute)
            LogEvent (LogKeys.NotificationsOffPressed);
        else {
            LogEvent (LogKeys.NotificationsOnPressed);
            if (!NotificationsEnabledInSystem ())                               //if we don't nave user permission - ask for it
                AskUser ();
        }
        SetupNotifications ();
    }

    void SetupNotifications ()
    {
        // When muted, cancels every scheduled local notification at once.
        if (notifyMute) {
            RemoveLocalNotifications ();
        }
        else {
            
        }
    }

    public void MakeReview ()
    {
        Application.OpenURL ("https://goo.gl/0fGlCC");
    }


    public void MakeNativeReview ()
    {
    
    }

    #endregion

    #region escape 

    ///////////////////////////////
    // ============== ANALYTICS
    //  FACEBOOK
    ///////////////////////////////
    

    public void LogEvent (string eventStr)
    {
        // Sends a plain named event to Facebook app events.
        Facebook.Unity.FB.LogAppEvent (eventStr);
    }

    public void LogEventWithParams (string eventStr, string paramValue)
    {
        Dictionary<string, object> eventParams = new Dictionary<string, object> ();
        // Puts the value under "fb_content_id" with "fb_success" fixed to "1", and passes null as
        // the value to sum.
        eventParams ["fb_content_id"] = paramValue;
        eventParams ["fb_success"] = "1";
        
        FB.LogAppEvent (eventStr, null, eventParams);           
    }

    public string Encr (string str)
    {
        // Both helpers pass straight through to SPlayerPrefs' encrypt and decrypt.
        return SPlayerPrefs.encrypt (str);

    }

    public string Decr (string str)
    {
        return SPlayerPrefs.decrypt (str);
    }
    #endregion

}
