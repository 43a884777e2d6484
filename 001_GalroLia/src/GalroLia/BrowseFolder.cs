/*
 * Shows a dialog that lets the user pick a photo folder and passes that folder, with the tour list
 * given to the constructor, to ManualConnectCamInfoUI.matchAndCopyPhotos. createUi builds an
 * action bar, a caption and one button that opens a FileBrowserUi, which calls back
 * onFolderPicked.
 */
using System.Collections.Generic;
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine.Events;
using RenraVo.SimpleUi.UI.ListUi;
using System;

namespace GalroLia
{
	/// <summary>
	/// Obsolete with error set to true, so any code that references this class fails to compile.
	/// </summary>
	[Obsolete("this function is used by manual connect cam, which is not supported anymore", true)]
	class BrowseFolder : UiScreen 
	{
		List<SlideContainer> tours;

		public BrowseFolder(List<SlideContainer> tours)
		{
			this.tours = tours;
		}

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			var dialogBox = f.newDefaultDialogBox(target);

			/* Actionbar*/
			var actionbar = dialogBox.aEx_addChild (f.newActionbar (ui, "Pick a folder", TextAnchor.MiddleLeft));  
			/* End Actionbar*/


			var contentArea = dialogBox.aEx_addChild(f.newVerticalPanel (spacing: 10, padding: 10));

			contentArea.aEx_addChild(f.newTextCaption ("If you already copied all photos to your device or you used a different camera than the Theta you can pick the folder manually:", fontSize: 20, alignment: TextAnchor.MiddleCenter,
				relativeWidth: 1));

			var hpButton = contentArea.aEx_addChild(f.newHorizontalPanel(alignment: TextAnchor.MiddleCenter));

			hpButton.aEx_addChild (f.newButton ("Pick a folder", 1, command: ((a) =>
			{
				// With warnIfNotExists false, a missing temp folder stays silent, and only its
				// parent directory is used as the browser's starting folder.
				var initialFolder = IO.getFolderForUserFriendlyInteraction ("temp", warnIfNotExists : false).parentDir;
				ui.show (new FileBrowserUi (initialFolder, onFolderPicked));

			})));



		}

		bool onFolderPicked(FileX photoFolderPath, SimpleUiScreen ui)
		{
			ManualConnectCamInfoUI.matchAndCopyPhotos (tours, photoFolderPath);

			return true;
		}


	}
}
