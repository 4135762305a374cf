/*
 * Spins a transform at rotationVec degrees per frame at 60 fps, scaled by speed. The starting
 * angles are either random or the current ones.
 */
using UnityEngine;

public class ObjRotator : MonoBehaviour
{
    Transform tr;
    [SerializeField]
    bool randomize;
    [SerializeField]
    Vector3 rotationVec = new Vector3(0.0f, 0f, 0f);
    public float speed = 1f;

    Vector3 newRotationVec = Vector3.zero;

    void Start()
    {
        tr = transform;

        // Only axes with a positive rate get a random start, from 0 to 359 since the int overload
        // of Random.Range excludes its maximum.
        if (randomize)
        {
            if (rotationVec.x > 0) {
                newRotationVec.x = Random.Range(0, 360);
            }
            if (rotationVec.y > 0) {
                newRotationVec.y = Random.Range(0, 360);
            }
            if (rotationVec.z > 0) {
                newRotationVec.z = Random.Range(0, 360);
            }
        } else {
            // Without randomize, starts from the current world angles so that the first Update
            // does not jump.
            newRotationVec.x = tr.eulerAngles.x;
            newRotationVec.y = tr.eulerAngles.y;
            newRotationVec.z = tr.eulerAngles.z;
        }

        tr.eulerAngles = newRotationVec;
    }

    void Update()
    {
        // rotationVec (1, 0, 0) with speed 2 gives 120 degrees per second on X.
        newRotationVec.x += rotationVec.x * speed * Time.deltaTime * 60f;
        newRotationVec.y += rotationVec.y * speed * Time.deltaTime * 60f;
        newRotationVec.z += rotationVec.z * speed * Time.deltaTime * 60f;

        newRotationVec.z = 0f;

        tr.localEulerAngles = newRotationVec;
    }
}
