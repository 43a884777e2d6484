/*
 * Restores slide.markerType for slides left at "-1" after a canceled marker selection, taking the
 * type from the sliced type stored in markerV3. It also logs any markerType outside the known set.
 * The container variant visits the whole tree and passes each element through an as-cast, so
 * non-slides arrive as null and are ignored. Both variants report whether anything changed.
 */
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;

namespace UcHoloplayer.Controller.FixLogic
{
    /// <summary>
    /// Fixes marker selection slides which were canceled
    /// </summary>
    public static class FixMarkerSelectionCanceledSlides
    {
        /// <summary>
        /// Fixes marker selection slides which were canceled (values are stored inside markerV3 because slide.markerType was set to null)
        /// </summary>
        [System.Obsolete("Use slide.fixMarkerSelectionCanceled() if possible since not all slides are loaded at beginning")]
        public static bool fixMarkerSelectionCanceled(this SlideContainer self)
        {
            if (self.slides.isNullOrEmpty())
            {
                return false;
            }

            bool modelWasModified = false;

            self.visit(delegate (object elem)
            {
                // Elements that are not slides become null through the as-cast, and the slide
                // method returns false for them.
                modelWasModified |= fixMarkerSelectionCanceled(elem as Slide);
                return true;
            }, true);

            return modelWasModified;
        }

        /// <summary>
        /// Fixes marker selection slides which were canceled (values are stored inside markerV3 because slide.markerType was set to null)
        /// </summary>
        public static bool fixMarkerSelectionCanceled(this Slide slide)
        {
            bool modelWasModified = false;

            if (slide != null)
            {
                // For example, "-1" with markerV3.type "TYPE_SLICED_CUBE" becomes "TYPE_CUBE". A
                // markerV3 type matching neither case leaves "-1" in place but still reports a
                // modification.
                if (slide.markerV3 != null && slide.markerType == "-1")
                {
                    if (slide.markerV3.type == "TYPE_SLICED_CUBE")
                        slide.markerType = "TYPE_CUBE";
                    else if (slide.markerV3.type == "TYPE_SLICED_SPHERE_V3")
                        slide.markerType = "TYPE_SPHERE";

                    modelWasModified = true;
                }

                if (invalidSlideMarkerTypeValue(slide.markerType))
                {
                    Log.e("slide.json contained Unknown slide.markerType=" + slide.markerType);
                }
            }

            return modelWasModified;
        }

        /// <summary>
        /// Returns true only for a non-null value outside the six listed strings. Null and "-1"
        /// count as valid, so a slide still at "-1" is not logged.
        /// </summary>
        private static bool invalidSlideMarkerTypeValue(string markerType)
        {
            if (markerType == null)
                return false;

            switch (markerType)
            {
                case "TYPE_2D":
                    return false;
                case "TYPE_3D":
                    return false;
                case "NONE":
                    return false;
                case "-1":
                    return false;
                case "TYPE_SPHERE":
                    return false;
                case "TYPE_CUBE":
                    return false;
                default:
                    return true;

            }
        }


    }
}
