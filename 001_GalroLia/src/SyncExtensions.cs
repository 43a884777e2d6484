/*
 * Brings a locally stored Project in line with its server copy. It fetches the remote project
 * record and decides whether the local copy is stale. It then downloads and unzips the zipped
 * slides JSON into a SlideContainer and queues per-asset downloads on a TaskQueueV3. When the
 * queue drains, it checks the files on disk and either marks the project Synced or reports an
 * error. Each queued task wraps a callback-based download and polls a local flag with
 * Thread.Sleep, so it holds a scheduler thread until its file arrives. External slide node files
 * are fetched first, asset tasks are added after them, and the final validation is attached last.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZentaFen;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Holds no fields besides the constant below; state passed between steps lives in the Project, the
/// queue handed in and the slide container cached by TourManager.
/// </summary>
public static class SyncExtensions

{
    /// <summary>
    /// Threshold for the hotspot sum in showDownloadFullProjectWarningIfNeeded; the comparison is
    /// strict, so a project with exactly 200 hotspots gets no dialog.
    /// </summary>
    public const int LIMIT_TO_DOWNLOAD_FULL_PROJECT = 200;

    
    /// <summary>
    /// Only projects whose status is synced or need-to-download ask the server; any other status
    /// reports false at once. The callback gets true only when the remote copy is found newer or of
    /// another type, and only after the local JSON save finishes.
    /// </summary>
    public static void syncProject(this Project proj, Action<bool> OnProjectUpdated = null)
    {
        if (proj.isStatusSynced() || proj.isStatusNeedToDownload())
        {
            proj.downloadRemoteHoloProject(response =>
            {
                var onlineProj = (Project) response.data;
                // Rights are taken from the server copy on every successful response, but
                // saveToJson is called only in the changed branch below.
                proj.currentUserRights = onlineProj.currentUserRights;
                if (onlineProjWasUpdated(proj, onlineProj))
                {
                    proj.setStatus(HoloStatus.HasOnlineChanges);
                    proj.saveToJson(a => OnProjectUpdated?.Invoke(true));
                }
                else
                {
                    OnProjectUpdated?.Invoke(false);
                }
            }, (e, errorCode) =>
            {
                // Failures go through the shared error mapping and still report false, so callers
                // always get exactly one callback.
                onDownloadErrorResponse(proj, errorCode);
                OnProjectUpdated?.Invoke(false);
            });
        }
        else
        {
            OnProjectUpdated?.Invoke(false);
        }
    }

    /// <summary>
    /// Maps server error codes to local effects: "not_found_error" deletes the project from the
    /// device, "authentication_error" leaves the status untouched, and any other code, including
    /// null, sets the download-error status and logs.
    /// </summary>
    public static void onDownloadErrorResponse(Project proj, string errorCode)
    {
        if (errorCode == "not_found_error")
        {
            ProjectStatusManager.deleteHoloFromDevice(proj);
        }
        else if ((errorCode == "authentication_error"))
        {
            //Do not report these errors as failed.
        }
        else
        {
            proj.setStatusToDownloadError("Download project failed. Please try again.");
            Log.e("downloadRemoteHoloProject returned " + errorCode + " as response, proj: " + proj);
        }
    }

    /// <summary>
    /// Remote counts as updated when its modifiedAt is strictly later or its project type differs.
    /// Example: local 100, remote 100, same type gives false; local 100, remote 101 gives true;
    /// local 101, remote 100, same type gives false.
    /// </summary>
    private static bool onlineProjWasUpdated(Project proj, Project onlineProject)
    {
        if (proj.modifiedAt < onlineProject.modifiedAt)
        {
            return true;
        }

        if (proj.projectType != onlineProject.projectType)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Puts the slide JSON download into a single queue task. The task blocks its worker thread,
    /// polling every 100 ms, until the load callback below sets the flag. Callers get either a
    /// non-null container or an exception through onError. It always returns true.
    /// </summary>
    private static bool addDownloadSlideJsonTask(Project self, FileX targetFolder, bool saveSlideJson,
        TaskQueueV3<bool> downloadQueue, Action<SlideContainer> OnSlideContainerLoaded = null,
        Action<Exception> onError = null)
    {
        downloadQueue.addTask(() =>
        {
            var downloadDone = false;

            downloadSlideJsonFromWeb(self, targetFolder, saveSlideJson,
                sc =>
                {
                    if (sc == null)
                    {
                        // A null container from the loader is turned into an exception here, so
                        // OnSlideContainerLoaded only ever receives a real container.
                        onError(new Exception("can't download slide container file!"));
                    }
                    else
                    {
                        OnSlideContainerLoaded(sc);
                    }

                    // Set after both branches so the polling loop below releases the worker thread
                    // whatever the outcome.
                    downloadDone = true;
                }, projectVersion =>
                {
                    // Invoked from the loading task when the settings carry an unsupported format
                    // version; that task then yields null, so the callback above also runs with
                    // null.
                    TransparentOverlay.showOverlay(TourManager.OnWrongProjectVersion, true, true, LIMIT_TO_DOWNLOAD_FULL_PROJECT);
                });

            // Turns the async download into a blocking task, so the queue counts it as running
            // until the container is loaded or has failed.
            while (!downloadDone)
            {
                Thread.Sleep(100);
            }

            return true;
        }, onError);
        return true;
    }

    /// <summary>
    /// Downloads the zip into the parent of the target folder, unzips it, parses slides.json on a
    /// Future and upgrades it to the current data model. The container, or null on any failure, is
    /// passed to onSlideContainerLoaded. It returns whatever downloadZippedSlideContainerFile
    /// returns.
    /// </summary>
    private static bool downloadSlideJsonFromWeb(Project p, FileX targetProjectFolder, bool saveSlidesJson,
        Action<SlideContainer> onSlideContainerLoaded, Action<string> onWrongProjectVersion)
    {
        return p.downloadZippedSlideContainerFile(targetProjectFolder.parentDir, holoZipFile =>
        {
            var tempFolder =  targetProjectFolder;
            // When the JSON isn't to be kept, extraction goes into a "tempFolder" child so
            // slides.json can be deleted after parsing; otherwise the extracted file stays in the
            // target folder.
            if (!saveSlidesJson)
            {
                 tempFolder = targetProjectFolder.getChild("tempFolder", true).createDirIfNeeded();
            }
           
            
            var da = ZipHelper.unzipAsync(holoZipFile, tempFolder, fxx =>
            {
                // Checked after unzipping; a missing folder or slides.json yields null and skips
                // writing the project JSON.
                var slidesJsonFile = tempFolder.getChild("/slides.json", true);
                if (!tempFolder.exists || !slidesJsonFile.exists)
                {
                    Log.e("Holo Folder or slides.json not found!");
                    onSlideContainerLoaded?.Invoke(null);
                    return;
                }

                // The project record is written into the extraction folder before the slides are
                // parsed, so it exists even if parsing later fails.
                p.saveProjectToJson(tempFolder);
                try
                {
                    ProgressScreen.showProgress("loadSlideContainerFromFile..." + p.name, 0, true, null, 60000);

                    var f = new Future<SlideContainer>();

                    // Runs off the calling thread. A container with settings but an unsupported
                    // version triggers the version callback and returns null. Any other non-null
                    // container is upgraded and returned, and in temp mode slides.json is deleted
                    // first. A failed parse returns null.
                    f.setTask(() =>
                    {
                        var sc = slidesJsonFile.loadJsonFile<SlideContainer>();
                        if (sc != null && sc.settings != null && !sc.settings.hasSupportedVersionNumber())
                        {
                            onWrongProjectVersion(sc.settings.projectFormatVersion);
                        }
                        else if (sc != null)
                        {
                            sc.updateSCToLatestDatamodel();
                            if (!saveSlidesJson)
                            {
                                slidesJsonFile.delete();
                            }
                            return sc;
                        }

                        return null;
                    });
                    // Null results are passed on as null, so callers read null as failure whether
                    // parsing failed or the version was rejected.
                    f.OnSuccess(slideContainer =>
                    {
                        if (slideContainer != null)
                        {
                            onSlideContainerLoaded?.Invoke(slideContainer);
                        }
                        else
                        {
                            onSlideContainerLoaded?.Invoke(null);
                        }
                    });
                    // Exceptions thrown inside the task end up here and are also reported as null.
                    f.OnError(failedFuture => onSlideContainerLoaded?.Invoke(null));

                    // Runs after success or error, so the progress screen always reaches 100.
                    f.OnComplete(completedFuture =>
                    {
                        ProgressScreen.showProgress("loadSlideContainerFromFile..." + p.name, 100);
                    });

                    f.startTask();
                }
                catch (Exception e)
                {
                    Log.e("failed to download slides.json: " + e);
                    p.status = HoloStatus.IsNotFullyDownloaded;
                    if (!saveSlidesJson)
                    {
                        slidesJsonFile.delete();
                    }
                    onSlideContainerLoaded?.Invoke(null);
                }
            });
        });
    }

    /// <summary>
    /// Validates against the container cached by TourManager and the project folder, not against
    /// any container passed to the callers.
    /// </summary>
    public static bool validateOfflineAssets(this Project proj)
    {
        return HoloModelExtensions.validateAllSlidesToWorkOfflineV2(TourManager.getSlideContainer(proj), proj, proj.getProjectFolder(true));
    }

    /// <summary>
    /// Returns true when there are no floorplan slides. Otherwise it ANDs, for each floorplan,
    /// whether its file exists. The &amp;= inside ForEach visits every slide. Example: files
    /// present, missing, present gives true, false, false.
    /// </summary>
    public static bool validateFloorplanAssetsOnly(this SlideContainer sc, FileX projectFolder)
    {
        var valid = true;

        var floorplanSlides = sc.getFloorplanSlides();
        if (floorplanSlides.isNullOrEmpty())
        {
            return valid;
        }

        floorplanSlides.ForEach((fp) => {
            valid &= fp.floorplanDetails.getFloorplanToShow(projectFolder).isNotNullAndExists();
        });
        
        return valid;
    }

    /// <summary>
    /// Sets up progress, registers a slide nodes loader for format "2.5" containers, and downloads
    /// external slide node files. It then queues every asset of the passed container and, when the
    /// queue drains, validates and zips the folder. An empty slide list skips straight to the final
    /// step.
    /// </summary>
    [Obsolete("Only use this for HoloPlayer offline app")]
    public static void downloadFullAssetsProject(this Project p, SlideContainer slideContainer,
        FileX targetExtractFolder, TaskQueueV3<bool> downloadQueue, Action<Exception> onDownloadError,
        Action OnAssetsDownloaded = null)
    {
        setupDownloadProgressBroadcast(p, downloadQueue, "Downloading...");

        if (TourManager.getSlideContainer(p)?.settings?.projectFormatVersion == "2.5")
        {
            p.registerSlideNodesLoaderProvider(TourManager.getSlideContainer(p));
        }

        if (!TourManager.getSlideContainer(p).slides.isNullOrEmpty())
        {
            p.downloadExternalSlideNodes(downloadQueue, onDownloadError,
                () =>
                {
                    p.addDownloadTaskForAllAssets(slideContainer, targetExtractFolder,
                        downloadQueue, onDownloadError);
                    addFinalTaskForFullAssets(p, downloadQueue, onDownloadError, OnAssetsDownloaded);
                });
        }
        else
        {
            addFinalTaskForFullAssets(p, downloadQueue, onDownloadError, OnAssetsDownloaded);
        }
    }

    /// <summary>
    /// The final step runs once the queue is empty, or immediately if nothing was queued.
    /// </summary>
    private static void addFinalTaskForFullAssets(Project p, TaskQueueV3<bool> downloadQueue,
        Action<Exception> onDownloadError, Action OnAssetsDownloaded)
    {
        runWhenQueueDone(downloadQueue, () =>
        {
            validationTask(p, onDownloadError, OnAssetsDownloaded);
        });
    }

    // The queue calls back only when a task of it ends, so with no tasks the action runs at once.
    private static void runWhenQueueDone(TaskQueueV3<bool> queue, Action action)
    {
        if (queue.getTasksCount() == 0)
        {
            action();
        }
        else
        {
            // A single assignment, so a later call on the same queue replaces an earlier action
            // instead of adding to it.
            queue.OnFinishedLastTask = action;
        }
    }

    /// <summary>
    /// A valid folder sets the status to Synced and then zips the project folder into the default
    /// zip file with the ReadOnly attribute. The project path is switched to that zip before
    /// OnAssetsDownloaded runs. An invalid folder or a thrown exception is reported through
    /// onDownloadError instead.
    /// </summary>
    private static void validationTask(Project p, Action<Exception> onDownloadError, Action OnAssetsDownloaded)
    {
        try
        {
            var valid = p.validateOfflineAssets();
            if (valid)
            {
                p.setStatusToSynced(() =>
                {
                    var targetZipFile = p.getDefaultHoloZipProjectFile();
                    p.zipProjectFolder(targetZipFile, onDownloadError, targetZipFile1 =>
                    {
                        p.updateProjectPathV2(targetZipFile1);
                        OnAssetsDownloaded?.Invoke();
                    }, System.IO.FileAttributes.ReadOnly);
                });
            }
            else
            {
                onDownloadError?.Invoke(new Exception("Project isn't fully downloaded"));
            }
        }
        catch (Exception e)
        {
            onDownloadError?.Invoke(e);
            Log.e("failed validating offline assets: " + e);
        }
    }

    /// <summary>
    /// Same sequence as the full download, but it queues either floorplan assets only or the assets
    /// needed offline. The final task validates that same set: floorplans for layout-only, full
    /// offline validation otherwise.
    /// </summary>
    public static void downloadSelectedAssetsProject(this Project p, TaskQueueV3<bool> downloadQueue,
        Action<Exception> onDownloadError, bool downloadLayoutOnly = false, Action OnAssetsDownloaded = null)
    {
        setupDownloadProgressBroadcast(p, downloadQueue, "Downloading...");

        if (!TourManager.getSlideContainer(p).slides.isNullOrEmpty())
        {
            p.downloadExternalSlideNodes(downloadQueue, onDownloadError,
                () =>
                {
                    if (downloadLayoutOnly)
                    {
                        p.addDownloadTaskForLayoutOnly(
                            downloadQueue, onDownloadError);
                    }
                    else
                    {
                        p.addDownloadTaskNeededAssestsToWorkOffline(downloadQueue,
                            onDownloadError);
                    }

                    addFinalDownloadingTask(p, downloadQueue, OnAssetsDownloaded, downloadLayoutOnly, onDownloadError);
                });
        }
        else
        {
            addFinalDownloadingTask(p, downloadQueue, OnAssetsDownloaded, downloadLayoutOnly, onDownloadError);
        }
    }
    
    /// <summary>
    /// Fetches the remote record and updates stored rights when the remote project's descriptor
    /// file exists on disk. A download starts only when that descriptor file is missing or the
    /// local status needs a download; otherwise the call ends after the rights update. Server
    /// errors go through onDownloadErrorResponse.
    /// </summary>
    public static void syncProjectAndAssets(this Project holo, bool isDownloadLayoutOnlyEnabled)
    {
        holo.downloadRemoteHoloProject(response =>
        {
            var remoteProject = (Project) response.data;

            if (LoadProjectExtension.getProjectDescrJsonFile(remoteProject).isNotNullAndExists()
                && holo.currentUserRights != remoteProject.currentUserRights)
            {
                holo.currentUserRights = remoteProject.currentUserRights;
                holo.saveToJson();
            }

            if (!remoteProject.getProjectDescrJsonFile().isNotNullAndExists()
                || holo.isStatusNeedToDownload())
            {
                // Status steps through PendingDownload to Downloading. The remote object gets the
                // same status before it is used as a source for project values.
                holo.setStatus(HoloStatus.PendingDownload);
                holo.setStatus(HoloStatus.Downloading);
                remoteProject.status = holo.status;

                // Each sync gets its own queue on the shared download scheduler, registered in the
                // pool under this project.
                var downloadQueue = new TaskQueueV3<bool>(HoloUploadHelper.instance().getDownloadTaskScheduler());
                HoloUploadHelper.instance().addToDownloadQueuePool(holo, downloadQueue);

                // Clears the final action before aborting, so no queued final validation marks the
                // project Synced after a failure. It then logs and sets the error status with an
                // empty message.
                Action<Exception> onDownloadError = e =>
                {
                    downloadQueue.OnFinishedLastTask = null;
                    downloadQueue.AbortAndCancelAllTasks();
                    Log.e(e);
                    holo.setStatusToDownloadError(string.Empty);
                };

                // The slides JSON is fetched again when the file URL changed or no local slide
                // container file exists; otherwise the existing container is kept and only project
                // values are copied.
                if (holo.fileUrl != remoteProject.fileUrl || !holo.hasLocalSlideContainerFile())
                {
                    remoteProject.downloadNeededSlideJsonV2(remoteProject.getProjectFolder(true), downloadQueue, 
                        remoteslideContainer =>
                        {
                            if (remoteslideContainer != null)
                            {
                                // The cached container is cleared, project values are copied from
                                // the remote record, and only then is the new container installed.
                                holo.setSlideContainer(null);
                                holo.updateProjectValues(remoteProject);
                                holo.setSlideContainer(remoteslideContainer);
                                showDownloadFullProjectWarningIfNeeded(holo, isDownloadLayoutOnlyEnabled,
                                    (downloadLayoutOnly) =>
                                    {
                                        holo.downloadSelectedAssetsProject(downloadQueue, onDownloadError,
                                            downloadLayoutOnly);
                                    });
                            }
                        },
                        e =>
                        {
                            onDownloadError(e);
                        });
                }
                else
                {
                    holo.updateProjectValues(remoteProject);
                    showDownloadFullProjectWarningIfNeeded(holo, isDownloadLayoutOnlyEnabled,
                        (downloadLayoutOnly) =>
                        {
                            holo.downloadSelectedAssetsProject(downloadQueue, onDownloadError,
                                downloadLayoutOnly);
                        });
                }
            }
        }, (e, errorCode) => { onDownloadErrorResponse(holo, errorCode); });
    }

    /// <summary>
    /// Shows a choice dialog only when layout-only isn't already chosen and the hotspot sum exceeds
    /// the limit. The first option passes true, the second passes false. Example: 250 hotspots with
    /// false opens the dialog; 150 hotspots passes false at once; true always passes true without a
    /// dialog.
    /// </summary>
    public static void showDownloadFullProjectWarningIfNeeded(this Project holo, bool downloadLayoutOnly,
        Action<bool> onContinueClicked)
    {
        if (!downloadLayoutOnly && holo.getHotspotSum(TourManager.getSlideContainer(holo)) > LIMIT_TO_DOWNLOAD_FULL_PROJECT)
        {
            DialogBoxOverlayV2.showWithTwoOptions("Layout only download recommended",
                "This project contains many images, we recommend a layout only download." +
                "\n\nPlease note: Downloading full project will take up much of your storage space and might slow down your device",
                "Download layout only",
                () =>
                {
                    onContinueClicked?.Invoke(true);
                },
                "Download full project anyway",
                () =>
                {
                    onContinueClicked?.Invoke(false);
                });
        }
        else
        {
            onContinueClicked?.Invoke(downloadLayoutOnly);
        }
    }

    /// <summary>
    /// Layout-only means floorplan slides alone, loaded without thumbnails or marker images. The
    /// HashSet drops duplicate slides.
    /// </summary>
    private static bool addDownloadTaskForLayoutOnly(this Project p, TaskQueueV3<bool> downloadQueue,
        Action<Exception> onDownloadError)
    {
        var self = TourManager.getSlideContainer(p);
        var targetExtractFolder = p.getProjectFolder(true);
        var slides = new HashSet<Slide>();
        slides.AddRange(self.getFloorplanSlides());
        return createDownloadTasksForEachSlide(downloadQueue, onDownloadError, targetExtractFolder, slides, false);
    }

    /// <summary>
    /// Shows 0% at once. On each task start it switches to the main thread, reads the queue's
    /// percentage, and shows it cast to int on screen and rounded to two decimals in the broadcast.
    /// Example: 33.3333 shows 33 and broadcasts "Downloading...33.33%". It replaces any earlier
    /// newTaskStarted handler.
    /// </summary>
    public static void setupDownloadProgressBroadcast(Project holoProj, TaskQueueV3<bool> queue, string prefix,
        int offset = -1)
    {
        ProgressScreen.showProgress(holoProj.getProjectTaskName(), 0, false);
        queue.newTaskStarted = () =>
        {
            MainThread.InvokeAsync(() =>
            {
                var percentageOfTaskDone = queue.getPercentageOfTaskDone();
                ProgressScreen.showProgress(holoProj.getProjectTaskName(), (int) percentageOfTaskDone, false);
                EventBus.Broadcast("Update project status", holoProj,
                    prefix + Math.Round(percentageOfTaskDone, 2) + "%");
            });
        };
    }

    /// <summary>
    /// Same progress pattern as the download variant, but the text goes through
    /// ProjectStatusExtensions.updateStatus together with the slide container.
    /// </summary>
    public static void setupUploadProgressBroadcast(Project holoProj, SlideContainer slideContainer, TaskQueueV3<bool> queue,
        string prefix,
        int offset = -1)
    {
        ProgressScreen.showProgress(holoProj.getProjectTaskName(), 0, false);
        queue.newTaskStarted = () =>
        {
            MainThread.InvokeAsync(() =>
            {
                var percentageOfTaskDone = queue.getPercentageOfTaskDone();
                ProgressScreen.showProgress(holoProj.getProjectTaskName(), (int) percentageOfTaskDone, false);
                ProjectStatusExtensions.updateStatus(slideContainer, holoProj, null, prefix + Math.Round(percentageOfTaskDone, 2) + "%");
            });
        };
    }

    /// <summary>
    /// Builds the step that runs after the queue drains. It validates the set matching the download
    /// mode, shows 100%, and on success sets Synced, saving the base version only if the status
    /// save succeeded. Validation failures and exceptions both reach onDownloadError.
    /// </summary>
    private static void addFinalDownloadingTask(Project p, TaskQueueV3<bool> downloadQueue, Action OnAssetsDownloaded,
        bool downloadLayoutOnly, Action<Exception> onDownloadError)
    {
        Action finalTask = () =>
        {
            try
            {
                bool valid = false;
                if (downloadLayoutOnly)
                {
                	valid = TourManager.getSlideContainer(p).validateFloorplanAssetsOnly(p.getProjectFolder(true));
                }
                else
                {
                    valid = p.validateOfflineAssets();
                }
                
                ProgressScreen.showProgress(p.getProjectTaskName(), 100, false);
                if (!valid)
                {
                    Log.e("invalid offline assets! for p: " + p + ", downloadLayoutOnly:" + downloadLayoutOnly);
                }

                if (valid)
                {
                    // This state is only logged; the project is still moved to Synced.
                    if (p.status == HoloStatus.IsNotFullyDownloaded)
                    {
                        Log.e("offline assets is valid but status isNotFullyDownoaded, for proj: " + p);
                    }
                    p.setStatus(HoloStatus.Synced, null, saved =>
                    {
                        if (saved) p.saveBaseVersionIfNeeded();
                    });
                    // Called right after setStatus returns, without waiting for its save callback.
                    OnAssetsDownloaded?.Invoke();
                }
                else
                {
                    onDownloadError?.Invoke(new Exception("All offline assets are not fully downloaded"));
                }
            }
            catch (Exception e)
            {
                Log.e("failed validating offline assets for proj.: " + p + ",with exception: " + e);
                onDownloadError?.Invoke(new Exception("Project was not fully downloaded, caused by " + e));
            }
        };

        runWhenQueueDone(downloadQueue, finalTask);
    }

    /// <summary>
    /// Collects top-level slides plus the loaded children of slides with nodes into one HashSet, so
    /// shared children are queued once. It adds the project thumbnail and branding logo tasks, then
    /// per-slide tasks with all assets.
    /// </summary>
    private static bool addDownloadTaskForAllAssets(this Project proj, SlideContainer self, FileX targetExtractFolder,
        TaskQueueV3<bool> downloadQueue, Action<Exception> onDownloadErr)
    {
        var slides = new HashSet<Slide>();

        for (var i = 0; i < self.slides.Count; i++)
        {
            var s = self.slides[i];
            var sn = s.slideNodesV2;
            slides.Add(s);
            if (s.hasSlideNodes())
            {
                s.collectAllLoadedChildren(slides);
            }
        }

        if (!proj.thumbnailUrl.isNullOrEmpty())
        {
            proj.createDownloadTaskForThumbnail(downloadQueue, targetExtractFolder, onDownloadErr);
        }

        if (self.premium != null && self.premium.branding != null &&
            !self.premium.branding.brandingLogoUrl.isNullOrEmpty())
        {
            // The branding file is keyed by the first slide's id, or 0 when there are no slides;
            // it is cast to int when the path is built.
            long slideId = 0;
            if (!self.slides.isNullOrEmpty())
            {
                slideId = self.slides[0].sId;
            }

            createDownloadTaskForBrandingLogo(downloadQueue, self.premium.branding, slideId,
                onDownloadErr, targetExtractFolder, self.premium.branding.brandingLogoUrl);
        }

        return createDownloadTasksForEachSlide(downloadQueue, onDownloadErr, targetExtractFolder, slides, true);
    }

    /// <summary>
    /// Passes null as the queue's error handler, so a failed logo is reported only through
    /// onDownloadErr while the task still returns true and the queue continues.
    /// </summary>
    private static void createDownloadTaskForBrandingLogo(TaskQueueV3<bool> downloadQueue, Branding branding,
        long slideId, Action<Exception> onDownloadErr, FileX targetExtractFolder, string url)
    {
        downloadQueue.addTask(() =>
        {
            var downloadDone = false;

            LoadProjectExtension.getBrandingFile(branding, (int) slideId, targetExtractFolder).downloadFileAsync(url, true,
                downloadedBranding =>
                {
                    if (!downloadedBranding.isNotNullAndExists())
                    {
                        onDownloadErr?.Invoke(new Exception("failed downloading branding logo"));
                    }

                    downloadDone = true;
                });

            while (!downloadDone)
            {
                Thread.Sleep(10);
            }

            return true;
        }, null);
    }

    /// <summary>
    /// The thumbnail is stored in the extract folder under a name from aEx_GetSHA1Hash of its URL,
    /// so the same URL always maps to the same file.
    /// </summary>
    private static void createDownloadTaskForThumbnail(this Project proj, TaskQueueV3<bool> downloadQueue,
        FileX targetExtractFolder, Action<Exception> onDownloadErr)
    {
        downloadQueue.addTask(() =>
        {
            var downloadDone = false;
            var json = targetExtractFolder.getChild(proj.thumbnailUrl.aEx_GetSHA1Hash());
            json.downloadFileAsync(proj.thumbnailUrl, true,
                downloadedThumbnailFile =>
                {
                    if (!downloadedThumbnailFile.isNotNullAndExists())
                    {
                        onDownloadErr?.Invoke(new Exception("failed downloading project thumbnail"));
                    }

                    downloadDone = true;
                });

            // Blocks the worker in 10 ms steps until the download callback fires, whether it
            // succeeded or failed.
            while (!downloadDone)
            {
                Thread.Sleep(10);
            }

            return true;
        }, null);
    }

    /// <summary>
    /// Same hashed-name pattern for a MarkerV3 thumbnail; the caller queues it only when the URL is
    /// non-empty.
    /// </summary>
    private static void createDownloadThumbnailTask(this MarkerV3 markerV3, TaskQueueV3<bool> downloadQueue,
        FileX targetExtractFolder, Action<Exception> onDownloadErr)
    {
        downloadQueue.addTask(() =>
        {
            var downloadDone = false;
            var json = targetExtractFolder.getChild(markerV3.thumbnail.aEx_GetSHA1Hash());
            json.downloadFileAsync(markerV3.thumbnail, true,
                downloadedThumbnailFile =>
                {
                    if (!downloadedThumbnailFile.isNotNullAndExists())
                    {
                        onDownloadErr?.Invoke(new Exception("failed downloading markerV3 thumbnail"));
                    }

                    downloadDone = true;
                });

            while (!downloadDone)
            {
                Thread.Sleep(10);
            }

            return true;
        }, null);
    }

    /// <summary>
    /// MarkerV2 counterpart of the task above, with its own error message.
    /// </summary>
    private static void createDownloadThumbnailTask(this MarkerV2 markerV2, TaskQueueV3<bool> downloadQueue,
        FileX targetExtractFolder, Action<Exception> onDownloadErr)
    {
        downloadQueue.addTask(() =>
        {
            var downloadDone = false;
            var json = targetExtractFolder.getChild(markerV2.thumbnail.aEx_GetSHA1Hash());
            json.downloadFileAsync(markerV2.thumbnail, true,
                downloadedThumbnailFile =>
                {
                    if (!downloadedThumbnailFile.isNotNullAndExists())
                    {
                        onDownloadErr?.Invoke(new Exception("failed downloading markerV2 thumbnail"));
                    }

                    downloadDone = true;
                });

            while (!downloadDone)
            {
                Thread.Sleep(10);
            }

            return true;
        }, null);
    }

    /// <summary>
    /// Nothing is queued when the slide has no thumbnail URL; the target file comes from
    /// getThumbnailFile with the slide id and URL.
    /// </summary>
    private static void downloadThumbnailIfNeeded(this Slide slide, TaskQueueV3<bool> downloadQueue,
        FileX targetExtractFolder, Action<Exception> onDownloadErr)
    {
        if (slide.thumbnailUrl.isNullOrEmpty())
        {
            return;
        }

        downloadQueue.addTask(() =>
        {
            var downloadDone = false;

            slide.getThumbnailFile(targetExtractFolder, slide.sId, slide.thumbnailUrl)
                .downloadFileAsync(slide.thumbnailUrl, true,
                    downloadedSlideThumbnail =>
                    {
                        if (!downloadedSlideThumbnail.isNotNullAndExists())
                        {
                            onDownloadErr?.Invoke(new Exception("failed downloading slide thumbnail"));
                        }

                        downloadDone = true;
                    });

            while (!downloadDone)
            {
                Thread.Sleep(10);
            }

            return true;
        }, null);
    }

    /// <summary>
    /// Slide tasks are added inside the getSlideContainerAsync callback, after the container is
    /// available. The method returns true whatever that callback does.
    /// </summary>
    private static bool addDownloadTaskNeededAssestsToWorkOffline(this Project proj,
        TaskQueueV3<bool> downloadQueue, Action<Exception> onDownloadErr)
    {
        TourManager.getSlideContainerAsync(proj,
            self =>
            {
                var targetExtractFolder = proj.getProjectFolder(true);
                var slideList = self.getSlidesNeededToWorkOffline(proj);

                createDownloadTasksForEachSlide(downloadQueue, onDownloadErr, targetExtractFolder, slideList, false);
            });

        return true;
    }

    /// <summary>
    /// Returns false for a null or empty set without queuing anything. All slides share one
    /// HoloConfig bound to the queue. With downloadAllAssets, the slide and marker thumbnails are
    /// queued before each slide's content. Example: loadSlideV2 results true, false, true give
    /// false, but all three slides are still processed.
    /// </summary>
    public static bool createDownloadTasksForEachSlide(TaskQueueV3<bool> downloadQueue,
        Action<Exception> onDownloadErr,
        FileX targetExtractFolder, HashSet<Slide> slideList, bool downloadAllAssets)
    {
        if (slideList.isNullOrEmpty())
        {
            return false;
        }

        var holoConfig = new HoloConfig(null, downloadQueue);

        var tasksContinue = true;
        foreach (var s in slideList)
        {
            if (downloadAllAssets)
            {
                s.downloadThumbnailIfNeeded(downloadQueue, targetExtractFolder, onDownloadErr);
                if (s.markerV3 != null && !s.markerV3.thumbnail.isNullOrEmpty())
                {
                    s.markerV3.createDownloadThumbnailTask(downloadQueue, targetExtractFolder, onDownloadErr);
                }

                if (s.markerV2 != null && !s.markerV2.thumbnail.isNullOrEmpty())
                {
                    s.markerV2.createDownloadThumbnailTask(downloadQueue, targetExtractFolder, onDownloadErr);
                }
            }
            tasksContinue &= s.loadSlideV2(holoConfig, targetExtractFolder, onDownloadErr, null);
        }

        return tasksContinue;
    }

    /// <summary>
    /// Downloads the marker's origin image under a name from aEx_GetSHA1Hash of its URL, using the
    /// same blocking pattern as the thumbnail tasks.
    /// </summary>
    private static void createDownloadOrigImgFileTask(this MarkerV3 markerV3, TaskQueueV3<bool> downloadQueue,
        FileX targetExtractFolder, Action<Exception> onDownloadErr)
    {
        downloadQueue.addTask(() =>
        {
            var downloadDone = false;
            var origImgFilePath = targetExtractFolder.getChild(markerV3.originImageUrl.aEx_GetSHA1Hash());

            origImgFilePath.downloadFileAsync(markerV3.originImageUrl, true,
                downloadedOriginalImgFile =>
                {
                    if (!downloadedOriginalImgFile.isNotNullAndExists())
                    {
                        onDownloadErr?.Invoke(new Exception("failed downloading original img file"));
                    }

                    downloadDone = true;
                });

            while (!downloadDone)
            {
                {
                    Thread.Sleep(10);
                }
            }

            return true;
        }, null);
    }

    /// <summary>
    /// Unzips into a "tempFolder" child and keeps the extracted slides.json there. The raw
    /// container is written to targetFolder/slides.json only if that file isn't present yet.
    /// OnSuccess receives the container in both branches.
    /// </summary>
    public static void downloadNeededSlideJsonV2(this Project project,
        FileX targetFolder,
        TaskQueueV3<bool> downloadQueue, Action<SlideContainer> OnSuccess,
        Action<Exception> onError)
    {
        var tempFolder = targetFolder.getChild("tempFolder");
        addDownloadSlideJsonTask(project, tempFolder, true,
            downloadQueue, sc =>
            {
                var cachedSlideContainerFile = targetFolder.getChild("slides.json", true);
                if (!cachedSlideContainerFile.isNotNullAndExists())
                {
                    ProgressScreen.showProgress("save slideContainer to file", 0);
                    sc.saveRawSlideContainerIntoJsonFile(cachedSlideContainerFile);
                    ProgressScreen.showProgress("save slideContainer to file", 100);

                    OnSuccess?.Invoke(sc);
                }
                else
                {
                    OnSuccess?.Invoke(sc);
                }
            }, onError);
    }

    /// <summary>
    /// Sets up progress first, then queues three installer downloads, each to a fixed file name in
    /// the target folder.
    /// </summary>
    public static void createDownloadTaskForInstallers(TaskQueueV3<bool> downloadQueue, Project holoProj,
        Action<Exception> onDownloadErr, FileX targetExtractFolder)
    {
        setupDownloadProgressBroadcast(holoProj, downloadQueue, "Downloading...");

        createInstallerDownloadTask(downloadQueue,
            targetExtractFolder.getChild("HoloViewer_InstallerWin64.exe", true),
            Constants.holoViewerWin64InstallerUrl,
            onDownloadErr);

        createInstallerDownloadTask(downloadQueue,
            targetExtractFolder.getChild("HoloViewer_InstallerWin32.exe", true),
            Constants.holoViewerWin32InstallerUrl,
            onDownloadErr);

        createInstallerDownloadTask(downloadQueue,
            targetExtractFolder.getChild("HoloViewer_InstallerMac.dmg", true),
            Constants.holoViewerMacOSInstallerUrl,
            onDownloadErr);
    }

    /// <summary>
    /// The second parameter is used as the URL for whichever installer is passed in. Unlike the
    /// asset tasks, onDownloadErr is also given to the queue as its error handler.
    /// </summary>
    private static void createInstallerDownloadTask(TaskQueueV3<bool> downloadQueue, FileX targetFile,
        string holoViewerWin64InstallerUrl,
        Action<Exception> onDownloadErr)
    {
        downloadQueue.addTask(() =>
        {
            var downloadDone = false;

            targetFile.downloadFileAsync(holoViewerWin64InstallerUrl, true,
                downloadedFile =>
                {
                    if (!downloadedFile.isNotNullAndExists())
                    {
                        onDownloadErr?.Invoke(new Exception("failed downloading installer"));
                    }

                    downloadDone = true;
                });

            while (!downloadDone)
            {
                Thread.Sleep(100);
            }

            return true;
        }, onDownloadErr);
    }
    /** downloads the slide nodes files of the sheets (format 2.5) into the project folder, where the SlideNodesLoader reads them */
    private static void downloadExternalSlideNodes(this Project p, TaskQueueV3<bool> downloadQueue,
        Action<Exception> onDownloadError, Action onDone)
    {
        FileX projectFolder = LoadProjectExtension.getProjectFolder(p);
        // Keeps every queued node task so the completion step can wait for all of them; null
        // slides and slides without a nodes URL are skipped.
        var tasks = new List<System.Threading.Tasks.Task<bool>>();
        foreach (var s in TourManager.getSlideContainer(p).slides)
        {
            if (s == null || s.slideNodesUrl.isNullOrEmpty()) { continue; }
            tasks.Add(downloadQueue.addTask(() =>
            {
                FileX downloaded = null;
                var downloadDone = false;
                s.getExtractedSlideNodesFile(projectFolder).downloadFileAsync(s.slideNodesUrl, false,
                    file => { downloaded = file; downloadDone = true; });
                while (!downloadDone)
                {
                    Thread.Sleep(100);
                }
                // A missing file throws inside the task, so the failure reaches onDownloadError
                // through the queue rather than a direct call.
                if (!downloaded.isNotNullAndExists())
                {
                    throw new Exception("slide nodes of " + s + " not downloaded from " + s.slideNodesUrl);
                }
                return true;
            }, onDownloadError));
        }
        // With no node files, onDone runs on this thread, so asset tasks are queued immediately.
        if (tasks.Count == 0)
        {
            onDone.InvokeIfNotNull();
            return;
        }
        // onDone runs only after every node task has finished, so the asset tasks added inside it
        // come after the node files are on disk.
        downloadQueue.addTaskWhenAllTasksDone(tasks, () =>
        {
            onDone.InvokeIfNotNull();
            return true;
        }, onDownloadError);
    }
}
