/*
 * Runs its child nodes one at a time, in the order they were added. currentIndex is -1 before
 * Start, then the position of the running child, and it reaches the child count once every child
 * is done or the container is cancelled, which is exactly what IsDone reports. Start runs the
 * PopulateOnStart hook and starts the first child, and each later child is started only when the
 * one before it is done.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Boardgame.Sequence
{
    public class SequentialSequence : SequenceNode, SequenceContainer
    {
        private readonly List<ISequenceNode> sequenceList;
        private int currentIndex = -1;

        public SequentialSequence()
        {
            sequenceList = new List<ISequenceNode>();
        }

        private bool IterationComplete
        {
            get
            {
                // With three children, an index of 3 means complete; an empty container is
                // complete as soon as Start sets the index to 0.
                return currentIndex >= sequenceList.Count;
            }
        }

        public static ISequenceNode InSequence(params ISequenceNode[] nodes)
        {
            var composite = new SequentialSequence();
            for (int i = 0; i < nodes.Length; i++)
            {
                composite.AddSequence(nodes[i]);
            }
            return composite;
        }

        /// <summary>
        /// Runs while currentIndex is still -1, so AddSequence accepts children here.
        /// </summary>
        protected virtual void PopulateOnStart()
        {
        }

        protected override void OnStarted()
        {
            PopulateOnStart();
            currentIndex = 0;
            if (sequenceList.Count > 0)
            {
                sequenceList[0].Start();
            }
        }

        protected override void OnCancelled()
        {
            // Cancelling before Start does nothing; after Start, the running child is cancelled
            // and the index jumps to the end, so the container reads as done.
            if (currentIndex > -1 && !IsDone() && !IterationComplete)
            {
                sequenceList[currentIndex].Cancel();
                currentIndex = sequenceList.Count;
            }
        }

        public override void Tick()
        {
            if (IsDone() || IterationComplete)
            {
                return;
            }

            // Moves past every finished child, starting the next one and, when tick is true,
            // ticking it at once. Children that each finish on their first Tick therefore all
            // complete in one frame: with [action A, action B, one-second wait], one Tick runs A,
            // then B, then starts and ticks the wait.
            void Advance(bool tick)
            {
                while (sequenceList[currentIndex].IsDone())
                {
                    currentIndex += 1;
                    if (IsDone() || IterationComplete)
                    {
                        return;
                    }
                    sequenceList[currentIndex].Start();
                    if (tick)
                    {
                        sequenceList[currentIndex].Tick();
                    }
                }
            }

            Advance(false);
            if(IsDone() || IterationComplete)
            {
                return;
            }

            sequenceList[currentIndex].Tick();

            Advance(true);
        }

        public override bool IsDone()
        {
            return IterationComplete;
        }

        public SequenceContainer AddSequence(ISequenceNode sequence)
        {
            // Children can be appended while the container runs; they are started when the index
            // reaches them.
            if (IsDone() || IterationComplete)
            {
                throw new Exception("Cannot add sequence to a completed sequenceContainer");
            }

            if (sequence == null)
            {
                return this;
            }

            sequenceList.Add(sequence);
            return this;
        }
        
        public override string DebugSequence(string indent = "")
        {
            string str = $"{indent}{DebugGetTaskStatus()}Sequential {this}{{\n";
            for (int i = 0; i < sequenceList.Count; i++)
            {
                str = str + sequenceList[i].DebugSequence(indent + "   ") + "\n";
            }
            str += indent + "}";
            return str;
        }
    }
}
