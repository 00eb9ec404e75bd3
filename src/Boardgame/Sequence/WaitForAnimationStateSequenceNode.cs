/*
 * Waits until layer 0 of an animator is in any of the named states, and gives up with a warning
 * once the ticks add up to more than maxStateTime seconds.
 */
using UnityEngine;

namespace Boardgame.Sequence
{
    public class WaitForAnimationStateSequenceNode : SequenceNode
    {
        public const float maxStateTime = 5;

        private readonly Animator animator;
        private readonly string[] states;
        private float stateTime = 0;
        private bool isDone = false;

        public WaitForAnimationStateSequenceNode(Animator animator, params string[] states)
        {
            this.animator = animator;
            this.states = states;
            // Starts true and is ANDed with each name's missing flag, so the node is done at once
            // only when no listed state exists on layer 0 or when no names are given; with Attack
            // missing and Idle present the flag ends false and the node waits.
            this.isDone = true;

            foreach (string state in states)
            {
                bool failedState = !animator.HasState(0, Animator.StringToHash(state));
                if (failedState)
                {
                    Prototyping.RG.LogWarn($"Waiting on animator {animator} state {state} but that state isn't in that animator");
                }
                this.isDone &= failedState;
            }
        }

        public override bool IsDone()
        {
            return isDone;
        }

        public override void Tick()
        {
            // this is the syntax for building a bool expression with || across an array
            foreach (string state in states)
            {
                // Once a match is seen, the flag stays true.
                isDone |= animator.GetCurrentAnimatorStateInfo(0).IsName(state);
            }
            
            stateTime += Time.deltaTime;
            if (!isDone && stateTime > maxStateTime)
            {
                Prototyping.RG.LogWarn($"Waiting for animation state {string.Join(", ", states)} exceeded the maxiumum of {maxStateTime}. Current state is {animator.GetCurrentAnimatorStateInfo(0).fullPathHash}");
                isDone = true;
            }
        }
    }
}
