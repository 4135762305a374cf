using UnityEngine;

/// <summary>
/// Static wrapper around the Android plugin class; the Java class is bound when this type is first
/// used.
/// </summary>
public class HMDeviceInfo : MonoBehaviour {
	static AndroidJavaClass deviceInfo = new AndroidJavaClass("com.ralnolor.deviceinfo.HMDeviceInfo");
    
    public static float screenScaleFactor {
        get{
            float _screenScaleFactor = 1.0f;
            _screenScaleFactor = deviceInfo.CallStatic<float>("screenScaleFactor");
            return _screenScaleFactor;
        }
    }
    
    public static void OpenAppSettings() {
    }

}
