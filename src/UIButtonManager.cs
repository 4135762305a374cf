/*
 * Maps a button sound kind to audio. The first instance to wake is kept, and only BtnNormal plays
 * anything.
 */
using UnityEngine;

public class UIButtonManager : MonoBehaviour
{
    public enum ButtonSoundType { None, BtnNormal, BtnBuy, BtnPlay }
    public static UIButtonManager instance;
    void Awake()
    {
        if (instance == null) { instance = this; }
    }

    public void PlaySound(ButtonSoundType type)
    {
        switch (type)
        {
            case ButtonSoundType.BtnNormal:
                AudioController.instance.PlayButton();
                break;

            default:
                break;
        }
    }
}
