/*
 * Moves the assets referenced by a slide container to a fixed upload server and then publishes the
 * project there. downloadAndReplaceAssetsUsingQueue walks the elements and queues one download per
 * non-empty asset URL on one task queue. Each finished download queues an upload on a second
 * queue, and a successful upload rewrites that element's URL field in place. Queue tasks block
 * their own thread, polling a flag with Thread.Sleep, until the callback-based download or upload
 * reports back. uploadProjectToEUServer runs afterwards: it builds and uploads the project zip,
 * fills the project metadata and creates the project record on the server.
 */
using System;
using System.Threading;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UnityEngine.Events;

namespace UcHoloplayer.UcProjectServerMigration {
    public static class ProjectServerMigrationHelperEU {
        /// <summary>
        /// Returns as soon as the walk has queued its tasks. onDone fires later, only after the
        /// download queue has run its last task and the upload queue has then finished too.
        /// </summary>
        public static void downloadAndReplaceAssetsUsingQueue(SlideContainer slideContainer, FileX targetFolder, Action onDone) {
            var queue = new TaskQueueV3<bool>(3);
            var downloadQueue = new TaskQueueV3<bool>(5);
            // The visitor handles Floorplan, Slide, MarkerV3, SlicePack and Node elements. Other
            // element types reach the final return untouched, and empty URL fields are never
            // queued.
            VisitorSlideContainerWalker.visit(slideContainer, (elem) => {
                var floorplan = elem as Floorplan;
                if (floorplan != null) {
                    // Floorplans use their own download call instead of addDowloadAndUploadTask
                    // but follow the same pattern: the download task waits until its callback has
                    // queued the matching upload, then ends.
                    downloadQueue.addTask(() => {
                        var downloadDone = false;
                        LoadProjectExtension.downloadFloorplan(floorplan, targetFolder, downloadedFloorplan => {
                            // The URL is cleared while the upload is pending. It is restored from
                            // originalUrl if the upload errors or returns an empty URL, so the
                            // floorplan ends with either the new URL or the old one.
                            var originalUrl = floorplan.url;
                            floorplan.url = string.Empty;

                            queue.addTask(() => {
                                var uploadDone = false;
                                uploadWrapper(downloadedFloorplan, (uploadUrl, md5hash) => {
                                    floorplan.url = uploadUrl.isNullOrEmpty() ? originalUrl : uploadUrl;
                                    uploadDone = true;
                                }, err => {
                                    Log.e(err);
                                    floorplan.url = originalUrl;
                                    uploadDone = true;
                                });

                                // Polling keeps this queue task running until a callback sets
                                // uploadDone, so the upload queue counts the upload as busy for
                                // its whole length.
                                while (!uploadDone) {
                                    Thread.Sleep(100);
                                }
                                return true;
                            });
                            downloadDone = true;
                        });
                        // downloadDone is set only after queue.addTask, so by the time a download
                        // task ends, its upload is already in the upload queue.
                        while (!downloadDone) {
                            Thread.Sleep(100);
                        }
                        return true;
                    });
                }
                var slide = elem as Slide;
                if (slide != null) {

                    if (!slide.thumbnailUrl.isNullOrEmpty()) {
                        addDowloadAndUploadTask(targetFolder, queue, downloadQueue, slide.thumbnailUrl, uploadUrl => {
                            slide.thumbnailUrl = uploadUrl;
                        });
                    }
                    return true;
                }
                var markerV3 = elem as MarkerV3;
                if (markerV3 != null) {
                    if (!markerV3.thumbnail.isNullOrEmpty()) {
                        addDowloadAndUploadTask(targetFolder, queue, downloadQueue, markerV3.thumbnail, uploadUrl => {
                            markerV3.thumbnail = uploadUrl;
                        });
                    }
                    if (!markerV3.originImageUrl.isNullOrEmpty()) {
                        addDowloadAndUploadTask(targetFolder, queue, downloadQueue, markerV3.originImageUrl, uploadUrl => {
                            markerV3.originImageUrl = uploadUrl;
                        });
                    }

                    return true;
                }
                var slicePack = elem as SlicePack;
                if (slicePack != null) {

                    // Slice sources bypass the download queue: each index gets one task on the
                    // upload queue that downloads and then uploads. The index is passed to
                    // addDownloadAndUploadSliceTask as a parameter, so every task keeps its own
                    // copy. A lambda capturing the loop variable i directly would read it when it
                    // runs, after the loop has ended.
                    if (!slicePack.sources.isNullOrEmpty()) {
                        for (var i = 0; i < slicePack.sources.Count; i++) {
                            queue.addTask(addDownloadAndUploadSliceTask(slicePack, i, targetFolder));
                        }
                    }
                    return true;
                }
                var node = elem as Node;
                if (node != null) {
                    if (!node.fileUrl.isNullOrEmpty()) {
                        addDowloadAndUploadTask(targetFolder, queue, downloadQueue, node.fileUrl, uploadUrl => {
                            node.fileUrl = uploadUrl;
                        });
                    }
                    // The four command fields are checked and queued independently; a null command
                    // or command.value skips all four.
                    if (node.command != null && node.command.value != null && !node.command.value.urlToFile.isNullOrEmpty()) {
                        addDowloadAndUploadTask(targetFolder, queue, downloadQueue, node.command.value.urlToFile, uploadUrl => {
                            node.command.value.urlToFile = uploadUrl;
                        });
                    }
                    if (node.command != null && node.command.value != null && !node.command.value.urlToAudio.isNullOrEmpty()) {
                        addDowloadAndUploadTask(targetFolder, queue, downloadQueue, node.command.value.urlToAudio, uploadUrl => {
                            node.command.value.urlToAudio = uploadUrl;
                        });
                    }
                    if (node.command != null && node.command.value != null && !node.command.value.url.isNullOrEmpty()) {
                        addDowloadAndUploadTask(targetFolder, queue, downloadQueue, node.command.value.url, uploadUrl => {
                            node.command.value.url = uploadUrl;
                        });
                    }
                    if (node.command != null && node.command.value != null && !node.command.value.snapshotUrl.isNullOrEmpty()) {
                        addDowloadAndUploadTask(targetFolder, queue, downloadQueue, node.command.value.snapshotUrl, uploadUrl => {
                            node.command.value.snapshotUrl = uploadUrl;
                        });
                    }

                    return true;
                }
                return true;
            }, true);
            // The hook is attached after the walk has queued every download. When the last
            // download task ends, every upload it produced is already queued, so only then is the
            // upload queue's completion tied to onDone.
            downloadQueue.OnFinishedLastTask = () => {
                Log.e("DONE download queue, starting upload queue");
                queue.OnFinishedLastTask = () => {
                    Log.e("##DONE##");
                    onDone.InvokeIfNotNull();
                };
                queue.addTask(() => true); // the uploads may have ended already, and the queue only calls back when a task ends
            };
        }
        /// <summary>
        /// Builds a task that downloads source i into a hashed temp file and uploads it. On a
        /// non-empty upload URL it replaces slicePack.sources[i]; on an empty URL or an upload
        /// error the original source stays. The task blocks until the upload callback or the error
        /// handler has run.
        /// </summary>
        private static Func<bool> addDownloadAndUploadSliceTask(SlicePack slicePack, int i, FileX targetFolder) {
            return () => {
                var uploadDone = false;
                var tempFile = getTempName(slicePack.sources[i], targetFolder);
                LoadProjectExtension.downloadFileAsync(tempFile, slicePack.sources[i], false, downloadedFile => {
                    uploadWrapper(downloadedFile, (uploadedUrl, err) => {
                        if (!uploadedUrl.isNullOrEmpty()) {
                            slicePack.sources[i] = uploadedUrl;
                        }
                        uploadDone = true;
                    }, err => {
                        Log.e(err);
                        uploadDone = true;
                    });
                });
                while (!uploadDone) {
                    Thread.Sleep(100);
                }
                return true;
            };
        }
        /// <summary>
        /// Three stages chain through callbacks. createHoloFileAfterUploadOfAllAssets yields the
        /// zip, uploadHoloZip uploads it and fills project fields, and uploadHoloProject creates
        /// the server record. If the zip file does not exist nothing more happens, and upload
        /// errors are only logged.
        /// </summary>
        internal static void uploadProjectToEUServer(Project project, FileX targetFolder) {
            // 1. download or create zip
            project._jwSlideContainer.createHoloFileAfterUploadOfAllAssets(targetFolder, holoFile => {
                if (holoFile.isNotNullAndExists()) {
                    // 2. upload zip
                    project.uploadHoloZip(holoFile, project._jwSlideContainer, () => {
                        // 3. create project
                  		HoloUploadLogicV2.uploadHoloProject(project, resp => {

                            // A response whose currentUserRights is null gets the local project's
                            // rights, so the server project handed to updateProjectValues below
                            // carries them.
                            if (resp != null && resp.data != null && resp.data.currentUserRights == null) {

                                Log.e("server response: project.currentUserRights is empty ");
                                resp.data.currentUserRights = project.currentUserRights;
                            }

                            // Only a "success" status adopts the server project. Its id replaces
                            // the local id, the values and JSON are refreshed, and then the local
                            // folder and the project's web page, built from the new id, are
                            // opened.
                            if (resp != null && "success".Equals(resp.status)) {
                                var serverProject = resp.data;
                                //set the projectId
                                project.id = serverProject.id;
                                project.updateProjectValues(serverProject);
                                project.updateJson();
                                project._jwSlideContainer.updateStatus(project);
                                targetFolder.openInExternalApp();
                                ShareHelper.openUrl("https://eu-projects.example/app/?p=" + project.id);
                            }
                        }); 
                    }, err => {
                        Log.e(err);
                    });
                }
            });
        }
        /// <summary>
        /// Runs its preparation only after the zip upload has succeeded. Most fields are filled
        /// only when empty, but fileUrl, both size fields and paid are always overwritten.
        /// </summary>
        static void uploadHoloZip(this Project p, FileX holoFile, SlideContainer slideContainer, UnityAction onHoloPreparedForUpload, UnityAction<string> callbackErr) {
            // 2. create and upload the project.zip
            HoloRestHelper.uploadFileV2(holoFile, "application/zip", (uploadUrl, md5hash) => {
                // 3. create new project
                // 3.1 fill project data
                var userId = UserManager.Instance.loggedInUser.userId;
                // creatorId is filled first, so an empty originalCreatorId falls back to the
                // logged-in user through it. Example: with both fields empty and user id u1, both
                // end up as u1.
                if (p.creatorId.isNullOrEmpty()) {
                    p.creatorId = userId;
                }
                if (p.originalCreatorId.isNullOrEmpty()) {
                    p.originalCreatorId = p.creatorId;
                }
                // Takes the first slide's thumbnail, so slideContainer must hold at least one
                // slide when the project has no thumbnail.
                if (p.thumbnailUrl.isNullOrEmpty()) {
                    p.thumbnailUrl = slideContainer.slides[0].thumbnailUrl;
                }
                p.fileUrl = uploadUrl;
                p.totalSize = holoFile.sizeInBytes;
                p.projectZipSize = (long)p.totalSize;
                p.paid = p.calcIfProjectsNeedToBePaidProject(slideContainer);
                // Empty tag lists get the two default tags; existing tags are kept unchanged.
                if (p.tags.isNullOrEmpty()) {
                    p.tags = new System.Collections.Generic.List<string>() { "tour", "jobwalk" };
                }
                onHoloPreparedForUpload();
                
            }, callbackErr);
        }
        /// <summary>
        /// Same two-stage pattern as the floorplan branch, but the field is not cleared beforehand.
        /// onUploaded runs only with a non-empty upload URL, so a failed or empty upload leaves the
        /// original URL in place.
        /// </summary>
        static void addDowloadAndUploadTask(FileX targetFolder, TaskQueueV3<bool> queue, TaskQueueV3<bool> downloadQueue, string downloadUrl, Action<string> onUploaded) {
            downloadQueue.addTask(() => {
                var tempFile = getTempName(downloadUrl, targetFolder);
                var downloadDone = false;
                LoadProjectExtension.downloadFileAsync(tempFile, downloadUrl, false, downloadedFile => {
                    queue.addTask(() => {
                        var uploadDone = false;
                        uploadWrapper(downloadedFile, (uploadUrl, md5hash) => {

                            if (uploadUrl.isNullOrEmpty()) {
                                Log.e("failed uploading " + downloadedFile);
                                uploadDone = true;
                                return;
                            }
                            onUploaded.InvokeIfNotNull(uploadUrl);
                            uploadDone = true;
                        }, err => {
                            Log.e(err);
                            uploadDone = true;
                        });

                        while (!uploadDone) {
                            Thread.Sleep(100);
                        }
                        return true;
                    });
                    downloadDone = true;
                });
                while (!downloadDone) {
                    Thread.Sleep(100);
                }
                return true;
            });
        }
        /// <summary>
        /// Names the download target after the SHA-1 hash of the URL, so the same URL always maps
        /// to the same file inside targetFolder.
        /// </summary>
        static FileX getTempName(string thumbnailUrl, FileX targetFolder) {
            return targetFolder.getChild(thumbnailUrl.aEx_GetSHA1Hash(), true);
        }
        /// <summary>
        /// Adapts HoloRestHelper.FileUpload to an (uploadUrl, md5hash) callback aimed at a fixed
        /// server. A null ServerAsset becomes (null, null), which every caller in this class treats
        /// as a failed upload. The upload runs as a coroutine started through MainThread while the
        /// calling queue task keeps polling its flag.
        /// </summary>
        static void uploadWrapper(FileX fileToUpload, UnityAction<string, string> callback, UnityAction<string> callbackErr) {
            var url = "https://api.eu-projects.example";
            UnityAction<HoloUpload.ServerAsset> cbAssets = (assets => {
                if (assets != null) {
                    callback.Invoke(assets.uploadUrl, assets.md5hash);
                } else {
                    callback.Invoke(null, null);
                }
            });
            MainThread.startCoroutine(HoloRestHelper.FileUpload(fileToUpload, cbAssets, callbackErr, secureUrl: url));
        }
    }
}
