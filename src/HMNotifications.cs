/*
 * Clears the app icon badge by passing the current Unity Android activity to a static Java method,
 * and returns that method's boolean result.
 */
using UnityEngine;

public class HMNotifications : MonoBehaviour {
	static AndroidJavaClass notifications = new AndroidJavaClass("com.ralnolor.notifications.HMNotifications");

    public static bool ResetAppIconBadge() {
        // The activity is looked up again on every call rather than cached.
        AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
        Debug.Log("ResetAppIconBadge activity: " + activity);
        return notifications.CallStatic<bool>("clearAppIconBadge", activity);
    }
}
