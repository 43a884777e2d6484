/*
 * Drives a networked camera by posting JSON command bodies to one fixed HTTP endpoint and turning
 * the JSON replies into the data classes above. Connecting pings the camera with the status
 * command, retrying until the count runs out, and then caches status and device info in public
 * fields. Taking a picture sends snapPicture, reads the media URL from the reply and downloads the
 * image from it. Every request is asynchronous; failures reach callers as a null result, as false,
 * or through an error callback, and each ping updates isConnected.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GalroLia.Osc;
using UnityEngine.Networking;
using Newtonsoft.Json;
using UnityEngine;

namespace VIRBCam
{
    /// <summary>
    /// Reply to snapPicture; takePhoto uses only media.url and treats a missing media or an empty
    /// url as no capture.
    /// </summary>
    [Serializable]
    public class VirbCaptureResponce
    {
        public long result { get; set; }
        public Media media { get; set; }
    }

    [Serializable]
    public class Media
    {
        public string type { get; set; }
        public string url { get; set; }
        public string thumbUrl { get; set; }
        public string name { get; set; }
    }

    [Serializable]
    public class DeviceInfo
    {
        public string model { get; set; }
        public long firmware { get; set; }
        public string type { get; set; }
        public string partNumber { get; set; }
        public long deviceId { get; set; }
        public string macAddress { get; set; }
    }

    [Serializable]
    public class VIRBInfo
    {
        /// <summary>
        /// The accessors below read only the first entry; an empty array yields empty strings.
        /// </summary>
        public DeviceInfo[] deviceInfo { get; set; }
        public long result { get; set; }

        public string firmwareVersion() {
            return deviceInfo.Length > 0 ? deviceInfo[0].firmware.ToString() : string.Empty;
        }
        public string manufacturerName() {
            return deviceInfo.Length > 0 ? deviceInfo[0].type : string.Empty;
        }
        public string modelNo() {
            return deviceInfo.Length > 0 ? deviceInfo[0].model : string.Empty;
        }
        public string serialNo() {
            return deviceInfo.Length > 0 ? deviceInfo[0].deviceId.ToString() : string.Empty;
        }
    }

    [Serializable]
    public class VIRBStatus
    {
        public long apiMin { get; set; }
        public long apiMax { get; set; }
        public long totalSpace { get; set; }
        public long availableSpace { get; set; }
        public long gpsAccuracy { get; set; }
        public double gpsLatitude { get; set; }
        public double gpsLongitude { get; set; }
        public long speed { get; set; }
        public long antSensor { get; set; }
        public long btSensor { get; set; }
        public long btHeadset { get; set; }
        public long wifiSensor { get; set; }
        public long recordingTimeRemaining { get; set; }
        public long photosRemaining { get; set; }
        public long photoCount { get; set; }
        public long recordingTime { get; set; }
        public string wifiMode { get; set; }
        public string state { get; set; }
        public long lastMediaEventTime { get; set; }
        /// <summary>
        /// Read on a 0 to 100 scale: batteryLvl turns 45 into 0.45, and isBatteryLow is true below
        /// 30.
        /// </summary>
        public float batteryLevel { get; set; }
        public long result { get; set; }
        public int batteryChargingState { get; set; }

        public float batteryLvl() {
            return batteryLevel / 100f;
        }
        public bool isBatteryLow() {
            return batteryLevel < 30f;
        }
        /// <summary>
        /// Low when fewer than 10 photos remain: 9 is low, 10 is not.
        /// </summary>
        public bool isStorageLow() {
            return photosRemaining < 10;
        }
    }

    public class VIRBCamConnection : MonoBehaviour, Cam360Connection
    {
        const string testAddress = "https://virb-mock.example/";

        //The scheme used to access cameras over the network is http:// <IP Address>/virb. 

        const string http = "http://";
        const string baseUrl = "http://192.168.0.1";
        const string subURL = "/virb";
        /// <summary>
        /// Equals baseUrl plus subURL; every command in this class is posted here, so the camera
        /// address is fixed.
        /// </summary>
        private const string commandURL = "http://192.168.0.1/virb";

        public bool isConnected = false;
        public VIRBStatus status;
        public VIRBInfo info;
        private const string deviceInfoCMDJson = "{\"command\":\"deviceInfo\"}";
        private const string statusCMDJson = "{\"command\":\"status\"}";
        private const string snapPictureCMDJson = "{\"command\":\"snapPicture\"}";

        void Cam360Connection.connect(Action onCameraConnected, int retryCounter, Action onCamNotFound, string ipAddress, int timeout) {
            connectInternal(onCameraConnected, retryCounter, onCamNotFound, ipAddress);
        }

        /// <summary>
        /// A failed request stores null in status, because getStatus reports errors as null.
        /// </summary>
        public void getCamState(Action<VIRBStatus> onComplete) {
            getStatus((status) => {
                this.status = status;
                onComplete.InvokeIfNotNull(status);
            });
        }

        public void requestInfo(Action<VIRBInfo> onComplete) {
            getInfo((info) => {
                this.info = info;
                onComplete.InvokeIfNotNull(info);
            });   
        }

        /// <summary>
        /// HDR is reported as unavailable without contacting the camera; setHdrMode below does the
        /// same.
        /// </summary>
        public void isHDRAvailable(Action<bool> onComplete) {
            onComplete.InvokeIfNotNull(false);
        }

        void Cam360Connection.checkCameraConnection(Action<bool> onComplete) {
            pingCamera(onComplete);
        }

        void Cam360Connection.setHdrMode(bool useHDR, Action<bool> onComplete) {
            onComplete.InvokeIfNotNull(false); 
        }

        /// <summary>
        /// Builds the error list from a fresh status; if the request fails the state is null and
        /// the list comes back empty.
        /// </summary>
        void Cam360Connection.getAllCamErrors(Action<List<string>> onResult) {
            getStatus((state) => {
                var result = new List<string>();
                if (state != null && state.isBatteryLow())result.Add("BATTERY_LOW");
                if (state != null && state.isStorageLow())result.Add("CAMERA_STORAGE_LOW");
                onResult.Invoke(result);
            });
        }

        /// <summary>
        /// takePhoto's error callback gives the message first and then the code, so the two are
        /// swapped into Cam360StatusError's (code, message) order. Returns true at once, before the
        /// capture has finished or failed.
        /// </summary>
        bool Cam360Connection.takePicture(Action<byte[]> onPictureTaken, Action<float> onProgress, Action<Cam360StatusError> onError, ref Action cancelAction) {
            takePhoto(onPictureTaken, onProgress, (msg, code) => {
                onError.InvokeIfNotNull(new Cam360StatusError(code, msg));
            });
            return true;
        }

        bool Cam360Connection.destroy() {
            return this.aEx_destroyGameObject();
        }

        /// <summary>
        /// Each failed ping lowers retryCounter and starts another ping straight away, with no
        /// pause beyond the ping timeout. With a count of 3, failures leave 2, then 1, then 0, so
        /// three pings run before onCamNotFound; a count of 1 or less gives a single ping. On
        /// success, onCameraConnected runs before the status and info requests return, so those
        /// fields may still be null or out of date inside it.
        /// </summary>
        void connectInternal(Action onCameraConnected, int retryCounter = 100, Action onCamNotFound = null, string ipAddress = null) {
            pingCamera(success => {
                if (success) {
                    onCameraConnected.InvokeIfNotNull();
                    getStatus(((status) => {
                        this.status = status;
                    }));
                    getInfo((info) => {
                        this.info = info;
                    });
                }
                else {
                    retryCounter--;
                    if (retryCounter > 0)
                        connectInternal(onCameraConnected, retryCounter, onCamNotFound, ipAddress);
                    else 
                        onCamNotFound.InvokeIfNotNull();
                }
            });
        }

        private void takePhoto(Action<byte[]> onPictureTaken, Action<float> onProgress, Action<string, string> onError) {
            // Progress starts at 0.1 to show the capture request is under way; later values come
            // from the image download.
            onProgress.InvokeIfNotNull(0.1f);
            var takePictureRequest = UnityWebRequest.Post(commandURL, string.Empty); 
            // The empty-body Post is only a starting point: replacing the upload handler makes the
            // command JSON the request body.
            takePictureRequest.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(snapPictureCMDJson)); 
            var capturePhotoResult = takePictureRequest.SendV2(61000).onSuccess<VirbCaptureResponce>((obj) => {
                    var photoURL = obj.media?.url;
                    if (!string.IsNullOrEmpty(photoURL)) {
                        // The capture reply gives only the URL of the stored image, so a second
                        // GET fetches its bytes.
                        var downloadPhotoResult = UnityWebRequest.Get(photoURL).SendV2(61000);
                        downloadPhotoResult.onSuccess<UnityWebRequest>((r) => {
                            onPictureTaken(r.downloadHandler.data);
                        });
                        downloadPhotoResult.onProgress = onProgress;
                        downloadPhotoResult.onError = ((e) => {
                            onError.InvokeIfNotNull("Image download failed", "-1");
                            Log.e(e);
                        });
                    }
                    else {
                        // Progress is pushed to 1 so a progress display can finish even though no
                        // image arrives.
                        onError.InvokeIfNotNull("Image was not captured, file url is empty", "404");
                        onProgress.InvokeIfNotNull(1f);
                    }
                });
            capturePhotoResult.onError = ((e) => {
                onError.InvokeIfNotNull("Image capture failed", "-1");
                Log.e(e);
            });
        }

        void pingCamera(Action<bool> onComplete) {
            // Uses the status command with a shorter timeout of 5000; the reply is read as a plain
            // string, so any successful response counts as connected.
            var pingCameraRequest = UnityWebRequest.Post(commandURL, string.Empty);
            pingCameraRequest.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(statusCMDJson));
            var result = pingCameraRequest.SendV2(5000).onSuccess<string>((obj) => {
                isConnected = true;
                onComplete.InvokeIfNotNull(true);
            });
            result.onError = ((e) => {
                isConnected = false;
                onComplete.InvokeIfNotNull(false);
                Log.e(e);
            });
        }

        private void getInfo(Action<VIRBInfo> onComplete) {
            var infoRequest = UnityWebRequest.Post(commandURL, string.Empty);
            infoRequest.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(deviceInfoCMDJson));
            var result = infoRequest.SendV2(61000)
                .onSuccess<VIRBInfo>(obj => {
                    onComplete.InvokeIfNotNull(obj);
                });
            // Errors still call onComplete, with null, so callers must handle a null info.
            result.onError = ((e) => {
                onComplete.InvokeIfNotNull(null);
                Log.e(e);
            });
        }

        private void getStatus(Action<VIRBStatus> onComplete) {
            var statusRequest = UnityWebRequest.Post(commandURL, string.Empty);
            statusRequest.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(statusCMDJson));
            var result = statusRequest.SendV2(61000).onSuccess<VIRBStatus>((obj) => {
                    onComplete.InvokeIfNotNull(obj);
                });
            result.onError = ((e) => {
                onComplete.InvokeIfNotNull(null);
                Log.e(e);
            });
        }
    }
}
