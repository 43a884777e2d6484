/*
 * Stress-runs TaskQueueV2 when enabled. It starts queuesRunningInParallel chains at once, and each
 * chain runs nrOfSequentialQueues queues one after another. Every queue gets
 * taskCountToAddPerQueue sleeping tasks, with extra tasks randomly mixed in through
 * addTaskWhenAllTasksDone. All queues share one scheduler built from maxParallelThreads, and
 * lastTaskCounter counts finished queues.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using UnityEngine;
using UnityEngine.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using static RenraVo.SimpleUi.Util.TaskQueueV2<bool>;
using ActionInt = System.Action<int>;

[Obsolete("Use TaskQueueV3 instead!", true)]
public class TaskQueueV2Test5 : MonoBehaviour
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
        for (int i=0; i<queuesRunningInParallel; i++)
        {
            startMultipleQueuesRecursively(nrOfSequentialQueues, () =>
            {

            });
        }

    }

    private void startMultipleQueuesRecursively(int nrOfQueuesToStart, Action allchainedQueuesFinished)
    {
        // The next queue of a chain starts only from the previous queue's finish callback. For
        // example, nrOfSequentialQueues = 3 runs with counts 3, 2 and 1, and only the last one
        // calls allchainedQueuesFinished.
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
        var q = new TaskQueueV2<bool>(taskScheduler);
        q.OnFinishedLastTask = () =>
        {
            // Interlocked keeps the count exact if finish callbacks of different queues run at the
            // same time.
            Interlocked.Increment(ref lastTaskCounter);
            onFinished();
        };
        {
            //it's random if the tasksystem has already started here!
            if (new System.Random().NextBool())
            {
                // A coin flip decides whether start is called before or after filling, so both
                // orders are exercised; the start call below runs either way.
                q.start(maxParallelThreads);
            }
            fillQueueWithSomeTasks(q, taskCountToAddPerQueue);
        }

        //make sure it's running
        //OR do nothing, if it's started in this.fillQueueWithSomeTasks()
        q.start(maxParallelThreads);
    }

    private void fillQueueWithSomeTasks(TaskQueueV2<bool> q, int count)
    {
        System.Random r = new System.Random();

        for (int i = 0; i < count; i++)
        {
            int nr = i;

            q.addTask(() =>
            {
                System.Threading.Thread.Sleep(taskDurationInMs);
                return true;
            });

            // After each regular task, there is a 50% chance of adding a follow-up task, but only
            // while the queue still reports unfinished consumer tasks.
            if ( r.NextBool() && q.getUnfinishedConsumerTaskCount() > 0) 
            {
                q.addTaskWhenAllTasksDone(() =>
                {
                    System.Threading.Thread.Sleep(taskDurationInMs);
                    return true;
                });
                continue; //from this loop
            }
        }
    }

}
