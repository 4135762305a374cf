/*
 * A horizontal carousel of gun models that are children of mainNode, spaced horizontalOffset
 * apart. locationIndex is zero or negative: gun k is centred when it is -k, with mainNode's target
 * x equal to locationIndex times horizontalOffset. The centred gun is reparented onto this object,
 * scaled to scaleTo and set spinning through its GunScrollScript; a gun that leaves goes back into
 * mainNode at scaleFrom. Touches enter through ScrollTouched and Drag. MoveScrollBy moves the
 * target x and swaps guns whenever the rounded index changes. Update eases mainNode toward the
 * target every frame. StartCanvasController is told of each gun change.
 */
using System.Collections.Generic;
using UnityEngine;
using EasyButtons;
using UnityEngine.EventSystems;
using DG.Tweening;

public class HorizontalScroll : MonoBehaviour {
    

    private DataManager dm;

    private enum ScrollState {
        Idle, Dragging, Scrolling, Aligning
    }

    /// <summary>
    /// speedBounceDrag and speedBounceAlign are per-frame lerp factors used in Update. deltaOffset
    /// is divided by the canvas scale in Start.
    /// </summary>
    private float deltaOffset = 1f, speedBounceDrag = 0.6f, speedBounceAlign = 0.2f;

    private ScrollState scrollState;

    public StartCanvasController mCanvasController;

    public RectTransform mainCanvas;
    public GameObject mainNode;
    private Transform mainNodePos;

    public float maxBounce;
    /// <summary>
    /// minOffset stays 0 and maxOffset becomes (gun count - 1) * horizontalOffset. Both bound
    /// -nodePointPos.x, the distance scrolled to the left.
    /// </summary>
    private float minOffset, maxOffset;
    private float speedBounce;

    private Vector2 lastTouchPos, lastTouchForcePos = Vector2.zero, curTouchPos;
    private Vector3 nodePointPos;

    /// <summary>
    /// These three lists are parallel and follow mainNode's child order.
    /// </summary>
    private List<GameObject> guns = new List<GameObject>();
    private List<Vector3> gunsPos = new List<Vector3>();
    private List<GunScrollScript> gunsRot = new List<GunScrollScript>();

    private float scrollSpeed;

    private PointerEventData pointerData;
    public int horizontalOffset;
    public int nodeYPos;

    public int locationIndex;
    private int curLocationIndex;

    private Vector2 touchForce = Vector2.zero;

    public float gunScaleSpeed = 0.1f;

    private int touchLocationIndex;

    public float scrollCoeff = 100;

    // Use this for initialization
    void Start() {
        dm = DataManager.instance;
        scrollState = ScrollState.Idle;
        mainNodePos = mainNode.transform;
        nodePointPos.y = nodeYPos;
        Debug.Log(dm.curSkin);
        // For example, curSkin 2 with horizontalOffset 500 gives locationIndex -2 and target x
        // -1000, which centres the third gun.
        locationIndex = -dm.curSkin;
        nodePointPos.x = locationIndex * horizontalOffset;
        curLocationIndex = locationIndex;
        mainNode.GetComponent<RectTransform>().anchoredPosition = new Vector2(nodePointPos.x, nodePointPos.y);

        // Turns screen movement into canvas units. A canvas scale of 0.5 gives deltaOffset 2.
        deltaOffset /= mainCanvas.localScale.x;
        foreach (Transform item in mainNode.transform) 
        {
            guns.Add(item.gameObject);
            gunsRot.Add(item.GetComponent<GunScrollScript>());
        }
        // Lays out the children in slots. For example, 4 guns at 500 apart sit at 0, 500, 1000 and
        // 1500, and maxOffset ends at 1500.
        for (int i = 0; i < guns.Count; i++)
        {
            gunsPos.Add(new Vector3(i*horizontalOffset, 0f, 0f));
            guns[i].transform.localPosition = new Vector3(i*horizontalOffset, 0f, 0f);
            maxOffset += horizontalOffset;
        }
        maxOffset -= horizontalOffset;
        SwitchGun();
    }

    /// <summary>
    /// On the first enable, OnEnable runs before Start, so guns is still empty and SwitchGun
    /// returns early; Start then repeats this setup. Later enables re-centre on the equipped skin.
    /// </summary>
    private void OnEnable() {
        dm = DataManager.instance;
        locationIndex = -dm.curSkin;
        scrollState = ScrollState.Idle;
        mainNodePos = mainNode.transform;
        nodePointPos.y = nodeYPos;
        nodePointPos.x = locationIndex * horizontalOffset;
        curLocationIndex = locationIndex;
        mainNode.GetComponent<RectTransform>().anchoredPosition = new Vector2(nodePointPos.x, nodePointPos.y);
        SwitchGun();
    }

    private void SwitchGun() {
        // This guard requires -locationIndex to be a valid index into guns.
        if (guns.Count < -locationIndex+1) {
            return;
        } 
        // Reparenting takes the centred gun out of mainNode, so it stays in place while mainNode
        // slides.
        guns[-locationIndex].transform.parent = transform;
        guns[-locationIndex].transform.localPosition = gunsRot[-locationIndex].posOffset;
        guns[-locationIndex].transform.localScale = new Vector3(gunsRot[-locationIndex].scaleTo, gunsRot[-locationIndex].scaleTo, gunsRot[-locationIndex].scaleTo);
        gunsRot[-locationIndex].TurnOn();
        mCanvasController.UpdateGun(-locationIndex);
    }

    /// <summary>
    /// Undoes SwitchGun for the centred gun. It stops the spin and tweens, then puts the gun back
    /// in its mainNode slot at scaleTo.
    /// </summary>
    public void ResetScroll() {
        gunsRot[-locationIndex].TurnDisable();
        guns[-locationIndex].transform.DOKill();
        guns[-locationIndex].transform.parent = mainNode.transform;
        guns[-locationIndex].transform.localScale = new Vector3(gunsRot[-locationIndex].scaleTo, gunsRot[-locationIndex].scaleTo, gunsRot[-locationIndex].scaleTo);
        guns[-locationIndex].transform.localPosition = gunsPos[-locationIndex];
    }

    private void SetScroll(ScrollState state) {
        scrollState = state;
    }

    public void ScrollTouched(BaseEventData data) {
        pointerData = data as PointerEventData;
        // Positions are divided by scrollCoeff. A pointer x of 500 with coefficient 100 becomes 5.
        lastTouchPos = pointerData.position / scrollCoeff;
        curTouchPos = lastTouchPos;
        SetScroll(ScrollState.Dragging);
        // The index at touch-down is kept so the flick in StopDragging only steps when the drag
        // itself has not changed gun.
        touchLocationIndex = locationIndex;

        speedBounce = speedBounceDrag;
    }

    /// <summary>
    /// Past either bound, and while moving further out, the step is scaled by (maxBounce -
    /// overshoot) / maxBounce. For example, maxBounce 200 with an overshoot of 50 gives 0.75 of the
    /// step. Movement stops once the overshoot reaches maxBounce.
    /// </summary>
    private void MoveScrollBy(float offset) {
        switch (scrollState) {
            case ScrollState.Idle:
            case ScrollState.Aligning:
                break;
            case ScrollState.Dragging:
            case ScrollState.Scrolling:
                var remainOffset = -nodePointPos.x;
                float bounceOffset = 0f;
                if (remainOffset < minOffset && offset > 0) {
                    bounceOffset = minOffset - remainOffset;
                } else if (remainOffset > maxOffset && offset < 0) {
                    bounceOffset = remainOffset - maxOffset;
                }
                if (bounceOffset > maxBounce) {
                    bounceOffset = maxBounce;
                }
                offset *= (maxBounce - bounceOffset) / maxBounce;

                nodePointPos.x += offset;

                // Rounds to the nearest slot. With offset 500, x -740 gives floor(-0.98) = -1, and
                // x -760 gives floor(-1.02) = -2. The result is then clamped to the range
                // -(count-1) to 0.
                locationIndex = Mathf.FloorToInt((nodePointPos.x+horizontalOffset/2) / horizontalOffset);
                if (locationIndex > 0) {
                    locationIndex = 0;
                }
                if (locationIndex < -(guns.Count-1)) {
                    locationIndex = -(guns.Count-1);
                }
                // UpdGuns receives the old index before curLocationIndex is updated.
                if (curLocationIndex != locationIndex) {
                    UpdGuns(curLocationIndex, locationIndex);
                    curLocationIndex = locationIndex;
                }
                // The last applied step is kept as the inertia for the Scrolling state.
                scrollSpeed = offset;
                break;
        }
    }

    
    /// <summary>
    /// Only horizontal movement is used. The change since the previous event is scaled by
    /// deltaOffset.
    /// </summary>
    private void Drag(Vector2 touchPos) {
        curTouchPos.x = touchPos.x;
        var scrollOffset = curTouchPos.x - lastTouchPos.x;
        MoveScrollBy(scrollOffset * deltaOffset);

        lastTouchPos = curTouchPos;
    }

    private void StopDragging() {
        scrollState = ScrollState.Aligning;
    }
    /// <summary>
    /// A flick whose touchForce squared length is over 20 steps one gun, but only if dragging left
    /// the index unchanged. A positive x moves to the next gun unless the last is centred; a
    /// negative x moves back unless the first is centred.
    /// </summary>
    private void StopDragging(float delta) {
        scrollState = ScrollState.Aligning;

        float forceSqrMagnitude = (touchForce.x * touchForce.x + touchForce.y * touchForce.y);
        if (forceSqrMagnitude > 20f && locationIndex == touchLocationIndex) {
            if (touchForce.x > 0) {
                if (locationIndex >= -(guns.Count-2)) {
                    locationIndex -= 1;
                    UpdGuns(locationIndex+1, locationIndex);
                }
                
            } else if (touchForce.x < 0) {
                if (locationIndex <= -1) {
                    locationIndex += 1;
                    UpdGuns(locationIndex-1, locationIndex);
                }
            }
        }
    }

    
    /// <summary>
    /// The previous gun winds down its spin, rejoins mainNode and tweens to its slot at scaleFrom.
    /// The new gun starts spinning, moves onto this object and tweens to its posOffset at scaleTo.
    /// </summary>
    private void UpdGuns(int prev, int cur) {
        gunsRot[-prev].TurnOff();
        // Tweens are killed before reparenting so older tweens do not pull against the new ones.
        guns[-prev].transform.DOKill();
        guns[-prev].transform.parent = mainNode.transform;
        guns[-prev].transform.DOLocalMove(gunsPos[-curLocationIndex], gunScaleSpeed).SetEase(Ease.OutSine);
        guns[-prev].transform.DOScale(gunsRot[-prev].scaleFrom, gunScaleSpeed).SetEase(Ease.OutSine);

        gunsRot[-cur].TurnOn();
        guns[-cur].transform.parent = transform;
        guns[-cur].transform.DOKill();
        guns[-cur].transform.DOLocalMove(gunsRot[-cur].posOffset, gunScaleSpeed).SetEase(Ease.OutSine);
        guns[-cur].transform.DOScale(gunsRot[-cur].scaleTo, gunScaleSpeed).SetEase(Ease.OutSine);
        // Both callers set locationIndex to cur before this call, so the controller receives the
        // new gun.
        mCanvasController.UpdateGun(-locationIndex);
    }

    public void SelectPressed() {
        // Only an entry above 0 equips the centred gun. Otherwise nothing changes.
        if (dm.allGuns[-locationIndex] > 0) {
            dm.curSkin = -locationIndex;
        }
        
    }

    public void BuyPressed() {

    }

    public void BtnLvlPressed() {

    }

    // Update is called once per frame
    void Update() {
        switch (scrollState) {
            case ScrollState.Idle:
                break;
            case ScrollState.Dragging:
                break;
            case ScrollState.Scrolling:
                scrollState = ScrollState.Aligning;

                // The decay is 0.8 per sixtieth of a second whatever the frame rate. At 30 fps one
                // frame multiplies the speed by 0.64.
                scrollSpeed *= Mathf.Pow(0.8f, Time.deltaTime*60f);

                if (Mathf.Abs(scrollSpeed) < 16.5f * deltaOffset) {
                    scrollState = ScrollState.Aligning;
                } else {
                    MoveScrollBy(scrollSpeed);
                }
                break;
            case ScrollState.Aligning:
                    // Aligning lasts one frame. It snaps the target to the current slot, switches
                    // to the align lerp factor and goes Idle, while the lerp below keeps moving
                    // the node.
                    nodePointPos.x = horizontalOffset * locationIndex;
                    speedBounce = speedBounceAlign;
                    scrollState = ScrollState.Idle;
                break;
            default:
                break;
        }
        // Each frame closes the speedBounce fraction of the gap. At 0.2, a 100-unit gap becomes
        // 80.
        mainNodePos.localPosition = Vector3.Lerp(mainNodePos.localPosition, nodePointPos, speedBounce);
    }
}
