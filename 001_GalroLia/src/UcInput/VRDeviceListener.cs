/*
 * Switches on Oculus XR mode when the component is enabled. If XR reports enabled, it turns off a
 * RotationFuser on the same GameObject and calls an optional listener.
 */
using System;
using UnityEngine;
using UnityEngine.XR;

namespace UcInput {
    [System.Obsolete("Not yet needed (for now)", true)]
    public class VRDeviceListener : MonoBehaviour {

        public Action onVrEnabledListener;

        private float sum = 0;

        /// <summary>
        /// See https://developer.oculus.com/documentation/unity/unity-conf-settings/
        /// </summary>
        public static bool enableOculusMode() {
            // The device is loaded by name first, and only then is XR enabled and the device view
            // shown.
            XRSettings.LoadDeviceByName("Oculus");
            Debug.Log("VRSettings.loadedDevice=" + XRSettings.loadedDeviceName);
            XRSettings.enabled = true;
            XRSettings.showDeviceView = true;
            // The return value is XRSettings.enabled as read right after setting it. It decides
            // whether the follow-up steps in vrDeviceHasBeenConnected run.
            return XRSettings.enabled;
        }

        public void OnEnable() {
            vrDeviceHasBeenConnected();
        }


        private bool vrDeviceHasBeenConnected() {
            if (enableOculusMode()) {
                // The RotationFuser is looked up only on this GameObject. If none is there,
                // nothing is disabled and the listener still fires.
                var rotFuser = GetComponent<RotationFuser>();
                if (rotFuser != null) {
                    rotFuser.enabled = false;
                }
                if (onVrEnabledListener != null) {
                    onVrEnabledListener();
                }
                return true;
            }
            return false;
        }
    }
}
