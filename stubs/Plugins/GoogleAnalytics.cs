// Stand-in for Stan's Assets Google Analytics plug-in (SA.Analytics.Google): a no-op client, so no hit is sent.
using UnityEngine;

namespace SA.Analytics.Google
{
    public enum HitType { Event, Timing, ScreenView, Exception }

    public class Manager : MonoBehaviour
    {
        public static Client Client { get; } = new Client();
        public static string LoadedLevelName { get { return ""; } }
    }

    public class GA_Settings
    {
        public static GA_Settings Instance { get; } = new GA_Settings();
        public string LevelPrefix = "";
        public string LevelPostfix = "";
    }

    public class Client
    {
        public void CreateHit(HitType hitType) { }
        public void Send() { }
        public void SetUserId(string id) { }
        public void SetScreenName(string name) { }
        public void SetEventCategory(string category) { }
        public void SetEventAction(string action) { }
        public void SetEventLabel(string label) { }
        public void SetEventValue(int value) { }
        public void SetUserTimingCategory(string category) { }
        public void SetUserTimingVariableName(string name) { }
        public void SetUserTimingTime(long time) { }
        public void SetUserTimingLabel(string label) { }
        public void SetExceptionDescription(string description) { }
        public void SetIsFatalException(bool isFatal) { }
        public void SetCustomDimension(int index, string value) { }
        public void AppendData(string key, object value, string name, int maxLength, HitType[] hitTypes) { }
    }
}
