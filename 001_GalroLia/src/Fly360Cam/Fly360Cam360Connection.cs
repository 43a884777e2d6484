/*
 * Talks to a 360fly camera over HTTP with UnityWebRequest and exposes it through the
 * Cam360Connection interface. Every URL is built from a changeable base URL plus a fixed sub-path,
 * and connect may replace that base with the router IP before it pings. Ping, status and info
 * requests set the shared isConnected flag on success or failure, and status results are turned
 * into error codes for getAllCamErrors. A photo takes two requests: a POST whose reply names the
 * file location in a header, then a GET that downloads the image bytes.
 */
using System;
using System.Collections.Generic;
using GalroLia.Osc;
using UnityEngine;
using UnityEngine.Networking;

namespace Fly360Cam {
	public class Fly360CamConnection : MonoBehaviour, Cam360Connection {
		const string testAddress = "https://fly360-mock.example";
		const string http = "http://";
		const string subURL = "/360fly";
		/// <summary>
		/// connect replaces this whenever the router IP lookup returns a value, and every URL
		/// property below reads it at call time, so a change affects the next request.
		/// </summary>
		string fly360CameraBaseUrl = "http://192.168.2.1";
		//set headers for all requests
		static Dictionary<string, string> headers = new Dictionary<string, string> {
			{ "X-360fly-API-Version", "v1.0.0" },
			{ "Content-type", "application/json" }
		};

		string statusURL {
			get {
				return fly360CameraBaseUrl + subURL + "/status";
			}
		}

		string infoURL {
			get {
				return fly360CameraBaseUrl + subURL + "/info";
			}
		}

		string pingURL {
			get {
				return fly360CameraBaseUrl + subURL + "/ping";
			}
		}

		string timeURL {
			get {
				return fly360CameraBaseUrl + subURL + "/time";
			}
		}

		string takePhotoURL {
			get {
				return fly360CameraBaseUrl + subURL + "/camera/photo";
			}
		}

		void Cam360Connection.connect(Action onCameraConnected, int retryCounter, Action onCamNotFound, string ipAddress, int timeout) {
			connect(onCameraConnected, retryCounter, onCamNotFound, ipAddress);
		}

		/// <summary>
		/// Always returns true; the real outcome arrives later through onPictureTaken or onError.
		/// </summary>
		bool Cam360Connection.takePicture(Action<byte[]> onPictureTaken, Action<float> onProgress, Action<Cam360StatusError> onError, ref Action cancelAction) {
			takePhoto(onPictureTaken, onProgress, onError);
			return true;
		}

		void Cam360Connection.setHdrMode(bool useHDR, Action<bool> onComplete) {
			Log.e("HDR Mode not supported");
			// Completes with the inverse of the request: asking for HDR gives false, and asking
			// for no HDR gives true.
			onComplete.InvokeIfNotNull(!useHDR);
		}

		public bool isConnected = false;

		void Cam360Connection.getAllCamErrors(Action<List<string>> onResult) {
			getStatus((state) => {
				var errors = new List<string>();
				// A failed status request yields null, so the list then comes back empty rather
				// than holding errors.
				if (state != null && state.isBatteryLow()) {
					errors.Add(Cam360Manager.ERROR_BATTERY_LOW);
				}
				if (state != null && state.isStorageLow()) {
					errors.Add(Cam360Manager.ERROR_STORAGE_ON_CAM_LOW);
				}
				onResult(errors);
			});
		}

		void Cam360Connection.checkCameraConnection(Action<bool> onComplete) {
			pingCamera(onComplete);
		}

		bool Cam360Connection.destroy() {
			return this.aEx_destroyGameObject(false);
		}

		/// <summary>
		/// Each attempt re-reads the router IP and pings once, and on failure it recurses with the
		/// counter decremented. With retryCounter 3 the camera gets three pings before
		/// onCamNotFound runs, and a value of 0 or 1 still allows one ping.
		/// </summary>
		private void connect(Action onCameraConnected, int retryCounter = 100, Action onCamNotFound = null, string ipAddress = null) {
			var gatewayV4 = iOSUtils.getRouterIP();
			if (gatewayV4 != null) {
				fly360CameraBaseUrl = gatewayV4;
			}
			pingCamera((success) => {
				if (success) {
					onCameraConnected.InvokeIfNotNull();
				} else {
					retryCounter--;
					if (retryCounter <= 0) {
						onCamNotFound.InvokeIfNotNull();
					} else {
						connect(onCameraConnected, retryCounter, onCamNotFound, ipAddress);
					}
				}

			});
		}
		private void takePhoto(Action<byte[]> onPictureTaken, Action<float> onProgress, Action<Cam360StatusError> onError) {

			// Progress starts at 0.1 before the capture request; later values come from the image
			// download.
			onProgress.InvokeIfNotNull(0.1f);
			var request = UnityWebRequest.Post(takePhotoURL, string.Empty);
			request.SetRequestHeaders(headers);
			//long timeout to allow for capture
			var response = request.SendV2(timeout: 61000);
			response.onSuccess(req => {
				//response contains "location" header with the file path to photo
				var location = req.GetResponseHeader("location");
				if (!location.isNullOrEmpty()) {
					// An absolute location is used as it is; a relative one such as /photo.jpg is
					// appended to the base URL.
					var imageUrl = location.StartsWith("http") ? location : this.fly360CameraBaseUrl + location;
					//make a GET request to shearch it
					var imageGet = UnityWebRequest.Get(imageUrl).SendV2(timeout: 61000);
					imageGet.onSuccess(r => {
						onPictureTaken(r.downloadHandler.data);
					});
					// Download progress goes straight to the caller's onProgress.
					imageGet.onProgress = onProgress;
					imageGet.onError = e => {
						onError.InvokeIfNotNull(new Cam360StatusError(Cam360Manager.ERROR_CAMERA_CODE, "Image download failed"));
						Log.e(e);
					};
				} else {
					// Code 404 marks a capture that returned no location, and progress is then
					// forced to 1.
					onError.InvokeIfNotNull(new Cam360StatusError("404", "Image was not captured, file url is empty"));
					onProgress.InvokeIfNotNull(1f);
				}
			});
			response.onError = e => {
				//-1 is unknown error
				onError.InvokeIfNotNull(new Cam360StatusError(Cam360Manager.ERROR_CAMERA_CODE, "Image capture failed"));
				Log.e(e);
			};
		}
		/// <summary>
		/// Uses a 5000 ms timeout, and any successful reply counts as reachable because the body is
		/// ignored.
		/// </summary>
		private void pingCamera(Action<bool> onComplete) {
			var request = UnityWebRequest.Get(pingURL);
			request.SetRequestHeaders(headers);
			//ping response will be empty
			var response = request
				.SendV2(timeout: 5000)
				.onSuccess<string>(_ => {
					isConnected = true;
					onComplete.InvokeIfNotNull(true);
				});
			response.onError = (e) => {
				isConnected = false;
				onComplete.InvokeIfNotNull(false);
				Log.e(e);
			};
		}

		/// <summary>
		/// Passes null to onComplete on any request or parse error, and sets isConnected to match
		/// the outcome.
		/// </summary>
		private void getStatus(Action<Fly360CamStatus> onComplete) {
			var request = UnityWebRequest.Get(statusURL);
			request.SetRequestHeaders(headers);
			//long timeout to allow capture requests
			//get response and convert to Fly360CamStatus
			var response = request.SendV2(timeout: 61000).onSuccess<Fly360CamStatus>(res => {
				//parsed sucessfully?
				isConnected = true;
				onComplete.InvokeIfNotNull(res);
			});
			response.onError = (e) => {
				isConnected = false;
				onComplete.InvokeIfNotNull(null);
				Log.e(e);
			};
		}

		/// <summary>
		/// Same pattern as getStatus but for device details; passes null on failure.
		/// </summary>
		private void getInfo(Action<Fly360CamInfo> onComplete) {
			var request = UnityWebRequest.Get(infoURL);
			request.SetRequestHeaders(headers);
			//long timeout to allow capture requests
			//get response and convert to Fly360CamInfo
			var response = request.SendV2(timeout: 61000).onSuccess<Fly360CamInfo>(res => {
				//parsed sucessfully?
				isConnected = true;
				onComplete.InvokeIfNotNull(res);
			});
			response.onError = (e) => {
				isConnected = false;
				onComplete.InvokeIfNotNull(null);
				Log.e(e);
			};
		}
	}

	/// <summary>
	/// Device details parsed from the /info reply; the four methods are plain accessors for
	/// selected fields.
	/// </summary>
	[Serializable]
	internal class Fly360CamInfo {
		public string model_no { get; set; }
		public string ble_version { get; set; }
		public string serial_no { get; set; }
		public string hw_version { get; set; }
		public string mac_address { get; set; }
		public string name { get; set; }
		public string system_id { get; set; }
		public string manufacturer { get; set; }
		public string sw_version { get; set; }

		public string firmwareVersion() {
			return sw_version;
		}

		public string manufacturerName() {
			return manufacturer;
		}

		public string modelNo() {
			return model_no;
		}

		public string serialNo() {
			return serial_no;
		}
	}

	/// <summary>
	/// Shape of the parsed /status reply. The helper methods read nested objects, so they need
	/// cam_status and battery filled in.
	/// </summary>
	[Serializable]
	internal class Fly360CamStatus {
		public Fly360CamCamStatus cam_status { get; set; }
		public Fly360CamBattery battery { get; set; }
		public Fly360CamStorage storage { get; set; }
		public Fly360CamPower power { get; set; }

		/// <summary>
		/// With level 80 this returns 0.8.
		/// </summary>
		public float batteryLevel() {
			//convert battery level from 0-100 to 0-1 
			return battery.level / 100.0f;
		}

		public bool isBatteryLow() {
			return cam_status.low_battery;
		}

		public bool isStorageLow() {
			return cam_status.low_storage;
		}
	}
	/// <summary>
	/// Holds the flags that isBatteryLow and isStorageLow read.
	/// </summary>
	[Serializable]
	internal class Fly360CamCamStatus {
		public int mode { get; set; }
		public bool usb { get; set; }
		public bool low_battery { get; set; }
		public bool low_storage { get; set; }
		public bool high_temperature { get; set; }
		public int rec_error { get; set; }
	}

	[Serializable]
	internal class Fly360CamBattery {
		public int charge_mode { get; set; }
		public int level { get; set; }
		public int status { get; set; }
	}
	[Serializable]
	internal class Fly360CamStorage {
		public int capacity { get; set; }
		public int usage { get; set; }
		public int available { get; set; }
	}
	[Serializable]
	internal class Fly360CamPower {
		public int mode { get; set; }
	}
}
