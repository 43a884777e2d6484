/*
 * Converts a PDF to a JPEG by calling a static method on an Android Java class with both file
 * paths and a fixed resolution value, attaching the calling thread to the JVM for the duration of
 * the call.
 */
using UnityEngine;

namespace RenraVo.SimpleUi.Util
{
    public class AndroidPdfToJpgConverter
    {
        private AndroidJavaClass javaClass;
        private const int PDF_RESOLUTION = 3000;

        public AndroidPdfToJpgConverter() 
        {
            javaClass = new AndroidJavaClass("com.simpleui.plugins.android.images.AndroidPdfToJpgConverter");
        }

        /// <summary>
        /// uses android library to convert the pdf to a jpg.
        /// </summary>
        public void convertToJpg(FileX downloadedFile, FileX jpgFile)
        {
            // Attaching first lets the JNI call work from threads the JVM does not already know.
            connectToCurrentThread();
            try
            {
                javaClass.CallStatic("convertPdfToJpg", downloadedFile.path, jpgFile.path, PDF_RESOLUTION);
            }
            finally
            {
                disconnectFromCurrentThread();
            }
        }

        private static void connectToCurrentThread()
        {
            var att = AndroidJNI.AttachCurrentThread();
        }

        private static void disconnectFromCurrentThread()
        {
            var att = AndroidJNI.DetachCurrentThread();
        }
    }
}
