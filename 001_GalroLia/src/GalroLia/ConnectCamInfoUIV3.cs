/*
 * Builds the screen where the user picks a 360 camera model from a dropdown, reads that model's
 * setup panel and taps connect. createUi loads the prefab, wires the buttons and panels, builds
 * the dropdown and runs the handler of its first entry, then hooks app focus, cancel and a forced
 * reconnect on the next update. Each model handler stores a connection type and a camera IP in the
 * instance fields, which the connect button passes to the static helpers. Those helpers run in a
 * chain: connectOscForceRestart, then connectOscIfNeeded, connectOscIfNotConnected, connectOscApi
 * and finally OnCamConnectedAction. Along the way they make sure a connection object of the chosen
 * type exists and is active and enabled, connect it if needed, and then report success.
 */
using System;
using System.Collections.Generic;
using GalroLia.Osc;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.DropdownExt;
using RenraVo.SimpleUi.UI.Helper;
using UnityEngine;
using UnityEngine.UI;
using UcHoloplayer;
using UcGoogleAnalytics;
using JalmeRia;

namespace GalroLia
{
	public class ConnectCamInfoUIV3 : UiScreen
	{
		/// <summary>
		/// Per-model description panels, looked up in createUi by their "vp-" names.
		/// DisableAllDesctiprions hides them all, and each model handler then shows its own, so
		/// only one panel is visible at a time.
		/// </summary>
		private GameObject thetaVVertContainer, thetaSVertContainer, gearVertContainer, gear17VertContainer, irisVertContainer, lgVertContainer, bublVertContainer
							, instaProVertContainer, instaOneVertContainer, fly360VertContainer, virbVertContainer;

		/// <summary>
		/// Camera address handed to the connection. It is set by every model handler and is null
		/// for the Insta360, Fly360 and VIRB entries.
		/// </summary>
		private string selectedDeviceIP = string.Empty;
		/// <summary>
		/// Connection type. connectOscIfNeeded compares it with the live connection's
		/// connectionType(), and on a mismatch it replaces the connection.
		/// </summary>
		private string selectedDevice = "osc connection";

		/// <summary>
		/// Called with the screen once a camera is connected. It may be null, because
		/// OnCamConnectedAction only invokes it through InvokeIfNotNull.
		/// </summary>
		private Action<SimpleUiScreen> onConnectedAction = null;
		private GameObject thetaSCVertContainer;
		private Button connectButton;
		private GameObject uiGo;
		private UiInjectionLinkMap uiMap;


		public ConnectCamInfoUIV3(Action<SimpleUiScreen> onCamConnectedAction)
		{
			this.onConnectedAction = onCamConnectedAction;
		}

		/// <summary>
		/// Twice the default timeout, used only when the user taps connect; the automatic
		/// reconnects use the default.
		/// </summary>
		private int onConnectClickTimeout = OscApiV2.DEFAULT_TIMEOUT*2;

		public void createUi (SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			// Starts on the Theta address, which matches the dropdown's first entry before its
			// handler runs.
			this.selectedDeviceIP = "192.168.1.1";
			this.uiGo = target.aEx_addChild(IO.loadPrefab("ConnectCamInfoUIV4"));
			this.uiMap = uiGo.createUiInjectionLinkMap();

			// The mobile-data warning check runs only on Android.
			if(SystemHelper.isAndroid()) {
				checkIfInetViaCellular(ui);
			}

			// Every model's help button opens the system Wi-Fi settings; the matching "hp-" rows
			// below are hidden where that is not supported.
			uiMap.setupButton ("button-ThetaV", a => ShareHelper.openWifiSettings ());
			uiMap.setupButton ("button-ThetaS", a => ShareHelper.openWifiSettings ());
			uiMap.setupButton ("button-ThetaSC", a => ShareHelper.openWifiSettings ());
			uiMap.setupButton ("button-Gear", a => ShareHelper.openWifiSettings ());
			uiMap.setupButton ("button-Gear2017", a => ShareHelper.openWifiSettings ());
			uiMap.setupButton ("button-Iris360", a => ShareHelper.openWifiSettings ());
			uiMap.setupButton ("button-LG360", a => ShareHelper.openWifiSettings ());
			uiMap.setupButton ("button-BulbCam", a => ShareHelper.openWifiSettings ());
			uiMap.setupButton ("button-Fly360", a => ShareHelper.openWifiSettings ());
			uiMap.setupButton ("button-Virb", a => ShareHelper.openWifiSettings ());
			uiMap.setupButton ("button-InstaPro", a => ShareHelper.openWifiSettings ());
			uiMap.setupButton ("button-InstaOne", a => ShareHelper.openWifiSettings ());

			uiMap.setupButton ("insta360-button-link", a => ShareHelper.openUrl(Constants.insta360FirmwareLink));
			uiMap.setupButton ("instaOne-button-link", a => ShareHelper.openUrl(Constants.instaOneXFirmwareLink));
			
			thetaVVertContainer = uiMap.getTargetComp<GameObject>("vp-ThetaV");
			thetaSVertContainer = uiMap.getTargetComp<GameObject>("vp-ThetaS");
			thetaSCVertContainer = uiMap.getTargetComp<GameObject>("vp-ThetaSC");
			gearVertContainer = uiMap.getTargetComp<GameObject>("vp-Gear");
			gear17VertContainer = uiMap.getTargetComp<GameObject>("vp-Gear2017");
			irisVertContainer = uiMap.getTargetComp<GameObject>("vp-Iris360");
			lgVertContainer = uiMap.getTargetComp<GameObject>("vp-LG360");
			bublVertContainer = uiMap.getTargetComp<GameObject>("vp-BulbCam");
			fly360VertContainer = uiMap.getTargetComp<GameObject>("vp-Fly360");
			instaProVertContainer = uiMap.getTargetComp<GameObject>("vp-InstaPro");
			instaOneVertContainer = uiMap.getTargetComp<GameObject>("vp-InstaOne");
			virbVertContainer = uiMap.getTargetComp<GameObject>("vp-Virb");

			// Must come after the panel lookups above. It calls disconnectOscApi and runs the
			// first entry's handler, which uses those panel fields and uiMap.
			setupDropdown (f);

			uiMap.getTargetComp<GameObject>("hp-ThetaV").SetActive(ShareHelper.isOpenWifiSettingsSupported());
			uiMap.getTargetComp<GameObject>("hp-ThetaS").SetActive(ShareHelper.isOpenWifiSettingsSupported());
			uiMap.getTargetComp<GameObject>("hp-ThetaSC").SetActive(ShareHelper.isOpenWifiSettingsSupported());
			uiMap.getTargetComp<GameObject>("hp-Gear").SetActive(ShareHelper.isOpenWifiSettingsSupported());
			uiMap.getTargetComp<GameObject>("hp-Gear2017").SetActive(ShareHelper.isOpenWifiSettingsSupported());
			uiMap.getTargetComp<GameObject>("hp-Iris360").SetActive(ShareHelper.isOpenWifiSettingsSupported());
			uiMap.getTargetComp<GameObject>("hp-LG360").SetActive(ShareHelper.isOpenWifiSettingsSupported());
			uiMap.getTargetComp<GameObject>("hp-BulbCam").SetActive(ShareHelper.isOpenWifiSettingsSupported());
			uiMap.getTargetComp<GameObject>("hp-Fly360").SetActive(ShareHelper.isOpenWifiSettingsSupported());
			uiMap.getTargetComp<GameObject>("hp-InstaPro").SetActive(ShareHelper.isOpenWifiSettingsSupported());
			uiMap.getTargetComp<GameObject>("hp-InstaOne").SetActive(ShareHelper.isOpenWifiSettingsSupported());
			uiMap.getTargetComp<GameObject>("hp-Virb").SetActive(ShareHelper.isOpenWifiSettingsSupported());

			// The connect button is kept in a field because the Insta360 handlers set its label
			// text directly.
			connectButton = uiMap.getTargetComp<Button> ("button-connect");
			var connectButtonText = uiMap.getTargetComp<Text> ("ButtonConnectText");
			// The button is disabled while connecting and shows "Connecting...". The "Continue
			// with ..." label is captured first so that it can be put back on failure. Only the
			// not-found callback re-enables the button and restores the label. Passing that
			// non-null callback also makes connectOscApi take its single-search branch.
			uiMap.setupButton ("button-connect", a => 
			{
				connectButton.interactable = false;

                var oldButtonText = connectButtonText.text;
                connectButtonText.text = "Connecting...";

				connectOscIfNeeded (ui, this.onConnectedAction, this.selectedDevice, ()=>
                    {
				        Toast.show ("No camera connected to Wi-Fi!", 3, 1.5f);
                        connectButton.interactable = true;
                        uiMap.setupText ("ButtonConnectText", oldButtonText);
                    }, selectedDeviceIP, onConnectClickTimeout);
			});
			// The first action leaves full screen and reconnects whenever the focus event reports
			// the app is not paused. Those reconnects pass no IP and no not-found callback, so
			// they use the 100-search branch. The second action restores full screen and removes
			// that listener.
			target.AddComponent<LifecycleListener> ().setup (()=>
			{
				Screen.fullScreen = false;
				EventBus.AddEventListener (this, "onAppFocusStateChange", (bool isAppPaused) => 
				{
					if(!isAppPaused)
						connectOscIfNeeded (ui, this.onConnectedAction, this.selectedDevice);
				});
			}, ()=>
			{
				Screen.fullScreen = true;
				EventBus.RemoveEventListener(this, "onAppFocusStateChange");
			});

			// Cancelling the screen destroys the current camera connection.
			target.AddComponent<OnCancelListener> ().onCancel = () =>
			{
				disconnectOscApi ();
				return true;
			};

			// Deferred to the next update. The call passes a null callback and an empty IP, so
			// connectOscApi uses its 100-search branch with the default timeout.
			MonoCommandFactory.execOnNextUpdate (target, () 
				=> connectOscForceRestart (ui, this.onConnectedAction, this.selectedDevice, null, string.Empty));
		}
			
		/// <summary>
		/// Passes whatever connection Cam360Manager currently holds to destroyInstance. It is used
		/// by the cancel handler and by setupDropdown.
		/// </summary>
		public static void disconnectOscApi()
		{
			Cam360Manager.destroyInstance (Cam360Manager.getConnection ());
		}

		/// <summary>
		/// If a connection exists, it is torn down both through the manager and by destroying its
		/// GameObject. Otherwise a new one is created for selectedDevice. That new object is not
		/// used locally, because connectOscIfNeeded fetches the connection again through
		/// Cam360Manager.getConnection.
		/// </summary>
		public static void connectOscForceRestart(SimpleUiScreen ui, Action<SimpleUiScreen> onConnectedAction, string selectedDevice, Action onCamNotFound = null, string selectedDeviceIP = "")
		{
			var camera360 = Cam360Manager.getConnection();
			if (camera360 != null)
			{
				Cam360Manager.destroyInstance(camera360);
				// gone now, not at the end of the frame: else the restart below finds the old connection still "connected"
				UnityEngine.Object.DestroyImmediate(camera360.gameObject());
			}
			else
			{
				camera360 = Cam360Manager.createNewConnection (true, selectedDevice);
			}
			connectOscIfNeeded(ui, onConnectedAction, selectedDevice, onCamNotFound, selectedDeviceIP);
		}

		/// <summary>
		/// Any negative timeout, including the default of -1, becomes OscApiV2.DEFAULT_TIMEOUT.
		/// Every branch below reaches connectOscIfNotConnected with the connection's GameObject
		/// active and its MonoBehaviour enabled.
		/// </summary>
		public static void connectOscIfNeeded(SimpleUiScreen ui, Action<SimpleUiScreen> onConnectedAction, string selectedDevice, Action onCamNotFound = null, string selectedDeviceIP = "", int timeout = -1)
		{
			if (timeout < 0)
			{
				timeout = OscApiV2.DEFAULT_TIMEOUT;
			}
			
            var camera360 = Cam360Manager.getConnection ();
			if (camera360 != null) 
			{
				// Example: the live connection is "osc connection" and the user chose Insta360 One
				// X ("instaone connection"). The strings differ, so the old object is destroyed
				// and a new one of the chosen type is created.
				if (camera360.connectionType () != selectedDevice)
				{
					// The old connection's GameObject is removed before a replacement is created
					// for the new type.
					camera360.gameObject ().aEx_destroy();

					camera360 = Cam360Manager.createNewConnection (true, selectedDevice);
					camera360.gameObject ().aEx_SetActive (true);
					camera360.gameObject ().GetComponent<MonoBehaviour> ().enabled = true;
					connectOscIfNotConnected (camera360, ui, onConnectedAction, timeout, onCamNotFound, selectedDeviceIP);
				} 
				else
				{
					// Same type: the existing object is reused, but it is reactivated or
					// re-enabled if it was switched off, so that it can connect.
					if (camera360.gameObject ().activeInHierarchy) 
					{
						if (camera360.gameObject ().GetComponent<MonoBehaviour> ().enabled) 
						{
							connectOscIfNotConnected (camera360, ui, onConnectedAction, timeout, onCamNotFound, selectedDeviceIP);
						} 
						else 
						{
							camera360.gameObject ().GetComponent<MonoBehaviour> ().enabled = true;
							connectOscIfNotConnected (camera360, ui, onConnectedAction, timeout, onCamNotFound, selectedDeviceIP);
						}
					} 
					else 
					{
						camera360.gameObject ().aEx_SetActive (true);
						camera360.gameObject ().GetComponent<MonoBehaviour> ().enabled = true;
						connectOscIfNotConnected (camera360, ui, onConnectedAction, timeout, onCamNotFound, selectedDeviceIP);
					}
				}
			} 
			else
			{
				// No connection yet: one is created for the selected type and switched on before
				// connecting.
				camera360 = Cam360Manager.createNewConnection (true, selectedDevice);
				camera360.gameObject ().aEx_SetActive (true);
				camera360.gameObject ().GetComponent<MonoBehaviour> ().enabled = true;
				connectOscIfNotConnected (camera360, ui, onConnectedAction, timeout, onCamNotFound, selectedDeviceIP);
			}
		}

		/// <summary>
		/// A connection that is already connected skips the connect step. Success is reported at
		/// once, without the "connected" toast.
		/// </summary>
		private static void connectOscIfNotConnected(Cam360Connection camera360, SimpleUiScreen ui, Action<SimpleUiScreen> onConnectedAction, int timeout, Action onCamNotFound = null, string selectedDeviceIP = "")
		{
			if (!camera360.isConnectedToCamera ()) 
			{
				connectOscApi(camera360, ui, onConnectedAction, timeout, onCamNotFound, selectedDeviceIP);
			}
			else 
			{
				OnCamConnectedAction (ui, onConnectedAction, camera360, false);
			}
		}

		private static void connectOscApi(Cam360Connection camera360, SimpleUiScreen ui, Action<SimpleUiScreen> onConnectedAction, int timeout, Action onCamNotFound = null, string selectedDeviceIP = "")
		{
			if(onCamNotFound == null && selectedDeviceIP.isNullOrEmpty()) 
			{
				camera360.connect (()=>
					{
						OnCamConnectedAction (ui, onConnectedAction, camera360);
					}, 100, null, null, timeout);
			} 
			else 
			{
				int maxSearch = 1;
                
				camera360.connect (()=>
					{
						OnCamConnectedAction (ui, onConnectedAction, camera360);
					}, maxSearch, onCamNotFound, selectedDeviceIP, timeout);
			}
		}

		/// <summary>
		/// Runs in order: an optional toast, the OSC error check, the caller's callback, the
		/// EVENT_CAM_CONNECT broadcast with true, and then the HDR info screen, shown only while
		/// the setting says it has not been shown.
		/// </summary>
		private static void OnCamConnectedAction(SimpleUiScreen ui, Action<SimpleUiScreen> onConnectedAction, Cam360Connection camera360, bool showToast = true)
		{
			if (showToast) 
			{
				Toast.show ("360 camera connected", 16, 1.5f);
			}

			OscErrorScreens.checkForOscErrors (camera360);

            onConnectedAction.InvokeIfNotNull (ui);

			EventBus.Broadcast (Cam360Manager.EVENT_CAM_CONNECT, true);

			if (!JobWalkSettings.getHDRInfoscreenShown ()) 
			{
				HDRInfoScreenUIV2.showHDRInfoScreen (null);
			}
		}

		/// <summary>
		/// Builds the twelve-entry model list; its order defines the dropdown indices. Entry 0
		/// (Theta V) is preselected. After any existing connection is disconnected, its handler is
		/// invoked directly, so the panels, IP, type and button label match the preselected entry.
		/// </summary>
		private void setupDropdown (SimpleUiFactory f)
		{
			var contributors = new List<Pair<Dropdown.OptionData, Action>> ();
			var onChangedAction = new RemoteContr ();

            contributors.Add (newDropdownItem ("<b>Ricoh Theta V</b>", () => OnThetaVClicked()));
			contributors.Add (newDropdownItem ("<b>Ricoh Theta S</b>", () => OnThetaSClicked()));
			contributors.Add (newDropdownItem ("<b>Ricoh Theta SC</b>", () => OnThetaSCClicked()));
			contributors.Add (newDropdownItem ("<b>Garmin VIRB</b>", () => OnVirbClicked()));
			contributors.Add (newDropdownItem ("<b>Samsung Gear 360 (1st Generation)</b>", () => OnGear360Clicked()));
			contributors.Add (newDropdownItem ("<b>Samsung Gear 360 2017</b>", () => OnGear3602017Clicked()));
			contributors.Add (newDropdownItem ("<b>NCTech Iris 360</b>", () => OnIrisClicked()));
			contributors.Add (newDropdownItem ("<b>LG 360 CAM</b>", () => OnLG360Clicked()));
			contributors.Add (newDropdownItem ("<b>Insta360 Pro</b>", () => OnInstaProClicked()));
			contributors.Add (newDropdownItem ("<b>Insta360 One X</b>", () => OnInstaOneClicked()));
			contributors.Add (newDropdownItem ("<b>Bublcam</b>", () => OnBublcamClicked()));
			contributors.Add (newDropdownItem ("<b>Fly360</b>", () => OnFly360Clicked()));

            var indexOfDropdown = 0;
			var dropdown = f.newDropdown (contributors, indexOfDropdown, onChangedAction, 0.6f, DROPDOWN_ITEM_HEIGHT);

			uiMap.getTargetComp<GameObject> ("dropdown").aEx_addChild (dropdown);
			// Any existing connection is destroyed while the screen builds, before the deferred
			// forced restart in createUi runs.
			disconnectOscApi ();

			contributors [indexOfDropdown].second.InvokeIfNotNull ();
		}

		/// <summary>
		/// Row height passed to newDropdown together with the 0.6f value.
		/// </summary>
		private const int DROPDOWN_ITEM_HEIGHT=40;

		/// <summary>
		/// Hides all twelve model panels. Every handler calls this before showing its own panel.
		/// </summary>
		private void DisableAllDesctiprions()
		{
            thetaVVertContainer.aEx_SetActive (false);
            thetaSVertContainer.aEx_SetActive (false);
            thetaSCVertContainer.aEx_SetActive (false);
            gearVertContainer.aEx_SetActive (false);
            irisVertContainer.aEx_SetActive (false);
            lgVertContainer.aEx_SetActive (false);
            gear17VertContainer.aEx_SetActive (false);
            bublVertContainer.aEx_SetActive (false);
            fly360VertContainer.aEx_SetActive (false);
            virbVertContainer.aEx_SetActive (false);
            instaProVertContainer.aEx_SetActive (false);
            instaOneVertContainer.aEx_SetActive (false);
        }

		/// <summary>
		/// Each model handler follows the same steps: record an analytics event, set the IP and
		/// connection type, show only its own panel, and relabel the connect button.
		/// </summary>
		private void OnThetaSClicked()
		{
			AnalyticsHelper.TrackScreenEvent (this.getScreenName (), "OnTheta S Clicked");

            selectedDeviceIP = "192.168.1.1";
            selectedDevice = "osc connection";
            DisableAllDesctiprions();

            thetaSVertContainer.aEx_SetActive (true);

            uiMap.setupText("ButtonConnectText", "Continue with Ricoh Theta S");
		}

		private void OnThetaVClicked()
		{
			AnalyticsHelper.TrackScreenEvent (this.getScreenName (), "OnTheta V Clicked");

			selectedDeviceIP = "192.168.1.1";
            selectedDevice = "osc connection";
            DisableAllDesctiprions();

            thetaVVertContainer.aEx_SetActive (true);

            uiMap.setupText("ButtonConnectText", "Continue with Ricoh Theta V");
		}

		private void OnThetaSCClicked()
		{
			AnalyticsHelper.TrackScreenEvent (this.getScreenName (), "OnTheta SC Clicked");

			selectedDeviceIP = "192.168.1.1";
            selectedDevice = "osc connection";
            DisableAllDesctiprions();

            thetaSCVertContainer.aEx_SetActive (true);

            uiMap.setupText("ButtonConnectText", "Continue with Ricoh Theta SC");
		}

		private void OnIrisClicked()
		{
			AnalyticsHelper.TrackScreenEvent (this.getScreenName (), "On Iris Clicked");

            selectedDeviceIP = "10.15.1.1";
            selectedDevice = "osc connection";
            DisableAllDesctiprions();
            irisVertContainer.aEx_SetActive (true);
            
            uiMap.setupText("ButtonConnectText", "Continue with Iris 360");
		}

		private void OnGear3602017Clicked()
		{
			AnalyticsHelper.TrackScreenEvent (this.getScreenName (), "On Gear 360 (2017) Clicked");

            selectedDeviceIP = "192.168.43.1";
            selectedDevice = "osc connection";
            DisableAllDesctiprions();

            gear17VertContainer.aEx_SetActive (true);
            uiMap.setupText("ButtonConnectText", "Continue with Samsung Gear (2017)");
		}

		private void OnGear360Clicked()
		{
			AnalyticsHelper.TrackScreenEvent (this.getScreenName (), "On Gear360 Clicked");

            selectedDeviceIP = "192.168.107.1";
            selectedDevice = "osc connection";
            DisableAllDesctiprions();

            gearVertContainer.aEx_SetActive (true);
            uiMap.setupText("ButtonConnectText", "Continue with Samsung Gear (1st Generation)");
		}

		private void OnLG360Clicked()
		{
			AnalyticsHelper.TrackScreenEvent (this.getScreenName (), "On LG Cam Clicked");

            selectedDeviceIP = "192.168.43.1";
            selectedDevice = "osc connection";
            DisableAllDesctiprions();

            lgVertContainer.aEx_SetActive (true);
            uiMap.setupText("ButtonConnectText", "Continue with LG 360 Cam");
		}

		private void OnBublcamClicked()
		{
			AnalyticsHelper.TrackScreenEvent (this.getScreenName (), "On Bubl Cam Clicked");

            selectedDeviceIP = "192.168.0.100";
            selectedDevice = "osc connection";
            DisableAllDesctiprions();

            bublVertContainer.aEx_SetActive (true);
            uiMap.setupText("ButtonConnectText", "Continue with Bublcam");
		}

		private void OnInstaOneClicked()
		{
			AnalyticsHelper.TrackScreenEvent (this.getScreenName (), "On Insta One X Clicked");

            // A null IP and a distinct connection type. The connect button still supplies a
            // not-found callback, so connectOscApi passes this null IP in its single-search
            // branch.
            selectedDeviceIP = null;
            selectedDevice = "instaone connection";

            DisableAllDesctiprions();
            instaOneVertContainer.aEx_SetActive (true);
            // Unlike most handlers, this relabels the button through its child Text rather than
            // uiMap.setupText.
            connectButton.GetComponentInChildren<Text>().text = "Continue with Insta One X";
		}

		private void OnInstaProClicked()
		{
			AnalyticsHelper.TrackScreenEvent (this.getScreenName (), "On Insta360 Pro Clicked");

            selectedDeviceIP = null;
            selectedDevice = "instapro connection";

            DisableAllDesctiprions();
            instaProVertContainer.aEx_SetActive (true);
            connectButton.GetComponentInChildren<Text>().text = "Continue with Insta360 Pro";
		}

		private void OnFly360Clicked()
		{
			AnalyticsHelper.TrackScreenEvent (this.getScreenName (), "On Fly360 Clicked");

            selectedDeviceIP = null;
            selectedDevice = "fly360 connection";
            DisableAllDesctiprions();
            fly360VertContainer.aEx_SetActive (true);
            
            uiMap.setupText("ButtonConnectText", "Continue with Fly360");
		}

		private void OnVirbClicked()
		{
			AnalyticsHelper.TrackScreenEvent (this.getScreenName (), "On VIRB Clicked");

            // VIRB and Fly360 also clear the IP and use their own connection types.
            selectedDeviceIP = null;
            selectedDevice = "virb connection";
            DisableAllDesctiprions();
            virbVertContainer.aEx_SetActive (true);
            uiMap.setupText("ButtonConnectText", "Continue with Garmin VIRB");
		}

		/// <summary>
		/// Pairs the dropdown label, which carries rich-text bold tags, with the action run when
		/// that entry is chosen.
		/// </summary>
		private Pair<Dropdown.OptionData, Action> newDropdownItem(string name, Action onClicked) 
		{
			return new Pair<Dropdown.OptionData, Action> (new Dropdown.OptionData (name), onClicked);
		}

		/// <summary>
		/// Checks on a deferred update whether internet comes over Wi-Fi, using 1.5 for the check's
		/// timing argument. If it does not, it checks the phone network. If internet comes over
		/// mobile data and no camera is connected, it shows the warning overlay. While Wi-Fi does
		/// provide internet, the method schedules itself again, so the check repeats until that
		/// stops being true.
		/// </summary>
		private void checkIfInetViaCellular(SimpleUiScreen ui)
		{
			MonoCommandFactory.execOnNextUpdate (ui, ()=>
			{
				InternetConnectionHelper.hasInternetViaWifi(inetViaWifi => {
					if(!inetViaWifi) 
					{
						InternetConnectionHelper.hasInternetViaPhoneNetwork(inetViaCellular => 
						{
							if(inetViaCellular) 
							{
								if(!(Cam360Manager.getConnection().isConnectedToCamera())) 
								{
									TransparentOverlay.showOverlay(showWarningNoCellularNetworkAllowed);
								}
							}
						}, 1.5f);
					}
					else 
					{
						checkIfInetViaCellular(ui);
					}
				}, 1.5f);
			}, 1, 1, 5);
		}

		/// <summary>
		/// Overlay content builder: adds the warning as a centred caption with a font size of 20
		/// into the overlay's container v.
		/// </summary>
		private void showWarningNoCellularNetworkAllowed(SimpleUiScreen ui, SimpleUiFactory f, GameObject v)
		{
			v.aEx_addChild (f.newTextCaption ("To avoid communication problems with your 360 camera, you should deactivate your mobile data connection so that you don't have internet while being connected to the camera!", 20, TextAnchor.MiddleCenter));
		}
	}
}
