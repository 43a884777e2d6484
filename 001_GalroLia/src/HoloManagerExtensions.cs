/*
 * Extension methods that keep a project's files on disk and its metadata in step.
 * moveHoloFilesToCorrectFolderV2 moves files from a sibling folder named after projectFileName
 * into the project folder and points floor-plan images at their new location. updateProjectValues
 * copies server fields onto a local project but keeps the local status, then compares the two
 * objects as JSON to catch any field it missed. updateJson and saveToJson write the project
 * description on the main thread. SlideContainer.saveToJson schedules the slides.json write as a
 * delayed task keyed by the project's creation time. saveSlideJsonFileWithBackups writes to a temp
 * file first, turns the previous slides.json into a timestamped backup, trims old files and
 * renames the temp file into place.
 */
using System;
using System.Collections.Generic;
using UcHoloplayer.DataModel;
using UnityEngine;
using CaldaDor.DataModel;
using ZentaFen;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using System.Linq;
using CaldaDor;

public static class HoloManagerExtensions
{
    /// <summary>
    /// A project counts as loaded only when its slide container field is set;
    /// assertStatusTransitionV2 relies on this to decide whether to check assets.
    /// </summary>
    public static bool isSlideContainerLoaded(this Project p)
    {
        return p._jwSlideContainer != null;
    }

    public static void moveHoloFilesToCorrectFolderV2(this Project proj, FileX correctTargetDir = null)
	{
		SlideContainer _tour = TourManager.getSlideContainer(proj);

		if (correctTargetDir == null)
		{
			correctTargetDir = LoadProjectExtension.getProjectFolder(proj);
		}
		// The legacy folder sits beside the target directory and is named by proj.projectFileName,
		// so files move across one level; if that folder does not exist the method does nothing.
		FileX legecyHoloFolder = correctTargetDir.parentDir.getChild(proj.projectFileName, true);
		if (legecyHoloFolder.isNotNullAndExists())
		{
			var holoFiles = legecyHoloFolder.getChildren();
			foreach (FileX each in holoFiles)
			{
				each.moveTo(correctTargetDir.getChild(each.getFileName(), false), false);
			}
			// the floor plans moved along: point their local images at the new folder
			if (_tour != null) UcHoloplayer.Controller.VisitorSlideContainerWalker.visit(_tour, elem => { var fp = elem as Floorplan;
				var moved = fp?.localPathToFloorplanImg == null ? null : fp.getFloorplanFolder(correctTargetDir).getChild(fp.localPathToFloorplanImg.getFileName());
				if (moved.isNotNullAndExists()) { fp.localPathToFloorplanImg = moved; } return true; });
			// The file name is cleared and saved only for projects with a valid id; otherwise the
			// emptied legacy folder is kept and projectFileName still points at it. A failed
			// delete is only logged because the files have already moved.
			if (proj != null && proj.hasValidId())
			{
				proj.projectFileName = null;
				proj.updateJson();

				try
				{
					legecyHoloFolder.aEx_delete();
				}
				catch (Exception e)
				{
					Log.e(e);
				}
			}
		}
	}



	internal static void updateList(this Project self, List<Project> listProj)
	{
		if (listProj.isNullOrEmpty())
		{
			return;
		}
		for (int i = 0; i < listProj.Count; i++)
		{
			// Despite its name, hasFileName is true when the name is null or empty. Such entries
			// match self by id, and all other entries match by equal projectFileName.
			bool hasFileName = listProj[i].projectFileName.isNullOrEmpty();
			if (hasFileName)
			{
				if (listProj[i].id.Equals(self.id))
				{
					listProj.Replace(listProj[i], self);
				}
				continue;
			}
			bool hasSameFileName = listProj[i].projectFileName.Equals(self.projectFileName);
			if (hasSameFileName)
			{
				listProj.Replace(listProj[i], self);
			}
		}
	}
	/// <summary>
	/// Used after downlading a online version of same project (Upload or Download)
	/// </summary>
	internal static void updateProjectValues(this Project p, Project newProjValues)
	{
		p.fileUrl = newProjValues.fileUrl;
		p.tags = newProjValues.tags;
		p.thumbnailUrl = newProjValues.thumbnailUrl;
		p.totalSize = newProjValues.totalSize;
		p.view = newProjValues.view;
		p.views = newProjValues.views;
		p.name = newProjValues.name;
		p.originalCreatorId = newProjValues.originalCreatorId;
		p.modifiedAt = newProjValues.modifiedAt;
		p.lastDownloadedAt = newProjValues.lastDownloadedAt;
		p.createdAt = newProjValues.createdAt;
		p.description = newProjValues.description;
		p.creatorId = newProjValues.creatorId;
		p.accessLevel = newProjValues.accessLevel;
		p.projectType = newProjValues.projectType;
		p.currentUserRights = newProjValues.currentUserRights;
		p.featureRoles = newProjValues.featureRoles;
		p.creatorRoles = newProjValues.creatorRoles;
		p.projectZipSize = newProjValues.projectZipSize;
		p.authorities = newProjValues.authorities;
		p.categories = newProjValues.categories;
		p.paid = newProjValues.paid;
		p.lastModifiedInDB = newProjValues.lastModifiedInDB;
		p.fileUrlVersions = newProjValues.fileUrlVersions;
		p.isNew = newProjValues.isNew;
		// A shrinking sqrftUse is only logged; the smaller value is still copied on the next line.
		AssertIsTrue(newProjValues.sqrftUse >= p.sqrftUse, "SquareFeet changed from " + p.sqrftUse + " to " + newProjValues.sqrftUse); // can only grow
		p.sqrftUse = newProjValues.sqrftUse;
		p.sqftUsed = newProjValues.sqftUsed;
		p.address = newProjValues.address;
		p.archivingState = newProjValues.archivingState;
		p._projectPathV2 = newProjValues._projectPathV2;
		p.clientName = newProjValues.clientName;
		p.rootFolderId = newProjValues.rootFolderId;
		p.parentId = newProjValues.parentId;
		// The local status always wins. newProjValues.status is overwritten with p.status, which
		// changes the passed object, so the JSON comparison below does not report status as a
		// difference. An incoming status that differs and is not Synced is logged first.
		if (p.status != newProjValues.status) {
			if (newProjValues.status != HoloStatus.Synced) {
				Log.e("The passed newProjValues.status = " + newProjValues.status + " differs from the current p.status=" + p.status);
			}
			newProjValues.status = p.status;
		}
		// Every serialized field must match after the copy, so a new Project field has to be added
		// to the assignments above or this check reports it.
		RenraVo.SimpleUi.Util.IO.assertEqualJson<Project>(p, newProjValues, "updateProjectValues did not copy everything from b into a!");
	}

    private static void AssertIsTrue(bool shouldBeTrue, string error)
    {
		if (!shouldBeTrue) {
			Log.e(error);
		}
    }

	public static void updateJson(this Project proj)
	{
		// A project in Merging status is not written at all, and its UI status message is left
		// unchanged.
		if (proj.status.Equals(HoloStatus.Merging))
		{
			Log.e("project.updateJson was called on a project that is currently merging, will NOT persist this status");
			return;
		}

		proj.saveToJson();
		proj.setStatusMessageInUi(String.Empty);

	}
	/// <summary>
	/// Changes here must be synchronized with updateProjectValues!
	/// </summary>
	internal static void saveToJson(this Project self, Action<bool> onSaved = null)
	{
		// The whole save is queued to the main thread, so this method returns before the file is
		// written. onSaved reports false for a missing name, a missing folder or a write error; in
		// the last case the exception is rethrown after the callback.
		MainThread.InvokeAsync(() => {
			if (self.name.isNullOrEmpty())
			{
				Log.e("name of project was null or emtpy, must be an very old tour! ");
				onSaved.InvokeIfNotNull(false);
				return;
			}
			FileX projFolder = LoadProjectExtension.getProjectFolder(self);
			if (projFolder == null)
			{
				Log.e("Could not get project folder for " + self);
				onSaved.InvokeIfNotNull(false);
				return;
			}


			FileX tourJsonFile = LoadProjectExtension.getProjectDescrJsonFile(self);
			try
			{
				IO.saveToJsonFile(self, tourJsonFile);
				onSaved.InvokeIfNotNull(true);
			}
			catch (Exception exc)
			{
				Log.e("Tour " + self + " could not be saved to " + tourJsonFile);
				onSaved.InvokeIfNotNull(false);
				throw exc;
			}

		});
	}



	/// <summary>
	/// We should only save the raw or minified version of the slide container into the slides.json
	/// </summary>
	internal static void saveToJson(this SlideContainer self, Project proj) 
	{
        // The task key is built from proj.createdAt and the delay is 500. Any exception, including
        // the null-slides case below, is raised inside the task rather than at the call site.
        DelayedTaskExecutor.instance(true).addDelayedTask("slideContainer.saveToJson_" + proj.createdAt, 500, ()=>{
            var sw = new StopwatchV2("SlideCointainer saveToJson");
            if (self.slides == null)
            {
                throw Log.e("trying to save a slide container, where its slides==null, proj: "+proj);
            }
            if (self.containerFileName.isNullOrEmpty())
            {
                Debug.LogWarning("containerFileName of project " + self + " was null or emtpy, must be an old or a downloaded tour! ");
            }
            FileX file = LoadProjectExtension.getSlideContainerFileUnzipped(proj);
            saveSlideJsonFileWithBackups(self, file);
            MainThread.InvokeAsync(delegate
            {
                EventBus.Broadcast("SlideContainer saved to json", self);
            });
        });
	}

    [Obsolete("Use HoloLoader.getAllSlidesJsonInProjFolderV2 instead")]
	public static List<FileX> getAllSlidesJsonInProjFolder(this Project proj)
	{
		FileX projFolder = LoadProjectExtension.getProjectFolder(proj);
		return HoloLoader.getAllSlidesJsonInProjFolderV2(projFolder);
	}

	/// <summary>
	/// Keeps files that have a json extension and a name containing "slides", then reverses the
	/// order given by FileX.compareBylastModified.
	/// </summary>
	public static List<FileX> getAllSlidesJsonFromProjectFolder(this Project proj, FileX projectFolder)
	{
		List<FileX> foundSlidesJson = new List<FileX>();
		projectFolder.getChildren().ForEach((child) =>
		{
		    if (child.isFile() && 
		    	child.hasFileExtension("json") && 
		    	child.getFileName().Contains("slides"))
			{
				foundSlidesJson.Add(child);
			}
		});
		foundSlidesJson.Sort(FileX.compareBylastModified);
		foundSlidesJson.Reverse();
		return foundSlidesJson;
	}
	/// <summary>
	/// Once the folder holds more than this many slides json files, entries are removed from the
	/// end of the list until this many remain.
	/// </summary>
	private static int MAX_SLIDES_JSON_IN_FOLDER = 10;
	// for slides.json
	private static string addTimestampToFile(FileX tourFile)
	{
			// For example, slides.json becomes slides_<unix timestamp>.json; the same pattern with
			// a temp_ prefix names the temporary file.
			return tourFile.GetFileNameWithoutExtension() + "_" + ServerDate.getLocalDateTime().toUnixTimestamp() + ".json";
	}

    //for slides.json
	//within saveToJson
	private static double MIN_TIME_BACKUP_SLIDES_JSON = 1;
	public static void saveSlideJsonFileWithBackups(this SlideContainer self, FileX slidesJson)
	{
		// show warning if there is not enough memory... Sadly not reliable...
		MemoryWarningUI.showMemoryWarningIfNeeded();

		// just save to a temp name now, so the original isn't changed if an Exception gets thrown
		// (not the backup's name, which the previous slides.json is renamed to below)
		FileX tempSlidesJsonFile = new FileX(slidesJson.parentDir, "temp_" + addTimestampToFile(slidesJson));
		try
		{
	        self.saveRawSlideContainerIntoJsonFile(tempSlidesJsonFile);
		}
		catch (Exception exc)
		{
			throw exc;
		}

		var allSlidesJson = HoloLoader.getAllSlidesJsonInProjFolderV2(slidesJson.parentDir);

		// Rename previous slides.json to slides_<timestamp>.json
		String slidesJsonPath = slidesJson.path;
		if (!allSlidesJson.isNullOrEmpty())
		{
			// The reference file is entry index 2 when the list holds more than three files, and
			// the first entry otherwise; its last-modified time drives the age check below.
			FileX secondLastSlidesJson = allSlidesJson.Count > 3 ? allSlidesJson[2] : allSlidesJson.First();  // -2 = 1 because of temp file, and -1 because count != index + 1)
			double timeSinceLastSave = (DateTime.Now.ToUniversalTime() - secondLastSlidesJson.lastModifiedUtc.ToUniversalTime()).TotalMinutes;  // DateTime.MinValue == {0001-01-01 00:00:00}
			// TotalMinutes is compared with MIN_TIME_BACKUP_SLIDES_JSON, which is 1 minute. With
			// 12 files and a reference file saved 30 seconds ago, rotation is skipped, so the old
			// slides.json is deleted below instead of being kept as a backup.
			if (timeSinceLastSave > MIN_TIME_BACKUP_SLIDES_JSON || allSlidesJson.Count <= MAX_SLIDES_JSON_IN_FOLDER)
			{
                // Trims from the end of the list; slides.json itself is only dropped from the list
                // and is never deleted here.
                while (allSlidesJson.Count > MAX_SLIDES_JSON_IN_FOLDER)
                {
					// Delete last slides.json but keep slides.json!
					var lastSlidesJson = allSlidesJson.Last();
					if (lastSlidesJson.getFileName() != "slides.json")
					{
	                    allSlidesJson.Last().aEx_delete();
					}
					allSlidesJson.Remove(lastSlidesJson);
                }
				if (slidesJson.isNotNullAndExists())
				{
	                slidesJson.renameFile(addTimestampToFile(slidesJson), false);
	            }
			}
		} 

		// remove old slides.json
    	slidesJson = new FileX(slidesJsonPath, false);
		// If rotation renamed slides.json to a backup, no file exists at this path any more; the
		// delete only happens when rotation was skipped.
		if (slidesJson.isNotNullAndExists())
		{
			slidesJson.aEx_delete();
		}

		// Rename temp-file back to the slides.json name
		bool success = tempSlidesJsonFile.renameFile(slidesJson.getFileName(), true);
		// A failed rename leaves the new data only in the temp_ file with no slides.json beside
		// it; both this and the check below only log.
		if (!success)
		{
			Log.e("The tempSlidesJsonFile could not be renamed to "+slidesJson);
		}

		// Validate operation occurred: The newly saved file should now have the slides.json name!
		if (!slidesJson.isNotNullAndExists())
		{
			Log.e("something's wrong in saveToJson slides.json doesn't exist");
		}
	}
}
