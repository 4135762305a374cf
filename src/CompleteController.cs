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

        levelNumText.text = "" + (dm.curLvl + 1);
    }

    public void Appear(int sC)
    {
        rt.DOAnchorPos(Vector2.zero, 0.5f, false).SetEase(Ease.OutBack).SetDelay(1);

        for (int i = 0; i < sC; i++)
        {
            StartCoroutine(OpenStar(i));
        }
    }

    IEnumerator Disappear(int s)
    {
        rt.DOAnchorPos(new Vector2(-2500, 0), 0.5f, false);

        yield return new WaitForSeconds(0.5f);

        if (s == 1)
        {
            CompleteToHome.Invoke();
        }
        else
        {
            CompleteRestart.Invoke();
        }
    }

    IEnumerator OpenStar(int s)
    {
        yield return new WaitForSeconds(1.7f + 0.2f * s);

        ac.PlayPickUPStar(s + 1);

        stars[s].transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
        stars[s].sprite = starComplite;
        stars[s].color = starCompliteColor;

        stars[s].SetNativeSize();

        stars[s].transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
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
        dm.curLvl++;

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
