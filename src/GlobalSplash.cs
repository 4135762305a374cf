/*
 * Covers the screen with one persistent splash panel and animates the "_Close" float on its
 * material with DOTween. OpenSplash tweens the value to 0 and then parks the panel; CloseSplash
 * tweens it to 1; the Just methods set the end state at once.
 */
using UnityEngine;

using DG.Tweening;
using UnityEngine.UI;
using EasyButtons;

public class GlobalSplash : MonoBehaviour {

    /// <summary>
    /// Only the first instance registers here and is kept across scene loads; later copies are not
    /// stored.
    /// </summary>
    public static GlobalSplash instance = null;

    [SerializeField] private Material mat;
    [SerializeField] private RectTransform splash;

    private Vector3 openPos = new Vector2(-3000, 0);

    private void Awake() {
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public void OpenSplash() {
        splash.anchoredPosition = Vector2.zero;
        // Killing running tweens first means a pending OpenSplash completion will not move the
        // panel away after a later close or open call.
        mat.DOKill();
        mat.DOFloat(0, "_Close", 0.5f).OnComplete(()=>{
            splash.anchoredPosition = openPos;
        });
    }
    public void CloseSplash() {
        splash.anchoredPosition = Vector2.zero;
        mat.DOKill();
        mat.DOFloat(1, "_Close", 0.5f);
    }
    public void JustClose() {
        splash.anchoredPosition = Vector2.zero;
        mat.DOKill();
        mat.SetFloat("_Close", 1);
    }

    public void JustOpen() {
        splash.anchoredPosition = openPos;
        mat.DOKill();
        mat.SetFloat("_Close", 0);
    }
}
