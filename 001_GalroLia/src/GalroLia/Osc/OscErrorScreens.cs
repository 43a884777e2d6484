/*
 * Fetches the camera's reported error codes through the connection and turns them into modal
 * overlays. Compass calibration, low battery and video mode each get their own screen and are
 * removed from the list; any codes still left are listed together on one generic error screen. The
 * generic screens share one layout: a warning icon row, an explanatory caption and an OK button
 * that closes the screen through cancelAndCloseScreen. The calibration screen is loaded from a
 * prefab and is rate-limited by a static counter. The low-memory screen is an entry point for
 * callers outside this class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RenraVo.SimpleUi;
using UnityEngine.Events;
using RenraVo.SimpleUi.UI.Helper;
using GalroLia.Osc.OscV2;

namespace GalroLia.Osc
{
	public static class OscErrorScreens
	{
		private const string textCalibration = "Camera calibration needed!";
		private const string textCalib2 = "Hold your camera in front of you and wave it through the air in a figure 8 pattern.\n";
        /// <summary>
        /// Counts calibration requests for the lifetime of the static class and is never reset
        /// here, so only the first two requests show the full screen.
        /// </summary>
        private static int calibScreenCounter = 0;
        private const string textOtherErrs = "Your 360 camera reported error(s)!";
        private const string textMoreInfoErrs = "If the camera is unresponsive or does not react anymore, please consider restarting the camera and the app. ";
        private const string textLowBatCap = "Your camera's battery level is LOW!";
        private const string textLowBat = "Please charge it before taking a picture to avoid any bad surprises during the job walk creation process.";
		private const string textVidModeCap = "Currently your camera is in the <b>video mode</b>!";
		private const string textVidMode = "Please switch to <b>camera mode</b> to be able to use the jobwalk app";

		private const string textLowMemoryCap="Low Memory";
		private const string textLowMemoryInfo="Your device is low on memory. This can affect the performance of Job Walk App";
		/// <summary>
		/// Checks for osc connection and camera versions and shows the correct screen
		/// or returns if everything is correct
		/// </summary>
		/// <param name="oscapi">Oscapi.</param>
		public static void checkForOscErrors(Cam360Connection oscapi)
		{
			// The callback edits the received list in place, so showOtherErrors sees only the
			// codes not handled above. For example, ["COMPASS_CALIBRATION","CARD_ACCESS_FAIL"]
			// gives the calibration screen, then a generic screen listing only CARD_ACCESS_FAIL.
			// Up to four overlays can be requested from one callback, in this order.
			oscapi.getAllCamErrors ( delegate(List<string> errors) {
				if(!errors.isNullOrEmpty() ) {
					if (errors.Contains ("COMPASS_CALIBRATION")) {
						showCalibrationScreenV2 ();
						// List.Remove drops only the first occurrence, so a duplicated code would
						// still show up in the generic list.
						errors.Remove ("COMPASS_CALIBRATION");
					}
					if (errors.Contains ("BATTERY_LOW")) {
						showErrorScreen (textLowBatCap, textLowBat);
						errors.Remove ("BATTERY_LOW");
					}
					if (errors.Contains ("VIDEO_ON")) {
						showErrorScreen (textVidModeCap, textVidMode);
						errors.Remove ("VIDEO_ON");
					}

					showOtherErrors (errors);
				}
			});
		}

		public static void showLowMemorySizeScreen()
		{
			showErrorScreen (textLowMemoryCap, textLowMemoryInfo);
		}

		private static void showOtherErrors(List<string> errors) {
		// Skips the generic screen when every code was already handled by a dedicated screen, or
		// when none was reported.
		if(errors.isNullOrEmpty() )return;
		TransparentOverlay.showOverlay((SimpleUiScreen ui, SimpleUiFactory f, GameObject target) =>
			{
				GameObject col = target.aEx_addChild(f.newVerticalPanel(24, 24));

	                
				col.aEx_addChild(newWarningIconPlusText(f,textOtherErrs));

				col.aEx_addChild(f.newTextCaption(textMoreInfoErrs, f.defaultFontSize, TextAnchor.MiddleCenter, 1f));

				col.aEx_addChild(f.newText("Camera reported errors: ",(float)f.defaultFontSize));	
				// Adds one text line per remaining code, prefixed with " - ".
				foreach(string s in errors)col.aEx_addChild(f.newText(" - "+s, (float)f.defaultFontSize));

				col.aEx_addChild(f.newButton("OK", 1f, (GameObject a) => { ui.cancelAndCloseScreen(); }));
			});}

    private static void showCalibrationScreenV2()
    {
		
        // The counter is incremented before the check. Calls one and two show the overlay, and
        // every later call falls back to a short toast.
        calibScreenCounter = calibScreenCounter + 1;
        if (calibScreenCounter <= 2)
        {
                TransparentOverlay.showOverlay((ui, f, target) =>
        {
            // The prefab must contain an element linked as "button-ok"; otherwise the overlay has
            // no button wired to close it.
            var panel=target.aEx_addChild(RenraVo.SimpleUi.Util.IO.loadPrefab("ShowCalibrationError"));
            var links=panel.createUiInjectionLinkMap();
            links.setupButton("button-ok", a => ui.cancelAndCloseScreen());
		});
            
            
        }
        else
        {
            RenraVo.SimpleUi.UI.Toast.show("Camera compass not calibrated!", 16, 1.5f);
        }
	}

	/// <summary>
	/// Shared two-text screen used for the battery, video-mode and low-memory warnings.
	/// </summary>
	private static void showErrorScreen(string cap, string info){


		TransparentOverlay.showOverlay((SimpleUiScreen ui, SimpleUiFactory f, GameObject target) =>
			{
				
				GameObject col = target.aEx_addChild(f.newVerticalPanel(24, 24));

				col.aEx_addChild(newWarningIconPlusText(f,cap));

				col.aEx_addChild(f.newTextCaption(info, f.defaultFontSize, TextAnchor.MiddleCenter, 1f));

				col.aEx_addChild(f.newButton("OK", 1f, (GameObject a) => { ui.cancelAndCloseScreen(); }));
			});

	}

	private static GameObject newWarningIconPlusText(SimpleUiFactory f, string text){
		 
			

			GameObject row =  f.newHorizontalPanel(8, 3, TextAnchor.MiddleCenter);

			// The caption takes whatever width the icon leaves. If the icon's relative width were
			// 0.2, the caption would get 0.8.
			float relWidth = 1f - f.defaultRelativeIconWidth;

			GameObject warning = row.aEx_addChild(f.newImage ("UcSimpleUi/SimpleUi/Icons/white/ic_warning", f.defaultRelativeIconWidth, null, f.defaultElementHeight));
			row.aEx_addChild(f.newTextCaption(text, 32, TextAnchor.MiddleCenter, relWidth));

			return row;
	}


}
}
