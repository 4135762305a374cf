using UnityEngine;

public class HMNotifications : MonoBehaviour {
	static AndroidJavaClass deviceInfo = new AndroidJavaClass("com.ralnolor.notifications.HMNotifications");

    /// <summary>
    /// Passes the current Unity activity to the plugin and returns whatever the plugin reports.
    /// </summary>
    public static bool ResetAppIconBadge() {
        bool ret = true;
        AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
        Debug.Log("ResetAppIconBadge activity: " + activity);
        ret = deviceInfo.CallStatic<bool>("clearAppIconBadge", activity);
        return ret;
    }
}
