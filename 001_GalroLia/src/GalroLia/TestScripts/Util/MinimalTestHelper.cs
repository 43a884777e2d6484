/*
 * Prepares test project folders. The first public method unzips every .zip file from a source
 * folder into the projects folder from UnitTestsHelper. The second public method then walks that
 * projects folder recursively for slides.json files, loads each one and saves it back in place.
 * Before saving, it resets the sibling projectDescr.json of any container whose containerFileName
 * matches one fixed string. Callers must run the extraction step first, because the second step
 * throws if the projects folder does not exist.
 */
using System.Collections.Generic;
using UcHoloplayer.DataModel;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia.TestScripts.Util
{
   public static class MinimalTestHelper
   {
      /// <summary>
      /// Rewrites projectDescr.json in the given folder in place. It loads the file, sets
      /// modifiedAt to a fixed value and status to Synced, and saves it back to the same file.
      /// </summary>
      private static void resetProjectLastModifiedDate(FileX parentDir)
      {
         FileX projectJson = parentDir.getChild("projectDescr.json");
         Project project = projectJson.loadJsonFile<Project>();
         project.modifiedAt = 1485997260;
         project.status = HoloStatus.Synced; //because I've changed its modifiedDate only artifically
         IO.saveToJsonFile(project, projectJson);
      }

      public static void extractAllTestProjectZipsToProjectFolder(FileX minimalTestProjects)
      {
         // A missing source folder is created and then opened with ShareHelper; a fresh folder is
         // empty, so the loop below extracts nothing.
         if (!minimalTestProjects.exists)
         {
            ShareHelper.openFile(minimalTestProjects.createDirIfNeeded());
         }

         FileX projectsFolder = UnitTestsHelper.getProjectsFolder();

         List<FileX> children = minimalTestProjects.getChildren();
         foreach (FileX child in children)
         {
            // The check ignores case, so "Tour.ZIP" matches as well as "tour.zip".
            if ("zip".Equals(child.extension.ToLower()))
            {
               ZipHelper.unzip(child, projectsFolder);
            }
         }
      }

      /// <summary>
      /// Recurses depth-first into every subdirectory. The name check ignores case, and the HashSet
      /// keeps each slides.json file only once.
      /// </summary>
      private static void collectSlideContainerFiles(HashSet<FileX> allSlideContainerFiles, FileX folder)
      {
         List<FileX> children = folder.getChildren();
         foreach (FileX child in children)
         {
            if (child.isDirectory())
            {
               collectSlideContainerFiles(allSlideContainerFiles, child);
            }
            else if ("slides.json".Equals(child.name.ToLower()))
            {
               allSlideContainerFiles.Add(child);
            }
         }
      }

      public static void fixAllLocalFilePathesInProjectsFolder()
      {
         HashSet<FileX> allSlideContainerFiles = new HashSet<FileX>();
         FileX projectsFolder = UnitTestsHelper.getProjectsFolder();
         if (!projectsFolder.exists)
         {
            // This guards the order of calls: extractAllTestProjectZipsToProjectFolder must have
            // created this folder first.
            throw new System.Exception("Projects folder not found, should have been created by the unzip logic of this test");
         }
         collectSlideContainerFiles(allSlideContainerFiles, projectsFolder);

         foreach (FileX file in allSlideContainerFiles)
         {
            SlideContainer scJson = file.loadJsonFile<SlideContainer>();

            // Only this exact containerFileName triggers the projectDescr.json reset in the
            // container's own folder.
            if (scJson.containerFileName.Equals("Do not delete this Holo"))
            {
               resetProjectLastModifiedDate(file.parentDir);
            }

            // Every collected container is saved back to its own file, whether or not it matched
            // above.
            IO.saveToJsonFile(scJson, file);
         }

      }
   }
}
