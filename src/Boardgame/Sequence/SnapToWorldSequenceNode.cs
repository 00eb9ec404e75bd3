/*
 * Levels the object's forward direction straight away, when the node is created, then returns a
 * node that, once started, moves the object's localPosition to the given value over 0.4 seconds
 * with a bounce ease.
 */
using UnityEngine;
using Utils;

namespace Boardgame.Sequence
{
    internal static class SnapToWorldSequenceNode
    {
        public static ISequenceNode Create(GameObject gameObject, Vector3 worldPosition)
        {
            var prevFowardDir = gameObject.transform.forward;
            prevFowardDir.y = 0;
            gameObject.transform.forward = prevFowardDir.normalized;

            return new TweenSequenceNode(LeanTween.moveLocal(gameObject, worldPosition, 0.4f).setEase(LeanTweenType.easeOutBounce));
        }
    }
}
