// Stand-in for ExifLib's ExifReader and ExifTags (the project ships ExifLib's IFD enum): a small EXIF parser that reads
// the APP1 segment of a JPEG file and the tags DateTimeOriginal (EXIF IFD) and GPSImgDirection (GPS IFD).
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace ExifLib
{
    // The low 16 bits are the EXIF tag id; 0x10000 marks a tag of the GPS IFD, 0x20000 one of the EXIF IFD.
    public enum ExifTags
    {
        DateTimeOriginal = 0x29003,
        GPSImgDirection = 0x10011
    }

    public class ExifReader : IDisposable
    {
        readonly byte[] tiff;
        readonly bool littleEndian;
        readonly int exifIfd = -1, gpsIfd = -1;

        public ExifReader(string fileName) {
            using (var s = File.OpenRead(fileName)) tiff = findExifSegment(s);
            if (tiff == null) throw new Exception("Unable to locate EXIF content");
            littleEndian = tiff[0] == 'I';
            int ifd0 = (int)u32(4);
            int n = u16(ifd0);
            for (int i = 0; i < n; i++) {
                int e = ifd0 + 2 + i * 12, tag = u16(e);
                if (tag == 0x8769) exifIfd = (int)u32(e + 8);
                if (tag == 0x8825) gpsIfd = (int)u32(e + 8);
            }
        }

        static byte[] findExifSegment(Stream s) {
            var r = new BinaryReader(s);
            if (r.ReadByte() != 0xFF || r.ReadByte() != 0xD8) throw new Exception("File is not a valid JPEG");
            while (s.Position + 4 <= s.Length) {
                if (r.ReadByte() != 0xFF) return null;
                int marker = r.ReadByte();
                if (marker == 0xDA || marker == 0xD9) return null;
                int len = r.ReadByte() << 8 | r.ReadByte();
                var body = r.ReadBytes(len - 2);
                if (marker == 0xE1 && body.Length > 14 && Encoding.ASCII.GetString(body, 0, 4) == "Exif") {
                    var t = new byte[body.Length - 6];
                    Array.Copy(body, 6, t, 0, t.Length);
                    return t;
                }
            }
            return null;
        }

        int u16(int o) { return littleEndian ? tiff[o] | tiff[o + 1] << 8 : tiff[o] << 8 | tiff[o + 1]; }
        uint u32(int o) { return littleEndian ? (uint)(u16(o) | u16(o + 2) << 16) : (uint)(u16(o) << 16 | u16(o + 2)); }

        // Returns false when the tag is missing; value is then default(T).
        public bool GetTagValue<T>(ExifTags tag, out T result) {
            result = default(T);
            int ifd = ((int)tag & 0x10000) != 0 ? gpsIfd : exifIfd, id = (int)tag & 0xFFFF;
            if (ifd < 0) return false;
            int n = u16(ifd);
            for (int i = 0; i < n; i++) {
                int e = ifd + 2 + i * 12;
                if (u16(e) != id) continue;
                int type = u16(e + 2), count = (int)u32(e + 4);
                object value;
                if (type == 2) {
                    int at = count <= 4 ? e + 8 : (int)u32(e + 8);
                    string text = Encoding.ASCII.GetString(tiff, at, count).TrimEnd('\0', ' ');
                    if (typeof(T) == typeof(DateTime))
                        value = DateTime.ParseExact(text, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture);
                    else value = text;
                } else if (type == 5 || type == 10) {
                    int at = (int)u32(e + 8);
                    double num = type == 5 ? u32(at) : (int)u32(at), den = type == 5 ? u32(at + 4) : (int)u32(at + 4);
                    value = den == 0 ? 0.0 : num / den;
                } else if (type == 3) value = u16(e + 8);
                else value = u32(e + 8);
                result = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            return false;
        }

        public void Dispose() { }
    }
}
