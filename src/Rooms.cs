/*
 * Applies one of several colour presets to shared materials, fog and the main camera. Every colour
 * array is indexed by preset: presets 0 to 4 are set from inspector buttons, and the tutorial and
 * return presets are chosen at runtime.
 */
using EasyButtons;
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Rooms")]
public class Rooms : ScriptableObject
{
    [Header("Settings")]
    public Color[] mainColor;
    public Color[] toonColor;
    public Color[] shadowColor;
    public Color[] fogColor;
    public Color[] globalFogColor;
    public Color[] globalCameraColor;

    [SerializeField]
    Material[] materialsWithShadow;
    [SerializeField]
    Material[] materialsWithoutShadow;
    
    public int sceneSetups = 5;

    /// <summary>
    /// The EasyButtons attribute shows this method as a button in the inspector, which makes the
    /// preset easy to try out in the editor.
    /// </summary>
    [Button(ButtonMode.AlwaysEnabled)]
    public void ColorPreset1()
    {
        ApplyColorPreset(0);
    }
    [Button(ButtonMode.AlwaysEnabled)]
    public void ColorPreset2()
    {
        ApplyColorPreset(1);
    }
    [Button(ButtonMode.AlwaysEnabled)]
    public void ColorPreset3()
    {
        ApplyColorPreset(2);
    }
    [Button(ButtonMode.AlwaysEnabled)]
    public void ColorPreset4()
    {
        ApplyColorPreset(3);
    }
    [Button(ButtonMode.AlwaysEnabled)]
    public void ColorPreset5()
    {
        ApplyColorPreset(4);
    }

    // The tutorial preset is the entry after the sceneSetups arena presets.
    public void ColorTutorPreset()
    {
        ApplyColorPreset(sceneSetups);
    }

    // Back to the current arena's preset (curArenaIndex 1..5).
    public void ColorReturnPreset()
    {
        // Arena 1 maps to preset 0, so curArenaIndex 0 would give index -1.
        ApplyColorPreset(DataManager.instance.curArenaIndex - 1);
    }

    /// <summary>
    /// Writes main, toon, shadow and fog colours to both material groups, then sets the global fog
    /// and the camera background from the same index.
    /// </summary>
    private void ApplyColorPreset(int index)
    {
        for (int i = 0; i < materialsWithShadow.Length; i++)
        {
            materialsWithShadow[i].SetColor("_Color", mainColor[index]);
            materialsWithShadow[i].SetColor("_ToonColor", toonColor[index]);
            materialsWithShadow[i].SetColor("_ShadowColor", shadowColor[index]);
            materialsWithShadow[i].SetColor("_ColorFog", fogColor[index]);
        }

        for (int i = 0; i < materialsWithoutShadow.Length; i++)
        {
            materialsWithoutShadow[i].SetColor("_Color", mainColor[index]);
            materialsWithoutShadow[i].SetColor("_ToonColor", toonColor[index]);
            // Materials without shadow get a white shadow colour instead of the preset's one.
            materialsWithoutShadow[i].SetColor("_ShadowColor", Color.white);
            materialsWithoutShadow[i].SetColor("_ColorFog", fogColor[index]);
        }
        RenderSettings.fogColor = globalFogColor[index];
        // Needs a camera tagged MainCamera.
        Camera.main.backgroundColor = globalCameraColor[index];
    }
}
