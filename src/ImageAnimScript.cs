/*
 * Plays a frame animation on either a SpriteRenderer or a UI Image, chosen by the type field. It
 * steps through animSprites every animSpeed seconds, then holds frame 0 for animDelay seconds
 * before looping. PlayAnim finds the target component on first use, optionally picks a random
 * starting index, and starts the looping coroutine.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class ImageAnimScript : MonoBehaviour {
        
        

    [SerializeField] private Type               type;
    [SerializeField] private Sprite[]           animSprites;
   
    [SerializeField] private float              animSpeed = 0.02f;
    [SerializeField] private float              animDelay = 1f;
    [SerializeField] private bool               autoPlay = true;
    [SerializeField] private bool               randomSpr = true;

	
    private SpriteRenderer          	mainSpr;
    private Image                   	mainImg;
	
    private int                    	 	spritesCount;
    private int      					spriteIndex;
    /// <summary>
    /// Created once and reused for every yield, so the loop does not allocate a new wait each
    /// frame.
    /// </summary>
    private WaitForSeconds          	animSpeedWait;
    private WaitForSeconds          	animDelayWait;
        
        
    
	

    // The waits are ready before the first OnEnable, which alone starts the loop (OnEnable also runs
    // before Start, so playing from both would run two loops at once).
    private void Awake () {
        animSpeedWait = new WaitForSeconds(animSpeed);
        animDelayWait = new WaitForSeconds(animDelay);
    }

    void OnEnable () {
        if (autoPlay) PlayAnim();
    }
	
	public void  PlayAnim () {
        if (type == Type.Sprite && mainSpr == null) {
            mainSpr = GetComponent<SpriteRenderer>();
        }

        if (type == Type.Image && mainImg == null) {
            mainImg = GetComponent<Image>();
        }
			


        spritesCount = animSprites.Length;
        if (randomSpr) {
            // The upper bound is exclusive: with 6 sprites this picks 0 to 3, and since the loop
            // increments before drawing, the first frame shown is 1 to 4.
            spriteIndex = Random.Range(0, spritesCount - 2);
        }
        StartCoroutine(AnimRoutine());

    }


    private void SetSpr() {
        switch (type) {
            case Type.Sprite:
                mainSpr.sprite = animSprites[spriteIndex];
                break;
					
					

            case Type.Image:
                mainImg.sprite = animSprites[spriteIndex];
                break;
        }
    }

    /// <summary>
    /// With 4 sprites starting from index 0 it shows 1, 2 and 3 for animSpeed each; at 3 it resets
    /// to 0, shows frame 0 through animDelay, then continues at 1.
    /// </summary>
    IEnumerator AnimRoutine() {
        while (true) {
            spriteIndex ++;
            SetSpr();
            yield return animSpeedWait;
            if (spriteIndex >= spritesCount - 1) {
                spriteIndex = 0 ;
                SetSpr();
                yield return animDelayWait;
            }
        }

    }
    
    enum Type {
        Sprite,
        Image,
    }
}
