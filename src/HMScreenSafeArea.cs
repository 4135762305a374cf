/*
 * GetScreenSafeRect always returns a 1-by-1 rectangle at the origin, whatever the device.
 */
using UnityEngine;

public class HMScreenSafeArea {
    public static Rect GetScreenSafeRect(){
        return new Rect(0, 0, 1, 1);
    }
}
