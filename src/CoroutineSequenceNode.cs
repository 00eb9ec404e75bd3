/*
 * Runs a Unity IEnumerator as a sequence node by yielding it from a wrapper coroutine, whose end
 * sets the flag that IsDone reports. Tick does nothing because the coroutine scheduler advances
 * the work.
 */
using System.Collections;
using Boardgame.Sequence;
using UnityEngine;

public class CoroutineSequenceNode : SequenceNode
{
    readonly IEnumerator coroutine;
    Coroutine runningWrapper;
    bool isFinished;

    public CoroutineSequenceNode(IEnumerator coroutine) => this.coroutine = coroutine;

    protected override void OnStarted()
    {
        runningWrapper = Prototyping.RG.StartCoroutine(CoroutineWrapper());
    }

    /// <summary>
    /// This only acts while a wrapper is still running. Cancelling before start or after completion
    /// leaves isFinished unchanged.
    /// </summary>
    protected override void OnCancelled()
    {
        if (runningWrapper != null)
        {
            Prototyping.RG.StopCoroutine(runningWrapper);
            runningWrapper = null;
            isFinished = true;
        }
    }

    IEnumerator CoroutineWrapper()
    {
        yield return coroutine;
        runningWrapper = null;
        isFinished = true;
    }

    public override void Tick()
    {
    }

    public override bool IsDone() => isFinished;
}
