// Stand-in for the VoxelBusters native plugins (phone services): notifications, share sheet,
// game services and rate-my-app, kept in memory and logged.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VoxelBusters.NativePlugins.NativeFeatureUsages.RateMyApp;

namespace VoxelBusters.NativePlugins
{
    public static class NPBinding
    {
        static NPBinding()
        {
            Create();
            EngineLoop.Resetting += Create;
        }

        static void Create()
        {
            UI = new UI();
            Sharing = new Sharing();
            NotificationService = new NotificationService();
            GameServices = new GameServices();
            Utility = new Utility();
        }

        public static UI UI { get; private set; }
        public static Sharing Sharing { get; private set; }
        public static NotificationService NotificationService { get; private set; }
        public static GameServices GameServices { get; private set; }
        public static Utility Utility { get; private set; }
    }

    public class UI
    {
        public void SetPopoverPointAtLastTouchPosition() { }
    }

    // ---- sharing

    public enum eShareResult { CLOSED }

    public delegate void SharingCompletion(eShareResult result);

    public class ShareSheet
    {
        public string Text { get; set; }
        public string URL { get; set; }
        public Texture2D Image { get; private set; }
        public bool ScreenShot { get; private set; }

        public void AttachImage(Texture2D texture) { Image = texture; }

        public void AttachScreenShot() { ScreenShot = true; }
    }

    public class Sharing
    {
        public readonly List<ShareSheet> Shared = new List<ShareSheet>();

        public void ShowView(ShareSheet sheet, SharingCompletion onCompletion)
        {
            Shared.Add(sheet);
            Debug.Log("[share] " + sheet.Text + " " + sheet.URL + (sheet.Image != null ? " +image" : "") + (sheet.ScreenShot ? " +screenshot" : ""));
            // This calls back at once with CLOSED and shows nothing; the plugin's real share sheet
            // opens a native view and reports when it closes.
            onCompletion?.Invoke(eShareResult.CLOSED);
        }
    }

    // ---- notifications

    [Flags]
    public enum NotificationType { None = 0, Badge = 1, Sound = 2, Alert = 4 }

    public enum eNotificationRepeatInterval { NONE }

    public class CrossPlatformNotification
    {
        public string AlertBody { get; set; }
        public DateTime FireDate { get; set; }
        public eNotificationRepeatInterval RepeatInterval { get; set; }
        public IDictionary UserInfo { get; set; }
        public iOSSpecificProperties iOSProperties { get; set; }
        public AndroidSpecificProperties AndroidProperties { get; set; }
        public string ID { get; internal set; }

        public class iOSSpecificProperties
        {
            public bool HasAction { get; set; }
        }

        public class AndroidSpecificProperties
        {
            public string ContentTitle { get; set; }
            public string TickerText { get; set; }
            public string LargeIcon { get; set; }
        }
    }

    public class NotificationService
    {
        // The phone keeps the granted types across launches.
        const string TypesKey = "np.notification_types";
        int nextId = 1;

        public readonly List<CrossPlatformNotification> Scheduled = new List<CrossPlatformNotification>();

        public void RegisterNotificationTypes(NotificationType types)
        {
            PlayerPrefs.SetInt(TypesKey, (int)types);
            PlayerPrefs.Save();
            Debug.Log("[notifications] registered " + types);
        }

        public NotificationType EnabledNotificationTypes() { return (NotificationType)PlayerPrefs.GetInt(TypesKey, 0); }

        public string ScheduleLocalNotification(CrossPlatformNotification notification)
        {
            notification.ID = (nextId++).ToString();
            Scheduled.Add(notification);
            Debug.Log("[notifications] scheduled " + notification.ID + " at " + notification.FireDate.ToString("s") + ": " + notification.AlertBody);
            return notification.ID;
        }

        public void CancelAllLocalNotification()
        {
            Scheduled.Clear();
            Debug.Log("[notifications] all cancelled");
        }
    }

    // ---- game services

    public enum eLeaderboardTimeScope { ALL_TIME }

    public delegate void ReportScoreCompletion(bool success, string error);

    public class LocalUser
    {
        public delegate void AuthenticationCompletion(bool success, string error);

        public bool IsAuthenticated { get; private set; }

        public void Authenticate(AuthenticationCompletion onCompletion)
        {
            // Sign-in always succeeds at once here; the real call goes through the platform's
            // sign-in, which can fail.
            IsAuthenticated = true;
            onCompletion?.Invoke(true, null);
        }

        public override string ToString() { return "LocalUser (authenticated: " + IsAuthenticated + ")"; }
    }

    public class GameServices
    {
        public delegate void GameServiceViewClosed(string error);

        // Leaderboard id -> every score reported to it.
        public readonly Dictionary<string, List<long>> ReportedScores = new Dictionary<string, List<long>>();
        public readonly List<string> ShownLeaderboards = new List<string>();

        public LocalUser LocalUser { get; } = new LocalUser();

        /// <summary>
        /// This is fixed to true; the real check reports whether the platform's game service can be
        /// used.
        /// </summary>
        public bool IsAvailable() { return true; }

        public void ReportScoreWithGlobalID(string globalID, long score, ReportScoreCompletion onCompletion)
        {
            if (!LocalUser.IsAuthenticated)
            {
                onCompletion?.Invoke(false, "user not authenticated");
                return;
            }
            if (!ReportedScores.ContainsKey(globalID)) ReportedScores[globalID] = new List<long>();
            ReportedScores[globalID].Add(score);
            Debug.Log("[gameservices] score " + score + " reported to " + globalID);
            onCompletion?.Invoke(true, null);
        }

        public void ShowLeaderboardUIWithGlobalID(string globalID, eLeaderboardTimeScope timeScope, GameServiceViewClosed onCompletion)
        {
            ShownLeaderboards.Add(globalID);
            Debug.Log("[gameservices] leaderboard " + globalID + " shown (" + timeScope + ")");
            onCompletion?.Invoke(null);
        }
    }

    // ---- rate my app

    public class Utility
    {
        public RateMyApp RateMyApp { get; } = new RateMyApp();
    }

    public class RateMyApp
    {
        public IRateMyAppDelegate Delegate { get; set; }
    }

    public static class NPSettings
    {
        public static readonly UtilitySettings Utility = new UtilitySettings();

        public class UtilitySettings
        {
            public readonly RateMyAppSettings RateMyApp = new RateMyAppSettings();
        }

        public class RateMyAppSettings
        {
            public string Message { get; set; }
        }
    }
}

namespace VoxelBusters.NativePlugins.NativeFeatureUsages.RateMyApp
{
    public interface IRateMyAppDelegate
    {
        bool CanShowRateMyAppDialog();
        void OnBeforeShowingRateMyAppDialog();
    }
}
