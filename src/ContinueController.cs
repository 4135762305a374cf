/*
 * Runs the continue offer shown after a loss. The panel slides in and a countdown image fills over
 * 5 s. If the countdown ends, the panel slides off and raises ContinueClosed. TimeIsUP is shared
 * by every button handler, so once the countdown has ended, or Home or Restart has been taken,
 * later presses do nothing. Buy either revives with coins or hands off to the shop, and
 * AppearAfterShop restarts the countdown. WatchAD revives through a rewarded video by subscribing
 * to the ad manager's finish callback until its own placement finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ELBELIA.AdsManagerSingleton;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ContinueController : MonoBehaviour
{
    private DataManager dm;

    [SerializeField] private RectTransform rt;

    [SerializeField] private Text levelNumText;
    [SerializeField] private Text continueCostText;

    [SerializeField] private Image closerImage;

    [SerializeField] private RectTransform buyBtnRT;
    [SerializeField] private RectTransform watchBtnRT;

    [SerializeField] private GameObject eLine;
    [SerializeField] private GameObject lLine1;
    [SerializeField] private GameObject lLine2;
    [SerializeField] private GameObject eNum;

    /// <summary>
    /// Set when the countdown ends or Home or Restart is pressed. Reset only by Appear and
    /// AppearAfterShop.
    /// </summary>
    private bool TimeIsUP;

    /// <summary>
    /// The coins earned in the current run. Buy counts them together with the stored coins.
    /// </summary>
    private int sessionCoins;
    /// <summary>
    /// Nothing here resets this counter, so only the first Appear on this component shows the
    /// offer.
    /// </summary>
    private int appearCount;

    public static event Action ContinueRestart;
    public static event Action ContinueClosed;
    public static event Action<bool> ContinueRevive;
    public static event Action ContinueOpenShop;

    void Start()
    {
        dm = DataManager.instance;

        levelNumText.text = "" + (dm.curLvl + 1);
        continueCostText.text = "" + dm.continueCost;

        closerImage.fillAmount = 0;

        // Hides the video button when no video is available at startup. WatchAD still checks
        // availability again on each press.
        if (!dm.AdsVideoAvailable())
        {
            watchBtnRT.gameObject.SetActive(false);
        }
    }

    public bool Appear(bool endless, int coins)
    {
        appearCount++;
        sessionCoins = coins;


        // From the second loss on, no offer is shown. The controller closes at once and returns
        // false so the caller knows the panel did not open.
        if (appearCount > 1)
        {
            Close();
            return false;
        }
        else
        {
            TimeIsUP = false;

            // Endless mode shows only eLine. Level mode hides eLine and shows the two level lines
            // and the number.
            if (endless)
            {
                eLine.SetActive(true);

                lLine1.SetActive(false);
                lLine2.SetActive(false);
                eNum.SetActive(false);
            }
            else
            {
                eLine.SetActive(false);

                lLine1.SetActive(true);
                lLine2.SetActive(true);
                eNum.SetActive(true);
            }

            AppearAndClose();
            return true;
        }
    }

    public bool AppearAfterShop()
    {
        TimeIsUP = false;

        AppearAndClose();
        return true;
    }

    private void AppearAndClose()
    {
        rt.DOAnchorPos(Vector2.zero, 0.5f, false).SetEase(Ease.OutBack);

        closerImage.fillAmount = 0;

        // The fill starts after the 0.5 s slide-in and reaches 1 after 5 more seconds, which then
        // runs DisappearAndClose. Every DOKill on closerImage stops this tween before it
        // completes, so the timeout cannot fire after another choice.
        closerImage.DOFillAmount(1, 5).SetDelay(.5f).OnComplete(() => DisappearAndClose());
    }

    private void DisappearAndClose()
    {
        // Sets the flag before the slide-out so that Close and the buttons cannot run this path
        // twice.
        TimeIsUP = true;
        dm.LogEventWithParams(LogKeys.ContinueComplete, "NoCONTINUE");
        // ContinueClosed is raised only after the 0.5 s slide-out has finished.
        rt.DOAnchorPos(new Vector2(-2500, 0), 0.5f, false).OnComplete(() => Close());
    }

    private void Close()
    {
        // DOKill(false) stops the countdown without completing it, so its OnComplete does not run.
        closerImage.DOKill(false);
        if (ContinueClosed != null)
        {
            ContinueClosed();
        }
    }

    public void ClosePressed()
    {
        // After the countdown has ended, DisappearAndClose is already under way, so Close presses
        // are ignored.
        if (!TimeIsUP) DisappearAndClose();
    }

    public void Buy()
    {
        if (!TimeIsUP)
        {
            // continueCost is negative (Revive adds it to the coins): enough coins means at least its size.
            if (dm.curCoins + sessionCoins >= -dm.continueCost)
            {
                // The panel slides away, but TimeIsUP stays false. The countdown is killed first,
                // so it cannot also close the offer after the revive.
                dm.LogEventWithParams(LogKeys.ContinueComplete, "COINS");
                closerImage.DOKill(false);
                rt.DOAnchorPos(new Vector2(-2500, 0), 0.5f, false);
                if (ContinueRevive != null)
                {
                    ContinueRevive(true);
                }
            }
            else
            {
                // The panel stays on screen with an empty countdown while the shop opens.
                // AppearAfterShop later refills it from 0.
                closerImage.DOKill(false);
                closerImage.fillAmount = 0;

                if (ContinueOpenShop != null)
                {
                    ContinueOpenShop();
                }
            }
        }
    }

    public void WatchAD()
    {
        if (!TimeIsUP && AdsManager.Instance.IsAdAvailable("p_watch_video"))
        {
            closerImage.DOKill(false);
            // Subscribes before starting the ad, so a callback that fires immediately is still
            // received.
            AdsManager.Instance.OnPlaceFinished += WatchRewardADFinished;
            AdsManager.Instance.StartAdAtPlace("p_watch_video");
        }
    }

    private void WatchRewardADFinished(string placeId)
    {
        // Finish callbacks for other placements are ignored and leave the handler subscribed.
        if (placeId == "p_watch_video")
        {
            dm.LogEventWithParams(LogKeys.WatchedVideo, "REVIVE");
            dm.LogEventWithParams(LogKeys.ContinueComplete, "VIDEO");
            AdsManager.Instance.OnPlaceFinished -= WatchRewardADFinished;
            rt.DOAnchorPos(new Vector2(-2500, 0), 0.5f, false);
            if (ContinueRevive != null)
            {
                // false marks a video revive, while Buy passes true for a coin revive.
                ContinueRevive(false);
            }
        }
    }

    public void HomePressed()
    {
        if (TimeIsUP) return;
        // Setting the flag at once means a second tap during the 0.5 s slide-out returns early
        // instead of starting another coroutine.
        TimeIsUP = true;
        closerImage.DOKill(false);
        StartCoroutine(Disappear(1));
    }

    public void RestartPressed()
    {
        if (TimeIsUP) return;
        TimeIsUP = true;
        closerImage.DOKill(false);
        StartCoroutine(Disappear(2));
    }

    private IEnumerator Disappear(int choice)
    {
        rt.DOAnchorPos(new Vector2(-2500, 0), 0.5f, false);
        yield return new WaitForSeconds(0.5f);
        // Uses the same log value as the countdown timeout, so leaving by Home or Restart is
        // recorded as declining to continue.
        dm.LogEventWithParams(LogKeys.ContinueComplete, "NoCONTINUE");
        if (choice == 1)
        {
            if (ContinueClosed != null)
            {
                ContinueClosed();
            }
        }
        else
        {
            if (ContinueRestart != null)
            {
                ContinueRestart();
            }
        }
    }
}
