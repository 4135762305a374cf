/*
 * Reads a screen scale factor from a static method of an Android Java class; OpenAppSettings does
 * nothing.
 */
using UnityEngine;

public class HMDeviceInfo : MonoBehaviour {
	static AndroidJavaClass deviceInfo = new AndroidJavaClass("com.ralnolor.deviceinfo.HMDeviceInfo");
    
    public static float screenScaleFactor {
        get{
            return deviceInfo.CallStatic<float>("screenScaleFactor");
        }
    }
    
    public static void OpenAppSettings() {
    }

}
