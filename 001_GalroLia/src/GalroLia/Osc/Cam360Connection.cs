using System;
using System.Collections.Generic;
using RenraVo.SimpleUi;
using UcHoloplayer.Util;
using GalroLia;
using UnityEngine;
using Newtonsoft.Json;
using Ionic.Zip;

namespace GalroLia.Osc
{
    public interface Cam360Connection
    {
        /// <param name="ipAddress">specify a custom ip address for cam connection 
        /// e.g. for usb connection just use: 172.20.10.2 (default for cam + ios usb connection)</param>
        /// <param name="timeout">time in seconds until timeout occurs</param>
        void connect(Action onCameraConnected,
            int retryCounter = 100, Action onCamNotFound = null,
            string ipAddress = null, int timeout = -1);

        bool takePicture(Action<byte[]> onPictureTaken, Action<float> onProgress, Action<Cam360StatusError> onError, ref Action cancelAction);
        void setHdrMode(bool useHDR, Action<bool> onComplete = null);

        void getAllCamErrors(Action<List<string>> onResult);
        void checkCameraConnection(Action<bool> onComplete);

        /// <returns>true if .destroy() successfully destroys the camera,
        /// false if the camera did not exist</returns>
        [Obsolete("Use .destroyInstance(); instead")]
        bool destroy();
    }
}
