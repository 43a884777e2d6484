// Shared test setup: one data folder per test run, a fresh engine and a MainThread per test, click/find helpers.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest
{
    protected static readonly string dataDir = Path.Combine(Path.GetTempPath(), "renravo-tests-" + Guid.NewGuid().ToString("N"));

    static EngineTest() { Environment.SetEnvironmentVariable("UNITY_DATA_DIR", dataDir); }

    protected EngineTest() {
        // The earlier test's internet check may still have pings under way (1.5 s at most): their answers about that
        // test's servers must not reach this test's app, so they are let finish before the reset (so that none of them
        // makes a MainThread on its own thread). What worker threads of the earlier test queued for the main thread
        // is dropped, as a new app start has none of it.
        if (UnityEngine.Object.FindObjectsOfType<JalmeRia.InternetConnectionHelper>().Length > 0) Thread.Sleep(1600);
        Engine.Reset();
        forgetUser(); // a new device: no user, an empty user folder, no projects (the app's project list is static)
        var tours = new System.Collections.Generic.List<UcHoloplayer.DataModel.Project>();
        ZentaFen.ProjectStatusManager.getTours().AnyIncludingFilterObject(x => { tours.Add(x.first); return false; });
        foreach (var p in tours)
            try { ZentaFen.ProjectStatusManager.deleteHoloFromDevice(p); } catch (NullReferenceException) { } // an earlier test's project whose folder is already gone
        ((System.Collections.Concurrent.ConcurrentQueue<Action>)typeof(MainThread).GetField("queue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
        MainThread.getInstance();
        // A fresh app start: the analytics dimensions of a user logged in by an earlier test (kept in a static) go, and so do
        // the event listeners of an earlier test's screens (their owners are no Unity objects, so they outlive the reset).
        typeof(UcGoogleAnalytics.AnalyticsHelper).GetField("customGoogleAnalyticsDimensions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        var listeners = (System.Collections.IList)typeof(EventBus).GetField("listeners", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        lock (listeners) listeners.Clear();
        // and so do the progress bars of its tasks (a bar left on top would take the back key)
        ((System.Collections.IDictionary)typeof(RenraVo.SimpleUi.Util.ProgressScreen).GetField("tasks", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
    }

    protected static GameObject find(string name) {
        return UnityEngine.Object.FindObjectsOfType<Transform>().LastOrDefault(t => t.name == name)?.gameObject;
    }

    // Clicks the nearest clickable object at or above the active Text showing `text` (or the named object).
    protected static void click(string textOrName) {
        var t = UnityEngine.Object.FindObjectsOfType<Text>().LastOrDefault(x => x.text == textOrName)?.transform ?? find(textOrName)?.transform;
        while (t != null && t.GetComponent<IPointerClickHandler>() == null) t = t.parent;
        Assert.True(t != null, "nothing clickable at " + textOrName);
        ExecuteEvents.Execute<IPointerClickHandler>(t.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    // A press and release on go, as the player clicks.
    protected static void clickOn(GameObject go) {
        Assert.NotNull(go);
        var press = new PointerEventData(EventSystem.current) { pointerEnter = go };
        ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(go, press, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(go, press, ExecuteEvents.pointerUpHandler);
        ExecuteEvents.ExecuteHierarchy<IPointerClickHandler>(go, press, ExecuteEvents.pointerClickHandler);
    }

    // The stand-in server program (stubs/Servers) started in this process on a free port, the host map pointed at it.
    protected static Microsoft.AspNetCore.Builder.WebApplication startServers(params string[] args) {
        serverData = Path.Combine(dataDir, "server-" + Guid.NewGuid().ToString("N"));
        var app = Servers.ServerProgram.Start(serverData, out var baseUrl, args);
        UnityEngine.Networking.HostMap.Set(UnityEngine.Networking.HostMap.DefaultSpec.Replace("http://localhost:5080", baseUrl));
        HTTP.CookieJar.Instance.ClearCookies();
        UnityEngine.Networking.UnityWebRequest.ClearCookieCache();
        return app;
    }

    // The data folder of the server program started last.
    protected static string serverData;

    // Types into an input field as the player's `type` does.
    protected static void type(string name, string text) {
        var field = find(name).GetComponent<InputField>();
        field.text = text;
        field.onEndEdit.Invoke(text);
    }

    // Logs in on the login screen that is shown (LoginScreenUI): email, password, SIGN IN; true once the app has the user.
    protected static bool logIn(string email, string password) {
        Assert.True(Engine.RunUntil(() => find("email-inputField") != null, 10), "no login screen");
        type("email-inputField", email);
        type("password-inputField", password);
        click("signin-button");
        return Engine.RunUntil(() => UcHoloplayer.UI.UserManager.Instance.loggedInUser != null && find("email-inputField") == null, 10);
    }

    // The back key (Escape, Android's back button) pressed and released.
    protected static void back() {
        Input.simulateKey(KeyCode.Escape, true);
        Input.simulateKey(KeyCode.Escape, false);
        Engine.RunFrames(3);
    }

    // Forgets the logged-in user of the device (the file UserManager keeps) and the session cookies.
    protected static void forgetUser() {
        var folder = Path.Combine(Application.persistentDataPath, "user");
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        HTTP.CookieJar.Instance.ClearCookies();
    }

    // Starts the app (JobWalkStart) and opens the project's details from its list.
    protected static void openDetails(string projectName) {
        new GameObject("App").AddComponent<GalroLia.JobWalkStart>();
        Assert.True(Engine.RunUntil(() => shows(projectName), 10));
        click(projectName);
        Assert.True(Engine.RunUntil(() => find("SheetsWrapper2") != null, 10));
        Engine.RunFrames(3);
    }

    protected static bool shows(string text) { return UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.text == text); }

    protected static string textOf(string name) { return find(name).GetComponent<Text>().text; }
}
