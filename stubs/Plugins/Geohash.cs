// Stand-in for sharonjl's C# Geohash utility (sharonjl.utils.Geohash): encoding and adjacent cells.
using System;

namespace sharonjl.utils
{
    public static class Geohash
    {
        public enum Direction { Top = 0, Right = 1, Bottom = 2, Left = 3 }

        const string Base32 = "0123456789bcdefghjkmnpqrstuvwxyz";

        public static string Encode(double latitude, double longitude, int precision = 12) {
            double[] lat = { -90, 90 }, lng = { -180, 180 };
            var hash = new char[precision];
            bool even = true;
            int bit = 0, ch = 0, n = 0;
            while (n < precision) {
                var range = even ? lng : lat;
                double value = even ? longitude : latitude, mid = (range[0] + range[1]) / 2;
                ch <<= 1;
                if (value >= mid) { ch |= 1; range[0] = mid; } else range[1] = mid;
                even = !even;
                if (++bit == 5) { hash[n++] = Base32[ch]; bit = 0; ch = 0; }
            }
            return new string(hash);
        }

        // The cell of the same size next to the given one (longitude wraps around, latitude is clamped at the poles).
        public static string CalculateAdjacent(string hash, Direction direction) {
            double[] lat = { -90, 90 }, lng = { -180, 180 };
            bool even = true;
            foreach (char c in hash.ToLowerInvariant()) {
                int cd = Base32.IndexOf(c);
                if (cd < 0) throw new ArgumentException("Invalid geohash " + hash);
                for (int mask = 16; mask > 0; mask >>= 1) {
                    var range = even ? lng : lat;
                    double mid = (range[0] + range[1]) / 2;
                    if ((cd & mask) != 0) range[0] = mid; else range[1] = mid;
                    even = !even;
                }
            }
            double cLat = (lat[0] + lat[1]) / 2, cLng = (lng[0] + lng[1]) / 2;
            double hLat = lat[1] - lat[0], wLng = lng[1] - lng[0];
            if (direction == Direction.Top) cLat += hLat;
            if (direction == Direction.Bottom) cLat -= hLat;
            if (direction == Direction.Right) cLng += wLng;
            if (direction == Direction.Left) cLng -= wLng;
            if (cLng > 180) cLng -= 360;
            if (cLng < -180) cLng += 360;
            cLat = Math.Max(-90 + hLat / 2, Math.Min(90 - hLat / 2, cLat));
            return Encode(cLat, cLng, hash.Length);
        }
    }
}
