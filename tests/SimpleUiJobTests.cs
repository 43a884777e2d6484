// The SimpleUi library's remaining jobs (login, file browser, dialogs, commands, LAN pairing, GPS,
// translation, error tracking, promises, layouts), each through the library's own classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using RenraVo.Networking;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.Localization;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

public class SimpleUiJobTests : EngineTest
{
    static int freePort(SocketType type, ProtocolType protocol) {
        using (var s = new Socket(AddressFamily.InterNetwork, type, protocol)) {
            s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)s.LocalEndPoint).Port;
        }
    }

    [Fact]
    public void lan_clientPairsWithHostOfItsSessionId_andGetsIntAndStringMessages() {
        int port = freePort(SocketType.Stream, ProtocolType.Tcp), disco = freePort(SocketType.Dgram, ProtocolType.Udp);
        var host = new SimpleNetworkHost(new GameObject("networkHost"), 3, "session-42", port, disco);
        var firstClients = new List<NetworkConnection>();
        host.setOnFirstClientConnectedCallback(c => firstClients.Add(c));

        // A client of another session hears the host but does not connect.
        var stranger = new SimpleNetworkClient(new GameObject("otherClient"), 3, "session-7", port, disco);
        bool strangerConnected = false;
        stranger.setOnClientConnectedCallback(c => strangerConnected = true);
        var clock = System.Diagnostics.Stopwatch.StartNew();
        Engine.RunUntil(() => clock.ElapsedMilliseconds > 1500, 300); // the host broadcasts once a real second
        Assert.False(strangerConnected);
        stranger.stopDiscovery();

        var client = new SimpleNetworkClient(new GameObject("networkClient"), 3, "session-42", port, disco);
        var ints = new List<int>();
        var strings = new List<string>();
        bool connected = false;
        client.setOnClientConnectedCallback(c => connected = true);
        client.setOnIntMessageReceivedCallback(i => ints.Add(i));
        client.setOnStrMessageReceivedCallback(s => strings.Add(s));
        Assert.True(Engine.RunUntil(() => connected && firstClients.Count == 1, 300)); // broadcasts go once a real second

        host.sendDataToAllClients(1333337);
        host.sendDataToAllClients("time scale 0.5");
        Assert.True(Engine.RunUntil(() => ints.Count == 1 && strings.Count == 1, 10));
        Assert.Equal(1333337, ints[0]);
        Assert.Equal("time scale 0.5", strings[0]);
        Assert.False(strangerConnected);

        bool allGone = false;
        host.setOnAllClientsDisconnectedCallback(c => allGone = true);
        client.stopClient();
        Assert.True(Engine.RunUntil(() => allGone, 10));
        host.stopServer();
    }

    class LoginDelegate : ILoginDelegate
    {
        public readonly List<string> calls = new List<string>();
        public void forgotPassword(string email) { calls.Add("forgot " + email); }
        public void signIn(string email, string password) { calls.Add("signIn " + email + " " + password); }
        public void createAccount(string email, string password) { calls.Add("create " + email); }
        public void guest() { calls.Add("guest"); }
    }

    static LoginDelegate showLogin(List<string> social) {
        var d = new LoginDelegate();
        var buttons = new List<SocialLoginElement> {
            new SocialLoginElement("googleLogin-button", e => social.Add(e.uiID)),
            new SocialLoginElement(LoginScreenUI.COMPANY_SSO_LOGIN, e => social.Add(e.uiID))
        };
        SimpleUiScreen.getOrAddScreen("LoginScreen").show(new LoginScreenUI(d, buttons, "Sign in to Site Tours", true, true), false);
        Engine.RunFrames(3);
        return d;
    }

    static bool shown(string name) { return find(name) != null && find(name).activeInHierarchy; }

    [Fact]
    public void login_emptyFieldsWarn_signInWithRememberMe_keptOverARestart_otherButtons() {
        PlayerPrefs.DeleteKey("LoginScreenUI-stored-email"); // a device where nobody has signed in yet (other tests do)
        var social = new List<string>();
        var d = showLogin(social);
        Assert.Equal("Sign in to Site Tours", textOf("LoginScreenCaption"));
        Assert.False(shown("email-warning"));
        click("signin-button");
        Assert.True(shown("email-warning"));
        Assert.Equal("Please enter your email address", textOf("email-warning"));
        Assert.Empty(d.calls);

        type("email-inputField", "ann@example.com");
        Assert.False(shown("email-warning"));
        click("signin-button");
        Assert.True(shown("password-warning"));
        Assert.Empty(d.calls);
        click("remember-me-checkbox");
        type("password-inputField", "s3cret");
        Assert.False(shown("password-warning"));
        click("signin-button");
        Assert.Equal("signIn ann@example.com s3cret", d.calls.Last());

        click("forgot-button");
        Engine.RunFrames(4);
        Assert.Equal("Do you want to reset your password?", textOf("DialogText"));
        click("ConfirmButton");
        Engine.RunFrames(2);
        Assert.Equal("forgot ann@example.com", d.calls.Last());
        click("create-button");
        click("guest-button");
        Assert.Equal(new[] { "create ann@example.com", "guest" }, d.calls.Skip(2));
        Assert.False(shown("googleLogin-button")); // only the company login is offered
        click("companySSOLogin-button");
        Assert.Equal(new[] { LoginScreenUI.COMPANY_SSO_LOGIN }, social);
        Assert.NotEqual("s3cret", PlayerPrefs.GetString("LoginScreenUI-stored-pw", null)); // kept encrypted

        Engine.Reset(); // a restart
        MainThread.getInstance();
        Application.internetReachability = NetworkReachability.NotReachable;
        d = showLogin(social);
        Assert.True(shown("NetworkTextWarning")); // "No internet connection"
        Assert.Equal("ann@example.com", find("email-inputField").GetComponent<InputField>().text);
        Assert.Equal("s3cret", find("password-inputField").GetComponent<InputField>().text);
        Assert.True(find("remember-me-checkbox").GetComponent<Toggle>().isOn);
        click("signin-button");
        Assert.Equal("signIn ann@example.com s3cret", d.calls.Single());
        click("remember-me-checkbox"); // off: the stored password goes
        Assert.True(string.IsNullOrEmpty(PlayerPrefs.GetString("LoginScreenUI-stored-pw", null)));
        click("close-button");
        Engine.RunFrames(2);
        Assert.Null(SimpleUiScreen.getOrAddScreen("LoginScreen").getCurrentScreenAs<LoginScreenUI>());
    }

    static string plansFolder() {
        var root = Path.Combine(dataDir, "browse-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(root, "Plans", "Old"));
        foreach (var f in new[] { "Plans/ground.jpg", "Plans/first.jpeg", "Plans/roof.pdf", "Plans/notes.txt", "Plans/Old/older.jpg" })
            File.WriteAllText(Path.Combine(root, f), f);
        return root;
    }

    static List<string> rows() {
        return UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.name == "Caption" && t.gameObject.activeInHierarchy)
            .Select(t => t.text).ToList();
    }

    [Fact]
    public void fileBrowser_foldersInAndUp_filtersByExtension_picksTwo_footerCounts() {
        var root = plansFolder();
        var config = new CrudListFactory.CrudListConfig(true, false, false);
        var multiFooter = RenraVo.SimpleUi.Util.IO.loadPrefab("FileBrowserFooterPrefab");
        var footerMap = multiFooter.createUiInjectionLinkMap();
        footerMap.setupText("footer-text", "IMPORT FILES AS SHEETS");
        footerMap.setupButton("FileBrowserFooterPrefab", b => config.triggerItemsSelected());
        config.multiSelectFooter = multiFooter;
        List<string> picked = null;
        var host = SimpleUiScreen.getOrAddScreen("MainScreen");
        host.show(new FileBrowserUiV2<FileXitem>(new FileXitem(new FileX(root)), config, new HashSet<string> { "jpg", "jpeg", "pdf" },
            (sui, selected) => { picked = selected.Select(p => ((FileX)p.first).getFileName()).ToList(); return true; },
            (cfg, selected) => { if (selected > 1) footerMap.setupText("footer-text", "IMPORT " + selected + " FILES AS SHEETS"); }));
        Engine.RunFrames(3);
        Assert.Contains("Plans", rows());
        click("Plans");
        Engine.RunFrames(2);
        Assert.Equal(new[] { "Old", "first.jpeg", "ground.jpg", "roof.pdf" }, rows().Where(r => r != Path.GetFileName(root)).OrderBy(r => r, StringComparer.Ordinal));
        click("Old");
        Engine.RunFrames(2);
        Assert.Contains("older.jpg", rows());
        host.cancelAndCloseScreen(); // back goes up one folder
        Engine.RunFrames(2);
        Assert.Contains("ground.jpg", rows());
        Assert.DoesNotContain("older.jpg", rows());

        click("ground.jpg");
        click("first.jpeg");
        Engine.RunFrames(2);
        Assert.Equal("IMPORT 2 FILES AS SHEETS", textOf("footer-text"));
        Assert.True(find("footer-text").activeInHierarchy);
        click("footer-text");
        Assert.Equal(new[] { "first.jpeg", "ground.jpg" }, picked.OrderBy(n => n, StringComparer.Ordinal));
    }

    [Fact]
    public void imagePicker_showsOnlyImages_tapPicksOne() {
        var root = plansFolder();
        FileX picked = null;
        SimpleUiScreen.getOrAddScreen("MainScreen").show(new ImagePicker(new FileX(Path.Combine(root, "Plans")), (file, sui) => { picked = file; return true; }));
        Engine.RunFrames(3);
        Assert.DoesNotContain("roof.pdf", rows());
        Assert.Contains("first.jpeg", rows());
        click("ground.jpg");
        Assert.Equal("ground.jpg", picked.getFileName());
    }

    class ConfirmMenu : MenuOverlayV2
    {
        public int confirmed;
        public ConfirmMenu() : base(RenraVo.SimpleUi.UI.Helper.DialogBoxOverlayV2.STYLE_MATERIAL_DIALOG1) { }
        public override void setupUiLinks(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, UiInjectionLinkMap map) {
            map.setupText("DialogTitle", "Waypoint");
            map.setupButton("ConfirmButton", go => { confirmed++; ui.cancelAndCloseScreen(); });
        }
    }

    static bool showsText(string text) { return UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.text == text && t.gameObject.activeInHierarchy); }

    [Fact]
    public void overlays_menuToastSnackBarInputAndMaterialDialogs_andWorldSpaceDialog() {
        var menu = MenuOverlayV2.show(new ConfirmMenu());
        Engine.RunFrames(2);
        Assert.True(showsText("Waypoint"));
        click("ConfirmButton");
        Engine.RunFrames(2);
        Assert.Equal(1, menu.confirmed);
        Assert.False(showsText("Waypoint"));

        new GameObject("ToastOnEnable").AddComponent<ToastOnEnable>();
        Engine.RunFrames(2);
        click("start toast!");
        Engine.RunFrames(1);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<Text>(), t => t.text.StartsWith("blub blub"));
        Assert.True(Engine.RunUntil(() => !UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.text.StartsWith("blub blub")), 5)); // gone after 1.5 s

        int undo = 0;
        RenraVo.SimpleUi.UI.Helper.SnackBar.showDefaultSnackbar("Waypoint deleted", ResourceConsts.ic_checkboxChecked, () => { undo++; return true; });
        Assert.True(Engine.RunUntil(() => showsText("Waypoint deleted"), 2));
        var bar = UnityEngine.Object.FindObjectsOfType<Text>().First(t => t.text == "Waypoint deleted").transform;
        while (bar.parent.childCount < 2) bar = bar.parent;
        bar = bar.parent;
        var icon = bar.GetChild(bar.childCount - 1).gameObject;
        UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.IPointerClickHandler>(icon,
            new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        Engine.RunFrames(2);
        Assert.Equal(1, undo);
        Assert.False(showsText("Waypoint deleted"));

        string entered = null;
        var input = RenraVo.SimpleUi.UI.Helper.DialogBoxOverlayV2.show("Rename", "New name of the sheet", "Rename", null,
            RenraVo.SimpleUi.UI.Helper.DialogBoxOverlayV2.STYLE_INPUT_DIALOG1);
        input.onCreateUi = (ui, f, map) => map.setupInputField("DialogInput", "Ground floor", null, v => entered = v);
        Engine.RunFrames(4);
        Assert.Equal("Ground floor", find("DialogInput").GetComponent<InputField>().text);
        type("DialogInput", "Basement");
        click("ConfirmButton");
        Engine.RunFrames(2);
        Assert.Equal("Basement", entered);

        var answers = new List<string>();
        foreach (var style in new[] { "MaterialDialog1", "MaterialDialog2", "MaterialDialog3" }) {
            RenraVo.SimpleUi.UI.Helper.DialogBoxOverlayV2.showWithTwoOptions("Sync", style, "Yes", () => answers.Add("yes " + style), "No", () => answers.Add("no " + style), style);
            Engine.RunFrames(4);
            Assert.Equal(style, textOf("DialogText"));
            Assert.Equal("No", textOf("CancelText"));
            click(style == "MaterialDialog2" ? "CancelButton" : "ConfirmButton");
            Engine.RunFrames(2);
        }
        Assert.Equal(new[] { "yes MaterialDialog1", "no MaterialDialog2", "yes MaterialDialog3" }, answers);

        var cube = new GameObject("Cube");
        cube.transform.position = new Vector3(2, 1, 5);
        int ok = 0;
#pragma warning disable CS0618
        RenraVo.SimpleUi.UI.Helper.DialogBoxOverlay.showOverlay((ui, f, dialog) => dialog.aEx_addChild(f.newText("Door to the garden")), "OK", () => ok++, "Cancel", null, cube);
#pragma warning restore CS0618
        Engine.RunFrames(2);
        Assert.True(showsText("Door to the garden"));
        var placer = find("DialogBoxOverlay").GetComponent<RenraVo.SimpleUi.Controls.WorldSpaceUiPlacer>();
        Assert.Equal(cube.transform.position, placer.transform.position);
        cube.transform.position = new Vector3(-1, 0, 3);
        Engine.RunFrames(1);
        Assert.Equal(cube.transform.position, placer.transform.position); // follows the object
        click("OK");
        Engine.RunFrames(2);
        Assert.Equal(1, ok);
        Assert.False(showsText("Door to the garden"));
    }

    static PointerEventData pointer(GameObject over, float x, float y) {
        return new PointerEventData(EventSystem.current) { pointerEnter = over, position = new Vector2(x, y) };
    }

    [Fact]
    public void commands_tapLongPressPlaceholderCancelClose_escapeIsBack_lastBackQuits() {
        var go = new GameObject("Sheet");
        var tap = go.AddComponent<OnClickCommand>();
        int taps = 0;
        tap.onClick = e => taps++;
        ExecuteEvents.Execute<IPointerDownHandler>(go, pointer(go, 10, 10), ExecuteEvents.pointerDownHandler);
        Engine.RunFrames(3);
        ExecuteEvents.Execute<IPointerClickHandler>(go, pointer(go, 11, 10), ExecuteEvents.pointerClickHandler);
        Assert.Equal(1, taps);
        ExecuteEvents.Execute<IPointerDownHandler>(go, pointer(go, 10, 10), ExecuteEvents.pointerDownHandler);
        Engine.RunFrames(30); // held half a second: no tap
        ExecuteEvents.Execute<IPointerClickHandler>(go, pointer(go, 10, 10), ExecuteEvents.pointerClickHandler);
        ExecuteEvents.Execute<IPointerDownHandler>(go, pointer(go, 10, 10), ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute<IPointerClickHandler>(go, pointer(go, 300, 10), ExecuteEvents.pointerClickHandler); // moved away: no tap
        Assert.Equal(1, taps);
        ExecuteEvents.Execute<IPointerDownHandler>(go, pointer(go, 10, 10), ExecuteEvents.pointerDownHandler); // released off the sheet: no click event
        Engine.RunFrames(30);
        ExecuteEvents.Execute<IPointerDownHandler>(go, pointer(go, 10, 10), ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute<IPointerClickHandler>(go, pointer(go, 10, 10), ExecuteEvents.pointerClickHandler);
        Assert.Equal(2, taps);

#pragma warning disable CS0618
        var press = new GameObject("Waypoint").AddComponent<OnLongPressCommand>();
#pragma warning restore CS0618
        int longPresses = 0, ended = 0;
        press.longPressEvents.AddListener(() => longPresses++);
        press.longPressEndedEvents.AddListener(() => ended++);
        Input.mousePosition = new Vector3(50, 50);
        ExecuteEvents.Execute<IPointerDownHandler>(press.gameObject, pointer(press.gameObject, 50, 50), ExecuteEvents.pointerDownHandler);
        Engine.RunFrames(20);
        Assert.Equal(0, longPresses);
        Engine.RunFrames(20);
        Assert.Equal(1, longPresses);
        ExecuteEvents.Execute<IPointerUpHandler>(press.gameObject, pointer(press.gameObject, 50, 50), ExecuteEvents.pointerUpHandler);
        Assert.Equal(1, ended);

        var placeholder = new GameObject("Door").AddComponent<CommandPlaceholder>();
        Assert.True(ExecuteEvents.Execute<IPointerClickHandler>(placeholder.gameObject, pointer(placeholder.gameObject, 0, 0), ExecuteEvents.pointerClickHandler));

        var host = SimpleUiScreen.getOrAddScreen("MainScreen");
        host.killAppOnLastScreenClosed = true;
        host.show("First", (ui, f, target) => target.aEx_addChild(f.newText("first screen")));
        host.show("Second", (ui, f, target) => target.aEx_addChild(f.newText("second screen")));
        host.show("Third", (ui, f, target) => {
            var button = target.aEx_addChild(f.newButton("Close", _ => { }));
#pragma warning disable CS0618
            button.GetComponent<Button>().onClick.AddListener(button.AddComponent<OnClickCancelCloseCommand>().OnCancelClose);
#pragma warning restore CS0618
        });
        Engine.RunFrames(2);
        click("Close");
        Engine.RunFrames(2);
        Assert.True(showsText("second screen"));
        Input.simulateKey(KeyCode.Escape, true);
        Input.simulateKey(KeyCode.Escape, false);
        Engine.RunFrames(2);
        Assert.True(showsText("first screen"));
        Assert.False(Engine.quitRequested);
        ExecuteEvents.Execute<ICancelHandler>(host.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.cancelHandler); // cancel key of the event system
        Engine.RunFrames(2);
        Assert.True(Engine.quitRequested); // back on the last screen quits
    }

    [Fact]
    public void gps_connectsWithAFix_timesOutWithoutOne() {
        Input.location.simulateDevice(true, 48.137f, 11.575f, 520f, 5f, 2f);
        bool connected = false;
        string failed = null;
        var gps = GpsLocationListener.instance(true);
        gps.onConnectionFailed = m => failed = m;
        gps.startGpsListener(() => connected = true);
        Engine.RunFrames(60);
        Assert.False(connected); // still initializing
        Assert.True(Engine.RunUntil(() => connected, 5));
        Assert.True(GpsLocationListener.isGpsActive());
        Assert.Equal(48.137f, GpsLocationListener.GetCurrentGpsPos().latitude);
        Assert.Equal(11.575f, GpsLocationListener.GetCurrentGpsPos().longitude);

        GpsLocationListener.stopGpsListener();
        Input.location.simulateDevice(true, null, null); // indoors: no fix
        gps.timeoutDurationInSec = 3;
        connected = false;
        gps.startGpsListener(() => connected = true);
        Assert.True(Engine.RunUntil(() => failed != null, 10));
        Assert.Equal("Location service timed out during GPS start", failed);
        Assert.False(connected);

        GpsLocationListener.stopGpsListener();
        Input.location.simulateDevice(true, 48.137f, 11.575f); // outdoors again: a fix after 1 s
        failed = null;
        gps.startGpsListener(() => connected = true);
        Assert.True(Engine.RunUntil(() => connected || failed != null, 5));
        Assert.Null(failed);
        Assert.True(connected);
    }

    [Fact]
    public void translation_textsBelowTheSearcherShowTheSystemLanguage_laterTextsToo() {
        var culture = System.Globalization.CultureInfo.CurrentUICulture;
        System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
        try {
            var root = new GameObject("Dialog");
            root.AddComponent<TranslationTextSearcher>();
            var cancel = root.aEx_addChild(new GameObject("CancelText")).AddComponent<Text>();
            cancel.text = "Cancel";
            var name = root.aEx_addChild(new GameObject("Name")).AddComponent<Text>();
            name.text = "Ground floor";
            Engine.RunFrames(3);
            Assert.Equal("Abbrechen", cancel.text);
            Assert.Equal("Ground floor", name.text); // no translation: unchanged
            cancel.text = "Delete"; // a label changed later
            Assert.Equal("Löschen", cancel.text);
            var added = new GameObject("Later").AddComponent<Text>();
            added.text = "Yes";
            root.aEx_addChild(added.gameObject);
            Engine.RunFrames(3);
            Assert.Equal("Ja", added.text);
        } finally {
            System.Globalization.CultureInfo.CurrentUICulture = culture;
        }
    }

    [Fact]
    public void sentry_errorsKeptWhileOffline_sentWhenInternetNowAvailable() {
        int port = freePort(SocketType.Stream, ProtocolType.Tcp);
        var received = new System.Collections.Concurrent.ConcurrentQueue<string>();
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        System.Threading.Tasks.Task.Run(() => {
            try {
                while (listener.IsListening) {
                    var ctx = listener.GetContext();
                    using (var r = new StreamReader(ctx.Request.InputStream))
                        received.Enqueue(ctx.Request.Url.AbsolutePath + " " + ctx.Request.Headers["X-Sentry-Auth"] + " " + r.ReadToEnd());
                    ctx.Response.StatusCode = 200;
                    ctx.Response.Close();
                }
            } catch (Exception) { }
        });
        try {
            Application.internetReachability = NetworkReachability.NotReachable;
            ErrorTrackingViaSentrySetup.setupSentry("http://pubkey@127.0.0.1:" + port + "/42");
            Engine.RunFrames(2);
            Debug.LogError("Upload of project failed");
            Engine.RunFrames(30);
            Assert.Empty(received);

            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            EventBus.Broadcast("InternetNowAvailable");
            // other errors logged meanwhile (by earlier tests' background work) may be reported too
            Assert.True(Engine.RunUntil(() => received.Any(r => r.Contains("Upload of project failed")), 10));
            var report = received.First(r => r.Contains("Upload of project failed"));
            Assert.StartsWith("/api/42/store/ ", report);
            Assert.Contains("sentry_key=pubkey", report);
            Assert.Contains("\"message\":\"Upload of project failed\"", report);
            Assert.Contains("\"environment\":\"Production\"", report);
            EventBus.Broadcast("InternetNowAvailable");
            Engine.RunFrames(30);
            Assert.Single(received, r => r.Contains("Upload of project failed")); // sent once
        } finally {
            listener.Stop();
        }
    }

    static void near(float expected, float actual) { Assert.True(Math.Abs(expected - actual) < 0.5f, "expected " + expected + " got " + actual); }

    [Fact]
    public void promiseChain_radialLayout_scrollableGrid_parallax_colorPalette() {
        PlayerPrefs.DeleteKey("LoginScreenUI-stored-email"); // a device where nobody has signed in yet (other tests do)
#pragma warning disable CS0618
        int result = 0;
        new Promise<int>((resolve, reject) => resolve(2)).then(x => x * 10).then(x => x + 1).then((Action<int>)(r => result = r));
        Assert.True(Engine.RunUntil(() => result != 0, 5));
        Assert.Equal(21, result);
        result = 0;
        Promise<int>.resolve(new Promise<int>((resolve, reject) => resolve(7))).then((Action<int>)(r => result = r)); // resolved later, by the wrapped promise
#pragma warning restore CS0618
        Assert.True(Engine.RunUntil(() => result != 0, 5));
        Assert.Equal(7, result);

        var menu = new GameObject("RadialMenu");
        menu.AddComponent<RectTransform>().sizeDelta = new Vector2(300, 300);
        var items = Enumerable.Range(0, 4).Select(i => menu.aEx_addChild(new GameObject("item" + i))).ToList();
        var center = menu.aEx_addChild(new GameObject("center"));
        RadialLayoutGroup.placeInCenter(center);
        menu.AddComponent<RadialLayoutGroup>();
        Engine.RunFrames(180); // tweens of 1 s, staggered
        var expected = new[] { new Vector2(-100, 0), new Vector2(0, 100), new Vector2(100, 0), new Vector2(0, -100) };
        for (int i = 0; i < 4; i++) {
            near(expected[i].x, items[i].transform.localPosition.x);
            near(expected[i].y, items[i].transform.localPosition.y);
            Assert.Equal(Vector3.one, items[i].transform.localScale);
        }
        Assert.Equal(Vector3.zero, center.transform.localPosition);

        var grid = new GameObject("Grid");
        var gridRt = grid.AddComponent<RectTransform>();
        gridRt.sizeDelta = new Vector2(300, 100);
        var tile = new GameObject("Tile");
        tile.AddComponent<RectTransform>().sizeDelta = new Vector2(50, 25);
        var list = grid.AddComponent(Type.GetType("RenraVo.SimpleUi.UI.ScrollableList, RenraVo")); // obsolete as error for code, kept for scenes
        list.GetType().GetField("itemPrefab").SetValue(list, tile);
        list.GetType().GetField("itemCount").SetValue(list, 7);
        list.GetType().GetField("columnCount").SetValue(list, 3);
        Engine.RunFrames(1);
        Assert.Equal(7, grid.transform.childCount);
        near(150, gridRt.rect.height); // 3 rows of 50 (the tile's aspect at a column width of 100)
        var last = (RectTransform)grid.transform.GetChild(6);
        Assert.Equal("Grid item at (6,3)", last.name);
        near(100, last.rect.width);
        near(50, last.rect.height);

        var canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1000, 1000);
        var page = canvas.aEx_addChild(new GameObject("Page"));
        page.AddComponent<RectTransform>().sizeDelta = new Vector2(400, 200);
        page.transform.position = new Vector3(0, 800, 0);
        var picture = page.aEx_addChild(new GameObject("Picture"));
        picture.AddComponent<RectTransform>().sizeDelta = new Vector2(400, 800);
        picture.AddComponent<ParallaxEffectV2>();
        Engine.RunFrames(120);
        near(-150, picture.transform.localPosition.y); // page near the top: picture shifted down
        page.transform.position = new Vector3(0, 200, 0);
        Engine.RunFrames(120);
        near(150, picture.transform.localPosition.y); // scrolled down: shifted up

        var screen = SimpleUiScreen.getOrAddScreen("LoginScreen");
        screen.show(new LoginScreenUI(new LoginDelegate(), new List<SocialLoginElement>(), "Colors"), false);
        Engine.RunFrames(3);
        var border = find("email-border").GetComponent<Image>();
        var palette = screen.uiFactory.usedColors;
        Assert.Equal(palette.colorShadows, border.color);
        palette.colorShadows = new Color(0.1f, 0.2f, 0.3f, 1f);
        palette.OnValidate(); // the palette edited: every enforced color follows
        Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 1f), border.color);
        click("signin-button");
        Assert.Equal(palette.colorWarningText, border.color);
    }
}
