/*
 * Tests the static InitTask queue, which runs tasks added with weights in order under a coroutine
 * or all at once. Progress is reported as the weight of finished work over the total weight, and
 * the finish event fires once when the queue runs out.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class InitTaskTests
{
    [Fact]
    public void TasksRunInOrderWithWeightedProgressAndOneFinish()
    {
        Boot.Fresh();
        var order = new List<string>();
        var progress = new List<float>();
        int finished = 0;
        InitTask slow = null;
        InitTask.AddTask(t => { order.Add("a"); t.Done(); }, 1);
        InitTask.AddTask(t => { order.Add("b"); slow = t; }, 3);
        InitTask.AddTask(t => { order.Add("c"); t.Done(); }, 1);
        InitTask.onProgresEvent += progress.Add;
        InitTask.onFinishEvent += () => finished++;
        // The coroutine moves on only after a task calls Done, so b's Done is held back in slow.
        new GameObject("host").AddComponent<ZComponentBase>().StartCoroutine(InitTask.Execute());

        // One state change a frame: "a" runs at once, is dequeued at the frame's end, "b" starts next.
        Assert.Equal(new[] { "a" }, order);
        EngineHost.Step();
        Assert.Equal(new[] { "a" }, order);
        EngineHost.Step();
        Assert.Equal(new[] { "a", "b" }, order);
        slow.SetProgress(0.5f);
        // Progress counts a's full weight plus half of b's: (1 + 0.5 × 3) / 5 = 0.5.
        Assert.Equal((1 + 0.5f * 3) / 5f, progress[progress.Count - 1], 3);
        EngineHost.Run(1);
        Assert.Equal(new[] { "a", "b" }, order);
        slow.Done();
        EngineHost.Run(1);
        Assert.Equal(new[] { "a", "b", "c" }, order);
        Assert.Equal(1, finished);
        Assert.Equal(1f, progress[progress.Count - 1], 3);
        // Just before the finish, a and b are done: (1 + 3) / 5 = 0.8, then c brings it to 1.
        Assert.Equal(4f / 5f, progress[progress.Count - 2], 3);
    }

    [Fact]
    public void ExecuteImmediatelyRunsEveryTaskAtOnce()
    {
        Boot.Fresh();
        var order = new List<int>();
        int finished = 0;
        InitTask.AddTask(t => order.Add(1));
        InitTask.AddTask(t => order.Add(2), 2);
        InitTask.onFinishEvent += () => finished++;
        // Runs every queued task in one call without frames, empties the static queue and fires
        // finish once.
        new InitTask().ExecuteImmediately();
        Assert.Equal(new[] { 1, 2 }, order);
        Assert.Empty(InitTask.initTasks);
        Assert.Equal(1, finished);
    }
}
