// Rules, branches and error paths the library's jobs rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using Xunit;

public class RuleTests : EngineTest
{
    [Fact]
    public void eventBus_matchesArguments_andSkipsDestroyedOwners() {
        Assert.False(EventBus.Broadcast("t-none", 1));
        var owner = new GameObject("owner");
        var got = new List<string>();
        EventBus.AddEventListener<string>(owner, "t-ev", s => got.Add("str " + s));
        EventBus.AddEventListener<int, int>(owner, "t-ev", (a, b) => got.Add("sum " + (a + b)));
        EventBus.AddEventListener(owner, "t-ev", () => got.Add("any"));
        Assert.True(EventBus.Broadcast("t-ev", 2, 3));
        Assert.True(EventBus.Broadcast("t-ev", (string)null));
        Assert.Equal(new[] { "sum 5", "any", "str ", "any" }, got);
        UnityEngine.Object.Destroy(owner);
        Engine.Frame();
        Assert.False(EventBus.Broadcast("t-ev", "x"));
    }

    [Fact]
    public void delayedTasks_underOneKey_runOnceAfterTheDelay() {
        int runs = 0, other = 0;
        for (int i = 0; i < 5; i++) DelayedTaskExecutor.instance().addDelayedTask("t-key", 100, () => Interlocked.Increment(ref runs));
        DelayedTaskExecutor.instance().addDelayedTask("t-other", 100, () => Interlocked.Increment(ref other));
        Assert.Equal(0, runs);
        Thread.Sleep(600);
        Assert.Equal(1, runs);
        Assert.Equal(1, other);
        DelayedTaskExecutor.instance().addDelayedTask("t-key", 10, () => Interlocked.Increment(ref runs));
        Thread.Sleep(400);
        Assert.Equal(2, runs);
    }

    [Fact]
    public void filterableList_filterHidesItems_pairsMatchOnFirst() {
        var l = new FilterableList<Pair<string, bool>>(new List<Pair<string, bool>> { new Pair<string, bool>("a", true), new Pair<string, bool>("b", false), new Pair<string, bool>("c", true) });
        Assert.False(l.refreshList());
        int refreshes = 0;
        l.addRefreshRequestListener((list, index, filterChanged) => { if (filterChanged) refreshes++; });
        Assert.True(l.setFilter(p => p.first != "b"));
        Assert.Equal(1, refreshes);
        Assert.Equal(2, l.Count);
        Assert.Equal("c", l.get(1).first);
        Assert.DoesNotContain(l, p => p.first == "b");
        Assert.True(l.AnyIncludingFilterObject(p => p.first == "b"));
        Assert.True(l.Remove(new Pair<string, bool>("c", false)));
        Assert.Equal(new[] { "a" }, l.Select(p => p.first));
        l.Add(new Pair<string, bool>("b", true));
        Assert.Single(l);
    }

    [Fact]
    public void taskQueue_neverRunsMoreThanItsCap_andCancelStopsNewTasks() {
        ThreadPool.GetMinThreads(out int workers, out int io);
        ThreadPool.SetMinThreads(Math.Max(workers, 4), io); // so that two pool threads are free at once on small machines
        var q = new TaskQueueV3<int>(TaskQueueV3<int>.newDefaultScheduler(2));
        int running = 0, maxRunning = 0;
        var tasks = Enumerable.Range(0, 8).Select(i => q.addTask(() => {
            int now = Interlocked.Increment(ref running);
            lock (q) maxRunning = Math.Max(maxRunning, now);
            Thread.Sleep(15);
            Interlocked.Decrement(ref running);
            return i;
        })).ToList();
        Assert.True(System.Threading.Tasks.Task.WaitAll(tasks.ToArray(), 10000));
        Assert.Equal(2, maxRunning);
        Assert.Equal(100, q.getPercentageOfTaskDone());
        q.AbortAndCancelAllTasks();
        bool ran = false;
        var late = q.addTask(() => { ran = true; return 0; });
        Assert.Throws<AggregateException>(() => late.Wait(2000));
        Assert.False(ran);
    }
}
