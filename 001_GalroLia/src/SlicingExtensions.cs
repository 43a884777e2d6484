/*
 * Decides whether a 360 marker's photo must be cut into slice packs, and runs that slicing. A
 * marker needs slicing when it has no packs, when it has original image data whose size or
 * required pack count does not match its packs, or when any pack lacks both a complete online
 * source list and a complete set of existing local files. addSlicingTasksIfNeeded wraps
 * sliceMarkerV3 in a task that blocks until slicing calls back, and puts that task on the given
 * queue. sliceMarkerV3 replaces the marker's original image data, slices the newest local 360
 * photo natively and stores the resulting packs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ionic.Zip;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

using JalmeRia;
using JalmeRia.OAuth;
using JalmeRia.Util;
using JalmeRia.PlSphere;
using JalmeRia.PlSphere.Model;
using JalmeRia.PlSphere.Model.Local;

using HtmlAgilityPack;
using RenraVo.SimpleUi.Util;
using SimpleJSON;
using UcHoloplayer.DataModel;
using System.Security.Cryptography;

public static class SlicingExtensions
{
    public static bool isValidToSlice(this Slide slide)
    {
        // A slide qualifies only if it is a 360 slide, has a markerV3 and has at least one local
        // photo; the three checks are combined with &=.
        var isValidToSlice = slide.is360Slide();
        isValidToSlice &= slide.markerV3 != null;
        isValidToSlice &= slide.hasOneOrMoreLocalPhotos();
        return isValidToSlice;
    }

    /* returns true if we added a slicing tasks to slice this marker*/
    public static bool addSlicingTasksIfNeeded(this MarkerV3 self, TaskQueueV3<bool> parentQueue)
    {
        // Returns false without queuing anything when the marker is null, of type
        // TYPE_SLICED_CUBE, or already sliced.
        if (!self.isNeedToBeSliced()) { return false; }

        var latestLocalImg = self.getLatestLocal360Photo();
        // A missing photo or a photo whose local file is missing also queues nothing and returns
        // false.
        if (latestLocalImg != null && latestLocalImg.localPhotoFile.isNotNullAndExists())
        {
            // sliceMarkerV3 reports completion only through its callback, so the task polls the
            // flag every 10 ms to turn that into a blocking call. sliceMarkerV3 invokes the
            // callback on its early returns and in both its success and error handlers. The task
            // returns true in every case, including failed slicing.
            Func<bool> slicingTask = () =>
            {
                //wait until slicing is finished
                var doneSlicing = false;
                self.sliceMarkerV3(() =>
                {
                    doneSlicing = true;
                });

                while (!doneSlicing)
                {
                    Thread.Sleep(10);
                }

                return true;
            };

            parentQueue.addTask(slicingTask);
        }
        else
        {
            Log.e("latest photo is null: " + self);
            return false;
        }
        return true;
    }

    private static bool doneAllSlicing(this MarkerV3 self)
    {
        // No slice packs means slicing is not done.
        if (self.slices.isNullOrEmpty()) { return false; }
        if (self.originalImage != null) //cube
        {
            // For a marker with original image data, the first pack is the full-size level and
            // must be at least as large as the image.
            if (self.originalImage.maxDimX > self.slices[0].dimX || self.originalImage.maxDimY > self.slices[0].dimY)
            {
                return false;
            }

            //because of this http://stackoverflow.com/questions/10544576/logarithm-with-arbitrary-base-in-c-sharp?answertab=votes#tab-top
            int d = self.originalImage.maxDimX;
            // The required pack count is how many times maxDimX can be halved with integer
            // division before reaching zero, which is floor(log2(maxDimX)) + 1. For maxDimX 1000
            // the values are 1000, 500, 250, 125, 62, 31, 15, 7, 3 and 1, so 10 packs are needed.
            // Only the width is used.
            int needsSlices = 0;
            while (d >= 1)
            {
                needsSlices++;
                d /= 2;
            }

            if (self.slices.Count != needsSlices)
            {
                return false;
            }

            foreach (var slice in self.slices)
            {
                if (slice == null)
                {
                    Log.e("marker name: " + self.name + ",slice in slice list was null, self.slices.Count=" + self.slices.Count);
                    return false;
                }
                if (slice.localSources == null)
                {
                    Log.e("marker name: " + self.name + "localSources of slice null but still originalImage=" + self.originalImage);
                    return false;
                }

                // Each pack needs one local file per tile, dimX times dimY; a 4 by 2 pack needs 8.
                // File existence is not checked here.
                if (slice.localSources.Count != (slice.dimX * slice.dimY))
                {
                    return false;
                }
            }
            return true;
        }

        // Without original image data, any non-empty slice list counts as done.
        return true;
    }

    private static bool isNeedToBeSliced(this MarkerV3 self)
    {
        if (self == null) { return false; }
        // Markers of this type are never sliced here.
        if (self.type == "TYPE_SLICED_CUBE") {  return false; }
        if (self.slices.isNullOrEmpty()) { return true; }
        if (self.originalImage != null) //cube
        {
            // Unlike doneAllSlicing, any dimension mismatch, larger or smaller, triggers slicing,
            // and so does a null first pack.
            if (self.slices[0] == null || self.originalImage.maxDimX != self.slices[0].dimX || self.originalImage.maxDimY != self.slices[0].dimY)
            {
                return true;
            }

            //because of this http://stackoverflow.com/questions/10544576/logarithm-with-arbitrary-base-in-c-sharp?answertab=votes#tab-top
            int d = self.originalImage.maxDimX;
            // This uses the same pack count rule as doneAllSlicing, floor(log2(maxDimX)) + 1.
            int needsSlices = 0;
            while (d >= 1)
            {
                needsSlices++;
                d /= 2;
            }
            if (self.slices.Count != needsSlices)
            {
                return true;
            }
        }

        bool needsToBeSliced = false;

        // needs to be sliced, if one of the markerv3's slicepacks wasn't properly sliced or missing
        if (!self.slices.isNullOrEmpty()) {
            // Because isNeedToBeSliced is an extension method, a null pack still reaches the
            // SlicePack overload, which returns true for it. ForEach visits every pack even after
            // one has reported true.
            self.slices.ForEach(slice =>
            {
                needsToBeSliced |= slice.isNeedToBeSliced();
            });
        }
        return needsToBeSliced;
    }

    /** returns true if needs to be sliced: slice not sliced, or img dims != slices.dims */
    private static bool isNeedToBeSliced(this SlicePack self)
    {
        if (self == null) { return true; }

        // A complete online source list takes precedence over local files, so such a pack never
        // needs slicing even if its local files are gone.
        if (hasValidOnlineSourcesList(self)) { return false; } // SlicePack has valid online sources

        if (self.localSources.isNullOrEmpty()) { return true; } // SlicePack has no local files to upload

        // local source list is not null here, we need to check whether all files exist locally
        bool needsToBeSliced = false;
        self.localSources.ForEach(slicePackSrc =>
        {
            // Any null or missing local file marks the pack for slicing.
            needsToBeSliced |= !slicePackSrc.isNotNullAndExists();
        });

        // The count is compared only when all files exist; for example, a 4 by 2 pack with 7
        // existing files is logged and marked for slicing.
        if (!needsToBeSliced && self.localSources.Count != (self.dimX * self.dimY))
        {
            Log.e("self.localSources.Count != self.dimX * self.dimY => " + self.localSources.Count + " != " + (self.dimX * self.dimY));
            needsToBeSliced = true;
        }

        return needsToBeSliced;
    }

    public static bool hasValidOnlineSourcesList(this SlicePack self)
    {
        if (self.sources.isNullOrEmpty()) { return false; }
        // Counts non-empty entries rather than the list length, so a 2 by 2 pack with five
        // entries, one of them empty, still has 4 valid sources and passes.
        return self.sources.Filter(s => !s.isNullOrEmpty()).Count() == (self.dimX * self.dimY);
    }

    public static void sliceMarkerV3(this MarkerV3 self, Action onSlicingDone)
    {
        // The memory warning check runs first, even when no slicing turns out to be needed.
        MemoryWarningUI.showMemoryWarningIfNeeded();

        if (!self.isNeedToBeSliced())
        {
            onSlicingDone.InvokeIfNotNull();
            return;
        }

        var latestLocalPhoto = self.getLatestLocal360Photo();
        // A null photo and a null file both lead to the "not found" branch, which calls back
        // without slicing.
        var latestLocalImg = latestLocalPhoto == null ? null : latestLocalPhoto.localPhotoFile;
        if (!latestLocalImg.isNotNullAndExists())
        {
            Log.e("sliceMarkerV3: LatestLocal360Photo was not found");
            onSlicingDone.InvokeIfNotNull();
            return;
        }
        string taskId = "creatingMarkerV3Slices";
        ProgressScreen.showProgress(taskId, 0);
        // A fresh OriginalImage replaces any previous one and is handed to the native slicer
        // together with the photo and its directory.
        self.originalImage = new OriginalImage();

        SphereSlicingUtils.getNativeSlicingTasksIfNeeded(self.originalImage, latestLocalImg, latestLocalImg.parentDir,
            (List<SlicePack> slices) =>
            {
                // Empty or incomplete results are only logged; they are still stored in
                // self.slices, and the callback still runs.
                if (slices.isNullOrEmpty() || !slices.allSlicesExist())
                {
                    Log.e("slices.isNullOrEmpty() || !slices.allSlicesExist()");
                }
                ProgressScreen.showProgress(taskId, 100);

                self.slices = slices;
                onSlicingDone.InvokeIfNotNull();
            },
            (Exception e) =>
            {
                // On failure the old slices stay, but originalImage remains the fresh object set
                // above. Progress is reported at 100 and the callback runs before the error is
                // logged.
                ProgressScreen.showProgress(taskId, 100);
                onSlicingDone.InvokeIfNotNull();
                Log.e(e);
            });
    }

    public static void addOriginalImageFromSlice2x1(this MarkerV3 self, FileX parentFolder, Action<FileX> onCreated)
    {
        // Calls back with null when the marker already has an origin image URL or has no slices,
        // so onCreated must accept null.
        if (!self.originImageUrl.isNullOrEmpty() || self.slices.isNullOrEmpty()) { onCreated.InvokeIfNotNull(null); return; }

        // Only the first slice pack is used as the source.
        SphereSlicingUtils.createOriginalImageFromSlices2x1(self.originalImage, self.slices[0], parentFolder, onCreated);
    }

    private static bool allSlicesExist(this List<SlicePack> slices)
    {
        if (slices.isNullOrEmpty()) { return false; }

        var allSlicesExist = true;
        slices.ForEach(slicePack => {
            // A null pack or one without local files makes the result false. Once it is false,
            // later packs skip the file check, so missing files are logged only up to the first
            // failing pack.
            if (slicePack == null || slicePack.localSources.isNullOrEmpty()) { allSlicesExist = false; }
            if (allSlicesExist)
            {
                slicePack.localSources.ForEach(src => {
                    allSlicesExist &= (src.isNotNullAndExists());
                    if (!src.isNotNullAndExists())
                    {
                        Log.e("slices: " + src.getFileName());
                    }
                });
            }
        });

        return allSlicesExist;
    }

    /// <summary>
    /// error=true makes any call to this overload a compile error, so callers must use the MarkerV3
    /// overload.
    /// </summary>
    [Obsolete("use markerV3.sliceMarkerV3 instead", true)]
    public static void sliceMarkerV3(this Slide slideToSlice)
    {
        if (! slideToSlice.markerV3.slices.isNullOrEmpty()) { return; }

        string taskId = "creatingMarkerV3Slices";
        ProgressScreen.showProgress(taskId, 0);

        var latestLocalImg = slideToSlice.markerV3.getLatestLocal360Photo().localPhotoFile;

        slideToSlice.markerV3.originalImage = new OriginalImage();
        SphereSlicingUtils.sliceImageWithoutUpload(slideToSlice.markerV3.originalImage, latestLocalImg, latestLocalImg.parentDir, 
            (slices) =>
            {
                slideToSlice.setLocalThumbnailFile(latestLocalImg);
                slideToSlice.markerV3.slices = slices;
                ProgressScreen.showProgress(taskId, 100);
            });
    }
}
