using System.Collections.Generic;
using RenraVo.SimpleUi.Util;

namespace UcHoloplayer.DataModel
{
    /// <summary>
    /// Loads the child slides of a slide lazily from the file the project keeps them in
    /// (projectFolder/sId/slideNodesOf{sId}.json, format 2.5). One loader per project, see registerSlideNodesLoaderProvider.
    /// </summary>
    public class SlideNodesLoader
    {
        /// <summary>
        /// JSON content of a slide nodes file
        /// </summary>
        public class ExternalSlidesWrapper
        {
            public List<Slide> slideNodes;
        }

        private readonly FileX projectFolder;

        public SlideNodesLoader(FileX projectFolder)
        {
            this.projectFolder = projectFolder;
        }

        /// <summary>
        /// Loads the child slides of s if s has some that are not loaded and the loader of its project provides them
        /// </summary>
        public static void ifPossibleLoadSlideNodesInto(Slide s)
        {
            if (s == null || s.slideNodesSummary.isNullOrEmpty())
            {
                return;
            }
            SlideNodesLoader loader = IoC.inject<SlideNodesLoader>(s);
            if (loader != null)
            {
                loader.loadSlideNodesInto(s);
            }
        }

        private void loadSlideNodesInto(Slide s)
        {
            FileX file = s.getExtractedSlideNodesFile(projectFolder);
            if (!file.isNotNullAndExists())
            {
                return;
            }
            ExternalSlidesWrapper wrapper = file.loadJsonFile<ExternalSlidesWrapper>();
            if (wrapper != null && wrapper.slideNodes != null)
            {
                s.slideNodesV2 = wrapper.slideNodes;
            }
        }
    }
}
