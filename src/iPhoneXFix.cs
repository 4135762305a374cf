/*
 * Moves chosen UI elements between four saved layouts and sets the CanvasScaler match mode. The
 * layout depends on two things: whether the screen is exactly 2436x1125 in either orientation, and
 * whether AdsManager reports a banner on screen. The positions are captured in the editor with the
 * Save buttons from the current layout, and the Show methods apply one set. CheckBanner picks the
 * set on Awake, on every OnCanvasChanged while enabled, and when the app regains focus.
 */
using UnityEngine;
using UnityEngine.UI;

using EasyButtons;
using ELBELIA.AdsManagerSingleton;

public class iPhoneXFix : MonoBehaviour {
    private bool isPhoneX;

    [SerializeField] iPhoneXFixObjects[] objects;
    [SerializeField] CanvasScaler[] canvases;

    private void Awake() {
        // Any other resolution uses the normal layouts.
        if ((Screen.width == 2436 && Screen.height == 1125) || (Screen.width == 1125 && Screen.height == 2436)) isPhoneX = true;
        CheckBanner();
    }

    private void OnEnable() {
        // The handler is removed in OnDisable, so a disabled object gets no further calls.
        AdsManager.Instance.OnCanvasChanged += CheckBanner;
    }

    private void OnDisable() {
        AdsManager.Instance.OnCanvasChanged -= CheckBanner;
    }

    /// <summary>
    /// The parameters are not read. The choice comes only from BannerOnScreen and isPhoneX.
    /// </summary>
    public void CheckBanner(bool canvas = false, float percent = 0f) {
        if (AdsManager.Instance.BannerOnScreen) {
            if (isPhoneX) {
                ShowFixWithBanner();
            }
            else {
                ShowNormalWithBanner();
            }
        }else{
            if (isPhoneX) {
                ShowFix();
            } else {
                ShowNormal();
            }
        }
    }

    private void OnApplicationFocus(bool hasFocus) {
        if (hasFocus) {
            CheckBanner();
        }
    }

    /// <summary>
    /// In the editor, arrange the elements, then press the matching Save button to record their
    /// current anchored positions into that set.
    /// </summary>
    [Button]
    public void SaveForNormal() {
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].normalPos = objects[i].rt.anchoredPosition;
        }
    }

    [Button]
    public void SaveForNormalWithBanner() {
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].normalPosWithBanner = objects[i].rt.anchoredPosition;
        }
    }

    [Button]
    public void SaveFix() {
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].fixPos = objects[i].rt.anchoredPosition;
        }
    }

    [Button]
    public void SaveFixWithBanner()
    {
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].fixPosWithBanner = objects[i].rt.anchoredPosition;
        }
    }

    [Button]
    public void ShowNormal() {
        // A match value of 1 scales the canvas by screen height, and 0 by width, as CanvasScaler
        // defines.
        for(int i=0; i<canvases.Length; i++)
            canvases[i].matchWidthOrHeight = 1f;
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].rt.anchoredPosition = objects[i].normalPos;
        }
    }

    [Button]
    public void ShowNormalWithBanner() {
        for (int i = 0; i < canvases.Length; i++)
            canvases[i].matchWidthOrHeight = 1f;
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].rt.anchoredPosition = objects[i].normalPosWithBanner;
        }
    }

    [Button]
    public void ShowFix() {
        for (int i = 0; i < canvases.Length; i++)
            canvases[i].matchWidthOrHeight = 0f;
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].rt.anchoredPosition = objects[i].fixPos;
        }
    }

    [Button]
    public void ShowFixWithBanner() {
        for (int i = 0; i < canvases.Length; i++)
            canvases[i].matchWidthOrHeight = 0f;
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].rt.anchoredPosition = objects[i].fixPosWithBanner;
        }
    }
}

/// <summary>
/// Holds one element and its four recorded positions. They are hidden in the inspector but still
/// serialized, so the saved values persist.
/// </summary>
[System.Serializable]
class iPhoneXFixObjects {
    public RectTransform rt;
    [HideInInspector] public Vector2 normalPos;
    [HideInInspector] public Vector2 normalPosWithBanner;
    [HideInInspector] public Vector2 fixPosWithBanner;
    [HideInInspector] public Vector2 fixPos;
}
