/*
 * Wraps a LeanTween tween by its id. The constructor pauses the tween so it stays still until
 * Start resumes it. Tick marks the node done on the first Tick after Start in which LeanTween no
 * longer reports the id as tweening, and Cancel stops the tween unless the node has already
 * finished.
 */
using UnityEngine;

namespace Boardgame.Sequence
{
    public class TweenSequenceNode : SequenceNode
    {
        private bool hasStarted = false;
        private bool isDone = false;
        private int leanTweenId = -1;

        public TweenSequenceNode(LTDescr leanTween)
        {
            this.leanTweenId = leanTween.id;
            LeanTween.pause(this.leanTweenId);
        }

        protected override void OnStarted()
        {
            LeanTween.resume(leanTweenId);
            hasStarted = true;
        }

        protected override void OnCancelled()
        {
            if (!isDone)
            {
                LeanTween.cancel(leanTweenId);
                isDone = true;
            }
        }

        public override void Tick()
        {
            if (isDone)
            {
                return;
            }

            if (hasStarted && !LeanTween.isTweening(leanTweenId))
            {
                isDone = true;
            }
        }

        public override bool IsDone()
        {
            return isDone;
        }
    }
}
