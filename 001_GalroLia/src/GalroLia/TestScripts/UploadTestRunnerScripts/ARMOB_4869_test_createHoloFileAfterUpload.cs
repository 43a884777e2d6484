/*
 * Loads a slide container from a mock slide resource when enabled. It asks the container to create
 * a holo file in a user-facing test folder after all its assets are uploaded, and opens that
 * folder once the file is generated.
 */
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia.TestScripts.UploadTestRunnerScripts
{
	public class ARMOB_4869_test_createHoloFileAfterUpload : MonoBehaviour
	{
		public string slideFileToLoadForTesting = @"DefaultSlideJson/p3";

		void OnEnable()
		{
			var targetFolder = IO.getFolderForUserFriendlyInteraction("Test_ARMOB_4869_test_createHoloFileAfterUpload", false, true);
			var slideContainer =MockDataV2.loadSlideContainer(slideFileToLoadForTesting);
			slideContainer.createHoloFileAfterUploadOfAllAssets(targetFolder, (generatedHoloFile) =>
			{
				// The generated file is not used here; only its folder is opened.
				targetFolder.openInExternalApp();
			});
		}
	}
}
