/*
 * Lists the buffer modes a compression pass can start in, and the controller contract: start_pass
 * takes one mode, then compress_data receives three-level byte buffers.
 */
using System;

namespace BitMiracle.LibJpeg.Classic.Internal
{
    internal enum J_BUF_MODE
    {
        JBUF_PASS_THRU,
        JBUF_SAVE_SOURCE,
        JBUF_CRANK_DEST,
        JBUF_SAVE_AND_PASS
    }

    // "Object" declarations for compressed-data controller

    internal interface jpeg_c_coef_controller
    {
        void start_pass(J_BUF_MODE pass_mode);
        bool compress_data(byte[][][] input_buf);
    }
}
