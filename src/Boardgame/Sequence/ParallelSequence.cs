/*
 * Runs its child nodes side by side. Start calls the PopulateOnStart hook and then starts every
 * child, and each Tick ticks only the children that are not yet done. The container is done when
 * every child is done, or as soon as it is cancelled. Cancel is passed on only to unfinished
 * children, and only once the container has started.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Boardgame.Sequence
{
    public class ParallelSequence : SequenceNode, SequenceContainer
    {
        List<ISequenceNode> sequences;
        bool isRunning = false;

        public ParallelSequence()
        {
            sequences = new List<ISequenceNode>();
        }

        public static ISequenceNode InParallel(params ISequenceNode[] nodes)
        {
            var composite = new ParallelSequence();
            for (int i = 0; i < nodes.Length; i++)
            {
                composite.AddSequence(nodes[i]);
            }
            return composite;
        }

        /// <summary>
        /// Runs while isRunning is still false, so AddSequence accepts children here even though an
        /// empty container already reads as done.
        /// </summary>
        protected virtual void PopulateOnStart()
        {
        }

        protected override void OnStarted()
        {
            PopulateOnStart();
            isRunning = true;
            for (int i = 0; i < sequences.Count; i++)
            {
                sequences[i].Start();
            }
        }

        protected override void OnCancelled()
        {
            // A container that was never started, or was already cancelled, leaves its children
            // alone.
            if (!isRunning) return;

            isRunning = false;
            for (int i = 0; i < sequences.Count; i++)
            {
                if (!sequences[i].IsDone())
                {
                    sequences[i].Cancel();
                }
            }
        }

        public override void Tick()
        {
            for (int i = 0; i < sequences.Count; i++)
            {
                ISequenceNode curSequence = sequences[i];
                if (!curSequence.IsDone())
                {
                    curSequence.Tick();
                }
            }
        }

        public override bool IsDone()
        {
            // Cancellation counts as done even while children are still running.
            if (this.IsCancelled) return true;

            for (int i = 0; i < sequences.Count; i++)
            {
                if (!sequences[i].IsDone())
                {
                    return false;
                }
            }
            return true;
        }

        public SequenceContainer AddSequence(ISequenceNode sequence)
        {
            // An empty container reads as done, so once it has started it rejects every
            // AddSequence with this exception.
            if (isRunning && IsDone())
            {
                throw new Exception("Cannot add sequence to a completed sequenceContainer");
            }

            // Null children are skipped, so InParallel tolerates null entries.
            if (sequence == null)
            {
                return this;
            }

            sequences.Add(sequence);
            return this;
        }

        public override string DebugSequence(string indent = "")
        {
            string str = indent + DebugGetTaskStatus() + "Parallel " + this + "{\n";
            for (int i = 0; i < sequences.Count; i++)
            {
                str = str + sequences[i].DebugSequence(indent + "   ") + "\n";
            }
            str += indent + "}";
            return str;
        }
    }
}
