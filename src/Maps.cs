/*
 * Asset holding the level JSON files and the prefab references that LevelGenerator instantiates.
 * The mover and rotator variants are chosen by an object's Distance property.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Maps")]
public class Maps : ScriptableObject
{
    /// <summary>
    /// Indexed by the level number passed to GenerateLvl.
    /// </summary>
    public TextAsset[] Lvls;

    [Space(20)]
    public SpriteRenderer exit;
    public Coin coin;
    public Bullet bullet;
    public Star star;

    public Mover mover_2;
    public Mover mover_3;
    public Mover mover_4;

    public Rotator rotator_2;
    public Rotator rotator_3;
    public Rotator rotator_4;
    public Rotator rotator_5;
    public Rotator rotator_6;

    public Rotator rotator2_2;
    public Rotator rotator2_3;
    public Rotator rotator2_4;
    public Rotator rotator2_5;
    public Rotator rotator2_6;

    public Jumper jumper;
    public Flipper fliper;
    
    public Balk balk;
    
    [Space(20)]
    [Header("Debug")]
    public int DebugLvl;
}
