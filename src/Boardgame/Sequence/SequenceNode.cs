/*
 * Base class for the sequence nodes. Start and Cancel set the IsStarted and IsCancelled flags and
 * then call the OnStarted and OnCancelled hooks, while each subclass supplies Tick and IsDone.
 */
using UnityEngine;

namespace Boardgame.Sequence
{
    public abstract class SequenceNode : ISequenceNode
    {
        protected bool IsStarted
        {
            get;
            private set;
        }

        protected bool IsCancelled
        {
            get;
            private set;
        }

        public void Start()
        {
            IsStarted = true;
            OnStarted();
        }

        public void Cancel()
        {
            IsCancelled = true;
            OnCancelled();
        }

        protected virtual void OnStarted()
        {
        }

        protected virtual void OnCancelled()
        {
        }

        /// <summary>
        /// Done wins over Cancelled: a cancelled ParallelSequence returns true from IsDone, so it
        /// reports Done rather than Cancelled.
        /// </summary>
        public Status GetStatus()
        {
            if (IsDone())
            {
                return Status.Done;
            }
            if (IsCancelled)
            {
                return Status.Cancelled;
            }

            if(IsStarted)
            {
                return Status.Running;
            }

            return Status.NotStarted;
        }

        public abstract void Tick();
        public abstract bool IsDone();

        protected string DebugGetTaskStatus()
        {
            if (IsDone()) return "[OK]";
            if (IsCancelled) return "[C]";
            if (IsStarted) return "[R]";
            return "[-]";
        }

        public virtual string DebugSequence(string indent = "")
        {
            return $"{indent}{DebugGetTaskStatus()} Seq ({this})";
        }

        /// <summary>
        /// The label is stored as a space plus the quoted text, so SetDebugLabel("move") makes
        /// ToString give the type name followed by a space and "move" in quotes; the method returns
        /// this so calls can be chained.
        /// </summary>
        public ISequenceNode SetDebugLabel(string label)
        {
            this.label = $" \"{label}\"";
            return this;
        }

        public override string ToString()
        {
            return base.ToString() + label;
        }

        protected string label = "";
    }
}
