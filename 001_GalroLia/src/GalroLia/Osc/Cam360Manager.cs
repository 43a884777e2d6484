/*
 * Chooses and manages the active 360 camera connection through the IoC container, with helpers
 * that dispatch on the concrete connection class. createNewConnection destroys the current
 * connection and registers a provider under one fixed name. That provider maps a type string to a
 * Singleton instance, and the result is injected and enabled if it is a MonoBehaviour.
 * destroyInstance broadcasts a disconnect event only when the connection's own destroy returns
 * true.
 */
using System;
using GalroLia.Algorithms;

namespace GalroLia.Osc {
	public static class Cam360Manager {
		private const string fixedInjectionProvider = "Cam360Manager-fixedInjectionProider";

		public const string OSC_CONNECTION = "osc connection";
		public const string FLY360_CONNECTION = "fly360 connection";
		public const string VIRB_CONNECTION = "virb connection";

		public const string INSTAPRO_OSC_CONNECTION = "instapro connection";

		public const string INSTAONE_OSC_CONNECTION = "instaone connection";

		public static string EVENT_CAM_CONNECT = "camera event";

		public const string ERROR_CALIBRATION_ERR = "COMPASS_CALIBRATION";
		public const string ERROR_BATTERY_LOW = "BATTERY_LOW";
		public const string ERROR_VIDEO_ON = "VIDEO_ON";
		public const string ERROR_STORAGE_ON_CAM_LOW = "CAMERA_STORAGE_LOW";
		public const string ERROR_USER_CANCEL_PICTURE_CODE = "-2";
		public const string ERROR_CAMERA_CODE = "-1";

		public static Cam360Connection getConnection() {
			return IoC.inject<Cam360Connection>(null, false);
		}

		/// <summary>
		/// When a provider already exists and unregisterOldProviders is false, nothing is
		/// registered. The existing provider and the type it captured then stay in effect, and
		/// camConnectionTypeToUse is not used.
		/// </summary>
		public static Cam360Connection createNewConnection(bool unregisterOldProviders = false, string camConnectionTypeToUse = OSC_CONNECTION) {
			destroyInstance(getConnection());
			if (IoC.getRegisteredProviders<Cam360Connection>().isNullOrEmpty() || unregisterOldProviders) {
				IoC.registerProvider<Cam360Connection>(fixedInjectionProvider,
				(requester, createIfNull, onCreated) => {
					switch (camConnectionTypeToUse) {
						case OSC_CONNECTION:
							onCreated(Singleton.instance<OscApiV2>(createIfNull));
							break;
						case INSTAPRO_OSC_CONNECTION:
							onCreated(Singleton.instance<InstaProOSC>(createIfNull));
							break;
						case INSTAONE_OSC_CONNECTION:
							onCreated(Singleton.instance<InstaOneXOSC>(createIfNull));
							break;
						case FLY360_CONNECTION:
							onCreated(Singleton.instance<Fly360Cam.Fly360CamConnection>(createIfNull));
							break;
						case VIRB_CONNECTION:
							onCreated(Singleton.instance<VIRBCam.VIRBCamConnection>(createIfNull));
							break;
						default:
							// An unrecognised type string throws whatever Log.e returns, at
							// injection time rather than at registration.
							throw Log.e("Unknown camConnectionTypeToUse=" + camConnectionTypeToUse);
					}
				});
			}
			Cam360Connection newConnection = IoC.inject<Cam360Connection>();
			var comp = newConnection as UnityEngine.MonoBehaviour;
			if (comp != null) {
				comp.aEx_setEnabled(true);
			}
			return newConnection;
		}

		/// <summary>
		/// Accepts null and returns false. A true result from the connection's destroy is announced
		/// on EVENT_CAM_CONNECT with the value false.
		/// </summary>
		internal static bool destroyInstance(this Cam360Connection self) {
			if (self == null) {
				return false;
			}
			var wasConnected = self.destroy();
			if (wasConnected) {
				EventBus.Broadcast(EVENT_CAM_CONNECT, false);
			}
			return wasConnected;
		}
	}
	[Serializable]
	public class Cam360StatusError {
		public Cam360StatusError(string code, string message) {
			this.code = code;
			this.message = message;
		}

		public Cam360StatusError() {
		}

		public string code;
		public string message;
	}

	public static class ExtensionsForOscApi {
		/// <summary>
		/// Type tests run in order and the first match wins. Fly360 and VIRB expose a field while
		/// the others expose a method, and an unknown type is logged and counts as not connected.
		/// </summary>
		public static bool isConnectedToCamera(this Cam360Connection self) {
			if (self == null) {
				return false;
			}
			if (self is OscApiV2) {
				return ((OscApiV2) self).isConnected();
			}
			if (self is InstaOneXOSC) {
				return ((InstaOneXOSC) self).isConnected();
			}
			if (self is Fly360Cam.Fly360CamConnection) {
				return ((Fly360Cam.Fly360CamConnection) self).isConnected;
			}
			if (self is VIRBCam.VIRBCamConnection) {
				return ((VIRBCam.VIRBCamConnection) self).isConnected;
			}
			if (self is InstaProOSC) {
				return ((InstaProOSC) self).isConnected();
			}
			Log.e("Missing implementation for " + self);
			return false;
		}

		/// <summary>
		/// Maps each class back to the string that createNewConnection switches on, so the result
		/// can be passed to it to rebuild the same kind of connection. Unknown types give an empty
		/// string.
		/// </summary>
		public static string connectionType(this Cam360Connection self) {
			if (self == null) {
				return string.Empty;
			}
			if (self is OscApiV2) {
				return Cam360Manager.OSC_CONNECTION;
			}
			if (self is InstaProOSC) {
				return Cam360Manager.INSTAPRO_OSC_CONNECTION;
			}
			if (self is InstaOneXOSC) {
				return Cam360Manager.INSTAONE_OSC_CONNECTION;
			}
			if (self is Fly360Cam.Fly360CamConnection) {
				return Cam360Manager.FLY360_CONNECTION;
			}
			if (self is VIRBCam.VIRBCamConnection) {
				return Cam360Manager.VIRB_CONNECTION;
			}
			Log.e("Missing implementation for " + self);
			return string.Empty;
		}

		public static UnityEngine.GameObject gameObject(this Cam360Connection self) {
			if (self == null) {
				return null;
			}
			if (self is UnityEngine.MonoBehaviour) {
				return ((UnityEngine.MonoBehaviour) self).gameObject;
			}
			Log.e("Missing implementation for " + self);
			return null;
		}
	}
}
