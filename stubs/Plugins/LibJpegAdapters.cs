// Stand-in for LibJpeg.NET's internal row-based API (Jpeg, IRawImage, IDecompressDestination, LoadedImageAttributes),
// which the NuGet package does not expose; built on the package's public classic API.
using System;
using System.IO;
using BitMiracle.LibJpeg.Classic;

namespace BitMiracle.LibJpeg
{
    public interface IRawImage
    {
        int Width { get; }
        int Height { get; }
        Colorspace Colorspace { get; }
        int ComponentsPerPixel { get; }
        void BeginRead();
        byte[] GetPixelRow();
        void EndRead();
    }

    public class LoadedImageAttributes
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public Colorspace Colorspace { get; internal set; }
        public int ComponentsPerSample { get; internal set; }
    }

    public interface IDecompressDestination
    {
        Stream Output { get; }
        void SetImageAttributes(LoadedImageAttributes parameters);
        void BeginWrite();
        void ProcessPixelsRow(byte[] row);
        void EndWrite();
    }

    public class Jpeg : IDisposable
    {
        jpeg_compress_struct compressor = new jpeg_compress_struct();
        jpeg_decompress_struct decompressor = new jpeg_decompress_struct();

        public jpeg_decompress_struct ClassicDecompressor { get { return decompressor; } }

        public void Compress(IRawImage source, Stream output) {
            compressor.jpeg_stdio_dest(output);
            compressor.Image_width = source.Width;
            compressor.Image_height = source.Height;
            compressor.Input_components = source.ComponentsPerPixel;
            compressor.In_color_space = (J_COLOR_SPACE)(int)source.Colorspace;
            compressor.jpeg_set_defaults();
            compressor.jpeg_set_quality(75, true);
            compressor.jpeg_start_compress(true);
            source.BeginRead();
            for (int y = 0; y < source.Height; y++) compressor.jpeg_write_scanlines(new[] { source.GetPixelRow() }, 1);
            source.EndRead();
            compressor.jpeg_finish_compress();
        }

        // Each row handed to the destination is a new array (destinations may keep it).
        public void Decompress(Stream jpeg, IDecompressDestination destination) {
            decompressor.jpeg_stdio_src(jpeg);
            decompressor.jpeg_read_header(true);
            decompressor.jpeg_start_decompress();
            int width = decompressor.Output_width, height = decompressor.Output_height, components = decompressor.Output_components;
            destination.SetImageAttributes(new LoadedImageAttributes {
                Width = width, Height = height, ComponentsPerSample = components, Colorspace = (Colorspace)(int)decompressor.Out_color_space
            });
            destination.BeginWrite();
            while (decompressor.Output_scanline < height) {
                var row = new[] { new byte[width * components] };
                decompressor.jpeg_read_scanlines(row, 1);
                destination.ProcessPixelsRow(row[0]);
            }
            decompressor.jpeg_finish_decompress();
            destination.EndWrite();
        }

        public void Dispose() { compressor = null; decompressor = null; }
    }
}
