using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;

namespace UcHoloplayer.Controller.FixLogic
{
    /// <summary>
    /// Can fix a bug in version < v3.6.2 where a null value was inside a list
    /// </summary>
    public static class FixNullEntriesInLists
    {

        /// <summary>
        /// Can fix a bug in version < v3.6.2 where a null value was inside a list
        /// </summary>
        [System.Obsolete("Use slide.fixNullSlides instead since not all slides are loaded from the beginning")]
        public static bool fixNullSlides(this SlideContainer self)
        {
            if (self.slides.isNullOrEmpty())
            {
                return false;
            }

            bool modelWasModified = false;

            //v3.6.1 contained a bug where a null value was set in the list
            int removedCount = self.slides.RemoveAll(delegate (Slide childSlide)
            {
                return childSlide == null;
            });
            if (removedCount > 0)
                modelWasModified = true;

            self.visit(delegate (object elem)
            {
                modelWasModified |= fixNullEntries(elem);
                return true;
            }, true);

            return modelWasModified;
        }

        /// <summary>
        /// Can fix a bug in version < v3.6.2 where a null value was inside a list
        /// </summary>
        public static bool fixNullSlides(this Slide self)
        {
            bool modelWasModified = false;

            self.visit(delegate (object elem)
            {
                modelWasModified |= fixNullEntries(elem);
                return true;
            }, true);

            return modelWasModified;
        }

        private static bool fixNullEntries(object elem)
        {
            bool modelWasModified = false;

            Slide slide = elem as Slide;
            if (slide != null && slide.hasLoadedSlideNodes())
            {
                //v3.6.1 contained a bug where a null value was set in the list
                int removedCount = slide.slideNodesV2.RemoveAll(delegate (Slide childSlide)
                {
                    return childSlide == null;
                });
                if (removedCount > 0)
                    modelWasModified = true;
            }

            SlicePack slicePackFirstpass = elem as SlicePack;
            if (slicePackFirstpass != null)
            {
                //v3.6.1 contained a bug where a null value was set in the list
                if (!slicePackFirstpass.sources.isNullOrEmpty())
                {
                    for (int i = 0; i < slicePackFirstpass.sources.Count; i++)
                    {
                        string s = slicePackFirstpass.sources[i];
                        //[null, null, null, null, null, null, null, null, null, null, null, null]
                        if (s == null)
                        {
                            slicePackFirstpass.sources = null;
                            Log.e("fixed null in slices.source[" + i + "]");

                            modelWasModified = true;
                            break;
                        }
                    }
                }

                //v3.6.1 contained a bug where a null value was set in the list
                if (!slicePackFirstpass.localSources.isNullOrEmpty())
                {
                    for (int i = 0; i < slicePackFirstpass.localSources.Count; i++)
                    {
                        FileX s = slicePackFirstpass.localSources[i];
                        //[null, null, null, null, null, null, null, null, null, null, null, null]
                        if (s == null)
                        {
                            slicePackFirstpass.localSources = null;
                            Log.e("fixed null in slices.localSources[" + i + "]");

                            modelWasModified = true;
                            break;
                        }
                    }
                }
            }

            return modelWasModified;
        }
    }
}
