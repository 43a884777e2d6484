using RenraVo.SimpleUi.Util;

namespace UcHoloplayer.DataModel
{
    /// <summary>
    /// The base version of a project is the copy of its last synced state (project details and slide container),
    /// kept in the project folder as the base of the next merge.
    /// </summary>
    public static class ProjectBaseVersionExtensions
    {
        public static FileX getBaseVersionOfProjectJsonFile(this Project self)
        {
            return self.getProjectFolder().getChild(Project.BASE_VERSION_FILE_NAME, false);
        }

        public static FileX getBaseVersionOfSlideContainerJsonFile(this Project self)
        {
            return self.getProjectFolder().getChild(SlideContainer.BASE_JSON_FILE, false);
        }

        /// <summary>
        /// Folder to download the base version into when there is no local copy of it
        /// </summary>
        public static FileX getBaseVersionFolder(this Project self)
        {
            return self.getProjectFolder().getChild("baseVersion", false);
        }

        /// <returns>null if there is no base version</returns>
        public static Project loadBaseVersionOfProjectFromJsonFile(this Project self)
        {
            FileX f = self.getBaseVersionOfProjectJsonFile();
            return f.isNotNullAndExists() ? f.loadJsonFile<Project>() : null;
        }

        /// <returns>null if there is no base version</returns>
        public static SlideContainer loadBaseVersionOfSlideContainerFromJsonFile(this Project self)
        {
            FileX f = self.getBaseVersionOfSlideContainerJsonFile();
            return f.isNotNullAndExists() ? f.loadJsonFile<SlideContainer>() : null;
        }

        /// <summary>
        /// Stores the project and its slide container (with all slide nodes) as the new base version
        /// </summary>
        public static void saveAsBaseVersionToJsonFile(this Project self, SlideContainer sc)
        {
            if (sc != null)
            {
                MergeManager.loadAllSlideNodes(sc.slides);
                IO.saveToJsonFile(sc, self.getBaseVersionOfSlideContainerJsonFile());
            }
            IO.saveToJsonFile(self, self.getBaseVersionOfProjectJsonFile());
        }
    }
}
