/*
 * Rewrites stored file URLs that lack the slash after the storage host, turning the broken prefix
 * into the valid one, across a project and its slide model. The Project extension checks only its
 * fileUrl. The Slide and SlideContainer extensions walk their trees with visit and hand each
 * visited object to the private object overload. That overload checks slide thumbnails, floor plan
 * URLs, MarkerV3 thumbnail and origin image URLs, and SlicePack sources. Each method returns
 * whether the model changed, so callers know whether to persist it.
 */
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;

namespace UcHoloplayer.Controller.FixLogic
{

    //this method contains a method which fixes an old typo in all broken urls in holo project

    /// <summary>
    /// Fix a bug in version < 3.6.2 where "https://storage.googleapis.comholo-files which had the slash error
    /// </summary>
    public static class FixBrokenUrls
    {

        /// <summary>
        /// The two prefixes differ only by the slash after the host, so "...comholo-files/a.png"
        /// becomes "...com/holo-files/a.png".
        /// </summary>
        public const string brokenUrlPrefix = "https://storage.googleapis.comholo-files/";
        public const string validUrlPrefix = "https://storage.googleapis.com/holo-files/";

        public static void fixBrokenUrls(this Project self)
        {
            // Null or empty fileUrl leaves the project unchanged and keeps the Contains call below
            // from running on a null string.
            if (self.fileUrl.isNullOrEmpty())
            {
                return;
            }

            if (self.fileUrl.Contains(brokenUrlPrefix))
                self.fileUrl = replaceBrokenUrlPrefix(self.fileUrl);
        }

        private static string replaceBrokenUrlPrefix(string brokenUrl)
        {
            // String.Replace rewrites every occurrence of the broken prefix, not only a leading
            // one.
            return brokenUrl.Replace(brokenUrlPrefix, validUrlPrefix);
        }

        /// <summary>
        /// Fix a bug in version < 3.6.2 where "https://storage.googleapis.comholo-files which had the slash error
        /// </summary>
        [System.Obsolete("Use slide.fixBrokenUrls instead since not all slides are loaded at the beginning")]
        public static bool fixBrokenUrls(this SlideContainer self)
        {
            if (self == null || self.slides.isNullOrEmpty())
            {
                return false;
            }

            bool modelWasModified = false;

            // The delegate captures modelWasModified, so each element ORs its own result into it;
            // an exception for one element is logged and the delegate hands false to visit instead
            // of true.
            self.visit(delegate (object elem)
            {
                try
                {
                    modelWasModified |= fixBrokenUrls(elem);
                    return true;
                }
                catch (System.Exception e)
                {
                    Log.e(e);
                    return false;
                }
            }, true);

            return modelWasModified;
        }

        public static bool fixBrokenUrls(this Slide self)
        {
            bool modelWasModified = false;

            self.visit(delegate (object elem)
            {
                try
                {
                    modelWasModified |= fixBrokenUrls(elem);
                    return true;
                }
                catch (System.Exception e)
                {
                    Log.e(e);
                    return false;
                }
            }, true);

            return modelWasModified;
        }

        /// <summary>
        /// The as-casts let one object be tested against every type below, and each matching field
        /// is fixed independently; a non-matching object falls through and returns false.
        /// </summary>
        private static bool fixBrokenUrls(object elem)
        {
            bool modelWasModified = false;

            Slide slide = elem as Slide;
            if (slide != null && !slide.thumbnailUrl.isNullOrEmpty() && slide.thumbnailUrl.Contains(brokenUrlPrefix))
            {
                slide.thumbnailUrl = replaceBrokenUrlPrefix(slide.thumbnailUrl);
                modelWasModified = true;
            }

            Floorplan floorplan = elem as Floorplan;
            if (floorplan != null && !floorplan.url.isNullOrEmpty() && floorplan.url.Contains(brokenUrlPrefix))
            {
                floorplan.url = replaceBrokenUrlPrefix(floorplan.url);
                modelWasModified = true;
            }

            MarkerV3 markerV3 = elem as MarkerV3;
            if (markerV3 != null)
            {
                if (!markerV3.thumbnail.isNullOrEmpty() && markerV3.thumbnail.Contains(brokenUrlPrefix))
                {
                    markerV3.thumbnail = replaceBrokenUrlPrefix(markerV3.thumbnail);
                    modelWasModified = true;
                }
                if (!markerV3.originImageUrl.isNullOrEmpty() && markerV3.originImageUrl.Contains(brokenUrlPrefix))
                {
                    markerV3.originImageUrl = replaceBrokenUrlPrefix(markerV3.originImageUrl);
                    modelWasModified = true;
                }

                // Any visited MarkerV3 with onServer false is switched to true and counted as a
                // modification, even when none of its URLs had the broken prefix.
                if (markerV3.onServer == false)
                {
                    markerV3.onServer = true;
                    modelWasModified = true;
                }
            }

            SlicePack slicePack = elem as SlicePack;
            if (slicePack != null && !slicePack.sources.isNullOrEmpty())
            {
                for (int i = 0; i < slicePack.sources.Count; i++)
                {
                    // Null or empty entries are skipped and left in place; each broken entry is
                    // replaced at the same index, so list length and order are kept.
                    if (!slicePack.sources[i].isNullOrEmpty() && slicePack.sources[i].Contains(brokenUrlPrefix))
                    {
                        slicePack.sources[i] = replaceBrokenUrlPrefix(slicePack.sources[i]);
                        modelWasModified = true;
                    }
                }
            }

            return modelWasModified;
        }
    }
}
