/*
 * Slides the level-complete panel onto the screen, reveals the earned stars one at a time, and
 * turns the Home, Restart and Next buttons into static events. Appear starts the slide-in and one
 * timed coroutine per star. Each button starts Disappear, which slides the panel off and waits for
 * that slide before raising CompleteToHome (choice 1) or CompleteRestart (any other choice).
 * NextPressed first advances the shared DataManager level index, then picks home or restart
 * depending on whether another level exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CompleteController : MonoBehaviour
{
    private DataManager dm;
    private AudioController ac;

    [SerializeField] private RectTransform rt;

    [SerializeField] private Text levelNumText;

    [SerializeField] private Image[] stars;
    [SerializeField] private Sprite starComplite;
    [SerializeField] private Color starCompliteColor;


    public static event Action CompleteToHome;
    public static event Action CompleteRestart;


    void Start()
    {
        dm = DataManager.instance;
        ac = AudioController.instance;

        // Shows the one-based level number: curLvl 0 displays "1".
        levelNumText.text = "" + (dm.curLvl + 1);
    }

    public void Appear(int starCount)
    {
        // The 1 s delay plus the 0.5 s slide means the panel settles 1.5 s after Appear is called.
        rt.DOAnchorPos(Vector2.zero, 0.5f, false).SetEase(Ease.OutBack).SetDelay(1);

        for (int i = 0; i < starCount; i++)
        {
            StartCoroutine(OpenStar(i));
        }
    }

    IEnumerator Disappear(int choice)
    {
        rt.DOAnchorPos(new Vector2(-2500, 0), 0.5f, false);

        yield return new WaitForSeconds(0.5f);

        if (choice == 1)
        {
            CompleteToHome.Invoke();
        }
        else
        {
            CompleteRestart.Invoke();
        }
    }

    IEnumerator OpenStar(int starIndex)
    {
        // Star 0 waits 1.7 s, star 1 waits 1.9 s and star 2 waits 2.1 s, so every star opens after
        // the panel's 1.5 s entrance and each one follows the last by 0.2 s.
        yield return new WaitForSeconds(1.7f + 0.2f * starIndex);

        // Passes a one-based star number to the audio call.
        ac.PlayPickUPStar(starIndex + 1);

        stars[starIndex].transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
        stars[starIndex].sprite = starComplite;
        stars[starIndex].color = starCompliteColor;

        // Runs after the sprite swap, so the image takes the size of the completed-star sprite.
        stars[starIndex].SetNativeSize();

        // Shrinks from the 1.1 scale set above back to 1 with an overshoot, which gives a short
        // pop.
        stars[starIndex].transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
    }


    public void HomePressed()
    {
        StartCoroutine(Disappear(1));
    }

    public void RestartPressed()
    {
        StartCoroutine(Disappear(2));
    }

    public void NextPressed()
    {
        // The increment happens before the panel leaves, so the event listeners already see the
        // next level index.
        dm.curLvl++;

        // With 5 levels, the last index is 4. Finishing level index 4 makes curLvl 5, which is
        // greater than 4, so the player goes home. Otherwise the restart event fires with the new
        // index.
        if (dm.curLvl > dm.allLvls.Count - 1)
        {
            StartCoroutine(Disappear(1));
        }
        else
        {
            StartCoroutine(Disappear(2));
        }
    }
}
