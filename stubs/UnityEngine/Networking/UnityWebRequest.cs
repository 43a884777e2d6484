// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest over real HTTP (System.Net.Http), sent through the host map
// (HostMap: only to this machine); file:// URLs read the local file.
// Cookies that servers set are kept for later requests to the same server and sent back, as Unity's own cookie cache does.
// The request runs on a background task; its results become visible when isDone turns true (polled by coroutines and loops).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE";

        static CookieContainer cookies = new CookieContainer();
        static readonly HttpClient http = new HttpClient(new SocketsHttpHandler {
            AllowAutoRedirect = false, UseCookies = false, AutomaticDecompression = DecompressionMethods.All,
            PooledConnectionLifetime = TimeSpan.FromMinutes(2), Proxy = new CurrentProxy()
        }) { Timeout = Timeout.InfiniteTimeSpan };

        // The proxy the process has now (HttpClient.DefaultProxy), asked at each request, as Unity uses the proxy set at run time.
        sealed class CurrentProxy : IWebProxy
        {
            public ICredentials Credentials { get { return HttpClient.DefaultProxy.Credentials; } set { } }
            public Uri GetProxy(Uri destination) { return HttpClient.DefaultProxy.GetProxy(destination); }
            public bool IsBypassed(Uri host) { return HttpClient.DefaultProxy.IsBypassed(host); }
        }

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation operation;
        volatile bool done, aborted;
        long received, contentLength = -1, sentBytes;
        internal string reasonPhrase;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public bool useHttpContinue { get; set; } = true;
        public bool chunkedTransfer { get; set; }
        public int redirectLimit { get; set; } = 32;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return responseCode >= 400; } }
        public bool isDone { get { return done; } }
        public ulong downloadedBytes { get { return (ulong)Interlocked.Read(ref received); } }

        public float downloadProgress {
            get {
                if (done) return 1f;
                long len = Interlocked.Read(ref contentLength);
                return len > 0 ? Math.Min(1f, Interlocked.Read(ref received) / (float)len) : 0f;
            }
        }

        public float uploadProgress {
            get {
                if (done || uploadHandler == null || uploadHandler.data == null || uploadHandler.data.Length == 0) return done ? 1f : 0f;
                return Math.Min(1f, Interlocked.Read(ref sentBytes) / (float)uploadHandler.data.Length);
            }
        }

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }

        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }

        public static UnityWebRequest Put(string uri, byte[] bodyData) {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Put(string uri, string bodyData) {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        }

        // As in Unity 2017/2018: the string is URL-escaped and sent as a form body.
        public static UnityWebRequest Post(string uri, string postData) {
            var body = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(EscapeURL(postData));
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(body));
            r.uploadHandler.contentType = "application/x-www-form-urlencoded";
            return r;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData) {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            return r;
        }

        public static string EscapeURL(string s) { return s == null ? null : System.Web.HttpUtility.UrlEncode(s, Encoding.UTF8); }
        public static string UnEscapeURL(string s) { return s == null ? null : System.Web.HttpUtility.UrlDecode(s, Encoding.UTF8); }

        public static void ClearCookieCache() { cookies = new CookieContainer(); }

        public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }

        public string GetRequestHeader(string name) {
            string v;
            return requestHeaders.TryGetValue(name, out v) ? v : null;
        }

        public string GetResponseHeader(string name) {
            string v;
            var h = responseHeaders;
            return h != null && h.TryGetValue(name, out v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders() { return responseHeaders; }

        public AsyncOperation Send() { return SendWebRequest(); }

        public UnityWebRequestAsyncOperation SendWebRequest() {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its fields cannot be altered");
            operation = new UnityWebRequestAsyncOperation(this);
            if (aborted) finish(0, "Request aborted", true);
            else Task.Run(run);
            return operation;
        }

        public void Abort() {
            if (done) return;
            aborted = true;
            cancel.Cancel();
        }

        public void Dispose() {
            Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        void finish(long code, string err, bool networkError) {
            if (done) return;
            responseCode = code; error = err; isNetworkError = networkError;
            done = true;
            operation.setDone();
        }

        async Task run() {
            string u = url ?? "";
            if (!u.Contains("://")) u = "http://" + u;
            try {
                if (u.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) { runFile(new Uri(u).LocalPath); return; }
                if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                var target = HostMap.Route(new Uri(u));
                if (target == null) { finish(0, "Cannot resolve destination host", true); return; }
                string verb = method ?? kHttpVerbGET;
                byte[] body = uploadHandler?.data;
                HttpResponseMessage resp = null;
                for (int redirects = 0; ; redirects++) {
                    resp?.Dispose();
                    resp = await http.SendAsync(buildMessage(target, verb, body), HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                    int status = (int)resp.StatusCode;
                    if (resp.Headers.TryGetValues("Set-Cookie", out var setCookies)) foreach (var sc in setCookies) try { cookies.SetCookies(target, sc); } catch (CookieException) { }
                    var location = resp.Headers.Location;
                    if (status < 300 || status > 308 || status == 304 || location == null || redirects >= redirectLimit) break;
                    target = HostMap.Route(location.IsAbsoluteUri ? location : new Uri(target, location));
                    if (target == null) { finish(0, "Cannot resolve destination host", true); return; }
                    if (status == 303 || (status <= 302 && verb == kHttpVerbPOST)) { verb = verb == kHttpVerbHEAD ? verb : kHttpVerbGET; body = null; }
                }
                using (resp) {
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in resp.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    foreach (var h in resp.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                    responseHeaders = headers;
                    reasonPhrase = resp.ReasonPhrase;
                    Interlocked.Exchange(ref contentLength, resp.Content.Headers.ContentLength ?? -1);
                    using (var stream = await resp.Content.ReadAsStreamAsync(cancel.Token)) {
                        var buffer = new byte[81920];
                        int n;
                        while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0) {
                            downloadHandler?.receive(buffer, n);
                            Interlocked.Add(ref received, n);
                        }
                    }
                    downloadHandler?.complete();
                    long code = (long)resp.StatusCode;
                    finish(code, code >= 400 ? "HTTP/" + resp.Version.ToString(2) + " " + code + " " + resp.ReasonPhrase : null, false);
                }
            }
            catch (Exception e) {
                finish(0, describe(e), true);
            }
        }

        void runFile(string path) {
            if (!File.Exists(path)) { finish(0, "Cannot connect to destination host", true); return; }
            var bytes = File.ReadAllBytes(path);
            Interlocked.Exchange(ref contentLength, bytes.Length);
            downloadHandler?.receive(bytes, bytes.Length);
            Interlocked.Exchange(ref received, bytes.Length);
            downloadHandler?.complete();
            responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            finish(200, null, false);
        }

        HttpRequestMessage buildMessage(Uri target, string verb, byte[] body) {
            var msg = new HttpRequestMessage(new HttpMethod(verb), target);
            msg.Headers.TryAddWithoutValidation("User-Agent", "UnityPlayer/2018.4 (UnityWebRequest/1.0)");
            if (body != null) {
                msg.Content = new UploadContent(body, this);
                msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler?.contentType ?? "application/octet-stream");
                msg.Headers.ExpectContinue = useHttpContinue;
                if (chunkedTransfer) msg.Headers.TransferEncodingChunked = true;
            }
            var kept = cookies.GetCookieHeader(target);
            if (kept.Length > 0) msg.Headers.TryAddWithoutValidation("Cookie", requestHeaders.TryGetValue("Cookie", out var own) ? kept + "; " + own : kept);
            foreach (var h in requestHeaders) {
                if (h.Key.Equals("Cookie", StringComparison.OrdinalIgnoreCase) && kept.Length > 0) continue;
                if (msg.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) {
                    msg.Content.Headers.Remove(h.Key);
                    msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                } else if (!h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) {
                    msg.Headers.Remove(h.Key);
                    msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            return msg;
        }

        string describe(Exception e) {
            if (aborted) return "Request aborted";
            if (e is OperationCanceledException) return "Request timeout";
            for (var x = e; x != null; x = x.InnerException) {
                var s = x as SocketException;
                if (s != null && (s.SocketErrorCode == SocketError.HostNotFound || s.SocketErrorCode == SocketError.NoData || s.SocketErrorCode == SocketError.TryAgain))
                    return "Cannot resolve destination host";
                if (s != null) return "Cannot connect to destination host";
                if (x is System.Security.Authentication.AuthenticationException) return "Unable to complete SSL connection";
            }
            return e is HttpRequestException ? "Cannot connect to destination host" : "Unknown Error: " + e.Message;
        }

        // Body content that counts the bytes sent, for uploadProgress.
        sealed class UploadContent : HttpContent
        {
            readonly byte[] data;
            readonly UnityWebRequest owner;
            public UploadContent(byte[] data, UnityWebRequest owner) { this.data = data; this.owner = owner; }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context) {
                Interlocked.Exchange(ref owner.sentBytes, 0);
                for (int pos = 0; pos < data.Length; pos += 65536) {
                    int n = Math.Min(65536, data.Length - pos);
                    await stream.WriteAsync(data, pos, n, owner.cancel.Token);
                    Interlocked.Add(ref owner.sentBytes, n);
                }
            }

            protected override bool TryComputeLength(out long length) { length = data.Length; return !owner.chunkedTransfer; }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; private set; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public override bool isDone { get { return webRequest.isDone; } }
        public override float progress { get { return webRequest.downloadProgress; } }
    }

    public class DownloadHandler : IDisposable
    {
        readonly MemoryStream buffer = new MemoryStream();
        volatile bool completed;

        public bool isDone { get { return completed; } }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }

        protected virtual byte[] GetData() { lock (buffer) return buffer.ToArray(); }

        protected virtual string GetText() {
            var bytes = GetData();
            if (bytes == null) return "";
            int skip = bytes.Length >= 3 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(bytes, skip, bytes.Length - skip);
        }

        protected virtual bool ReceiveData(byte[] data, int dataLength) { lock (buffer) buffer.Write(data, 0, dataLength); return true; }
        protected virtual void CompleteContent() { }

        internal void receive(byte[] data, int length) { ReceiveData(data, length); }
        internal void complete() { CompleteContent(); completed = true; }

        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }
    }

    // Decoding happens in AudioClip's stand-in; the clip is made from the downloaded bytes on first request.
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string url;
        readonly AudioType type;
        AudioClip clip;

        public DownloadHandlerAudioClip(string url, AudioType audioType) { this.url = url; type = audioType; }

        public AudioClip audioClip {
            get {
                if (clip == null && isDone) clip = WWW.makeAudioClip(url, data);
                return clip;
            }
        }

        public static AudioClip GetContent(UnityWebRequest www) {
            var h = www.downloadHandler as DownloadHandlerAudioClip;
            return h == null ? null : h.audioClip;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
        }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] body;
        public byte[] data { get { return body; } }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { body = data; }
    }
}
