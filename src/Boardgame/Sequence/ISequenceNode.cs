/*
 * Defines a node that can be started, ticked and cancelled and reports a Status, plus a container
 * that takes child nodes. AddSequence and SetDebugLabel return node types, so calls can be
 * chained.
 */
namespace Boardgame.Sequence
{
    public enum Status
    {
        NotStarted,
        Running,
        Cancelled,
        Done,
    }

    public interface ISequenceNode
    {
        void Start();
        void Cancel();
        void Tick();
        bool IsDone();
        Status GetStatus();
        string DebugSequence(string indent = "");
        ISequenceNode SetDebugLabel(string label);
    }

    public interface SequenceContainer : ISequenceNode
    {
        SequenceContainer AddSequence(ISequenceNode sequence);
    }
}
