/*
 * Lets an ability sequence pause until an animation event fires. The animation calls
 * ContinueAbilitySequence, which raises ContinueAbilitySequenceEvent. A node made by
 * CreateWaitForAnimationSequence subscribes when it starts, marks itself done on the first raise
 * and then unsubscribes.
 */
using System;
using Boardgame;
using Boardgame.BoardPiece;
using BoardPiece = Boardgame.BoardPiece;
using Boardgame.Sequence;
using Prototyping;
using UnityEngine;

public class AnimationEventHandler : MonoBehaviour, BoardPiece.IBoardPieceComponent
{
    /// <summary>
    /// Starts with an empty handler, so Invoke works even when no node is subscribed.
    /// </summary>
    public event Action ContinueAbilitySequenceEvent = () => { };
    
    public void OnAssembled(BoardPiece.BoardPieceContext context)
    {
    }

    public void ContinueAbilitySequence()
    {
        ContinueAbilitySequenceEvent.Invoke();
    }

    public AnimationSequenceNode CreateWaitForAnimationSequence()
    {
        return new AnimationSequenceNode(this);
    }

    public class AnimationSequenceNode : SequenceNode
    {
        public const float maxStateTime = 5.0f;
        private readonly AnimationEventHandler animationEventHandler;
        private float stateTime = 0f;
        private bool isDone = false;

        public AnimationSequenceNode(AnimationEventHandler animationEventHandler)
        {
            this.animationEventHandler = animationEventHandler;
        }

        protected override void OnStarted()
        {
            base.OnStarted();
            animationEventHandler.ContinueAbilitySequenceEvent += OnContinue;
        }

        void OnContinue()
        {
            animationEventHandler.ContinueAbilitySequenceEvent -= OnContinue;
            isDone = true;
        }

        public override bool IsDone()
        {
            return isDone;
        }

        /// <summary>
        /// Time accumulates from the node's first tick; past maxStateTime a warning is logged and
        /// completion is forced. For example, at 60 fps it forces completion after about 300 ticks.
        /// </summary>
        public override void Tick()
        {
            stateTime += UnityEngine.Time.deltaTime;
            if (!isDone && stateTime > maxStateTime)
            {
                RG.LogWarn($"Statetime exceeded the maxiumum of {maxStateTime}. Is your animation missing an event?");
                OnContinue();
            }
        }
    }
}
