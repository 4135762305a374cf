/*
 * Serializable data containers used by Sections. SectionSettings holds a from/to range, a bullet
 * row, and section and percent arrays. FrontSettings holds a percent and prefabs, and
 * SectionsSettings holds section text assets.
 */
using UnityEngine;


[System.Serializable]
public class SectionSettings
{
    public int from;
    public int to;
    public int bulletRow;
    public int[] sectionsArray;
    public int[] percentsArray;
}

[System.Serializable]
public class FrontSettings
{
    public int percent;
    public GameObject[] prefabs;
}

[System.Serializable]
public class SectionsSettings
{
    public TextAsset[] sectionsType;
}
