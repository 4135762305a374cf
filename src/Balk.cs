/*
 * Component for the prefab placed on Balk and BalkEmpty tiles; it adds nothing to
 * ObjectController.
 */
using UnityEngine;

public class Balk : ObjectController
{
    void Start()
    {

    }
}
