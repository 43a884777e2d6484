/*
 * Guides the user through disconnecting from the camera's Wi-Fi. The screen is loaded from a
 * prefab and its buttons are wired through an injection map. Back closes the screen. Wi-Fi
 * settings logs an event and opens the system settings. OK passes the screen to the onDone
 * callback, so the caller decides what comes next. After wiring, layout elements are shown or
 * hidden depending on whether opening Wi-Fi settings is supported on this platform.
 */
using System;
using UcGoogleAnalytics;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI;
using UnityEngine;

namespace GalroLia
{
    public class StepDisconnectThetaWifiV2 : UiScreen
    {
        /// <summary>
        /// Supplied by the caller; may be null, in which case OK does nothing.
        /// </summary>
        Action<SimpleUiScreen> onDone;
        /// <summary>
        /// Kept as fields so the prefab instance and its map stay reachable after createUi returns.
        /// </summary>
        GameObject uiGo;
        UiInjectionLinkMap uiMap;

        public StepDisconnectThetaWifiV2(Action<SimpleUiScreen> onDone)
        {
            this.onDone = onDone;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            uiGo = target.aEx_addChild(
                    IO.loadPrefab("StepDisconnectThetaWifiV2"),
                    worldPositionStays: false, insertAsFirstChild: false);

            // create ui injection map
            uiMap = uiGo.createUiInjectionLinkMap();

            // inject events
            uiMap.setupButton("button-back", (GameObject a) =>
            {
                ui.cancelAndCloseScreen();
            });

            uiMap.setupButton("button-wifiSettings", (GameObject a) =>
            {
                AnalyticsHelper.TrackScreenEvent("StepDisconnectThetaWifi", "openWifiSettings");
                ShareHelper.openWifiSettings();
            });

            uiMap.setupButton("button-ok", (GameObject a) =>
            {
                // The screen is not closed here; closing or replacing it is left to the callback.
                onDone?.Invoke(ui);
            });

            // hide/show settings button if supported
            var wifiSettingsSupported = ShareHelper.isOpenWifiSettingsSupported();

            // Placeholders 1 and 2 and the settings button appear only when supported, and
            // placeholder 3 only when not, so exactly one layout variant is visible.
            uiMap.getTargetComp<GameObject>("placeholder1").SetActive(wifiSettingsSupported);
            // The button is looked up as a Button component and its GameObject is toggled, while
            // the placeholders are looked up directly as GameObjects.
            uiMap.getTargetComp<UnityEngine.UI.Button>("button-wifiSettings").gameObject.SetActive(wifiSettingsSupported);
            uiMap.getTargetComp<GameObject>("placeholder2").SetActive(wifiSettingsSupported);
            uiMap.getTargetComp<GameObject>("placeholder3").SetActive(!wifiSettingsSupported);

            InternetConnectionHelper.hasInternet((bool hasInet) =>
            {
            }, 1.5f);
        }

    }
}
