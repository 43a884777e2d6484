using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Passes the intents (custom URLs) the app was opened with on to the listeners of "OnIntentFilter".
/// On desktop the intents are the URLs on the command line, and links that open the app while it runs.
/// </summary>
public class IntentFilter : MonoBehaviour {

    public static IntentFilter instance(bool createIfNull = true) {
        return Singleton.instance<IntentFilter>(createIfNull);
    }

    public List<string> getCurrentIntents() {
        return Environment.GetCommandLineArgs().Skip(1).Where(a => a.Contains("://")).ToList();
    }

    void Awake() {
        Application.deepLinkActivated += onDeepLink;
    }

    void OnDestroy() {
        Application.deepLinkActivated -= onDeepLink;
    }

    // A link that opens the app while it runs (e.g. the redirect back from a sign-in page).
    void onDeepLink(string url) {
        EventBus.Broadcast("OnIntentFilter", url);
    }

    // On the next frame, once the listeners that the other objects' enable actions add are there.
    void Start() {
        this.execOnNextFrame(() => { foreach (var intent in getCurrentIntents()) EventBus.Broadcast("OnIntentFilter", intent); });
    }
}
