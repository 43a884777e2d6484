/*
 * Renders the first page of a PDF into a JPG next to it (same name, .jpg) on a worker thread and
 * calls back on the main thread with the JPG, or with null when it failed. Android uses the
 * native converter, other platforms PDFium (Docnet).
 */
using System;
using Docnet.Core;
using Docnet.Core.Models;

namespace RenraVo.SimpleUi.Util
{
    public static class PdfConverter
    {
        private const int PDF_RESOLUTION = 3000;

        public static void convertToJpg(FileX pdf, Action<FileX> onJpgReady)
        {
            MainThread.getInstance();
            FileX jpg = pdf.parentDir.getChild(pdf.GetFileNameWithoutExtension() + ".jpg", false);
            new Future<FileX>().setTask(() => {
                if (SystemHelper.isAndroid()) {
                    new AndroidPdfToJpgConverter().convertToJpg(pdf, jpg);
                } else {
                    renderFirstPage(pdf, jpg);
                }
                return jpg.exists ? jpg : null;
            }).OnSuccess(result => onJpgReady(result))
              .OnError(f => {
                  Log.e("Could not convert " + pdf + " to jpg", f.error);
                  onJpgReady(null);
              }).startTask(-1, true);
        }

        /// <summary> PDFium gives BGRA; transparent parts become white. </summary>
        private static void renderFirstPage(FileX pdf, FileX jpg)
        {
            using (var doc = DocLib.Instance.GetDocReader(pdf.path, new PageDimensions(PDF_RESOLUTION, PDF_RESOLUTION)))
            using (var page = doc.GetPageReader(0)) {
                int width = page.GetPageWidth(), height = page.GetPageHeight();
                byte[] bgra = page.GetImage();
                var rows = new byte[height][];
                for (int y = 0; y < height; y++) {
                    var row = new byte[width * 3];
                    for (int x = 0; x < width; x++) {
                        int i = (y * width + x) * 4, a = bgra[i + 3];
                        row[x * 3] = (byte)((bgra[i + 2] * a + 255 * (255 - a)) / 255);
                        row[x * 3 + 1] = (byte)((bgra[i + 1] * a + 255 * (255 - a)) / 255);
                        row[x * 3 + 2] = (byte)((bgra[i] * a + 255 * (255 - a)) / 255);
                    }
                    rows[y] = row;
                }
                JpgHelper.saveImageFile(jpg, rows);
            }
        }
    }
}
