/*
 * Shows a file picked from a hotspot command. Image files open in an on-screen dialog scaled to
 * fit, and any other file is passed to the platform's external app. The type check reads the
 * file's content through a stream rather than relying on its extension. The dialog lives on one
 * shared named GameObject, so repeated calls reuse the same host screen.
 */
using System.IO;
using UcHoloplayer.UI;
using UcInput;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace UcHoloplayer {
	static class HoloCommandShowFileHelper {
		/// <summary>
		/// Returns true for images once the dialog is queued; for other files it returns whatever
		/// openInExternalApp reports.
		/// </summary>
		public static bool showFile(FileX fileToShow, GameObject goToAttachTo) {
			if (isImageFile(fileToShow)) {
				return showImageDialogOnScreen(fileToShow);
			}
			return fileToShow.openInExternalApp();
		}

		/// <summary>
		/// Reuses the shared host object and forces its SimpleUiScreen on, because the screen may
		/// have been disabled after an earlier close.
		/// </summary>
		static bool showImageDialogOnScreen(FileX fileToShow) {
			GameObject singletonGo = getSingleton();
			SimpleUiScreen singleton = singletonGo.aEx_GetOrAddComponent<SimpleUiScreen>();
			singleton.aEx_setEnabled(true);

			// The callback builds the dialog from the prefab, closes it through the close button,
			// and puts the file's sprite in the "image" slot.
			singleton.show("showImageDialogOnScreen", (ui, f, target) => {
				GameObject attachedFileDialogCanvas = target.aEx_addChild(IO.loadPrefab("AttachedFileDialog"));
				UiInjectionLinkMap l = attachedFileDialogCanvas.createUiInjectionLinkMap();
				l.setupText("title", fileToShow.getFileName());

				l.setupButton("button-close", a => {
					ui.saveAndCloseScreen();
				});

				Sprite s = IO.loadAsset<Sprite>(fileToShow);
				GameObject imageTarget = l.getTargetComp<GameObject>("image");
				imageTarget.GetComponent<Image>().sprite = s;

				// resize image
				float dialogHeight = l.getTargetComp<RectTransform>("AttachedFileDialog").GetHeight();
				float dialogWidth = l.getTargetComp<RectTransform>("AttachedFileDialog").GetWidth();
				LayoutElement layoutElem = imageTarget.GetComponent<LayoutElement>();

				// The image's minimum height only changes when the texture is taller than the
				// dialog. For a 600 high by 800 wide dialog, a 1000x500 (h x w) texture fits the
				// width and gets minHeight 1000. A 1200x1600 texture gives ratio 0.75 and
				// minHeight 800*0.75 = 600. Images no taller than the dialog keep the prefab's
				// layout.
				if (s.texture.height > dialogHeight && s.texture.width <= dialogWidth) {
					layoutElem.minHeight = s.texture.height; // fit image height
				} else if (s.texture.height > dialogHeight && s.texture.width > dialogWidth) {
					float ratio = (float)s.texture.height / (float)s.texture.width;
					layoutElem.minHeight = dialogWidth * ratio;
				}
			});

			return true;
		}

		public static GameObject getSingleton() {
			return Singleton.aEx_GetOrAddGOSingleton("AttachedFileDialog");
		}

		/// <summary>
		/// Draws the image at imgHeight pixels inside a DialogBoxOverlay attached to goToAttachTo,
		/// with a single "Close" button.
		/// </summary>
		static bool showImageIn3dSpace(GameObject goToAttachTo, FileX fileToShow, int imgHeight = 300) {
			DialogBoxOverlay.showOverlay((ui, f, v) => {
				v.aEx_addChild(f.newImage(fileToShow, null, imgHeight, null, 1));
			}, "Close", null, null, null, goToAttachTo: goToAttachTo);

			return true;
		}

		/// <summary>
		/// The using block disposes the stream even when the check throws.
		/// </summary>
		static bool isImageFile(FileX fileToShow) {
			using (Stream s = fileToShow.getFileStream()) {
				return MimeFileTypeHelper.IsImage(s);
			}
		}
	}
}
