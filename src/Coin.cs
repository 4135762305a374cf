/*
 * Holds a coin's index and a flag, and sets its Y angle once through SetRot, because nothing
 * rotates it every frame.
 */
using UnityEngine;

public class Coin : ObjectController
{
    [HideInInspector]
    public int coinIndex;
    [HideInInspector]
    public bool coinCached;

    [SerializeField]
    Transform tr;

    Vector3 newRotationVec = Vector3.zero;

    void Start()
    {
    }

    /// <summary>
    /// Applied to the transform at once. LevelGenerator passes 20*x - 10*y, so a coin at tile (3,
    /// 2) starts at 40 degrees.
    /// </summary>
    public void SetRot(float r)
    {
        newRotationVec.y = r;
        tr.localEulerAngles = newRotationVec;
    }
}
