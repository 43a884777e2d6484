// Stand-in for UnityEngine.XR.XRSettings: no VR device is present or loadable here.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        public static bool enabled { get { return false; } set { } }
        public static bool isDeviceActive { get { return false; } }
        public static bool showDeviceView { get; set; } = true;
        public static string loadedDeviceName { get { return ""; } }
        public static int eyeTextureWidth { get { return 0; } }
        public static int eyeTextureHeight { get { return 0; } }
        public static void LoadDeviceByName(string deviceName) { }
    }
}
