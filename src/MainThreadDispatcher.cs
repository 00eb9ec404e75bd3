/*
 * Queues actions from any thread and runs them on Unity's main thread through a singleton
 * component. Instance stays null until CreateInstance has run.
 */
using UnityEngine;
using System;
using System.Collections.Concurrent;

public class MainThreadDispatcher : MonoBehaviour
{
    private static MainThreadDispatcher s_instance = null;

    public static MainThreadDispatcher Instance => s_instance;

    public static void CreateInstance()
    {
        if (s_instance == null)
        {
            var singleton = new GameObject("MainThreadDispatcher");
            s_instance = singleton.AddComponent<MainThreadDispatcher>();
        }
    }

    private BlockingCollection<Action> pendingActions = new BlockingCollection<Action>();

    public void Dispatch(Action action)
    {
        pendingActions.Add(action);
    }

    void Update()
    {
        // Takes at most one queued action per frame, so a backlog of N actions needs N frames to
        // drain.
        if (pendingActions.TryTake(out Action action))
        {
            action?.Invoke();
        }
    }
}
