/*
 * Previews a picked floorplan image using the 'SheetPreviewUIV2' prefab, and lets the user rename
 * it, rotate it and confirm. Confirming creates a new project or adds a sheet to the given one,
 * then moves on to the floorplan HUD. Controls are found by key through a UiInjectionLinkMap, so
 * uiLinks must be built before any button is set up or looked up. Rotation overwrites a '_preview'
 * copy in the temp cache, leaving the picked file unchanged. The image loads inside createUi, the
 * rotate button appears on the update after loading, and closing the screen destroys the shared
 * preview object and the rotation texture.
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
	public class SheetPreviewUIV2 : UiScreen
	{
		private const string sheetPreviewPrefabName = "SheetPreviewUIV2";

		private UiInjectionLinkMap uiLinks;

		private string pickedFloorplanName;

		private SlideContainer slideContainer;

		private Project project;

		private Texture2D floorplanToShowTexture;

		private FileX fileToShow;

		public SheetPreviewUIV2(Project project, SlideContainer slideContainer, FileX pickedFile)
		{
			// Rotations write to this copy, so the user's picked file stays as it was.
			fileToShow = new FileX(LoadProjectExtension.getTempFileCacheFolder(), pickedFile.GetFileNameWithoutExtension() + "_preview", true);
			pickedFile.copyTo(fileToShow, true);
			pickedFloorplanName = pickedFile.getFileName();
			this.project = project;
			this.slideContainer = slideContainer;
		}

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			GameObject uiInstance = target.aEx_addChild(IO.loadPrefab(sheetPreviewPrefabName), false, false);
			// Every setupButton and getTargetComp call below depends on this map, so it must come
			// first.
			uiLinks = uiInstance.createUiInjectionLinkMap();
			uiLinks.setupButton("button-back", delegate
			{
				ui.cancelAndCloseScreen();
			});
			GameObject floorplanImgPreview = getFloorPlanPreviewSingleton().aEx_addChild(new GameObject("FloorplanImagePreview"), false, false);
			// Empty text is ignored, so clearing the field keeps the last name that was entered.
			InputField inputField = uiLinks.setupInputField("input-caption", fileToShow.getFileName(), null, delegate(string text)
			{
				if (!text.isNullOrEmpty())
				{
					pickedFloorplanName = text;
				}
			});
			uiLinks.setupButton("button-edit", delegate
			{
				inputField.Select();
				inputField.ActivateInputField();
			});
			uiLinks.setupButton("button-rotate", delegate
			{
				ProgressScreen.showProgress("rotateFloorplanPreview", 20, true, null, 30000);
				RotateAndSaveTextureToImg();
				ProgressScreen.showProgress("rotateFloorplanPreview", 100, true, null, 30000);
				changeSpriteImageOf(floorplanImgPreview, fileToShow);
			}).gameObject.SetActive(false);
			ProgressScreen.showProgress("previewFloorplan", 0, true, null, 30000);
			loadFloorplanPreviewV2(ui, fileToShow, f, target, floorplanImgPreview, project, slideContainer);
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
			addCancelConfirmButtons(uiP, project, slideContainer);
			Sprite sprite = IO.loadAsset<Sprite>(pickedFile);
			SpriteRenderer spriteRenderer = floorplanImgPreview.AddComponent<SpriteRenderer>();
			spriteRenderer.sprite = sprite;
			Vector3 size = spriteRenderer.bounds.size;
			// A separate texture from the same file is kept as the source for rotation, while the
			// sprite only sets the displayed size.
			floorplanToShowTexture = IO.loadAsset<Texture2D>(pickedFile);
			prepareCamPosition(floorplanImgPreview, size);
			ProgressScreen.showProgress("previewFloorplan", 100, true, null, 30000);
			// Hides the loading text once the preview is on screen.
			uiLinks.getTargetComp<Text>("text-wait").enabled = false;
			target.execOnNextUpdate(delegate
			{
				uiLinks.getTargetComp<Button>("button-rotate").gameObject.SetActive(true);
			});
		}

		private void RotateAndSaveTextureToImg()
		{
			// Rotates the texture, then overwrites the preview copy so the file and the texture
			// match for the next rotation and for confirm.
			floorplanToShowTexture = JpgHelper.RotateTexture(floorplanToShowTexture);
			ProgressScreen.showProgress("rotateFloorplanPreview", 40, true, null, 30000);
			byte[] bytes = floorplanToShowTexture.EncodeToJPG();
			ProgressScreen.showProgress("rotateFloorplanPreview", 60, true, null, 30000);
			File.WriteAllBytes(fileToShow.path, bytes);
			ProgressScreen.showProgress("rotateFloorplanPreview", 80, true, null, 30000);
		}

		private static void prepareCamPosition(GameObject floorplanImgPreview, Vector3 previewSize)
		{
			// Scales the largest side to one unit. For example, bounds of 20 by 10 give 0.05,
			// leaving a 1 by 0.5 preview.
			float num = 1f / Math.Max(previewSize.x, previewSize.y);
			floorplanImgPreview.transform.localScale = new Vector3(num, num, num);
			setupCamera();
			floorplanImgPreview.transform.rotation = UserHead.mainCamera.transform.rotation;
		}

		private static void setupCamera()
		{
			ZoomableV2.instance(true).aEx_setEnabled(true);
			ZoomableV2.instance(true).resetZoom();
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

		private void addCancelConfirmButtons(SimpleUiScreen uiP, Project project, SlideContainer slideContainer)
		{
			uiLinks.setupButton("button-cancel", delegate
			{
				uiP.cancelAndCloseScreen();
			});
			uiLinks.setupButton("button-confirm", delegate
			{
				if (project == null || slideContainer == null)
				{
					// The out arguments reassign the lambda's captured parameters, so
					// showNextScreenAction receives the newly created project and container.
					TourManager.newProject(fileToShow, out project, out slideContainer, pickedFloorplanName);
				}
				else
				{
					TourManager.addAdditionalSheet(fileToShow, project, slideContainer, pickedFloorplanName);
				}
				showNextScreenAction(uiP, project, slideContainer);
			});
		}

		public static void showNextScreenAction(SimpleUiScreen ui, Project project, SlideContainer slideContainer)
		{
			// If the current screen is not a ChooseFloorplanUIV2, history is cleared until one is
			// found. The close that follows then happens from that point.
			if (ui.getCurrentScreenAs<ChooseFloorplanUIV2>() == null)
			{
				ui.clearHistoryUntilScreenFound(false, (UiScreen x) => x is ChooseFloorplanUIV2);
			}
			ui.cancelAndCloseScreen();
			// A new HUD is opened only when the screen reached after closing is not already a
			// VelvatroFloorplanHudV3; otherwise the existing HUD is kept.
			VelvatroFloorplanHudV3 currentScreenAs = ui.getCurrentScreenAs<VelvatroFloorplanHudV3>();
			if (currentScreenAs == null)
			{
				FloorplanManagerV2.instance().setMode(FloorplanManagerV2.Mode.edit, 0.0);
				ui.show(new VelvatroFloorplanHudV3(project, slideContainer, slideContainer.getFloorplanSlides().Last()));
			}
		}

		private static GameObject getFloorPlanPreviewSingleton()
		{
			return Singleton.aEx_GetOrAddGOSingleton("FloorplanImgPreview");
		}
	}
}
