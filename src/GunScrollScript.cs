/*
 * Spins an object about its y axis and eases it back to a rest angle. TurnOn starts the spin, with
 * the speed growing from 0 up to rotSpeed. TurnOff records the current angle and starts the return
 * to defaultDeg. TurnDisable snaps to defaultDeg at once. Update acts on the two flags, and
 * autoRotate wins if both are set.
 */
using UnityEngine;
using EasyButtons;
using UnityEngine.EventSystems;
using DG.Tweening;

public class GunScrollScript : MonoBehaviour {
    [SerializeField] private float rotSpeed;
    [SerializeField] private int defaultDeg;
    [SerializeField] private float returnSpeed;

    public int scaleFrom;
    public int scaleTo;

    public Vector3 posOffset = new Vector3(0,0,0);

    private float speed = 0.2f;

    private bool rotateToDefault;
    private bool autoRotate;

    private float stopDeg;

    private void Awake() {
       
    }

    public void TurnOn() {
        speed = 0;
        autoRotate = true;
        rotateToDefault = false;
    }

    public void TurnOff() {
        speed = 0;
        stopDeg = this.gameObject.transform.eulerAngles.y;
        autoRotate = false;
        rotateToDefault = true;
    }

    public void TurnDisable() {
        this.gameObject.transform.eulerAngles = new Vector3(0, defaultDeg, 0);
        autoRotate = false;
        rotateToDefault = false;
    }

    private void Update() {
        if (autoRotate) {
            // Speed grows by one per second but is added to the angle every frame, so rotSpeed is
            // in degrees per frame. For example, rotSpeed 2 is reached after 2 seconds.
            speed += Time.deltaTime;
            if (speed > rotSpeed) {
                speed = rotSpeed;
            }
            this.gameObject.transform.eulerAngles += new Vector3(0, speed, 0);
        }
        else if (rotateToDefault) {
            if (speed < returnSpeed) {
                // Here speed counts the seconds since TurnOff. With returnSpeed 0.5, after 0.25 s
                // the eased ratio is 0.5, halfway from stopDeg.
                speed += Time.deltaTime;
                this.gameObject.transform.eulerAngles = new Vector3(0, Mathf.SmoothStep(stopDeg, defaultDeg, speed/returnSpeed), 0);
            }
            else {
                autoRotate = false;
                rotateToDefault = false;
                this.gameObject.transform.eulerAngles = new Vector3(0, defaultDeg, 0);
            }
        }
    }
}
