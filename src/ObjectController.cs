/*
 * Base component for spawned level objects: it caches the transform, carries a type tag and a busy
 * flag, and TurnOff clears the flag and deactivates the object.
 */
using UnityEngine;

public class ObjectController : MonoBehaviour
{
    /// <summary>
    /// The order sets each member's stored int, so inserting members in the middle changes what
    /// serialized values refer to.
    /// </summary>
    public enum ObjectType
    {
        Undefind,
        Coin,
        Bullet,
        Balk,
        Mover_2,
        Mover_3,
        Mover_4,
        Rotator_2,
        Rotator_3,
        Rotator_4,
        Rotator_2_2,
        Rotator_2_3,
        Rotator_2_4,
        Jumper,
        Flipper,
        Star,
        Rotator_5,
        Rotator_6,
        Rotator_2_5,
        Rotator_2_6
    }

    public bool busy;
    public Transform objTR;
    public ObjectType objType;

    void Awake()
    {
        // Set in Awake so that subclasses such as Rotator can use objTR from their first Update.
        objTR = transform;
    }

    void Start()
    {
    }

    public void TurnOff()
    {
        busy = false;
        gameObject.SetActive(false);
    }
}
