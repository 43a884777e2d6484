/*
 * Migrates legacy local project data into the current projects folder. moveProjectsToCorrectFolder
 * runs two independent steps, each in its own try block, so an exception in one is logged and the
 * other still runs. The first step moves project folders out of Zenterio/Projects unless the new
 * folder already holds migrated projects. The second copies *.tour files from JobWalkTours/Tours
 * into per-tour project folders as slides.json and renames the originals.
 */
using System;
using System.Linq;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.Util;
using Newtonsoft.Json;

namespace ZentaFen
{
    public static class MoveOldTours
    {
        [Obsolete("only for porting old projects to the new correct location")]
        public static void moveProjectsToCorrectFolder()
        {
            try
            {
                MoveEuProjectsToZenteRioEUFolder();
            }
            catch (Exception e)
            {
                Log.e(e);
            }

            try
            {
                MoveToursFromJobWalkToursFolder();
            }
            catch (Exception e)
            {
                Log.e(e);
            }
        }

        private static bool MoveEuProjectsToZenteRioEUFolder()
        {
            var root = IO.getFolderForUserFriendlyInteraction("Zenterio", false, true);
            // dont cache this folder!

            if (!root.isNotNullAndExists())
            {
                return false;
            }

            var oldEuProjFolder = root.getChild("Projects");

            if (!oldEuProjFolder.isNotNullAndExists())
            {
                return false;
            }

            var newProjectsFolder = LoadProjectExtension.getHoloProjectsFolder();

            // check if the old migration is already done... if the new folder has proj. folder
            // that's more nested down  ("projDir/projId/projDescr.json")
            // In older versions projects were saved directly to root Zenterio folder
            //    ("projId/projDescr.json")

            if (newProjectsFolder.isNotNullAndExists())
            {
                // The migration counts as already done if any direct subfolder of the new projects
                // folder contains projectDescr.json.
                var projFolders = newProjectsFolder.getChildren()
                    .Filter(f => f.isDirectory() && f.getChild("projectDescr.json").isNotNullAndExists());

                if (projFolders.Count() > 0)
                {
                    return false;
                }
            }

            var oldProjectFolders = oldEuProjFolder.getChildren()
                .Filter(f => f.isDirectory());

            var anyProjectMoved = false;
            foreach (var oldProjectFolder in oldProjectFolders)
                anyProjectMoved |= moveProjectToCorrectFolderIfItsNotUploadedToIxviDex(oldProjectFolder);

            return anyProjectMoved;
        }

        private static bool moveProjectToCorrectFolderIfItsNotUploadedToIxviDex(FileX sourceFolder)
        {
            var projJsonFile = sourceFolder.getChild("projectDescr.json");

            if (!projJsonFile.isNotNullAndExists())
            {
                return false;
            }
            var proj = projJsonFile.loadJsonFile<Project>();

            // Folders whose description has no id are left where they are.
            if (proj.id.isNullOrEmpty())
            {
                return false;
            }

            long id;
            // Projects with a numeric id stay in place; only ids that don't parse as long are
            // moved. For example, "12345" stays and "abc-1" is moved.
            if (long.TryParse(proj.id, out id))
            {
                return false;
            }

            // The target keeps the source folder's name under the current projects folder.
            var targetFolder = LoadProjectExtension.getHoloProjectsFolder().getChild(sourceFolder.name);

            var moved = sourceFolder.moveTo(targetFolder);
            if (!moved)
            {
                Log.e("The EU project could not be moved to the new folder " + targetFolder);
                return false;
            }
            return true;
        }

        private static void MoveToursFromJobWalkToursFolder()
        {
            var jobWalkTours = new FileX(getOldSdCardFolderForPortingOutdatedTours(), "Tours", false);
            if (!jobWalkTours.isNotNullAndExists())
            {
                return;
            }

            var outdatedTours = jobWalkTours.getChildren();
            foreach (var tour in outdatedTours)
            {
                // Only files whose extension equals "tour" exactly, with case mattering, are
                // ported; everything else is ignored.
                if(!"tour".Equals(tour.extension)) continue;

                // Each tour has its own try block, so one failing file doesn't stop the rest.
                try
                {
                    var tourName = tour.GetFileNameWithoutExtension();
                    if (tourName.isNullOrEmpty())
                    {
                        continue;
                    }

                    // Each tour becomes a project folder named after the file without its
                    // extension, with the tour copied into it as slides.json.
                    var newHoloFolder = new FileX(LoadProjectExtension.getHoloProjectsFolder(), tourName, false).createDirIfNeeded();

                    var newTourFile = new FileX(newHoloFolder, "slides.json", true);
                    tour.copyTo(newTourFile);
                    
                    // The original is renamed only after the copy, e.g. "a.tour" to
                    // "a.tour.moved.bak". Its extension then no longer matches "tour", so a later
                    // run skips it.
                    tour.renameFile($"{tour.getFileName()}.moved.bak");
                }
                catch (Exception e)
                {
                    Log.e(e);
                }
            }
        }

        private static FileX getOldSdCardFolderForPortingOutdatedTours() {
            // don't cache this folder!
            var jobWalkTours = IO.getFolderForUserFriendlyInteraction("JobWalkTours", false, false);

            // On iOS a folder outside the persistent data path is only logged. The folder is still
            // returned and used.
            if (SystemHelper.is_iOS() && !jobWalkTours.getFullPath().StartsWith(IO.persistentDataPath)) {
                Log.e("All persistent files have to be in a subfolder of IO.persistentDataPath, otherwise on iOS this will not work");
                Log.e("   > jobWalkTours.getFullPath()=" + jobWalkTours.getFullPath());
                Log.e("   > IO.persistentDataPath     =" + IO.persistentDataPath);
            }

            return jobWalkTours;
        }
    }
}
