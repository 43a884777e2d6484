/*
 * Forwards app activity to Google Analytics and tells Sentry and Rollbar who the signed-in user
 * is. When enabled, the component subscribes to EventBus screen, URL, button and toggle events and
 * turns each one into a screen hit or an event hit through the static tracking methods. Screen and
 * event hits first add a Sentry breadcrumb, and they do so even when analytics is blocked. Every
 * hit reads the client through the googleAnalytics property and attaches the shared custom
 * dimension map. Analytics is skipped in edit mode and in editor play, and failures are logged
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using SA.Analytics.Google;
using Sentry;
using Rollbar;
using RenraVo.SimpleUi;
using UnityEngine;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.android;

namespace UcGoogleAnalytics
{
	public class AnalyticsHelper : MonoBehaviour
	{
		/// <summary>
		/// Read by blockAllAnalyticsEvents; while this is false, every editor session counts as
		/// blocked, so hits go out only from player builds.
		/// </summary>
		const bool ALLOW_ANALYTICS_IN_UNITY_EDITOR = false;

		const long MIN_DUR_IN_MS = 300;

		/// <summary>
		/// Shared by every screen and event hit; it stays null until the first
		/// addAnalyticsCustomDimensions call, so hits sent before that pass null as their dimension
		/// map.
		/// </summary>
		static Dictionary<int, string> customGoogleAnalyticsDimensions = null;

		static Action onGoogleServicesInitCompleted = null;
		static Action<SimpleUiScreen, UiScreen, GameObject> onScreenCreated = null;
		static Action<SimpleUiScreen, UiScreen, float> onScreenAppeared = null;
		static Action<string> onOpenUrl = null;
		static Action<string, string> onBtnClick = null;
		static Action<string, string, bool> onToggleChange = null;

		public static AnalyticsHelper instance( bool createIfNull ) {
			return Singleton.instance<AnalyticsHelper>(createIfNull);
		}

		/// <returns>true if GA client was set up successfully</returns>
		public static bool setupGoogleAnalyticsClient() {
			// In edit mode nothing is created and the method returns false.
			if ( !SystemHelper.isExecutingScriptInEditMode() ) {
				AnalyticsHelper analyticsHelper = instance(true);
				// Get-or-add keeps repeated calls from stacking extra child objects or managers.
				GameObject googleAnalyticsGameObject = analyticsHelper.gameObject.aEx_GetOrAddChild("Google Analytics");
				Manager googleAnalyticsManager = googleAnalyticsGameObject.aEx_GetOrAddComponent<SA.Analytics.Google.Manager>();

				// googleAnalytics reads Manager.Client; if that is still null after the manager
				// was added, the child object is destroyed again.
				if ( googleAnalytics == null ) {
					googleAnalyticsManager.aEx_destroyGameObject(false);  // destroy the SA.Analytics.Google.Manager in case setup failed
				}

				analyticsHelper.execOnNextFrame(() => {
				});

				return googleAnalytics != null;
			}
			return false;
		}

		/// <summary>
		/// True in edit mode, and in editor play unless ALLOW_ANALYTICS_IN_UNITY_EDITOR is true.
		/// All hits and the Google Analytics user id depend on this check; Sentry and Rollbar user
		/// setup does not.
		/// </summary>
		static bool blockAllAnalyticsEvents() {
			if ( SystemHelper.isExecutingScriptInEditMode() ) {
				// workaround: GameObject.Find, which is used in multiple getter below, crashes in Unity editor via jenkins buildbot
				return true;
			}
			return ALLOW_ANALYTICS_IN_UNITY_EDITOR == false && SystemHelper.isRunningInUnityEditor();
		}

		/// <summary>
		/// Reports analytics screen tracking.
		/// </summary>
		public static bool TrackScreen( string screenname )
		{
			// The breadcrumb is added before the block check, so Sentry records screen changes
			// even in the editor; its failures are swallowed so they cannot stop tracking.
			try {
				SentrySdk.AddBreadcrumb("Screen entered: "+screenname);
			}
			catch (Exception) {}

			if ( blockAllAnalyticsEvents() ) {
				return false;
			}

			// The result is true only if the hit was handed over without throwing; a null client
			// throws inside trackScreenViaSdkV2 and ends here as false, logged.
			bool success = true;
			try {
				trackScreenViaSdkV2(screenname);
			}
			catch ( Exception ex ) {
				Log.e(ex);
				success = false;
			}
			return success;
		}

		static void trackScreenViaSdkV2(string screenname) {
			googleAnalytics.SendScreenHit(screenname, customGoogleAnalyticsDimensions);
		}

		/// <summary>
		/// Reports analytics event tracking.
		/// </summary>
		/// <param name="screenName">Screen name.</param>
		/// <param name="action">Action.</param>
		/// <param name="label">Label.</param>
		/// <param name="value">Value.</param>
		public static void TrackScreenEvent( string screenName, string action, string label = "", int value = -1 )
		{
			// The screen name is passed both as the category and as screenName, so the hit is
			// filed under the screen.
			TrackEvent(screenName, action, label, value, screenName);
		}

		/// <summary>Deprecated because parameter "category" is confusing name. Please use TrackScreenEvent instead</summary>
		[Obsolete( "use TrackScreenEvent instead if the event can be related to a certain screen" )]
		public static void TrackEvent( string category, string action, string label = "", int value = -1, string screenName = null )
		{
			// The body is handed to MainThread.InvokeAsync rather than run inline, so the caller
			// gets no result, and exceptions inside are logged there.
			MainThread.InvokeAsync( () => {
				try {
					SentrySdk.AddBreadcrumb(category + ": " + action);
				}
				catch (Exception) {}

				if ( blockAllAnalyticsEvents() ) {
					return;
				}

				try {
					TrackEventViaSdkV2(category, action, label, value, screenName);
				} catch ( Exception ex ) {
					Log.e(ex);
				}
			});
		}

		private static void TrackEventViaSdkV2( string category, string action, string label, int value, string screenName )
		{
			googleAnalytics.SendEventHit(category, action, label, value, false, screenName, customGoogleAnalyticsDimensions);
		}

		/// <summary>
		/// Removes exactly what setupEventListeners adds, so enable and disable cycles do not stack
		/// duplicate handlers.
		/// </summary>
		public void OnDisable()
		{
			EventBus.RemoveAllEventListeners(this);
			Application.lowMemory -= OnSystemHasLowMemory;
		}

		void OnSystemHasLowMemory() {
			Log.e("System reported it is low on memory");
		}

		public void OnEnable()
		{
			setupEventListeners();

			// Listeners are registered before this check, so in the editor events still reach
			// TrackScreen and TrackEvent, which add breadcrumbs and then stop at their own block
			// check.
			if ( blockAllAnalyticsEvents() ) {
				return;
			}

			// Logged at error level on every enable in a player build.
			Log.e("Analytics.setupGoogleAnalyticsListeners called even though this is the EU built!");
		}

		void setupEventListeners()
		{
			EventBus.AddEventListener<SimpleUiScreen, UiScreen, GameObject>(this, "EventShowScreen", (ui, screen, generatedUi) => {
				// Progress screens are left out of both screen hits and creation timings.
				if ( screen is ProgressScreen ) { return; }
				TrackScreen(screen.getScreenName());
			} );
			EventBus.AddEventListener<SimpleUiScreen, UiScreen, float>(this, "EventCreateScreen", (ui, screen, durationInS) => {
				if ( screen is ProgressScreen ) { return; }
				// The creation time arrives in seconds and is sent as whole milliseconds; the cast
				// truncates, so 0.4567 s gives (int)456.7 = 456.
				TrackScreenEvent(screen.getScreenName(), "createUi", screen.getScreenName(), (int) (1000*durationInS));
			} );
			EventBus.AddEventListener<string>(this, "openUrl", url => {
				TrackEvent("share", "open url", url);  // support problem analytics
			} );
			EventBus.AddEventListener<string, string>(this, "UiInject.BtnClick", (screenName, buttonName) => {
				// With screenName "Shop" and buttonName "Buy" the action becomes "Shop:Buy"; with
				// a null or empty screen name it stays "Buy".
				string analyticsName = buttonName;
				if ( !screenName.isNullOrEmpty() ) {
					analyticsName = screenName + ":" + analyticsName;
				}
				TrackEvent("UiInject.BtnClick", analyticsName, string.Empty);
			} );
			EventBus.AddEventListener<string, string, bool>(this, "UiInject.ToggleChange", (screenName, toggleName, newToggleState) => {
				string analyticsName = toggleName;
				if ( !screenName.isNullOrEmpty() ) {
					analyticsName = screenName + ":" + analyticsName;
				}
				// The label carries the new state as "set-to-True" or "set-to-False", from bool's
				// ToString.
				TrackEvent("UiInject.ToggleChange", analyticsName, "set-to-" + newToggleState);
			} );
			// Paired with the removal in OnDisable.
			Application.lowMemory += OnSystemHasLowMemory;
		}

		/// <summary>
		/// Sets logged in user information for all analytic services
		/// </summary>
		/// <returns><c>true</c>, if at least one user/session tracking was setup, <c>false</c> otherwise.</returns>
		/// <param name="userId">User identifier.</param>
		/// <param name="userMail">User mail.</param>
		/// <param name="userName">User name.</param>
		public static bool setLoggedInUser( string userId, string userMail, string userName ) {
			// Only the Google Analytics id respects the block; Sentry and Rollbar get the user
			// even in editor play, and the return value reflects only those two.
			if ( !blockAllAnalyticsEvents() ) {
				setUserIdInGoogleAnalytics(userId);
			}
			bool sentryReportSessionSet = setUserInSentry(userId, userMail, userName);
			bool rollbarReportSessionSet = setUserInRollbar(userId, userMail, userName);
			return sentryReportSessionSet || rollbarReportSessionSet;
		}

		static bool setUserInSentry( string userId, string userMail, string userName ) {
			try {
				SentrySdk sentry = IoC.injectComp<SentrySdk>(null, false);
				// When the injection yields no SentrySdk, the method returns false without
				// throwing.
				if ( sentry == null ) { return false; }
				User user = new User();
				user.email = userMail;
				user.id = userId;
				user.username = userName;
				sentry.user = user;
				return true;
			}
			catch ( Exception ex ) {
				Log.e( ex );
			}
			return false;
		}

		static void setUserIdInGoogleAnalytics( string userId ) {
			// A null or empty id leaves any id already set untouched.
			if ( userId.isNullOrEmpty() ) { return; }
			try {
				googleAnalytics.SetUserId( userId );
			}
			catch (Exception ex) {
				Log.e(ex);
			}
		}

		static bool setUserInRollbar( string userId, string userMail, string userName ) {
			// Unlike Sentry, Rollbar is skipped in edit mode and needs a non-empty user id.
			if ( SystemHelper.isExecutingScriptInEditMode() ) { return false; }
			if ( userId.isNullOrEmpty() ) { return false; }
			try {
				RollbarApi rollbar = RollbarApi.instance(false);
				if ( rollbar == null ) { return false; }
				Person person = new Person();
				person.id = userId;
				person.email = userMail;
				person.username = userName;
				rollbar.user = person;
				return true;
			}
			catch (Exception ex) {
				Log.e(ex);
			}
			return false;
		}

		public static void addAnalyticsCustomDimensions( int dimensionId, string dimensionValue ) {
			if ( customGoogleAnalyticsDimensions == null ) {
				customGoogleAnalyticsDimensions = new Dictionary<int, string>();
			}
			// Adding the same id again replaces the earlier value; the map is then sent with every
			// later hit.
			customGoogleAnalyticsDimensions.AddOrReplace(dimensionId, dimensionValue);
		}

		public static Client googleAnalytics {
			get {
				// In edit mode the property returns null, which makes any hit throw inside the
				// callers' try blocks, where the error is logged.
				if ( SystemHelper.isExecutingScriptInEditMode() ) {
					// work around: after a while Manager.Client triggers warning: Do not use the Unity Engine API outside the main Unity thread
					Log.e( "AnalyticsHelper.googleAnalytics was accessed in editor mode, will return null");
					return null;
				}
				return Manager.Client;
			}
		}

		void trackAndroidPlaystoreReferrer() {
			try {
				string PLAY_STORE_REFERRER_PREF_KEY = "AndroidPlaystoreReferrer";  // whatever the PlayerPrefs key should be, it should be unique for every app.
				string previousPlaystoreReferrer = PlayerPrefs.GetString(PLAY_STORE_REFERRER_PREF_KEY);
				string playStoreReferrer = AndroidUtils.getAndroidPlaystoreReferrer();
				// The referrer is tracked when none was stored or the stored one differs. An empty
				// current referrer is never stored or sent, and once a referrer is stored, the
				// same one is not sent again.
				if ( previousPlaystoreReferrer.isNullOrEmpty() || !previousPlaystoreReferrer.Equals(playStoreReferrer) ) {
					if ( !playStoreReferrer.isNullOrEmpty() ) {
						PlayerPrefs.SetString(PLAY_STORE_REFERRER_PREF_KEY, playStoreReferrer);  // only send referrer once per app installation.
						TrackEvent("AndroidPlaystore", "Referrer", playStoreReferrer);
					}
				}
			}
			catch (Exception ex) {
				// Failures here go straight to Unity's console instead of Log.e.
				UnityEngine.Debug.LogError("checkForAndroidPlaystoreReferrer failed: " + ex);
			}
		}
	}
}
