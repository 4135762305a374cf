/*
 * Scales inspector-set UI nodes up from nothing with DOTween, grouping them by tag so one PlayTag
 * call animates a whole set.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class UIAnimController : MonoBehaviour
{
    public enum AnimNodeTag { Start }

    [Serializable]
    public class AnimNode
    {
        public AnimNodeTag tag;
        public Transform node;
        public float delay;
    }

    [SerializeField] private AnimNode[] nodes;
    [SerializeField] private float animTime = 0.3f;

    // Pops every node of the tag in from zero scale, each after its own delay.
    public void PlayTag(AnimNodeTag tag)
    {
        for (int i = 0; i < nodes.Length; i++)
        {
            if (nodes[i].tag != tag)
                continue;
            // Killing earlier tweens first lets a replay restart from zero instead of racing one
            // still running, and OutBack overshoots 1 before settling.
            nodes[i].node.DOKill();
            nodes[i].node.localScale = Vector3.zero;
            nodes[i].node.DOScale(1f, animTime).SetDelay(nodes[i].delay).SetEase(Ease.OutBack);
        }
    }
}
