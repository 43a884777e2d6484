/*
 * Drives a 360 camera through the OSC HTTP endpoints of one host held in domain: it finds the
 * host, connects, sets options, takes a picture and downloads it, reporting every result through
 * callbacks. A public connect either uses a given IP or runs discovery, which pings each candidate
 * domain in rounds one second apart until one answers or the retry count runs out. connectToCamera
 * then reads the camera state, opens a session for API versions below 2, marks the status
 * connected and fetches info. Commands go through postCommand, which polls the status endpoint
 * once a second while the camera reports inProgress. The callbacks share status, sessionID,
 * camState, camInfo, cancelImage and currentRequest, so takePicture only proceeds once connect has
 * reached connected.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using UnityEngine.Networking;
using GalroLia.Osc.OscV2;
using RenraVo.SimpleUi.Util;

namespace GalroLia.Osc
{
    public class OscApiV2: MonoBehaviour, Cam360Connection
    {
        
        /// <summary>
        /// notConnected is the only state in which connectToCamera and discoverCameraIP do any
        /// work; connecting is set while the state request is in flight, and connected once the
        /// state (and, for versions below 2, the session) has arrived.
        /// </summary>
        public enum CameraStatus {
            notConnected,
            connecting,
            connected,
        }

        /// <summary>
        /// Shared JSON content-type header set on the info, state, ping and status requests;
        /// getImage builds its own copy, and postCommand uses setJsonBody instead.
        /// </summary>
        private static Dictionary<string, string> headers = new Dictionary<string, string> {
            {"Content-type", "application/json"}
        };
    
        /// <summary>
        /// Passed to SendV2 for command, info and state requests, and halved to 2500 for HTTP
        /// pings; connect replaces any negative timeout with it.
        /// </summary>
        public static int DEFAULT_TIMEOUT = 5000;
        /// <summary>
        /// Larger limit used only by the two image download requests, which carry the whole
        /// picture.
        /// </summary>
        private int DEFAULT_IMAGE_DOWNLOAD_TIMEOUT = 50000;
        /// <summary>
        /// Seconds waited between discovery rounds in discoverCameraIP.
        /// </summary>
        private int DISCOVER_INTERVAL_S = 1;
        /// <summary>
        /// Only passed to Pinger on iOS devices; the HTTP ping uses half of DEFAULT_TIMEOUT
        /// instead.
        /// </summary>
        private float PING_TIMEOUT_IN_SECOND = 0.5f; // 500 milisecond
        
        private OscV2.OscInfo camInfo;
        private OscV2.OscState camState;
        private CameraStatus status;
        /// <summary>
        /// True while an automatic discovery runs; connect ignores further calls without an IP
        /// until connectToCamera or the not-found path resets it.
        /// </summary>
        private bool isSearching;
        
        /// <summary>
        /// Host for every endpoint property below; replaced by a manual IP or by the address that
        /// discovery finds.
        /// </summary>
        private string domain = "192.168.1.1";
        private string http = "http://";

        /// <summary>
        /// Each endpoint property concatenates on every read, so a change to domain redirects all
        /// later requests at once.
        /// </summary>
        private string infoURL {
            get {
                return http + domain + "/osc/info";
            }
        }
        
        private string stateURL {
            get {
                return http + domain + "/osc/state";
            }
        }
        
        private string executeCommandURL  {
            get {
                return http + domain + "/osc/commands/execute";
            }
        }
        
        private string statusCommandURL  {
            get {
                return http + domain + "/osc/commands/status";
            }
        }
        
        /// <summary>
        /// Set only by startSession, so it stays null for API version 2 and later;
        /// takePictureInternal then omits sessionId, while the setOptions calls pass it as it is.
        /// </summary>
        private string sessionID;
        
        //commads
        public void connect(Action onCameraConnected, int retryCounter = 100, Action onCamNotFound = null, string ipAddress = null, int timeout = -1)
        {
            // Public entry point that reorders the arguments for the private overload, where a
            // non-empty ipAddress skips discovery. retryCounter counts discovery rounds, each a
            // full pass over the candidate domains.
            if (timeout < 0) {
                timeout = DEFAULT_TIMEOUT;
            }
            connect(onCameraConnected, onCamNotFound, ipAddress, retryCounter, timeout);
        }

        /// <summary>
        /// Request currently downloading the picture; the cancel action aborts it, and the success
        /// and error callbacks set it back to null.
        /// </summary>
        private UnityWebRequest currentRequest;
        /// <summary>
        /// Cancel flag for the running picture; each takePictureInternal call resets it, and
        /// download errors read it to report code "-2" instead of a plain failure.
        /// </summary>
        private bool cancelImage;
        
        /// <summary>
        /// Returns false without calling any callback when not connected; otherwise it returns true
        /// at once, the result arrives later, and cancelAction is overwritten with a closure that
        /// cancels this picture.
        /// </summary>
        public bool takePicture(Action<byte[]> onPictureTaken, Action<float> onProgress, Action<Cam360StatusError> onError, ref Action cancelAction) {
            if (!isConnected()) {
                return false;
            }
            // Internal errors are mapped to Cam360StatusError; a null error becomes code "-1" with
            // a generic connection message.
            takePictureInternal(onPictureTaken, onProgress, (error) => {
                if (error != null) {
                    Cam360StatusError cam360Error = new Cam360StatusError(error.code, error.message);
                    onError.InvokeIfNotNull(cam360Error);
                } else {
                    Cam360StatusError cam360Error = new Cam360StatusError("-1", "Failed to connect 360 camera");
                    onError.InvokeIfNotNull(cam360Error);
                }
            }, ref cancelAction);
            return true;
        }

        public void setHdrMode(bool useHDR, Action<bool> onComplete = null)
        {
            setHDREnabled(useHDR, onComplete);
        }
        
        /// <summary>
        /// Refreshes camInfo first, since getErrorList reads it, but uses camState from the last
        /// state request; any failure, or no cached state, yields an empty list rather than an
        /// error.
        /// </summary>
        public void getAllCamErrors(Action<List<string>> onResult) {
            getCameraInfo((info) => {
                onResult.InvokeIfNotNull(camState != null ? camState.getErrorList(camInfo) : new List<string>());
            }, (error) => {
                onResult.InvokeIfNotNull(new List<string>());
            });
        }

        //-----------------------
        public void checkCameraConnection(Action<bool> onComplete) {
            // An empty domain fails at once; otherwise the current host is pinged the same way
            // discovery does, and reachability alone counts as connected.
            if (domain.isNullOrEmpty()) {
                onComplete.InvokeIfNotNull(false);
            } else {
                pingIP(domain, (ip) => {
                    onComplete.InvokeIfNotNull(true);
                },() => {
                    onComplete.InvokeIfNotNull(false);
                });
            }
        }

        //ST-2909 Delete partial panorama when user back to main menu during Camera busy state
        bool Cam360Connection.destroy() {
            // Explicit interface member that returns the result of the aEx_destroyGameObject
            // extension.
            return this.aEx_destroyGameObject();
        }

        public bool isConnected()
        {
            // Only connected counts; connecting returns false, so takePicture is refused during
            // the handshake.
            return status == CameraStatus.connected;
        }
     
        //--------------------------
        private void connect(Action onCameraConnected, Action onError, string ip, int retryCount, int timeout)
        {
            // A second discovery request while one is running returns without any callback; a
            // manual IP still goes through and starts connecting.
            if (isSearching && ip.isNullOrEmpty()) {
                return;
            }
            if (!ip.isNullOrEmpty()) {
                Log.d("Camera discovery: SET IP TO NULL, manual IP: " + ip);
                // domain is replaced before connecting, so a failed manual connection leaves this
                // IP in domain for checkCameraConnection and later requests.
                domain = ip;
                connectToCamera(onCameraConnected, onError, domain, timeout);
            } else {
                isSearching = true;
                // The first address that answers a ping becomes the domain and is connected to at
                // once.
                discoverCameraIP((ipAddress) => {
                    Log.d("Camera discovery:, found on IP: " + ipAddress);
                    domain = ipAddress;
                    connectToCamera(onCameraConnected, onError, domain, timeout);
                }, () => {
                    isSearching = false;
                    Log.d("Camera discovery: SET IP TO NULL, camera not found.");
                    onError.InvokeIfNotNull();
                }, retryCount);
            }

        }

        private void connectToCamera(Action onCameraConnected, Action onError, string ip, int timeout)
        {
            // Cleared here so that a finished search never blocks later connects, even when the
            // status check below quits.
            isSearching = false;
            // A second connect while connecting or connected returns without calling either
            // callback.
            if (status != CameraStatus.notConnected) {
                Log.d("Camera discovery:, START CONNECTION - CONNECTED, camera already connected, quit");
                return;
            }
            Log.d("Camera discovery:, START CONNECTION, will try connect- " + ip);
            setStatus(CameraStatus.connecting);
            
            // The state response decides the handshake: API versions below 2 need startSession
            // before the camera counts as connected, while later versions are connected as soon as
            // the state arrives.
            getCameraState(timeout, (state) => {
                camState = state;
                if (camState.getAPIVersion() < 2) {
                    Log.d("Start session");
                    startSession((session) => {
                        // Connection is signalled before info is fetched; an info failure only
                        // logs and does not undo the connection.
                        setStatus(CameraStatus.connected);
                        Log.d("Camera discovery:, START CONNECTION - CONNECTED, camera connected and session opened from IP: " + ip);
                        onCameraConnected.InvokeIfNotNull();
                    
                        getCameraInfo((info) => {
                            camInfo = info;
                            
                            OscInfoAnalytics.sendToAnalytics(camInfo);
                        }, (error) => {
                            Log.e("Error getCameraInfo " + error.message + ", but session started v1. Camera ip: " + domain);
                        });

                        // Runs with the state just received and may send setOptions with the new
                        // sessionID.
                        verifyCameraDate();
                    }, (error) => {
                        Log.e("FAILED CONNECTING: Error startSession: " + error.message + ". Camera ip: " + domain);
                        // A session failure resets status to notConnected so the next connect can
                        // try again.
                        setStatus(CameraStatus.notConnected);
                        onError.InvokeIfNotNull();
                    });
                } else {
                    setStatus(CameraStatus.connected);
                    Log.d("Camera discovery:, START CONNECTION - CONNECTED, camera connected and session opened from IP: " + ip);
                    onCameraConnected.InvokeIfNotNull();
                
                    getCameraInfo((info) => {
                        camInfo = info;
                        
                        OscInfoAnalytics.sendToAnalytics(camInfo);
                    }, (error) => {
                        Log.e("Error getCameraInfo " + error.message + ", but session started v2. Camera ip: " + domain);
                    });

                    verifyCameraDate();
                }
            }, (error) => {
                setStatus(CameraStatus.notConnected);
                Log.e("FAILED CONNECTING: Error getCameraState " + error.message + ". Camera ip: " + domain);
                onError.InvokeIfNotNull();
            });
        }

        private void setStatus(CameraStatus status) {
            this.status = status;
        }

        /// <summary>
        /// Sends camera.setOptions with the local date only when the cached state reports the
        /// NO_DATE_SETTING error; the callback gets true only when that command succeeds, and false
        /// otherwise, including when no update was needed.
        /// </summary>
        private void verifyCameraDate(Action<bool> onCamStateReceived = null)
        {
            if (camState != null && camState.hasError("NO_DATE_SETTING")) {
                postCommand("camera.setOptions", OptionParameters.dateSetOptions(sessionID, ServerDate.getLocalDateTime()), (result) => {
                    Log.d("Camera date updated, state changed:  ");
                    onCamStateReceived.InvokeIfNotNull(true);
                }, (error) => {
                    Log.e("Error setCameraDate" + error);
                    onCamStateReceived.InvokeIfNotNull(false);
                });
            } else {
                onCamStateReceived.InvokeIfNotNull(false);
            }
        }
        
        //commands
        private void getCameraInfo(Action<OscInfo> onComplete, Action<Error> onError)
        {
            // A non-null body is also cached in camInfo; a null body and a transport failure both
            // become code "-1" errors.
            UnityWebRequest request = UnityWebRequest.Get(infoURL);
            request.SetRequestHeaders(headers);
            UnityWebResponse response = request.SendV2(DEFAULT_TIMEOUT)
            .onSuccess<OscInfo>((info) => {
                if (info != null) {
                    this.camInfo = info;
                    onComplete.InvokeIfNotNull(info);
                } else {
                    onError.InvokeIfNotNull(new Error("-1", " info object returned null"));
                }
            });
            response.onError = (e) => {
                onError.InvokeIfNotNull(new Error("-1", " request failed: " + e.Message));
                Log.e(e);
            };
        }
        
        /// <summary>
        /// Reachability probe for discovery: the address counts as a camera when /osc/info answers
        /// with a non-empty body within half of DEFAULT_TIMEOUT; any error or empty body calls
        /// onError without details.
        /// </summary>
        private void pingCameraWithInfo(string ip, Action<string> onComplete, Action onError) {
            var checkUrl = http + ip + "/osc/info";
            var request = UnityWebRequest.Get(checkUrl);
            request.SetRequestHeaders(headers);
            UnityWebResponse response = request.SendV2(DEFAULT_TIMEOUT / 2).onSuccess<string>((info) => {
                if (!info.isNullOrEmpty()) {
                    onComplete.InvokeIfNotNull(ip);
                } else {
                    onError.InvokeIfNotNull();
                }
            });
            response.onError = (e) => {
                onError.InvokeIfNotNull();
            };
        }

        private void getCameraState(int timeout, Action<OscState> onComplete, Action<Error> onError)
        {
            // The state endpoint is read with an empty POST; as in the other POST requests, the
            // HTTP 100-continue handshake is turned off.
            UnityWebRequest request = UnityWebRequest.Post(stateURL, String.Empty);
            request.SetRequestHeaders(headers);
            request.useHttpContinue = false;    //ST-2889
            UnityWebResponse response = request.SendV2(timeout)
            .onSuccess<OscState>((state) => {
                Log.d("Check state older than v2: " + state);
                if (state != null) {
                    // Caches the state here as well, so connectToCamera's own assignment repeats
                    // it.
                    camState = state;
                    onComplete.InvokeIfNotNull(state);
                } else {
                    onError.InvokeIfNotNull(new Error("-1", " state object returned null"));
                }
            });
            response.onError = (e) => {
                onError.InvokeIfNotNull(new Error("-1", " request failed: " + e.Message));
                Log.e(e);
            };
        }
        
        private void setHDREnabled(bool useHDR, Action<bool> onComplete)
        {
            // Sends sessionID as it is, which is null on API version 2; success or failure is
            // reduced to a bool.
            postCommand("camera.setOptions", OptionParameters.HRDSetOptions(sessionID, useHDR), (result) => {
                Log.d("Success Enabled Mode HDR - " + useHDR);
                onComplete.InvokeIfNotNull(true);
            }, (error) => {
                Log.e("Error enableHDR" + error);
                onComplete.InvokeIfNotNull(false);
            });
        }

        /// <summary>
        /// Progress is split in halves: the command stage maps its completion to 0–50 via
        /// progress/2, and the download to 50–100 via 50 + progress/2, so a download progress of 60
        /// shows as 80.
        /// </summary>
        private void takePictureInternal(Action<byte[]> onPictureTaken, Action<float> onProgress,Action<Error> onError, ref Action cancelAction)
        {
            // Reset for each picture, so a cancel from an earlier picture does not carry over.
            cancelImage = false;
            currentRequest = null;
            // The caller receives this closure through ref; calling it sets the flag and aborts
            // any download still running. If no download has started yet, the flag alone makes the
            // next request abort right after it is created.
            cancelAction = () => {
                Log.d("Set cancel image to: true");
                cancelImage = true;
                if (currentRequest != null && !currentRequest.isDone) {
                    currentRequest.Abort();
                }
            };
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // sessionId is sent only when a session was opened, that is, for API versions below 2.
            if (sessionID != null) {
                parameters.Add("sessionId", sessionID);
            }
            postCommand("camera.takePicture", parameters, (result) => {
                Log.d("Completed takePicture for OscVersion: " + camState.getAPIVersion());
                // The result names the picture either by fileUri, fetched through the
                // camera.getImage command, or by fileUrl, fetched with a direct GET; any other
                // result counts as a download failure.
                if (result.results.ContainsKey("fileUri")) {
                    var fileUri = result.results.getValue("fileUri", string.Empty) as string;
                    getImage(fileUri, onPictureTaken, (float progress) => {
                        //50 + image progress/2
                        onProgress.InvokeIfNotNull(50 + progress/2);
                    }, (error) => {
                        // A cancel arrives here as a failed download, so the flag turns it into
                        // code "-2".
                        if (cancelImage) {
                            onError.InvokeIfNotNull(new Error("-2", "Take picture canceled by user"));
                        } else {
                            onError.InvokeIfNotNull(error);
                        }
                    });
                } else if (result.results.ContainsKey("fileUrl")) {
                    var fileUrl = result.results.getValue("fileUrl", string.Empty) as string;
                    var request = UnityWebRequest.Get(fileUrl);
                    currentRequest = request;
                    if (cancelImage) {
                        request.Abort();
                    }
                    var response = request.SendV2(DEFAULT_IMAGE_DOWNLOAD_TIMEOUT).onSuccess<UnityWebRequest>((r) => {
                        Log.d("Completed progress: 100");
                        // The raw response bytes are the picture; currentRequest is cleared
                        // afterwards.
                        onPictureTaken(r.downloadHandler.data);
                        currentRequest = null;
                    });
                    response.onProgress = (float progress) => {
                        onProgress.InvokeIfNotNull(50 + progress/2);
                    };
                    response.onError = (e) => {
                        currentRequest = null;
                        if (cancelImage) {
                            onError.InvokeIfNotNull(new Error("-2", "Take picture canceled by user"));
                        } else {
                            onError.InvokeIfNotNull(new Error("-1", "Image download failed"));
                            Log.e(e);
                        }
                    };
                } else {
                    onError.InvokeIfNotNull(new Error("-1", "Image download failed"));
                }
            }, (error) => {
                onError.InvokeIfNotNull(error);
            }, (float progress) => {
                //Send and download 50% (from 100%)
                onProgress.InvokeIfNotNull(progress/2);
            });
        }

        private void startSession(Action<String> onComplete, Action<Error> onError)
        {
            Log.d("startSession");
            // Opens a session with no parameters; a done result without sessionId is an error, and
            // on success the id is stored for later commands.
            postCommand("camera.startSession", null, (result) => {
                Log.d("session started");
                if (result.results.ContainsKey("sessionId")) {
                    sessionID = result.results.getValue("sessionId", string.Empty) as string;
                    onComplete.InvokeIfNotNull(sessionID);
                } else {
                    onError.InvokeIfNotNull(new Error("-1", "No sessionID"));
                }
            }, (error) => {
                onError.InvokeIfNotNull(error);
            });
        }

        private void stopSession(Action onComplete, Action<Error> onError)
        {
            Log.d("stopSession");
            // Does nothing, and calls neither callback, when no session is open.
            if (sessionID != null) {
                Dictionary<string, object> parameters = new Dictionary<string, object>{
                    {"sessionId", sessionID}
                };
                postCommand("camera.closeSession", parameters, (result) => {
                    Log.d("session closed");
                    onComplete.InvokeIfNotNull();
                }, (error) => {
                    onError.InvokeIfNotNull(error);
                });
            }
        }
        
        /// <summary>
        /// Downloads the picture by POSTing camera.getImage to the execute endpoint; the response
        /// body bytes are handed to onPictureTaken unchanged.
        /// </summary>
        private void getImage(string fileUri, Action<byte[]> onPictureTaken, Action<float> onProgress, Action<Error> onError)
        {
            Log.d("Get Image - " + fileUri);

            var parameters = new Dictionary<string, object>{
                {"fileUri", fileUri}
            };
            
            var dict = new Dictionary<string, object>{
                {"name", "camera.getImage"},
                {"parameters", parameters}
            };
            
            var jsonString = dictToJson(dict);
            Dictionary<string, string> head = new Dictionary<string, string> {
                {"Content-type", "application/json"}
            };
            
            // The empty POST only creates the request; the JSON upload handler set below replaces
            // its body.
            var request = UnityWebRequest.Post(executeCommandURL, string.Empty);
            currentRequest = request;
            if (cancelImage) {
                request.Abort();
            }
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonString));
            request.SetRequestHeaders(head);
            request.useHttpContinue = false; //ST-2889
            UnityWebResponse response = request.SendV2(DEFAULT_IMAGE_DOWNLOAD_TIMEOUT).onSuccess<UnityWebRequest>((r) => {
                onPictureTaken.InvokeIfNotNull(r.downloadHandler.data);
                currentRequest = null;
            });
            // Raw download progress is passed through; takePictureInternal supplies the 50 +
            // progress/2 mapping.
            response.onProgress = onProgress; 
            response.onError = (e) => {
                onError.InvokeIfNotNull(new Error("-1", "Image download failed" + e));
                currentRequest = null;
                Log.e(e);
            };
        }
        
        //helpers
        private String dictToJson(Dictionary<string, object> dict)
        {
            // Null input gives an empty string; otherwise the dictionary is written with JsonFx,
            // and every backslash is then removed from the output text.
            string jsonString = String.Empty;
            if (dict != null) {
                JsonFx.Serialization.DataWriterSettings settings = new JsonFx.Serialization.DataWriterSettings(new JsonFx.Json.Resolvers.JsonResolverStrategy());
                JsonFx.Json.JsonWriter writer = new JsonFx.Json.JsonWriter(settings);
                jsonString = writer.Write(dict);
                jsonString = jsonString.Replace("\\", String.Empty);
            }
            return jsonString;
        }
        
        private Dictionary<string, object> jsonToDict(String json)
        {
            // Null input gives an empty dictionary; otherwise the parsed root is cast, so JSON
            // whose root is not an object throws here.
            Dictionary<string, object> dict = new Dictionary<string, object>();
            if (json != null) {
                JsonFx.Serialization.DataReaderSettings settings = new JsonFx.Serialization.DataReaderSettings(new JsonFx.Json.Resolvers.JsonResolverStrategy());
                JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader(settings);
                object output = reader.Read(json);
                dict = (Dictionary<string, object>) output;
            }
            return dict;
        }
    
        /// <summary>
        /// Sends {"name": command, "parameters": parameters} to the execute endpoint and sorts the
        /// reply by state: done calls onComplete, error passes on the camera's error, inProgress
        /// reports completion and starts polling, and any other state or a null body becomes
        /// "Unknown error".
        /// </summary>
        private void postCommand(String command, object parameters, Action<StatusResponce> onComplete, Action<Error> onError, Action<float> onProgress = null)
        {
            Log.d("START command - " + command);
            var request = new UnityWebRequest(executeCommandURL, "POST");
            request.chunkedTransfer = false;
            request.downloadHandler = new DownloadHandlerBuffer();
            request.useHttpContinue = false;    //ST-2889
            // parameters is left out of the body entirely when null, as with startSession.
            var dictionary = new Dictionary<string, object>();
            dictionary.Add("name", command);
            if (parameters != null) {
                dictionary.Add("parameters", parameters);
            }
            request.setJsonBody(dictToJson(dictionary));
            UnityWebResponse response = request.SendV2(DEFAULT_TIMEOUT).onSuccess<StatusResponce>((obj) => {
                if (obj != null) {
                    Log.d("onSuccess obj, state - " + obj.state);
                    if (obj.state == "done") {
                        //Tell the world we are done
                        onComplete.InvokeIfNotNull(obj);
                    } else if (obj.state == "inProgress") {
                        onProgress.InvokeIfNotNull(obj.progress.completion);
                        // Polling runs as a coroutine on MainThread and keeps the same callbacks,
                        // so the caller sees a single completion however many polls it takes.
                        MainThread.getInstance().StartCoroutine(checkingCommandStatus(obj.id, onComplete, onError, onProgress));
                    } else if (obj.state == "error") {
                        onError.InvokeIfNotNull(obj.error);
                    } else {
                        onError.InvokeIfNotNull(new Error("-1", "Unknown error"));
                    }
                } else {
                    onError.InvokeIfNotNull(new Error("-1", "Unknown error"));
                }
            });
            response.onError = (e) => {
                Log.e("postCommand error!", e); 
                onError.InvokeIfNotNull(new Error("-1", "Network error " + e));
            };
        }

        /// <summary>
        /// Asks the status endpoint about one command id and handles the reply like postCommand, so
        /// an inProgress reply schedules the next poll, and the chain ends only on done, error or a
        /// failed request.
        /// </summary>
        private void postStatusCommand(String commandID, Action<StatusResponce> onComplete, Action<Error> onError, Action<float> onProgress = null) {
            Log.d("START postStatusCommand");
            var request = UnityWebRequest.Post(statusCommandURL, String.Empty);
            request.chunkedTransfer = false;
            var dictionary = new Dictionary<string, object>{
                    {"id", commandID}
            };
            var json = dictToJson(dictionary);
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
            request.SetRequestHeaders(headers);
            request.useHttpContinue = false;    //ST-2889
            UnityWebResponse response = request.SendV2(DEFAULT_TIMEOUT).onSuccess<StatusResponce>((obj) => {
                Log.d("Success execute status command command - " + commandID);
                if (obj != null) {
                    if (obj.state == "done") {
                        //Tell the world we are done
                        onComplete.InvokeIfNotNull(obj);
                    } else if (obj.state == "inProgress") {
                        onProgress.InvokeIfNotNull(obj.progress.completion);
                        MainThread.getInstance().StartCoroutine(checkingCommandStatus(obj.id, onComplete, onError, onProgress));
                    } else if (obj.state == "error") {
                        onError.InvokeIfNotNull(obj.error);
                    } else {
                        onError.InvokeIfNotNull(new Error("-1", "Unknown error"));
                    }
                } else {
                    onError.InvokeIfNotNull(new Error("-1", "Unknown error"));
                }
            });
            response.onError = (e) => {
                onError.InvokeIfNotNull(new Error("-1", "Network error " + e));
                Log.e(e); 
            };
        }
          
        private IEnumerator checkingCommandStatus(String commandID, Action<StatusResponce> onComplete, Action<Error> onError, Action<float> onProgress)
        {
            // One second between polls; a command that stays in progress for five seconds costs
            // about five status requests.
            yield return new WaitForSeconds(1);
            
            postStatusCommand(commandID, onComplete, onError, onProgress);
        }

        /// <summary>
        /// On iOS devices outside the editor, the native Pinger is used with
        /// PING_TIMEOUT_IN_SECOND; everywhere else, the HTTP /osc/info probe is used.
        /// </summary>
        private void pingIP(string nameOrAddress, Action<string> onCameraFound, Action onCamNotFound) {
            if (SystemHelper.is_iOS() && !SystemHelper.isRunningInUnityEditor()) {
                Pinger.pingIpOnIos(nameOrAddress, onCameraFound, onCamNotFound, PING_TIMEOUT_IN_SECOND);
            } else {
                pingCameraWithInfo(nameOrAddress, onCameraFound, onCamNotFound);
            }
        }
        
        /// <summary>
        /// Tries candidate domains one at a time by dequeuing from the given queue; each failure
        /// moves on to the next, and an empty queue ends the round with onIPNotFound.
        /// </summary>
        private void pingNextDomain(Action<string> onIPFound, Action onIPNotFound, Queue<string> possibleDomains) {
            // Unity's == reports a destroyed component as null, so a search that outlives its
            // object stops here.
            if(this == null){
                //ST-2909 Workaround - The coroutine continue to execute, when we lost Main menu class class where it started.
                onIPNotFound.InvokeIfNotNull();
                return;
            }
            if (possibleDomains.Count > 0) {
                var domain = possibleDomains.Dequeue();
                // A synchronous exception from pingIP ends the whole round as not found, without
                // trying the remaining domains.
                try {
                    pingIP(domain, (ip) => {
                        Log.d("TIMER - found camera domain: " + domain + " ip: " + ip);
                        onIPFound.InvokeIfNotNull(ip);
                    }, () => {
                        pingNextDomain(onIPFound, onIPNotFound, possibleDomains);
                    });
                } catch (Exception) {
                    //ST-2909 Workaround - ping not found
                    onIPNotFound.InvokeIfNotNull();
                }
            } else {
                onIPNotFound.InvokeIfNotNull();
            }
        }

        /// <summary>
        /// Runs rounds of pingNextDomain, waiting DISCOVER_INTERVAL_S between them and decrementing
        /// retryCount; with retryCount 3, at most three rounds run before onError. Once status
        /// leaves notConnected, it returns without calling anything.
        /// </summary>
        private void discoverCameraIP(Action<string> onComplete, Action onError, int retryCount) {
            if (status != CameraStatus.notConnected) {
                Log.d("IpFinder: Camera already connected, quit search.");
                return;
            }
            if (retryCount > 0) {
                Queue<String> possibleDomains = OSCDomains.possibleDomains;
                pingNextDomain(onComplete, () => {
                    Log.d("IPFinder not found with ping, next retry");
                    if (this == null) {
                        onError.InvokeIfNotNull();
                        return;
                    }
                    // The next round is scheduled through MainThread, not this component, which is
                    // why the null check above is needed before scheduling.
                    MainThread.getInstance().execAfterXSec(DISCOVER_INTERVAL_S, () => {
                        discoverCameraIP(onComplete, onError, --retryCount);
                    });
                }, possibleDomains);
            } else {
                Log.d("IPFinder exit, retry count = 0, camera not found");
                onError.InvokeIfNotNull();
            }
        }
    }
}
