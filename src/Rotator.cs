/*
 * Spins an object around the world Z axis, using the transform that ObjectController caches in
 * Awake.
 */
using UnityEngine;

public class Rotator : ObjectController
{
    public float speed = 1f;
    Vector3 newRotationVec = Vector3.zero;

    void Start()
    {
    }
    
    void Update()
    {
        // speed is degrees per frame at 60 fps, so speed 1.5 turns 90 degrees per second.
        newRotationVec.z += speed * Time.deltaTime * 60f;
        // Sets world angles, so any rotation on the parent does not add to this one.
        objTR.eulerAngles = newRotationVec;
    }
}
