/*
 * Starts Unity's location service whenever the component is enabled and stops it whenever it is
 * disabled. A coroutine waits while the service initializes, checking once per second up to
 * timeoutDurationInSec. It then calls onConnected, or onConnectionFailed with a message. If the
 * service is already running, success is reported immediately.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace RenraVo.SimpleUi.Util {
	public class GpsLocationListener : MonoBehaviour {
	
		public const float AccuracyBest = 1f;
		public const float AccuracyGood = 10f;
		public const float AccuracyAvarage = 50f;
		public const float DistanceBest = 1f;
		public const float DistanceGood = 5f;
		public const float DistanceAvarage = 30f;
		public UnityAction onConnected;
		public UnityAction<string> onConnectionFailed;
		public int timeoutDurationInSec = 20;
		public float desiredAccuracyInMeters = 10;
		public float updateDistanceInMeters = 5;
	
		public static GpsLocationListener instance(bool createIfNull = true) {
			return Singleton.instance<GpsLocationListener>(createIfNull);
		}

		public void OnEnable() {
			startGpsListener(onConnected);
		}

		public void OnDisable() {
			stopGpsListener();
		}

		public Coroutine startGpsListener(UnityAction onGpsConnected) {
			return StartCoroutine(startGps(onGpsConnected, onConnectionFailed));
		}

		private IEnumerator startGps(UnityAction onSuccess, UnityAction<string> onError) {

			if (onError == null) {
				onError = delegate { };
			}
			// If the user disabled location or the service already failed, the coroutine stops
			// without calling either callback.
			if (isGpsUnavailable()) {
				yield break;
			}

			if (isGpsActive()) {
				if (onSuccess != null) {
					onSuccess();
				}
				yield break;
			}

			if (Input.location == null) {
				yield break;
			}

			Input.location.Start(desiredAccuracyInMeters, updateDistanceInMeters);

			// Wait until service initializes
			int remainingSec = timeoutDurationInSec;
			while (Input.location.status == LocationServiceStatus.Initializing && remainingSec > 0) {
				yield return new WaitForSeconds(1);
				remainingSec--;
			}

			// A result of 0 means the wait ran out of time. This also happens if the status
			// changes on the very last check.
			if (remainingSec < 1) {
				onError("Location service timed out during GPS start");
				yield break;
			}

			if (isGpsUnavailable()) {
				onError("Unable to determine device location");
				yield break;
			}

			if (isGpsActive() && onSuccess != null) {
				onSuccess();
			}
		}

		public static void stopGpsListener() {
			Input.location.Stop();
		}

		public static bool isGpsActive() {
			return Input.location.isEnabledByUser && Input.location.status == LocationServiceStatus.Running;
		}

		static bool isGpsUnavailable() {
			return !Input.location.isEnabledByUser || Input.location.status == LocationServiceStatus.Failed;
		}

		public static LocationInfo GetCurrentGpsPos() {
			return Input.location.lastData;
		}

	}
}
