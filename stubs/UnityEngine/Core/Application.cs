// Stand-in for UnityEngine.Application: a desktop player whose folders all sit under $UNITY_DATA_DIR (default ./.data).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void LowMemoryCallback();

        public static event LogCallback logMessageReceived;
        public static event LowMemoryCallback lowMemory;
        public static event Action<string> deepLinkActivated;
        public static string absoluteURL { get; private set; } = "";

        public static string rootFolder {
            get {
                var dir = Environment.GetEnvironmentVariable("UNITY_DATA_DIR");
                return Path.GetFullPath(string.IsNullOrEmpty(dir) ? Path.Combine(Directory.GetCurrentDirectory(), ".data") : dir);
            }
        }

        static string folder(string sub) {
            var p = Path.Combine(rootFolder, sub);
            Directory.CreateDirectory(p);
            return p.Replace('\\', '/');
        }

        public static string dataPath { get { return folder("Data"); } }
        public static string streamingAssetsPath { get { return folder("Data/StreamingAssets"); } }
        public static string persistentDataPath { get { return folder("Persistent"); } }
        public static string temporaryCachePath { get { return folder("Cache"); } }

        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.local.player";
        public static string productName { get; set; } = "Player";
        public static string companyName { get; set; } = "Local";
        // The language of the user's system: the current UI culture (LANG / LC_ALL in a player run).
        public static SystemLanguage systemLanguage {
            get {
                switch (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) {
                    case "de": return SystemLanguage.German;
                    case "en": case "iv": return SystemLanguage.English;
                    default: return SystemLanguage.Unknown;
                }
            }
        }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); Networking.Browser.Open(url); }

        // The OS opens the app with a link (the stand-in browser, on a redirect to the app's scheme).
        internal static void openDeepLink(string url) { absoluteURL = url; deepLinkActivated?.Invoke(url); }

        public static void Quit() { Engine.quitRequested = true; }

        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) {
            var op = new AsyncOperation();
            op.setDone();
            return op;
        }

        public static bool HasUserAuthorization(UserAuthorization mode) { return true; }

        internal static void raiseLog(string condition, string stackTrace, LogType type) {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public enum SystemLanguage { English = 10, German = 15, Unknown = 42 }
}
