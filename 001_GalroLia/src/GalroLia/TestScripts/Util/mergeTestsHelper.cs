/*
 * Collects one slide container from each direct subfolder of a folder into a list the caller owns.
 */
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia.TestScripts.Util
{
    public static class MergeTestsHelper
    {
        public static void getAllSlidesJsonInChildren(FileX parentFolder, List<SlideContainer> slideContainers, string slidesJsonFileName)
        {
            parentFolder.getChildren().ForEach(child => {
                // Plain files are skipped. Containers are appended, so existing entries in the
                // list stay.
                if (child.isDirectory())
                {
                    var container = UploadTestsHelper.getSlideContainerNProjectInFolder(slidesJsonFileName, child);
                    slideContainers.Add(container);
                }
            });
        }
    }
}
