/*
 * Data types for the camera's HTTP protocol. It defines candidate host addresses, plain property
 * classes that mirror the camera's info, state and command-status replies, and constant tables of
 * error codes and command names. OscState reads its State to answer error questions. getErrorList
 * merges the camera's own error codes with two codes derived here, BATTERY_LOW and VIDEO_ON, which
 * the error screens match on. OscInfoAnalytics sends selected OscInfo fields as analytics events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;


namespace GalroLia.Osc.OscV2
{
	public class OSCDomains
	{

		/// <summary>
		/// Each get builds a new queue, so a caller can dequeue addresses in the listed order
		/// without affecting other callers.
		/// </summary>
		public static Queue<string> possibleDomains {get{
            	return new Queue<string>(new[]{
            	"192.168.1.1", //THETA & Samsung Gear
            	"192.168.107.1", //iPhone
            	"192.168.0.100", //Japan
				"10.15.1.1", //Micromax Android
				"192.168.43.1" //generic android phone
			});}}

	}

	public class Progress
	{
		public Progress()
		{  
		}
		public  float completion {
			get;
			set;
		}
	}

	/// <summary>
	/// code and message are set by the constructor, while description can only be set afterwards.
	/// </summary>
	public class Error
	{
		public Error(string code, string message)
		{
			this.code = code;
			this.message = message;
		}


		public  string code {
			get;
			set;
		}


		public  string message {
			get;
			set;
		}


		public  string description {
			get;
			set;
		}
	}


	/// <summary>
	/// Status of a camera command. progress and error are nested objects, and results stays an
	/// untyped dictionary.
	/// </summary>
	public class StatusResponce
	{
		public StatusResponce()
		{
		}
		public  int sequence {
			get;
			set;
		}


		public  object name {
			get;
			set;
		}


		public  string state {
			get;
			set;
		}


		public  string id {
			get;
			set;
		}


		public  Progress progress {
			get;
			set;
		}


		public  Error error {
			get;
			set;
		}


		public  Dictionary<string, object> results {
			get;
			set;
		}
	}

	public class OscInfo
	{
		public OscInfo()
		{
		}
		public  string manufacturer {
			get;
			set;
		}


		public string model {
			get;
			set;
		}


		public  string serialNumber {
			get;
			set;
		}


		public  string firmwareVersion {
			get;
			set;
		}


		public  string supportUrl {
			get;
			set;
		}


		public  List<int> apiLevel {
			get;
			set;
		}


		public  Endpoints endpoints {
			get;
			set;
		}


		public  bool gps {
			get;
			set;
		}


		public  bool gyro {
			get;
			set;
		}


		public  int uptime {
			get;
			set;
		}


		public  List<string> api {
			get;
			set;
		}


		public  string _bluetoothMacAddress {
			get;
			set;
		}


		public  string _wlanMacAddress {
			get;
			set;
		}


		public  Dictionary<string, object> _vendorSpecific {
			get;
			set;
		}
		/// <summary>
		/// A public field rather than a property. getErrorList reads it to detect video mode.
		/// </summary>
		public string captureMode;
	}

	public static class OscInfoAnalytics
	{
		/// <summary>
		/// Sends four events under one category. The first three pass the text as the label with a
		/// value of -1, and uptime is passed as the numeric value.
		/// </summary>
		public static void sendToAnalytics(this OscInfo info)
		{
			UcGoogleAnalytics.AnalyticsHelper.TrackEvent("OscApi-info", "manufacturer", info.manufacturer, -1, null);
			UcGoogleAnalytics.AnalyticsHelper.TrackEvent("OscApi-info", "model", info.model, -1, null);
			UcGoogleAnalytics.AnalyticsHelper.TrackEvent("OscApi-info", "firmwareVersion", info.firmwareVersion, -1, null);
			UcGoogleAnalytics.AnalyticsHelper.TrackEvent("OscApi-info", "uptime", "uptime", info.uptime, null);
		}
	}

	public class Endpoints
	{
		public Endpoints()
		{
		}
		public int httpPort
		{
			get;
			set;
		}


		public int httpUpdatesPort {
			get;
			set;
		}


		public int httpUpdatePort {
			get;
			set;
		}
	}

	public class OscState
	{
		public OscState()
		{
		}
		public string fingerprint {
			get;
			set;
		}


		public State state {
			get;
			set;
		}

		public int getAPIVersion()
		{
			// Falls back to 1 when no state has been received.
			return state != null ? state._apiVersion : 1;
		}

		public bool hasError(string error)
		{
			// Requires state to be non-null. The match on the camera's error list ignores case.
			return state._cameraError!=null && state._cameraError.Contains(error, StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// gets camera and battery errors
		/// </summary>
		/// <returns>The error list.</returns>
		/// <param name="info">Info, optional but will add more log informations if not null for debuggin</param>
		public List<string> getErrorList(OscInfo info)
		{
			// A fresh list is returned, so callers that remove entries from it do not change
			// state._cameraError.
			List<string> errors = new List<string> ();

			List<string> list = state._cameraError;
			if (!list.isNullOrEmpty ()) {
				string cameraInfo = string.Empty;
				if (info != null) {
					// Adds model and firmware to the log line only when info is supplied.
					cameraInfo = ", " + info.model + " : " + info.firmwareVersion;
				}
				//analytics
				foreach (string i in list) {
					Log.e ("camera " + cameraInfo + " reported cameraError: " + i);
					UcGoogleAnalytics.AnalyticsHelper.TrackEvent("OscApi-state", "cameraError", i, -1, null);
				}
				errors.AddRange (list);
			}

			// The threshold is inclusive: 0.33 gives BATTERY_LOW and 0.34 does not. A State whose
			// batteryLevel was never set keeps 0 and also gives BATTERY_LOW.
			if (state.batteryLevel <= 0.33f) {
				errors.Add ("BATTERY_LOW");
			}

			// Reads captureMode from info, not from state, and matches only the exact lowercase
			// "video". Without info this check is skipped.
			if (info != null && !info.captureMode.isNullOrEmpty () && info.captureMode.ToString().Equals("video")) {
				Log.e ("state.captureMode: " + info.captureMode);
				errors.Add ("VIDEO_ON");
			}
			return errors;
		}
}

/// <summary>
/// Raw error-code strings. COMPASS_CALIBRATION is the same literal that the error screens look for.
/// </summary>
public class CameraErrors
{
	public const string NO_MEMORY = "NO_MEMORY";
	public const string WRITING_DATA = "WRITING_DATA";
	public const string FILE_NUMBER_OVER = "FILE_NUMBER_OVER";
	public const string NO_DATE_SETTING = "NO_DATE_SETTING";
	public const string COMPASS_CALIBRATION = "COMPASS_CALIBRATION";
	public const string CARD_DETECT_FAIL = "CARD_DETECT_FAIL";
	public const string CAPTURE_HW_FAILED = "CAPTURE_HW_FAILED";
	public const string CANT_USE_THIS_CARD = "CANT_USE_THIS_CARD";
	public const string FORMAT_INTERNAL_MEM = "FORMAT_INTERNAL_MEM";
	public const string FORMAT_CARD = "FORMAT_CARD";
	public const string INTERNAL_MEM_ACCESS_FAIL = "INTERNAL_MEM_ACCESS_FAIL";
	public const string CARD_ACCESS_FAIL = "CARD_ACCESS_FAIL";
	public const string UNEXPECTED_ERROR = "UNEXPECTED_ERROR";
	public const string BATTERY_CHARGE_FAIL = "BATTERY_CHARGE_FAIL";
	public const string HIGH_TEMPERATURE = "HIGH_TEMPERATURE";
}

public class State
{
	public State()
	{
	}
	public string sessionId {
		get;
		set;
	}


	public  double batteryLevel {
		get;
		set;
	}


	public  bool storageChanged {
		get;
		set;
	}


	public  string _captureStatus {
		get;
		set;
	}


	public  int _recordedTime {
		get;
		set;
	}


	public  int _recordableTime {
		get;
		set;
	}


	public  int _compositeShootingElapsedTime {
		get;
		set;
	}


	public  string _latestFileUri {
		get;
		set;
	}


	public  string _batteryState {
		get;
		set;
	}


	/// <summary>
	/// getAPIVersion returns this value whenever a state is present.
	/// </summary>
	public  int _apiVersion {
		get;
		set;
	}


	public  string storageUri {
		get;
		set;
	}


	public  string _latestFileUrl {
		get;
		set;
	}


	public  int _capturedPictures {
		get;
		set;
	}


	/// <summary>
	/// Can be null. Both hasError and getErrorList check for null before using it.
	/// </summary>
	public  List<string> _cameraError {
		get;
		set;
	}


	public  Battery _battery {
		get;
		set;
	}


	public  int _cam_state {
		get;
		set;
	}


	public  List<int> _idRes {
		get;
		set;
	}


	public  bool _pluginRunning {
		get;
		set;
	}


	public  bool _pluginWebServer {
		get;
		set;
	}
}

public class Battery
{
	public Battery()
	{
	}
	public  int battery_level {
		get;
		set;
	}


	public  int battery_charge {
		get;
		set;
	}


	public  int tmp {
		get;
		set;
	}


	public  int int_tmp {
		get;
		set;
	}
}

/// <summary>
/// Command names used by the client.
/// </summary>
public class Commands
{

		public const string startSession="camera.startSession";
		public const string updateSession="camera.updateSession";
		public const string closeSession="camera.closeSession";
		public const string _finishWlan="camera._finishWlan";
		public const string takePicture="camera.takePicture";
		public const string _startCapture="camera._startCapture";
		public const string _stopCapture="camera._stopCapture";
		public const string listImages="camera.listImages";
		public const string _listAll="camera._listAll";
		public const string delete="camera.delete";
		public const string getImage="camera.getImage";
		public const string _getVideo="camera._getVideo";
		public const string _getLivePreview="camera._getLivePreview";
		public const string getMetadata="camera.getMetadata";
		public const string getOptions="camera.getOptions";
		public const string setOptions="camera.setOptions";
		public const string _getMySetting="camera._getMySetting";
		public const string _setMySetting="camera._setMySetting";
		public const string _stopSelfTimer="camera._stopSelfTimer";
		public const string _connect="camera._connect";
		public const string _disconnect="camera._disconnect";
		public const string _takePicture="camera._takePicture";
		public const string _getResult="camera._getResult";


}
}
