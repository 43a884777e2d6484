using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UnityEngine;

namespace UcHoloplayer.Controller.FixLogic
{
    /// <summary>
    /// Fix non existing local file names (from local cached models/objects which do not exist anymore)
    /// - Floorplan.localPath
    /// - SlicePack.localSources
    /// - MarkerV3.local360PhotosToUpload
    /// </summary>
    public static class FixNonExistingLocalFileNames
    {
        /// <summary>
        /// Fix non existing local file names (from local cached models/objects which do not exist anymore)
        /// </summary>
        [System.Obsolete("Use slide.fixNonExistingLocalFileNames() instead since not all slides are loaded at the beginning")]
        public static bool fixNonExistingLocalFileNames(this SlideContainer self)
        {
            bool modelWasModified = false;

            self.visit(delegate (object elem) { return fixNonExistingLocalFileNames(elem, ref modelWasModified); }, true);

            return modelWasModified;
        }

        /// <summary>
        /// Fix non existing local file names (from local cached models/objects which do not exist anymore)
        /// </summary>
        public static bool fixNonExistingLocalFileNames(this Slide self)
        {
            bool modelWasModified = false;

            self.visit(delegate (object elem) { return fixNonExistingLocalFileNames(elem, ref modelWasModified); }, true);

            return modelWasModified;
        }

        private static bool fixNonExistingLocalFileNames(object elem, ref bool modelWasModified)
        {
            try
            {
                Floorplan floorplan = elem as Floorplan;
                modelWasModified |= fixNonExistingLocalFileNames(floorplan);

                SlicePack slicePackFirstpass = elem as SlicePack;
                modelWasModified |= fixNonExistingLocalFileNames(slicePackFirstpass);

                MarkerV3 markerV3 = elem as MarkerV3;
                modelWasModified |= fixNonExistingLocalFileNames(markerV3);

                return true;
            }
            catch (System.Exception e)
            {
                Log.e(e);
            }
            return false;
        }

        private static bool fixNonExistingLocalFileNames(Floorplan f)
        {
            bool modelWasModified = false;

            //fix local file names which do not exist anymore (There was a bug)
            if (f != null)
            {
                if (f.localPathToFloorplanImg != null && f.localPathToFloorplanImg.exists == false)
                {
                    //if there is no url -> user needs to re download it from somewhere
                    if (f.url.isNullOrEmpty())
                        Log.e("The localPathToFloorplanImg will be set to null but floorplan URL was null as well!");

                    Log.e("f.localPathToFloorplanImg=" + f.localPathToFloorplanImg);
                    f.localPathToFloorplanImg = null;
                    modelWasModified = true;
                }
            }

            return modelWasModified;
        }

        private static bool fixNonExistingLocalFileNames(MarkerV3 m)
        {
            bool modelWasModified = false;

            //fix local file names which do not exist anymore (There was a bug)
            if (m != null && !m.local360PhotosToUpload.isNullOrEmpty())
            {
                int removedCount = m.local360PhotosToUpload.RemoveAll(delegate (LocalMarkerV3Photo x)
                {
                    return !x.localPhotoFile.isNotNullAndExists();
                });
                if (removedCount > 0)
                {
                    Log.e("removedCount=" + removedCount);
                    modelWasModified = true;
                }
            }

            return modelWasModified;
        }

        private static bool fixNonExistingLocalFileNames(SlicePack sp)
        {
            bool modelWasModified = false;

            //fix local file names which do not exist anymore (There was a bug)
            if (sp != null && !sp.localSources.isNullOrEmpty())
            {
                for (int i = 0; i < sp.localSources.Count; i++)
                {
                    FileX localSrc = sp.localSources[i];
                    if (!localSrc.isNotNullAndExists())
                    {
                        Log.e("setting localSrc to null: '" + localSrc + "'");
                        sp.localSources[i] = null;
                        modelWasModified = true;
                    }
                }
                //upload slices logic sets all localSrcs to null only when no localSrc exists
                //so we need to do so as well otherwise some holo logic could break
                HoloUploadLogicV2.clearLocalSourcesIfOnlyNullEntriesLeft(sp, warn: false);
            }

            return modelWasModified;
        }
    }
}
