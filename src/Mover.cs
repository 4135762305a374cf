/*
 * Moves a platform back and forth along its local X axis in a coroutine, pausing at each end. The
 * coroutine is started either by OnEnable when autoStart is set or by Setup, and it reads speed,
 * side, range and sleep on every frame.
 */
using System.Collections;
using UnityEngine;

public class Mover : ObjectController
{
    /// <summary>
    /// Checked only in OnEnable.
    /// </summary>
    public bool autoStart;
    public float speed = 2f;
    public float sleep = 2f;
    public float range = 2f;
    [SerializeField]
    Transform tr;

    /// <summary>
    /// Seconds left in the current pause at an end of the path.
    /// </summary>
    float sleepTime;
    Vector3 moverPos;

    /// <summary>
    /// Direction of travel, +1 or -1. The coroutine flips it at each end.
    /// </summary>
    public int side;

    void Start()
    {

    }

    void OnEnable()
    {
        if (autoStart)
        {
            moverPos = Vector3.zero;
            StartCoroutine(MovePlatform());
        }
    }

    /// <summary>
    /// Takes the absolute value of speed, so the direction comes only from side. Calling this while
    /// a coroutine is already running starts a second one.
    /// </summary>
    public void Setup(float speed, float sleep, float range, int side)
    {
        this.speed = Mathf.Abs(speed);
        this.sleep = sleep;
        this.range = range;
        this.side = side;

        moverPos = Vector3.zero;

        StartCoroutine(MovePlatform());
    }

    IEnumerator MovePlatform()
    {
        sleepTime = 0;
        while (true)
        {
            if (sleepTime > 0)
            {
                sleepTime -= Time.deltaTime;
            } else {
                // At 60 fps with speed 2 and side 1, x grows by 0.2 per frame, so it reaches a
                // range of 2 after 10 frames.
                moverPos.x += speed * side / 10 * Time.deltaTime * 60f;

                // Crossing an end clamps x to that end, turns the direction around and starts a
                // pause of sleep seconds.
                if (moverPos.x > range)
                {
                    side = -1;
                    sleepTime = sleep;
                    moverPos.x = range;
                } else if (moverPos.x < -range)
                {
                    side = 1;
                    sleepTime = sleep;
                    moverPos.x = -range;
                }

                tr.localPosition = moverPos;
            }

            // Waits one frame per pass. Unity stops the coroutine when the object is deactivated,
            // and OnEnable can start it again.
            yield return 0;
        }
    }
}
