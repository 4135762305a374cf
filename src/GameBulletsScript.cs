/*
 * Shows remaining bullets as a row of sprite dots and scales the whole row out or back in. The
 * hide flag keeps repeated calls from restarting the same tween.
 */
using UnityEngine;
using DG.Tweening;

public class GameBulletsScript : MonoBehaviour {

    [SerializeField]
    SpriteRenderer [] bullets;

    [SerializeField]
    Color colorOn, colorOff;

    bool hide;

	public void BulletsCountChanged(int count)
    {
        // A count from 0 up to bullets.Length shows it (all dots lit at Length); a larger count hides it.
        if (count > bullets.Length)
            HideBullets();
        else
            ShowBullets(count);
    }

    /// <summary>
    /// Returns early if already hidden; otherwise it kills any running scale tween so show and hide
    /// cannot fight.
    /// </summary>
    public void HideBullets()
    {
        if (hide)
            return;
        hide = true;
        transform.DOKill();
        transform.DOScale(0, 0.5f).SetEase(Ease.InBack);
    }

    /// <summary>
    /// Scales back in only when hidden; dots below count are lit, so count 2 of five lights two and
    /// dims three.
    /// </summary>
    public void ShowBullets(int count)
    {
        if (hide)
        {
            transform.DOKill();
            transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
            hide = false;
        }
        for (int i = 0; i < bullets.Length; i++)
        {
            bullets[i].color = i >= count ? colorOff : colorOn;
        }
    }

}
