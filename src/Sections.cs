/*
 * ScriptableObject asset, created from the Game/Sections menu, that bundles generation data. It
 * holds per-range section settings, wall prefabs, front prefabs, camera, wall and section offsets,
 * height limits, a fall threshold, and groups of section assets.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Sections")]
public class Sections : ScriptableObject 
{


    [Header("Settings")] public SectionSettings[] sectionSettings;
    public GameObject[] walls;
    public FrontSettings fronts;

    [Space(10)] public float cameraOffsetZ;
    public int fallGameOver;
    public float wallScale;
    public int maxHeight;
    public int minHeight;
    public int wallOffsetZ;
    public int sectionOffsetZ;

    [Header("Sections")] [Space(20)] public SectionsSettings[] AllSections;
}
