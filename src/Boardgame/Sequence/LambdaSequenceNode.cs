/*
 * Runs one action once, after an optional delay counted down by frame time; the node only reports
 * done after the Tick that runs the action.
 */
using System;
using UnityEngine;

namespace Boardgame.Sequence
{
    public class LambdaSequenceNode : SequenceNode
    {
        private bool isDone = false;
        private Action lambda;
        private float delayExecution = 0f;

        public LambdaSequenceNode(float delayExecution, Action lambda)
        {
            this.lambda = lambda;
            this.SetDelay(delayExecution);
        }

        public LambdaSequenceNode(Action lambda)
        {
            this.lambda = lambda;
        }

        public LambdaSequenceNode SetDelay(float seconds)
        {
            delayExecution = seconds;
            return this;
        }

        public override void Tick()
        {
            if (delayExecution > 0f)
            {
                delayExecution -= Time.deltaTime;
            }
            else
            {
                // Set before the call so the node reads as done even if the action throws; with no
                // delay the action runs on the first Tick, and with a delay of 0.1 at 0.016
                // seconds per frame it runs on the eighth Tick.
                isDone = true;
                lambda();
            }
        }

        public override bool IsDone()
        {
            return isDone;
        }
    }
}
