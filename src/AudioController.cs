using UnityEngine;

public class AudioController : MonoBehaviour
{
    public static AudioController instance = null;

    [Header("Sources")]
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioSource soundSource;

    [Header("Music")]
    [SerializeField] private AudioClip mainMusic;
    [SerializeField] private AudioClip gameMusic;

    [Header("Sounds")]
    [SerializeField] private AudioClip button;
    [SerializeField] private AudioClip popUpUp;
    [SerializeField] private AudioClip bestScore;
    [SerializeField] private AudioClip buyBtn;
    [SerializeField] private AudioClip pickUpCoin;
    [SerializeField] private AudioClip pickUpBullets;
    [SerializeField] private AudioClip[] pickUpStar; // one per star of a level, 3
    [SerializeField] private AudioClip[] shoot;      // one per gun (dm.curSkin), 12
    [SerializeField] private AudioClip empty;
    [SerializeField] private AudioClip contact;
    [SerializeField] private AudioClip alertCount;
    [SerializeField] private AudioClip gameOver;
    [SerializeField] private AudioClip lvlDefeat;
    [SerializeField] private AudioClip lvlWin;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    private void OnEnable()
    {
        DataManager.OnMusicMute += MuteMusic;
    }

    private void OnDisable()
    {
        DataManager.OnMusicMute -= MuteMusic;
    }

    private void MuteMusic(bool mute)
    {
        musicSource.mute = mute;
    }

    // Music ..........................................
    public void MusicToMain()
    {
        PlayMusic(mainMusic, 0);
    }

    // The game music goes on from where the last game left it.
    public void MusicToGame()
    {
        PlayMusic(gameMusic, DataManager.instance.gameMusicSeconds);
    }

    public void StoreMusicTime()
    {
        if (musicSource.clip == gameMusic)
            DataManager.instance.gameMusicSeconds = musicSource.time;
    }

    private void PlayMusic(AudioClip clip, float time)
    {
        musicSource.mute = DataManager.instance.musicMute;
        if (musicSource.clip == clip && musicSource.isPlaying)
            return;
        musicSource.clip = clip;
        musicSource.Play();
        musicSource.time = time;
    }

    // Sounds .........................................
    private void PlaySound(AudioClip clip)
    {
        if (!DataManager.instance.soundMute)
            soundSource.PlayOneShot(clip);
    }

    public void PlayButton() { PlaySound(button); }
    public void PlayPopUpUp() { PlaySound(popUpUp); }
    public void PlayBestScore() { PlaySound(bestScore); }
    public void PlayBuyBtn() { PlaySound(buyBtn); }
    public void PlayPickUPCoin() { PlaySound(pickUpCoin); }
    public void PlayPickUPBullets() { PlaySound(pickUpBullets); }
    public void PlayPickUPStar(int star) { PlaySound(pickUpStar[star - 1]); }
    public void PlayShoot(int gun) { PlaySound(shoot[gun]); }
    public void PlayEmpty() { PlaySound(empty); }
    public void PlayContact() { PlaySound(contact); }
    public void PlayAlertCount() { PlaySound(alertCount); }
    public void PlayGameOver() { PlaySound(gameOver); }
    public void PlayLvlDefeat() { PlaySound(lvlDefeat); }
    public void PlayLvlWin() { PlaySound(lvlWin); }
}
