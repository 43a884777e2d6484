using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;

namespace UcHoloplayer.Controller.FixLogic
{
    /// <summary>
    /// Fix slides without any holo content which would cause errors on uploads to server (0KB slices.Default files, etc)
    /// </summary>
    public static class FixEmtpySlides
    {

        /// <summary>
        /// Fix slides without any holo content which would cause errors on uploads to server (0KB slices.Default files, etc)
        /// </summary>
        public static bool fixEmptySlides(this SlideContainer self)
        {
            return self.collectAllLoadedSlidesRecursively().fixEmptySlides();
        }

        /// <summary>
        /// Fix slides without any holo content which would cause errors on uploads to server (0KB slices.Default files, etc)
        /// </summary>
        public static bool fixEmptySlides(this IEnumerable<Slide> self)
        {
            if (self.isNullOrEmpty())
            {
                return false;
            }

            List<Slide> toDeleteSlides = new List<Slide>();

            //pass 1: collect all slides
            foreach (Slide slide in self)
            {
                if (slide.isInvalidAndShouldBeDeletedFromContainer())
                {
                    toDeleteSlides.Add(slide);
                }
            }

            //pass 2: actually delete all slides
            toDeleteSlides.ForEach(slide => slide.removeSlideFromHolo());

            return !toDeleteSlides.isNullOrEmpty();
        }

        private static bool isInvalidAndShouldBeDeletedFromContainer(this Slide self)
        {

            //if the slide is a 360 panoramic/video/image photo and the slice pack and local photos are empty then it should be deleted
            //because without the images the slide will not be displayed in the web viewer/hololens/phone app and causes upload errors!
            if (self != null && self.is360Slide())
            {
                if (self.markerV3 == null)
                {
                    return true;
                }
                else
                {
                    if (self.markerV3.slices.isNullOrEmpty() && self.markerV3.local360PhotosToUpload.isNullOrEmpty())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
