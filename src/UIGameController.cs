/*
 * Drives the in-game HUD: labels for bullets, coins and score, star icons for level mode, a
 * tutorial overlay and a dark fading screen called closer. Each instance stores itself in the
 * static instance field on Awake, so other code reaches it through UIGameController.instance and
 * finds null before any Awake has run. UpdateUI resets the HUD for a new run and RunUI then
 * decides whether the tutorial shows. The closer fades in and out with DOTween.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIGameController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, and nothing in this class clears it.
    /// </summary>
    public static UIGameController instance = null;

    [Header("Labels")]
    [SerializeField] private Text bulletsText;
    [SerializeField] private Text coinsText;
    [SerializeField] private Text scoreText;

    [Header("Modes")]
    [SerializeField] private GameObject endlessNode;
    [SerializeField] private GameObject levelsNode;
    [SerializeField] private Image[] stars;
    [SerializeField] private Color starOffColor = new Color(1, 1, 1, 0.3f);
    [SerializeField] private Color starOnColor = Color.white;

    [Header("Tutorial")]
    [SerializeField] private TutorController tutor;

    [Header("Closer")]
    [SerializeField] private Image closer;
    [SerializeField] private Color closerColor = new Color(0, 0, 0, 0.6f);

    private void Awake()
    {
        instance = this;
    }

    public void UpdateBulletsLabel(string bullets)
    {
        bulletsText.text = bullets;
    }

    public void UpdateCoinsLabel(int coins)
    {
        coinsText.text = coins.ToString();
    }

    public void UpdateGameScoreLabel(int score)
    {
        scoreText.text = score.ToString();
    }

    // index is the number of stars picked before this one.
    public void UpdateStar(int index)
    {
        // The star jumps to 1.3 scale and springs back to 1 over 0.3 s, and an index outside stars
        // throws.
        stars[index].color = starOnColor;
        stars[index].transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
        stars[index].transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
    }

    public void UpdateUI(bool endless)
    {
        endlessNode.SetActive(endless);
        levelsNode.SetActive(!endless);
        scoreText.text = "0";
        // All stars start dim, and UpdateStar lights them one at a time as they are picked.
        for (int i = 0; i < stars.Length; i++)
            stars[i].color = starOffColor;
        closer.gameObject.SetActive(false);
    }

    // The tutorial watches the player's gun.
    public void RunUI(bool showTutor)
    {
        // The rigidbody is only handed over when the tutorial shows, so GameController.instance
        // and its PlayerGun must exist by then.
        if (showTutor)
            tutor.rb = GameController.instance.PlayerGun.rb;
        tutor.gameObject.SetActive(showTutor);
    }

    // Called on the first shot of a life: the tutorial goes once it has ended.
    public void RemoveTutor()
    {
        StartCoroutine(RemoveTutorRoutine());
    }

    private IEnumerator RemoveTutorRoutine()
    {
        // WaitUntil checks the flag every frame, and if this object is deactivated first the
        // coroutine stops and the tutorial is left on.
        yield return new WaitUntil(() => !DataManager.instance.showTutor);
        tutor.gameObject.SetActive(false);
    }

    public void CloserAppear(float delay)
    {
        // Killing a running disappear fade means its OnComplete can no longer hide the closer
        // after this appear has begun.
        closer.DOKill();
        closer.gameObject.SetActive(true);
        // Alpha starts at 0, so the closer stays invisible through the delay and then fades in
        // over 0.5 s.
        closer.color = new Color(closerColor.r, closerColor.g, closerColor.b, 0);
        closer.DOColor(closerColor, 0.5f).SetDelay(delay);
    }

    public void CloserDisappear()
    {
        closer.DOKill();
        // The object is only deactivated once the 0.3 s fade to transparent has finished.
        closer.DOColor(new Color(closerColor.r, closerColor.g, closerColor.b, 0), 0.3f).OnComplete(() => closer.gameObject.SetActive(false));
    }
}
