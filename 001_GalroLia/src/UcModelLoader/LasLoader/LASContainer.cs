/*
 * Parses laser-scan point cloud files held entirely in a byte array. LASFile is the entry point:
 * its constructor reads the version and format bytes, has a LASLoader parse the header through
 * LASHeader, and builds a LASDecoder from that header. Callers then call open to reset the read
 * cursor and call readData repeatedly, taking each batch of raw records from the loader's buffer
 * and count until hasMoreData turns false. LASDecoder turns one record into a dictionary of fields
 * using a reader chosen by format id, and the static helpers at the end do the byte-level reads
 * for the header and format parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UcModelLoader.LasLoader
{
    /// <summary>
    /// Groups the header, loader, file, decoder types and the shared static read helpers under one
    /// outer class.
    /// </summary>
    class LASContainer
    {
        public class LASHeader
        {
            public uint pointsOffset;
            public byte pointsFormatId;
            public ushort pointsStructSize;
            public uint pointsCount;
            public double[] scale;
            public double[] offset;
            public double[] maxs;
            public double[] mins;

            /// <summary>
            /// Reads every field from fixed byte positions in the buffer, so the buffer must start
            /// at the beginning of the file and reach past those positions.
            /// </summary>
            public static LASHeader parseLASHeader(byte[] arrayBuffer)
            {
                LASHeader header = new LASHeader();
                header.pointsOffset = Convert.ToUInt32(readAsElement(arrayBuffer, typeof(uint), 96));
                header.pointsFormatId = Convert.ToByte(readAsElement(arrayBuffer, typeof(byte), 104));
                header.pointsStructSize = Convert.ToUInt16(readAsElement(arrayBuffer, typeof(ushort), 105));
                header.pointsCount = Convert.ToUInt32(readAsElement(arrayBuffer, typeof(uint), 107));
                // Cursor for the run of doubles that follows; each block of three doubles advances
                // it by 24 bytes, so scale starts at 131, offset at 155 and the bounds at 179.
                int offset = 131;
                header.scale = readAsArray(arrayBuffer, typeof(double), offset, 3);
                offset += 8 * 3;
                header.offset = readAsArray(arrayBuffer, typeof(double), offset, 3);
                offset += 8 * 3;
                double[] mins_maxs = readAsArray(arrayBuffer, typeof(double), offset, 3 * 2);
                offset += 8 * 3 * 2;
                // The six bound values alternate per axis, so even indexes fill maxs and odd
                // indexes fill mins.
                header.maxs = new double[] { mins_maxs[0], mins_maxs[2], mins_maxs[4] };/*xmax,ymax,zmax*/
                header.mins = new double[] { mins_maxs[1], mins_maxs[3], mins_maxs[5] };/*xmin,ymin,zmin*/
                return header;
            }
        }

        public class LASLoader
        {
            /// <summary>
            /// The whole file; every batch is copied out of it.
            /// </summary>
            public byte[] arrayBuffer;
            /// <summary>
            /// Read cursor counted in point records, not bytes; it carries over between readData
            /// calls until open resets it.
            /// </summary>
            public int readOffset;
            public LASHeader header;
            /// <summary>
            /// Raw records of the latest batch, packed back to back at pointsStructSize bytes each.
            /// </summary>
            public byte[] buffer;
            /// <summary>
            /// Number of records in buffer after the last readData call.
            /// </summary>
            public int count;
            /// <summary>
            /// True while records remain past the cursor after the last batch.
            /// </summary>
            public bool hasMoreData;
            public LASLoader(byte[] arrayBuffer)
            {
                this.arrayBuffer = arrayBuffer;
            }

            /// <summary>
            /// Rewinds the cursor so the next readData starts again at the first record.
            /// </summary>
            public void open()
            {
                readOffset = 0;
            }
            public void getHeader()
            {
                header = LASHeader.parseLASHeader(arrayBuffer);
            }
            /// <summary>
            /// Needs getHeader first; with skip of 1 or less it copies a contiguous run of records,
            /// otherwise it keeps every skip-th record of the records it passes over.
            /// </summary>
            public void readData(int count, int offset, int skip)
            {
                if (header == null)
                {
                    throw new Exception("Cannot start reading data until a header request is issued"); 
                }
                long available = pointsAvailable();
                int start;
                if (skip <= 1)
                {
                    // The count is clamped to the records left, never below zero: with 1000
                    // available, the cursor at 900 and a request for 250, it reads 100 records and
                    // hasMoreData becomes false.
                    count = (int)Math.Max(0, Math.Min(count, available - readOffset));
                    start = (int)header.pointsOffset + readOffset * header.pointsStructSize;
                    var end = start + (count * header.pointsStructSize);
                    buffer = new byte[end - start];
                    Array.Copy(arrayBuffer, start, buffer, 0, end - start);
                    this.count = count;
                    hasMoreData = readOffset + count < available;

                    readOffset += count;
                }
                else
                {
                    // Passes over up to count times skip records; the multiply is done in long to
                    // avoid int overflow. For count 10, skip 3 and 25 records left it passes 25
                    // records and keeps ceil(25/3) = 9 of them (0, 3, ..., 24).
                    int pointsToRead = (int)Math.Max(0, Math.Min((long)count * skip, available - readOffset));
                    int bufferSize = (int)Math.Ceiling((double)pointsToRead / skip);
                    int pointsRead = 0;
                    var tempbuffer = new byte[bufferSize * header.pointsStructSize];
                    for (int i = 0; i < pointsToRead; i++)
                    {
                        // Keeps the first record of each group of skip records, measured from
                        // where this batch started.
                        if (i % skip == 0)
                        {
                            start = (int)header.pointsOffset + (int)(readOffset * header.pointsStructSize);
                            var singleBuffer = new byte[header.pointsStructSize];
                            Array.Copy(arrayBuffer, start, singleBuffer, 0, (int)header.pointsStructSize);
                            Array.Copy(singleBuffer, 0, tempbuffer, pointsRead * header.pointsStructSize, (int)header.pointsStructSize);
                            pointsRead++;
                        }
                        // The cursor moves past skipped records too, so the next batch continues
                        // after the last record passed over.
                        readOffset++;
                    }
                    buffer = tempbuffer;
                    this.count = pointsRead;
                    hasMoreData = readOffset < available;
                }
            }
            /// <summary>
            /// Gives the number of readable records as the header's count, capped by how many whole
            /// records fit between the point offset and the end of the array.
            /// </summary>
            private long pointsAvailable()
            {
                if (header.pointsOffset > arrayBuffer.Length)
                {
                    throw new Exception("Point data offset lies beyond the end of the file");
                }
                if (header.pointsStructSize == 0)
                {
                    return 0;
                }
                // Example: a 1000-byte array with the offset at 200 and 20-byte records gives 40
                // records.
                long inFile = (arrayBuffer.Length - (long)header.pointsOffset) / header.pointsStructSize;
                return Math.Min((long)header.pointsCount, inFile);
            }
            public void close()
            {
                arrayBuffer = null;
            }
        }

        public class LASFile
        {
            public byte[] arrayBuffer;
            public int formatId;
            public int version;
            public string versionAsString;
            public bool isCompressed;
            public LASLoader loader;
            public LASDecoder decoder;
            /// <summary>
            /// Order matters: version and format come from raw bytes, the header must be parsed
            /// before the decoder is built, and the decoder takes its format id, record size,
            /// scale, offset and bounds from that header.
            /// </summary>
            public LASFile(byte[] arrayBuffer)
            {
                this.arrayBuffer = arrayBuffer;
                determineVersion();
                determineFormat();
                this.loader = new LASLoader(this.arrayBuffer);
                this.loader.getHeader();
                this.decoder = new LASDecoder(this.arrayBuffer.Skip((int)this.loader.header.pointsOffset).ToArray(), (int)this.loader.header.pointsCount, this.loader.header);
            }
            /// <summary>
            /// Bits 7 and 6 of the format byte are compression flags and the low six bits are the
            /// format id. For example, 131 gives bit 7 set, bit 6 clear, formatId 3 and
            /// isCompressed true.
            /// </summary>
            public int determineFormat()
            {
                byte pointFormatID = Convert.ToByte(readAsElement(arrayBuffer, typeof(byte), 104));
                int a = 128;
                int b = (pointFormatID & a) >> 7;
                int c = 64;
                int d = (pointFormatID & c) >> 6;
                // A byte with both flag bits set, such as 192, is rejected here.
                if (b == 1 && d == 1)
                {
                    throw new Exception("Old style compression not supported");
                }

                int e = 63;
                formatId = pointFormatID & e;
                isCompressed = b == 1 || d == 1;
                return formatId;
            }
            /// <summary>
            /// Takes the two bytes at 24 and 25; for 1 and 2 it gives version 12 and "1.2".
            /// </summary>
            public string determineVersion()
            {
                byte[] temp = new byte[2];
                Array.Copy(arrayBuffer, 24, temp, 0, 2);
                version = temp[0] * 10 + temp[1];
                versionAsString = temp[0] + "." + temp[1];
                return versionAsString;
            }
            public void open()
            {
                loader.open();
            }
            public void getHeader()
            {
                loader.getHeader();
            }
            public void readData(int count, int start, int skip)
            {
                loader.readData(count, start, skip);
                // the decoder reads the records of this batch
                this.decoder = new LASDecoder(loader.buffer, loader.count, loader.header);
            }
            public void close()
            {
                loader.close();
            }
            public LASDecoder getUnpacker()
            {
                return this.decoder;
            }
        }

        public class LASDecoder
        {
            byte[] arrayBuffer;
            Func<DataViewer, object> decoder;
            int pointsCount;
            int pointSize;
            public double[] scale;
            public double[] offset;
            public double[] maxs;
            public double[] mins;
            /// <summary>
            /// Keeps the header's values by reference; len is used as the upper bound for point
            /// indexes.
            /// </summary>
            public LASDecoder(byte[] buffer, int len, LASHeader header)
            {
                this.arrayBuffer = buffer;
                this.decoder = pointFormatReaders(header.pointsFormatId);
                this.pointsCount = len;
                this.pointSize = header.pointsStructSize;
                this.scale = header.scale;
                this.offset = header.offset;
                this.maxs = header.maxs;
                this.mins = header.mins;
            }

            /// <summary>
            /// Views pointSize bytes starting at index times pointSize in the stored array and
            /// returns whatever dictionary the format reader builds from them.
            /// </summary>
            public Dictionary<string, object> getPointData(int index)
            {
                if (index < 0 || index >= pointsCount)
                {
                    throw new Exception("Point index out of range");
                }
                var dv = new DataViewer(arrayBuffer, (int)(index * pointSize), pointSize);
                return (Dictionary<string, object>)decoder.Invoke(dv);
            }
            /// <summary>
            /// Returns the three raw position values as floats, without applying scale or offset;
            /// with no position entry it returns the zero vector.
            /// </summary>
            public Vector3 getPointLocation(Dictionary<string, uint[]> dict)
            {
                uint[] v;
                var position = new Vector3();
                if (dict.TryGetValue("position", out v)) 
                { 
                    position = new Vector3(v[0], v[1], v[2]);                  
                }
                return position;
            }
            /// <summary>
            /// Passes the three 16-bit colour values to Color scaled to 0..1, with alpha 1; with no
            /// colour entry it returns the default Color, whose components are all zero.
            /// </summary>
            public Color getPointColor(Dictionary<string, uint[]> dict)
            {
                uint[] scale;
                var color = new Color();
                if (dict.TryGetValue("color", out scale))
                {
                    color = new Color(scale[0] / 65535.0f, scale[1] / 65535.0f, scale[2] / 65535.0f, 1.0f);                  
                }
                return color;
            }
        }

        /// <summary>
        /// Formats 0 and 1 read position as three 32-bit integers at bytes 0, 4 and 8, intensity at
        /// 12 and classification at 15. Formats 2 and 3 also read three 16-bit colour values, at 20,
        /// 22 and 24 in format 2 and after the GPS time at 28, 30 and 32 in format 3.
        /// Looking up an index other than 0 to 3 throws KeyNotFoundException.
        /// </summary>
        public static Func<DataViewer, object> pointFormatReaders(byte index)
        {
            Dictionary<int, Func<DataViewer, object>> dict = new Dictionary<int, Func<DataViewer, object>>()
            {
                    { 0, (dv) => new Dictionary<string, object>() {
                        { "position", new int[]{ dv.GetInt32(0), dv.GetInt32(4), dv.GetInt32(8) } },
                        { "intensity", dv.GetUInt16(12) },
                        { "classification", dv.GetUInt8(15) }
                    } },
                    { 1, (dv) => new Dictionary<string, object>() {
                        { "position", new int[]{ dv.GetInt32(0), dv.GetInt32(4), dv.GetInt32(8) } },
                        { "intensity", dv.GetUInt16(12) },
                        { "classification", dv.GetUInt8(15) }
                    } },
                    { 2, (dv) => new Dictionary<string, object>() {
                        { "position", new int[]{ dv.GetInt32(0), dv.GetInt32(4), dv.GetInt32(8) } },
                        { "intensity", dv.GetUInt16(12) },
                        { "classification", dv.GetUInt8(15) },
                        { "color", new uint[]{ dv.GetUInt16(20), dv.GetUInt16(22), dv.GetUInt16(24) } }
                    } },
                    { 3, (dv) => new Dictionary<string, object>() {
                        { "position", new int[]{ dv.GetInt32(0), dv.GetInt32(4), dv.GetInt32(8) } },
                        { "intensity", dv.GetUInt16(12) },
                        { "classification", dv.GetUInt8(15) },
                        { "color", new uint[]{ dv.GetUInt16(28), dv.GetUInt16(30), dv.GetUInt16(32) } }
                    } }                 
            };

            return dict[index];
        }

        /// <summary>
        /// Reads as many little-endian bytes as the marshalled size of the type and converts them to
        /// the requested type.
        /// </summary>
        public static object readAsElement(byte[] buf, Type type, int offset)
        {

            // the little-endian bytes of one value, widened to 64 bits
            byte[] temp = new byte[8];

            Array.Copy(buf, offset, temp, 0, System.Runtime.InteropServices.Marshal.SizeOf(type));

            var objResult = type == typeof(double) ? BitConverter.ToDouble(temp, 0) : Convert.ChangeType(BitConverter.ToUInt64(temp, 0), type);

            return objResult;
        }

        /// <summary>
        /// Reads count elements spaced by the marshalled size of the type; for three doubles at 131
        /// it reads at 131, 139 and 147. The returned array is size times count long, and only its
        /// first count slots are filled.
        /// </summary>
        public static double[] readAsArray(byte[] buf, Type type, int offset, int count)
        {
            double[] temp = new double[(System.Runtime.InteropServices.Marshal.SizeOf(type)) * count];
            for (int i = 0; i < count; i++)
            {
                temp[i] = (double)readAsElement(buf, type, offset + (System.Runtime.InteropServices.Marshal.SizeOf(type) * i));
            }

            return temp;
        }

    }

}
