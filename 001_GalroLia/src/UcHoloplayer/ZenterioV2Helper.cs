/*
 * Static helpers for the holoplayer. They pick the slide to start a tour on, resolve the target of
 * goto commands, decide which hotspot commands stay clickable in stereo mode, and apply a slide's
 * camera rotation and field of view. They also switch the shared RotationFuser on or off and build
 * the toolbar buttons for the handover dialog and fullscreen.
 */
using System;
using System.Linq;
using UcCamera;
using ZentaFen;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcInput;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using SFB;

namespace UcHoloplayer {
	public static class ZenterioV2Helper {
		/// <summary>
		/// Entries have no leading dot and are lowercase. Contains uses exact string equality, so
		/// "JPG" or ".jpg" would not match.
		/// </summary>
		public static readonly string[] validImageExtensions = new string[] { "jpg", "jpeg", "jif", "jfif", "jp2", "jpx", "j2k", "j2c", "bmp", "gif", "png", "tif", "tiff" };

		/// <summary>
		/// Walks slides in order. The first non-floorplan slide returns its latest slide by
		/// timestamp. A floorplan with nodes returns its first node's latest slide. A floorplan
		/// without nodes is kept only as a fallback if it is the first such one. Example:
		/// [floorplan A without nodes, floorplan B with nodes n1, n2] returns n1's latest slide;
		/// [A] alone returns A. An empty container returns null.
		/// </summary>
		public static Slide getSlideToStartWith(SlideContainer container) {
			Slide toRet = null;
			for (int i = 0; i < container.slides.Count; i++) {
				Slide s = container.slides[i];
				if (s.isFloorplanSlide()) {
					if (!s.slideNodesV2.isNullOrEmpty()) {
						return s.slideNodesV2.First().getLatestSlideByTimestampV2();
					} else if (toRet == null) {
						toRet = s;
					}
				} else {
					return s.getLatestSlideByTimestampV2();
				}
			}
			return toRet;
		}

		/// <summary>
		/// Returns null for a missing command, a missing value, or any command other than
		/// "gotoSlide". Otherwise the container resolves the id stored in the value.
		/// </summary>
		public static Slide getTargetSlideInGotoCommand(SlideContainer slideContainer, HoloCommand command) {
			if (command == null) {
				return null;
			}
			if (command.value == null) {
				return null;
			}
			if (!command.name.Equals("gotoSlide")) {
				return null;
			}

			Slide targetSlide = slideContainer.getSlideForId(command.value.getGotoCmdTargetSlideId());
			return targetSlide;
		}

		public static bool shouldEnableOnClickInStereoMode(HoloCommand command) {
			if (command == null) {
				return false;
			}
			// URL, mail and phone commands are switched off. Attached files stay active only for
			// image types, and any other command name, including "gotoSlide", stays active.
			switch (command.name) {
				case "openUrl":
					return false;
				case "attachFile":
					if (validImageExtensions.Contains(command.value.fileType)) {
						return true;
					}
					return false;
				case "sendMail":
					return false;
				case "callNumber":
					return false;
				default:
					return true;
			}
		}

		/// <summary>
		/// Only AR and 360 slides are affected. A 360 slide prefers its camera quaternion
		/// (converted from web to Unity axes) over the saved rotation. On non-HMD devices the FOV
		/// is taken from the slide camera, or 80 when the slide has none.
		/// </summary>
		public static void applyCamRotationAndFovFromSlide(Slide slide, bool useSensors) {
			if (slide.isArSlide()) {
				UserHead.resetVirtualCamFovs();
			}
			if (slide.is360Slide()) {
				if (slide.camera != null) {
					Quaternion qRot = CoordSysConvMath.fromWebToUnityQuat4(slide.camera.rotation);
					Vector3 euler = qRot.eulerAngles;
					applyCamRotFrom360Slide(slide, euler.x, euler.y, useSensors);
				} else if (slide.savedCamRot != null) {
					applyOldCamRotFrom360Slide(slide, useSensors);
				}
				if (!VRHelper.IsHmd()) {
					float fov = 80;
					if (slide.camera != null) {
						fov = slide.camera.fov;
					}
					UnityEngine.Camera.main.fieldOfView = fov;
				}
			}
		}

		static bool applyOldCamRotFrom360Slide(Slide slide, bool useSensors) {
			// 57.29578 is 180/π, so the saved y value in radians becomes negated degrees. For
			// example, y = 1.0 gives -57.3.
			float rollLeftRight = slide.savedCamRot.y * -57.29578f;
			return applyCamRotFrom360Slide(slide, 0, rollLeftRight, useSensors);
		}

		static bool applyCamRotFrom360Slide(Slide slide, float pitchUpDown, float rollLeftRight, bool useSensors) {
			// Non-360 slides log a warning and return false; 360 slides return true.
			if (!slide.is360Slide()) {
				Debug.LogWarning($"applyCamRotFrom360Slide called on a non 360 slide! slide.slideType={slide.slideType}");
				return false;
			}

			return true;
		}

		public static void updateRotationFuserState(bool useSensors, bool useRotationViaTouch) {
			// The fuser is only switched off when both sensor and touch rotation are off.
			if (!useSensors && !useRotationViaTouch) {
				RotationFuser.instance(false).aEx_setEnabled(false);
			} else {
				RotationFuser.instance(true).aEx_setEnabled(true);
			}
		}

		public static GameObject newHelpTutorialPanelButton(SimpleUiScreen ui, SimpleUiFactory f, SceneController zenterio, float iconHeight) {
			return f.newImage("UcHoloplayer/Icons/white/ic_usb_download", iconHeight, (target) => {
				TransparentOverlay.showOverlay((sui, sf, starget) => {

					VerticalLayoutGroup l = starget.GetComponent<VerticalLayoutGroup>();
					l.setPadding(60);
					l.spacing = 32;

					string longText = "To handover your project, please follow the 3 steps:\n";
					longText += "\t1. Click on CHOOSE LOCATION\n";
					longText += "\t2. Choose the location where the project should be copied to (e.g. USB drive (E:) )\n";
					longText += "\t3. Click \"Choose folder\"\n";
					longText += "Your project will be copied to the chosen location" ;

					starget.aEx_addChild(f.newTextCaption(longText, f.usedColors.colorElementBackground, 20, TextAnchor.MiddleLeft, 1, -1));

					starget.aEx_addChild(f.newButton("CHOOSE LOCATION", .4f, f.usedColors.colorButtonBg, a => {
						// The panel allows one folder. When the user cancels, paths is null or
						// empty and nothing happens.
						string[] paths = StandaloneFileBrowser.OpenFolderPanel("Destination folder", String.Empty, false);
						if (paths != null && paths.Count() > 0) {
							string folderPath = Uri.UnescapeDataString(paths.First());
							if (folderPath.StartsWith("file:")) {
								folderPath = folderPath.Substring("file://".Length);
							}
							FileX destinationFolder = new FileX(folderPath, true);

							// The overlay closes before HandoverUiScreen opens on the outer ui
							// screen.
							sui.cancelAndCloseScreen();
							ui.show(new HandoverUiScreen(zenterio, destinationFolder));
						}
					}));
				}, true, true, 200);
			});
		}

		/// <summary>
		/// Each click flips Screen.fullScreen.
		/// </summary>
		public static GameObject newFullscreenButton(SimpleUiFactory f, float iconHeight) {
			return f.newImage("UcSimpleUi/SimpleUi/Icons/white/toolbar/ic_fullscreen", iconHeight, (target) => {
				Screen.fullScreen = !Screen.fullScreen;
			});
		}
	}
}
