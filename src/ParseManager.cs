/*
 * Keeps one persistent Parse session for the game and moves player progress and server settings
 * between Parse and DataManager. A login either uses a device-based anonymous account, signing it
 * up when login fails, or uses Facebook credentials, and each retries every 10 seconds until it
 * succeeds. After login, UpdUserProgress merges server and local guns, levels, best score and
 * paying flag by taking the higher value, writes the result to both sides and saves the user until
 * that succeeds. Once logged in, the remote config is fetched and copied into DataManager with
 * DefaultSettings as fallbacks. The private flags stop logins and config fetches from running
 * twice. dm is only set in Start, so any path that reaches it needs Start to have run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;
using UnityEngine.Events;
using System.Threading.Tasks;


public class ParseManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance in Awake, and later copies destroy themselves, so other scripts
    /// reach the live manager through this field.
    /// </summary>
    public static ParseManager instance = null; // using singleton pattern

    /// <summary>
    /// Cached in Start rather than Awake, so DataManager.instance is read after every Awake has
    /// run; it stays null until then.
    /// </summary>
    DataManager dm;

    /// <summary>
    /// Set from outside; when non-null it is written to the user when a new Facebook user is
    /// created or when a higher local score is pushed up, and the same holds for the push token
    /// below.
    /// </summary>
    [HideInInspector]
    public string oneSignalUserID;
    [HideInInspector]
    public string oneSignalPushToken;

    [HideInInspector]
    public string gameNickname;


    [Header("Notify update")]
    public UnityEvent onScoreUpdated;              // events to notify all scene objects that some data got updated from parse server

    [HideInInspector]
    public ParseConfig config;

    public bool LoggedAsFB
    {
        get { return _loggedAsFB; }
    }
    public bool LoggedAsAnon
    {
        get { return _loggedAsAnon; }
    }
    public bool GotProgress
    {
        get { return _gotProgress; }
    }

    #region Private vars

    bool _loggedAsFB;
    bool _loggedAsAnon;
    bool _savingProgress;
    bool _updatingPageNumbers;
    bool _fetchingProgress;
    bool _fetchingConfig;
    bool _updatingFriendsData;             // updating data from server started, reset friends list
    bool _updatingStatData;
    /// <summary>
    /// Set before the Facebook coroutine starts, so the anonymous loop stops at its next check, and
    /// cleared when the Facebook login succeeds.
    /// </summary>
    bool _tryingToLoginWithFB;

    string _fbID;

    bool _gotProgress;
    int[] _playersByPage;

    /// <summary>
    /// True after the first successful config fetch; the Facebook routine only starts a fetch while
    /// this is still false.
    /// </summary>
    bool _gotConfing;

    /// <summary>
    /// True while a purchase object save is in flight, so a purchase that arrives during it waits
    /// before saving.
    /// </summary>
    bool _savingPurchaseObject;

    #endregion

    #region Event definition

    /// <summary>
    /// Raised by UpdUserProgress after merged values reach DataManager and before the user save
    /// starts, so listeners may see values the server does not have yet.
    /// </summary>
    public static event Action OnUserProgressUpdated;

    #endregion



    #region Mono

    void Awake()
    {
        // A duplicate manager, for example from a reloaded scene, is destroyed and returns before
        // it can touch config or the device fields.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(this.gameObject);

        // Gives config the locally cached values, so it is not null before the first fetch
        // finishes.
        config = ParseConfig.CurrentConfig;

        // The identifier doubles as the anonymous username, and the model is written to the Device
        // field of new Facebook users.
        DeviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
        DeviceModel = SystemInfo.deviceModel;
    }

    void Start()
    {
        dm = DataManager.instance;

        // trackAppOpen is an inspector field that defaults to true.
        if (trackAppOpen) ParseAnalytics.TrackAppOpenedAsync();
    }
    #endregion

    #region Public methods

    public void LoginAnon()
    {
        LoginAsAnonUser();
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    public void LoginAsAnonUser()
    {
        Log.Green("PM: Trying to login anonymously");
        StartCoroutine(LoginAsAnonUserRoutine());
    }
    /// <summary>
    /// Tries to log in, and if that fails it signs up with the same name and password and then logs
    /// in again. The whole pass repeats every 10 seconds until an anonymous or Facebook login
    /// succeeds or a Facebook attempt begins. Each successful login calls UpdUserProgress.
    /// </summary>
    IEnumerator LoginAsAnonUserRoutine()
    {
        // Because _tryingToLoginWithFB is checked here, a Facebook login that starts while this
        // loop is waiting ends the anonymous retries at the next pass.
        while (!_loggedAsAnon && !_loggedAsFB && !_tryingToLoginWithFB)
        {
            Log.Green("PM: Starting login async task");
            var loginTask = ParseUser.LogInAsync(GetAnonUserName(), GetAnonUserPass());
            while (!loginTask.IsCompleted) yield return null;
            Log.Green("PM: Ended login async task");
            // Any faulted login, whatever the cause, falls through to a sign-up attempt.
            if (loginTask != null && !loginTask.IsFaulted)
            {
                Log.Green("PM: Logged as Anonymous user");
                _loggedAsAnon = true;
                UpdUserProgress();
            }
            else
            {
                Log.Green("PM: Canonnot login with Anonymous user, trying SignUp");
                ParseUser user = new ParseUser()
                {
                    Username = GetAnonUserName(),
                    Password = GetAnonUserPass(),
                };
                var signUpTask = user.SignUpAsync();
                while (!signUpTask.IsCompleted) yield return null;
                if (!signUpTask.IsFaulted)
                {
                    Log.Green("PM: Signed up as Anonymous user");
                    var loginAfterSignUpTask = ParseUser.LogInAsync(GetAnonUserName(), GetAnonUserPass());
                    while (!loginAfterSignUpTask.IsCompleted) yield return null;
                    if (!loginAfterSignUpTask.IsFaulted)
                    {
                        Log.Green("PM: Logged as Anonymous user after signup");
                        _loggedAsAnon = true;
                        UpdUserProgress();
                    }
                    else
                    {
                        Debug.Log("PM: Cannot login with Anonymous user after signup,- " + loginAfterSignUpTask.Exception);
                    }
                }
                else
                {
                    Debug.Log("PM: Cannot sign up with Anonymous user - " + signUpTask.Exception);
                }
            }

            // The delay is skipped after a success, so the loop condition ends the routine at
            // once.
            if (!_loggedAsAnon && !_loggedAsFB)
            {
                Log.Green("PM: Cant login as anonimous, will retry in 10 sec");
                yield return new WaitForSeconds(10);
            }
        }

        // get actuall config stuff
        if (_loggedAsAnon)
        {
            // If the loop ended because Facebook took over, the config fetch is left to the
            // Facebook routine.
            UpdateParseConfigFromServer();
        }
    }

    /// <summary>
    /// Ends any anonymous session so the Facebook user replaces it, without waiting for the logout
    /// task. The flag set below stops the anonymous retry loop.
    /// </summary>
    public void LoginWithFacebookUser(string fbID, string accessToken)
    {
        if (LoggedAsAnon)
        {
            Log.Green("PM: Already logged as Anonymous user - logging out");
            ParseUser.LogOutAsync();
            _loggedAsAnon = false;
        }

        _fbID = fbID;
        _tryingToLoginWithFB = true;
        StartCoroutine(LoginWithFacebookUserRoutine(fbID, accessToken));
    }

    /// <summary>
    /// Retries every 10 seconds while no login has succeeded and the attempt flag stays set. On
    /// success, a user that already has the FBID field counts as existing and gets its score
    /// reconciled; any other user gets the new-user fields and a save.
    /// </summary>
    IEnumerator LoginWithFacebookUserRoutine(string fbID, string accessToken)
    {
        while (!_loggedAsFB && _tryingToLoginWithFB)
        {
            // Passes a session expiry seven days from now, in local time.
            Task<ParseUser> loginTask = ParseFacebookUtils.LogInAsync(fbID, accessToken, DateTime.Now.AddDays(7));
            yield return new WaitUntil(() => { return loginTask.IsCompleted; });
            if (!loginTask.IsFaulted)
            {
                Log.Green("PM: Logged in with FB");
                _loggedAsFB = true;
                dm.userFBLogged = true;
                _tryingToLoginWithFB = false;
                ParseUser user = loginTask.Result;
                if (user != null)
                {
                    // Only AddNewUserData and UpdateExistingUserScoreData write FBID, so its
                    // presence marks a user set up by an earlier Facebook login.
                    if (user.ContainsKey(kFBIDParseKey))       // Existing user
                    {
                        Log.Green("PM: Existing FB user detected");
                        yield return StartCoroutine(UpdateExistingUserScoreData());
                    }
                    else                                        // New user
                    {
                        Log.Green("PM: New FB user created");
                        yield return StartCoroutine(AddNewUserData());
                    }
                }
            }
            else
            {
                // Reads the first inner exception as a ParseException to log its message and code.
                ParseException e = (ParseException)loginTask.Exception.InnerExceptions[0];
                Log.Green("PM: FB login error: " + e.Message + " code:" + e.Code);


            }
            if (!_loggedAsFB && _tryingToLoginWithFB)
            {
                Log.Green("PM: Cant login as FB, will retry in 10 sec");
                yield return new WaitForSeconds(10);
            }
        }

        yield return null;
        // Skips the fetch when an earlier one, for example from the anonymous path, has already
        // succeeded.
        if (!_gotConfing)
        {
            UpdateParseConfigFromServer();
        }
    }

    /// <summary>
    /// Writes the FB ID, paying flag, device model and any push identifiers to the current user. It
    /// saves the user until the save succeeds, then merges progress through UpdUserProgress, which
    /// saves the user again.
    /// </summary>
    IEnumerator AddNewUserData()
    {
        var user = ParseUser.CurrentUser;
        user[kFBIDParseKey] = _fbID;

        user[kPayStateParseKey] = dm.userPaying;
        user[kDeviceParseKey] = DeviceModel;

        // add push and onesignal stuff
        if (oneSignalUserID != null)
            user[kOneSignalUserIDParseKey] = oneSignalUserID;
        if (oneSignalPushToken != null)
            user[kPushTokenParseKey] = oneSignalPushToken;

        Log.Green("PM: AddNewUserData()");
        yield return StartCoroutine(CreateNewParseObjectCorutine(user));

        user[kFBIDParseKey] = _fbID;
        UpdUserProgress();
        yield return null;
    }

    /// <summary>
    /// Compares best scores. If the server is higher, DataManager takes it; if local is higher, it
    /// goes to the user together with the push identifiers; if they are equal, nothing changes.
    /// Nothing is saved here, and the save happens in UpdUserProgress. Example: server 120 and
    /// local 80 make dm 120.
    /// </summary>
    IEnumerator UpdateExistingUserScoreData()
    {
        var user = ParseUser.CurrentUser;
        user[kFBIDParseKey] = _fbID;

        int localScore = dm.bestScore;
        int serverScore = 0;

        if (user.ContainsKey(kScoreParseKey))
        {
            serverScore = user.Get<int>(kScoreParseKey);
        }

        if (serverScore > localScore)
        {
            dm.UpdateBestScore(serverScore);
            Log.Green("PM: Local score updated from server");
        }
        else if (localScore > serverScore)
        {
            user[kScoreParseKey] = localScore;

            // add push and onesignal stuff
            if (oneSignalUserID != null)
                user[kOneSignalUserIDParseKey] = oneSignalUserID;
            if (oneSignalPushToken != null)
                user[kPushTokenParseKey] = oneSignalPushToken;
        }

        // Load data from server
        UpdUserProgress();


        yield return null;



    }

    /// <summary>
    /// Does nothing when the user is null or not authenticated; otherwise it retries the save every
    /// 10 seconds with no limit until one succeeds, then marks progress as received.
    /// </summary>
    IEnumerator CreateNewParseObjectCorutine(ParseUser user)
    {
        Log.Green("PM: New");
        if (user != null)
        {
            if (user.IsAuthenticated)
            {
                _gotProgress = false;
                _fetchingProgress = true;
                bool allSaved = false;

                do
                {

                    var userSaveTask = user.SaveAsync();
                    yield return new WaitUntil(() => { return userSaveTask.IsCompleted; });

                    if (!userSaveTask.IsFaulted)
                    {
                        _gotProgress = true;
                        _fetchingProgress = false;
                        allSaved = true;

                        Log.Green("PM: New progress object saved with user");

                    }
                    else
                    {
                        Log.Red("PM: User with new progress object save error, will retry: " + userSaveTask.Exception.InnerExceptions[0].Message);
                    }

                    if (!allSaved) yield return new WaitForSeconds(10);

                } while (!allSaved);
            }
        }
    }

    /// <summary>
    /// Needs an authenticated current user and does nothing otherwise. Guns and levels are merged
    /// per index, the score takes the larger value and the paying flag is ORed. The results go to
    /// the user and to DataManager, then the event fires and the save loop starts.
    /// </summary>
    public void UpdUserProgress()
    {
        var user = ParseUser.CurrentUser;

        if (user != null && user.IsAuthenticated)
        // if Parse user object != null && active session is not null ( sometimes ( when user hasn't been logged out in a long time,
        // the session may have expired malformed, and this is the mechanism for checking whether user logged in; another option is to check
        // first parse object field - some always available, but I don't feel safe using it (right now)
        {
            string server_guns = (user.ContainsKey(kGunsParseKey) ? user.Get<string>(kGunsParseKey) : string.Empty);
            server_guns = MergeGuns(server_guns);

            string server_lvls = (user.ContainsKey(kLvlsParseKey) ? user.Get<string>(kLvlsParseKey) : string.Empty);
            server_lvls = MergeLvls(server_lvls);

            int server_score = (user.ContainsKey(kScoreParseKey) ? user.Get<int>(kScoreParseKey) : 0);

            bool server_paying = (user.ContainsKey(kPayStateParseKey) ? user.Get<bool>(kPayStateParseKey) : false);

            user[kGunsParseKey] = server_guns;
            user[kLvlsParseKey] = server_lvls;
            // Both sides take the higher score: server 50 and local 70 give 70 on the user and in
            // DataManager.
            user[kScoreParseKey] = (server_score > dm.bestScore ? server_score : dm.bestScore);
            dm.UpdateBestScore(server_score > dm.bestScore ? server_score : dm.bestScore);



            // The paying flag can only be switched on; once either side has true, both keep true.
            if (server_paying || dm.userPaying)
                dm.userPaying = true;

            user[kPayStateParseKey] = dm.userPaying;


            if (OnUserProgressUpdated != null)
                OnUserProgressUpdated();

            StartCoroutine(SaveUserRoutine(user));
        }
    }

    /// <summary>
    /// Splits the server CSV by position and keeps, for each index, the larger of the local and
    /// server counts. The result is as long as dm.allGuns, so extra server entries are dropped and
    /// missing ones count as 0. It also replaces dm.allGuns. Example: local [1,0,3] and server
    /// "2,0" give "2,0,3".
    /// </summary>
    private string MergeGuns(string server)
    {
        var server_guns_list_split = server.Split(',');
        // A string with a single part, including the empty string from a missing field, is treated
        // as no server data, so every index uses the default.
        if (server_guns_list_split.Length == 1)
        {
            server_guns_list_split = new string[0];
        }

        List<int> guns = new List<int>();

        for (int i = 0; i < dm.allGuns.Count; i++)
        {
            var localgun = dm.allGuns[i];
            // int.Parse throws on a non-numeric part, and nothing in this method catches it.
            var servergun = (i < server_guns_list_split.Length) ? int.Parse(server_guns_list_split[i]) : 0;
            if (localgun > servergun)
            {
                guns.Add(localgun);
            }
            else
            {
                guns.Add(servergun);
            }

        }

        var mergedguns = guns.Select(i => i.ToString()).ToArray();
        dm.allGuns = guns;
        return string.Join(",", mergedguns);
    }

    /// <summary>
    /// Merges levels by position like MergeGuns and also replaces dm.allLvls, but a missing server
    /// entry counts as -1. Any local value of 0 or more therefore beats an absent one. Example:
    /// local [0,2] and server "" give "0,2".
    /// </summary>
    private string MergeLvls(string server)
    {
        var server_lvls_list_split = server.Split(',');
        if (server_lvls_list_split.Length == 1)
        {
            server_lvls_list_split = new string[0];
        }

        List<int> lvls = new List<int>();
        for (int i = 0; i < dm.allLvls.Count; i++)
        {
            var locallvl = dm.allLvls[i];
            var serverlvl = (i < server_lvls_list_split.Length) ? int.Parse(server_lvls_list_split[i]) : -1;
            if (locallvl > serverlvl)
            {
                lvls.Add(locallvl);
            }
            else
            {
                lvls.Add(serverlvl);
            }
        }


        var mergedlvls = lvls.Select(i => i.ToString()).ToArray();

        dm.allLvls = lvls;
        return string.Join(",", mergedlvls);
    }

    /// <summary>
    /// Makes a single save attempt and only logs the outcome, with no retry.
    /// </summary>
    IEnumerator SaveObjectRoutine(ParseObject obj)
    {
        var pObjSaveTask = obj.SaveAsync();
        yield return new WaitUntil(() => { return pObjSaveTask.IsCompleted; });

        if (!pObjSaveTask.IsFaulted)
        {
            Log.Green("PM: OBJSaved ");
        }
        else
        {
            Log.Green("PM: OBJNotSaved ");
        }
    }

    /// <summary>
    /// Returns at once for a null user; otherwise it retries with 10 seconds between failed
    /// attempts until a save succeeds.
    /// </summary>
    IEnumerator SaveUserRoutine(ParseUser user)
    {
        bool updated = false;

        if (user == null)
        {
            updated = true;
        }

        while (!updated)
        {
            // The flag is set inside the continuation, and saveTask is that continuation, so when
            // it completes the flag already holds this attempt's outcome.
            var saveTask = user.SaveAsync().ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                }
                else
                {
                    updated = true;
                }
            });
            // The next try starts only once this save has ended.
            yield return new WaitUntil(() => { return saveTask.IsCompleted; });

            if (!updated) yield return new WaitForSeconds(10);
        }

    }

    /// <summary>
    /// Ignored while a fetch is running or before any login has succeeded.
    /// </summary>
    public void UpdateParseConfigFromServer()
    {
        if (!_fetchingConfig)
        {
            if (LoggedAsAnon || LoggedAsFB)

            {
                _fetchingConfig = true;
                Log.Green("PM: Trying to fetch config");
                StartCoroutine(FetchParseConfigRoutine());
            }
        }
    }

    /// <summary>
    /// Does nothing without a current user. Otherwise it marks the user as paying and builds a
    /// purchase record with the amount, currency code, product id, current coins, OS and local
    /// time. The record goes to SavePurchaseObjectToUser.
    /// </summary>
    public void RegisterPurchase(float sum, string code, string inappid)
    {
        var user = ParseUser.CurrentUser;
        if (user != null)
        {

            // Not saved here; it reaches the server with the user save that links the purchase.
            user[kPayStateParseKey] = true;         // set that user paid
            var pay = new ParseObject(kPurchasesParseKey);
            pay["sum"] = sum;
            pay["currency"] = code;
            pay["inappid"] = inappid;

            pay["coins"] = dm.curCoins;

            pay["OS"] = SystemInfo.operatingSystem;
            pay["localdate"] = DateTime.Now;

            StartCoroutine(SavePurchaseObjectToUser(user, pay));
        }
    }

    /// <summary>
    /// Saves the purchase object, and on success appends it to the user's Purchases list and saves
    /// the user. Failures are logged and not retried.
    /// </summary>
    IEnumerator SavePurchaseObjectToUser(ParseUser user, ParseObject purchaseObject)
    {
        // queue purchases saving
        if (_savingPurchaseObject)
        {

            // A single 10-second delay; the flag is not checked again afterwards.
            yield return new WaitForSeconds(10);
        }
        _savingPurchaseObject = true;

        var pObjSaveTask = purchaseObject.SaveAsync();
        yield return new WaitUntil(() => { return pObjSaveTask.IsCompleted; });

        _savingPurchaseObject = false;

        if (!pObjSaveTask.IsFaulted)
        {
            Log.Green("PM: Purchase object saved " + purchaseObject.ObjectId);

            user.AddToList(kPurchasesParseKey, purchaseObject);

            var userWithPurchaseSaved = user.SaveAsync();

            yield return new WaitUntil(() => { return userWithPurchaseSaved.IsCompleted; });

            if (!userWithPurchaseSaved.IsFaulted)
                Log.Green("PM: User with purchase saved");
            else
                Log.Green("PM: User with purchase save error");



        }
        else
        {
            Log.Green("PM: Purchase object not saved " + pObjSaveTask.Exception.InnerExceptions[0].Message);
        }

    }


    /// <summary>
    /// Loops while _fetchingConfig is set. On success it clears the flag, stores the result, marks
    /// config as received and applies it. On failure it falls back to the cached config and tries
    /// again after 10 seconds. The flag is cleared before the final wait, so a new fetch can start
    /// during it.
    /// </summary>
    IEnumerator FetchParseConfigRoutine()
    {
        while (_fetchingConfig)
        {
            var configTask = ParseConfig.GetAsync();
            while (!configTask.IsCompleted) yield return null;

            if (!configTask.IsFaulted)
            {
                _fetchingConfig = false;

                Log.Green("PM: Game config object loaded");

                config = configTask.Result;
                _gotConfing = true;
                UseConfig();
            }
            else
            {
                Log.Red("PM: Game config object load error! ");
                config = ParseConfig.CurrentConfig;
            }
            yield return new WaitForSeconds(10);
        }

    }

    /// <summary>
    /// Copies shop, reward, revive-cost and gun values from config into DataManager. Each getter
    /// uses the given default when the key is missing, and the string and list getters also treat
    /// an empty value as missing.
    /// </summary>
    void UseConfig()
    {
        dm.fbInviteUrl = GetStringValue("fbInviteUrl", DefaultSettings.fbInviteURL);

        dm.allCoinsAmmount = GetListValue("CoinsShopAmmount", DefaultSettings.CoinsCostAmmount);

        dm.freeGiftAmmount = GetIntValue("FreeGiftAmmount", DefaultSettings.FreeGiftAmmount);

        dm.videoRewardAmmount = GetIntValue("VideoRewardAmmount", DefaultSettings.VideoRewardAmmount);

        dm.continueCost = GetIntValue("ContinueCost", DefaultSettings.ReviveCost);

        dm.Glock_GUN = GetStringValue("Glock_GUN", DefaultSettings.Glock_GUN);
        dm.Revolver_GUN = GetStringValue("Revolver_GUN", DefaultSettings.Revolver_GUN);
        dm.Uzi_GUN = GetStringValue("Uzi_GUN", DefaultSettings.Uzi_GUN);
        dm.Shotgun_GUN = GetStringValue("Shotgun_GUN", DefaultSettings.Shotgun_GUN);
        dm.Fnp_GUN = GetStringValue("Fnp_GUN", DefaultSettings.Fnp_GUN);
        dm.Mp5_GUN = GetStringValue("Mp5_GUN", DefaultSettings.Mp5_GUN);
        dm.Aka_GUN = GetStringValue("Aka_GUN", DefaultSettings.Aka_GUN);
        dm.Desert_GUN = GetStringValue("Desert_GUN", DefaultSettings.Desert_GUN);
        dm.Ump_GUN = GetStringValue("Ump_GUN", DefaultSettings.Ump_GUN);
        dm.Muskete_GUN = GetStringValue("Muskete_GUN", DefaultSettings.Muskete_GUN);
        dm.Stricker_GUN = GetStringValue("Stricker_GUN", DefaultSettings.Stricker_GUN);
        dm.Blaster_GUN = GetStringValue("Blaster_GUN", DefaultSettings.Blaster_GUN);


        // Both values fall back to 2 when the key is absent.
        dm.IAPCheckStrengthIOS = GetIntValue("kngcsi", 2);
        dm.IAPCheckStrengthDroid = GetIntValue("kngcsa", 2);
        Debug.Log(GetIntValue("kngcsi", 2));

        // Sets continueCost again from the same key, which gives the same value as the earlier
        // assignment.
        dm.continueCost = GetIntValue("ContinueCost", DefaultSettings.ReviveCost);
    }


    /// <summary>
    /// Uses the default when the value is empty or dm.Decr throws, and decodes any other value with
    /// dm.Decr. Parsing happens outside the try, so a bad number throws.
    /// </summary>
    List<int> GetListEncrValue(string key, string defVal)
    {
        string val;
        config.TryGetValue(key, out val);
        try
        {
            if (string.IsNullOrEmpty(val))
            {
                val = defVal;
            }
            else
            {
                val = dm.Decr(val);
            }
        }
        catch
        {
            val = defVal;
        }
        var split = val.Split(',');

        var list = new List<int>();
        for (int i = 0; i < split.Length; i++)
        {
            list.Add(int.Parse(split[i]));
        }


        Log.White("key: " + key + " val: " + val);
        return list;
    }

    /// <summary>
    /// Splits the value on commas into ints, so "10,20,30" gives [10,20,30]; a non-numeric part
    /// throws.
    /// </summary>
    List<int> GetListValue(string key, string defVal)
    {
        string val;
        config.TryGetValue(key, out val);

        if (string.IsNullOrEmpty(val))
        {
            val = defVal;
        }

        var split = val.Split(',');

        var list = new List<int>();
        for (int i = 0; i < split.Length; i++)
        {
            list.Add(int.Parse(split[i]));
        }

        Log.White("key: " + key + " val: " + val);
        return list;
    }

    /// <summary>
    /// Like GetListEncrValue, but it returns the decoded or default string without parsing it.
    /// </summary>
    string GetStringEncrValue(string key, string defVal)
    {
        string val;
        config.TryGetValue(key, out val);
        try
        {
            if (string.IsNullOrEmpty(val))
            {
                val = defVal;
            }
            else
            {
                val = dm.Decr(val);
            }
        }
        catch
        {
            val = defVal;
        }
        Log.White("key: " + key + " val: " + val);
        return val;
    }

    /// <summary>
    /// Falls back to defVal as text, and the final int.Parse throws if a decoded value is not a
    /// number.
    /// </summary>
    int GetIntEncrValue(string key, int defVal)
    {
        string val;
        config.TryGetValue(key, out val);
        try
        {
            if (string.IsNullOrEmpty(val))
            {
                val = defVal.ToString();
            }
            else
            {
                val = dm.Decr(val);
            }
        }
        catch
        {
            val = defVal.ToString();
        }
        Log.White("key: " + key + " val: " + val);
        return int.Parse(val);
    }


    string GetStringValue(string key, string defVal)
    {
        string val;
        config.TryGetValue(key, out val);

        if (string.IsNullOrEmpty(val))
        {
            val = defVal;
        }
        Log.White("key: " + key + " val: " + val);
        return val;
    }
    /// <summary>
    /// The out argument overwrites the initial defVal, so the assignment after a failed lookup is
    /// what supplies the default.
    /// </summary>
    int GetIntValue(string key, int defVal)
    {
        int val = defVal;
        if (!config.TryGetValue(key, out val))
            val = defVal;

        return val;
    }

    #endregion



    /// <summary>
    /// The same device always maps to the same anonymous account name.
    /// </summary>
    string GetAnonUserName()
    {
        return DeviceUniqueIdentifier;
    }

    // Each install makes its own random password for its anonymous user and keeps it on the device.
    string GetAnonUserPass()
    {
        // The password is generated only when the key is missing, so the sign-up and later logins
        // use the same stored value.
        if (!SPlayerPrefs.HasKey(kParseAnonPassKey)) SPlayerPrefs.SetString(kParseAnonPassKey, Guid.NewGuid().ToString("N"));
        return SPlayerPrefs.GetString(kParseAnonPassKey);
    }

    /// <summary>
    /// Both are filled in Awake from SystemInfo.
    /// </summary>
    string DeviceUniqueIdentifier;
    string DeviceModel;

    #region Parse table field names

    const string ParseConfigTable = "ServerConfig";

    const string kGunsSave = "UserGuns";
    const string kLootBoxSave = "UserLootBox";

    /// <summary>
    /// These are field names on the Parse user; renaming one moves reads and writes to a different
    /// server field.
    /// </summary>
    const string kFBIDParseKey = "FBID";
    const string kGunsParseKey = "Guns";
    const string kLvlsParseKey = "Levels";
    const string ParseTableID = "User";
    const string kNickParseKey = "Nickname";
    const string kPushTokenParseKey = "PushToken";
    const string kOneSignalUserIDParseKey = "OneSignalUserID";
    const string kScoreParseKey = "GlobalScore";
    const string kDeviceParseKey = "Device";

    const string kPayStateParseKey = "UserPayState";
    /// <summary>
    /// Used both as the class name of purchase objects and as the user field that lists them.
    /// </summary>
    const string kPurchasesParseKey = "Purchases";

    const string kPayStateSubscription = "Subscription";
    const string kPayStatePaying = "Paying";
    const string kPayStateNotPaying = "NotPaying";

    /// <summary>
    /// SPlayerPrefs key under which the anonymous password is stored.
    /// </summary>
    const string kParseAnonPassKey = "kpap";

    public const string kParseFBFriendsInfoUpdated = "ParseFBFriendsInfoUpdated";      // used to notify when frieds data has been updated from parse

    const string kParseGloablDataCacheKey = "ParseGlobalDataCache";
    const string kParseFriendsDataCacheKey = "ParseFriendsDataCache";

    #endregion

    /// <summary>
    /// Read once, in Start.
    /// </summary>
    public bool trackAppOpen = true;
}
