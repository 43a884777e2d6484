/*
 * Two holders for a bit buffer and its count of remaining bits; the working form also carries the
 * decompressor it reads for.
 */
namespace BitMiracle.LibJpeg.Classic.Internal
{
    internal struct bitread_perm_state
    {
        public int get_buffer;
        public int bits_left;
    }

    internal struct bitread_working_state
    {
        public int get_buffer;
        public int bits_left;
        public jpeg_decompress_struct cinfo;
    }
}
