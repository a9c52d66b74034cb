/*
 * A static queue of weighted startup tasks that a coroutine runs one at a time while raising
 * progress and finish events. AddTask enqueues a task and adds its weight to the total. Execute
 * starts the head task once, then checks it each frame until the task's function calls Done on the
 * instance it was given, and then dequeues it and adds its weight to the done count. A running
 * task can report partial progress through SetProgress. The queue and counters are static, so
 * every caller shares them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class InitTask
{
    public enum State
    {
        Start,
        Doing,
        Done,
    }

    public static event Action<float> onProgresEvent;
    public static event Action onFinishEvent;

    public static Queue<InitTask> initTasks = new Queue<InitTask>();

    public static int doneCount = 0;
    public static int totalCount = 0;

    public Action<InitTask> initFunc;
    public State state;
    public int weight;

    public static void AddTask(Action<InitTask> initFunc, int weight = 1)
    {
        InitTask initTask = new InitTask();
        initTask.initFunc = initFunc;
        initTask.weight = weight;

        initTasks.Enqueue(initTask);
        totalCount += weight;
    }

    /// <summary>
    /// Returns the done weight as a fraction of the total, counting the running task as
    /// fractionalPart times its weight, capped at 1. For example, done 2 and total 5, with a
    /// weight-2 task half done, gives (2+1)/5 = 0.6.
    /// </summary>
    public static float GetProgress(float fractionalPart = 0, int weight = 1)
    {
        return Mathf.Min((doneCount + fractionalPart * weight) / totalCount, 1f);
    }

    public void Doing()
    {
        state = State.Doing;
    }

    public void Done()
    {
        state = State.Done;
    }

    public void SetProgress(float progress)
    {
        if (onProgresEvent != null)
        {
            onProgresEvent(GetProgress(progress, weight));
        }
    }

    public static IEnumerator Execute()
    {
        if (onProgresEvent != null)
        {
            onProgresEvent(GetProgress());
        }
        doneCount = 0;

        while (initTasks.Count > 0)
        {
            InitTask task = initTasks.Peek();
            switch (task.state)
            {
                case InitTask.State.Start:
                    task.Doing();
                    // The function may call Done right away or later. Either way, the task is
                    // removed only on a later iteration.
                    task.initFunc(task);
                    break;
                case InitTask.State.Doing:
                    break;
                case InitTask.State.Done:
                    // Progress is reported before doneCount grows, so GetProgress(1, weight)
                    // counts the finished task's weight exactly once.
                    initTasks.Dequeue();
                    if (onProgresEvent != null)
                    {
                        onProgresEvent(GetProgress(1, task.weight));
                    }
                    doneCount += task.weight;
                    break;
            }
            // Waits a frame on every pass, so even a task that finishes immediately spans at least
            // two frames.
            yield return new WaitForEndOfFrame();
        }
        // A later batch counts only its own tasks.
        doneCount = 0;
        totalCount = 0;

        if (onFinishEvent != null)
        {
            onFinishEvent();
        }
    }

    /// <summary>
    /// Runs each queued function in order without waiting for Done. It raises no progress events
    /// and leaves the counters unchanged.
    /// </summary>
    public void ExecuteImmediately()
    {
        while (initTasks.Count > 0)
        {
            InitTask task = initTasks.Peek();
            task.initFunc(task);
            initTasks.Dequeue();
        }

        if (onFinishEvent != null)
        {
            onFinishEvent();
        }
    }
}
