/*
 * Renders the given camera off screen into a RenderTexture of size screenRes and copies the pixels
 * into a reusable Texture2D. The capture can be returned as PNG bytes right away or encoded later.
 */
using UnityEngine;

public class ScreenShotScript : MonoBehaviour
{
    [SerializeField]
    Camera gCamera;
    RenderTexture rt;
    Texture2D screenShot;
    [SerializeField]
    Vector2 screenRes = new Vector2(448, 448);

    void Awake()
    {
        // A full-viewport rect makes the capture fill the whole render texture.
        gCamera.rect = new Rect(Vector2.zero, new Vector2(1f, 1f));
        // 24 is the depth buffer bit count, which the 3D render needs.
        rt = new RenderTexture((int)screenRes.x, (int)screenRes.y, 24);
        screenShot = new Texture2D((int)screenRes.x, (int)screenRes.y, TextureFormat.RGB24, false);
    }

    void OnDestroy()
    {
        // RenderTexture and Texture2D created in code are not freed automatically, so both are
        // destroyed here.
        Destroy(rt);
        Destroy(screenShot);
    }

    /// <summary>
    /// Narrows the field of view to 40 degrees for the shot and then sets it to 60, whatever it was
    /// before.
    /// </summary>
    public byte[] TakeScreenShot()
    {
        gCamera.fieldOfView = 40;

        gCamera.targetTexture = rt;
        gCamera.Render();

        // ReadPixels copies from the active RenderTexture, so rt has to be active before the read.
        RenderTexture.active = rt;

        screenShot.ReadPixels(new Rect(0, 0, (int)screenRes.x, (int)screenRes.y), 0, 0);

        // Clearing the target makes the camera render to the screen again, and clearing the active
        // texture restores the default.
        gCamera.targetTexture = null;
        RenderTexture.active = null;

        gCamera.fieldOfView = 60;

        return screenShot.EncodeToPNG();
    }

    /// <summary>
    /// Same capture without encoding, so EncodedScreenShot can encode it later.
    /// </summary>
    public void OnlyTakeScreenShot()
    {
        gCamera.fieldOfView = 40;

        gCamera.targetTexture = rt;
        gCamera.Render();

        RenderTexture.active = rt;

        screenShot.ReadPixels(new Rect(0, 0, (int)screenRes.x, (int)screenRes.y), 0, 0);

        gCamera.targetTexture = null;
        RenderTexture.active = null;

        gCamera.fieldOfView = 60;
    }

    /// <summary>
    /// Encodes whatever the last capture left in the texture.
    /// </summary>
    public byte[] EncodedScreenShot()
    {
        return screenShot.EncodeToPNG();
    }
}
