/*
 * Describes the pixel format used when marker images are sent to the native tracker: one channel
 * for gray images and three for color, with encoding off and flipping on.
 */
namespace BrisaLio
{
    public class FrameSettings
    {
        public static FrameSettings newInstance(bool useGrayImg)
        {
            var settings = new FrameSettings();
            settings.useGrayImg = useGrayImg;

            // Only channelCount depends on the mode; encoded and flip are set to the same values
            // in both branches.
            if (settings.useGrayImg)
            {
                settings.channelCount = 1;
                settings.encoded = false;
                settings.flip = true;

            }
            else
            {
                settings.channelCount = 3;
                settings.encoded = false;
                settings.flip = true;
            }
            return settings;
        }

        public int channelCount;
        public bool encoded;
        public bool flip;
        public bool useGrayImg;
    }
}
