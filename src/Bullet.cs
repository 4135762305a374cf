/*
 * Spins an object around its local Y axis every frame, with a fixed 23-degree tilt on X and a
 * starting Y angle set through SetRot.
 */
using UnityEngine;

public class Bullet : ObjectController
{
    [SerializeField]
    Transform tr;
    [SerializeField]
    float speed = 1f;

    Vector3 newRotationVec = Vector3.zero;

    void Start()
    {
        // Every frame's rotation is built from this vector, so the X tilt stays at 23 degrees.
        newRotationVec.x = 23f;
    }

    /// <summary>
    /// Only sets the starting angle; Update adds to it from the next frame on.
    /// </summary>
    public void SetRot(float r)
    {
        newRotationVec.y = r;
    }

    void Update()
    {
        // Scaled so that speed is degrees per frame at 60 fps: speed 1 gives 60 degrees per second
        // at any frame rate.
        newRotationVec.y += speed * Time.deltaTime * 60f;
        tr.localEulerAngles = newRotationVec;
    }
}
