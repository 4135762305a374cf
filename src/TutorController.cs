/*
 * Runs a tap tutorial: after the first tap, Update watches the body's z rotation and slows time to
 * prompt a tap when it nears 270 degrees, while each tap shoots, restores time and may end the
 * tutorial.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class TutorController : MonoBehaviour
{
    [SerializeField] private Rooms rooms;
    [SerializeField] private GameObject tutorNode;
    [SerializeField] private GameObject tutorText;
    [HideInInspector] public Rigidbody rb;
    private int tutorTaps = 0;
    private int maxTaps;
    /// <summary>
    /// Seconds since the last tap; the prompt cannot reopen until 0.3 s have passed.
    /// </summary>
    private float timeSinceTap;
    private bool tutorBegin = false;
    
    public void OnEnable()
    {
        // The first tap is never counted, so level 0 needs 101 taps in all and later levels end on
        // the second tap.
        if (DataManager.instance.curLvl == 0)
        {
            maxTaps = 100;
        }
        else
        {
            maxTaps = 1;
        }
        tutorNode.SetActive(true);
        tutorText.SetActive(true);
    }

    public void OpenJustTap()
    {
        tutorNode.SetActive(true);
    } 

    public void OpenTutor()
    {
        tutorNode.SetActive(true);
        tutorText.SetActive(true);
        rooms.ColorTutorPreset();
        Time.timeScale = 0.02f;
        // Scales the physics step with the clock: 0.02 × 0.02 gives 0.0004 s per fixed step,
        // keeping slow motion smooth.
        Time.fixedDeltaTime = 0.02f * Time.timeScale;
    }

    public void CloseTutor()
    {
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.02f * Time.timeScale;
        tutorNode.SetActive(false);
        tutorText.SetActive(false);
        rooms.ColorReturnPreset();
    }

    public void TutorPressed()
    {
        GameController.instance.TutorShoot();
        timeSinceTap = 0;
        if (tutorBegin)
        {
            tutorTaps++;
            if (tutorTaps >= maxTaps)
            {
                GameController.instance.EndTutor();
            }
        }
        CloseTutor();
        tutorBegin = true;
    }

    private void Update()
    {
        timeSinceTap += Time.deltaTime;
        if(tutorBegin && timeSinceTap > 0.3f)
        {
            // eulerAngles.z lies in 0–360, so this is 270 ± 20 degrees; the wider 225–315 band
            // closes the prompt, and outside it nothing changes.
            if (rb.transform.eulerAngles.z > 250 && rb.transform.eulerAngles.z < 290)
            {
                OpenTutor();
            }
            else if (rb.transform.eulerAngles.z > 225 && rb.transform.eulerAngles.z < 315)
            {
                CloseTutor();
            }
        }
    }
}
