// Stand-in for the Facebook SDK: init succeeds, login is a local test user (FB_USER_ID, FB_FIRST_NAME,
// FB_LAST_NAME), the session is kept in PlayerPrefs like the SDK keeps it, app events are recorded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
    }

    /// <summary>
    /// The SDK's login result carries an AccessToken property; this interface adds nothing, so
    /// callers must read AccessToken.CurrentAccessToken instead.
    /// </summary>
    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult { }

    class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public string RawResult { get; set; }
    }

    public class AccessToken
    {
        internal AccessToken(string userId, IEnumerable<string> permissions)
        {
            UserId = userId;
            Permissions = permissions.ToList();
            TokenString = "local-token-" + userId;
        }

        public static AccessToken CurrentAccessToken { get; set; }

        public string UserId { get; }
        public string TokenString { get; }
        public IEnumerable<string> Permissions { get; }
    }

    public static class FB
    {
        const string SessionKey = "fb.session";

        public static readonly List<string> LoggedEvents = new List<string>();

        static FB()
        {
            EngineLoop.Resetting += () =>
            {
                IsInitialized = false;
                AccessToken.CurrentAccessToken = null;
                LoggedEvents.Clear();
            };
        }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        static string Setting(string name, string fallback)
        {
            var v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            var session = PlayerPrefs.GetString(SessionKey, "");
            if (session.Length > 0)
            {
                var parts = session.Split('|');
                AccessToken.CurrentAccessToken = new AccessToken(parts[0], parts[1].Split(',', StringSplitOptions.RemoveEmptyEntries));
            }
            Debug.Log("[fb] initialized" + (IsLoggedIn ? ", logged in as " + AccessToken.CurrentAccessToken.UserId : ""));
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { Record("fb_mobile_activate_app", null, null); }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            // No login dialog is shown and nothing can be cancelled: every permission asked for is
            // granted at once, and the callback gets a result with no error and a null
            // ResultDictionary.
            var perms = permissions == null ? new List<string>() : permissions.ToList();
            var token = new AccessToken(Setting("FB_USER_ID", "1000001"), perms);
            AccessToken.CurrentAccessToken = token;
            PlayerPrefs.SetString(SessionKey, token.UserId + "|" + string.Join(",", perms));
            PlayerPrefs.Save();
            Debug.Log("[fb] logged in as " + token.UserId);
            callback?.Invoke(new Result());
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            PlayerPrefs.DeleteKey(SessionKey);
            PlayerPrefs.Save();
            Debug.Log("[fb] logged out");
        }

        // Answers "/me?fields=a,b" for the logged-in test user.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            // The method argument is ignored, and only the /me path is answered, from the test
            // user's settings, where the SDK would send a Graph API request.
            var result = new Result();
            var parts = query.Split('?');
            var token = AccessToken.CurrentAccessToken;
            if (token == null) result.Error = "not logged in";
            else if (parts[0].Trim('/') != "me") result.Error = "unknown path " + parts[0];
            else
            {
                string first = Setting("FB_FIRST_NAME", "Test"), last = Setting("FB_LAST_NAME", "User");
                var user = new Dictionary<string, object>
                {
                    { "id", token.UserId }, { "first_name", first }, { "last_name", last }, { "name", first + " " + last }
                };
                var fields = parts.Length > 1 && parts[1].StartsWith("fields=") ? parts[1].Substring(7).Split(',') : new[] { "id", "name" };
                var data = new Dictionary<string, object> { { "id", token.UserId } };
                foreach (var f in fields)
                    if (user.ContainsKey(f)) data[f] = user[f];
                result.ResultDictionary = data;
                result.RawResult = JsonSerializer.Serialize(data);
            }
            callback?.Invoke(result);
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            // Events are only added to LoggedEvents and written to the log, never sent to
            // Facebook.
            Record(logEvent, valueToSum, parameters);
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            Record("fb_mobile_purchase " + currency, logPurchase, parameters);
        }

        static void Record(string name, float? value, Dictionary<string, object> parameters)
        {
            var entry = name;
            if (value.HasValue) entry += " " + value.Value.ToString(CultureInfo.InvariantCulture);
            if (parameters != null) entry += " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}";
            LoggedEvents.Add(entry);
            Debug.Log("[fb] event " + entry);
        }
    }
}
