/*
 * Questions about the XR setup: is a head-mounted display active, which device, are controllers
 * or a gyroscope there. Without XR device everything is false.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.XR;

namespace RenraVo.SimpleUi.Util
{
    public static class VRHelper
    {
        public static bool IsHmd()
        {
            return XRSettings.enabled && XRSettings.isDeviceActive;
        }

        /// <summary> The main camera is moved by the HMD, not by the app. </summary>
        public static bool IsExternalMainCam {
            get { return IsHmd(); }
        }

        public static bool supportsGyroscope {
            get { return SystemInfo.supportsGyroscope; }
        }

        public static bool hasExternalControllersEnabled()
        {
            return Input.GetJoystickNames().Any(n => !string.IsNullOrEmpty(n));
        }

        public static bool isGearVr()
        {
            return IsHmd() && SystemHelper.isAndroid() && XRSettings.loadedDeviceName.IndexOf("oculus", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool isOdgR7()
        {
            return SystemInfo.deviceModel.IndexOf("R7", StringComparison.OrdinalIgnoreCase) >= 0
                && SystemInfo.deviceModel.IndexOf("ODG", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary> Calls onHmd with the current state at once and again whenever it changes, while owner lives. </summary>
        public static void listenForHmdDetected(GameObject owner, Action<bool> onHmd)
        {
            bool lastState = IsHmd();
            onHmd(lastState);
            owner.execOnNextFrame(() => {
                bool state = IsHmd();
                if (state != lastState) {
                    lastState = state;
                    onHmd(state);
                }
            }, iterations: -1, time: 1f);
        }
    }
}
