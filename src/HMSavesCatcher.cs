using UnityEngine;

/// <summary>
/// No native backing is wired here; GetSaves always returns null and ResetSaves does nothing.
/// </summary>
public class HMSavesCatcher {

    public static string GetSaves(){
        string value = null;
        return value;
    }

    public static void ResetSaves() {
    }
}
