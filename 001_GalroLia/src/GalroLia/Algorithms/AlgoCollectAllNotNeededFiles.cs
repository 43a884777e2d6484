/*
 * Deletes local copies of 360° photos and their slices once they have been uploaded, walking a
 * project's slides. deleteLocalDataFromProject loads the slide container asynchronously and passes
 * each top-level slide to removeNotNeededFiles. That method removes slices across the whole slide
 * tree first, then the original photos, and updates a progress screen between the two passes. Both
 * passes handle child slides before the slide itself. A photo counts as removable only when its
 * marker records an origin image URL, and a slice pack only when it has no pending local sources.
 */
using System;
using Ionic.Zip;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using GalroLia.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Application = UnityEngine.Device.Application;
using Random = UnityEngine.Random;
namespace GalroLia.Algorithms
{
    public static class AlgoCollectAllNotNeededFiles
    {
        public static void removeNotNeededFiles(this Slide slide, FileX projectFolder)
        {
            // A floor plan slide with no waypoints has nothing to clean, so it returns before the
            // progress screen appears.
            if (slide.floorplanDetails != null && slide.hasSlideNodes() == false)
            {
                return;
            }
            // The slice pass is reported as the first 70 percent of the progress and the photo
            // pass as the rest.
            ProgressScreen.showProgress("startRemovingFiles", 0);
            removeUploadedSlicesFromDeviceRecursively(slide, projectFolder);
            ProgressScreen.showProgress("startRemovingFiles", 70);
            removeUploadedOriginalImageFromDeviceRecursively(slide, projectFolder);
            ProgressScreen.showProgress("startRemovingFiles", 100);
        }
        internal static void deleteLocalDataFromProject(Project holo, Action onDeleted)
        {
            // The callback runs once the container has loaded. onDeleted fires only after every
            // slide has been processed, and it never fires when the container is null or has no
            // slides.
            ZentaFen.TourManager.getSlideContainerAsync(holo, slideContainer =>
            {
                if (slideContainer == null || slideContainer.slides.isNullOrEmpty())
                {
                    return;
                }
                for (int i = 0; i < slideContainer.slides.Count; i++)
                {
                    Slide slide = slideContainer.slides[i];
                    // The project folder is resolved for each slide. The slice folder is later
                    // derived from it for each marker.
                    slide.removeNotNeededFiles(holo.getProjectFolder(true));
                }
                onDeleted?.Invoke();
            });
        }
        private static void removeUploadedOriginalImageFromDeviceRecursively(this Slide slide, FileX projectFolder)
        {
            if (slide.hasSlideNodes())
            {
                for (int i = 0; i < slide.slideNodesV2.Count; i++)
                {
                    Slide childSlide = slide.slideNodesV2[i];
                    childSlide.removeUploadedOriginalImageFromDeviceRecursively(projectFolder);
                }
            }

            // Children are handled first, so a parent's photo is removed after all photos beneath
            // it.
            slide.removeUploadedOriImgFromDevice(projectFolder);
        }
        private static void removeUploadedOriImgFromDevice(this Slide slide, FileX projectFolder)
        {
            // An empty originImageUrl means the photo has no uploaded copy, so the local file is
            // kept.
            if (slide == null || slide.markerV3 == null || slide.markerV3.originImageUrl.isNullOrEmpty())
            {
                return;
            }
            if (slide.markerV3.getLatestLocal360Photo() != null && slide.markerV3.getLatestLocal360Photo().localPhotoFile.isNotNullAndExists())
            {
                // Only the latest local 360 photo is deleted, and older local photos on the same
                // marker stay on disk.
                slide.markerV3.getLatestLocal360Photo().localPhotoFile.aEx_delete();
            }
        }
        public static void removeUploadedSlicesFromDeviceRecursively(this Slide slide, FileX projectFolder)
        {
            if (slide.slideNodesV2.isNullOrEmpty() == false)
            {
                for (int i = 0; i < slide.slideNodesV2.Count; i++)
                {
                    Slide childSlide = slide.slideNodesV2[i];
                    childSlide.removeUploadedSlicesFromDeviceRecursively(projectFolder);
                }
            }

            // Post-order again: child slices go before this slide's own slices.
            slide.removeUploadedSlicesFromDevice(projectFolder);
        }
        private static bool removeUploadedSlicesFromDevice(this Slide slide, FileX projectFolder)
        {
            if (slide == null || slide.markerV3 == null || slide.markerV3.slices.isNullOrEmpty())
            {
                return false;
            }
            for (int i = 0; i < slide.markerV3.slices.Count; i++)
            {
                SlicePack slicePack = slide.markerV3.slices[i];
                // Each pack receives the marker's slice download folder. The overload below
                // empties that folder and may delete it.
                slicePack.removeUploadedSlicesFromDevice(slide.markerV3.getDownloadFolderForSlices(projectFolder));
            }
            return true;
        }
        private static bool removeUploadedSlicesFromDevice(this SlicePack slicePack, FileX projectFolder)
        {
            if (slicePack == null || projectFolder.isNotNullAndExists() == false)
            {
                return false;
            }
            if (slicePack.localSources.isNullOrEmpty() == false)
            {
                // There is nothing to remove => all local files are not uploaded yet
                return false;
            }
            // Slice files are located by index through the hashed file name, one for each entry in
            // sources. Files that do not exist are skipped.
            if (slicePack.sources.isNullOrEmpty() == false)
            {
                // Remove all downloaded slices
                for (int sliceIndex = 0; sliceIndex < slicePack.sources.Count; sliceIndex++)
                {
                    FileX sliceFile = slicePack.getSliceHashedFileName(sliceIndex, projectFolder);
                    if (sliceFile.isNotNullAndExists())
                    {
                        sliceFile.aEx_delete();
                    }
                }
            }
            // if all slices are deleted => delete project folder
            if (projectFolder.getChildren().isNullOrEmpty())
            {
                // The folder is removed only when it has no children left, so files that other
                // packs still keep there keep the folder in place.
                projectFolder.aEx_delete();
            }

            // Returns true even when no file was found. False only means a null pack, a missing
            // folder or pending local sources.
            return true;
        }
    }
}
