/*
 * Spins a star around its local Y axis every frame, starting from the angle given by SetRot.
 */
using UnityEngine;

public class Star : ObjectController
{
    [SerializeField]
    Transform tr;
    [SerializeField]
    float speed = 1f;

    Vector3 newRotationVec = Vector3.zero;

    void Start()
    {
    }

    public void SetRot(int r)
    {
        newRotationVec.y = r;
    }

    void Update()
    {
        // speed is degrees per frame at 60 fps, so speed 1 gives 60 degrees per second.
        newRotationVec.y += speed * Time.deltaTime * 60f;
        tr.localEulerAngles = newRotationVec;
    }
}
