/*
 * Puts a flipper's rigidbody back to rest, facing the way LevelGenerator places it.
 */
using UnityEngine;

public class Flipper : ObjectController
{
    [SerializeField]
    Rigidbody rb;
    void Start()
    {
    }

    public void ResetObj()
    {
        rb.velocity = Vector3.zero;
        // Matches the (0, 180, 0) rotation that LevelGenerator gives flipper tiles.
        rb.transform.eulerAngles = new Vector3(0, 180, 0);
    }
}
