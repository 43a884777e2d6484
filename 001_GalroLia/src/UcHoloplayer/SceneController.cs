/*
 * Drives one holo player: it holds the project, the slide container, the config, the active slide
 * and a history of earlier slides. initHoloplayer has to run first, because it sets the project
 * and config and starts fetching the slide container asynchronously; showFirstSlide and
 * initSplitScreen read slideContainer, so they depend on that callback having filled it. Every
 * slide switch goes through switchToSlideX, which does four things in order: it records the
 * previous slide, loads the new one under a parent GameObject, fades out the old child, and
 * applies the camera settings. Node clicks become delegates through createCommandDelegate; they
 * run animations, show markup, or dispatch through executeCommand, which is filtered in stereo
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleUi.UI;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcInput;
using UcModelLoader;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using Zenject;
using zxing.unity;
using static ZentaFen.TourManager;
using UcHoloplayer.Controller;

namespace UcHoloplayer
{
	public class SceneController
	{
		/// <summary>
		/// Holds previously active slides; switchToSlideX pushes the prior slide whenever a switch
		/// starts from a non-null active slide.
		/// </summary>
		public Stack<Slide> slideHistory = new Stack<Slide>();
		ModelLoader modelLoader = new ModelLoader();

		/// <summary>
		/// When true, turning sensors off is ignored, and executeCommand drops any command that
		/// shouldEnableOnClickInStereoMode rejects.
		/// </summary>
		bool stereoMode = false;
		public HoloConfig config;
		public Project project;
		public SlideContainer slideContainer;

        private Slide _activeSlide;
        /// <summary>
        /// The setter logs each assignment, but the switch paths write _activeSlide directly, so
        /// they bypass this log.
        /// </summary>
        public Slide activeSlide
        {
            get => _activeSlide;
            set
            {
                _activeSlide = value;
                Log.e("_activeSlide=" + _activeSlide);
            }
        }


        /// <summary>
        /// Caches the floorplan of the active slide; switchToSlideX overwrites it on each switch,
        /// and getActiveFloorplanSlide fills it lazily when it is null.
        /// </summary>
        private Slide activeFloorplanslide = null;
		internal bool isFreshDownloaded;
		readonly string holoName;

		public SceneController(string holoName)
		{
			this.holoName = holoName;
		}

		internal Stack<Slide> getSlideHistory()
		{
			return slideHistory;
		}
		public Camera targetCamera;

		public GameObject getOrAddInstance()
		{
			return Singleton.aEx_GetOrAddGOSingleton(holoName);
		}

		public bool useSensors
		{
			// Reports true only when the device has a gyroscope and the gyro controller is
			// enabled.
			get => SystemInfo.supportsGyroscope && GyroControllerV3.instance(false).aEx_isEnabled();
			set
			{
				// In stereo mode sensors cannot be switched off, so an assignment of false returns
				// without change.
				if (!value && stereoMode)
				{
					return;
				}

				GyroControllerV3.instance(value).aEx_setEnabled(value);
			}
		}

		public bool useRotationViaTouch
		{
			get => targetCamera.gameObject.aEx_GetOrAddComponent<RotationByTouchV2>().aEx_isEnabled();
			set
			{
				// Only true is acted on; assigning false leaves the touch-rotation and zoom
				// components as they are.
				if (value)
				{
					RotationFuser rotFuser = targetCamera.gameObject.aEx_GetOrAddComponent<RotationFuser>();
					RotationByTouchV2 rotByTouchV2 = targetCamera.gameObject.aEx_GetOrAddComponent<RotationByTouchV2>();
					rotByTouchV2.aEx_setEnabled(value);
					rotByTouchV2.targetCam = targetCamera;
					targetCamera.gameObject.aEx_GetOrAddComponent<ZoomableV2>().aEx_setEnabled(value);
				}
			}
		}

		internal Slide getActiveFloorplanSlide()
		{
			// When the cache is empty, this needs an active slide to derive the floorplan from.
			if (activeFloorplanslide == null)
			{
				activeFloorplanslide = _activeSlide.getParentFloorplan();
			}
			return activeFloorplanslide;
		}

		internal void setActiveFloorplanSlide(Slide floorplanSlide)
		{
			activeFloorplanslide = floorplanSlide;
		}

		public void initHoloplayer(Project proj)
		{
			project = proj;
			// The container arrives through a callback, and slideContainer stays null until that
			// callback runs.
			proj.getSlideContainerAsync((SlideContainer sc) =>
			{
				slideContainer = sc;
			});
			config = new HoloConfig(this.modelLoader, new TaskQueueV3<bool>(TaskQueueV3<bool>.newDefaultScheduler(5)));
			config.onCreateCommandForNode = createCommandDelegate;
			config.show = true; //turn auto animation on
			Application.targetFrameRate = 60;
		}

        public void setConfigCam(Camera cam)
        {
            // Creating the config lazily lets a camera be set before initHoloplayer, but
            // initHoloplayer then builds a fresh config without this camera.
            if (config == null)
            {
                config = new HoloConfig(modelLoader, new TaskQueueV3<bool>(TaskQueueV3<bool>.newDefaultScheduler(5)));
            }
            config.cam = cam;
        }

		private GameObject _mainParentGO;
		internal void initSplitScreen(long sId, GameObject splitScreenParentGO)
		{
			// The result is discarded; the slide with id sId is shown under the split-screen
			// parent, matched by timestamp when applicable.
			_ = switchToSlideWithSimilarTimestampToCurrentSlide(slideContainer.getSlideForId(sId), splitScreenParentGO);
		}

		internal bool showFirstSlide(GameObject parentGO)
		{
			var s = ZenterioV2Helper.getSlideToStartWith(slideContainer);
			if (s == null)
			{
				SimpleUi.UI.Toast.show("no image can be loaded");
				return false;
			}
			bool switchedFirst = false;
			switchedFirst = switchToSlideX(s, parentGO);
			if (switchedFirst)
			{
				// For a floorplan with nodes, the active slide becomes its first node, the same
				// choice switchToSlideX makes.
				_activeSlide = s.isFloorplanSlide() && !s.slideNodesV2.isNullOrEmpty() ? s.slideNodesV2[0] : s;
			}

			if (switchedFirst)
			{
				SystemHelper.setWindowTitle("Project " + project.name + " (ID: " + project.id + ")");
			}
			return switchedFirst;
		}

		internal void setParentGameObject(GameObject mainParentGO)
		{
			_mainParentGO = mainParentGO;
		}


		/// <summary>
		/// Returns true only when the target was loaded, shown and had the camera applied; a null
		/// target, the same slide, or an exception yields false.
		/// </summary>
		bool switchToSlideX(Slide slideToSwitchTo, GameObject parentGO)
		{
			if (slideToSwitchTo == null)
			{
				return false;
			}
			bool createdNewChildGO = false;
			try
			{
				var currentActiveSlide = _activeSlide;
				// Switching to the slide that is already active is refused before the history is
				// touched.
				if (_activeSlide != null && currentActiveSlide == slideToSwitchTo)
				{
					Log.e("cant switch to already current slide");
					return false;
				}
				if (currentActiveSlide != null)
				{
					slideHistory.Push(currentActiveSlide);
				}
				var nodesSlide = slideToSwitchTo;
				if (slideToSwitchTo.isFloorplanSlide() && !slideToSwitchTo.slideNodesV2.isNullOrEmpty())
				{
					//load floorplan on first node on the floorplan
					nodesSlide = slideToSwitchTo.slideNodesV2[0];
				}
				// The floorplan cache is refreshed from the slide actually loaded, which for a
				// floorplan is its first node.
				activeFloorplanslide = nodesSlide.getParentFloorplan();
				nodesSlide.loadSlide(
					config,
					project.getProjectFolder(true),
					(e) =>
					{
						Log.e(e);
					}, parentGO);
				// Child 0 of parentGO is treated as the previous slide's object, and it fades only
				// if a slide was active before.
				var oldSlide = parentGO.aEx_GetChild(0);
				if (currentActiveSlide != null && oldSlide != null)
				{
					fadeOudOldSlide(oldSlide, parentGO);
				}

				_activeSlide = nodesSlide;
				nodesSlide.createdSlideObject.aEx_SetActive(true);
				setPlayerStateForSlide(nodesSlide);

				ZenterioV2Helper.applyCamRotationAndFovFromSlide(nodesSlide, useSensors);
				return true;
			}
			catch (Exception ex)
			{
				Log.e("switchToSlideX: " + ex);
			}

			// This line is reached only after an exception, and createdNewChildGO is still false
			// here.
			return createdNewChildGO;
		}

		void setPlayerStateForSlide(Slide newSlideToShow)
		{
			if (newSlideToShow.is360Slide())
			{
				useRotationViaTouch = true;
			}
		}

		private bool fadeOudOldSlide(GameObject oldGameObj, GameObject parentGO)
		{
			if (oldGameObj == null) //already deleted
			{
				return false;
			}
			GameObject innerSlideContent = oldGameObj;
			Action<GameObject> onSlideDestroyDelegate = (slideContentObject) =>
			{
				if (!VRHelper.IsHmd())
				{
					EventBus.Broadcast("Deleting old slide", oldGameObj, parentGO);
				}
				Resources.UnloadUnusedAssets();
			};

			// The old content shrinks to 80% before the fade component runs; on completion it
			// broadcasts the deletion (unless on a head-mounted display) and unloads unused
			// assets.
			innerSlideContent.transform.localScale *= 0.8f;
			innerSlideContent.AddComponent<SlideFadeOutAnimation>().onFadeOutComplete = onSlideDestroyDelegate;
			return true;
		}

		public bool switchToSlideWithSimilarTimestampToCurrentSlide(Slide slideToSwitchTo, GameObject parentGO)
		{
			if (slideToSwitchTo == null)
			{
				return false;
			}

			var currentActiveSlide = _activeSlide;
			// For a time-travel parent, the current slide's valid timestamp picks the sibling
			// closest in time.
			if (slideToSwitchTo.isTimetravelParent() && currentActiveSlide != null && currentActiveSlide.hasValidTimeStamp())
			{
				Slide targetSlide = slideToSwitchTo.getSlideWithSimilarTimestamp(currentActiveSlide);
				// If the similar slide is the current one, the original target is kept, so
				// switchToSlideX does not refuse the switch as a repeat.
				if (targetSlide != currentActiveSlide)
				{
					slideToSwitchTo = targetSlide;
				}
			}

			// When more than one child is present, child 0 is destroyed before the switch.
			if (parentGO.aEx_GetChildCount() > 1)
			{
				parentGO.aEx_GetChild(0).aEx_destroy();
			}


			bool b = switchToSlideX(slideToSwitchTo, parentGO);
			
			return b;
		}

		public void executeCommand(HoloCommand command, GameObject goWithCommand, FileX extractTo)
		{
			// In stereo mode, commands rejected by shouldEnableOnClickInStereoMode are dropped
			// silently.
			if (stereoMode && !shouldEnableOnClickInStereoMode(command))
			{
				return;
			}

			switch (command.name)
			{
				case "gotoSlide":
					// Here gotoSlide does not switch; it broadcasts the target slide as
					// SlideClicked so listeners can react.
					Slide tempActiveSlide = slideContainer.getSlideForId(command.value.getGotoCmdTargetSlideId());
					EventBus.Broadcast("SlideClicked", tempActiveSlide);
					break;
				case "openUrl":
					ShareHelper.openUrl(command.value.url, false);
					break;
				case "showInfoText":
					DialogBoxOverlayV2.showInfo("Info", command.value.info, "Close", () => { });
					break;
				case "showWarningText":
					DialogBoxOverlayV2.showError("Warning", command.value.warningText, "Close", () => { });
					break;
				case "showHide":
					// Each listed group toggles its visibility on the active slide, and ids
					// without a matching node are skipped.
					foreach (string groupId in command.value.groupIDs)
					{
						showHideGroupNode(_activeSlide, groupId);
					}
					break;
				case "attachFile":
					command.getFileNameForCommandFile(fileName =>
					{
						HoloCommandShowFileHelper.showFile(project.getProjectFolder(true).getChild(fileName, true), goWithCommand);
					});
					break;
				case "sendMail":
					ShareHelper.sendMail(command.value.mailAddress, string.Empty, string.Empty, null);
					break;
				case "callNumber":
					// Dials through a tel: URL built from the stored number.
					Application.OpenURL("tel:" + command.value.telNumber);
					break;
				case "addSound":
					playAudioCommand(command, extractTo, goWithCommand);
					break;
				default:
					Log.e("Can't handle command " + command.name);
					break;
			}
		}

		/// <summary>
		/// Returns false for null, openUrl, sendMail, callNumber, and for attachFile unless its
		/// fileType is a valid image extension; every other name returns true.
		/// </summary>
		public static bool shouldEnableOnClickInStereoMode(HoloCommand command)
		{
			if (command == null)
			{
				return false;
			}

			switch (command.name)
			{
				case "openUrl":
					return false;
				case "attachFile":
					if (ZenterioV2Helper.validImageExtensions.Contains(command.value.fileType))
					{
						return true;
					}
					return false;
				case "sendMail":
					return false;
				case "callNumber":
					return false;
			}

			return true;
		}

		static void showHideGroupNode(Slide activeSlide, string groupId)
		{
			Node foundNode = activeSlide.getOuterGroupNode(groupId);
			if (foundNode != null)
			{
				// Flips the group's current visibility, so triggering the same group twice
				// restores it.
				foundNode.setGroupVisibility(!foundNode.getGroupVisibility());
			}
		}

		void playAudioCommand(HoloCommand c, FileX extractTo, GameObject nodeObj)
		{
			// Each node reuses one SoundPlayer child, so triggering it again while playing stops
			// the sound instead of starting another.
			GameObject soundPlayerObj = nodeObj.aEx_GetOrAddChild("SoundPlayer");
			var sp = soundPlayerObj.aEx_GetOrAddComponent<SoundPlayer>();
			if (sp.isPlaying())
			{
				sp.stopSound();
				return;
			}
			c.getFileNameForCommandFile((fallbackFileName) =>
			{
				// Configuration and playback are queued through MainThread.InvokeAsync from inside
				// the file-name callback.
				MainThread.InvokeAsync(() =>
				{
					FileX fileToPlay = extractTo.getChild(fallbackFileName, false);
					sp.config(c.value.repeat, c.value.autoplay, c.value.urlToAudio, extractTo, fallbackFileName);

					// With autoplay on, no explicit playSound call is made here; otherwise, on
					// desktop, a failed playSound opens the file with the file helper on the next
					// frame.
					if (!c.value.autoplay)
					{
						if (!sp.playSound())
						{
							if (SystemHelper.isDesktop())
							{
								//try open sound file in Explorer/Finder
								nodeObj.execOnNextFrame(() =>
								{
									HoloCommandShowFileHelper.showFile(project.getProjectFolder(true).getChild(fallbackFileName, true), nodeObj);
								});
							}
						}
					}
				});
			});
		}

		UnityEngine.Events.UnityAction createCommandDelegate(Node n, FileX extractTo, GameObject nodeObj)
		{
			// A markup node gets a dialog showing its title and description instead of a command.
			if (n.isMarkupObj())
			{
				return () =>
				{
					string title = n?.markupData?.title;
					// A missing or empty markup title falls back to the node's displayName.
					if (title.isNullOrEmpty())
					{
						title = n.displayName;
					}
					string msg = n?.markupData?.description;
					DialogBoxOverlayV2.showInfo(title, msg, "Close", () => { });
				};

			}

			var cmd = n.command;

			// A non-null result from valueIsJsonInstructions makes the click run an animation from
			// AnimationController instead of a command.
			var foundAnimation = cmd.valueIsJsonInstructions();
			if (foundAnimation != null)
			{
				return AnimationController.createAnimationForJsonCommand(foundAnimation, nodeObj);
			}
			// The closure captures cmd, nodeObj and extractTo, so executeCommand, including its
			// stereo check, runs with them at click time.
			return () =>
			{
				executeCommand(cmd, nodeObj, extractTo);
			};


		}

	}
}
