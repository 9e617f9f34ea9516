using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs work on a worker thread and hands callbacks back to the main thread, where they run in the
/// Update of one hidden object that lives across scenes.
/// </summary>
public class Loom : MonoBehaviour
{
    private static Loom current;
    private static readonly List<Action> queuedActions = new List<Action>();
    private readonly List<Action> runningActions = new List<Action>();

    /// <summary>
    /// Creates the hidden object on first use, so it has to be reached from the main thread first.
    /// </summary>
    private static void Initialize()
    {
        if (current == null)
        {
            GameObject go = new GameObject("Loom");
            DontDestroyOnLoad(go);
            current = go.AddComponent<Loom>();
        }
    }

    public static void RunAsync(Action action)
    {
        Initialize();
        ThreadPool.QueueUserWorkItem(state =>
        {
            // As in the engine, a fault on a worker thread is logged rather than ending the program.
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        });
    }

    /// <summary>
    /// Safe from any thread; the action runs in the next Update on the main thread.
    /// </summary>
    public static void QueueOnMainThread(Action action)
    {
        lock (queuedActions)
        {
            queuedActions.Add(action);
        }
    }

    private void Update()
    {
        lock (queuedActions)
        {
            runningActions.AddRange(queuedActions);
            queuedActions.Clear();
        }
        foreach (Action action in runningActions)
        {
            action();
        }
        runningActions.Clear();
    }
}
