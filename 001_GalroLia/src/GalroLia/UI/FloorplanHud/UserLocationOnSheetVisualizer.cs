/*
 * Polls the device's GPS and compass and reports where the user stands on the current floorplan
 * sheet, as fractions of the sheet's geo-referenced bounds. LateUpdate is throttled by a timer and
 * hides userPosGo when the sheet has no coordinates or GPS is inactive. Otherwise it passes the
 * position and true heading to onUserPositionChanged.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.Helper;
using UnityEngine;
using GalroLia.Algorithms;
using static GalroLia.Algorithms.AlgoFloorplanManager;

namespace GalroLia.UI.FloorplanHud
{
	internal class UserLocationOnSheetVisualizer : MonoBehaviour
	{
		// reference needed fields
		public Slide currentFloorplanSlide;
		System.Func<bool> timerCheckGpsPos = TimerCountdown.newTimeCounter(1f);
		System.Func<bool> timerCheckGpsAccuracy = TimerCountdown.newTimeCounter(5f);
		public GameObject userPosGo;

		
		// Callbacks
		internal System.Action<Vector2, float> onUserPositionChanged;

		#region Unity lifecycle methods

		void OnEnable()
		{
		}

		void LateUpdate()
    	{
			// Nothing below runs until the position timer reports true.
			if (!timerCheckGpsPos())
				return;

			var sheetGeoDetails = currentFloorplanSlide.floorplanDetails.gpsCoords;
			if (sheetGeoDetails == null)
			{
				userPosGo.SetActive(false);
				return;
			}

			// Restarts location updates when the user has allowed them but the service is not
			// running.
			if (UnityEngine.Input.location.status != LocationServiceStatus.Running &&
				UnityEngine.Input.location.isEnabledByUser)
			{
				AlgoFloorplanManager.startLocation(false, 1, 1);
			}

			if (!RenraVo.SimpleUi.Util.GpsLocationListener.isGpsActive())
			{
				userPosGo.SetActive(false);
				return;
			}
			else if (!userPosGo.activeSelf)
			{
				userPosGo.SetActive(true);
			}

			var lastData = UnityEngine.Input.location.lastData;
			var lat = lastData.latitude;
			var lon = lastData.longitude;

			//save the true heading of the device from the compass
			float trueHeading = UnityEngine.Input.compass.trueHeading;

			// Check the reliability of gps location
			if (timerCheckGpsAccuracy() && lastData.horizontalAccuracy > GpsLocationListener.instance(true).desiredAccuracyInMeters)
				RenraVo.SimpleUi.UI.Toast.show("Unreliable GPS signal!", 16, 1.5f);

			// Check the coordinates in the view
			var topLateral = sheetGeoDetails.topLeftLat;
			var bottomLateral = sheetGeoDetails.bottomRightLat;
			
			// Latitude is mapped linearly between the sheet's top and bottom edges. Example: top
			// 10, bottom 8 and lat 9.5 give (9.5-10)/(8-10)=0.25, so y becomes 0.75 below.
			var lateralPos = (lat - topLateral) / (bottomLateral - topLateral);
			var rightLongitude = sheetGeoDetails.bottomRightLon;
			var leftLongitude = sheetGeoDetails.topLeftLon;

			var longiPos = (lon - rightLongitude) / (leftLongitude - rightLongitude);

			// x runs from 0 at the left edge to 1 at the right, and y from 1 at the top to 0 at
			// the bottom; positions off the sheet fall outside 0..1.
			var percentWithinBounds = new Vector2(1 - longiPos, 1 - lateralPos);

			onUserPositionChanged(percentWithinBounds, trueHeading);
		}
		#endregion
	}
}
