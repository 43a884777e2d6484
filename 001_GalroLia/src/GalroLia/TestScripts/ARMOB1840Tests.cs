/*
 * Loads slice packs from a JSON test file under the Unity assets folder. For each slice, it swaps
 * the local file paths for the placeholder photo, queues any upload tasks and runs the local-files
 * validator. All of this shares one task queue and asset list. Once the queue finishes its last
 * task, it checks slice dimensions.
 */
using System.Collections.Generic;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using static GalroLia.TestScripts.Util.ReplaceHelper;

namespace GalroLia.TestScripts
{
	class ARMOB1840Tests : MonoBehaviour
	{
		public string jsonPath = "/ARMOB-1840/brokenSlicesExcamples.json";
		
		public void Start()
		{
			// Obtains the main-thread instance before any tasks are queued.
			MainThread.getInstance();
			var f = getJsonFile(jsonPath);

			var brokenSlices = f.loadJsonFile<List<SlicePack>>();

			var queue = new TaskQueueV3<bool>(1);
			var assets = new List<HoloUpload.ServerAsset>();
			var placeHolder = getPlaceholderPhotoFile();
			var localFilesValidator = ValidationVisitors.newLocalFilesValidator();
			foreach (var s in brokenSlices)
			{
				// A slice with no local sources is only warned about and is still processed.
				if (s.localSources.isNullOrEmpty())
				{
					Debug.LogWarning("s.localSources.isNullOrEmpty()");
				}
				s.replaceLocalFilePathes(placeHolder);

				HoloUploadLogicV2.addUploadTasksIfNeeded(s, queue, assets);

				localFilesValidator.Invoke(s);
			}


			queue.OnFinishedLastTask = () =>
			{
				foreach (var s in brokenSlices)
				{
					// The empty branches accept 2x1, 1x1 and 4x2. Any other size, such as 3x1, is
					// logged as an error.
					if (s.dimX == 2 && s.dimY == 1)
					{
					}
					else if (s.dimX == 1 && s.dimY == 1)
					{
					}
					else if (s.dimX == 4 && s.dimY == 2)
					{
					}
					else
					{
						Debug.LogError($"s.dimX X s.dimY = {s.dimX} X {s.dimY}");
					}
				}
			};
		}

		private static FileX getJsonFile(string p)
		{
			// p is concatenated directly, so it needs its own leading slash, as the default
			// jsonPath has.
			return new FileX(IO.assetsFolderOfUnityProject).getChild("/Editor/GalroLiaTests/TestData" + p);
		}
	}
}
