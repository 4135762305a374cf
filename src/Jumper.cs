/*
 * Spins a jumper around its local X axis and can flash its material through a DOTween fade on the
 * "_Fade" shader property.
 */
using DG.Tweening;
using UnityEngine;

public class Jumper : ObjectController
{
    [SerializeField]
    Transform tr;
    [SerializeField]
    MeshRenderer mesh;

    /// <summary>
    /// Set by LevelGenerator to the instance ID before Start runs, and Start writes the same ID to
    /// id.
    /// </summary>
    public int index;
    public int id;

    Material mat;

    [SerializeField]
    float speed = 1f;

    Vector3 newRotationVec = Vector3.zero;

    void Start()
    {
        // Reading renderer.material gives this renderer its own material instance, so a flash only
        // affects this jumper.
        mat = mesh.material;
        id = gameObject.GetInstanceID();
    }

    public void Flash()
    {
        // Kills any running fade first, so a flash that comes mid-tween starts again from full.
        mat.DOKill();
        mat.SetFloat("_Fade", 1);

        // Fades from 1 to 0 over 0.2 seconds.
        mat.DOFloat(0, "_Fade", 0.2f);
    }

    void Update()
    {
        // Adds speed degrees per frame without any deltaTime factor.
        newRotationVec.x += speed;
        tr.localEulerAngles = newRotationVec;
    }
}
