// Stand-in for UnityEngine.Screen, Resolution and SystemInfo: a fixed desktop "phone-sized" screen (UNITY_SCREEN sets another); no gyroscope unless UNITY_GYRO=1.
using System;

namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        // UNITY_SCREEN=<width>x<height> in pixels (e.g. 1600x2560, a tablet) changes the size
        public static int width { get; private set; } = size(0, 1080);
        public static int height { get; private set; } = size(1, 1920);

        static int size(int i, int fallback) {
            var parts = (Environment.GetEnvironmentVariable("UNITY_SCREEN") ?? "").Split('x');
            return parts.Length == 2 && int.TryParse(parts[i], out var v) && v > 0 ? v : fallback;
        }
        public static float dpi { get { return 420f; } }
        public static bool fullScreen { get; set; } = true;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static int sleepTimeout { get; set; } = -2;
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
    }

    public static class SystemInfo
    {
        // A desktop has no gyroscope; a run sets UNITY_GYRO=1 or a test calls simulateGyroscope(true) for a device with one
        // (Input.gyro then reports the attitude that is set).
        public static bool supportsGyroscope { get; private set; } = gyroscopeInEnvironment();
        public static void simulateGyroscope(bool present) { supportsGyroscope = present; }
        internal static bool gyroscopeInEnvironment() { return Environment.GetEnvironmentVariable("UNITY_GYRO") == "1"; }
        public static string graphicsDeviceVersion { get { return "Null Device"; } }
        public static int maxTextureSize { get { return 16384; } }
        public static string deviceModel { get { return "Desktop"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }
}
