/*
 * Sequential layout of a bitmap file header packed on 2 bytes, so the fields 2+4+2+2+4 give 14
 * bytes with no padding.
 */
using System;
using System.Runtime.InteropServices;

namespace RenraVo.SimpleUi.Util
{
    /// <summary>
    /// Without Pack = 2, bfSize would align to offset 4 and the struct would grow to 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct BITMAPFILEHEADER
    {
        public UInt16 bfType;
        public UInt32 bfSize;
        public UInt16 bfReserved1;
        public UInt16 bfReserved2;
        public UInt32 bfOffBits;
    };
}
