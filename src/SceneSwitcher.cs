/*
 * A ScriptableObject asset storing a switcher type and a list of scenes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class SceneSwitcher : ScriptableObject
{
    enum SWType { Both, Play, Open }


    [SerializeField]
    SWType switcherType;
    [SerializeField]
    UnityEngine.Object[] scenes;
}
