using System;
using System.Collections;
using System.IO;
using Boxit2.Requests;
using Boxit2.Responses;
using UnityEngine;
using UnityEngine.Networking;


namespace Boxit2
{


    public class BoxitRequest
    {
        /// <summary>
        /// Shared by all instances; it cycles from 1 to 1000, so requests created within the same
        /// tenth of a millisecond get different ids.
        /// </summary>
        private static int _requestCounter = 0;
        private long _requestId;
        private WWW _www;

        public BoxitRequest(Action<BoxitRequest> removeRequest) {
            _requestCounter = (_requestCounter > 999)? 1 : (_requestCounter + 1);
            // The id is a 14-digit month-to-ten-thousandths time stamp followed by the counter
            // padded to four digits. Example: 5 March 14:07:09.1234 with counter 7 gives
            // "030514070912340007", which parses to 30514070912340007. The largest possible value,
            // 123123595999991000, still fits in a long.
            _requestId = System.Convert.ToInt64(System.DateTime.Now.ToString("MMddHHmmssffff") + _requestCounter.ToString("0000"));
            _removeRequest = removeRequest;
        }

        public long RequestId {
            get{ return _requestId; }
        }

        /// <summary>
        /// Called by the client's RemoveRequest; afterwards RequestId reads 0, and any later
        /// callback that uses _requestId reports 0.
        /// </summary>
        public void Dispose()
        {
            _requestId = 0;
            if (_www != null)
            {
                _www.Dispose();
            }
        }

        private Action<BoxitRequest> _removeRequest;

        public IEnumerator Post<T>(string url, ParameterCollection parameters, string jsonData, Action<long, T> success, Action<long, string> failure, 
        Action<string> log, Action<BoxitRequest> removeRequest)
        {
            _removeRequest = removeRequest;

            // A null collection fails with id -1 before any request is made.
            if (parameters == null)
            {
                failure(-1, "Failed to Post <" + typeof(T) + ">. url: " + url + ". No parameters supplied");
                yield break;
            }
            log("Posting <" + typeof(T) + ">. url: " + url);
            // A non-empty body is sent as UTF-8 with the collection's headers. An empty one sends
            // parameters.ToForm() as a form post without those headers, which is how GetToken's
            // fields travel.
            if (!string.IsNullOrEmpty(jsonData))
            {
                    System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                _www = new WWW(url, encoding.GetBytes(jsonData), parameters.headers);
            }
            else
            {
                WWWForm form = parameters.ToForm();
                _www = new WWW(url, form);
            }

            while (!_www.isDone)
            {
                yield return null;
            }
            // The failure text joins the error with the response body, so the service's error JSON
            // reaches the caller; Sync's path/not_found check depends on this.
            if (!string.IsNullOrEmpty(_www.error))
            {
                _ErrorAndStop(_www.error + " -- " + _www.text, failure);
                yield break;
            }
            log("Post <" + typeof(T) + "> return information: " + _www.text);
            if (!string.IsNullOrEmpty(_www.text))
            {
                // JsonUtility cannot map a key containing a dot to a field, so every ".tag" in the
                // reply is renamed to "tag" to fill a field of that name in T. An empty body calls
                // success with default(T), which is null for class types.
                var data = (T)JsonUtility.FromJson<T>(_www.text.Replace(".tag", "tag"));
                success(_requestId, data);
            }
            else
            {
                success(_requestId, default(T));
            }
            // Reached only on success; the error branches release the request through
            // _ErrorAndStop.
            _removeRequest(this);
        }

        /// <summary>
        /// Post the specified url and parameters using UnityWebRequest.
        /// </summary>
        /// <param name="url">URL.</param>
        /// <param name="parameters">Parameters.</param>
        /// <param name="jsonData">Json data.</param>
        /// <param name="success">Success.</param>
        /// <param name="failure">Failure.</param>
        /// <param name="log">Log.</param>
        /// <param name="removeRequest">Remove request.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public IEnumerator PostV2<T>(string url, ParameterCollection parameters, string jsonData, Action<long, T> success, Action<long, string> failure, 
        Action<string> log, Action<BoxitRequest> removeRequest)
        {
            _removeRequest = removeRequest;

            if (parameters == null)
            {
                failure(-1, "Failed to Post <" + typeof(T) + ">. url: " + url + ". No parameters supplied");
                yield break;
            }
            
            // Headers from the collection are copied onto a UnityWebRequest, and the using block
            // disposes it once the outcome has been handled.
            using(var www = new UnityWebRequest(url, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(jsonData ?? "null"))))
            {
                if (parameters.headers != null && parameters.headers.Count > 0)
                {
                    foreach (var key in parameters.headers.Keys)
                    {
                        www.SetRequestHeader(key, parameters.headers[key]);
                    }
                }

                // The coroutine yields on the send operation until the response is complete.
                yield return www.Send();

                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.LogError(www.error);
                    failure(_requestId, www.error + " -- " + www.downloadHandler.text);
                }
                else
                {
                    if (!string.IsNullOrEmpty(www.downloadHandler.text))
                    {
                        try{
                            var data = (T)JsonUtility.FromJson<T>(www.downloadHandler.text.Replace(".tag", "tag"));
                            success(_requestId, data);
                        }
                        catch(Exception){
                            Debug.LogException(new Exception("failed parsing to json! "+www.downloadHandler.text));
                            failure(_requestId, "failed parsing to json! " + www.downloadHandler.text);
                        }
                    }
                    else
                    {
                        success(_requestId, default(T));
                    }

                }
                // Runs for every outcome after the send, before the web request is disposed.
                _removeRequest(this);
            }
        }

        /// <summary>
        /// Call this method by a coroutine, may take minutes to finish.
        /// </summary>
        /// <returns>Nothing</returns>
        /// <param name="url">URL.</param>
        /// <param name="remotePath">Remote path.</param>
        /// <param name="localPath">Local path.</param>
        /// <param name="progress">Progress of downloading.</param>
        /// <param name="warning">Raised when the file already exists locally and overwrite is set to false.</param>
        public IEnumerator DownloadFile(string url, string remotePath, string localPath, bool overwriteLocal, Action<long, string> success, Action<long,float> progress, 
            Action<long, string> warning, Action<long, string> failure, Action<string> log, Action<BoxitRequest> removeRequest)
        {
            _removeRequest = removeRequest;
            // An existing file with overwriteLocal false ends with the warning callback and no
            // network request.
            if (File.Exists(localPath) && !overwriteLocal)
            {
                _WarnAndStop("File already exists locally at [" + localPath + "] and overwrite is set to false. No download performed.", warning);
                yield break;
            }
            log("Downloading. url: " + url);
            _www = new WWW(url);
            // Progress reports 0, then the WWW's fraction each frame, then 1 when done. -1 follows
            // any failure after the send and also a finished download, so -1 marks the end rather
            // than only an error.
            progress(_requestId, 0f);
            while (!_www.isDone)
            {
                progress(_requestId, _www.progress);
                yield return null;
            }
            progress(_requestId, 1f);
            if (!string.IsNullOrEmpty(_www.error))
            {
                progress(_requestId, -1f);
                _ErrorAndStop(_www.error, failure);
                yield break;
            }

            log("Download return information: [" + _www.text + "]");

            if (_www.bytes != null)
            {
                FileStream fs = null;
                bool skip = false;
                // The parent directory is created first; Directory.CreateDirectory does nothing if
                // it already exists.
                var dir = new FileInfo(localPath).Directory.FullName;
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception e)
                {
                    skip = true;
                    progress(_requestId, -1f);
                    _ErrorAndStop("Failed to create directory [" + dir + "]. Error: " + e.Message, failure);
                    yield break;
                }
                if (!skip)
                {
                    try
                    {
                        // FileMode.Create truncates an existing file, so the download fully
                        // replaces it.
                        fs = new FileStream(localPath, FileMode.Create, FileAccess.Write);
                        fs.Write(_www.bytes, 0, _www.bytes.Length);
                        fs.Close();
                        fs.Dispose();
                        success(_requestId, localPath);
                    }
                    catch (Exception e)
                    {
                        if (fs != null)
                        {
                            fs.Close();
                            fs.Dispose();
                        }
                        progress(_requestId, -1f);
                        _ErrorAndStop("Failed to download file [" + remotePath + "] to local path [" + localPath + "]. Error: " + e.Message, failure);
                        yield break;
                    }
                }
            }
            else
            {
                // With no bytes, success receives this message in place of a local path.
                success(_requestId, "File data was empty.");
            }
            log("File downloaded to " + localPath);
            // Release happens after success and before the final -1 progress call.
            _removeRequest(this);
            progress(_requestId, -1f);

        }

        public IEnumerator DownloadThumbnail(string url, string remotePath, int width, int height, 
            Action<long, Texture2D> success, Action<long, float> progress, Action<long, string> failure, Action<string> log, 
            Action<BoxitRequest> removeRequest)
        {
            _removeRequest = removeRequest;
            log("Downloading thumbnail. url: " + url);
            _www = new WWW(url);
            progress(_requestId, 0f);
            while (!_www.isDone)
            {
                progress(_requestId, _www.progress);
                yield return null;
            }
            progress(_requestId, 1f);
            if (!string.IsNullOrEmpty(_www.error))
            {
                _ErrorAndStop(_www.error, failure);
                yield break;
            }

            log("Download return information: [" + _www.text + "]");

            if (_www.bytes !=null)
            {
                // The given size is only a starting point; LoadImage replaces the texture's
                // contents and size with the decoded image.
                Texture2D tx = new Texture2D(width, height);
                tx.LoadImage(_www.bytes);
                success(_requestId, tx);
            }
            else
            {
                success(_requestId, null);
            }
            _removeRequest(this);
            progress(_requestId, -1f);
        }



        public IEnumerator UploadFile(string url, ParameterCollection parameters, string localPath, string remotePath, 
        Action<long, Metadata> success, Action<long, float> progress, Action<long, string> failure, Action<string> log, 
        Action<BoxitRequest> removeRequest)
        {
            _removeRequest = removeRequest;
            log("Uploading. url: " + url);
            // localPath is resolved under Application.persistentDataPath; Path.Combine returns
            // localPath unchanged when it is already rooted.
            localPath = Path.Combine(Application.persistentDataPath, localPath);
            var file = new FileInfo(localPath);
            // The whole file is read into memory and closed before the upload starts; its bytes
            // become the body, sent with the client's headers.
            byte[] data;
            try
            {
                var fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read);
                var br = new BinaryReader(fs);
                long numBytes = file.Length;
                data = br.ReadBytes((int)numBytes);
                br.Close();
                fs.Close();
                fs.Dispose();
            }
            catch (Exception e)
            {
                _ErrorAndStop("Failed to read local file [" + localPath + "]. Error: " + e.Message, failure);
                yield break;
            }
            _www = new WWW(url, data, parameters.headers);
            progress(_requestId, 0f);
            while (!_www.isDone)
            {
                // uploadProgress is reported instead of progress, so the fraction follows the
                // bytes sent.
                progress(_requestId, _www.uploadProgress);
                yield return null;
            }
            progress(_requestId, 1f);
            if (!string.IsNullOrEmpty(_www.error))
            {
                progress(_requestId, -1f);
                _ErrorAndStop(_www.error, failure);
                yield break;
            }
            log("Upload return information: [" + _www.text + "]");
            if (!string.IsNullOrEmpty(_www.text))
            {
                // The reply is the uploaded file's metadata, parsed with the same ".tag" rewrite
                // as in Post.
                var data2 = (Metadata)JsonUtility.FromJson<Metadata>(_www.text.Replace(".tag", "tag"));
                success(_requestId, data2);
            }
            else
            {
                success(_requestId, null);
            }
            _removeRequest(this);
            progress(_requestId, -1f);
        }

        /// <summary>
        /// Errors the and stop.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="failure">Failure.</param>
        private void _ErrorAndStop(string message, Action<long, string> failure)
        {
            // Reports first, then releases. Every caller yields break right after, because the
            // request has been disposed.
            failure(_requestId, message);
            _removeRequest(this);
        }

        private void _WarnAndStop(string message, Action<long, string> warning)
        {
            // Works like _ErrorAndStop but goes through the warning callback; DownloadFile uses it
            // when it declines to overwrite.
            warning(_requestId, message);
            _removeRequest(this);
        }
    }
}
