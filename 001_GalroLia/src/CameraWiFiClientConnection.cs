    /*
     * Talks to a camera over WiFi in two ways: OSC commands over HTTP that list, select, boot or
     * finish a plugin and read camera info, and a plugin web server on port 8888 that takes
     * project settings as a form post and reports whether it is configured. init must run first,
     * because every URL is built from the stored IP address and digest credentials come from the
     * stored username and password. OSC calls go through sendRequest, which tries once without
     * credentials; on an error or a 401 it caches the WWW-Authenticate challenge and resends with
     * a Digest Authorization header. Later calls reuse that cached challenge, refreshed from each
     * authenticated response. Plugin-server calls skip authentication, and the two polling helpers
     * retry on a timer through MainThread while reporting through ProgressScreen.
     */
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using Newtonsoft.Json;
    using RenraVo.SimpleUi.Util;
    using GalroLia.Osc.OscV2;
    using JalmeRia;
    using UnityEngine;
    using UnityEngine.Networking;

    /// <summary>
    /// Component reached through a shared instance; every operation is asynchronous and delivers
    /// its outcome only through the callbacks passed in, never through a return value.
    /// </summary>
    public class CameraWiFiClientConnection : MonoBehaviour
    {
        public const string defaultIpAddr = "192.168.1.1";

        string protocol = "http://";
        string port = ":8888";
        string executeCommand = "/osc/commands/execute";
        string camInfoCommand = "/osc/info";
        string stateCommand = "/osc/state";
        string apiSettings = "/api/settings";
        string apiIsConfigured = "/api/isConfigured";

        string username;
        string password;
        string ipAddr;
        string pluginPackageName;
        /// <summary>
        /// Cached digest challenge from the camera. While null or empty, the next OSC request is
        /// first sent without credentials. It is cleared by init, deleteAuthHeader and failed
        /// password checks.
        /// </summary>
        string wwwAuthenticateHeader;
        /// <summary>
        /// Compared with the state field of OSC command responses to decide whether a command
        /// finished.
        /// </summary>
        internal static string DONE = "done";
        internal static string EVENT_CONNECTING_PROGRESS = "connecting progress";
        const string RICOH_THETA_V = "RICOH THETA V";
        const int FIRMWARE_MIN = 2200;
        public Action onCancel;

        /// <summary>
        /// Delegates to Singleton.instance, passing createIfNull through unchanged.
        /// </summary>
        public static CameraWiFiClientConnection instance(bool createIfNull = false)
        {
            return Singleton.instance<CameraWiFiClientConnection>(createIfNull);
        }

        /// <summary>
        /// Clearing the cached challenge here makes a new address or new credentials start with a
        /// fresh unauthenticated handshake instead of reusing another camera's nonce.
        /// </summary>
        public void init(string username, string password, string ipAddr, string pluginPackageName, Action onCancel = null)
        {
            this.onCancel = onCancel;
            this.username = username;
            this.password = password;
            this.ipAddr = ipAddr;
            this.pluginPackageName = pluginPackageName;
            this.wwwAuthenticateHeader = null;
        }

        ~CameraWiFiClientConnection()
        {
            return;
        }


        public void setPassword(string password)
        {
            this.password = password;
        }

        public string getConfigurationUrl()
        {
            return protocol + ipAddr + port;
        }

        /// <summary>
        /// Reports true only when camera._listPlugins finishes with state DONE and a non-empty
        /// plugin list holding an entry whose packageName equals the one given to init; any other
        /// parsed response reports false.
        /// </summary>
        public void isPluginInstalled(Action<bool> isInstalled, Action<Exception> onErr)
        {
            var requestUrl = protocol + ipAddr + executeCommand;
            var data = new Dictionary<string, object>() {
                {"name", "camera._listPlugins"},
            };
            var jsonBody = Rest.jsonWriter.Write(data);

            sendRequest<OscListPluginResponse>(resp =>
            {
                if (resp != null && resp.state == DONE && resp.results != null && resp.results.plugins.isNullOrEmpty() == false)
                {
                    Boolean found = false;
                    // Scans the whole list without stopping early; one match is enough.
                    resp.results.plugins.ForEach(plugin => { if (plugin.packageName == pluginPackageName) { found = true; } });
                    isInstalled?.Invoke(found);
                    return;
                }
                isInstalled?.Invoke(false);
            }, onErr, requestUrl, jsonBody, "POST");
        }

        /// <summary>
        /// Starts the stopwatch once so that all retries share one 20-second budget.
        /// </summary>
        internal void isPlugginRunning(Action<bool> onResult, int retry = 0, int maxRetry = 10)
        {
            var timer = new Stopwatch();
            timer.Start();
            isPlugginRunningRecursiveCheck(onResult, retry, maxRetry, timer);
        }

        /// <summary>
        /// Polls the plugin server once per second until it answers. It gives up after maxRetry
        /// attempts or once 20000 ms have elapsed, checked only after each answer arrives, and then
        /// calls onResult(false).
        /// </summary>
        void isPlugginRunningRecursiveCheck(Action<bool> onResult, int retry, int maxRetry, Stopwatch timer)
        {
            string progressKey = "isPlugginRunningCheck";

            // Progress is retry*100/maxRetry; with the default of 10 retries, the fourth attempt
            // (retry 3) shows 30% and the label "(4/ 10)".
            ProgressScreen.showProgress(progressKey, retry * 100 / maxRetry, true, $"Connecting.. ({1 + retry}/ {maxRetry}) - Hold 'Mode' button on your camera for 2 seconds to start plugin!");

            sendIsConfiguredRestRequestToPlugin(isPluginRunning =>
            {
                if (isPluginRunning == false)
                {
                    retry++;
                    if (retry < maxRetry && timer.ElapsedMilliseconds < 20000)
                    {
                        MainThread.getInstance().execAfterXSec(1, () =>
                        {
                            isPlugginRunningRecursiveCheck(onResult, retry, maxRetry, timer);
                        });
                    }
                    else
                    {
                        ProgressScreen.showProgress(progressKey, 100, true);
                        onResult?.Invoke(isPluginRunning);
                    }
                }
                else
                {
                    ProgressScreen.showProgress(progressKey, 100, true);
                    onResult?.Invoke(isPluginRunning);
                }
            });
        }

        /// <summary>
        /// Unauthenticated probe of /api/isConfigured. Only HTTP 200 counts as running, and a
        /// transport error is logged and mapped to false, so the poller treats an unreachable
        /// server as "not yet running" and retries.
        /// </summary>
        void sendIsConfiguredRestRequestToPlugin(Action<Boolean> onResult)
        {
            var uri = protocol + ipAddr + port + apiIsConfigured;
            var client = UnityWebRequest.Get(uri);
            var worker = client.SendV2(61000);
            worker.onError = (e) =>
            {
                Log.e($"uri={uri},error={e}");
                onResult?.Invoke(false);
            };
            worker.onResult = (resp) =>
            {
                onResult?.Invoke(resp.responseCode == 200);
            };
        }

        /// <summary>
        /// Sends camera._pluginControl with action "boot" when start is true and "finish"
        /// otherwise; the parsed OscPluginResponse, including any error object, goes to the first
        /// callback.
        /// </summary>
        public void startOrStopPlugin(bool start, Action<OscPluginResponse> onPluginStarted, Action<Exception> onErr)
        {
            var uri = protocol + ipAddr + executeCommand;
            var options = new Dictionary<string, string>
            {
                { "action", start == true ? "boot" : "finish" },
            };
            var data = new Dictionary<string, object>()
            {
                {"name", "camera._pluginControl"},
                {"parameters", options},
            };
            var jsonBody = Rest.jsonWriter.Write(data);
            sendRequest(onPluginStarted, onErr, uri, jsonBody, "POST");
        }

        /// <summary>
        /// Sends camera.setOptions with a single sleepDelay option, nested as parameters.options.
        /// </summary>
        public void disableSleepMode(Action<OscPluginResponse> onPluginStarted = null, Action<Exception> onErr = null)
        {
            var uri = protocol + ipAddr + executeCommand;
            var options = new Dictionary<string, int>
            {
                { "sleepDelay", 65535 },
            };

            var p = new Dictionary<string, object>
            {
                { "options", options },
            };

            var data = new Dictionary<string, object>()
            {
                {"name", "camera.setOptions"},
                {"parameters", p},
            };
            var jsonBody = Rest.jsonWriter.Write(data);
            sendRequest(onPluginStarted, onErr, uri, jsonBody, "POST");
        }

        /// <summary>
        /// Sends camera._setPlugin for the package given to init. boot and force are sent as the
        /// JSON strings "true" and "false", not booleans.
        /// </summary>
        public void setPlugin(Action<OscPluginResponse> onPluginSet, Action<Exception> onErr)
        {
            var uri = protocol + ipAddr + executeCommand;
            var options = new Dictionary<string, string>
            {
                { "packageName", pluginPackageName },
                { "boot", "true" },
                { "force", "false" },
            };
            var data = new Dictionary<string, object>()
            {
                {"name", "camera._setPlugin"},
                {"parameters", options},
            };
            var jsonBody = Rest.jsonWriter.Write(data);
            sendRequest(onPluginSet, onErr, uri, jsonBody, "POST");
        }

        /// <summary>
        /// Builds the form once and hands it to the retrying overload, which allows 5 attempts.
        /// </summary>
        internal void configureCamera(string projectId, string slideId, string projectPw, string jsessionId, Action<bool> onConfigured, Action<Exception> onErr)
        {
            var uri = protocol + ipAddr + port + apiSettings;
            var formParams = new WWWForm();
            formParams.AddField("aaa", "aaa");
            formParams.AddField("JSESSIONID", jsessionId);
            formParams.AddField("projectPassword", projectPw);
            formParams.AddField("projectRoomId", slideId);
            formParams.AddField("projectUrl", projectId);
            formParams.AddField("zzz", "zzz");
            configureCamera(onConfigured, onErr, uri, formParams, 0, 5);
        }

        /// <summary>
        /// Retries only on failure: a success ends at once with onFinished(true), while each error
        /// waits 1.5 seconds and resends the same form. After the fifth failure the last exception
        /// goes to onErr.
        /// </summary>
        void configureCamera(Action<bool> onFinished, Action<Exception> onErr, string uri, WWWForm formParams, int retry, int maxRetry)
        {
            string progressKey = "configureCamera";

            // With maxRetry 5 the progress steps are 0, 20, 40, 60 and 80 percent, and 100 once
            // finished.
            ProgressScreen.showProgress(progressKey, retry * 100 / maxRetry, true, $"Saving.. ({1 + retry}/ {maxRetry})");

            setupCameraConfiguration(formParams, uri, isConfigured =>
            {
                ProgressScreen.showProgress(progressKey, 100, true);
                onFinished?.Invoke(isConfigured);
            }, e =>
            {
                // retry is the captured parameter, so the incremented count is what the scheduled
                // call receives.
                retry++;
                if (retry < maxRetry)
                {
                    MainThread.getInstance().execAfterXSec(1.5f, () => { configureCamera(onFinished, onErr, uri, formParams, retry, maxRetry); });
                }
                else
                {
                    ProgressScreen.showProgress(progressKey, 100, true);
                    onErr?.Invoke(e);
                }
            });
        }

        /// <summary>
        /// Posts the form to /api/settings without digest authentication. Any status other than 200
        /// becomes an exception, and transport errors go straight to onErr.
        /// </summary>
        void setupCameraConfiguration(WWWForm formParams, String uri, Action<bool> onSucc, Action<Exception> onErr)
        {
            var client = UnityWebRequest.Post(uri, formParams);
            client.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            client.SetRequestHeader("accept-charset", "UTF-8");
            var worker = client.SendV2(61000);
            worker.onError = onErr;
            worker.onResult = req =>
            {
                if (req.responseCode != 200)
                {
                    Log.e($"uri:{uri},response code={req.responseCode},err={req.error}");
                    onErr?.Invoke(new Exception($"response code={req.responseCode},err={req.error}"));
                }
                else
                {
                    onSucc?.Invoke(true);
                }
            };
        }

        /// <summary>
        /// Reads the plugin server's configuration status. A non-200 status or an empty body is
        /// reported through onErr, and only a parsed OscIsConfiguredResponse reaches the success
        /// callback.
        /// </summary>
        internal void isConfigured(Action<OscIsConfiguredResponse> isConfiguredResp, Action<Exception> onErr)
        {
            var uri = protocol + ipAddr + port + apiIsConfigured;
            var client = UnityWebRequest.Get(uri);
            // Attaches an empty JSON object as the body even though the request is a GET.
            client.setJsonBody("{}");
            var worker = client.SendV2(61000);
            worker.onError = onErr;
            worker.onResult = req =>
            {
                if (req.responseCode != 200)
                {
                    Log.e($"uri={uri},response code={req.responseCode},err={req.error}");
                    onErr?.Invoke(new Exception(req.error));
                    return;
                }
                if (req.downloadHandler != null && !string.IsNullOrEmpty(req.downloadHandler.text))
                {
                    var respJsonStr = req.downloadHandler.text;
                    var resp = IO.newDefaultJsonReader().Read<OscIsConfiguredResponse>(respJsonStr);
                    isConfiguredResp?.Invoke(resp);
                }
                else
                {
                    onErr?.Invoke(new Exception("isConfigured: empty response"));
                }
            };
        }

        /// <summary>
        /// Valid means the model string equals RICOH_THETA_V exactly and the firmware number is at
        /// least FIRMWARE_MIN. A null response reports false and request errors go to onError.
        /// </summary>
        internal void isValidForLivestream(Action<bool> valid, Action<Exception> onError)
        {
            var requestUrl = protocol + ipAddr + camInfoCommand;

            sendRequest<OscGetInfoResp>(resp =>
            {
                if (resp == null)
                {
                    valid?.Invoke(false);
                    return;
                }

                var isValid = true;
                isValid = isValid && resp.model == RICOH_THETA_V;
                var firmwareVersion = resp.firmwareVersion;
                // The first three dot-separated parts are joined and parsed; for example "3.10.1"
                // becomes "3101", which passes because 3101 >= 2200.
                var parts = firmwareVersion.Split(".");
                firmwareVersion = parts[0] + parts[1] + parts[2];
                isValid = isValid && int.Parse(firmwareVersion) >= FIRMWARE_MIN;
                valid?.Invoke(isValid);
            }, onError, requestUrl, "{}", "GET");
        }

        /// <summary>
        /// Uses a POST to /osc/state through the authenticated path. Any parsed response means the
        /// password worked; on error the cached challenge is dropped so the next attempt
        /// renegotiates.
        /// </summary>
        internal void checkPasswordOld(Action<bool> onPwChecked)
        {
            string uri = protocol + ipAddr + stateCommand;
            sendRequest<OscState>(state =>
            {
                onPwChecked?.Invoke(state != null);
            },
            e =>
            {
                wwwAuthenticateHeader = null;
                onPwChecked?.Invoke(false);
            }, uri, "{}", "POST");
        }

        /// <summary>
        /// Same check as checkPasswordOld but with a GET to /osc/info and no body.
        /// </summary>
        internal void checkPassword(Action<bool> onPwChecked)
        {
            string uri = protocol + ipAddr + camInfoCommand;
            sendRequest<OscGetInfoResp>(state =>
            {
                onPwChecked?.Invoke(state != null);
            },
            e =>
            {
                wwwAuthenticateHeader = null;
                onPwChecked?.Invoke(false);
            }, uri, null, "GET");
        }

        IEnumerator waitForAuthHeader(float timeoutInS, Action completion)
        {
            var waitTask = new WaitForSeconds(timeoutInS);
            yield return waitTask; //should be more time than needed to authenticate, even on slow network connections - we don't want to proceed before authentication was done! once authenticated we can be sure that our request can be serviced without being authenticated
            completion?.Invoke();
        }

        /// <summary>
        /// Forces the next OSC request to start a new challenge handshake.
        /// </summary>
        internal void deleteAuthHeader()
        {
            this.wwwAuthenticateHeader = null;
        }

        /// <summary>
        /// Entry point for every OSC request. Without a cached challenge it sends unauthenticated,
        /// and a transport error or a 401 both lead to generateAuthHeader with the same request so
        /// its response headers can be read. With a cached challenge it goes straight to the
        /// authenticated send.
        /// </summary>
        void sendRequest<T>(Action<T> onSucc, Action<Exception> onErr, string uri, string jsonBody, string httpMethod)
        {
            if (string.IsNullOrEmpty(wwwAuthenticateHeader))
            {
                var request = createRequest(uri, jsonBody, httpMethod);
                var worker = request.SendV2(61000);
                worker.onError = (e) =>
                {
                    Log.e("unauthorized request had an error, will try to authorize now", e);
                    generateAuthHeader(onSucc, onErr, uri, jsonBody, httpMethod, e, request);
                };
                worker.onResult = (resp) =>
                {
                    if (resp.responseCode == 401)
                    {
                        generateAuthHeader(onSucc, onErr, uri, jsonBody, httpMethod, new Exception("Failed to authenticate camera"), request);
                        return;
                    }
                    // An unauthenticated success with an empty body invokes neither callback.
                    if (resp.downloadHandler != null && !string.IsNullOrEmpty(resp.downloadHandler.text))
                    {
                        var t = Rest.jsonReader.Read<T>(resp.downloadHandler.text);
                        onSucc?.Invoke(t);
                    }
                };
            }
            else
            {
                sendRequestWithAuthHeader(uri, jsonBody, onSucc, onErr, httpMethod);
            }
        }

        /// <summary>
        /// Takes the WWW-Authenticate header from the failed request, caches it on the instance and
        /// resends with digest credentials. Without that header the original error is wrapped and
        /// passed to onErr, and nothing is resent.
        /// </summary>
        void generateAuthHeader<T>(Action<T> onSucc, Action<Exception> onErr, string uri, string jsonBody, string httpMethod, Exception e, UnityWebRequest request)
        {
            if (request == null)
            {
                Log.e("generateAuthHeader called with request being null / terminated");
            }

            var responseHeaders = request.GetResponseHeaders();
            if (responseHeaders == null)
            {
                UnityEngine.Debug.LogWarning("response headers is null!");
            }

            string wwwAuthenticateHeader = null;
            var auth = responseHeaders != null && responseHeaders.TryGetValue("WWW-Authenticate", out wwwAuthenticateHeader);
            if (auth == true)
            {
                this.wwwAuthenticateHeader = wwwAuthenticateHeader;
            }
            else
            {
                onErr?.Invoke(new Exception("WWW-Authenticate response header was missing", e));
                return;
            }

            sendRequestWithAuthHeader(uri, jsonBody, onSucc, onErr, httpMethod);
        }

        /// <summary>
        /// Builds a fresh request carrying the digest header computed from the cached challenge.
        /// Any non-empty error string on the result is reported through onErr, and the status code
        /// is included in the message.
        /// </summary>
        void sendRequestWithAuthHeader<T>(string uri, string jsonBody, Action<T> onSucc, Action<Exception> onErr, string httpMethod)
        {
            if (string.IsNullOrEmpty(wwwAuthenticateHeader))
            {
                Log.e("wwwAuthenticateHeader is null or empty! can't do authentication");
            }
            var authHeader = CameraWiFiClientConnection.getAuthHeaders(username, password, wwwAuthenticateHeader, uri, httpMethod);

            var request = createRequest(uri, jsonBody, httpMethod);
            request.SetRequestHeader("Authorization", authHeader);
            request.SetRequestHeader("AUTHORIZATION", authHeader);

            var worker = request.SendV2(61000);
            worker.onResult = (resp) =>
            {
                if (string.IsNullOrEmpty(resp.error) == false)
                {
                    Log.e("Invalid auth header, uri=" + uri);
                    onErr?.Invoke(new Exception($"sendRequestWithAuthHeader: response code={resp.responseCode},error={resp.error}"));
                    return;
                }
                // Picks up a new challenge from each successful response so the next request uses
                // the camera's latest nonce.
                updateAutheHeader(resp);
                if (resp.downloadHandler != null && !string.IsNullOrEmpty(resp.downloadHandler.text))
                {
                    var t = Rest.jsonReader.Read<T>(resp.downloadHandler.text);
                    onSucc?.Invoke(t);
                }
            };
            worker.onError = (err) =>
            {
                onErr?.Invoke(new Exception($"sendRequestWithAuthHeader: resp code: {request.responseCode}, exc={err}"));
            };
        }

        /// <summary>
        /// Replaces the cached challenge only when the response carries a WWW-Authenticate header;
        /// exceptions while reading headers are logged and swallowed, keeping the old value.
        /// </summary>
        void updateAutheHeader(UnityWebRequest resp)
        {
            try
            {
                var newAuthenticateHeader = resp.GetResponseHeader("WWW-Authenticate");
                if (newAuthenticateHeader != null)
                {
                    wwwAuthenticateHeader = newAuthenticateHeader;
                }
            }
            catch (Exception e)
            {
                Log.e(e);
            }
        }

        /// <summary>
        /// Attaches a JSON body only when one is given, so GETs with null or "" send none. A
        /// DownloadHandlerBuffer is added when missing so the response text can be read later.
        /// </summary>
        static UnityWebRequest createRequest(string uri, string jsonBody, string httpMethod)
        {
            var req = new UnityWebRequest(uri, httpMethod);
            if (jsonBody.isNullOrEmpty() == false)
            {
                req.setJsonBody(jsonBody);
            }
            if (req.downloadHandler == null)
            {
                req.downloadHandler = new DownloadHandlerBuffer();
            }
            return req;
        }

        /// <summary>
        /// Returns the MD5 digest as 32 lowercase hex characters without separators, the form
        /// digest authentication hashes over.
        /// </summary>
        private static string GetMD5(string s)
        {
            MD5 md5 = MD5.Create();
            var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(s));
            return BitConverter.ToString(bytes).Replace("-", String.Empty).ToLower();
        }

        /// <summary>
        /// Returns the SHA-1 digest as 40 lowercase hex characters.
        /// </summary>
        private static string GetSHA1(string s)
        {
            SHA1 sha1 = SHA1.Create();
            return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(d => d.ToString("x2"))).ToLower();
        }

        //compute hash of username:realm:password
        //WWW-Authenticate: Digest qop="auth",algorithm=MD5,realm="RICOH THETA
        // V",nonce="0a4f113b"
        static string getDigestAuthentication(string username, string password, string nonce, string uri, string httpMethod)
        {
            // The client nonce is 8 random bytes rendered as 16 lowercase hex characters, new for
            // every request.
            Byte[] clientNonceBytes = new byte[8];
            RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
            provider.GetBytes(clientNonceBytes);
            var cnonce = BitConverter.ToString(clientNonceBytes).Replace("-", String.Empty).ToLower();
            // The realm is fixed to the model constant instead of being read from the challenge,
            // so only the nonce comes from the camera.
            var ha1 = GetMD5(string.Format("{0}:{1}:{2}", username, RICOH_THETA_V, password));
            var ha2 = GetMD5(httpMethod + ":" + uri);
            // Standard qop=auth digest: MD5 of HA1, server nonce, the nonce count fixed at
            // 00000001, client nonce, "auth" and HA2. The same uri string, here a full URL, must
            // appear in HA2 and in the header.
            var response = GetMD5(string.Format("{0}:{1}:{2}:{3}:{4}:{5}", ha1, nonce, "00000001", cnonce, "auth", ha2));
            var auth = "Digest username=\"" + username + "\", realm=\"RICOH THETA V\", nonce=\"" + nonce + "\", uri=\"" + uri + "\", algorithm=MD5, response=\"" + response + "\", qop=\"auth\", nc=00000001, cnonce=\"" + cnonce + "\"";
            return auth;
        }

        /// <summary>
        /// Extracts the nonce from the cached challenge and builds the complete Authorization value
        /// for one request.
        /// </summary>
        static string getAuthHeaders(string username, string password, string header, string uri, string httpMethod)
        {
            return getDigestAuthentication(username, password, getNonceFromServerResponse(header), uri, httpMethod);
        }

        /// <summary>
        /// Takes the text after nonce=" up to the next quote; for a header ending in nonce="abc",
        /// realm="x" the result is "abc".
        /// </summary>
        static string getNonceFromServerResponse(string header)
        {
            var s = header.SubstringAfter("nonce=\"").Split('"').First();
            return s.ToString();
        }
    }

    [Serializable]
    public class OscWifiSettingsResponse
    {
    	public string projectUrl;
    	public string projectRoomId;
    	public string JSESSIONID;
    	public string projectPassword;
    }

    /// <summary>
    /// Parsed from /api/isConfigured by isConfigured; every field is a boolean.
    /// </summary>
    [Serializable]
    public class OscIsConfiguredResponse
    {
    	public bool isConfigured;
    	public bool projectUrl;
    	public bool roomId;
    	public bool projectPassword;
    	public bool jsession;
    }

    /// <summary>
    /// Shape of the camera._listPlugins reply, whose results.plugins list isPluginInstalled
    /// searches.
    /// </summary>
    [Serializable]
    public class OscListPluginResponse
    {
        public string name;
        public string state;
        public OscListPluginsResults results;
    }

    /// <summary>
    /// Reply to the plugin control, setPlugin and setOptions commands; error is populated by the
    /// camera when a command fails.
    /// </summary>
    [Serializable]
    public class OscPluginResponse
    {
        public string name;
        public string state;
        public OscPluginError error;
    }

    [Serializable]
    public class OscPluginError
    {
        public string code;
        public string message;
    }

    [Serializable]
    public class OscListPluginsResults
    {
        public List<OscPlugin> plugins;
    }

    [Serializable]
    public class OscPlugin
    {
        public bool boot;
        public string exitStatus;
        public bool force;
        public bool foreground;
        public string packageName;
        public string pluginName;
        public bool running;
        public string type;
        public string version;
        public bool webServer;
        public string bootOptions;
        public string message;
    }

    /// <summary>
    /// Parsed from /osc/info; isValidForLivestream reads model and firmwareVersion, and a non-null
    /// instance is what the password check treats as success.
    /// </summary>
    [Serializable]
    public class OscGetInfoResp
    {
        public List<string> api;
        public List<int> apiLevel;
        public string _bluetoothMacAddress;
        public Endpoints endpoints;
        public string firmwareVersion;
        public bool gps;
        public bool gyro;
        public string manufacturer;
        public string model;
        public string serialNumber;
        public string supportUrl;
        public int uptime;
        public string _wlanMacAddress;
    }
