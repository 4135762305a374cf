/*
 * Gives a button pressed feedback with DOTween: pointer down scales the listed transforms to
 * scaleOffset in 0.1 s while the button is interactable, and pointer up springs them back to scale
 * 1 in 0.4 s with an elastic ease.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class ScrollBtnScript : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    
    [SerializeField]
    Transform[] objectsToScale;
    [SerializeField]
    float scaleOffset;
    Button btn;
    

    private void Start()
    {
        // PressObjects reads this, so the same object needs a Button.
        btn = GetComponent<Button>();
    }
    

    public void OnPointerDown(PointerEventData eventData)
    {
        PressObjects();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        ReleaseObjects();
    }

    public void Click()
    {
        Log.Green("! CLICK !");
    }


    void PressObjects()
    {
        //Press
        if (!btn.interactable)
            return;
        for (int i = 0; i < objectsToScale.Length; i ++)
        {
             // Kills any running tween so a press cuts a release animation short.
             objectsToScale[i].DOKill();
             objectsToScale[i].DOScale(scaleOffset, 0.1f);
        }
    }

    public void ReleaseObjects()
    {
        //Release
        for (int i = 0; i < objectsToScale.Length; i++)
        {
            objectsToScale[i].DOScale(1f, 0.4f).SetEase(Ease.OutElastic, 2f);
        }
    }
 

}
