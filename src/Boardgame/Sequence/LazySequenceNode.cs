using System;

namespace Boardgame.Sequence
{
    // callback that receives the instance of the node itself
    // and does not begin to execute until run time,
    // at which point it builds the provided sequence
    public class LazySequenceNode : SequentialSequence
    {
        private readonly Action<SequentialSequence> constructor;
        private readonly Func<ISequenceNode> factory;

        public LazySequenceNode(Action<SequentialSequence> constructor)
        {
            this.constructor = constructor;
        }

        public LazySequenceNode(Func<ISequenceNode> factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// The constructor or factory runs only when the node starts, so the children are built
        /// from the state at that moment.
        /// </summary>
        protected override void PopulateOnStart()
        {
            constructor?.Invoke(this);
            if (factory != null)
            {
                AddSequence(factory());
            }
        }
    }
}
