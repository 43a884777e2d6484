using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RenraVo.SimpleUi.Util;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UnityEngine.Events;
using ZentaFen;

/**
 * Upload pipeline of a project: slice the local 360 photos and create thumbnails (processing queue), upload every
 * local asset and write the returned urls into the model (upload queue), then zip slides.json into a .holo file,
 * upload it and set it as the project's fileUrl. uploadHoloProject finally posts the project itself.
 */
public static class HoloUploadLogicV2
{
    public static void prepareHoloForUpload(Project p, SlideContainer sc, UnityAction onPrepared, Action<string> onError)
    {
        var helper = HoloUploadHelper.instance(true);
        helper.resetAssets();
        var processingQueue = helper.newParentProcessingQueue(p);
        createAllProcessingTasks(sc, sc.collectAllLoadedSlidesRecursively().ToList(), processingQueue);
        processingQueue.OnFinishedLastTask = () =>
        {
            helper.removeParentProcessingQueueFromPool(p);
            var uploadQueue = helper.newUploadQueue(p);
            createAllUploadingTasks(sc, p, uploadQueue, helper.getServerAssets());
            uploadQueue.OnFinishedLastTask = () =>
            {
                helper.removeQueueFromUploadQueuePool(p);
                ProgressScreen.showProgress(p.getProjectTaskName(), 100);
                sc.saveToJson(p);
                if (!allAssetsUploaded(sc, true))
                {
                    // the caller decides what to do with a partly uploaded project
                    onPrepared?.Invoke();
                    return;
                }
                uploadHoloFile(p, sc, onPrepared, onError);
            };
            uploadQueue.addTask(() => true);
        };
        processingQueue.addTask(() => true);
    }

    static void uploadHoloFile(Project p, SlideContainer sc, UnityAction onPrepared, Action<string> onError)
    {
        sc.createHoloFileAfterUploadOfAllAssets(LoadProjectExtension.getProjectFolder(p), holoFile =>
        {
            if (!holoFile.isNotNullAndExists())
            {
                onUploadError(p, "Creating the project file failed", onError);
                return;
            }
            HoloRestHelper.uploadFileV2(holoFile, HoloRestHelper.CONTENT_TYPE_ZIP, (uploadUrl, md5hash) =>
            {
                var user = UserManager.Instance.loggedInUser;
                if (p.creatorId.isNullOrEmpty() && user != null)
                {
                    p.creatorId = user.userId;
                }
                if (p.originalCreatorId.isNullOrEmpty())
                {
                    p.originalCreatorId = p.creatorId;
                }
                if (p.thumbnailUrl.isNullOrEmpty() && !sc.slides.isNullOrEmpty())
                {
                    p.thumbnailUrl = sc.slides[0].thumbnailUrl;
                }
                p.fileUrl = uploadUrl;
                p.totalSize = holoFile.sizeInBytes;
                p.projectZipSize = (long)p.totalSize;
                p.paid = p.calcIfProjectsNeedToBePaidProject(sc);
                if (p.tags.isNullOrEmpty())
                {
                    p.tags = new List<string>() { "tour", "jobwalk" };
                }
                holoFile.aEx_delete(true);
                onPrepared?.Invoke();
            }, err => onUploadError(p, "Uploading the project file failed: " + err, onError));
        });
    }

    static void onUploadError(Project p, string error, Action<string> onError)
    {
        Log.e(error + ", project=" + p);
        p.setStatusToUploadError("Upload error, please try again");
        onError.InvokeIfNotNull(error);
    }

    public static void uploadHoloProject(Project p, Action<HoloResponse> onResponse)
    {
        var projectUpload = JsonHelper.newDefaultReader().Read<ProjectUpload>(JsonHelper.newDefaultWriter().Write(p));
        projectUpload.savedAssets = HoloUploadHelper.instance(true).getServerAssets().ToList();
        HoloRestHelper.uploadHoloProject(projectUpload, onResponse);
    }

    public static void uploadHoloProjectWithGroup(Project p, string userId, string groupId, string companyId, Action<HoloResponse> onResponse)
    {
        HoloRestHelper.uploadHoloProjectWithGroup(p, userId, groupId, companyId, onResponse);
    }

    /** slices the 360 photos of the given slides and creates their thumbnails */
    public static void createAllProcessingTasks(SlideContainer sc, List<Slide> slides, TaskQueueV3<bool> queue)
    {
        foreach (var slide in slides)
        {
            if (slide.markerV3 == null) { continue; }
            slide.markerV3.addSlicingTasksIfNeeded(queue);

            var photo = slide.markerV3.getLatestLocal360Photo();
            if (photo == null || !photo.localPhotoFile.isNotNullAndExists() || !slide.thumbnailUrl.isNullOrEmpty() || slide.localThumbnail.isNotNullAndExists()) { continue; }
            queue.addTask(() =>
            {
                bool done = false;
                SphereSlicingUtils.createThumbnail(photo.localPhotoFile, photo.localPhotoFile.parentDir, thumb =>
                {
                    slide.localThumbnail = thumb;
                    done = true;
                });
                // createThumbnail does not call back when the image can't be written
                for (int ms = 0; !done && ms < 60000; ms += 10) { Thread.Sleep(10); }
                return done;
            });
        }
    }

    /** uploads all local assets of the container: slices, original images, thumbnails, floorplans and node files */
    public static void createAllUploadingTasks(SlideContainer sc, Project p, TaskQueueV3<bool> queue, ICollection<HoloUpload.ServerAsset> collected)
    {
        queue.newTaskStarted = () => ProgressScreen.showProgress(p.getProjectTaskName(), (float)queue.getPercentageOfTaskDone());
        addUploadTasksIfNeeded(sc.floorplan, queue, collected);
        foreach (var slide in sc.collectAllLoadedSlidesRecursively())
        {
            if (slide.markerV3 != null)
            {
                var m = slide.markerV3;
                if (!m.slices.isNullOrEmpty())
                {
                    m.slices.ForEach(pack => addUploadTasksIfNeeded(pack, queue, collected));
                }
                addUploadOriginalImgTaskIfNeeded(m, queue, collected);
                addUploadTaskIfNeeded(slide.localThumbnail, slide.thumbnailUrl, HoloUpload.ServerAsset.TYPE_THUMBNAIL, queue, collected, url =>
                {
                    slide.thumbnailUrl = url;
                    if (m.thumbnail.isNullOrEmpty()) { m.thumbnail = url; }
                });
            }
            addUploadTasksIfNeeded(slide.floorplanDetails, queue, collected);
            slide.nodes?.ForEach(n => addUploadTasksIfNeeded(n, queue, collected));
        }
    }

    public static void addUploadTasksIfNeeded(SlicePack pack, TaskQueueV3<bool> uploadQueue, ICollection<HoloUpload.ServerAsset> collected)
    {
        if (pack == null || pack.allAssetsUploaded() || pack.localSources.isNullOrEmpty()) { return; }
        if (pack.sources == null || pack.sources.Count != pack.localSources.Count)
        {
            pack.sources = pack.localSources.Select(_ => (string)null).ToList();
        }
        for (int i = 0; i < pack.localSources.Count; i++)
        {
            int idx = i;
            addUploadTaskIfNeeded(pack.localSources[i], pack.sources[i], HoloUpload.ServerAsset.TYPE_SLICED_SPHERE_V3_SLICE, uploadQueue, collected, url => pack.sources[idx] = url);
        }
    }

    public static void addUploadOriginalImgTaskIfNeeded(MarkerV3 m, TaskQueueV3<bool> uploadQueue)
    {
        addUploadOriginalImgTaskIfNeeded(m, uploadQueue, null);
    }

    static void addUploadOriginalImgTaskIfNeeded(MarkerV3 m, TaskQueueV3<bool> uploadQueue, ICollection<HoloUpload.ServerAsset> collected)
    {
        var photo = m.getLatestLocal360Photo();
        addUploadTaskIfNeeded(photo == null ? null : photo.localPhotoFile, m.originImageUrl, null, uploadQueue, collected, url => m.originImageUrl = url);
    }

    static void addUploadTasksIfNeeded(Floorplan fp, TaskQueueV3<bool> queue, ICollection<HoloUpload.ServerAsset> collected)
    {
        if (fp == null) { return; }
        addUploadTaskIfNeeded(fp.localPathToFloorplanImg, fp.url, HoloUpload.ServerAsset.TYPE_FLOORPLAN, queue, collected, url => fp.url = url);
    }

    static void addUploadTasksIfNeeded(Node n, TaskQueueV3<bool> queue, ICollection<HoloUpload.ServerAsset> collected)
    {
        if (n == null) { return; }
        addUploadTaskIfNeeded(n.localSrc, n.fileUrl, null, queue, collected, url =>
        {
            n.fileUrl = url;
            n.storedOnServer = true;
        });
        if (n.command != null && n.command.value != null)
        {
            var v = n.command.value;
            addUploadTaskIfNeeded(v.localSrc, v.urlToFile, null, queue, collected, url => v.urlToFile = url);
        }
        n.nodes?.ForEach(child => addUploadTasksIfNeeded(child, queue, collected));
    }

    static void addUploadTaskIfNeeded(FileX local, string url, string type, TaskQueueV3<bool> queue, ICollection<HoloUpload.ServerAsset> collected, Action<string> onUploaded)
    {
        if (!url.isNullOrEmpty() || !local.isNotNullAndExists()) { return; }
        queue.addTask(() =>
        {
            string uploadedUrl = null;
            bool done = false;
            string contentType = local.extension == "png" ? "image/png" : HoloRestHelper.CONTENT_TYPE_JPEG;
            HoloRestHelper.uploadFileV2(local, contentType, (uploadUrl, md5hash) =>
            {
                uploadedUrl = uploadUrl;
                if (collected != null)
                {
                    lock (collected)
                    {
                        collected.Add(new HoloUpload.ServerAsset() { uploadUrl = uploadUrl, md5hash = md5hash, fileSize = local.sizeInBytes, type = type });
                    }
                }
                done = true;
            }, err =>
            {
                Log.e("upload of " + local + " failed: " + err);
                done = true;
            });
            while (!done) { Thread.Sleep(100); }
            if (uploadedUrl.isNullOrEmpty()) { return false; }
            onUploaded(uploadedUrl);
            return true;
        });
    }

    /** the upload logic sets all local sources to null only when no local source exists anymore */
    public static void clearLocalSourcesIfOnlyNullEntriesLeft(SlicePack sp, bool warn)
    {
        if (sp == null || sp.localSources == null || sp.localSources.Any(src => src != null)) { return; }
        if (warn) { Log.e("all local sources of " + sp + " are null, clearing them"); }
        sp.localSources = null;
    }

    public static bool isProjectUploadFullyFinished(Project p, bool warn)
    {
        bool finished = p.hasValidId() && !p.fileUrl.isNullOrEmpty();
        if (!finished && warn) { Log.e("project " + p + " was never uploaded completely"); }
        return finished && (!p.isSlideContainerLoaded() || allAssetsUploaded(p.getSlideContainer(), warn));
    }

    public static bool allAssetsUploaded(this SlideContainer sc, bool logMissing = false)
    {
        if (sc == null) { return true; }
        bool uploaded = isUploaded(sc.floorplan);
        if (!sc.slides.isNullOrEmpty())
        {
            foreach (var s in sc.slides) { uploaded &= s.allAssetsUploaded(logMissing); }
        }
        return uploaded;
    }

    public static bool allAssetsUploaded(this Slide s, bool logMissing = false)
    {
        if (s == null) { return true; }
        bool uploaded = s.markerV3.allAssetsUploaded(logMissing) && isUploaded(s.floorplanDetails)
            && (!s.thumbnailUrl.isNullOrEmpty() || !s.localThumbnail.isNotNullAndExists())
            && (s.nodes == null || s.nodes.All(isUploaded));
        if (!uploaded && logMissing) { Log.e("not all assets of slide " + s + " are uploaded"); }
        if (s.hasLoadedSlideNodes())
        {
            foreach (var child in s.slideNodesV2) { uploaded &= child.allAssetsUploaded(logMissing); }
        }
        return uploaded;
    }

    public static bool allAssetsUploaded(this MarkerV3 m, bool logMissing = false)
    {
        if (m == null) { return true; }
        var photo = m.getLatestLocal360Photo();
        bool uploaded = m.slices.isNullOrEmpty()
            ? photo == null || !photo.localPhotoFile.isNotNullAndExists()
            : m.slices.All(pack => pack.allAssetsUploaded());
        if (!uploaded && logMissing) { Log.e("slices of marker " + m.name + " are not uploaded"); }
        return uploaded;
    }

    public static bool allAssetsUploaded(this SlicePack p)
    {
        return p != null && p.hasValidOnlineSourcesList();
    }

    static bool isUploaded(Floorplan fp)
    {
        return fp == null || !fp.url.isNullOrEmpty() || !fp.localPathToFloorplanImg.isNotNullAndExists();
    }

    static bool isUploaded(Node n)
    {
        return n == null || ((!n.fileUrl.isNullOrEmpty() || !n.localSrc.isNotNullAndExists())
            && (n.command == null || n.command.value == null || !n.command.value.urlToFile.isNullOrEmpty() || !n.command.value.localSrc.isNotNullAndExists())
            && (n.nodes == null || n.nodes.All(isUploaded)));
    }
}
