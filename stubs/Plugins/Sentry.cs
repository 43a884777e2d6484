// Stand-in for a Unity-lite Sentry client (global SentrySdk component and Sentry.User). While enabled, errors and exceptions
// logged (Application.logMessageReceived) become events (message, stack trace, environment, user, breadcrumbs). On the next
// Update, if the internet check (doHasInternetCheck) says online, the pending events are sent as JSON to the DSN's store
// endpoint (scheme://host[:port]/api/<project>/store/, through the engine's UnityWebRequest); otherwise, or when sending
// fails, they stay pending until sendAllPendingErrorsToServer. Events are dropped only once the server took them.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class SentrySdk : MonoBehaviour
{
    public string Dsn;
    public string environment;
    public Action<Action<bool>> doHasInternetCheck;
    public Sentry.User user;

    static readonly List<string> breadcrumbs = new List<string>();
    readonly List<string> pending = new List<string>();
    readonly Dictionary<string, UnityWebRequest> inFlight = new Dictionary<string, UnityWebRequest>();
    bool newEvents;

    void OnEnable() { Application.logMessageReceived += onLog; }
    void OnDisable() { Application.logMessageReceived -= onLog; }

    void onLog(string condition, string stackTrace, LogType type) {
        if (type != LogType.Error && type != LogType.Exception && type != LogType.Assert) return;
        if (string.IsNullOrEmpty(Dsn)) return;
        var evt = new Dictionary<string, object> {
            { "event_id", Guid.NewGuid().ToString("N") },
            { "timestamp", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss") },
            { "level", type == LogType.Exception ? "fatal" : "error" },
            { "platform", "csharp" },
            { "logger", "Unity" },
            { "message", condition },
            { "environment", environment },
            { "extra", new Dictionary<string, object> { { "stackTrace", stackTrace } } },
        };
        lock (breadcrumbs) evt["breadcrumbs"] = breadcrumbs.Select(b => new Dictionary<string, object> { { "message", b } }).ToList();
        if (user != null) evt["user"] = new Dictionary<string, object> { { "id", user.id }, { "email", user.email }, { "username", user.username } };
        lock (pending) { pending.Add(JsonConvert.SerializeObject(evt)); newEvents = true; }
    }

    void Update() {
        foreach (var done in inFlight.Where(r => r.Value.isDone).ToList()) {
            inFlight.Remove(done.Key);
            if (done.Value.responseCode == 200) lock (pending) pending.Remove(done.Key);
            done.Value.Dispose();
        }
        bool check;
        lock (pending) { check = newEvents; newEvents = false; }
        if (!check) return;
        if (doHasInternetCheck == null) sendAllPendingErrorsToServer();
        else doHasInternetCheck(online => { if (online) sendAllPendingErrorsToServer(); });
    }

    public void sendAllPendingErrorsToServer() {
        if (string.IsNullOrEmpty(Dsn)) return;
        var dsn = new Uri(Dsn);
        string key = dsn.UserInfo.Split(':')[0];
        string project = dsn.AbsolutePath.Trim('/').Split('/').Last();
        string store = dsn.Scheme + "://" + dsn.Host + (dsn.IsDefaultPort ? "" : ":" + dsn.Port) + "/api/" + project + "/store/";
        List<string> toSend;
        lock (pending) toSend = pending.Where(e => !inFlight.ContainsKey(e)).ToList();
        foreach (var json in toSend) {
            var request = new UnityWebRequest(store, UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(json)));
            request.uploadHandler.contentType = "application/json";
            request.SetRequestHeader("X-Sentry-Auth", "Sentry sentry_version=7, sentry_client=sentry-unity-lite/1.0, sentry_key=" + key);
            inFlight[json] = request;
            request.SendWebRequest();
        }
    }

    public static void AddBreadcrumb(string message) {
        lock (breadcrumbs) { breadcrumbs.Add(message); if (breadcrumbs.Count > 100) breadcrumbs.RemoveAt(0); }
    }
}

namespace Sentry
{
    public class User
    {
        public string id;
        public string email;
        public string username;
    }
}
