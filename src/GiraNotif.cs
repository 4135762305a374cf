/*
 * Shows a notification icon and line near the top of the camera view and flashes the icon with a
 * speeding-up sound and color pulse, using DOTween for motion and color. Start works out the view
 * size at depth cameraOffsetZ, so it must run before Appear, which places both sprites from those
 * sizes. Disappear moves both up to twice the view height. notifPos is shared by both placements,
 * and each one overwrites y.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GiraNotif : MonoBehaviour {

    AudioController ac;

    [SerializeField]SpriteRenderer icon;
    [SerializeField]SpriteRenderer line;

    [SerializeField] Color fromColor, toColor;

    Vector3 notifPos = Vector3.zero;

    [SerializeField]int cameraOffsetZ = 7;

    float frustumHalfWidth;
    float frustumHeight;


    float alertSpeed = 0.4f;

    private void Start()
    {
        ac = AudioController.instance;
        // The view height at distance d is 2 d tan(fov/2): fov 60 and d 7 give about 8.08, and a
        // 16:9 aspect then gives a half width near 7.18.
        frustumHeight = 2.0f * cameraOffsetZ * Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
        frustumHalfWidth = frustumHeight * Camera.main.aspect/2f;

        notifPos.z = cameraOffsetZ;
    }

    public void Appear(float percent)
    {
        // A percent of 0 maps to the left edge, 1 to the right and 0.5 to the centre.
        notifPos.x = frustumHalfWidth *2f * percent - frustumHalfWidth;
        notifPos.y = frustumHeight*0.7f;
        icon.transform.localPosition = notifPos;
        icon.color = Color.white;

        // The icon starts at 0.7 of the height and drops to 0.38 with an overshoot.
        icon.transform.DOLocalMoveY(frustumHeight*0.38f, alertSpeed).SetEase(Ease.OutBack);

        line.color = fromColor;
        notifPos.y = frustumHeight * 0.5f;
        line.transform.localPosition = notifPos;
        line.DOColor(toColor, alertSpeed);

        StartCoroutine(AlertFlash());
    }

    public void Disappear()
    {
        icon.transform.DOLocalMoveY(frustumHeight * 2f, alertSpeed);
        line.transform.DOLocalMoveY(frustumHeight * 2f, alertSpeed);
    }

    /// <summary>
    /// Ten sound-and-flash pulses. Each flash goes to toColor and back in the same time as the
    /// following wait, so flashes never overlap. The waits shrink from 0.7 to 0.05 s, about 2.9 s
    /// in all.
    /// </summary>
    IEnumerator AlertFlash()
    {
        ac.PlayAlertCount();
        icon.DOColor(toColor, 0.35f);
        icon.DOColor(Color.white, 0.35f).SetDelay(0.35f);
        yield return new WaitForSeconds(0.7f);
        ac.PlayAlertCount();
        icon.DOColor(toColor, 0.3f);
        icon.DOColor(Color.white, 0.3f).SetDelay(0.3f);
        yield return new WaitForSeconds(0.6f);
        ac.PlayAlertCount();
        icon.DOColor(toColor, 0.25f);
        icon.DOColor(Color.white, 0.25f).SetDelay(0.25f);
        yield return new WaitForSeconds(0.5f);
        ac.PlayAlertCount();
        icon.DOColor(toColor, 0.2f);
        icon.DOColor(Color.white, 0.2f).SetDelay(0.2f);
        yield return new WaitForSeconds(0.4f);
        ac.PlayAlertCount();
        icon.DOColor(toColor, 0.15f);
        icon.DOColor(Color.white, 0.15f).SetDelay(0.15f);
        yield return new WaitForSeconds(0.3f);
        ac.PlayAlertCount();
        icon.DOColor(toColor, 0.1f);
        icon.DOColor(Color.white, 0.1f).SetDelay(0.1f);
        yield return new WaitForSeconds(0.2f);
        ac.PlayAlertCount();
        icon.DOColor(toColor, 0.05f);
        icon.DOColor(Color.white, 0.05f).SetDelay(0.05f);
        yield return new WaitForSeconds(0.1f);
        ac.PlayAlertCount();
        icon.DOColor(toColor, 0.035f);
        icon.DOColor(Color.white, 0.035f).SetDelay(0.035f);
        yield return new WaitForSeconds(0.07f);
        ac.PlayAlertCount();
        icon.DOColor(toColor, 0.025f);
        icon.DOColor(Color.white, 0.025f).SetDelay(0.025f);
        yield return new WaitForSeconds(0.05f);
        ac.PlayAlertCount();
    }
}
