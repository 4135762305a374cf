/*
 * Each time the object is enabled, it starts at openScale and tweens to full size over openSpeed
 * seconds with an overshooting OutBack ease.
 */
using UnityEngine;
using DG.Tweening;

public class NodeScaleOpenScript : MonoBehaviour {

    [SerializeField] private Vector3 openScale = new Vector3(0.9f, 0.9f, 0.9f);
    [SerializeField] private float openSpeed = 0.2f;

    private void Awake() {
    }

    private void OnEnable() {
        this.gameObject.transform.localScale = openScale;
        this.gameObject.transform.DOScale(1f, openSpeed).SetEase(Ease.OutBack);
    }
}
