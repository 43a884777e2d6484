/*
 * Stress-runs TaskQueueV3 with the same layout as the V2 test: parallel chains of sequential
 * queues on one shared scheduler, with lastTaskCounter counting finished queues. Queues are never
 * started explicitly. Each follow-up task is tied to the list of tasks added since the previous
 * follow-up.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using UnityEngine;
using UnityEngine.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using static RenraVo.SimpleUi.Util.TaskQueueV3<bool>;
using ActionInt = System.Action<int>;

public class TaskQueueV3Test5 : MonoBehaviour
{
    [ReadOnly]
    public int lastTaskCounter = 0;
    private TaskScheduler taskScheduler;

    public int maxParallelThreads = 5;
    public int taskCountToAddPerQueue = 6;
    public int queuesRunningInParallel = 4;
    public int nrOfSequentialQueues = 1;
    public int taskDurationInMs = 10;

    void OnEnable()
    {
        MainThread.getInstance();

        taskScheduler = newDefaultScheduler(maxParallelThreads);
        for (int i = 0; i < queuesRunningInParallel; i++)
        {
            startMultipleQueuesRecursively(nrOfSequentialQueues, () =>
            {

            });
        }

    }

    private void startMultipleQueuesRecursively(int nrOfQueuesToStart, Action allchainedQueuesFinished)
    {
        fillAndRunQueue(() =>
        {
            if (nrOfQueuesToStart > 1)
            {
                startMultipleQueuesRecursively(nrOfQueuesToStart - 1, allchainedQueuesFinished);
            }
            else
            {
                allchainedQueuesFinished();
            }
        });
    }

    private void fillAndRunQueue(Action onFinished)
    {
        // No start call follows; the queue is only filled.
        var q = new TaskQueueV3<bool>(taskScheduler);
        q.OnFinishedLastTask = () =>
        {
            Interlocked.Increment(ref lastTaskCounter);
            onFinished();
        };
        {
            fillQueueWithSomeTasks(q, taskCountToAddPerQueue);
        }
    }

    private void fillQueueWithSomeTasks(TaskQueueV3<bool> q, int count)
    {
        System.Random r = new System.Random();

        // Holds the tasks added since the last follow-up task. For example, tasks 0 and 1 followed
        // by a follow-up form one group, then the list is cleared and task 2 begins the next
        // group.
        List<Task<bool>> previousAddedTasks = new List<Task<bool>>();
        for (int i = 0; i < count; i++)
        {
            int nr = i;

            Task<bool> currentTask = q.addTask(() =>
            {
                System.Threading.Thread.Sleep(taskDurationInMs);
                return true;
            });
            previousAddedTasks.Add(currentTask);

            // A coin flip after each task, so a count of 6 yields between 0 and 6 follow-up tasks.
            if (r.NextBool() )
            {
                q.addTaskWhenAllTasksDone(previousAddedTasks, () =>
                {
                    System.Threading.Thread.Sleep(taskDurationInMs);
                    return true;
                });
                previousAddedTasks.Clear();
            }
        }
    }

}
