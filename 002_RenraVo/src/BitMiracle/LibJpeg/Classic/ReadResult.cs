/*
 * Outcome codes a read call can return, ranging from suspension through header, scan and
 * end-of-image states.
 */
namespace BitMiracle.LibJpeg.Classic
{
    public enum ReadResult
    {
        JPEG_SUSPENDED,
        JPEG_HEADER_OK,
        JPEG_HEADER_TABLES_ONLY,
        JPEG_REACHED_SOS,
        JPEG_REACHED_EOI,
        JPEG_ROW_COMPLETED,
        JPEG_SCAN_COMPLETED
    }
}
