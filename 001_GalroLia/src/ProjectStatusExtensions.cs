/*
 * Extension methods that move a Project between sync states and answer questions about its current
 * state. Every status change goes through setStatus, which validates the transition, assigns the
 * new status, saves the project to JSON and then posts a status message to the UI on the main
 * thread. setStatusToSynced and updateStatus tie this to the slide container: a loaded container
 * is saved first, and the Synced status plus the base-version snapshot follow only from the save
 * callbacks. The terminal setters also remove the project's "internetConnectivityChanged"
 * listener.
 */
using System;
using System.Diagnostics;
using ZentaFen;
using UcHoloplayer.DataModel;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Util;


public static class ProjectStatusExtensions
{
    public static void setStatusToUploadError(this Project t, string errorMessage)
    {
        setStatus(t, HoloStatus.UPLOAD_FAILURE, errorMessage);
        // The listener is removed immediately, even though the status change above may still be
        // finishing its JSON save.
        EventBus.RemoveEventListener(t, "internetConnectivityChanged");
    }


    /// <summary>
    /// Returns false and changes nothing unless the project is currently Downloading, so the
    /// download error status is only ever reached from Downloading.
    /// </summary>
    public static bool setStatusToDownloadError(this Project t, string errorMessage)
    {
        if (!isStatusDownloading(t))
        {
            Log.e("project isn't in downloading state: "+t.status+", errorMessage="+errorMessage+", project="+t);
            return false;
        }

        setStatus(t, HoloStatus.IsNotFullyDownloaded, errorMessage);
        EventBus.RemoveEventListener(t, "internetConnectivityChanged");
        return true;
    }


    /// <summary>
    /// With a loaded container, the container is saved through updateStatus, and only its save
    /// callback sets Synced and calls onSynced. If the project is Merging, updateStatus returns
    /// early, so neither happens. Without a loaded container, the status is set directly. In both
    /// branches onSynced runs right after setStatus returns, not after the JSON save completes.
    /// </summary>
    public static void setStatusToSynced(this Project p, Action onSynced = null)
    {
        if (p.isStatusUploadErr())
        {
            Log.e("proj "+p+" is in upload ERR state but trying to set to synced");
        }

        if (p.isSlideContainerLoaded())
        {
            TourManager.getSlideContainer(p).updateStatus(p, (a) =>
            {
                // updateStatus has just moved a Synced project back to TOUR_STATUS_INIT, so this
                // sets it to Synced again once the container is on disk.
                p.setStatus(HoloStatus.Synced, onJsonSaved:(saved)=>
                {
                    if (saved)
                    {
                        saveBaseVersionIfNeeded(p);
                    }
                        
                });
                // onSynced is optional; InvokeIfNotNull skips it when the default null is kept.
                onSynced.InvokeIfNotNull();
            });
        }
        else
        {
            p.setStatus(HoloStatus.Synced, onJsonSaved:(saved) =>
            {
                if (saved)
                {
                    saveBaseVersionIfNeeded(p);
                }

            });
            onSynced.InvokeIfNotNull();
        }
      
        EventBus.RemoveEventListener(p, "internetConnectivityChanged");
    }

    /// <summary>
    /// Checks the status again because the JSON-save callback can arrive after a later status
    /// change. The base version is written only while the project is still Synced, and the "Project
    /// synced" broadcast is marshalled to the main thread.
    /// </summary>
    public static void saveBaseVersionIfNeeded(this Project p)
    {
        if (p.status == HoloStatus.Synced)
        {
            p.saveAsBaseVersionToJsonFile(ZentaFen.TourManager.getSlideContainer(p));
            MainThread.InvokeAsync(() => EventBus.Broadcast("Project synced", p));
        }
    }

    public static void setStatus(this Project self, HoloStatus newStatus, string msg = null, Action<bool> onJsonSaved = null)
    {
        StopwatchV2 sw = new StopwatchV2("project.setStatus("+newStatus+")");
        // Captured before anything can fail so that validateTransition can log where an unexpected
        // transition came from.
        StackTrace stackTrace = new StackTrace();
        try
        {
            ProjectStatusAssertionExtensions.assertStatusTransitionV2(self, newStatus);

            // An InvalidStatusTransitionException thrown here is not caught below, so it
            // propagates with the old status still in place.
            ProjectStatusManager.validateTransition(self.status, newStatus, stackTrace);
            // The status is assigned before saving so that the JSON written next contains the new
            // value.
            self.status = newStatus;
            self.saveToJson((savingWorked) =>
            {
                // Passes the save result through; setStatusToSynced relies on it to write the base
                // version only after a successful save.
                onJsonSaved.InvokeIfNotNull(savingWorked);
            });

            self.setStatusMessageInUi(msg);
        }
        catch (DataLossPreventionException e)
        {
            // If any step raises DataLossPreventionException, the project falls back to
            // TOUR_STATUS_INIT and is saved in that state before the exception is rethrown to the
            // caller.
            self.status = HoloStatus.TOUR_STATUS_INIT;
            self.saveToJson();
            throw e;
        }
    }

    public static void setStatusMessageInUi(this Project self, string msg)
    {
        // A null or empty msg falls back to the project's getSubtext text. The broadcast is queued
        // onto the main thread, so callers off the UI thread can use it.
        MainThread.InvokeAsync(() => EventBus.Broadcast("Update project status", self,  msg.isNullOrEmpty() ? self.getSubtext() : msg));
    }

    /// <summary>
    /// Saves the container for proj and posts statusMsg to the UI. It throws when the container has
    /// no slide list. While the project is Merging it returns without saving, and onSaved is never
    /// called. A project counted as synced (Synced or TOUR_STATUS_FINISHED) is first set to
    /// TOUR_STATUS_INIT, because the container is about to hold local changes.
    /// </summary>
    public static void updateStatus(this SlideContainer slideContainer, Project proj, Action<bool> onSaved = null, string statusMsg = null)
    {
        StopwatchV2 sw = new StopwatchV2("SlideCointainer updateStatus");
        if (slideContainer.slides == null)
        {
            throw Log.e("trying to save a slide container, where its slides==null, proj: " + proj);
        }
        if (proj.status.Equals(HoloStatus.Merging))
        {
            return; //da vermuten wir random changes, die bei merge dann 1. kauuum eine relevanz haben dürften.
        }

        if (proj.isStatusSynced())
        {
            proj.setStatus(HoloStatus.TOUR_STATUS_INIT);
        }

        // A fresh object serves as the listener key, so this registration can be removed without
        // touching other listeners.
        object listener = new object();
        if (onSaved != null)
        {
            EventBus.AddEventListener<SlideContainer>(listener, "SlideContainer saved to json", (savedSlideContainer) =>
            {
                // Removal succeeds only the first time, so onSaved fires at most once, always with
                // true, on the next "SlideContainer saved to json" broadcast.
                if (EventBus.RemoveEventListener(listener, "SlideContainer saved to json"))
                {
                    onSaved.InvokeIfNotNull(true);
                }
            });
        }

        // The listener is registered before this save so that a broadcast raised during the save
        // is not missed.
        slideContainer.saveToJson(proj);
        proj.setStatusMessageInUi(statusMsg);
    }

    public static bool isStatusSynced(this Project self)
    {
        // TOUR_STATUS_FINISHED counts as synced here, but hasUnsyncedChanges compares only against
        // Synced.
        return self.status == HoloStatus.Synced || self.status == HoloStatus.TOUR_STATUS_FINISHED;
    }

    public static bool isStatusNeedToDownload(this Project p)
    {
        return p.status == HoloStatus.HasOnlineChanges || p.status == HoloStatus.IsNotFullyDownloaded || p.status == HoloStatus.PendingDownload;
    }

    public static bool isStatusEditable(this Project self)
    {
        // Unlike isStatusWhereLocalChangesPossible, this also accepts Synced.
        return self.status == HoloStatus.TOUR_STATUS_INIT || self.status == HoloStatus.PENDING_UPLOAD || self.status == HoloStatus.Synced || self.status == HoloStatus.UPLOAD_FAILURE;
    }
    public static bool isStatusWhereLocalChangesPossible(this Project self)
    {
        return self.status == HoloStatus.TOUR_STATUS_INIT || self.status == HoloStatus.PENDING_UPLOAD || self.status == HoloStatus.UPLOAD_FAILURE;
    }

    public static bool isStatusUploading(this Project self)
    {
        return self.status == HoloStatus.TOUR_STATUS_UPLOADING;
    }

    public static bool isStatusDownloading(this Project self)
    {
        return self.status.Equals(HoloStatus.Downloading);
    }

    public static bool isStatusPendingUpload(this Project t)
    {
        return t.status == HoloStatus.PENDING_UPLOAD;
    }

    public static bool isStatusUploadErr(this Project proj)
    {
        return proj.status == HoloStatus.UPLOAD_FAILURE;
    }

    public static bool isStatusPendingMerge(this Project proj)
    {
        return proj.status == HoloStatus.PendingMerge;
    }

    public static bool isStatusMerging(this Project proj)
    {
        return proj.status == HoloStatus.Merging;
    }

    public static bool hasUnsyncedChanges(this Project project)
    {
        // True for every status except Synced and the three download-needing ones. For example,
        // Merging or TOUR_STATUS_FINISHED both yield true.
        return project.status != HoloStatus.Synced && !project.isStatusNeedToDownload();
    }
}
