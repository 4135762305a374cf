/*
 * Plays the launch splash and hands over to the "Start" scene. Awake limits input and frame rate,
 * opens GlobalSplash and sets the logo and text to the starting colour. ShowLogo fades them in and
 * starts loading the scene with activation held back. It then initializes DataManager, waits,
 * fades them out, closes the splash and activates the scene. StartGame relies on sceneLoader,
 * which exists only once ShowLogo has started the load.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SplashController : MonoBehaviour
{
    private AsyncOperation sceneLoader;
    private GlobalSplash gs;

    [SerializeField] private Image hmLogo;
    [SerializeField] private Text hmText;

    [SerializeField] private Color fromColor;
    [SerializeField] private Color toColor;


    private void Awake()
    {
        Input.multiTouchEnabled = false;
        Application.targetFrameRate = 60;

        gs = GlobalSplash.instance;
        // Runs in Awake, before Start begins the coroutine, so the splash is open before any fade
        // starts.
        gs.JustOpen();

        hmLogo.color = fromColor;
        hmText.color = fromColor;
    }

    void Start()
    {
        StartCoroutine(ShowLogo());
    }


    public void StartGame()
    {
        sceneLoader.allowSceneActivation = true;
    }

    private IEnumerator ShowLogo()
    {
        yield return new WaitForSeconds(.5f);

        hmLogo.DOColor(toColor, .5f);
        hmText.DOColor(toColor, .5f);


        yield return new WaitForSeconds(.5f);

        sceneLoader = SceneManager.LoadSceneAsync("Start");
        // The scene keeps loading in the background, but Unity does not switch to it until
        // allowSceneActivation is set true in StartGame.
        sceneLoader.allowSceneActivation = false;

        // Data initialization runs while the scene loads. The following 2 s wait gives both time
        // to finish before the fade-out.
        DataManager.Init();

        yield return new WaitForSeconds(2f);

        hmLogo.DOColor(fromColor, .5f);
        hmText.DOColor(fromColor, .5f);

        yield return new WaitForSeconds(.5f);

        // The splash closes after the 0.5 s fade-out, and only then is the new scene allowed to
        // activate.
        gs.JustClose();

        StartGame();

        yield return 0;
    }
}
