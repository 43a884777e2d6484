/*
 * Runs the holoplayer view. It has one main SceneController and, while split screen is on, a
 * second one with its own camera on the right half. Each view builds its slide objects under a
 * named singleton parent and puts them on the left or right layer, so each camera renders only its
 * own slide. EventBus listeners react to old slides being deleted and to slides being clicked, and
 * broadcasts tell the UI about slide and split-screen changes. initHoloplayer must run before
 * showFirstSlide or any split-screen call, because those use mainZenterio and project.
 */
using System;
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
	public class ZenterioV2 : MonoBehaviour {
		public static string LEFT_CAMERA_LAYER_NAME = "SplitViewCamLeft";
		public static string RIGHT_CAMERA_LAYER_NAME = "SplitViewCamRight";

		public static string EVENT_UI_CHANGED = "SlideChangedInformUI";
		public SceneController mainZenterio;
		public SceneController splitScreenZenterio;
		Project project;
		public Sprite hotspotSprite;
		public Sprite hotspotSpriteActive;

		public const string EVENT_DELETING_OLD_SLIDE = "Deleting old slide";
		public const string EVENT_UI_SPLITSCREEN_SLIDE_CHANGED = "Split screen slide changed";
		public const string EVENT_UI_SPLITSCREEN = "UI event for split screen";
		public const string EVENT_SLIDE_CLICKED = "SlideClicked";

		public static ZenterioV2 instance(bool createIfNull) {
			return Singleton.instance<ZenterioV2>(createIfNull);
		}

		void OnEnable() {
			// When the deleted object is the main view's active slide and split screen is on, the
			// active slide first gets a same-named child of the main parent. This stops
			// createdSlideObject pointing at the object about to be destroyed. Every path that
			// gets past the null checks calls destroyChildGOIfNeeded.
			EventBus.AddEventListener<GameObject, GameObject>(this, EVENT_DELETING_OLD_SLIDE, (oldSlideCreatedObj, parentGameObject) => {
				if (oldSlideCreatedObj == null) {
					return;
				}
				if (mainZenterio.activeSlide.createdSlideObject == null) {
					return;
				}

				if (oldSlideCreatedObj != mainZenterio.activeSlide.createdSlideObject) {
					destroyChildGOIfNeeded(oldSlideCreatedObj, parentGameObject);
					return;
				}
				if (splitScreenZenterio != null) {
					mainZenterio.activeSlide.createdSlideObject = getMainScreenGameObjParent().aEx_GetOrAddChild(oldSlideCreatedObj.name);
					destroyChildGOIfNeeded(oldSlideCreatedObj, parentGameObject);
				} else {
					destroyChildGOIfNeeded(oldSlideCreatedObj, parentGameObject);
				}
			});

			// The third argument, splitScreenZenterio != null, is passed as reset. With split
			// screen on, a click therefore moves both views to the slide.
			EventBus.AddEventListener<Slide>(this, EVENT_SLIDE_CLICKED, slideToShow => {
				if (slideToShow.isFloorplanSlide()) {
					EventBus.Broadcast("floorplanChanged", slideToShow);
				} else if (slideToShow != mainZenterio.activeSlide
					|| slideToShow != mainZenterio.activeSlide) {
					Slide parentFloorplan = slideToShow.getParentFloorplan();
					if (parentFloorplan != null && parentFloorplan.isFloorplanSlide()) {
						if (parentFloorplan != mainZenterio.getActiveFloorplanSlide()) {
							EventBus.Broadcast("floorplanChanged", parentFloorplan);
							// I can't understand, why it doesn't work immediately, so
							// I delay it by 1 update cycle.
							this.execOnNextUpdate(
								() => switchToSlideWithSimilarTimestampToCurrentSlide(slideToShow, false, splitScreenZenterio != null)
							);
						} else {
							switchToSlideWithSimilarTimestampToCurrentSlide(slideToShow, false, splitScreenZenterio != null);
						}
					} else {
						switchToSlideWithSimilarTimestampToCurrentSlide(slideToShow, false, splitScreenZenterio != null);
					}
				}
			});

			//Adding the lightsettings to UcHoloplayer for more immersion
			//Check if the camera doesnt already contain a DirectionalLight and add one if need be
			var lightObject = UserHead.mainCamera.aEx_GetChild("Directional Light");
			if (lightObject == null) {
				UserHead.mainCamera.aEx_addChild(LightSettingsHelper.getLightRenderSettings());
			}
		}

		/// <summary>
		/// A named object is found again by name under the parent, and that child is destroyed,
		/// which may be a different object with the same name. An unnamed object is destroyed
		/// directly.
		/// </summary>
		static void destroyChildGOIfNeeded(GameObject oldSlideCreatedObj, GameObject parentGameObject) {
			if (String.IsNullOrEmpty(oldSlideCreatedObj.name)) {
				oldSlideCreatedObj.aEx_destroy();
			} else {
				GameObject oldChild = parentGameObject.aEx_GetChild(oldSlideCreatedObj.name);
				oldChild.aEx_destroy();
			}
		}

		public SlideContainer getSlideContainer() {
			return TourManager.getSlideContainer(project);
		}

		/// <summary>
		/// Camera layers are reset (cullingMask -1 renders every layer) and old children under the
		/// controller's instance are removed before the project loads. That keeps leftovers from a
		/// previous project out of view.
		/// </summary>
		internal void initHoloplayer(SimpleUiScreen ui, Project proj, bool isFreshDownloaded) {
			this.project = proj;
			this.hotspotSprite = IO.loadAsset<Sprite>("UcHoloplayer/Icons/white/ic_waypoint");
			this.hotspotSpriteActive = IO.loadAsset<Sprite>("UcHoloplayer/Icons/white/ic_waypoint_block_selected");
			mainZenterio = new SceneController(proj.name);
			mainZenterio.targetCamera = UserHead.mainCamera.GetComponent<Camera>();
			mainZenterio.targetCamera.clearAllCullingLayers();
			mainZenterio.targetCamera.cullingMask = -1;
			mainZenterio.getOrAddInstance().gameObject.aEx_destroyAllChildren();
			ui.enabled = false;
			mainZenterio.setParentGameObject(getMainScreenGameObjParent());
			mainZenterio.isFreshDownloaded = isFreshDownloaded;
			mainZenterio.initHoloplayer(proj);
		}

		/// <summary>
		/// The HUD and the "enteredNewSlide" broadcast only happen when the controller reports that
		/// a first slide was shown. The broadcast slide comes from
		/// ZenterioV2Helper.getSlideToStartWith, not from the controller.
		/// </summary>
		internal void showFirstSlide(SimpleUiScreen mainScreen) {
			if (mainZenterio.showFirstSlide(getMainScreenGameObjParent())) {
				PlayerMode2dHUD playerHud = new PlayerMode2dHUD(this);
				mainScreen.show(playerHud);
				EventBus.Broadcast("enteredNewSlide", ZenterioV2Helper.getSlideToStartWith(TourManager.getSlideContainer(project)));
			}
		}

		/// <summary>
		/// The second view gets a Camera added to its own instance GameObject and starts on the
		/// main view's active slide id, so both halves open on the same slide. Both cameras need
		/// RotationByTouchV2 on their GameObject and ZoomableV2 on the controller instance;
		/// otherwise GetComponent returns null and the following line throws.
		/// </summary>
		public void setupSplitScreen() {
			splitScreenZenterio = new SceneController($"SplitScreen");
			splitScreenZenterio.targetCamera = splitScreenZenterio.getOrAddInstance().gameObject.AddComponent<Camera>();
			splitScreenZenterio.initHoloplayer(project);
			splitScreenZenterio.setConfigCam(splitScreenZenterio.targetCamera);

			setupSplitScreenMainCamera();
			setupCam(mainZenterio.targetCamera, Vector3.zero, LayerMask.NameToLayer(LEFT_CAMERA_LAYER_NAME), mainZenterio.getOrAddInstance().GetComponent<ZoomableV2>());
			if (mainZenterio.activeSlide.createdSlideObject != null) {
				mainZenterio.activeSlide.createdSlideObject.aEx_setLayerInChildren(LayerMask.NameToLayer(LEFT_CAMERA_LAYER_NAME));
			}
			// Viewport rects are normalized, so (0,0,.5,1) limits touch rotation to the left half
			// and (.5,0,.5,1) to the right half.
			mainZenterio.targetCamera.gameObject.GetComponent<RotationByTouchV2>().targetRect = new Rect(0, 0, .5f, 1);

			splitScreenZenterio.initSplitScreen(mainZenterio.activeSlide.sId, getSplitScreenGameObjParent());
			int rightLayerNumber = LayerMask.NameToLayer(RIGHT_CAMERA_LAYER_NAME);
			splitScreenZenterio.activeSlide.createdSlideObject.aEx_setLayerInChildren(rightLayerNumber);

			setupCam(splitScreenZenterio.targetCamera, Vector3.zero, rightLayerNumber, splitScreenZenterio.getOrAddInstance().GetComponent<ZoomableV2>());
			splitScreenZenterio.targetCamera.gameObject.GetComponent<RotationByTouchV2>().targetRect = new Rect(.5f, 0, .5f, 1);
			EventBus.Broadcast(EVENT_UI_SPLITSCREEN, true);
		}

		/// <summary>
		/// Each fuser's callback adds the incoming pitch and roll deltas to the other fuser, so
		/// turning either view turns both. unlockViewClicked and resetMainZenterioCamera undo this
		/// by nulling the callbacks.
		/// </summary>
		void initOnRotateCallback() {
			var mainRotationFuser = mainZenterio.targetCamera.gameObject.GetComponent<RotationFuser>();
			var splitScreenRotationFuser = splitScreenZenterio.targetCamera.gameObject.GetComponent<RotationFuser>();

			Action<float, float> splitOnMainRotationDelegate = (touchPitchUpDown, touchRollLeftRight) => {
				splitScreenRotationFuser.touchPitchUpDown += touchPitchUpDown;
				splitScreenRotationFuser.touchRollLeftRight += touchRollLeftRight;
			};
			Action<float, float> mainOnSplitRotationDelegate = (touchPitchUpDown, touchRollLeftRight) => {
				mainRotationFuser.touchPitchUpDown += touchPitchUpDown;
				mainRotationFuser.touchRollLeftRight += touchRollLeftRight;
			};

			mainRotationFuser.onRotatedCallback = splitOnMainRotationDelegate;
			splitScreenRotationFuser.onRotatedCallback = mainOnSplitRotationDelegate;
		}

		/// <summary>
		/// Both parents are looked up by name each time, so a parent destroyed here is recreated on
		/// its next use.
		/// </summary>
		static GameObject getSplitScreenGameObjParent() {
			return Singleton.aEx_GetOrAddGOSingleton("SplitScreen-created-obj");
		}

		public static GameObject getMainScreenGameObjParent() {
			return Singleton.aEx_GetOrAddGOSingleton("MainScreen-created-obj");
		}

		void setupSplitScreenMainCamera() {
			mainZenterio.targetCamera.rect = new Rect(0, 0, .5f, 1);
			mainZenterio.targetCamera.setCullingLayerIsRendered(LEFT_CAMERA_LAYER_NAME, false);
			splitScreenZenterio.targetCamera.rect = new Rect(.5f, 0, .5f, 1);
			splitScreenZenterio.targetCamera.setCullingLayerIsRendered(RIGHT_CAMERA_LAYER_NAME, false);

			// The right camera clears to solid black, so its half does not show leftover pixels.
			splitScreenZenterio.targetCamera.backgroundColor = Color.black;
			splitScreenZenterio.targetCamera.clearFlags = CameraClearFlags.SolidColor;
		}

		/// <summary>
		/// Safe to call with no split screen active: it still removes the split parent, restores
		/// the full-screen main camera and broadcasts false.
		/// </summary>
		public void disableSplitScreen() {
			if (splitScreenZenterio != null) {
				splitScreenZenterio.getOrAddInstance().aEx_destroy();
				splitScreenZenterio = null;
			}
			getSplitScreenGameObjParent().aEx_destroy();
			resetMainZenterioCamera();
			EventBus.Broadcast(EVENT_UI_SPLITSCREEN, false);
		}

		void resetMainZenterioCamera() {
			mainZenterio.targetCamera.rect = new Rect(0, 0, 1, 1);
			mainZenterio.targetCamera.gameObject.GetComponent<RotationByTouchV2>().targetRect = new Rect(0, 0, 1, 1);
			mainZenterio.targetCamera.clearAllCullingLayers();
			mainZenterio.targetCamera.cullingMask = -1;
			// Clearing the callback also ends any view lock set by initOnRotateCallback.
			mainZenterio.targetCamera.gameObject.GetComponent<RotationFuser>().onRotatedCallback = null;
		}

		/// <summary>
		/// Resets the camera's layers to only cullingLayerId, enables zooming, and moves the camera
		/// to pos.
		/// </summary>
		static void setupCam(Camera cam, Vector3 pos, int cullingLayerId, ZoomableV2 zoom) {
			cam.clearAllCullingLayers();
			cam.setCullingLayerIsRendered(cullingLayerId, true);
			zoom.aEx_setEnabled(true);

			Vector3 p = cam.WorldToScreenPoint(pos);
			cam.transform.position = pos;
		}

		/// <summary>
		/// Toggles the split view on or off, using splitScreenZenterio being null as the state.
		/// </summary>
		internal void splitScreenIconClicked() {
			if (splitScreenZenterio == null) {
				setupSplitScreen();
			} else {
				disableSplitScreen();
			}
		}

		/// <summary>
		/// Lock and unlock do nothing without split screen, since they need both cameras'
		/// RotationFuser.
		/// </summary>
		internal void lockViewClicked() {
			if (splitScreenZenterio == null) {
				return;
			}
			initOnRotateCallback();
		}

		internal void unlockViewClicked() {
			if (splitScreenZenterio == null) {
				return;
			}
			mainZenterio.targetCamera.gameObject.GetComponent<RotationFuser>().onRotatedCallback = null;
			splitScreenZenterio.targetCamera.gameObject.GetComponent<RotationFuser>().onRotatedCallback = null;
		}

		/// <summary>
		/// splitScreenTT picks the view: false switches the main view, true the right view. With
		/// reset on and split screen active, a main switch calls back into this method for the
		/// right view. That inner call broadcasts the split-changed event and "enteredNewSlide",
		/// then the outer call broadcasts EVENT_UI_CHANGED and "enteredNewSlide" again. Nothing is
		/// broadcast when the controller reports no switch.
		/// </summary>
		internal void switchToSlideWithSimilarTimestampToCurrentSlide(Slide slideToSwitchTo, bool splitScreenTT, bool reset = false) {
			bool switched = false;
			if (splitScreenTT == false) {
				Slide oldSlide = mainZenterio.activeSlide;
				switched = mainZenterio.switchToSlideWithSimilarTimestampToCurrentSlide(slideToSwitchTo, getMainScreenGameObjParent());
				if (switched && splitScreenZenterio != null) {
					// Newly built slide objects land on the default layer, so they must be moved
					// to the left layer or both cameras would stop seeing them correctly.
					mainZenterio.activeSlide.createdSlideObject.aEx_setLayerInChildren(LayerMask.NameToLayer(LEFT_CAMERA_LAYER_NAME));
					if (reset) {
						switchToSlideWithSimilarTimestampToCurrentSlide(slideToSwitchTo, splitScreenTT: true, reset: false);
						EventBus.Broadcast(EVENT_UI_SPLITSCREEN, true);
					}
				}
				if (switched) {
					EventBus.Broadcast(EVENT_UI_CHANGED, oldSlide, slideToSwitchTo);
				}
			} else {
				var oldSlide = splitScreenZenterio.activeSlide;
				switched = splitScreenSwitchToSlide(slideToSwitchTo);
				if (switched) {
					EventBus.Broadcast(EVENT_UI_SPLITSCREEN_SLIDE_CHANGED, oldSlide, slideToSwitchTo);
				}
			}

			if (switched) {
				EventBus.Broadcast("enteredNewSlide", slideToSwitchTo);
			}
		}

		/// <summary>
		/// The right layer is applied to the active slide's objects even when no switch happened.
		/// </summary>
		bool splitScreenSwitchToSlide(Slide slideToSwitchTo) {
			bool switched = splitScreenZenterio.switchToSlideWithSimilarTimestampToCurrentSlide(slideToSwitchTo, getSplitScreenGameObjParent());
			splitScreenZenterio.activeSlide.createdSlideObject.aEx_setLayerInChildren(LayerMask.NameToLayer(RIGHT_CAMERA_LAYER_NAME));

			return switched;
		}

		/// <summary>
		/// disableSplitScreen already broadcasts EVENT_UI_SPLITSCREEN false, and the main parent is
		/// destroyed after it.
		/// </summary>
		public void destroyZenterio() {
			this.disableSplitScreen();
			getSplitScreenGameObjParent().aEx_destroy();
			getMainScreenGameObjParent().aEx_destroy();
			splitScreenZenterio = null;
		}
	}
}
