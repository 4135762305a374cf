/*
 * Spins the assigned transform about its local X axis each frame, at speed times 60 degrees per
 * second.
 */
using UnityEngine;

public class JumperRotator : MonoBehaviour
{

    [SerializeField]
    private Transform tr;
    [SerializeField]
    private float speed = 1;
    Vector3 newRotationVec = Vector3.zero;

    void Start()
    {
    }

    void Update()
    {
        newRotationVec.x += speed * Time.deltaTime * 60f;
        tr.localEulerAngles = newRotationVec;
    }
}
