/*
 * Adds press feedback to a Unity UI button: pointer down shrinks each RectTransform in
 * objectsToScale and plays soundType through UIButtonManager.instance, and pointer up or exit
 * springs them back. A non-interactable button stays still, or shakes sideways if animIfDisabled
 * is set. With autoAnim, OnEnable calls RefreshButton, which starts a coroutine that pulses the
 * button through the same press and release methods and skips a pulse while buttonPressed is set.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIButton : Button
{
    public RectTransform[] objectsToScale;
    public bool animIfDisabled;
    public bool audioIfDisabled;
    public bool autoAnim;

    /// <summary>
    /// Rest positions captured in Start. This array is filled only when animIfDisabled is set,
    /// which is also the only case that reads it.
    /// </summary>
    Vector2[] objectsPos;
    [Space]
    public float scaleOffset = 0.9f;
    public UIButtonManager.ButtonSoundType soundType = UIButtonManager.ButtonSoundType.BtnNormal;

    bool buttonPressed;
    bool autoAnimChecking;
    Coroutine autoAnimRoutine;

    protected override void Start()
    {
        base.Start();
        CaptureRestPositions();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Both flags are cleared on each enable so that RefreshButton does not mistake a stale
        // autoAnimChecking for a running loop and skip starting one.
        buttonPressed = false;
        autoAnimChecking = false;
        if (autoAnim)
        {
            RefreshButton();
        }
    }

    void CaptureRestPositions()
    {
        if (animIfDisabled)
        {
            objectsPos = new Vector2[objectsToScale.Length];
            for (int i = 0; i < objectsToScale.Length; i++)
            {
                objectsPos[i] = objectsToScale[i].anchoredPosition;
            }
        }
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        PressObjects();
        if (interactable || (!interactable && audioIfDisabled))
        {
            UIButtonManager.instance.PlaySound(soundType);
        }
    }
    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        ReleaseObjects();
    }
    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        ReleaseObjects();
    }

    void PressObjects()
    {
        if (!interactable && !animIfDisabled)
        {
            return;
        }
        if (!interactable && animIfDisabled)
        {
            AnimDisabledObjects();
            return;
        }

        for (int i = 0; i < objectsToScale.Length; i++)
        {
            objectsToScale[i].DOKill();
            // With the default 0.9 the targets shrink to 90% over 0.1 s. DOKill first drops any
            // release or pulse tween that is still running.
            objectsToScale[i].DOScale(scaleOffset, .1f);
        }
        buttonPressed = true;
    }

    void ReleaseObjects()
    {
        for (int i = 0; i < objectsToScale.Length; i++)
        {
            // Runs on pointer up and exit even if nothing was pressed, springing the scale back to
            // 1 over 0.6 s with an elastic overshoot.
            objectsToScale[i].DOScale(1, .6f).SetEase(Ease.OutElastic, 1);
        }
        buttonPressed = false;
    }

    void AnimDisabledObjects()
    {
        for (int i = 0; i < objectsToScale.Length; i++)
        {
            objectsToScale[i].DOKill();
            // Snapping back to the stored position before each punch keeps repeated shakes from
            // drifting.
            objectsToScale[i].anchoredPosition = objectsPos[i];
            objectsToScale[i].DOPunchPosition(new Vector3(10, 0), 1, 5);
        }
    }

    IEnumerator AutoAnim()
    {
        autoAnimChecking = true;
        yield return new WaitForSeconds(1f);
        while (autoAnimChecking)
        {
            // A pulse is skipped while the user holds the button; otherwise one cycle is 0.2 s
            // pressed plus 2 s idle.
            if (!buttonPressed)
            {
                PressObjects();
                yield return new WaitForSeconds(.2f);
                ReleaseObjects();
            }
            yield return new WaitForSeconds(2f);
        }
    }

    public void RefreshButton()
    {
        for (int i = 0; i < objectsToScale.Length; i++)
        {
            objectsToScale[i].localScale = Vector2.one;
        }
        if (autoAnim)
        {
            // This guard keeps a second call from starting a duplicate loop.
            if (!autoAnimChecking)
            {
                autoAnimRoutine = StartCoroutine(AutoAnim());
            }
        }
        else
        {
            // The running loop stops here, so a later start cannot find it still waiting.
            autoAnimChecking = false;
            if (autoAnimRoutine != null) StopCoroutine(autoAnimRoutine);
            ReleaseObjects();
        }
    }
}
