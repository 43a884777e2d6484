// Stand-in for Unity's legacy UnityEngine.WWW (a CustomYieldInstruction), built on the UnityWebRequest stand-in.
// file:// URLs (and plain rooted paths) are read at once, so isDone is already true after the constructor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;
        readonly byte[] fileBytes;
        readonly string fileError;
        readonly bool isFile;

        public string url { get; private set; }

        public WWW(string url) : this(url, (byte[])null, null) { }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
            this.url = url;
            string path = localPath(url);
            if (path != null) {
                isFile = true;
                if (File.Exists(path)) fileBytes = File.ReadAllBytes(path);
                else fileError = "Couldn't open file " + path;
                return;
            }
            var upload = postData == null ? null : new UploadHandlerRaw(postData) { contentType = "application/x-www-form-urlencoded" };
            request = new UnityWebRequest(url, postData == null ? UnityWebRequest.kHttpVerbGET : UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
            if (headers != null) foreach (var h in headers) request.SetRequestHeader(h.Key, h.Value);
            request.SendWebRequest();
        }

        static string localPath(string url) {
            if (url == null) return null;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return new Uri(url).LocalPath;
            return !url.Contains("://") && Path.IsPathRooted(url) ? url : null;
        }

        public override bool keepWaiting { get { return !isDone; } }
        public bool isDone { get { return isFile || request.isDone; } }
        public float progress { get { return isFile ? 1f : request.downloadProgress; } }
        public float uploadProgress { get { return isFile ? 1f : request.uploadProgress; } }

        public string error {
            get {
                if (isFile) return fileError;
                if (!request.isDone) return null;
                if (request.isNetworkError) return request.error;
                return request.isHttpError ? request.responseCode + " " + request.reasonPhrase : null;
            }
        }

        public byte[] bytes {
            get {
                if (isFile) return fileBytes ?? new byte[0];
                return request.isDone ? request.downloadHandler.data : new byte[0];
            }
        }

        public string text {
            get {
                var b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        public Dictionary<string, string> responseHeaders {
            get { return (isFile ? null : request.GetResponseHeaders()) ?? new Dictionary<string, string>(); }
        }

        public Texture2D texture {
            get {
                var tex = new Texture2D(2, 2);
                if (isDone && bytes.Length > 0) tex.LoadImage(bytes);
                return tex;
            }
        }

        public AudioClip GetAudioClip(bool threeD, bool stream) { return isDone && error == null ? makeAudioClip(url, bytes) : null; }

        public void Dispose() { request?.Dispose(); }

        public static string EscapeURL(string s) { return UnityWebRequest.EscapeURL(s); }
        public static string UnEscapeURL(string s) { return UnityWebRequest.UnEscapeURL(s); }

        // PCM WAV (8/16-bit) is decoded; other formats (no decoder here) give one second of silence so that playback logic runs.
        internal static AudioClip makeAudioClip(string url, byte[] data) {
            if (data == null || data.Length == 0) return null;
            string name = Path.GetFileNameWithoutExtension(url ?? "clip");
            float[] samples = null;
            int channels = 1, rate = 44100;
            if (data.Length > 44 && Encoding.ASCII.GetString(data, 0, 4) == "RIFF" && Encoding.ASCII.GetString(data, 8, 4) == "WAVE") {
                int bits = 16;
                for (int pos = 12; pos + 8 <= data.Length;) {
                    string id = Encoding.ASCII.GetString(data, pos, 4);
                    int size = BitConverter.ToInt32(data, pos + 4), body = pos + 8;
                    if (id == "fmt ") { channels = BitConverter.ToInt16(data, body + 2); rate = BitConverter.ToInt32(data, body + 4); bits = BitConverter.ToInt16(data, body + 14); }
                    if (id == "data" && (bits == 16 || bits == 8)) {
                        size = Math.Min(size, data.Length - body);
                        samples = new float[size / (bits / 8)];
                        for (int i = 0; i < samples.Length; i++)
                            samples[i] = bits == 16 ? BitConverter.ToInt16(data, body + i * 2) / 32768f : (data[body + i] - 128) / 128f;
                        break;
                    }
                    pos = body + size + (size & 1);
                }
            }
            if (samples == null) samples = new float[rate];
            var clip = AudioClip.Create(name, Math.Max(1, samples.Length / Math.Max(1, channels)), Math.Max(1, channels), rate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
