/*
 * Monitors connectivity by pinging the host of a configurable test URL on a repeating timer and
 * combining the outcome with platform reachability into an InetMode. Each tick compares the new
 * mode with the previous one and broadcasts mode-change, internet-available, internet-lost and
 * slow-connection events on the event bus. Static helpers reuse the singleton's ping for one-off
 * checks, limited to wifi or data where asked. They also register listeners for availability
 * changes and run a main-thread coroutine that polls until internet appears.
 */
using System;
using System.Collections;

using JalmeRia.Util;
using UnityEngine;

using static RenraVo.SimpleUi.Util.MuBus;


namespace JalmeRia {

	public class InternetConnectionHelper : MonoBehaviour{

		public enum InetMode{
				wifiModeAndInet,
				wifiModeNoInet,
				dataModeAndInet,
				dataModeNoInet,
				noModeNoInet		
				, DATA = dataModeAndInet
		}
			
		/// <summary>
		/// Starts at the enum default wifiModeAndInet, so a first result in that mode raises no
		/// events.
		/// </summary>
		public InetMode currentInetMode;

		public string domainUsedForInetTests = "https://www.google.com/";

		/// <summary>
		/// Timer interval in seconds; 1/15 s is about 66 ms between ticks.
		/// </summary>
		private const float CHECK_FREQUENCY = 1 / 15f; // every 66 ms
		private const float THRESHOLD_FOR_BAD_PING = 1f; // slowInternetConnectionDetected when ping is above 1 second

		//-----------------------------------------------------------------------------
		// events
		public const string EVENT_INET_NOW_AVAILABLE = "InternetNowAvailable"; // args: -
		public const string EVENT_INET_WAS_LOST = "InternetWasLost"; // args: -
		public const string EVENT_INET_MODE_CHANGED = "internetConnectivityChanged"; // args: InetMode newMode, InetMode oldMode
		public const string EVENT_BAD_INTERNET_CONNECTION = "slowInternetConnectionDetected"; // args: float


		//---------------------------------------------------------------------------
		// instance

		public static InternetConnectionHelper instance(bool createIfNull) {
			return JalmeRia.Singleton.instance<InternetConnectionHelper>(createIfNull);
		}


		/// <summary>
		/// Set to true by the first ping of 1 s or more and back to false by the next faster ping.
		/// </summary>
		public bool isCurrentlyBadInternetConnection { get; private set; }


		public void OnEnable() {

			MainThread.getInstance();
			// skip first frame, cause sometimes .isEnabled is false on first cycle
			this.execOnNextFrame(delegate {

				// Each tick runs one ping; iterations -1 together with CHECK_FREQUENCY keeps the
				// tick repeating.
				doInetCheck(delegate (bool hasInet, float durationInSec) {

					var oldMode = this.currentInetMode;
					this.currentInetMode = calcCurrentInetMode(hasInet);

					if (oldMode != currentInetMode) {
						// trigger events
						EventBus.Broadcast(EVENT_INET_MODE_CHANGED, currentInetMode, oldMode);
						// Available and lost events fire only when crossing between a mode with
						// internet and one without. For example, wifiModeNoInet to wifiModeAndInet
						// gives mode-changed plus available, while wifiModeAndInet to
						// dataModeAndInet gives only mode-changed.
						if ( (!isModeWithInternet(oldMode)) && isModeWithInternet(currentInetMode) ) {
							EventBus.Broadcast(EVENT_INET_NOW_AVAILABLE);

						} else if ( isModeWithInternet(oldMode) && (!isModeWithInternet(currentInetMode)) ) {
							EventBus.Broadcast(EVENT_INET_WAS_LOST);
						}
					}

						if (durationInSec < THRESHOLD_FOR_BAD_PING) { // normal ping
							isCurrentlyBadInternetConnection = false;

						} else { // bad internet! --------------------------------------

							// Reported once per slow spell: ping durations of 1.2, 1.4, 0.3 and
							// 1.1 s broadcast the event only for 1.2 and 1.1.
							if (!isCurrentlyBadInternetConnection) { // newly discovered bad internet
								isCurrentlyBadInternetConnection = true;
								EventBus.Broadcast(EVENT_BAD_INTERNET_CONNECTION, durationInSec);
							}
						}
										
				});

			}, iterations: -1, time: CHECK_FREQUENCY);			
		}


		bool isModeWithInternet(InetMode mode) {
			return (mode == InetMode.dataModeAndInet) || (mode == InetMode.wifiModeAndInet);
		}

		/// <summary>
		/// Reachability decides wifi or data and the ping decides internet; when the platform
		/// reports neither, the result is noModeNoInet whatever the ping said.
		/// </summary>
		InetMode calcCurrentInetMode(bool hasInet) {
			if (hasInet && currentlyInWifiMode())
				return InetMode.wifiModeAndInet;
			if ((!hasInet) && currentlyInWifiMode())
				return InetMode.wifiModeNoInet;
			if (hasInet && currentlyInPhoneNetworkMode())
				return InetMode.dataModeAndInet;
			if ((!hasInet) && currentlyInPhoneNetworkMode())
				return InetMode.dataModeNoInet;
			return InetMode.noModeNoInet;
		}
			

		private void doInetCheck(Action<bool, float> onPingResult, float timeoutInSec=1.5f) {
			Uri uri = new Uri(domainUsedForInetTests);
			PingHelper.ping( uri.Host, onPingResult, timeoutInSec);
		}



		//--------------------------------------------
		// static methods
		public static void hasInternet(Action<bool> onConnectionCheckDone, float timeoutInSec=1.5f) {

			// is in offline mode?
			if (InternetConnectionHelper.isNotInReachable()) {
				// With no reachability the answer is false at once, without creating the helper or
				// pinging.
				onConnectionCheckDone(false);
				return;
			}

			// Creates the singleton if needed so its ping can be used; the ping duration is
			// discarded.
			var helper = InternetConnectionHelper.instance(true);
			helper.doInetCheck( delegate (bool hasInet, float durationInSec) {
				onConnectionCheckDone(hasInet);
			}, timeoutInSec);
		}
		public static void hasInternet(Action<bool> onConnectionCheckDone, double timeoutSeconds) { hasInternet(onConnectionCheckDone, (float) timeoutSeconds); }


		static bool isNotInReachable() {
			return Application.internetReachability == NetworkReachability.NotReachable;
		}


		/// <summary>
		/// Answers false without pinging unless reachability is the carrier data network.
		/// </summary>
		public static void hasInternetViaPhoneNetwork(Action<bool> onConnectionCheckDone, float timeoutInSec=1.5f) {
		
			// phone in data mode?
			if (InternetConnectionHelper.currentlyInPhoneNetworkMode()) {
			
				var helper = InternetConnectionHelper.instance(true);
				helper.doInetCheck( delegate (bool hasInet, float durationInSec) {
					onConnectionCheckDone(hasInet);
				}, timeoutInSec);
				return;
			}

			// not in data mode
			onConnectionCheckDone(false);
		}


		/// <summary>
		/// Answers false without pinging unless reachability is the local area network.
		/// </summary>
		public static void hasInternetViaWifi(Action<bool> onConnectionCheckDone, float timeoutInSec=1.5f) {
			if (InternetConnectionHelper.currentlyInWifiMode()) {
			
				var helper = InternetConnectionHelper.instance(true);
				helper.doInetCheck( delegate (bool hasInet, float durationInSec) {
					onConnectionCheckDone(hasInet);
				}, timeoutInSec);
				return;
			}

			// not in wifi mode
			onConnectionCheckDone(false);
		}


		public static void setupInternetAvailableListener(System.Object listener, Action<bool> onChange) {
			var helper = InternetConnectionHelper.instance(true);

			// These events fire only on transitions, so the call below supplies a first value from
			// reachability alone, which can be true while a ping would fail.
			EventBus.AddEventListener(listener, EVENT_INET_NOW_AVAILABLE, () => onChange(true));			
			EventBus.AddEventListener(listener, EVENT_INET_WAS_LOST, () => onChange(false));
		
			// worst case: don't know if we have internet
			onChange(!InternetConnectionHelper.isNotInReachable());
		}
			


		/// <summary>
		/// Checks repeatedly until internet is available, then calls onInternet. (Usefull if you need internet, but don't care if it's wifi or phone network)
		/// </summary>
		/// <returns>The function to cancel the waiting</returns>
		public static Action waitForInternet(Action onInternet, bool mustBeWifi, float checkForInetIntervallInSec=2f) {
			// The polling coroutine runs on the MainThread object, so a disabled one raises an
			// exception instead.
			if (!MainThread.getInstance().aEx_isEnabled())
				throw new Exception("Main thread is disabled, can't wait for internet!");
				
			var waitForInetCoroutine = MainThread.getInstance().StartCoroutine( waitForInternetCoroutine(mustBeWifi, checkForInetIntervallInSec, onInternet));

			// The returned action stops the coroutine, which ends any further polling.
			Action cancelWaiting = () => MainThread.getInstance().StopCoroutine(waitForInetCoroutine);
			return cancelWaiting;
		}
		public static Action waitForInternet(Action onInternet, bool mustBeWifi, double waitingFinishedTimeout) { return waitForInternet(onInternet, mustBeWifi, (float) waitingFinishedTimeout); }

		[Obsolete("use methods .hasInternetViaWifi() and .hasInternet() instead")]
		public static void isInternetAvailable(bool wifiOnly, Action<bool> onInetCheckDone) {
			if (wifiOnly)
				InternetConnectionHelper.hasInternetViaWifi(onInetCheckDone);
			else
				InternetConnectionHelper.hasInternet(onInetCheckDone);
		}

		/// <summary>
		/// checkDone keeps a single check in flight, so if a ping outlasts the interval the next
		/// loops only wait. After a positive result onInternet runs once, and the loop exits after
		/// the following wait.
		/// </summary>
		private static IEnumerator waitForInternetCoroutine(bool mustBeWifi, float checkForInetIntervallInSec, Action onInternet) {
			bool nowHasInternet = false;
			bool checkDone = false;
			while (!nowHasInternet) {				
				if (!checkDone) {
					checkDone = true;
					Action<bool> hasInternet = (bool hasInet) => {
						if (hasInet) {
							nowHasInternet = true;
							onInternet();
						}
						checkDone = false;
					};
					if (mustBeWifi) {
						InternetConnectionHelper.hasInternetViaWifi(hasInternet);
					} else {
						InternetConnectionHelper.hasInternet(hasInternet);
					}
				}
				yield return new WaitForSeconds(checkForInetIntervallInSec);
			}
		}



		public static bool currentlyInPhoneNetworkMode() {
			return Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork;
		}

		public static bool currentlyInWifiMode() {
			return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
		}


	}


}
