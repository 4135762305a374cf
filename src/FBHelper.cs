/*
 * Keeps one persistent Facebook helper that initializes the Facebook SDK, detects an existing
 * login or runs an interactive one, and passes the Facebook user ID and access token to
 * ParseManager for the game-server login. CheckFB is the entry point: if the SDK is still
 * initializing it sets a flag so InitCallback resumes the check later, otherwise it checks at
 * once. A live session, whether found at startup or produced by LoginToFB through AuthCallback,
 * goes through the same steps: read the token, request the user's name, record granted
 * permissions, then log in to the server. Without a session it logs in anonymously instead.
 */
using System.Collections.Generic;

using UnityEngine;

using Facebook.Unity;

public class FBHelper : MonoBehaviour {
    public delegate void FBHelperAction ();
        public static event FBHelperAction OnFriendsGet;
        public static event FBHelperAction OnFriendsUpd;

    /// <summary>
    /// Set by the first instance to run Awake; any later copy destroys its own GameObject, so only
    /// one helper survives scene loads.
    /// </summary>
    public  static FBHelper instance = null;

    private const string FB_REQUEST_TO_TEXT = "I SEND YOU A PRESENT";
    private const string FB_REQUEST_FROM_TEXT = "I NEED YOUR HELP!";
    private const string FB_INVITE_FRIEND_TEXT = "COME AND PLAY THIS GAME!";
    private const string FB_REQUEST_TITLE_TEXT = "GAME REQUESTS";

    private const string FB_REQUEST_TYPE_TO = "FBFRIENDGIVEME";
    private const string FB_REQUEST_TYPE_FROM  = "FBFRIENDASKME";

    private const string FB_REQUEST_OBJECT_ID = "YOUR_FB_REQUEST_OBJECT_ID";



    public const string KEY_FB_LOGIN_READY        = "kfblr";
    public const string KEY_FB_LOGIN_FAILD        = "kfblf";
    public const string KEY_FB_SHARING_FAILD      = "kfbsf";
    public const string KEY_FB_SHARING_READY      = "kfbsr";
    public const string KEY_FB_FRIENDS_REQUESTS_READY = "kfbfrr";

    private const string KEY_FB_PERMS_1 = "public_profile";
    private const string KEY_FB_PERMS_2 = "email";
    private const string KEY_FB_PERMS_3 = "user_friends";

    public bool         userLogged;
    private bool        fbHelperFirstRun = true;
    [HideInInspector] public string         userFBID;
    [HideInInspector] public string         userFBToken;
    [HideInInspector] public string         userName;
    [HideInInspector] public string         userNameFirst;
    [HideInInspector] public string         userNameLast;

    [HideInInspector] public bool allStandartPermsHave;
    [HideInInspector] public bool perms1Have;
    [HideInInspector] public bool perms2Have;
    [HideInInspector] public bool perms3Have;

    public string KEY_FB_FRIENDS_INVITE_READY  = "kfbfir";

    [HideInInspector] public List<Dictionary<string, string>> invitibleFriends;
    [HideInInspector] public List<Dictionary<string, string>> friendsRequests;

    [HideInInspector] public List<Dictionary<string, object>> allFriends;

    /// <summary>
    /// Guards FB.ActivateApp so the app-activation event is sent at most once per helper, whichever
    /// of Awake, CheckFB or InitCallbackCheck gets there first.
    /// </summary>
    private bool            fbActivated;
    private bool            tryToCheckFBLogged;

    private string ps_path = string.Empty;

    private void Awake () {
        if (instance == null) instance = this;
        else { Destroy (gameObject); return; }

        DontDestroyOnLoad (this.gameObject);

        // Check if FB SDK is intialized
        if (!FB.IsInitialized) {
            // Initialization is asynchronous; InitCallback runs when it completes, and OnHideUnity
            // runs whenever the SDK shows or hides its own UI over the game.
            FB.Init (InitCallback, OnHideUnity);
        } else {
            if (!fbActivated) {
                fbActivated = true;
                // Already initialized, signal an app activation App Event
                FB.ActivateApp ();
            }
        }

        ps_path = Application.persistentDataPath;

    }



    public void CheckFB () {

        if (!FB.IsInitialized) {
            tryToCheckFBLogged = true;
        } else {

            if (!fbActivated) {
                fbActivated = true;
                // Already initialized, signal an app activation App Event
                FB.ActivateApp ();
            }

            CheckFBLogged ();
        }


    }

    private void InitCallback () {

        // Without an earlier CheckFB call nothing happens here; the login check waits until
        // CheckFB is called.
        if (tryToCheckFBLogged) CheckFBLogged ();
    }

    /// <summary>
    /// Unlike InitCallback, this ignores the deferral flag and, if initialization did not succeed,
    /// falls back to an anonymous server login.
    /// </summary>
    private void InitCallbackCheck () {

        if (FB.IsInitialized) {
            if (!fbActivated) {
                fbActivated = true;
                // Already initialized, signal an app activation App Event
                FB.ActivateApp ();
            }

            CheckFBLogged ();
        } else {
            ParseManager.instance.LoginAnon ();
        }
    }

    private void OnHideUnity (bool isGameShown) {
        // A time scale of zero stops time-based updates while the SDK covers the game.
        if (!isGameShown) {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        } else {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Follows the same sequence as AuthCallback, except that it leaves DataManager.userFBLogged
    /// untouched.
    /// </summary>
    private void CheckFBLogged () {


        if (FB.IsLoggedIn) {

            Log.Green ("FB - try to autologin");
            userLogged = true;
            // Must run before AutorizeToGameServer, which sends the user ID this call stores. The
            // name request it starts is asynchronous, so the name may still be empty when the
            // server login begins.
            UpdateUserInfo ();
            CheckPermissions ();
            
            AutorizeToGameServer ();
        } else {
            Log.Green ("FB - can't to autologin");
            ParseManager.instance.LoginAnon ();
        }

    }


    public void LoginToFB () {
        if ( userLogged ) return;
        DataManager.instance.LogEvent(LogKeys.ConnectToFBPressed);
        Log.Green ("FB - try to login");
        fbHelperFirstRun = false;
        // Only public_profile and user_friends are requested, so perms2Have becomes true only if
        // email was already granted to this app.
        FB.LogInWithReadPermissions (new List<string> () { KEY_FB_PERMS_1, KEY_FB_PERMS_3 }, AuthCallback);
    }

    /// <summary>
    /// Clears both local login flags and the SDK token, so ActiveSession returns false afterwards;
    /// the stored ID, name and permission flags are left as they are.
    /// </summary>
    public void LoginOutFB () {
        DataManager.instance.LogEvent(LogKeys.DisconnectFBPressed);
        userLogged = false;
        DataManager.instance.userFBLogged = false;
        FB.LogOut ();
        AccessToken.CurrentAccessToken = null;
    }


    public bool ActiveSession () {
        // True whenever an access token is held, which LoginOutFB clears; ActiveConnection asks
        // the SDK instead.
        return ( AccessToken.CurrentAccessToken != null );
    }

    public bool ActiveConnection () {
        return FB.IsLoggedIn;
    }


    /// <summary>
    /// Success is judged by FB.IsLoggedIn rather than by the result object; on cancel or error
    /// nothing happens and userLogged stays false.
    /// </summary>
    void AuthCallback (ILoginResult result) {
		
		
        if (FB.IsLoggedIn) {
            userLogged = true;
            DataManager.instance.userFBLogged = true;
            UpdateUserInfo ();
            CheckPermissions ();

            AutorizeToGameServer ();

        } else {


        }
    }

    void CheckPermissions () {

        foreach (string p in AccessToken.CurrentAccessToken.Permissions) {
            if (p == KEY_FB_PERMS_1) perms1Have = true;
            if (p == KEY_FB_PERMS_2) perms2Have = true;
            if (p == KEY_FB_PERMS_3) perms3Have = true;
        }
        // The flags are only ever set, never cleared. For example, a token granting public_profile
        // and user_friends sets perms1Have and perms3Have but leaves allStandartPermsHave false.
        if (perms1Have && perms2Have && perms3Have) allStandartPermsHave = true;
    }




    private void AutorizeToGameServer () {
        ParseManager.instance.LoginWithFacebookUser (userFBID,  AccessToken.CurrentAccessToken.TokenString);
    }

    void UpdateUserInfo () {
        // Reads CurrentAccessToken without a null check, so it relies on callers having confirmed
        // FB.IsLoggedIn first.
        userFBToken = AccessToken.CurrentAccessToken.TokenString;
        userFBID = AccessToken.CurrentAccessToken.UserId;
        DataManager.instance.fbID = userFBID;
        GetUserName ();
    }

    void GetUserName () {
        // Asynchronous Graph API request; the callback fills the name fields later, or only logs
        // the error on cancel or failure.
        FB.API ("/me?fields=first_name,last_name", HttpMethod.GET, (IGraphResult result) => {
            if (result.Cancelled || !string.IsNullOrEmpty (result.Error)) {
                Debug.Log ("Error: " + result.Error);
            } else {
                Dictionary<string, object> dict = (Dictionary<string, object>)result.ResultDictionary;
                
                userName = dict["first_name"] + " " + dict["last_name"];
               
                
                
                // The separate first and last names are stored with a leading space, unlike the
                // combined userName.
                userNameFirst = " " + dict["first_name"];
                userNameLast =  " " + dict["last_name"];
                
                if (!DataManager.instance.userNickNameFB) {
                    DataManager.instance.userNickNameFB = true;
                }
            }
        });
    }

    private string getPath () {
        return ps_path;
    }
}
