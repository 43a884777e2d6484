// Stand-in for Stan's Assets Google Analytics plug-in (SA.Analytics.Google). The client exists while a Manager is in
// the scene (as the plug-in makes it in the Manager's Awake). Each Send builds the Measurement Protocol hit the plug-in
// would post (v=1&t=screenview&cd=…, t=event&ec=…&ea=…) and keeps it in Client.sentHits, printed, instead of posting it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SA.Analytics.Google
{
    public enum HitType { Event, Timing, ScreenView, Exception }

    public class Manager : MonoBehaviour
    {
        static readonly List<Manager> managers = new List<Manager>();
        static Client client;

        public static Client Client { get { managers.RemoveAll(m => m == null); return managers.Count > 0 ? client : null; } }
        public static string LoadedLevelName { get { return ""; } }

        void Awake() { if (Client == null) client = new Client(); managers.Add(this); }
    }

    public class GA_Settings
    {
        public static GA_Settings Instance { get; } = new GA_Settings();
        public string LevelPrefix = "";
        public string LevelPostfix = "";
    }

    public class Client
    {
        public static readonly List<string> sentHits = new List<string>();
        string userId;
        List<KeyValuePair<string, string>> hit;

        void set(string key, object value) { if (hit != null) hit.Add(new KeyValuePair<string, string>(key, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture))); }

        public void CreateHit(HitType hitType) {
            hit = new List<KeyValuePair<string, string>>();
            set("v", 1);
            set("t", hitType == HitType.ScreenView ? "screenview" : hitType == HitType.Timing ? "timing" : hitType == HitType.Exception ? "exception" : "event");
            if (userId != null) set("uid", userId);
        }

        public void Send() {
            if (hit == null) return;
            string payload = string.Join("&", hit.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? "")));
            hit = null;
            lock (sentHits) sentHits.Add(payload);
            Console.WriteLine("[analytics] " + payload);
        }

        public void SetUserId(string id) { userId = id; }
        public void SetScreenName(string name) { set("cd", name); }
        public void SetEventCategory(string category) { set("ec", category); }
        public void SetEventAction(string action) { set("ea", action); }
        public void SetEventLabel(string label) { set("el", label); }
        public void SetEventValue(int value) { set("ev", value); }
        public void SetUserTimingCategory(string category) { set("utc", category); }
        public void SetUserTimingVariableName(string name) { set("utv", name); }
        public void SetUserTimingTime(long time) { set("utt", time); }
        public void SetUserTimingLabel(string label) { set("utl", label); }
        public void SetExceptionDescription(string description) { set("exd", description); }
        public void SetIsFatalException(bool isFatal) { set("exf", isFatal ? 1 : 0); }
        public void SetCustomDimension(int index, string value) { set("cd" + index, value); }
        public void AppendData(string key, object value, string name, int maxLength, HitType[] hitTypes) {
            string s = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "";
            set(key, maxLength > 0 && s.Length > maxLength ? s.Substring(0, maxLength) : s);
        }
    }
}
