using System;
using UnityEngine;

namespace UcCamera
{
    /// <summary>
    /// A camera frame provider: the frame listener is called for each new frame and pulls the pixels via getByteArray.
    /// </summary>
    public interface IWebCamSource
    {
        void removeFrameListener();
        void setFrameListener(Func<IWebCamSource, WebCamSettings, bool> frameListener);
        byte[] getByteArray(); // RGB24 or gray, see useColor/useGray
        bool useColor();
        bool useGray();
        void reset();
        Color32[] getColorPixels();
        void setRequestedFrameSize(int width, int height);
    }
}
