/*
 * Builds the GameObject hierarchy for a slide's 360° photo and fetches the image files it needs. A
 * slide is routed by marker kind: V1 fields load one image, V2 markers yield nothing, sliced-cube
 * V3 markers go to CubeMapFactory, and other V3 markers build a sphere wrapper. That wrapper first
 * shows a low-resolution child while the first slice pack's high-resolution slices download
 * through the config's TaskQueueV3, and the slice objects then replace it. With config.show false
 * no objects are built; the V1 and V3 paths only fetch or queue the files that are missing. Scene
 * changes are deferred through MonoCommandFactory and MainThread, and callbacks re-check the
 * wrappers because they may be destroyed in the meantime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UcHoloplayer.DataModel;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UcHoloplayer.Photosphere;
using Debug = UnityEngine.Debug;

namespace CaldaDor.Photosphere
{
    public static class PhotosphereFactory
    {
        /// <summary>
        /// Scale applied to a shown root object; callers negate the X component, which mirrors the
        /// object on that axis.
        /// </summary>
        private const float SPHERE_SIZE = 200f;

        /// <summary>
        /// Name given to the child that holds the HD slice objects under a V3 sphere wrapper.
        /// </summary>
        public static string HDSliceWrapperGOName = "HDSliceWrapper";
        /// <summary>
        /// Name of the child that holds the single low-res sphere; loadSphereV3AsyncV2 writes the
        /// same text as a literal.
        /// </summary>
        public static string LowSliceWrapperGOName = "LowResWrapper";

        /// <summary>
        /// Picks the loader in a fixed order: markerV2 first, then markerV3 (cube or sphere,
        /// decided by its type string), and otherwise the slide's own V1 fields. Returns null for
        /// V2 markers, and for V1 and V3 spheres when config.show is false. Loading continues
        /// asynchronously after the return, so children appear on the returned object later.
        /// </summary>
        public static GameObject newPhotosphere(Slide slide, HoloConfig config, FileX extractTo, Action<Exception> onError)
        {
            GameObject go;
            if (slide.markerV2 != null)
            {
                go = loadSphereV2(slide.markerV2, config, extractTo);
            }
            else if (slide.markerV3 != null)
            {
                if ("TYPE_SLICED_CUBE".Equals(slide.markerV3.type))
                {
                    go = CubeMapFactory.loadCubeMapAsync(slide.markerV3, config, extractTo, onError);
                }
                else
                {
                    go = loadSphereV3AsyncV2(slide.markerV3, config, extractTo, onError);
                }
            }
            else
            {
                go = loadSphereV1(slide, config, extractTo);
            }

            // Only a shown object is placed: centred, unrotated and scaled by SPHERE_SIZE with X
            // negated, giving a scale of (-200, 200, 200).
            if (config.show && go != null)
            {
                go.transform.localScale = new Vector3(-SPHERE_SIZE, SPHERE_SIZE, SPHERE_SIZE);
                go.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                go.transform.localPosition = new Vector3(0, 0, 0);
            }

            return go;
        }

        /// <summary>
        /// Runs the same routing and placement as newPhotosphere. With config.show false the
        /// loaders build nothing and only fetch or queue missing files, so the call then acts as a
        /// prefetch.
        /// </summary>
        public static GameObject addToDownloadQueueIfNeeded(Slide slide, HoloConfig config, FileX extractTo, Action<Exception> onError)
        {
            GameObject go;
            if (slide.markerV2 != null)
            {
                go = loadSphereV2(slide.markerV2, config, extractTo);
            }
            else if (slide.markerV3 != null)
            {
                if ("TYPE_SLICED_CUBE".Equals(slide.markerV3.type))
                {
                    go = CubeMapFactory.loadCubeMapAsync(slide.markerV3, config, extractTo, onError);
                }
                else
                {
                    go = loadSphereV3AsyncV2(slide.markerV3, config, extractTo, onError);
                }
            }
            else
            {
                go = loadSphereV1(slide, config, extractTo);
            }

            if (config.show && go != null)
            {
                go.transform.localScale = new Vector3(-SPHERE_SIZE, SPHERE_SIZE, SPHERE_SIZE);
                go.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                go.transform.localPosition = new Vector3(0, 0, 0);
            }

            return go;
        }

        private static GameObject loadSphereV1(Slide scene, HoloConfig config, FileX extractTo)
        {
            // With show off there is no wrapper; the callback below returns before using it, but
            // the file is still fetched.
            GameObject wrapper = config.show
                ? new GameObject("SphereV1Wrapper")
                : null;

            loadSphereV1(scene, extractTo, sphereFile =>
            {
                if (!config.show)
                {
                    return;
                }

                // The sphere is attached as a child instead of being returned because it may
                // arrive after a download finishes, which is after the wrapper has already been
                // returned.
                var go = new Photosphere().createPhotosphere("Sphere for " + scene.slideName, 4, 1f, sphereFile);
                if (go != null)
                {
                    wrapper.aEx_addChild(go);
                }
            });

            return wrapper;
        }

        /// <summary>
        /// Resolves the V1 image and passes it to the callback. A markerUrl is cached under
        /// extractTo by origFile and downloaded only if that file is absent; otherwise the local
        /// marker file is used. With neither, an error is logged and the callback never runs.
        /// </summary>
        private static void loadSphereV1(Slide scene, FileX extractTo, Action<FileX> sphereFileReady)
        {
            if (!string.IsNullOrEmpty(scene.markerUrl))
            {
                var localSphereFile = extractTo.getChild(scene.origFile);

                if (!localSphereFile.exists)
                {
                    var downloader = new UcHttp.Downloader();
                    string completeUrl = scene.markerUrl.getCompleteUrl();
                    downloader.downloadAndStoreFileAsync(completeUrl, localSphereFile, sphereFileReady);
                }
                else
                {
                    sphereFileReady(localSphereFile);
                }
            }
            else if (scene.marker != null)
            {
                sphereFileReady(extractTo.getChild(scene.marker, warnIfNotExists: true));
            }
            else
            {
                Log.e("Missing 360 marker in slide " + scene);
            }
        }

        /// <summary>
        /// Logs an error and always returns null, which newPhotosphere passes on for V2 slides.
        /// </summary>
        [Obsolete("MarkerV2 not supported anymore")]
        private static GameObject loadSphereV2(MarkerV2 markerV2, HoloConfig config, FileX extractTo)
        {
            Log.e("loadSphereV2 (markerV2) not supported anymore");
            return null;
        }

        /**
         * has loading spinner if markerUrl needs to be downloaded
         */
        private static GameObject loadSphereV3Async(MarkerV3 markerV3, HoloConfig config, FileX extractTo, Action<Exception> onError)
        {
            // Variant of the V3 sphere loader that fetches HD slices with downloadSlices instead
            // of the task queue. If there are no slices, or pack 0 has no sources, the last
            // locally stored upload photo is shown directly.
            if (markerV3.slices.isNullOrEmpty() || markerV3.slices[0].sources.isNullOrEmpty())
            {
                if (!markerV3.local360PhotosToUpload.isNullOrEmpty())
                {
                    if (config.show)
                    {
                        var go = new Photosphere().createPhotosphere(markerV3.getPhotoSphereGOName(), 4, 1f, markerV3.local360PhotosToUpload.Last().localPhotoFile);
                        if (config.onClickCommandOnSphere != null && go != null)
                        {
                            go.aEx_GetOrAddComponent<OnClickCommand>().onClick = config.onClickCommandOnSphere;
                        }

                        return go;
                    }

                    return null;
                }
            }
            // Pack 0 is the HD version; the last pack supplies the low-res image.
            var HdSliceVersion = markerV3.slices[0];

            var downloadFolder = markerV3.getDownloadFolderForSlices(extractTo);

            GameObject sphereWrapper = null;
            GameObject lowResWrapper = null;
            if (config.show)
            {
                sphereWrapper = new GameObject(markerV3.getPhotoSphereGOName());
                lowResWrapper = sphereWrapper.aEx_addChild(new GameObject(LowSliceWrapperGOName));

                var allSlicesOfflineAvailable = isAllSlicesOfflineAvailable(HdSliceVersion, downloadFolder);
                // Low res is shown when any HD file is missing, or when pack 0 has only one
                // source, because such a pack is not split into slice objects below.
                if (!allSlicesOfflineAvailable || HdSliceVersion.sources.Count == 1)
                {
                    // show low res texture first
                    showLowResSphere(markerV3, downloadFolder, lowResWrapper, config, onError);
                }
            }
            else
            {
                // if not showing, just queue the tasks for which no local file exists
                addDownloadSliceTasksIfNeeded(markerV3.slices.Last(), downloadFolder, config.downloadQueue, null);
            }

            // load hd texture slices (or the one and only texture)
            if (!HdSliceVersion.sources.isNullOrEmpty() && HdSliceVersion.sources.Count > 1)
            {
                var total = HdSliceVersion.sources.Count;

                GameObject hdSliceWrapper = null;
                if (config.show)
                {
                    if (sphereWrapper == null)
                    {
                        return null;
                    }
                    hdSliceWrapper = sphereWrapper.aEx_addChild(new GameObject(HDSliceWrapperGOName));
                    // Mirrors the HD slices on X inside the wrapper and turns them 270° about Y;
                    // createHdSliceGO adds its slices to a wrapper set up the same way.
                    hdSliceWrapper.transform.localScale = new Vector3(-1f, 1f, 1f);
                    hdSliceWrapper.transform.rotation = Quaternion.Euler(0, 270, 0);
                }
                // Each finished slice gets its own progress entry and becomes an object on a later
                // update. The null checks repeat because the wrapper may be destroyed between the
                // download finishing and the object being created.
                HdSliceVersion.downloadSlices(downloadFolder, (slice, number) =>
                {
                    if (!config.show)
                    {
                        return;
                    }

                    if (hdSliceWrapper == null)
                    {
                        return;
                    }

                    var taskName = "newGoForHdSlice#" + number;
                    ProgressScreen.showProgress(taskName);

                    MonoCommandFactory.execOnNextUpdate(hdSliceWrapper, () =>
                    {
                        if (hdSliceWrapper == null)
                        {
                            return;
                        }
                        GameObject sliceGo = new Photosphere().createPhotosphereSlice(number, total, 4, 0.99f, slice);
                        ProgressScreen.showProgress(taskName, 100);
                        if (sliceGo == null)
                        {
                            // A slice that fails to build brings back the low-res sphere;
                            // showLowResSphere does nothing if one is already present.
                            showLowResSphere(markerV3, downloadFolder, lowResWrapper, config, onError);
                            return;
                        }
                        if (hdSliceWrapper == null)
                        {
                            sliceGo.aEx_destroy();
                            return;
                        }

                        if (config.onClickCommandOnSphere != null)
                        {
                            sliceGo.aEx_GetOrAddComponent<OnClickCommand>().onClick = config.onClickCommandOnSphere;
                        }
                        hdSliceWrapper.aEx_addChild(sliceGo);
                    });

                }, () =>
                {
                    // Once every slice has been reported, the low-res placeholder is removed on a
                    // later update.
                    if (lowResWrapper != null)
                    {
                        MonoCommandFactory.execOnNextUpdate(lowResWrapper, () => { lowResWrapper.aEx_destroy(); }, 1, 1, 1);
                    }
                });
            }

            return sphereWrapper;
        }

        /**
         * has loading spinner if markerUrl needs to be downloaded
         */
        private static GameObject loadSphereV3AsyncV2(MarkerV3 markerV3, HoloConfig config, FileX extractTo, Action<Exception> onError)
        {
            // Builds a sphere wrapper for a V3 marker and queues its downloads. Without a usable
            // pack 0 it falls back to the last local upload photo, and returns null when the
            // marker has no packs at all.
            if (markerV3.slices.isNullOrEmpty() || markerV3.slices[0].sources.isNullOrEmpty())
            {
                // use the local 360 photos
                if (!markerV3.local360PhotosToUpload.isNullOrEmpty())
                {
                    if (config.show)
                    {
                        // just use the last photo
                        var go = new Photosphere().createPhotosphere(markerV3.getPhotoSphereGOName(), 4, 1f, markerV3.local360PhotosToUpload.Last().localPhotoFile);
                        if (config.onClickCommandOnSphere != null && go != null)
                        {
                            go.aEx_GetOrAddComponent<OnClickCommand>().onClick = config.onClickCommandOnSphere;
                        }

                        return go;
                    }

                    return null;
                }

                // If packs exist but pack 0 is empty and there are no local photos, the method
                // continues; the empty HD pack then leaves the low-res sphere as the only visible
                // content.
                if (markerV3.slices.isNullOrEmpty())
                {
                    return null;
                }
            }
            var hdSliceVersion = markerV3.slices[0];

            var downloadFolder = markerV3.getDownloadFolderForSlices(extractTo);

            GameObject sphereWrapper = null;
            GameObject lowResWrapper = null;
            if (config.show)
            {
                sphereWrapper = new GameObject(markerV3.getPhotoSphereGOName());
                lowResWrapper = sphereWrapper.aEx_addChild(new GameObject("LowResWrapper"));

                var allSlicesOfflineAvailable = isAllSlicesOfflineAvailable(hdSliceVersion, downloadFolder);
                if (!allSlicesOfflineAvailable || hdSliceVersion.sources.Count == 1)
                {
                    // show low res texture first
                    showLowResSphere(markerV3, downloadFolder, lowResWrapper, config, e =>
                    {
                        sphereWrapper.aEx_destroy();
                        onError.InvokeIfNotNull(e);
                    });
                }
            }
            else
            {
                // if not showing, just queue the tasks for which no local file exists
                addDownloadSliceTasksIfNeeded(markerV3.slices.Last(), downloadFolder, config.downloadQueue, onError);
            }

            // load hd texture slices (or the one and only texture)
            if (!hdSliceVersion.sources.isNullOrEmpty() && hdSliceVersion.sources.Count > 1)
            {
                var total = hdSliceVersion.sources.Count;

                GameObject hdSliceWrapper = null;
                if (config.show)
                {
                    if (sphereWrapper == null)
                    {
                        return null;
                    }
                    hdSliceWrapper = sphereWrapper.aEx_addChild(new GameObject(HDSliceWrapperGOName));
                    hdSliceWrapper.transform.localScale = new Vector3(-1f, 1f, 1f);
                    hdSliceWrapper.transform.rotation = Quaternion.Euler(0, 270, 0);
                }

                // Queues every pack except the last, whose first source is the low-res image
                // loaded separately by showLowResSphere. With a single pack nothing is queued
                // here; with 3 packs, packs 0 and 1 are queued.
                for (int i = 0; i < markerV3.slices.Count - 1; i++)
                {
                    SlicePack pack = markerV3.slices[i];
                    Action onPackLoaded = null;
                    // Only pack 0, the HD slices, gets a completion action. It may run at once if
                    // nothing needed downloading, or later from the queue, so its work is posted
                    // to the main thread where Unity objects can be created.
                    if (i == 0)
                    {
                        onPackLoaded = () =>
                        {
                            // The files are checked again because a queued task reports completion
                            // even when its download failed.
                            if (config.show && isAllSlicesOfflineAvailable(hdSliceVersion, downloadFolder))
                            {
                                MainThread.InvokeAsync(() =>
                                {
                                    createHdSliceGO(markerV3, config, downloadFolder, lowResWrapper, total,
                                        hdSliceWrapper, onError);
                                    if (lowResWrapper != null)
                                    {
                                        // The placeholder is dropped after the HD slices have been
                                        // scheduled.
                                        MonoCommandFactory.execOnNextUpdate(lowResWrapper, () => lowResWrapper.aEx_destroy(), 1, 1, 1f);
                                    }
                                });
                            }
                        };
                    }
                    addDownloadSliceTasksIfNeeded(pack, downloadFolder, config.downloadQueue,
                        e =>
                        {
                            sphereWrapper.aEx_destroy();
                            onError.InvokeIfNotNull(e);
                        }, onPackLoaded);
                }
            }

            return sphereWrapper;
        }

        /// <summary>
        /// Schedules one slice object per HD source on later updates, each numbered i of total
        /// under hdSliceWrapper. It returns early if the wrapper was destroyed (Unity treats
        /// destroyed objects as null) or if any slice file is missing.
        /// </summary>
        private static void createHdSliceGO(MarkerV3 markerV3, HoloConfig config, FileX downloadFolder,
            GameObject lowResWrapper, int total, GameObject hdSliceWrapper, Action<Exception> onError)
        {
            var hdSliceVersion = markerV3.slices[0];
            // maybe the sphere was already destroyed
            if (hdSliceWrapper == null || hdSliceVersion.sources.isNullOrEmpty() || !isAllSlicesOfflineAvailable(hdSliceVersion, downloadFolder))
            {
                return;
            }

            for (var i = 0; i < hdSliceVersion.sources.Count; i++)
            {
                var sliceFile = hdSliceVersion.getSliceHashedFileName(i, downloadFolder);
                // Copy of i so each deferred lambda keeps its own slice number, since the loop
                // variable of a C# for loop is shared by all iterations.
                int sliceNr = i;
                var taskName = "newGoForHdSlice#" + sliceNr;

                ProgressScreen.showProgress(taskName);

                MonoCommandFactory.execOnNextUpdate(hdSliceWrapper, () =>
                {
                    GameObject sliceGo = new Photosphere().createPhotosphereSlice(sliceNr, total, 4, 0.99f, sliceFile);
                    ProgressScreen.showProgress(taskName, 100);
                    if (sliceGo == null)
                    {
                        // Same fallback as the other loader: a failed slice restores the low-res
                        // sphere unless one is already shown.
                        showLowResSphere(markerV3, downloadFolder, lowResWrapper, config, onError);
                        return;
                    }

                    if (config.onClickCommandOnSphere != null)
                    {
                        sliceGo.aEx_GetOrAddComponent<OnClickCommand>().onClick = config.onClickCommandOnSphere;
                    }
                    hdSliceWrapper.aEx_addChild(sliceGo);
                });
            }
        }

        /// <summary>
        /// Keeps at most one low-res sphere per wrapper. It checks before starting and again when
        /// the image arrives, because two calls can both pass the first check while their downloads
        /// run.
        /// </summary>
        private static void showLowResSphere(MarkerV3 markerV3, FileX downloadFolder, GameObject lowResWrapper, HoloConfig config, Action<Exception> onError)
        {
            if (lowResWrapper.aEx_GetChildCount() > 0)
            {
                return;
            }

            loadAndShowLowResSphere(markerV3, downloadFolder, lowResSphere =>
            {
                // If the wrapper was destroyed meanwhile, the new sphere is destroyed too instead
                // of being left without a parent.
                if (lowResWrapper == null)
                {
                    lowResSphere.aEx_destroy();
                    return;
                }
                if (lowResWrapper.aEx_GetChildCount() > 0)
                {
                    // if it got added already from another thread
                    lowResSphere.aEx_destroy();
                    return;
                }

                if (config.onClickCommandOnSphere != null)
                {
                    lowResSphere.aEx_GetOrAddComponent<OnClickCommand>().onClick = config.onClickCommandOnSphere;
                }

                lowResWrapper.aEx_addChild(lowResSphere);
            }, onError);
        }

        /// <summary>
        /// True only when the pack has sources and every hashed slice file exists. For example, 8
        /// sources with 7 files on disk give false, and an empty pack also gives false.
        /// </summary>
        public static bool isAllSlicesOfflineAvailable(this SlicePack self, FileX downloadFolder)
        {
            if (self.sources.isNullOrEmpty())
            {
                return false;
            }
            for (var i = 0; i < self.sources.Count; i++)
            {
                var sliceFile = self.getSliceHashedFileName(i, downloadFolder);
                if (!sliceFile.exists)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a single sphere from a dimX by dimY grid of slice files resolved under extractTo
        /// rather than the download folder; returns null when not shown.
        /// </summary>
        [Obsolete("Not possible anymore to create such markerV3s, only for backwards compatibility")]
        private static GameObject loadHdSlicesFromLocalSourcesVersion(MarkerV3 markerV3, HoloConfig config, FileX extractTo, SlicePack HdSliceVersion)
        {
            if (config.show)
            {
                int slicesCount = HdSliceVersion.sources.isNullOrEmpty() ? 0 : HdSliceVersion.sources.Count;
                var sliceFiles = new FileX[slicesCount];
                for (var i = 0; i < slicesCount; i++)
                {
                    sliceFiles[i] = HdSliceVersion.getSliceHashedFileName(i, extractTo);
                }

                return new Photosphere().createPhotosphere("SphereV3 " + markerV3.name, 4, 1f, HdSliceVersion.dimX, HdSliceVersion.dimY, sliceFiles);
            }

            return null;
        }


        private static void loadAndShowLowResSphere(MarkerV3 markerV3, FileX downloadFolder, Action<GameObject> lowResLoaded, Action<Exception> onError)
        {
            // The progress id is keyed by folder, so spheres with different folders are tracked
            // separately. Progress goes to 70 once the file is available and to 100 after
            // building, even when building returned null and lowResLoaded was skipped.
            string taskId = "loadAndShowLowResSphere_" + downloadFolder;
            ProgressScreen.showProgress(taskId);

            downloadSphereImagesLowRes(markerV3, downloadFolder, lowResTexture =>
            {
                ProgressScreen.showProgress(taskId, 70);

                GameObject lowResSphere = new Photosphere().createPhotosphere("LowRes", 4, 1f, lowResTexture);
                if (lowResSphere != null)
                {
                    lowResLoaded(lowResSphere);
                }

                ProgressScreen.showProgress(taskId, 100);
            }, onError);
        }

        /**
         * the low res image is the first source of the last slice pack
         * downloads the file into the download folder if it is not there yet
         * @param makerV3
         * @param onFileLoaded
         */
        private static void downloadSphereImagesLowRes(MarkerV3 makerV3, FileX downloadFolder, Action<FileX> onFileLoaded, Action<Exception> onError)
        {
            // The last pack's first source is the low-res image; with no sources the callback
            // receives null after the error is logged.
            var slicePack = makerV3.slices.Last();

            if (slicePack.sources.isNullOrEmpty())
            {
                Log.e("downloadSphereImagesLowRes: The makerV3 has no low res image");
                onFileLoaded?.Invoke(null);
                return;
            }

            var sliceFile = slicePack.getSliceHashedFileName(0, downloadFolder);

            if (!sliceFile.isNotNullAndExists())
            {
                var downloader = new UcHttp.Downloader();
                string completeUrl = slicePack.sources[0].getCompleteUrl();
                // The download is capped at ten minutes and aborts after sixty idle seconds.
                downloader.downloadToFileIfNeededAsync(completeUrl, sliceFile, onFileLoaded, maxTimeInMinutes: 10, idleTimeoutInSeconds: 60);
            }
            else
            {
                onFileLoaded?.Invoke(sliceFile);
            }
        }


        /// <summary>
        /// Reports each slice through downloadFinishedCallback: cached slices at once, the others
        /// as their downloads finish. allFinishedCallback runs when the running count reaches the
        /// source count. For example, 4 sources with 3 cached give three immediate reports and the
        /// fourth after its download; if all are cached, every callback fires before the method
        /// returns.
        /// </summary>
        [Obsolete("use addDownloadSliceTasksIfNeeded instead")]
        public static void downloadSlices(this SlicePack self, FileX downloadFolder, Action<FileX, int> downloadFinishedCallback = null, Action allFinishedCallback = null)
        {
            if (self.sources.isNullOrEmpty())
            {
                return;
            }
            int sliceCount = self.sources.Count;
            var countDownloaded = 0;
            var downloader = new UcHttp.Downloader();

            for (int i = 0; i < sliceCount; i++)
            {
                var sliceFile = self.getSliceHashedFileName(i, downloadFolder);
                int sliceNr = i;
                if (!sliceFile.exists)
                {
                    string completeUrl = self.sources[i].getCompleteUrl();
                    var taskName = "downloadSphereSlice" + i;
                    ProgressScreen.showProgress(taskName);
                    downloader.downloadToFileIfNeededAsync(completeUrl, sliceFile, downloadedFile =>
                    {
                        countDownloaded++;
                        ProgressScreen.showProgress(taskName, 100);
                        // Passes the expected slice path, not the file handed back by the
                        // downloader.
                        downloadFinishedCallback?.Invoke(sliceFile, sliceNr);
                        if (allFinishedCallback != null && countDownloaded >= sliceCount)
                        {
                            allFinishedCallback();
                        }
                    }, maxTimeInMinutes: 10, idleTimeoutInSeconds: 60);
                }
                else
                {
                    countDownloaded++;
                    downloadFinishedCallback?.Invoke(sliceFile, sliceNr);
                    if (allFinishedCallback != null && countDownloaded >= sliceCount)
                    {
                        allFinishedCallback();
                    }
                }
            }
        }


        /// <summary>
        /// Queues one download task for each missing slice file. If none are missing, the
        /// completion action runs synchronously; otherwise a join task on the queue runs it after
        /// all the queued tasks are done. An empty pack returns without calling it at all.
        /// </summary>
        public static void addDownloadSliceTasksIfNeeded(this SlicePack self, FileX downloadFolder, TaskQueueV3<bool> downloadQueue, Action<Exception> onError, Action allFinishedCallback = null)
        {
            if (self.sources.isNullOrEmpty())
            {
                return;
            }
            int sliceCount = self.sources.Count;

            var downloadTasks = new List<Task<bool>>();

            for (int i = 0; i < sliceCount; i++)
            {
                var sliceFile = self.getSliceHashedFileName(i, downloadFolder);
                if (!sliceFile.exists)
                {
                    string completeUrl = self.sources[i].getCompleteUrl();
                    downloadTasks.Add(downloadQueue.addTask(addDownloadSliceTask(sliceFile, completeUrl, onError)));
                }
            }
            if (downloadTasks.isNullOrEmpty())
            {
                allFinishedCallback.InvokeIfNotNull();
            }
            else
            {
                downloadQueue.addTaskWhenAllTasksDone(downloadTasks, () =>
                {
                    allFinishedCallback.InvokeIfNotNull();
                    return true;
                }, onError);
            }
        }

        /// <summary>
        /// Returns a task body for the queue. It starts the async download and then blocks its own
        /// thread, polling every 10 ms, until the download callback sets the flag. It returns true
        /// even if the file is missing afterwards; failure is reported only through onError.
        /// </summary>
        private static Func<bool> addDownloadSliceTask(FileX sliceFile, string sliceUrl, Action<Exception> onError = null)
        {
            return () =>
            {
                var downloadDone = false;
                LoadProjectExtension.downloadFileAsync(sliceFile, sliceUrl, true, downloadedFile =>
                {
                    if (!downloadedFile.isNotNullAndExists())
                    {
                        onError.InvokeIfNotNull(new Exception("failed downloading file"));
                    }

                    downloadDone = true;
                }, 60);

                while (!downloadDone)
                {
                    System.Threading.Thread.Sleep(10);
                }

                return true;
            };
        }
    }
}
