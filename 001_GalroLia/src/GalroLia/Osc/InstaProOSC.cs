/*
 * Drives a 360 camera over HTTP through the OSC endpoints /osc/info, /osc/state,
 * /osc/commands/execute and /osc/commands/status, and exposes it through Cam360Connection.
 * Connecting sends camera._disconnect, then camera._connect, and copies any returned Fingerprint
 * into the shared headers. It then fetches the state to decide the connection and starts a state
 * poll every second, which marks the camera notConnected on its first failure. Commands go through
 * postCommand, which branches on the reply's state and, while it is "inProgress", polls the status
 * endpoint once a second until it is done or fails. Taking a picture chains camera._takePicture,
 * state polling until the shot's sequence id appears, camera._getResult to find the picture path,
 * and a download from a second host. The callbacks share and overwrite the status, camState,
 * camInfo, sessionID, currentRequest and cancelImage fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using JsonFx.Serialization;

using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using GalroLia.Osc.OscV2;
using UnityEngine;
using UnityEngine.Networking;

using Object = UnityEngine.Object;

namespace GalroLia.Osc 
{
    public class InstaProOSC : MonoBehaviour, Cam360Connection
    {
        /// <summary>
        /// Host and port for every OSC endpoint; the URL properties below and checkCameraConnection
        /// all read it.
        /// </summary>
        private string domain = "192.168.43.1:20000";
        /// <summary>
        /// Host and port used only for the panorama download, joined with the _picUrl path that
        /// camera._getResult returns.
        /// </summary>
        private string domainGetImage = "192.168.43.1:8000";
        private string http = "http://";

        /// <summary>
        /// Base timeout handed to SendV2; callers scale it: half for info probes, five times for
        /// commands and ten times for downloads. It is public, static and writable, so a change
        /// affects every instance.
        /// </summary>
        public static int DEFAULT_TIMEOUT = 5000;
        /// <summary>
        /// Delay passed to execAfterXSec between discovery rounds in discoverCameraIP.
        /// </summary>
        private int DISCOVER_INTERVAL_S = 1;
        /// <summary>
        /// Used only on iOS device builds, where pingIP hands it to Pinger.pingIpOnIos.
        /// </summary>
        private float PING_TIMEOUT_IN_SECOND = 0.5f;

        /// <summary>
        /// Shared headers for most requests. After a successful camera._connect, connectInternal
        /// adds or replaces a Fingerprint entry, so later requests carry it; getImage builds its
        /// own headers without it.
        /// </summary>
        private Dictionary<string, string> headers = new Dictionary<string, string>
        {
            { "Content-type", "application/json" }
        };

        /// <summary>
        /// Cached camera info and state; getCameraInfo and getCameraState overwrite them on every
        /// successful reply.
        /// </summary>
        private OscInfo camInfo;
        private OscState camState;

        /// <summary>
        /// Written only through setStatus; as an enum field it starts at its first member,
        /// notConnected.
        /// </summary>
        private CameraStatus status;

        /// <summary>
        /// connectInternal returns at once while this is true; connectToCamera clears it once a
        /// camera._connect reply has succeeded.
        /// </summary>
        private bool isSearching;

        /// <summary>
        /// Set by startSession. takePictureInternal sends it only when non-null, and stopSession
        /// does nothing while it is null.
        /// </summary>
        private string sessionID;

        /// <summary>
        /// Each property is rebuilt from http and domain on every access, so a new domain takes
        /// effect on the next request.
        /// </summary>
        private string infoURL => http + domain + "/osc/info";
        private string stateURL => http + domain + "/osc/state";
        private string executeCommandURL => http + domain + "/osc/commands/execute";
        private string statusCommandURL => http + domain + "/osc/commands/status";

        public enum CameraStatus
        {
            notConnected,
            connecting,
            connected
        }

        /// <summary>
        /// A negative timeout, including the default -1, becomes DEFAULT_TIMEOUT and is used for
        /// the first state fetch that decides the connection. onCamNotFound is called when
        /// camera._connect fails or that first state fetch fails.
        /// </summary>
        public void connect(Action onCameraConnected, int retryCounter = 100, Action onCamNotFound = null, [CanBeNull] string ipAddress = null, int timeout = -1)
        {
            if (timeout < 0)
            {
                timeout = DEFAULT_TIMEOUT;
            }

            connectInternal(onCameraConnected, onCamNotFound, retryCounter, timeout);
        }

        /// <summary>
        /// The image download in flight, kept so cancelAction can abort it; the download's success
        /// and error handlers set it back to null.
        /// </summary>
        private UnityWebRequest currentRequest = null;
        /// <summary>
        /// Set by cancelAction. It is checked when a download request is created, which then aborts
        /// it at once, and in the error handler, which then reports code "-2" instead of "-1".
        /// </summary>
        private bool cancelImage = false;
        /// <summary>
        /// Returns false, with no callbacks, unless status is connected. Otherwise it starts the
        /// asynchronous chain and returns true before any result arrives. cancelAction is assigned
        /// synchronously through ref before the first request goes out. A non-null Error becomes a
        /// Cam360StatusError with the same code and message; a null Error becomes code "-1",
        /// "Failed to connect 360 camera".
        /// </summary>
        public bool takePicture([CanBeNull] Action<byte[]> onPictureTaken, [CanBeNull] Action<float> onProgress, [CanBeNull] Action<Cam360StatusError> onError,  ref Action cancelAction)
        {
            if (!isConnected())
            {
                return false;
            }

            takePictureInternal(onPictureTaken, onProgress, error =>
            {
                if (error != null)
                {
                    var statusError = new Cam360StatusError(error.code, error.message);
                    onError?.Invoke(statusError);
                }
                else
                {
                    var statusError = new Cam360StatusError("-1", "Failed to connect 360 camera");
                    onError?.Invoke(statusError);
                }
            }, ref cancelAction);
            return true;
        }

        public void setHdrMode(bool useHDR, Action<bool> onComplete = null)
        {
            setHDREnabled(useHDR, onComplete);
        }

        /// <summary>
        /// Refreshes the camera info, then builds the list from the cached camState, which this
        /// method does not refresh, and the new camInfo. If the info request fails, the error
        /// callback is null and onResult is never called.
        /// </summary>
        public void getAllCamErrors([CanBeNull] Action<List<string>> onResult)
        {
            getCameraInfo(info =>
            {
                var allErrors = camState.getErrorList(camInfo);
                // BATTERY_LOW is dropped when the reported level is over 30: a level of 31 removes
                // it, and 30 keeps it.
                if (camState.state._battery is { battery_level: > 30 } &&
                    allErrors.Contains("BATTERY_LOW"))
                {
                    allErrors.Remove("BATTERY_LOW");
                }
                onResult?.Invoke(allErrors);
            }, null);
        }

        /// <summary>
        /// An empty domain reports false without a request. Otherwise the result is whether pingIP
        /// reaches the domain; off iOS devices, that means /osc/info returned a non-empty body
        /// within half of DEFAULT_TIMEOUT.
        /// </summary>
        public void checkCameraConnection([CanBeNull] Action<bool> onComplete)
        {
            if (domain.isNullOrEmpty())
            {
                onComplete?.Invoke(false);
            }
            else
            {
                pingIP(domain, _ =>
                {
                    onComplete?.Invoke(true);
                }, () =>
                {
                    onComplete?.Invoke(false);
                });
            }
        }

        /// <summary>
        /// Explicit Cam360Connection member; returns whatever aEx_destroyGameObject returns for
        /// this component.
        /// </summary>
        bool Cam360Connection.destroy()
        {
            return this.aEx_destroyGameObject();
        }

        public bool isConnected()
        {
            return status == CameraStatus.connected;
        }

        /// <summary>
        /// retryCount is not read here; the whole attempt is one disconnect, one connect and one
        /// state fetch with the given timeout.
        /// </summary>
        private void connectInternal([CanBeNull] Action onCameraConnected, Action onError, int retryCount, int timeout)
        {
            if (isSearching) return;

            Action connectAction = (() =>
            {
                postCommand("camera._connect", null, result =>
                {
                    if (result.error == null)
                    {
                        // The Fingerprint is stored before connectToCamera runs, so the state
                        // request and the polling that follows send it.
                        if (result.results.ContainsKey("Fingerprint"))
                        {
                            headers.AddOrReplace("Fingerprint", result.results["Fingerprint"].ToString());
                        }
                        connectToCamera(onCameraConnected, onError, domain,  timeout);
                    }
                    else
                    {
                        // A camera-side error shows its description in a toast and calls onError;
                        // connectToCamera is not reached and status stays unchanged.
                        RenraVo.SimpleUi.UI.Toast.show(result.error.description, 16, 1.5f);
                        Log.e("Error " + result.error);
                        onError?.Invoke();
                    }
                }, error =>
                {
                    RenraVo.SimpleUi.UI.Toast.show(error.description, 16, 3f);
                    Log.e("Error _connect Insta 360" + error);
                    onError?.Invoke();
                });
            });

            // Both outcomes of camera._disconnect run the same connect step, so a failed
            // disconnect never blocks the connection attempt.
            postCommand("camera._disconnect", null, result =>
            {
                connectAction.Invoke();
            }, error =>
            {
                connectAction.Invoke();
            });
        }

        /// <summary>
        /// One step of the keep-alive loop: waits one second, then polls once.
        /// </summary>
        private IEnumerator keepConnectionEnum(Action<bool> onSuccess, Action<Error> onError)
        {
            yield return new WaitForSeconds(1);
            keepConnection(onSuccess, onError);
        }

        /// <summary>
        /// Each successful state fetch schedules the next one on this component, so polling runs
        /// once a second until a fetch fails. That failure sets notConnected and ends the loop. The
        /// onSuccess callback is only passed along and never called.
        /// </summary>
        private void keepConnection(Action<bool> onSuccess, Action<Error> onError)
        {
            getCameraState(DEFAULT_TIMEOUT, (OscState state) =>
            {
                // Unity's overloaded equality makes a destroyed component compare equal to null,
                // so polling stops instead of calling StartCoroutine on it.
                if (this != null)
                {
                    StartCoroutine(keepConnectionEnum(onSuccess, onError));
                }
            }, error =>
            {
                setStatus(CameraStatus.notConnected);
                onError?.Invoke(error);
            });
        }

        /// <summary>
        /// Does nothing unless status is notConnected, so repeated calls while connecting or
        /// connected do not start more requests. It marks connecting, then the state reply sets
        /// connected or notConnected.
        /// </summary>
        private void connectToCamera(Action onCameraConnected, Action onError, string ip, int timeout)
        {
            isSearching = false;
            // The isSearching flag is cleared before this guard, so it is reset even when the
            // method returns early.
            if (status != CameraStatus.notConnected) return;
            
            setStatus(CameraStatus.connecting);
            
            getCameraState(timeout, state =>
            {
                camState = state;
                setStatus(CameraStatus.connected);
                // onCameraConnected runs before camInfo is fetched, so callers may still see the
                // previous or a null camInfo; an info failure is only logged and leaves status
                // connected.
                onCameraConnected?.Invoke();

                getCameraInfo(info =>
                {
                    camInfo = info;
                    OscInfoAnalytics.sendToAnalytics(camInfo);
                }, error =>
                {
                    Log.e("Error getCameraInfo " + error.message + ", but session started v2. Camera ip: " + domain);
                });
            }, error =>
            {
                setStatus(CameraStatus.notConnected);
                Log.e("FAILED CONNECTING: Error getCameraState " + error.message + ". Camera ip: " + domain);
                onError?.Invoke();
            });
            
            // The keep-alive loop starts at once, alongside the first state fetch rather than
            // after it; a failing poll also sets notConnected.
            keepConnection(null, null);
        }

        private void setStatus(CameraStatus status)
        {
            this.status = status;
        }
        
        /// <summary>
        /// Reports true only when the cached state lists NO_DATE_SETTING and camera.setOptions with
        /// the local date then completes. It reports false when no date is needed or the command
        /// fails.
        /// </summary>
        private void verifyCameraDate([CanBeNull] Action<bool> onCamStateReceived = null)
        {
            if (camState != null && camState.hasError("NO_DATE_SETTING"))
            {
                postCommand("camera.setOptions", OptionParameters.dateSetOptions(sessionID, ServerDate.getLocalDateTime()), result =>
                {
                    onCamStateReceived?.Invoke(true);
                }, error =>
                {
                    Log.e("Error setCameraDate" + error);
                    onCamStateReceived?.Invoke(false);
                });
            }
            else
            {
                onCamStateReceived?.Invoke(false);
            }
        }

        /// <summary>
        /// GET /osc/info with the shared headers and DEFAULT_TIMEOUT. A null parsed body and a
        /// failed request both call onError with code "-1".
        /// </summary>
        private void getCameraInfo([CanBeNull] Action<OscInfo> onComplete, Action<Error> onError)
        {
            var webRequest = UnityWebRequest.Get(infoURL);
            webRequest.SetRequestHeaders(headers);

            var webOperation = webRequest.SendV2(DEFAULT_TIMEOUT).onSuccess<OscInfo>(info =>
            {
                if (info != null)
                {
                    camInfo = info;
                    onComplete?.Invoke(info);
                }
                else
                {
                    onError?.Invoke(new Error("-1", " info object returned null"));
                }
            });

            webOperation.onError = error =>
            {
                onError?.Invoke(new Error("-1", " request failed: " + error.Message));
                Log.e(error);
            };
        }

        /// <summary>
        /// A reachability probe: any non-empty body counts as found, and onComplete gets back the
        /// ip it was given. The timeout is half of DEFAULT_TIMEOUT, so 2500 with the default 5000.
        /// </summary>
        private void pingCameraWithInfo(string ip, [CanBeNull] Action<string> onComplete, Action onError)
        {
            var getINfoURI = http + ip + "/osc/info";

            var webRequest = UnityWebRequest.Get(getINfoURI);
            webRequest.SetRequestHeaders(headers);

            // The body is read as a plain string and not parsed, so any non-empty reply counts as
            // a camera.
            var webOperation = webRequest.SendV2(DEFAULT_TIMEOUT/2).onSuccess<string>(info =>
            {
                if (!info.isNullOrEmpty())
                {
                    onComplete?.Invoke(ip);
                }
                else
                {
                    onError?.Invoke();
                }
            });

            webOperation.onError = error =>
            {
                onError?.Invoke();
            };
        }
        
        /// <summary>
        /// POST with an empty body to /osc/state. Connecting, the keep-alive loop and picture
        /// polling all use it, so each of them refreshes the cached camState.
        /// </summary>
        private void getCameraState(int timeout, Action<OscState> onComplete, Action<Error> onError)
        {
            var webRequest = UnityWebRequest.Post(stateURL, string.Empty);
            webRequest.SetRequestHeaders(headers);
            // Turning off HTTP continue stops UnityWebRequest from sending an Expect: 100-continue
            // header.
            webRequest.useHttpContinue = false;
 
            var webOperation = webRequest.SendV2(timeout).onSuccess<OscState>(state =>
            {
                if (state != null)
                {
                    camState = state;
                    Debug.Log(state.state._cam_state);
                    onComplete?.Invoke(state);
                }
                else
                {
                    onError?.Invoke(new Error("-1", " state object returned null"));
                }
            });

            webOperation.onError = error =>
            {
                onError?.Invoke(new Error("-1", " request failed: " + error.Message));
                Log.e(error);
            };
        }

        private void setHDREnabled(bool useHDR, Action<bool> onComplete)
        {
                onComplete?.Invoke(false);
        }

        private IEnumerator checkPictureStateEnum(int id, Action<bool> onSuccess, Action<Error> onError)
        {
            yield return new WaitForSeconds(1.0f); 
            checkPictureState(id, onSuccess, onError);

        }

        /// <summary>
        /// Polls until the state's _idRes list contains the id, waiting one second between requests
        /// on this component. Polling ends only when the id appears, which calls onSuccess with
        /// true, or a state request fails, which passes its Error to onError.
        /// </summary>
        private void checkPictureState(int id, Action<bool> onSuccess, Action<Error> onError)
        {
            getCameraState(DEFAULT_TIMEOUT, state =>
            {
                if (state.state._idRes.Contains(id))
                {
                    onSuccess?.Invoke(true);
                }
                else
                {
                    StartCoroutine(checkPictureStateEnum(id, onSuccess, onError));
                }
            }, onError);
        }
        
        /// <summary>
        /// Runs four steps in order: camera._takePicture, state polling for the returned sequence,
        /// camera._getResult for that id, and the panorama download. Each failure reports through
        /// onError and stops the chain.
        /// </summary>
        private void takePictureInternal(Action<byte[]> onPictureTaken, Action<float> onProgress, Action<Error> onError, ref Action cancelAction)
        { 
            // Resets the flag and request for this shot, so a cancel from an earlier shot does not
            // abort this one.
            cancelImage = false;
            currentRequest = null;
            // A cancel before the download only sets the flag; the command and polling steps go
            // on, and the download is aborted as soon as it is created.
            cancelAction = () =>
            {
                cancelImage = true;
                if (currentRequest != null && !currentRequest.isDone)
                {
                    currentRequest.Abort();
                }
            };
            
            // sessionId is included only after startSession; hdr is disabled; the original
            // 4000×3000 JPEG is not saved, and the stitched pano output is 7680×3840.
            var paramsDict = new Dictionary<string, object>();
            if (sessionID != null)
            {
                paramsDict.Add("sessionId", sessionID);
            }
            paramsDict.Add("hdr",
                     new Dictionary<string, object>
                     {
                       {"min_ev", -32},
                       { "enable", false },
                       { "max_ev", 32 },
                       { "count", 3 }
                     });
            paramsDict.Add("origin", new Dictionary<string, object>
                 {
                     { "mime", "jpeg" },
                     { "height", 3000 },
                     { "width",4000 },
                     { "saveOrigin", false }
                 });
            paramsDict.Add("stabilization", false);
            paramsDict.Add("delay", 0);
            paramsDict.Add("stiching", new Dictionary<string, object>
                    { 
                        { "mime", "jpeg" },
                        { "mode", "pano" },
                        { "algorithm", "opticalFlow" },
                        { "height", 3840 },
                        { "width", 7680 }
                    });

            // result.sequence is both the id awaited in the state's _idRes and the only entry of
            // list_ids sent to camera._getResult.
            postCommand("camera._takePicture", paramsDict, result =>
            {
                var paramsGetDict = new Dictionary<string, object>();
                var ids = new int[1];
                // list_ids is sent as an array holding one id.
                ids[0] = result.sequence;
                paramsGetDict.Add("list_ids", ids);

                checkPictureState(result.sequence, succ =>
                {
                    if (succ)
                    {
                        postCommand("camera._getResult", paramsGetDict, getResult =>
                        {
                            if (getResult != null && getResult.results["res_array"] != null)
                            {
                                // Unwraps res_array, then its first element, then "results" twice,
                                // to reach _picUrl. An empty array or any missing level reports
                                // "Picture result missing".
                                var res_array = getResult.results["res_array"];
                                var array = JsonHelper.convertToGenericDictionaryOrArray(res_array) as Dictionary<string, object>[];
                                if (array != null && array.Length > 0)
                                {
                                    var finalArray = JsonHelper.convertToGenericDictionaryOrArray(array[0]) as Dictionary<string, object>;
                                    var result2 = finalArray != null && finalArray.ContainsKey("results") ? JsonHelper.convertToGenericDictionaryOrArray(finalArray["results"]) as Dictionary<string, object> : null;
                                    var result3 = result2 != null && result2.ContainsKey("results") ? JsonHelper.convertToGenericDictionaryOrArray(result2["results"]) as Dictionary<string, object> : null;
                                    if (result3 != null)
                                    {
                                        var picUR = result3["_picUrl"];
                                        var uri = http + domainGetImage + picUR + "/pano.jpg";
                                        
                                        var webRequest = UnityWebRequest.Get(uri);
                                        // The request is registered before the cancel check, so
                                        // cancelAction can abort it while it runs; if cancel came
                                        // earlier, it is aborted at once and the error handler
                                        // reports "-2".
                                        currentRequest = webRequest;
                                        if (cancelImage)
                                        {
                                            webRequest.Abort();
                                        }
                                        webRequest.SetRequestHeader("Content-Type", "image/jpeg");

                                        // Ten times the base timeout: 50000 with the default 5000.
                                        var webOperation = webRequest.SendV2(DEFAULT_TIMEOUT * 10);
                                        webOperation.onSuccess<UnityWebRequest>(r =>
                                        {
                                            onPictureTaken?.Invoke(r.downloadHandler.data);
                                            currentRequest = null;
                                        });
                                        webOperation.onProgress = progress =>
                                        {
                                            // The download fills the upper half of the reported
                                            // progress: a progress of 40 is reported as 50 + 20 =
                                            // 70.
                                            onProgress?.Invoke(50 + (progress / 2));
                                        };
                                        webOperation.onError = e =>
                                        {
                                            currentRequest = null;
                                            if (cancelImage)
                                            {
                                                onError?.Invoke(new Error("-2", "Take picture canceled by user"));
                                            }
                                            else
                                            {
                                                onError?.Invoke(new Error("-1", "Image download failed"));
                                                Log.e(e);
                                            }
                                        };
                                    }
                                    else
                                    {
                                        onError?.Invoke(new Error("-1", "Picture result missing"));
                                    }
                                }
                                else
                                {
                                    onError?.Invoke(new Error("-1", "Picture result missing"));
                                }
                            }
                            else
                            {
                                onError?.Invoke(new Error("-1", "Picture result missing"));
                            }
                        }, error =>
                        {
                            onError?.Invoke(error);
                        }, progress =>
                        {
                            // Progress from camera._getResult is halved, so 60 is reported as 30.
                            onProgress?.Invoke(progress / 2);
                        });
                    }
                    else
                    {
                        onError?.Invoke(null);
                    }
                }, e =>
                {
                    Log.e(e.ToString());
                    onError?.Invoke(e);
                });

            }, error =>
            {
                onError?.Invoke(error);
            }, progress =>
            {
                onProgress?.Invoke(progress / 2);
            });
        }

        /// <summary>
        /// Sends camera.startSession and stores the returned sessionId in sessionID. A reply
        /// without that key calls onError with "No sessionID" and leaves sessionID unchanged.
        /// </summary>
        private void startSession([CanBeNull] Action<string> onComplete, [CanBeNull] Action<Error> onError)
        {
            postCommand("camera.startSession", null, result =>
            {
                if (result.results.ContainsKey("sessionId"))
                {
                    sessionID = result.results.getValue("sessionId", string.Empty) as string;
                    onComplete?.Invoke(sessionID);
                }
                else
                {
                    onError?.Invoke(new Error("-1", "No sessionID"));
                }
            }, error => { onError?.Invoke(error); });
        }

        /// <summary>
        /// With a null sessionID neither callback runs. After a successful close, sessionID still
        /// holds the old value.
        /// </summary>
        private void stopSession(Action onComplete, Action<Error> onError)
        {
            if (sessionID != null)
            {
                var parameters = new Dictionary<string, object>
                {
                    { "sessionId", sessionID }
                };
                postCommand("camera.closeSession", parameters, result =>
                {
                    onComplete?.Invoke();
                }, (error) => { onError?.Invoke(error); });
            }
        }

        /// <summary>
        /// Fetches a file through the camera.getImage command on the execute endpoint. It uses its
        /// own headers, without Fingerprint, and passes onProgress through unscaled. It honors
        /// cancelImage like the panorama download, but always reports code "-1".
        /// </summary>
        private void getImage(string fileUri, [CanBeNull] Action<byte[]> onPictureTaken, [CanBeNull] Action<float> onProgress, Action<Error> onError)
        {
            var innerParameters = new Dictionary<string, object>
            {
                { "fileUri", fileUri }
            };

            var getImageCommand = new Dictionary<string, object>
            {
                { "name", "camera.getImage" },
                { "parameters", innerParameters }
            };

            var data = dictToJson(getImageCommand);

            var getImageHeaders = new Dictionary<string, string>
            {
                { "Content-type", "application/json" }
            };

            // Post with an empty string is built first; its upload handler is then replaced with
            // the UTF-8 bytes of the JSON command.
            var webRequest = UnityWebRequest.Post(executeCommandURL, string.Empty);
            currentRequest = webRequest;
            if (cancelImage)
            {
                webRequest.Abort();
            }
            webRequest.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(data));
            webRequest.SetRequestHeaders(getImageHeaders);
            webRequest.useHttpContinue = false;
 
            var webOperation = webRequest.SendV2(DEFAULT_TIMEOUT *10);

            webOperation.onSuccess<UnityWebRequest>(r =>
            {
                onPictureTaken?.Invoke(r.downloadHandler.data);
                currentRequest = null;
            });

            webOperation.onProgress = onProgress;

            webOperation.onError = e =>
            {
                onError?.Invoke(new Error("-1", "Image download failed" + e));
                currentRequest = null;
                Log.e(e);
            };
        }

        /// <summary>
        /// Writes the dictionary with JsonFx and then deletes every backslash from the text. A null
        /// dictionary gives an empty string.
        /// </summary>
        private string dictToJson(Dictionary<string, object> dict)
        {
            var json = string.Empty;
            if (dict != null)
            { 
                var settings = new DataWriterSettings(new JsonFx.Json.Resolvers.JsonResolverStrategy());
                var jsonWriter = new JsonFx.Json.JsonWriter(settings);
                json = jsonWriter.Write(dict);
                json = json.Replace("\\", string.Empty);
            }

            return json;
        }

        /// <summary>
        /// A null input gives an empty dictionary; JSON whose top level is not an object makes the
        /// cast throw InvalidCastException.
        /// </summary>
        private Dictionary<string, object> jsonToDict(string json)
        {
            var dict = new Dictionary<string, object>();
            if (json != null)
            {
                var settings = new DataReaderSettings(new JsonFx.Json.Resolvers.JsonResolverStrategy());
                var jsonReader = new JsonFx.Json.JsonReader(settings);
                dict = (Dictionary<string, object>)jsonReader.Read(json);
            }

            return dict;
        }

        /// <summary>
        /// Posts {"name": command}, plus "parameters" only when given, with five times the base
        /// timeout. "done" calls onComplete; "inProgress" reports completion and starts status
        /// polling; "error" and "exception" pass the reply's error; other states report "Unknown
        /// error". A null parsed reply calls neither callback.
        /// </summary>
        private void postCommand(string command, object parameters, Action<StatusResponce> onComplete, Action<Error> onError, Action<float> onProgress = null)
        {
            var webRequest = new UnityWebRequest(executeCommandURL, "POST");
            // Turning off chunked transfer makes the body go out with a Content-Length header
            // instead of in chunks.
            webRequest.chunkedTransfer = false;
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.useHttpContinue = false;
            
            var innerParameters = new Dictionary<string, object>
            {
                { "name", command }
           };

            if (parameters != null)
            {
                innerParameters.Add("parameters", parameters);
            }
            webRequest.setJsonBody(dictToJson(innerParameters));
            webRequest.SetRequestHeaders(headers);
     
            var webOperation = webRequest.SendV2(DEFAULT_TIMEOUT*5).onSuccess<StatusResponce>(obj =>
            {
                if (obj != null)
                {
                    if (obj.state == "done")
                    {
                        onComplete?.Invoke(obj);
                    }
                    else if (obj.state == "inProgress")
                    {
                        onProgress?.Invoke(obj.progress.completion);
                        // The poll runs on the MainThread instance and not on this component, so
                        // its timing does not depend on this object's coroutines.
                        MainThread.getInstance().StartCoroutine(checkingCommandStatus(obj.id, onComplete, onError, onProgress));
                    }
                    else if (obj.state == "error")
                    {
                        onError?.Invoke(obj.error);
                    }
                    else if (obj.state == "exception")
                    {
                        onError?.Invoke(obj.error);
                    }
                    else
                    {
                        onError?.Invoke(new Error("-1", "Unknown error"));
                    }
                }
            });

            webOperation.onError = e =>
            {
                Log.e("postCommand error!", e);
                onError?.Invoke(new Error("-1", "Network error " + e));
            };
        }

        /// <summary>
        /// Posts {"id": commandID} to the status endpoint with DEFAULT_TIMEOUT and handles the
        /// reply like postCommand. Here an "exception" state falls through to "Unknown error", and
        /// each "inProgress" reply schedules another poll one second later.
        /// </summary>
        private void postStatusCommand(string commandID, Action<StatusResponce> onComplete, Action<Error> onError, Action<float> onProgress = null)
        {
            var webRequest = UnityWebRequest.Post(statusCommandURL, string.Empty);
            webRequest.chunkedTransfer = false;
            var parameters = new Dictionary<string, object>
            {
                { "id", commandID }
            };

            var data = dictToJson(parameters);

            webRequest.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(data));
            webRequest.SetRequestHeaders(headers);
            webRequest.useHttpContinue = false;
 
            var webOperation = webRequest.SendV2(DEFAULT_TIMEOUT).onSuccess<StatusResponce>(obj =>
            {
                if (obj != null)
                {
                    if (obj.state == "done")
                    {
                        onComplete?.Invoke(obj);
                    }
                    else if (obj.state == "inProgress")
                    {
                        onProgress?.Invoke(obj.progress.completion);
                        MainThread.getInstance().StartCoroutine(checkingCommandStatus(obj.id, onComplete, onError, onProgress));
                    }
                    else if (obj.state == "error")
                    {
                        onError?.Invoke(obj.error);
                    }
                    else
                    {
                        onError?.Invoke(new Error("-1", "Unknown error"));
                    }
                }
            });

            webOperation.onError = e =>
            {
                onError?.Invoke(new Error("-1", "Network error " + e));
                Log.e(e);
            };
        }

        /// <summary>
        /// Waits one second, then checks the command status once; postStatusCommand starts the next
        /// wait if the command is still running.
        /// </summary>
        private IEnumerator checkingCommandStatus(string commandID, Action<StatusResponce> onComplete, Action<Error> onError, Action<float> onProgress)
        {
            yield return new WaitForSeconds(1);
            postStatusCommand(commandID, onComplete, onError, onProgress);
        }

        /// <summary>
        /// iOS device builds use Pinger with PING_TIMEOUT_IN_SECOND; every other platform, and the
        /// editor on any platform, uses the HTTP info probe.
        /// </summary>
        private void pingIP(string nameOrAddress, [NotNull] Action<string> onCameraFound, Action onCamNotFound)
        {
            if (SystemHelper.is_iOS() && SystemHelper.isRunningInUnityEditor() == false)
            {
                Pinger.pingIpOnIos(nameOrAddress, onCameraFound, onCamNotFound, PING_TIMEOUT_IN_SECOND);
            }
            else
            {
                pingCameraWithInfo(nameOrAddress, onCameraFound, onCamNotFound);
            }
        }


        /// <summary>
        /// Tries the queued domains one at a time, in order, and reports the first reachable one.
        /// Dequeue empties the caller's queue as it goes. A destroyed component or an empty queue
        /// calls onIPNotFound.
        /// </summary>
        private void pingNextDomain([CanBeNull] Action<string> onIPFound, [CanBeNull] Action onIPNotFound, Queue<string> possibleDomains)
        {
            if (this == null)
            {
                onIPNotFound?.Invoke();
                return;
            }
            if (possibleDomains.Count > 0)
            {
                // This local variable hides the domain field, so a discovered address does not
                // change the endpoint URLs here.
                var domain = possibleDomains.Dequeue();
                try
                {
                    pingIP(domain, ip =>
                    {
                        onIPFound?.Invoke(ip);
                    }, () =>
                    {
                        pingNextDomain(onIPFound, onIPNotFound, possibleDomains);
                    });
                }
                catch (Exception e)
                {
                    // An exception thrown by pingIP while starting a probe ends the search without
                    // trying the remaining domains.
                    onIPNotFound?.Invoke();
                }
            }

            else
            {
                onIPNotFound?.Invoke();
            }
        }

        /// <summary>
        /// Each round probes OSCDomains.possibleDomains, then waits DISCOVER_INTERVAL_S before the
        /// next round. With a retryCount of 3, up to 3 rounds run before onError; a count of 0
        /// calls onError at once. Once status is no longer notConnected, a round returns silently
        /// with no callback.
        /// </summary>
        private void discoverCameraIP([CanBeNull] Action<string> onComplete, Action onError, int retryCount)
        {
            if (status != CameraStatus.notConnected)
            {
                return;
            }
            
            if (retryCount > 0)
            {
                
                var possibleDomains = OSCDomains.possibleDomains;
                pingNextDomain(onComplete, 
                    () =>
                    {
                        if (this == null)
                        {
                            onError?.Invoke();
                            return;
                        }
                        MainThread.getInstance().execAfterXSec(DISCOVER_INTERVAL_S, () =>
                        {
                            // The decremented count carries into the next round, so the rounds end
                            // once it reaches zero.
                            discoverCameraIP(onComplete, onError, --retryCount);
                        });
                    }, possibleDomains);
            }
            else
            {
                onError?.Invoke();
                return;
            }
        }
        
    }
}
