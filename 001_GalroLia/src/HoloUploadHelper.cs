/*
 * Keeps, as a singleton component, one download queue, one slicing queue and one upload queue per
 * project, each in a concurrent dictionary keyed by Project, plus a shared set of server assets.
 * The three task schedulers behind those queues are built lazily on first request, and every queue
 * of that kind then reuses the same one. Registering a queue for a project that already has one
 * swaps the new queue in and aborts the old one, while the remove methods only drop the entry.
 * OnDestroy aborts every queue still in the three pools.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalmeRia;
using RenraVo.SimpleUi.Util;
using static HoloUpload;
using UnityEngine;
using UcHoloplayer;
using System.Linq;
using SimpleJSON;
using RenraVo.SimpleUi;
using HtmlAgilityPack;
using UcHoloplayer.DataModel;

public class HoloUploadHelper : MonoBehaviour
{
    /// <summary>
    /// Each of these is null until its getter first runs; the getter creates it once and returns
    /// the same instance afterwards, so all projects share it.
    /// </summary>
    TaskScheduler downloadTaskScheduler, slicingTaskScheduler, uploadTaskScheduler;
    ICollection<ServerAsset> serverAssets = new HashSet<ServerAsset>();

    IDictionary<Project, TaskQueueV3<bool>> downloadQueuePool = new ConcurrentDictionary<Project, TaskQueueV3<bool>>();
    IDictionary<Project, TaskQueueV3<bool>> parentProcessingQueuePool = new ConcurrentDictionary<Project, TaskQueueV3<bool>>();
    IDictionary<Project, TaskQueueV3<bool>> uploadQueuePool = new ConcurrentDictionary<Project, TaskQueueV3<bool>>();

    public static HoloUploadHelper instance(bool createIfNull = true)
    {
        return Singleton.instance<HoloUploadHelper>(createIfNull);
    }

    public TaskScheduler getDownloadTaskScheduler()
    {
        if (downloadTaskScheduler == null)
        {
            // The argument differs per kind of queue: 5 here for downloads, 1 for slicing and 3
            // for uploads.
            downloadTaskScheduler = TaskQueueV3<bool>.newDefaultScheduler(5);
        }

        return downloadTaskScheduler;
    }

    public TaskScheduler getSlicingTaskScheduler()
    {
        if (slicingTaskScheduler == null)
        {
            slicingTaskScheduler = TaskQueueV3<bool>.newDefaultScheduler(1);
        }

        return slicingTaskScheduler;
    }

    public TaskScheduler getUploadTaskScheduler()
    {
        if (uploadTaskScheduler == null)
        {
            uploadTaskScheduler = TaskQueueV3<bool>.newDefaultScheduler(3);
        }

        return uploadTaskScheduler;
    }

    public void addToDownloadQueuePool(Project proj, TaskQueueV3<bool> downloadQueue)
    {
        if (downloadQueuePool.ContainsKey(proj))
        {
            var oldDownloadQueue = downloadQueuePool[proj];
            // The new queue is stored before the old one is aborted, so even if
            // AbortAndCancelAllTasks throws, the pool already points at the new queue.
            downloadQueuePool[proj] = downloadQueue;
            try
            {
                oldDownloadQueue.AbortAndCancelAllTasks();
            }
            catch (Exception e)
            {
                Log.e("cancel download queue failed! " + e);
            }
        }
        else
        {
            downloadQueuePool.Add(proj, downloadQueue);
        }
    }

    public void cancelDownloadQueue(Project proj, bool resetOnFinishedLastTask = false)
    {
        if (downloadQueuePool.ContainsKey(proj))
        {
            var oldDownloadQueue = downloadQueuePool[proj];
            try
            {
                // Reports the project's task at 100 before aborting, the same value the slicing
                // code reports when it finishes or fails a task.
                ProgressScreen.showProgress(proj.getProjectTaskName(), 100);
                if (resetOnFinishedLastTask)
                {
                    // With resetOnFinishedLastTask true, the queue's OnFinishedLastTask handler is
                    // cleared first, so the aborted queue no longer holds it.
                    oldDownloadQueue.OnFinishedLastTask = null;
                }
                oldDownloadQueue.AbortAndCancelAllTasks();
            }
            catch (Exception e)
            {
                Log.e("cancel download queue failed! " + e);
            }
            // This runs outside the try, so the entry is removed even when aborting throws.
            downloadQueuePool.Remove(proj);
        }
    }

    /** this queue handles slicing */
    public TaskQueueV3<bool> newParentProcessingQueue(Project proj)
    {
        // Every parent processing queue runs on the one shared slicing scheduler.
        var newProcessingQueue = new TaskQueueV3<bool>(getSlicingTaskScheduler());
        if (parentProcessingQueuePool.ContainsKey(proj))
        {
            Log.e("addToProcessingQueuePool is triggered more than one!");
            // Here the old queue is aborted first and replaced afterwards; the assignment is
            // outside the try, so an abort that throws still leaves the new queue in place.
            var oldProcessingQueue = parentProcessingQueuePool[proj];
            try
            {
                oldProcessingQueue.AbortAndCancelAllTasks();
            }
            catch (Exception e)
            {
                Log.e("cancel parent processing queue failed! " + e);
            }
            parentProcessingQueuePool[proj] = newProcessingQueue;
        }
        else
        {
            parentProcessingQueuePool[proj] = newProcessingQueue;
        }

        return newProcessingQueue;
    }

    public void removeParentProcessingQueueFromPool(Project proj)
    {
        if (parentProcessingQueuePool.ContainsKey(proj))
        {
            parentProcessingQueuePool.Remove(proj);
        }
    }

    /** this queue handles file upload */
    public TaskQueueV3<bool> newUploadQueue(Project proj)
    {
        // All upload queues share the upload scheduler.
        var newUploadQueue = new TaskQueueV3<bool>(getUploadTaskScheduler());
        if (uploadQueuePool.ContainsKey(proj))
        {
            Log.e("addToUploadQueuePool is triggered by the same project more than 1");
            var oldUploadQueue = uploadQueuePool[proj];
            uploadQueuePool[proj] = newUploadQueue;
            try
            {
                oldUploadQueue.AbortAndCancelAllTasks();
            }
            catch (Exception e)
            {
                Log.e("cancel upload queue failed! " + e);
            }
        }
        else
        {
            uploadQueuePool.Add(proj, newUploadQueue);
        }

        return newUploadQueue;
    }

    internal void resetAssets()
    {
        // Replaces the collection instead of clearing it, so a reference obtained earlier from
        // getServerAssets keeps the old contents.
        serverAssets = new HashSet<ServerAsset>();
    }

    public void OnDestroy()
    {
        foreach (var e in downloadQueuePool)
        {
            e.Value.AbortAndCancelAllTasks();
        }
        foreach (var e in uploadQueuePool)
        {
            e.Value.AbortAndCancelAllTasks();
        }
        foreach (var e in parentProcessingQueuePool)
        {
            e.Value.AbortAndCancelAllTasks();
        }
    }

    internal ICollection<ServerAsset> getServerAssets()
    {
        return serverAssets;
    }

    public static void addEventListenerOnInetChangedOnDataMode(Project projToUpload, Action onInetDataModeChanged)
    {
        // Removing the project's existing listener first keeps repeated calls from stacking
        // several handlers for the same project.
        EventBus.RemoveEventListener(projToUpload, "internetConnectivityChanged");
        EventBus.AddEventListener<InternetConnectionHelper.InetMode, InternetConnectionHelper.InetMode>(projToUpload, "internetConnectivityChanged", (InternetConnectionHelper.InetMode currentInetMode, InternetConnectionHelper.InetMode oldInetMode) =>
        {
            // Only the new mode is checked, so the action runs on every change into DATA, whatever
            // the old mode was.
            if (currentInetMode.Equals(InternetConnectionHelper.InetMode.DATA))
            {
                onInetDataModeChanged.InvokeIfNotNull();
            }
        });
    }

    internal void removeQueueFromUploadQueuePool(Project holoProj)
    {
        if (uploadQueuePool == null) { return; }
        if (uploadQueuePool.ContainsKey(holoProj))
        {
            uploadQueuePool.Remove(holoProj);
        } else
        {
            Log.e("can't find proj=" + holoProj + " in the upload queue");
        }
    }

    internal int getUploadQueuePoolSize()
    {
        // Prunes queues whose tasks have all completed before counting; stepping i back after a
        // removal makes the loop read that same index again instead of moving past it. For
        // example, with three queues where the first is done, it is removed, i goes to -1 and then
        // back to 0.
        for (int i = 0; i < uploadQueuePool.Count; i++)
        {
            var e = uploadQueuePool.ElementAt(i);
            if (e.Value.allTasksCompleted())
            {
                uploadQueuePool.Remove(e.Key);
                i--;
            }
        }
        // After pruning, the count is the number of upload queues that still have unfinished
        // tasks.
        return uploadQueuePool == null ? 0 : uploadQueuePool.Count;
    }
}
