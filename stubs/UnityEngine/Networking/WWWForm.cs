// Stand-in for Unity's UnityEngine.WWWForm: fields as application/x-www-form-urlencoded, or multipart/form-data once binary data is added.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> names = new List<string>(), fileNames = new List<string>(), types = new List<string>();
        readonly List<byte[]> values = new List<byte[]>();
        readonly string boundary = "----UnityFormBoundary" + System.Guid.NewGuid().ToString("N").Substring(0, 16);
        bool multipart;

        public void AddField(string fieldName, string value) {
            names.Add(fieldName); values.Add(Encoding.UTF8.GetBytes(value ?? "")); fileNames.Add(null); types.Add("text/plain; charset=\"utf-8\"");
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) {
            multipart = true;
            names.Add(fieldName); values.Add(contents ?? new byte[0]); fileNames.Add(fileName ?? "file.dat");
            types.Add(mimeType ?? "application/octet-stream");
        }

        public Dictionary<string, string> headers {
            get {
                return new Dictionary<string, string> {
                    { "Content-Type", multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded" }
                };
            }
        }

        public byte[] data {
            get {
                var o = new MemoryStream();
                for (int i = 0; i < names.Count; i++) {
                    if (multipart) {
                        var head = "--" + boundary + "\r\nContent-Type: " + types[i] + "\r\nContent-disposition: form-data; name=\"" + names[i] + "\""
                            + (fileNames[i] != null ? "; filename=\"" + fileNames[i] + "\"" : "") + "\r\n\r\n";
                        write(o, head); o.Write(values[i], 0, values[i].Length); write(o, "\r\n");
                    } else {
                        if (i > 0) write(o, "&");
                        write(o, WWW.EscapeURL(names[i]) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(values[i])));
                    }
                }
                if (multipart) write(o, "--" + boundary + "--\r\n");
                return o.ToArray();
            }
        }

        static void write(MemoryStream o, string s) { var b = Encoding.UTF8.GetBytes(s); o.Write(b, 0, b.Length); }
    }
}
