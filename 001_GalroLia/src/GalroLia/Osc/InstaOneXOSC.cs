/*
 * Controls a 360 camera through the Open Spherical Camera HTTP endpoints /osc/info, /osc/state,
 * /osc/commands/execute and /osc/commands/status, as a Unity component behind the Cam360Connection
 * interface. Connecting posts to the state endpoint and moves status from notConnected through
 * connecting to connected, then fetches the info and sets the camera clock if the state asks for
 * it. Commands other than camera.getImage go through postCommand, and an "inProgress" reply is
 * polled once a second through checkingCommandStatus and postStatusCommand until it is done or
 * fails. A capture sends camera.takePicture, picks a download route from the keys of the result,
 * and reports progress on one scale: the command fills the first half and the download fills the
 * second. takePicture needs a prior successful connect, and the capture state (stored callbacks,
 * cancelImage, currentRequest) lives in single fields, so a second capture started before the
 * first settles overwrites it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JsonFx.Serialization;
using JsonFx.Json.Resolvers;
using Newtonsoft.Json.Linq;
using GalroLia.Osc.OscV2;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Networking;

namespace GalroLia.Osc {
    /// <summary>
    /// All camera calls are asynchronous: each public method returns at once, and results, errors
    /// and progress arrive later through the callbacks passed in.
    /// </summary>
    public class InstaOneXOSC : MonoBehaviour, Cam360Connection {
        /// <summary>
        /// Status moves from notConnected to connecting to connected, and back to notConnected if
        /// the state request fails. Only connectToCamera and its failure handler change it.
        /// </summary>
        public enum CameraStatus {
            notConnected,
            connecting,
            connected
        }
        private readonly object          locker = new object();
        private          CameraStatus    status;
        private          bool            isSearching;
        /// <summary>
        /// Timeout passed to SendV2 for info, state and command requests, and the default for
        /// connect. pingCameraWithInfo uses half of it, so 5000 gives 2500.
        /// </summary>
        public static    int             DEFAULT_TIMEOUT   = 5000;
        /// <summary>
        /// Delay handed to execAfterXSec between two discovery rounds in discoverCameraIP.
        /// </summary>
        private          int             DISCOVER_INTERVAL = 1;
        /// <summary>
        /// Filled by getCameraInfo. getAllCamErrors passes it to getErrorList alongside camState.
        /// </summary>
        private          OscInfo         camInfo;
        /// <summary>
        /// Last state returned by getCameraState. verifyCameraDate and getAllCamErrors read this
        /// cached copy and do not request a new one.
        /// </summary>
        private          OscState        camState;
        /// <summary>
        /// The image download in flight, kept so that the cancel closure can abort it. Each
        /// download handler sets it back to null when it finishes.
        /// </summary>
        private          UnityWebRequest currentRequest;
        /// <summary>
        /// Set by the cancel closure and reset at the start of each capture. Download setup checks
        /// it to abort at once, and the error handlers check it to report code "-2" instead of a
        /// download failure.
        /// </summary>
        private          bool            cancelImage;

        /// <summary>
        /// The endpoint URLs are rebuilt on every access from domainPrefix and domain, so a change
        /// to domain redirects every later request.
        /// </summary>
        private string infoURL {
            get { return $"{domainPrefix}://{domain}/osc/info"; }
        }

        private string stateURL {
            get { return $"{domainPrefix}://{domain}/osc/state"; }
        }

        private string executeCommandURL {
            get { return $"{domainPrefix}://{domain}/osc/commands/execute"; }
        }

        private string statusCommandURL {
            get { return $"{domainPrefix}://{domain}/osc/commands/status"; }
        }

        /// <summary>
        /// The callbacks of the capture in progress, kept so that retakePictureInternal can run the
        /// capture again after switching to image mode; resetRetakeParams clears them.
        /// </summary>
        private Action<byte[]>                                 onPictureTaken;
        private Action<float>                                  onProgress;
        private Action<OscV2.Error>                            onError;
        private Action                                         cancelAction;
        private string                                         domain           = "192.168.42.1";
        private string                                         domainPrefix     = "http";
        /// <summary>
        /// Set only by startSession and null until then. Capture omits "sessionId" when it is null,
        /// while the date and HDR options receive it as it stands.
        /// </summary>
        private string                                         sessionID;
        /// <summary>
        /// Timeout for image downloads, ten times the default command timeout.
        /// </summary>
        private int                                            DEFAULT_IMAGE_DOWNLOAD_TIMEOUT = 50000;
        /// <summary>
        /// Shared by all instances. Used for the info, state and status requests and for the ping;
        /// postCommand sets its body through setJsonBody instead.
        /// </summary>
        private static  Dictionary<string, string>             headers          = new Dictionary<string, string> {
                                                                                          {"Content-type", "application/json"}
                                                                                  };
        /// <summary>
        /// Used only by the iOS branch of pingIP.
        /// </summary>
        private float    PING_TIMEOUT_IN_SECOND = 0.5f;

        /// <summary>
        /// Both stitch methods return false without touching the files, so any caller that checks
        /// the result treats stitching as failed.
        /// </summary>
        public static bool stitchHDRInstaONEX(string imageFile0, string imageFile1, string imageFile2, string dstFile) {
            Log.e("Stitching not supported on this platform");
            return false;
        }

        public static bool stitchInstaONEX(string imageFile, string dstFile) {
            Log.e("Stitching not supported on this platform");
            return false;
        }

        /// <summary>
        /// A negative timeout, as in the default -1, is replaced by DEFAULT_TIMEOUT, giving 5000.
        /// The arguments are then reordered for the private overload.
        /// </summary>
        public void connect(Action onCameraConnected, int retryCounter = 100, Action onCamNotFound = null, string ipAddress = null, int timeout = -1) {
            if (timeout < 0) {
                timeout = DEFAULT_TIMEOUT;
            }
            connect(onCameraConnected, onCamNotFound, ipAddress, retryCounter, timeout);
        }

        /// <summary>
        /// Returns false without calling any callback when not connected. true only means the
        /// capture was started. Through the ref parameter the caller receives the closure that
        /// cancels it.
        /// </summary>
        public bool takePicture(
            Action<byte[]> onPictureTaken, 
            Action<float> onProgress, 
            Action<Cam360StatusError> onError,
            ref Action cancelAction) 
        {
            if (!isConnected()) {
                return false;
            }
            // Turns OscV2.Error into Cam360StatusError and keeps its code and message; a null
            // error becomes code "-1" with a connection message.
            this.takePictureInternal(onPictureTaken, onProgress, (OscV2.Error error) => {
                if (error != null) {
                    Cam360StatusError cam360StatusError = new Cam360StatusError(error.code, error.message);
                    onError.InvokeIfNotNull(cam360StatusError);
                } else {
                    Cam360StatusError cam360StatusError1 = new Cam360StatusError("-1", "Failed to connect 360 camera");
                    onError.InvokeIfNotNull(cam360StatusError1);
                }
            }, ref cancelAction);
            return true;
        }

        /// <summary>
        /// The options are built with the current sessionID, which is null unless startSession has
        /// run.
        /// </summary>
        public void setHdrMode(bool useHDR, Action<bool> onComplete = null) {
            setHDREnabled(useHDR, onComplete);
        }

        /// <summary>
        /// Fetches the info first so that camInfo is fresh, then builds the list from the cached
        /// camState. A null state or a failed info request gives an empty list, never an error.
        /// </summary>
        public void getAllCamErrors(Action<List<string>> onResult) {
            getCameraInfo((OscInfo info) => {
                                                onResult.InvokeIfNotNull(camState != null ? camState.getErrorList(camInfo) : new List<string>());
                                            }, (error) => { onResult.InvokeIfNotNull(new List<string>()); });
        }

        /// <summary>
        /// Reports true as soon as the current domain answers a ping, and false when the ping fails
        /// or no domain is set.
        /// </summary>
        public void checkCameraConnection(Action<bool> onComplete) {
            if (!domain.isNullOrEmpty()) {
                pingIP(domain, ip => {
                                        onComplete.InvokeIfNotNull(true);
                                    }, () => {
                                           onComplete.InvokeIfNotNull(false);
                                        });

            }
            else {
                onComplete.InvokeIfNotNull(false);
            }
        }

        /// <summary>
        /// Explicit interface member, reachable only through a Cam360Connection reference.
        /// </summary>
        bool Cam360Connection.destroy() {
            return this.aEx_destroyGameObject();
        }
      

        /// <summary>
        /// A camera that is still connecting counts as not connected.
        /// </summary>
        public bool isConnected() {
            return status == CameraStatus.connected;
        }

        /// <summary>
        /// Returns early while a search is running and no address was given; otherwise it connects
        /// to the stored domain field.
        /// </summary>
        private void connect(Action onCameraConnected, Action onError, string ip, int retryCount, int timeout) {
            if (isSearching && ip.isNullOrEmpty()) {
                return;
            }
            connectToCamera(onCameraConnected, onError, domain, timeout);

        }
        
        /// <summary>
        /// Setting status to connecting before the request makes overlapping calls return at the
        /// guard. After a failure status goes back to notConnected so a later call can try again.
        /// </summary>
        private void connectToCamera(Action onCameraConnected, Action onError, string ip, int timeout) {
            isSearching = false;
            if (status != CameraStatus.notConnected) {
                return;
            }
            setStatus(CameraStatus.connecting);
            getCameraState(timeout, (OscState state) => {
                this.camState = state;
                setStatus(CameraStatus.connected);

                // The caller is told it is connected before getCameraInfo and verifyCameraDate
                // finish, so camInfo may still be null at that moment. A failed info request
                // leaves the status as connected.
                onCameraConnected.InvokeIfNotNull();

                getCameraInfo((OscInfo info) => {
                                                      this.camInfo = info;
                                                      OscInfoAnalytics.sendToAnalytics(this.camInfo);
                                                  }, (OscV2.Error error) => {
                                                                                   Log.e($"Error getCameraInfo {error.message}, but session started v2. Camera ip: {domain}");
                                                                               });

                // Uses the camState just received, so a camera whose state carries NO_DATE_SETTING
                // gets its clock set right after connecting.
                verifyCameraDate();
            }, (OscV2.Error error) => {
                       setStatus(CameraStatus.notConnected);
                       Log.e($"FAILED CONNECTING: Error getCameraState {error.message}. Camera ip: {domain}");
                       onError.InvokeIfNotNull();
                   });

        }

        private void setStatus(CameraStatus status) {
            this.status = status;
        }

        /// <summary>
        /// Sends camera.setOptions with the local date only when the cached state has the
        /// NO_DATE_SETTING error. The callback gets true only when that command completes; it gets
        /// false both when nothing was needed and when the command failed.
        /// </summary>
        private void verifyCameraDate(Action<bool> onCamStateReceived = null) {
            if (camState != null && camState.hasError("NO_DATE_SETTING")) {
                Dictionary<string, object> camDateSetOptions = OptionParameters.dateSetOptions(sessionID, ServerDate.getLocalDateTime());
                postCommand("camera.setOptions", camDateSetOptions, (result) => {
                                                                                   onCamStateReceived.InvokeIfNotNull(true);
                                                                               },
                            (error) => {
                                           Log.e($"Error setCameraDate{error}");
                                           onCamStateReceived.InvokeIfNotNull(false);
                                       });
            }
            else {
                onCamStateReceived.InvokeIfNotNull(false);
            }

        }

        /// <summary>
        /// The type of the onSuccess lambda tells SendV2 what to parse the body into, here OscInfo.
        /// A null result becomes error "-1", and a successful result is also cached in camInfo.
        /// </summary>
        private void getCameraInfo(Action<OscInfo> onComplete, Action<OscV2.Error> onError) {
            UnityWebRequest request = UnityWebRequest.Get(infoURL);
            request.SetRequestHeaders(headers);
            request.SendV2(DEFAULT_TIMEOUT).onSuccess((Action<OscInfo>) ((info) => {
                if (info != null) {
                    this.camInfo = info;
                    onComplete.InvokeIfNotNull(info);
                }
                else {
                    onError.InvokeIfNotNull(new OscV2.Error("-1", " info object returned null"));
                }
            })).onError = (Action<Exception>)((e) => {
                onError.InvokeIfNotNull(new OscV2.Error("-1", " request failed: " + e.Message));
                Log.e(e);
            });
        }

        /// <summary>
        /// Checks that an address answers by requesting its info page with half the default
        /// timeout. Any non-empty body counts as found, and the address that was passed in is
        /// handed back.
        /// </summary>
        private void pingCameraWithInfo(string ip, Action<string> onComplete, Action onError) {
            string url = $"{domainPrefix}://{ip}/osc/info";

            UnityWebRequest request = UnityWebRequest.Get(url);
            request.SetRequestHeaders(headers);
            request.SendV2(DEFAULT_TIMEOUT / 2)
                   .onSuccess((string info) => {
                                  if (!info.isNullOrEmpty()) {

                                      onComplete.InvokeIfNotNull(ip);
                                  }
                                  else {
                                      onError.InvokeIfNotNull();
                                  }
                              }).onError = (Action<Exception>)((e) => {
                                                                   onError.InvokeIfNotNull();
                                                               });
        }

        /// <summary>
        /// The state is a POST with an empty body. useHttpContinue is false so that no Expect:
        /// 100-continue header is sent. A null result becomes error "-1".
        /// </summary>
        private void getCameraState(int timeout, Action<OscState> onComplete, Action<OscV2.Error> onError) {
            UnityWebRequest request = UnityWebRequest.Post(stateURL, String.Empty);
            request.SetRequestHeaders(headers);
            request.useHttpContinue = false;
            request.SendV2(timeout).onSuccess((Action<OscState>)((state) => {
                if (state != null) {
                    this.camState = state;
                    onComplete.InvokeIfNotNull(state);
                }
                else {
                    onError.InvokeIfNotNull(new OscV2.Error("-1", " state object returned null"));
                }
            })).onError = (Action<Exception>)((e) => {
                onError.InvokeIfNotNull(new OscV2.Error("-1", " request failed: " + e.Message));
                Log.e(e);
            });
        }

        /// <summary>
        /// The callback gets true when the setOptions command reaches "done" and false on any
        /// command or network error.
        /// </summary>
        private void setHDREnabled(bool useHDR, Action<bool> onComplete) {
            Dictionary<string, object> hdrOptions = OptionParameters.HRDSetOptions(sessionID, useHDR);
            postCommand("camera.setOptions", hdrOptions, (result) => {
                                                                               onComplete.InvokeIfNotNull(true);
                                                                           },
                        (error) => {
                                       Log.e($"Error enableHDR{error}");
                                       onComplete.InvokeIfNotNull(false);
                                   });
        }

        /// <summary>
        /// Runs the capture again with the stored callbacks. Because the field is passed by ref,
        /// the new cancel closure is written into this.cancelAction.
        /// </summary>
        private void retakePictureInternal() {
            this.takePictureInternal(this.onPictureTaken, this.onProgress, this.onError, ref this.cancelAction);
        }

        /// <summary>
        /// Called once a capture command settles, so that a later retry cannot reuse callbacks from
        /// a capture that has already finished.
        /// </summary>
        private void resetRetakeParams() {
            this.onPictureTaken = null;
            this.onProgress     = null;
            this.onError        = null;
            this.cancelAction   = null;
        }

        /// <summary>
        /// Sends camera.takePicture through postCommand and then downloads the result. Command
        /// progress is halved into 0–50 and download progress is mapped into 50 and above. If the
        /// camera says it is not in image mode, the method switches the mode and runs itself again.
        /// </summary>
        private void takePictureInternal(Action<byte[]> onPictureTaken,
                                                 Action<float> onProgress, 
            Action<OscV2.Error> onError, 
            ref Action cancelAction) 
        {

            // The field keeps the value the caller passed in; the ref parameter is overwritten
            // below with the cancel closure, so the caller ends up holding the closure.
            this.onPictureTaken = onPictureTaken;
            this.onProgress     = onProgress;
            this.onError        = onError;
            this.cancelAction   = cancelAction;
            // Cleared for each capture so that a cancel from an earlier capture does not abort
            // this one.
            this.cancelImage    = false;
            currentRequest      = null;

            // If a download is running it is aborted. If none has started yet, the flag makes the
            // next download abort right after it is created, and its error handler then reports
            // "-2".
            cancelAction = () => {
                                     this.cancelImage = true;
                                     if (currentRequest != null && currentRequest.isDone == false) {
                                         currentRequest.Abort();
                                     }
                                 };
            
            Dictionary<string, object> imageOptions = new Dictionary<string, object>();
            if (this.sessionID != null) {
                imageOptions.Add("sessionId", this.sessionID);
            }

            postCommand(
                        "camera.takePicture", imageOptions,
                        result => {
                            // The stored fields are cleared here, but the branches below use the
                            // local parameters, so the callbacks stay available.
                            resetRetakeParams();
                            
                            // Keys are checked in order: "_fileGroup", then "fileUri", then
                            // "fileUrl". A "_fileGroup" with exactly three entries takes the HDR
                            // route; with any other count it falls back to "fileUrl", and without
                            // that it fails with the HDR-mode error. Example: two entries plus a
                            // "fileUrl" take the single-image route.
                            if (result.results.ContainsKey("_fileGroup")) {
                                JArray uriArray =
                                    result.results.getValue("_fileGroup", string.Empty) as JArray;
                                if (uriArray != null && uriArray.Count() == 3) {
                                    string[] urls = uriArray.Select(x => x.ToString()).ToArray();
                                    // this.cancelAction was just set to null by resetRetakeParams,
                                    // so null is what gets passed by ref here.
                                    downloadAndStitchHDR(urls, onPictureTaken, onProgress, onError, ref this.cancelAction);

                                }
                                else if (result.results.ContainsKey("fileUrl")) {
                                    string url = result.results.getValue("fileUrl", string.Empty) as string;
                                    downloadAndStitchSingleImage(url, onPictureTaken, onProgress, onError, ref this.cancelAction);
                                }
                                else {
                                    onError.InvokeIfNotNull(
                                                            new OscV2.Error(
                                                                        "-1",
                                                                        "Image download failed. HDR mode"));
                                }
                            }
                            else if (result.results.ContainsKey("fileUri")) {
                                string url = result.results.getValue("fileUri", string.Empty) as string;
                                // camera.getImage progress is mapped into the second half: a
                                // download progress of 40 is reported as 50 + 20 = 70.
                                getImage(url, onPictureTaken,
                                         (progress) => {
                                                                     onProgress.InvokeIfNotNull( 50 + progress / 2.0f);
                                                                 },
                                         (error) => {
                                                               // When the download fails after a user cancel, error
                                                               // "-2" replaces the download error.
                                                               if (cancelImage) {
                                                                   onError.InvokeIfNotNull(
                                                                                               new OscV2.Error(
                                                                                                    "-2",
                                                                                                    "Take picture canceled by user"));
                                                               }
                                                               else {
                                                                   onError.InvokeIfNotNull(error);
                                                               }
                                                           });
                            }
                            else if (result.results.ContainsKey("fileUrl")) {
                                string url = result.results.getValue("fileUrl", string.Empty) as string;
                                downloadAndStitchSingleImage(url, onPictureTaken, onProgress, onError, ref this.cancelAction);
                            }
                            else {
                                onError.InvokeIfNotNull(
                                                            new OscV2.Error("-1",
                                                                            "Image download failed"));
                            }
                        }, (error) => {
                            // The lower-cased message must equal this text exactly. The stored
                            // callbacks are not cleared on this path, because
                            // retakePictureInternal reads them to run the capture again.
                            if (error.message.ToLower() == "currently camera is not working in image mode") {
                                this.setCaptureModeImage((success, error1) => {
                                    if (error1 == null) {
                                        this.retakePictureInternal();
                                    }
                                    else {
                                        resetRetakeParams();
                                        // If the mode switch fails, the caller gets the original
                                        // capture error, not the error from the mode switch.
                                        onError.InvokeIfNotNull(error);
                                    }
                                });
                            }
                            else {
                                resetRetakeParams();
                                onError.InvokeIfNotNull(error);
                            }
                        }, (progress) => {
                            // Command progress fills the first half of the scale: a completion of
                            // 60 is reported as 30.
                            onProgress.InvokeIfNotNull(progress / 2.0f);
                        });
        }

        private void downloadAndStitchHDR(string[] imageURLS, 
            Action<byte[]> onPictureTaken, 
            Action<float> onProgress, 
            Action<OscV2.Error> onError, 
            ref Action cancelAction) 
        {
            Log.e("Stitching not supported on this platform");            
        }

        /// <summary>
        /// Downloads the queued pairs one at a time, recursing from each completion. For each pair
        /// it writes to the local path in first from the URL in second. The result queue is created
        /// on the first completed download, so an empty input queue gives completion a null result.
        /// The input queue is emptied as it goes.
        /// </summary>
        private void downloadFiles(Queue<Pair<string, string>> urls,
                                   Action<Queue<FileX>> completion,
                                   Queue<FileX> result = null) {
            if (urls.Count == 0) {
                completion.InvokeIfNotNull(result);
            }
            else {
                Pair<string, string> url = urls.Dequeue();
                FileX file = new FileX(url.first, true);
                file.downloadFileAsync(url.second, false, (downloadedFile) => {
                                                              if (result == null) {
                                                                  result = new Queue<FileX>();
                                                              }
                                                              result.Enqueue(downloadedFile);
                                                              downloadFiles(urls, completion, result);
                                                          }, 60);
            }
        }

        /// <summary>
        /// The request is recorded in currentRequest before it is sent, so the cancel closure can
        /// abort it. If a cancel has already happened it is aborted at once, and the error handler
        /// reports "-2".
        /// </summary>
        private void downloadAndStitchSingleImage(string fileUri, Action<byte[]> onPictureTaken, 
            Action<float> onProgress, Action<OscV2.Error> onError, ref Action cancelAction) 
        {
            UnityWebRequest request = UnityWebRequest.Get(fileUri);
            this.currentRequest     = request;
            if (cancelImage) {
                request.Abort();
            }

            UnityWebResponse response = request.SendV2(DEFAULT_IMAGE_DOWNLOAD_TIMEOUT);
            response.onSuccess((Action<UnityWebRequest>)((r) => {
                                                             // The downloaded and stitched files use fixed names
                                                             // in the temporary cache, so each capture overwrites
                                                             // the files of the one before.
                                                             string imageFilePath = Application.temporaryCachePath + "/360ImageToStitch.jpg";
                                                             byte[] downloadedData = r.downloadHandler.data;
                                                             FileX.WriteAllBytes(imageFilePath, downloadedData);

                                                             string imageFileStitchedPath = Application.temporaryCachePath + "/360ImageStitched.jpg";

                                                             bool stitchReturnValue = stitchInstaONEX(imageFilePath, imageFileStitchedPath);
                                                             // When stitching reports false, the caller gets
                                                             // error "-2" and no image bytes.
                                                             if (stitchReturnValue == false) {
                                                                 onError.InvokeIfNotNull(new OscV2.Error("-2", "Error stitching the image"));
                                                                 currentRequest = null;
                                                                 return;
                                                             }
                                                             FileX finalImage = new FileX(imageFileStitchedPath, true);
                                                             onPictureTaken.Invoke(finalImage.readAllBytes());
                                                             currentRequest = null;
                                                         }));
            // Download progress fills the second half of the scale: 60 becomes 50 + 30 = 80.
            response.onProgress = progress => {
                                                  onProgress.InvokeIfNotNull( 50 + progress / 2.0f);
                                              };
            // currentRequest is cleared before the error is reported, so a later cancel does not
            // try to abort a finished request.
            response.onError = (Action<Exception>)((e) => {
                                                                       currentRequest = null;
                                                                       if (cancelImage) {
                                                                           onError.InvokeIfNotNull(
                                                                                                       new OscV2.Error(
                                                                                                            "-2",
                                                                                                            "Take picture canceled by user"));
                                                                       }
                                                                       else {
                                                                           onError.InvokeIfNotNull(
                                                                                                       new OscV2.Error(
                                                                                                            "-1",
                                                                                                            "Image download failed"));
                                                                           Log.e(e);
                                                                       }
                                                                   });
        }
        
        /// <summary>
        /// The image-mode options are built with a null session. The callback gets (true, null) on
        /// success or (false, error) on failure, and takePictureInternal retries only when that
        /// error is null.
        /// </summary>
        private void setCaptureModeImage(Action<bool, OscV2.Error> onComplete) {
            Dictionary<string, object> imageOptions = OptionParameters.imageModeSetOptions(null);
            postCommand("camera.setOptions", imageOptions, (result) => {
                                                                                 onComplete.InvokeIfNotNull(true, null);
                                                                             },
                        (error) => {
                                       Log.e($"Error Image Mode{error}");
                                       onComplete.InvokeIfNotNull(false, error);
                                   });
        }

        /// <summary>
        /// Reads "sessionId" from the command results into sessionID. A result without that key
        /// gives error "-1"; a value that is not a string is stored as null by the as cast.
        /// </summary>
        private void startSession(Action<string> onComplete, Action<OscV2.Error> onError) {
            postCommand("camera.startSession", null, (result) => {
                                                                                if (result.results.ContainsKey("sessionId")) {
                                                                                    this.sessionID = result.results.getValue("sessionId", string.Empty) as string;
                                                                                    onComplete.InvokeIfNotNull(this.sessionID);
                                                                                }
                                                                                else {
                                                                                    onError.InvokeIfNotNull(new OscV2.Error("-1", "No sessionID"));
                                                                                }
                                                                            },
                        (error) => { onError.InvokeIfNotNull(error); });
        }

        /// <summary>
        /// With no sessionID nothing is sent and neither callback is called.
        /// </summary>
        private void stopSession(Action onComplete, Action<OscV2.Error> onError) {
            if (this.sessionID != null) {
                Dictionary<string, object> stopParameters = new Dictionary<string, object> {{"sessionId", this.sessionID}};
                postCommand("camera.closeSession", stopParameters,
                            (result) => { onComplete.InvokeIfNotNull(); },
                            (error) => { onError.InvokeIfNotNull(error); });
            }
        }

        /// <summary>
        /// Posts the camera.getImage command directly rather than through postCommand, so the raw
        /// response bytes are handed to onPictureTaken instead of being parsed as a StatusResponce.
        /// Progress is passed through as it is, and the caller maps it.
        /// </summary>
        private void getImage(string fileUri, Action<byte[]> onPictureTaken, Action<float> onProgress,
                                      Action<OscV2.Error> onError) {
            Dictionary<string, object> parameters = new Dictionary<string, object> {{"fileUri", fileUri}};
            Dictionary<string, object> request = new Dictionary<string, object> {
                {"name", "camera.getImage"},
                {"parameters", parameters}
            };
            string jsonRequest = this.dictToJson(request);
            var imageHeaders = new Dictionary<string, string> {
                                                                  {"Content-type", "application/json"}
                                                              };
            UnityWebRequest downloadRequest = UnityWebRequest.Post(executeCommandURL, String.Empty);
            currentRequest = downloadRequest;
            // An earlier cancel aborts the request at once, before its body and headers are set.
            if (cancelImage) {
                downloadRequest.Abort();
            }

            downloadRequest.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonRequest));
            downloadRequest.SetRequestHeaders(imageHeaders);
            downloadRequest.useHttpContinue = false;
            UnityWebResponse response = downloadRequest.SendV2(DEFAULT_IMAGE_DOWNLOAD_TIMEOUT);
            response.onSuccess((Action<UnityWebRequest>)((r) => {
                                                              onPictureTaken.InvokeIfNotNull(r.downloadHandler.data);
                                                              currentRequest = null;
                                                          }));
            response.onProgress = onProgress;
            response.onError = (Action<Exception>) ((e) => {
                // The exception's full string is appended directly to the message, with no
                // separator.
                onError.InvokeIfNotNull(new OscV2.Error("-1", "Image download failed" + e));
                currentRequest = null;
                Log.e(e);
            });
        }

        /// <summary>
        /// Serializes with JsonFx and then removes every backslash character from the text. A null
        /// dictionary gives an empty string.
        /// </summary>
        private string dictToJson(Dictionary<string, object> dict) {
            string json = string.Empty;
            if (dict != null) {
                DataWriterSettings settings = new DataWriterSettings(new JsonResolverStrategy());
                var                writer   = new JsonFx.Json.JsonWriter(settings);
                json = writer.Write(dict);
                json = json.Replace("\\", string.Empty);
            }
            return json;
        }

        /// <summary>
        /// A null string gives an empty dictionary. Any other input must read as a
        /// Dictionary&lt;string, object&gt;, or the cast throws.
        /// </summary>
        private Dictionary<string, object> jsonToDict(string json) {
            var dict = new Dictionary<string, object>();
            if (json != null) {
                DataReaderSettings settings = new DataReaderSettings(new JsonResolverStrategy());
                var                reader   = new JsonFx.Json.JsonReader(settings);
                dict = (Dictionary<string, object>) reader.Read(json);
            }
            return dict;
        }

        /// <summary>
        /// The body is {"name": command, "parameters": parameters}, and "parameters" is left out
        /// when it is null. The reply is dispatched by its state: "done" goes to onComplete,
        /// "inProgress" reports its completion and starts polling the status endpoint, "error"
        /// passes on the camera's error, and anything else gives "-1".
        /// </summary>
        private void postCommand(string command, object parameters, Action<StatusResponce> onComplete, Action<OscV2.Error> onError,
                                         Action<float> onProgress = null) {
            UnityWebRequest request = new UnityWebRequest(executeCommandURL, "POST");
            // With chunkedTransfer and useHttpContinue both off, the body is sent in one piece
            // with a length header and no 100-continue handshake.
            request.chunkedTransfer = false;
            request.downloadHandler = new DownloadHandlerBuffer();
            request.useHttpContinue = false;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("name", command);
            if (parameters != null) {
                dict.Add("parameters", parameters);
            }
            request.setJsonBody(dictToJson(dict));
            request.SendV2(DEFAULT_TIMEOUT).onSuccess((Action<StatusResponce>)((obj) => {
                if (obj != null) {
                    if (obj.state == "done") {
                        onComplete.InvokeIfNotNull(obj);
                    }
                    else if (obj.state == "inProgress") {
                        // Example: a capture that answers "inProgress" with an id is polled one
                        // second later, and again every second while the state stays "inProgress";
                        // onComplete fires only when a poll returns "done".
                        onProgress.InvokeIfNotNull(obj.progress.completion);
                        MainThread
                            .getInstance()
                            .StartCoroutine(checkingCommandStatus(obj.id,
                                                                  onComplete,
                                                                  onError,
                                                                  onProgress));
                    }
                    else if (obj.state == "error") {
                        onError.InvokeIfNotNull(obj.error);
                    }
                    else {
                        onError.InvokeIfNotNull(new OscV2.Error("-1", "Unknown error"));
                    }
                }
                else {
                    onError.InvokeIfNotNull(new OscV2.Error("-1", " response object returned null"));
                }
            })).onError = (Action<Exception>)((e) => {
                Log.e("postCommand error!", e);
                onError.InvokeIfNotNull(new OscV2.Error("-1", $"Network error {e}"));
            });
        }

        /// <summary>
        /// Posts {"id": commandID} to the status endpoint and dispatches the reply by state exactly
        /// as postCommand does. An "inProgress" reply schedules another poll, which gives the
        /// polling loop.
        /// </summary>
        private void postStatusCommand(string commandID, Action<StatusResponce> onComplete, Action<OscV2.Error> onError,
                                               Action<float> onProgress = null) {
            UnityWebRequest request = UnityWebRequest.Post(statusCommandURL, String.Empty);
            request.chunkedTransfer = false;
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("id", commandID);
            string json = this.dictToJson(dict);
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
            request.SetRequestHeaders(headers);
            request.useHttpContinue = false;
            request.SendV2(DEFAULT_TIMEOUT).onSuccess((Action<StatusResponce>)((obj) => {
                if (obj != null) {
                    if (obj.state == "done") {
                        onComplete.InvokeIfNotNull(obj);
                    }
                    else if (obj.state == "inProgress") {
                        onProgress.InvokeIfNotNull(obj.progress.completion);
                        MainThread.getInstance().StartCoroutine(checkingCommandStatus(obj.id, onComplete, onError, onProgress));
                    }
                    else if (obj.state == "error") {
                        onError.InvokeIfNotNull(obj.error);
                    }
                    else {
                        onError.InvokeIfNotNull(new OscV2.Error("-1", "Unknown error"));
                    }
                }
                else {
                    onError.InvokeIfNotNull(new OscV2.Error("-1", " response object returned null"));
                }
            })).onError = (Action<Exception>)((e) => {
                onError.InvokeIfNotNull(new OscV2.Error("-1", $"Network error {e}"));
                Log.e(e);
            });
        }

        /// <summary>
        /// Runs as a coroutine on the MainThread instance, so it waits one second and then sends a
        /// single status poll.
        /// </summary>
        private IEnumerator checkingCommandStatus(string commandID, Action<StatusResponce> onComplete, Action<OscV2.Error> onError,
                                                  Action<float> onProgress) {
            yield return new WaitForSeconds(1f);
            postStatusCommand(commandID, onComplete, onError, onProgress);
        }

        /// <summary>
        /// On an iOS device, outside the editor, reachability goes through Pinger with
        /// PING_TIMEOUT_IN_SECOND. Everywhere else, including the editor, it goes through the HTTP
        /// info request.
        /// </summary>
        private void pingIP(string nameOrAddress, Action<string> onCameraFound, Action onCamNotFound) {

            if (SystemHelper.is_iOS() && SystemHelper.isRunningInUnityEditor() == false) {
                Pinger.pingIpOnIos(nameOrAddress, onCameraFound, onCamNotFound, this.PING_TIMEOUT_IN_SECOND);
            }
            else {
                this.pingCameraWithInfo(nameOrAddress, onCameraFound, onCamNotFound);
            }
        }

        /// <summary>
        /// Tries the queued domains in order and stops at the first one that answers. Example: with
        /// [a, b], a failure on a tries b, and a failure on b calls onIPNotFound. The queue is
        /// emptied as it goes.
        /// </summary>
        private void pingNextDomain(Action<string> onIPFound, Action onIPNotFound, Queue<string> possibleDomains) {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // the chain ends with "not found" once this component is destroyed.
            if (this == null) {
                onIPNotFound.InvokeIfNotNull();
                return;
            }
            if (possibleDomains.Count > 0) {
                string domain = possibleDomains.Dequeue();
                // Only exceptions thrown while the ping is being started are caught here; failures
                // that come back later arrive through the not-found callback.
                try {
                    pingIP(domain, (ip) => {
                                                onIPFound.InvokeIfNotNull(ip);
                                            }, () => {
                                                   pingNextDomain(
                                                                  onIPFound,
                                                                  onIPNotFound,
                                                                  possibleDomains);
                                               });
                }
                catch (Exception) {
                    onIPNotFound.InvokeIfNotNull();
                }
            }
            else {
                onIPNotFound.InvokeIfNotNull();
            }
        }

        /// <summary>
        /// Runs only while the status is notConnected. Each round pings every possible domain;
        /// after a round with no answer it waits DISCOVER_INTERVAL and recurses with the count
        /// reduced by one. Example: retryCount 2 gives two rounds, and then the call with 0 calls
        /// onError.
        /// </summary>
        private void discoverCameraIP(Action<string> onComplete, Action onError, int retryCount) {
            if (status != CameraStatus.notConnected) {
                return;
            }
            if (retryCount > 0) {
                Queue<string> possibleDomains = OSCDomains.possibleDomains;
                pingNextDomain(onComplete, () => {
                                                      if (this == null) { // handle the case where camera is destroyed but pingNextDomain continues working
                                                           onError.InvokeIfNotNull();
                                                          return;
                                                      }
                                                      MainThread.getInstance().execAfterXSec(this.DISCOVER_INTERVAL,
                                                                                             () => {
                                                                                                        this.discoverCameraIP(onComplete, onError, --retryCount);
                                                                                             });
                                                  }, 
                               possibleDomains);
            }
            else {
                onError.InvokeIfNotNull();
            }
        }
    }
}
