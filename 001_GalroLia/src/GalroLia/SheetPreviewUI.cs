/*
 * Previews a picked floorplan image before it becomes a sheet, and lets the user rename it and
 * rotate it. Confirming creates a new project or adds the sheet to the given one. The constructor
 * copies the picked file to a '_preview' file in the temp cache, and every rotation overwrites
 * that copy, so the picked file stays as it was. createUi builds the header and defers the input
 * field, the icons and the image load to the next update; the load then adds the cancel and
 * confirm buttons and turns on rotation. The preview sits under a shared singleton object, which
 * is destroyed along with the rotation texture when the screen closes.
 */
using System;
using System.IO;
using System.Linq;
using UcCamera;
using ZentaFen;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcInput;
using GalroLia.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace GalroLia
{
	/// <summary>
	/// Marked obsolete as an error, so any code that still references this type does not build.
	/// </summary>
	[Obsolete("Use SheetPreviewUIV2 instead", true)]
	public class SheetPreviewUI : UiScreen
	{
		/// <summary>
		/// Name for the new sheet. It starts as the picked file's name and is replaced by the
		/// header field's text whenever editing ends.
		/// </summary>
		private string pickedFloorplanName;

		private GameObject pleaseWaitTextGO;

		private GameObject onRotateIcon;

		private SlideContainer slideContainer;

		private Project project;

		private UnityAction<GameObject> onRotateImgPreview;

		private Texture2D floorplanToShowTexture;

		/// <summary>
		/// The temp-cache copy that is shown, rotated and finally handed to TourManager.
		/// </summary>
		private FileX fileToShow;

		public SheetPreviewUI(Project project, SlideContainer slideContainer, FileX pickedFile)
		{
			// Copying first means rotations write to the copy, never to the user's picked file.
			fileToShow = new FileX(LoadProjectExtension.getTempFileCacheFolder(), pickedFile.GetFileNameWithoutExtension() + "_preview", true);
			pickedFile.copyTo(fileToShow, true);
			pickedFloorplanName = pickedFile.getFileName();
			this.project = project;
			this.slideContainer = slideContainer;
		}

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			GameObject aEx_addChild = target.aEx_addChild(f.newVerticalPanel(-1f, 0), false, false);
			GameObject header;
			// The header text shrinks to fit long file names, from its normal font size down to 8.
			Text t = (header = f.newActionbar(ui, string.Empty, TextAnchor.MiddleLeft)).GetComponentInChildren<Text>();
			t.resizeTextForBestFit = true;
			t.resizeTextMaxSize = t.fontSize;
			t.resizeTextMinSize = 8;
			t.text = fileToShow.getFileName();
			GameObject floorplanImgPreview = getFloorPlanPreviewSingleton().aEx_addChild(new GameObject("FloorplanImagePreview"), false, false);
			pleaseWaitTextGO = target.aEx_addChild(f.newTextCaption("Loading Sheet. Please wait..", -1, TextAnchor.MiddleCenter, 1f), false, false);
			f.initTransformStretchMiddle(pleaseWaitTextGO);
			// The input field, the edit and rotate icons, and the image load all run one update
			// after the screen is built.
			target.execOnNextUpdate(delegate
			{
				// The InputField uses the header caption as its text component, so the title
				// itself becomes the editable sheet name.
				InputField inputField;
				(inputField = target.gameObject.aEx_GetOrAddComponent<InputField>()).textComponent = t;
				inputField.onEndEdit.AddListener(delegate(string text)
				{
					pickedFloorplanName = text;
				});
				inputField.text = fileToShow.getFileName();
				header.aEx_addChild(f.newIcon("UcSimpleUi/SimpleUi/Icons/white/toolbar/25359", delegate
				{
					inputField.Select();
					inputField.ActivateInputField();
				}), false, false);
				// The rotate icon stays hidden until loading finishes. loadFloorplanPreviewV2 then
				// attaches the click handler again, once onRotateImgPreview has been assigned.
				onRotateIcon = header.aEx_addChild(f.newIcon("UcSimpleUi/SimpleUi/Icons/white/toolbar/rotate90degree", onRotateImgPreview), false, false);
				onRotateIcon.SetActive(false);
				ProgressScreen.showProgress("previewFloorplan", 0, true, null, 30000);
				loadFloorplanPreviewV2(ui, fileToShow, f, target, floorplanImgPreview, project, slideContainer);
			});
			aEx_addChild.aEx_addChild(header, false, false);
			// When the screen closes, the shared preview object and the rotation texture are
			// destroyed so neither outlives it.
			target.aEx_GetOrAddComponent<LifecycleListener>().setup(null, delegate
			{
				getFloorPlanPreviewSingleton().aEx_destroy();
				if (floorplanToShowTexture != null)
				{
					floorplanToShowTexture.destroy();
				}
			}, null);
		}

		private void loadFloorplanPreviewV2(SimpleUiScreen uiP, FileX pickedFile, SimpleUiFactory f, GameObject target, GameObject floorplanImgPreview, Project project, SlideContainer slideContainer)
		{
			ProgressScreen.showProgress("previewFloorplan", 50, true, null, 30000);
			addCancelConfirmButtons(uiP, f, target, project, slideContainer);
			// The sprite determines the on-screen size. A separate Texture2D loaded from the same
			// file is kept as the source for rotation.
			Sprite sprite = IO.loadAsset<Sprite>(pickedFile);
			SpriteRenderer spriteRenderer = floorplanImgPreview.AddComponent<SpriteRenderer>();
			spriteRenderer.sprite = sprite;
			Vector3 size = spriteRenderer.bounds.size;
			floorplanToShowTexture = IO.loadAsset<Texture2D>(pickedFile);
			// Scaling needs the sprite's bounds, so it can only run after the renderer has its
			// sprite.
			prepareCamPosition(floorplanImgPreview, size);
			ProgressScreen.showProgress("previewFloorplan", 100, true, null, 30000);
			showPleaseWaitText(false);
			target.execOnNextUpdate(delegate
			{
				onRotateImgPreview = delegate
				{
					ProgressScreen.showProgress("rotateFloorplanPreview", 20, true, null, 30000);
					RotateAndSaveTextureToImg();
					ProgressScreen.showProgress("rotateFloorplanPreview", 100, true, null, 30000);
					// The sprite is reloaded from the file written just before, so the rotated
					// image appears; the old sprite's texture is destroyed first.
					changeSpriteImageOf(floorplanImgPreview, pickedFile);
				};
				onRotateIcon.SetActive(true);
				f.setOnClick(onRotateIcon, onRotateImgPreview);
			});
		}

		/// <summary>
		/// Rotates the kept texture, re-encodes it as JPG and overwrites the preview copy. This
		/// keeps the file and floorplanToShowTexture in step for the next rotation and for confirm.
		/// </summary>
		private void RotateAndSaveTextureToImg()
		{
			floorplanToShowTexture = JpgHelper.RotateTexture(floorplanToShowTexture);
			ProgressScreen.showProgress("rotateFloorplanPreview", 40, true, null, 30000);
			byte[] bytes = floorplanToShowTexture.EncodeToJPG();
			ProgressScreen.showProgress("rotateFloorplanPreview", 60, true, null, 30000);
			File.WriteAllBytes(fileToShow.path, bytes);
			ProgressScreen.showProgress("rotateFloorplanPreview", 80, true, null, 30000);
		}

		private bool showPleaseWaitText(bool enable)
		{
			if (!(pleaseWaitTextGO != null))
			{
				return false;
			}
			Text aEx_getComponentInChildX = pleaseWaitTextGO.aEx_getComponentInChildX<Text>("Caption");
			aEx_getComponentInChildX.enabled = enable;
			return true;
		}

		private static void prepareCamPosition(GameObject floorplanImgPreview, Vector3 previewSize)
		{
			// Scales the largest side to one unit. For example, bounds of 20 by 10 give a scale of
			// 0.05, leaving a 1 by 0.5 preview.
			float num = 1f / Math.Max(previewSize.x, previewSize.y);
			floorplanImgPreview.transform.localScale = new Vector3(num, num, num);
			setupCamera();
			// Given the camera's rotation so the sprite faces the camera, which looks straight
			// down.
			floorplanImgPreview.transform.rotation = UserHead.mainCamera.transform.rotation;
		}

		private static void setupCamera()
		{
			ZoomableV2.instance(true).aEx_setEnabled(true);
			ZoomableV2.instance(true).resetZoom();
			// Euler(90, 0, 0) points the camera straight down, and the camera sits one unit above
			// the origin.
			UserHead.mainCamera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
			UserHead.mainCamera.transform.position = new Vector3(0f, 1f, 0f);
		}

		private static SpriteRenderer addSpriteImageTo(GameObject targetGo, FileX imageFile)
		{
			Sprite sprite = IO.loadAsset<Sprite>(imageFile);
			SpriteRenderer spriteRenderer = targetGo.AddComponent<SpriteRenderer>();
			spriteRenderer.sprite = sprite;
			targetGo.AddComponent<OnDestroyListener>().onDestroy = delegate
			{
				targetGo.aEx_DestroySpriteTexture();
			};
			return spriteRenderer;
		}

		private static void changeSpriteImageOf(GameObject targetGo, FileX file)
		{
			targetGo.aEx_DestroySpriteTexture();
			Sprite sprite = IO.loadAsset<Sprite>(file);
			SpriteRenderer component = targetGo.GetComponent<SpriteRenderer>();
			component.sprite = sprite;
		}

		private void addCancelConfirmButtons(SimpleUiScreen uiP, SimpleUiFactory f, GameObject target, Project project, SlideContainer slideContainer)
		{
			GameObject aEx_addChild = target.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter), false, false);
			f.initTransformStretchBottom(aEx_addChild);
			aEx_addChild.aEx_addChild(f.newPlaceholder(0.3f), false, false);
			aEx_addChild.aEx_addChild(f.newIcon("UcSimpleUi/SimpleUi/Icons/white/25364", delegate
			{
				uiP.cancelAndCloseScreen();
			}), false, false);
			aEx_addChild.aEx_addChild(f.newIcon("UcSimpleUi/SimpleUi/Icons/white/25179", delegate
			{
				// With no project or no container, a new project is created. The out arguments
				// reassign the lambda's captured parameters, so showNextScreenAction receives the
				// new objects rather than null.
				if (project == null || slideContainer == null)
				{
					TourManager.newProject(fileToShow, out project, out slideContainer, pickedFloorplanName);
				}
				else
				{
					TourManager.addAdditionalSheet(fileToShow, project, slideContainer, pickedFloorplanName);
				}
				showNextScreenAction(uiP, project, slideContainer);
			}), false, false);
			aEx_addChild.aEx_addChild(f.newPlaceholder(0.3f), false, false);
			aEx_addChild.SetActive(true);
		}

		public static void showNextScreenAction(SimpleUiScreen ui, Project project, SlideContainer slideContainer)
		{
			FloorplanManagerV2.instance().setMode(FloorplanManagerV2.Mode.edit, 0.0);
			// Opens the floorplan HUD in edit mode on the container's last floorplan slide.
			ui.show(new VelvatroFloorplanHudV3(project, slideContainer, slideContainer.getFloorplanSlides().Last()));
		}

		private static GameObject getFloorPlanPreviewSingleton()
		{
			// A shared, named object that holds the preview image.
			return Singleton.aEx_GetOrAddGOSingleton("FloorplanImgPreview");
		}
	}
}
