/*
 * Collects the slides JSON files in a project folder, newest first, and loads a project
 * description from JSON. When the description sits inside a zip archive, the archive is attached
 * to the project as its path.
 */
using System.Collections.Generic;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.Util;
using UnityEngine.Events;
using static ZentaFen.TourManager;

public class HoloLoader
{
    
		public static List<FileX> getAllSlidesJsonInProjFolderV2(FileX projectFolder)
		{
			List<FileX> foundSlidesJson = new List<FileX>();
			projectFolder.getChildren().ForEach(child =>
			{
				if (child.isFile() && child.hasFileExtension("json") && child.getFileName().Contains("slides"))
				{
					foundSlidesJson.Add(child);
				}
			});
			// Sorting by last-modified time and then reversing puts the most recently modified
			// slides file at index 0.
			foundSlidesJson.Sort(FileX.compareBylastModified);
			foundSlidesJson.Reverse();
			return foundSlidesJson;
		}
		#region slides.holo loader

		public static Project loadProjDescFromFile(FileX projectJsonFile)
		{
			if (!"projectDescr.json".Equals(projectJsonFile.getFileName()))
			{
				Log.e("should be projectDescr.json but was projectJsonFile.getFileName()=" + projectJsonFile.getFileName());
			}

			Project proj = projectJsonFile.loadJsonFile<Project>();
			// Only a zip parent is stored as the project path; for a plain folder parent the
			// project is returned as loaded.
			if (projectJsonFile.parentDir is ZipFileX)
			{
				proj._projectPathV2 = projectJsonFile.parentDir;
			}
			return proj;
		}

		#endregion
}
