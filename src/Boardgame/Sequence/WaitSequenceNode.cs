/*
 * Counts a delay down by frame time and is done once the remaining seconds reach 0 or less, so a
 * zero or negative delay is done before any Tick. Cancel sets the count to 0, AddDelay places a
 * wait before a node inside a new SequentialSequence, and DebugTickAmount subtracts seconds
 * without using frame time.
 */
using UnityEngine;

namespace Boardgame.Sequence
{
    public class WaitSequenceNode : SequenceNode
    {
        private float secondsCountdown;

        public WaitSequenceNode(float seconds)
        {
            this.secondsCountdown = seconds;
        }

        public static ISequenceNode AddDelay(ISequenceNode node, float seconds)
        {
            var groupNode = new SequentialSequence();
            groupNode.AddSequence(new WaitSequenceNode(seconds));
            groupNode.AddSequence(node);
            return groupNode;
        }

        protected override void OnCancelled()
        {
            secondsCountdown = 0;
        }

        public override void Tick()
        {
            secondsCountdown -= Time.deltaTime;
        }

        public override bool IsDone()
        {
            return secondsCountdown <= 0;
        }

        public void DebugTickAmount(float seconds)
        {
            this.secondsCountdown -= seconds;
        }
    }
}
