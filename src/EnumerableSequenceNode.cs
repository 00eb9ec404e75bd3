/*
 * Steps through a generated sequence of child nodes, ticking the current child until it reports
 * done and then advancing. The factory runs on every start, so each start gets a fresh enumerator.
 */
using System;
using System.Collections.Generic;
using Boardgame.Sequence;

public class EnumerableSequenceNode : SequenceNode
{
    readonly Func<IEnumerator<ISequenceNode>> coroutineFactory;
    IEnumerator<ISequenceNode> enumerator;
    bool isFinished;

    public EnumerableSequenceNode(Func<IEnumerator<ISequenceNode>> coroutineFactory)
    {
        this.coroutineFactory = coroutineFactory;
    }

    protected override void OnStarted()
    {
        enumerator = coroutineFactory();
        isFinished = !enumerator.MoveNext();
    }

    public override void Tick()
    {
        if (isFinished)
            return;

        // A null yield waits one tick. Advancing uses the whole tick, so the next child is first
        // ticked on the following Tick.
        if (enumerator.Current == null || enumerator.Current.IsDone())
        {
            isFinished = !enumerator.MoveNext();
            return;
        }

        enumerator.Current?.Tick();
    }

    public override bool IsDone() => isFinished;
}
