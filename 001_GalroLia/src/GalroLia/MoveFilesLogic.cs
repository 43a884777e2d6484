using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using RenraVo.SimpleUi.Util;
using UnityEditor;
using UnityEngine;
using SystemDebug = System.Diagnostics.Debug;

namespace GalroLia
{
    internal static class MoveFilesLogic
    {
        [Obsolete("is this used anywhere?", true)]
        internal static void findAndCopyRelevantPhotos(this SlideContainer tour, FileX sourcePhotoFolderPath,
            Action onSuccess)
        {
            //move file from one directory to another
            //check every waypoint blind
            //copy photos from nrp to drobo
            //link photo path to waypoint
            //remove double photos
            ProgressScreen.showProgress("checking photos", 0, true);

            FileX holoFolder = LoadProjectExtension.getTempFileCacheFolder(); //should be as 3x cache but not actually move only reference new project
                //should do copying and stuff not moveDirectory

            MonoCommandFactory.execOnNextUpdate(MainThread.getInstance(), () =>
            {
                Future<bool> oldCacheReferenceCopyFromNRPToNewCacheFolder = new Future<bool>();
                oldCacheReferenceCopyFromNRPToNewCacheFolder.setTask(() =>
                {
                    //do matching and assigning
                    JobwalkTourMatcher.matchPhotosToTour(tour, sourcePhotoFolderPath,
                        progress => MainThread.InvokeAsync(() =>
                            ProgressScreen.showProgress("checking photos", progress, true)),
                        maxTimeDeltaBetweenClickAndPhotoInMs: JobwalkTourMatcher.MAXDELTA);

                    MainThread.InvokeAsync(() =>
                    {
                        ProgressScreen.showProgress("copying photos", 0, true);
                        ProgressScreen.showProgress("checking photos", 100, true);
                    });

                    copyRelevantImagesTo(tour, holoFolder,
                        progress => MainThread.InvokeAsync(() =>
                            ProgressScreen.showProgress("copying photos", progress, true)));

                    return true;
                });
                oldCacheReferenceCopyFromNRPToNewCacheFolder.OnSuccess(worked =>
                {
                    onSuccess.Invoke();
                });
                oldCacheReferenceCopyFromNRPToNewCacheFolder.startTask(-1, true);
            });
        }

        [Obsolete("untested and uses deprecated cache folder")]
        public static void findAndCopyRelevantPhotos(List<SlideContainer> tours, FileX sourceFolder, Action onSuccess)
        {
            //move file from one directory to another
            //check every waypoint blind
            //copy photos from nrp to drobo
            //link photo path to waypoint
            //remove double photos

            FileX holoFolder = LoadProjectExtension.getTempFileCacheFolder(); //should be as 3x cache but not actually move only reference new project
                //should do copying and stuff not moveDirectory

            MonoCommandFactory.execOnNextUpdate(MainThread.getInstance(), () =>
            {
                Future<bool> oldCacheReferenceCopyFromNRPToNewCacheFolder = new Future<bool>();
                oldCacheReferenceCopyFromNRPToNewCacheFolder.setTask(() =>
                {
                    //do matching and assigning
                    JobwalkTourMatcher.matchPhotosToTour(tours, sourceFolder,
                        progress => MainThread.InvokeAsync(() => { }),
                        maxTimeDeltaBetweenClickAndPhotoInMs: 3000);

                    MainThread.InvokeAsync(() => { copyRelevantPhotos(0, tours, holoFolder); });

                    return true;
                });
                oldCacheReferenceCopyFromNRPToNewCacheFolder.OnSuccess(worked =>
                {
                    //we are done?
                    onSuccess.Invoke();
                });
                oldCacheReferenceCopyFromNRPToNewCacheFolder.startTask(-1, true);
            });
        }

        private static void copyRelevantPhotos(int idx, List<SlideContainer> tours, FileX holoFolder,
            Action onFinished = null)
        {
            if (idx >= tours.Count)
            {
                onFinished?.Invoke();
                return;
            }
            copyRelevantImagesTo(tours[idx], holoFolder, progress => MainThread.InvokeAsync(() => { }), () =>
            {
                idx++;
                if (idx < tours.Count)
                {
                    copyRelevantPhotos(idx, tours, holoFolder, onFinished);
                }
                else
                {
                    //finish everything
                    onFinished?.Invoke();
                }
            });
        }

        #region helpers

        private static void copyRelevantImagesTo(this SlideContainer tour, FileX holoFolder, Action<int> progress = null,
            Action onFinish = null)
        {
            var waypoints = tour.getSlides();

            //check if copying is even necessary
            if (waypoints.Where(HoloModelExtensions.hasOneOrMoreLocalPhotos).ToList().Count > 0)
            {
                for (int i = 1; i <= waypoints.Count; i++)
                {
                    Slide waypoint = waypoints[i - 1];
                    List<LocalMarkerV3Photo> newLocalPathImageReferences = new List<LocalMarkerV3Photo>();


                    //check if waypoint.markerv3.360 is not used anywhere
                    if (!waypoint.hasOneOrMoreLocalPhotos())
                    {
                        continue; //jump to next waypoint
                    }

                    List<LocalMarkerV3Photo> photos = waypoint.markerV3.getLocal360Photos();
                    foreach (var photo in photos)
                    {
                        //generate new path from file name
                        FileX newPhotoLocation = new FileX(holoFolder, photo.localPhotoFile.name, false);
                        if (newPhotoLocation.exists ||
                            photo.localPhotoFile.copyTo(newPhotoLocation, false))
                        {
                            //add to new local path reference list
                            newLocalPathImageReferences.Add(new LocalMarkerV3Photo(newPhotoLocation));
                        }
                        else
                        {
                            Debug.LogError("Could not copy img " + photo + " to " + newPhotoLocation);
                        }
                    }

                    waypoint.setLocalPhotosForMarkerV3(newLocalPathImageReferences);
                    progress?.Invoke(100 * i / waypoints.Count);
                }
            }

            onFinish?.Invoke();
        }        

        #endregion
    }
}
