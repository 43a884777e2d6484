using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace UcCamera
{
    public static class WebCamSelectionHelper
    {
        /// <summary>
        /// Creates the texture for the camera with the given id, or for camId -1 the best one (back facing on mobile devices).
        /// </summary>
        public static WebCamTexture getBestCamera(int reqWidth, int reqHeight, int reqFps, int camId)
        {
            WebCamDevice[] devices = WebCamTexture.devices;
            if (camId < 0 || camId >= devices.Length)
            {
                camId = devices.Length > 0 ? 0 : -1;
                for (int i = 0; i < devices.Length && !SystemHelper.isDesktop(); i++)
                {
                    if (!devices[i].isFrontFacing)
                    {
                        camId = i;
                        break;
                    }
                }
            }
            string deviceName = camId >= 0 ? devices[camId].name : "";
            return new WebCamTexture(deviceName, reqWidth, reqHeight, reqFps);
        }

        public static int getCamIdForCam(WebCamTexture cam)
        {
            return Array.FindIndex(WebCamTexture.devices, d => d.name == cam.deviceName);
        }
    }
}
