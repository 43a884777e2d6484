/*
 * Downloads a project's zipped slide container into a per-project folder under a cache folder and
 * unzips it asynchronously. It then reads slides.json and loads every slide, downloads any
 * floorplans, and reports success or failure through the optional onProjectLoaded callback.
 * Control passes from the public entry point through the zip download and the unzip continuation
 * to the slide loop. True is reported only once the last floorplan callback has arrived, or right
 * after the slides if there are no floorplans. The class carries an error-level Obsolete
 * attribute, so code that calls it does not compile.
 */
using UcHoloplayer.DataModel;
using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace Obsolete
{
	[Obsolete("use SyncExtensionsV2.downloadSelectedAssetsProject instead", true)]
	internal static class OldSyncExtensions
	{
		[Obsolete("use project.downloadSelectedAssetsProject instead", true)]
		public static bool downloadAllHoloAssetsFromWeb(this Project p, FileX cachedHolosFolder,HoloConfig config, Action<bool> onProjectLoaded = null)
		{
			var targetProjectFolder = getFolderForProject(p, cachedHolosFolder);

			return downloadAllHoloAssetsToProjectFolder(p, targetProjectFolder, config, onProjectLoaded);
		}

		private static FileX getFolderForProject(Project p, FileX cachedHolosFolder) {
			// The project folder is named after the project id, turned into a string by the
			// empty-string concatenation.
			return new FileX(cachedHolosFolder, "" + p.id, false); // this folder may be cached!
		}

		private static bool downloadAllHoloAssetsToProjectFolder(this Project p, FileX targetProjectFolder,HoloConfig config, Action<bool> onProjectLoaded = null)
		{
			// The zip is downloaded into the parent of the project folder, which is the cache
			// folder. The unzip continuation only runs with the downloaded file, and the returned
			// bool comes straight from the download call.
			return p.downloadZippedSlideContainerFile(targetProjectFolder.parentDir, holoZipFile =>
			{
				downloadHoloProjContent(p, onProjectLoaded, holoZipFile, targetProjectFolder, config);
			});
		}

		private static void downloadHoloProjContent(this Project holo, Action<bool> onProjectLoaded, FileX holoFilePath,
			FileX targetProjectFolder, HoloConfig config) {

			ZipHelper.unzipAsync(holoFilePath, targetProjectFolder,
				new FutureCallback<FileX>(future =>
				{
					var holoJsonFile = new FileX(targetProjectFolder, "/slides.json", true);

					// If the unzip left no folder or no slides.json, false is reported and no
					// slide loading starts.
					if (!targetProjectFolder.exists || !holoJsonFile.exists)
					{
						Debug.LogError("Holo Folder or slides.json not found!");

						onProjectLoaded?.Invoke(false);
						return;
					}

					// The project description is written into the folder before its slides are
					// read.
					holo.saveProjectToJson(targetProjectFolder);

					var holoSlides = holoJsonFile.loadJsonFile<SlideContainer>();

					HoloModelExtensions.updateToLatestDatamodel(holoSlides, holo);

					if (holoSlides != null) {
						downloadAllSLides(holo, onProjectLoaded, targetProjectFolder, config, holoSlides);
					}
					else
					{
						onProjectLoaded?.Invoke(false);
					}
				})
				);
		}

		private static void downloadAllSLides(Project holo, Action<bool> onProjectLoaded, FileX targetProjectFolder, HoloConfig config,
			SlideContainer holoSlides) {
			holo.setSlideContainer(holoSlides);


			var progressText = "downloadHoloPlusAssetsFromWebFor" + holo.name;
			ProgressScreen.showProgress(progressText, 0);
			for (var i = 0; i < holoSlides.slides.Count; i++) {
				// Integer percent per slide: with 4 slides this shows 0, 25, 50 and 75, then 100
				// after the loop. With 0 slides the loop body never runs, so there is no division
				// by zero.
				ProgressScreen.showProgress(progressText,i * 100 / holoSlides.slides.Count);
				var slide = holoSlides.slides[i];
				downloadAllSlideAssets(slide, targetProjectFolder, config);
			}
			ProgressScreen.showProgress(progressText, 100);

			var floorplanSlides = holoSlides.getFloorplanSlides();
			if (!floorplanSlides.isNullOrEmpty()) {
				// Counts the floorplan downloads still pending. Interlocked.Decrement makes the
				// countdown atomic, so only the callback that reaches zero (3 → 2 → 1 → 0) saves
				// the project and reports true.
				var remainingFloorplans = floorplanSlides.Count();
				foreach (var floorplanSlide in floorplanSlides)
				{
					LoadProjectExtension.downloadFloorplan
					(
						floorplanSlide.floorplanDetails,
						targetProjectFolder,
						downloadedFloorplan =>
						{
							if (Interlocked.Decrement(ref remainingFloorplans) != 0) return;
							holo.saveProjectToJson(targetProjectFolder);
							onProjectLoaded?.Invoke(true);
						},
						30
					);
				}
			}
			else {
				onProjectLoaded?.Invoke(true);
			}
		}

		[Obsolete("use SyncExtensionsV2")]
		private static bool downloadAllSlideAssets(this Slide slide, FileX targetProjectFolder, HoloConfig config)
		{
			// Turns off show on the passed config, which is the same object for every slide in the
			// loop and stays changed for the caller.
			config.show = false;
			if (slide == null)
			{
				Debug.LogError("Passed slide was null, cant show slide");
				return false;
			}
			// Errors from loadSlide are only logged. The true returned here means the slide was
			// handed to loadSlide, not that it finished loading.
			slide.loadSlide(config, targetProjectFolder, e => Log.e(e));
			return true;
		}
	}
}
