using System;

namespace UcModelLoader.LasLoader
{
    /// <summary>
    /// Reads little-endian values from a slice of a byte array, like a JavaScript DataView; offsets are relative to the slice.
    /// </summary>
    public class DataViewer
    {
        private readonly byte[] buffer;
        private readonly int byteOffset;
        private readonly int byteLength;

        public DataViewer(byte[] buffer, int byteOffset, int byteLength)
        {
            this.buffer = buffer;
            this.byteOffset = byteOffset;
            this.byteLength = byteLength;
        }

        public int GetInt32(int offset)
        {
            checkRange(offset, 4);
            return buffer[byteOffset + offset] | buffer[byteOffset + offset + 1] << 8 | buffer[byteOffset + offset + 2] << 16 | buffer[byteOffset + offset + 3] << 24;
        }

        public ushort GetUInt16(int offset)
        {
            checkRange(offset, 2);
            return (ushort)(buffer[byteOffset + offset] | buffer[byteOffset + offset + 1] << 8);
        }

        public byte GetUInt8(int offset)
        {
            checkRange(offset, 1);
            return buffer[byteOffset + offset];
        }

        private void checkRange(int offset, int size)
        {
            if (offset < 0 || offset + size > byteLength || byteOffset + offset + size > buffer.Length)
            {
                throw new ArgumentOutOfRangeException("offset", "Offset " + offset + " is outside the bounds of the DataViewer");
            }
        }
    }
}
