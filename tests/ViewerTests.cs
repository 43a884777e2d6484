// One test per job of the offline viewer (UcAfterLife.AfterLifeStart) and its project player, plus the player's rules.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using GalroLia.Algorithms;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UcAfterLife;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ZentaFen;

public class ViewerTests : EngineTest
{
    // A JPEG made at run time (2:1 for a 360 photo), in the test's data folder.
    static FileX jpg(int w, int h, Color c) {
        var t = new Texture2D(w, h);
        t.SetPixels(Enumerable.Repeat(c, w * h).ToArray());
        var path = Path.Combine(Directory.CreateDirectory(dataDir).FullName, Guid.NewGuid().ToString("N") + ".jpg");
        File.WriteAllBytes(path, t.EncodeToJPG());
        return new FileX(path);
    }

    // A project made on the device as the app makes one: two sheets with two scenes each, a 360 photo per scene; the
    // scenes of the first sheet have an older time-travel variant (a month back). Marked synced, as a finished download leaves it.
    internal static Project newProject(out SlideContainer sc, bool withCommands = false, bool synced = true, bool withScenes = true) {
        Thread.Sleep(1000 - DateTime.Now.Millisecond + 20); // project folders are named by the second
        TourManager.newProject(jpg(64, 48, Color.white), out var p, out sc, "Ground floor");
        TourManager.addAdditionalSheet(jpg(64, 48, Color.gray), p, sc, "First floor");
        var sheets = sc.getFloorplanSlides();
        int n = 0;
        foreach (var sheet in sheets) {
            for (int k = 0; k < (withScenes ? 2 : 0); k++) {
                var scene = AlgoFloorplanManager.createNewSlideObj(sheet, sc);
                scene.slideName = "Scene " + (++n);
                scene.setPositionOnFp(new Float4(0.25f + 0.5f * k, 0.5f, 0f, 0f), sheet);
                scene.addRelatedPhoto(photo(p, "scene" + n));
            }
        }
        for (int k = 0; withScenes && k < 2; k++) {
            var parent = sheets[0].slideNodesV2[k];
            var older = new Slide(sc);
            older.setDefault360SlideAttributes();
            older.slideName = parent.slideName + " (older)";
            older.setTimeStamp(parent.getTimeStampUtc().AddDays(-30));
            parent.addSlide(older);
            older.addRelatedPhoto(photo(p, "scene" + (k + 1) + "-older"));
        }
        if (withCommands) addCommandNodes(p, sheets[0].slideNodesV2[0], sheets[1].slideNodesV2[0]);
        bool saved = false;
        sc.updateStatus(p, _ => saved = true); // written after a delay, in the background
        Assert.True(Engine.RunUntil(() => saved, 10));
        if (!synced) return p;
        p.status = HoloStatus.Synced;
        p.saveToJson(_ => saved = false);
        Assert.True(Engine.RunUntil(() => !saved, 10));
        return p;
    }

    // Hotspots (the default tool's model) on a scene, one per command kind, as the web editor places them; a layer
    // "Pipes" that showHide switches; the files that attachFile and addSound open, in the project folder.
    static void addCommandNodes(Project p, Slide scene, Slide target) {
        Func<string, string, Action<HoloCommandValue>, Node> hotspot = (label, cmd, set) => {
            var v = new HoloCommandValue();
            set(v);
            return new Node { type = Node.TYPE_DEFAULT_TOOL, displayName = label, command = new HoloCommand { name = cmd, value = v } };
        };
        scene.nodes = new System.Collections.Generic.List<Node> {
            hotspot("Go to " + target.slideName, HoloCommand.CMD_TYPE_GOTO, v => v.slideNr = target.sId),
            hotspot("Website", HoloCommand.CMD_TYPE_OPEN_URL, v => v.url = "https://www.sitetours.example/help"),
            hotspot("Info", HoloCommand.CMD_TYPE_SHOW_INFO, v => v.info = "Fire exit behind the door"),
            hotspot("Warning", HoloCommand.CMD_TYPE_SHOW_WARNING, v => v.warningText = "Wet paint"),
            hotspot("Toggle pipes", HoloCommand.CMD_TYPE_SWITCH_VISIBILITY, v => v.groupIDs = new System.Collections.Generic.List<string> { "pipes" }),
            hotspot("Plan", HoloCommand.CMD_TYPE_ATTACH_FILE, v => { v.fileName = "attached.jpg"; v.fileType = "jpg"; }),
            hotspot("Mail", HoloCommand.CMD_TYPE_SEND_MAIL, v => v.mailAddress = "site@sitetours.example"),
            hotspot("Call", HoloCommand.CMD_TYPE_CALL_NUMBER, v => v.telNumber = "+15550100"),
            hotspot("Sound", HoloCommand.CMD_TYPE_ADD_SOUND, v => { v.fileName = "sound.wav"; v.fileType = "audio/wav"; v.urlToAudio = "https://app.sitetours.example/files/sound.wav"; }),
            hotspot("Table", HoloCommand.CMD_TYPE_SHOW_INFO, v => v.info = "{\"entries\":[{\"t\":0,\"table\":{\"Room\":\"Kitchen\",\"Status\":\"tiled\"}},{\"t\":2000,\"table\":{\"Room\":\"Kitchen\",\"Status\":\"painted\"}}]}"),
            new Node { type = Node.TYPE_MODEL_GROUP, displayName = "Pipes", groupId = "pipes", nodes = new System.Collections.Generic.List<Node> { new Node { type = Node.TYPE_DEFAULT_TOOL, displayName = "Pipe" } } },
        };
        jpg(40, 30, Color.red).copyTo(p.getProjectFolder().getChild("attached.jpg", false));
        File.WriteAllBytes(p.getProjectFolder().getChild("sound.wav", false).getFullPath(), wav(8000, 4000));
    }

    // A mono 16-bit PCM WAV of a tone, made at run time.
    static byte[] wav(int rate, int samples) {
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        w.Write(System.Text.Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + samples * 2); w.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
        w.Write(System.Text.Encoding.ASCII.GetBytes("data")); w.Write(samples * 2);
        for (int i = 0; i < samples; i++) w.Write((short)(8000 * Math.Sin(i * 0.3)));
        return m.ToArray();
    }

    static FileX photo(Project p, string name) {
        var dir = new FileX(p.getProjectFolder(), "SphereV3_" + name, true).createDirIfNeeded();
        var f = new FileX(dir, name + ".jpg", false);
        jpg(256, 128, Color.blue).copyTo(f);
        return f;
    }

    // The viewer started without a connection (its servers unreachable), unless servers are started.
    static void startViewer(bool online = false) {
        if (!online) UnityEngine.Networking.HostMap.Set(UnityEngine.Networking.HostMap.DefaultSpec.Replace("http://localhost:5080", "http://localhost:1"));
        new GameObject("AfterLifeStart").AddComponent<AfterLifeStart>();
        Engine.RunFrames(5);
    }

    // The login process without a connection: its toast, then the back key (the first one leaves full screen) to the list.
    static void leaveLoginForTheList() {
        Assert.True(Engine.RunUntil(() => shows("Please connect to the internet!"), 10), seen());
        Assert.True(Engine.RunUntil(() => !shows("Please connect to the internet!"), 10), seen());
        backToTheList();
    }

    // The back key until the list shows: the login process ("Offline Viewer") may come a few frames later, so back from it
    // too (once it has gone or stayed for a second: a back too many would quit the viewer).
    static void backToTheList() {
        back();
        Assert.True(Engine.RunUntil(() => {
            if (shows("Offline Viewer")) { back(); Engine.RunUntil(() => !shows("Offline Viewer"), 1); }
            return shows("Offline Projects");
        }, 10), seen());
    }

    // what the screen shows, for a failed wait
    static string seen() {
        return "quit: " + Engine.quitRequested + ", texts: " + string.Join(" | ", UnityEngine.Object.FindObjectsOfType<Text>().Select(t => t.text));
    }

    // The viewer from its start: the project opened from the list in the project player.
    static void openInThePlayer(Project p) {
        startViewer();
        leaveLoginForTheList();
        Assert.True(Engine.RunUntil(() => shows(p.name), 10));
        click(p.name);
        Engine.RunFrames(5);
    }

    static string activeScene() { return ZenterioV2.instance(false).mainZenterio.activeSlide.slideName; }

    static Dropdown dropdownIn(GameObject parent) { return parent.GetComponentInChildren<Dropdown>(); }

    // The active object at the end of this path (names joined by '/'), as the player finds it.
    static GameObject at(string path) {
        return UnityEngine.Object.FindObjectsOfType<Transform>().LastOrDefault(t => pathOf(t).EndsWith("/" + path))?.gameObject;
    }

    static string pathOf(Transform t) { return t.parent == null ? t.name : pathOf(t.parent) + "/" + t.name; }

    [Fact]
    public void theProjectPlayer_showsScenesBySceneListMiniMapAndTimeTravel_splitsTheScreen_andGoesBack() {
        var p = newProject(out var sc);
        openInThePlayer(p);
        Assert.Equal("Scene 1", activeScene());

        click("button-menu"); // the scene list
        click("Scene 2");
        Engine.RunFrames(3);
        Assert.Equal("Scene 2", activeScene());

        var timeTravel = dropdownIn(at("Prefab_TimeTravelDropDown/DropDownParent"));
        Assert.Equal(2, timeTravel.options.Count);
        timeTravel.value = 1; // the older variant
        Engine.RunFrames(3);
        Assert.Equal("Scene 2 (older)", activeScene());
        Assert.StartsWith("1 month", textOf("TT-Caption"));

        dropdownIn(find("FloorplanParentLayout").transform.parent.parent.gameObject).value = 1; // the mini map's sheet "First floor"
        Engine.RunFrames(3);
        var scene4 = sc.getFloorplanSlides()[1].slideNodesV2[1];
        clickOn(find(scene4.sId.ToString())); // its waypoint
        Engine.RunFrames(3);
        Assert.Equal("Scene 4", activeScene());

        clickOn(at("Prefab_TimeTravelDropDown/button")); // split screen
        Engine.RunFrames(3);
        Assert.NotNull(ZenterioV2.instance(false).splitScreenZenterio);
        click("lock-button");
        Assert.True(find("unlock-button").activeInHierarchy);

        clickOn(at("WrapperForPadding/HorizontalPanel/Image")); // back
        Engine.RunFrames(3);
        Assert.Null(ZenterioV2.instance(false));
        Assert.True(shows(p.name));
    }

    [Fact]
    public void theProjectList_searchesByName_andDeletesAProjectFromTheDevice() {
        var a = newProject(out _);
        var b = newProject(out _);
        startViewer();
        leaveLoginForTheList();
        Assert.True(shows(a.name) && shows(b.name));

        var caption = UnityEngine.Object.FindObjectsOfType<Text>().First(t => t.text == "Offline Projects").gameObject; // the search field once the search icon is clicked
        clickOn(caption.transform.parent.parent.GetChild(1).gameObject);
        caption.GetComponent<InputField>().text = b.name;
        Engine.RunFrames(3);
        Assert.False(shows(a.name));
        Assert.True(shows(b.name));
        caption.GetComponent<InputField>().text = "";
        Engine.RunFrames(3);
        Assert.True(shows(a.name));

        var row = UnityEngine.Object.FindObjectsOfType<Text>().First(t => t.text == a.name).transform.parent.parent;
        clickOn(row.GetChild(row.childCount - 1).gameObject); // its delete icon
        Assert.True(Engine.RunUntil(() => !shows(a.name), 5));
        Assert.False(a.getProjectFolder(false).exists);
        Assert.True(b.getProjectFolder(false).exists);
        Assert.False(Engine.quitRequested);
        back();
        Assert.True(Engine.quitRequested); // back on the list quits the viewer
    }

    static GameObject hotspot(string label) { return at("Node " + label + "/ToolDefault(Clone)Wrapper/ToolDefault(Clone)/Hotspot"); }

    [Fact]
    public void sceneHotspots_runTheirCommands() {
        var opened = new System.Collections.Generic.List<string>();
        Application.LogCallback onLog = (msg, trace, type) => { if (msg.StartsWith("Application.OpenURL: ")) opened.Add(msg.Substring(21)); };
        Application.logMessageReceived += onLog;
        try {
            var p = newProject(out var sc, withCommands: true);
            startViewer();
            leaveLoginForTheList();
            click(p.name);
            Assert.True(Engine.RunUntil(() => hotspot("Sound") != null, 10));

            clickOn(hotspot("Website"));
            clickOn(hotspot("Mail"));
            clickOn(hotspot("Call"));
            Assert.Equal(new[] { "https://www.sitetours.example/help", "mailto:site@sitetours.example?subject=", "tel:+15550100" }, opened);

            clickOn(hotspot("Info"));
            Assert.True(Engine.RunUntil(() => shows("Fire exit behind the door"), 5));
            clickOn(hotspot("Warning"));
            Assert.True(Engine.RunUntil(() => shows("Wet paint"), 5));

            var pipes = at("Layer Pipes");
            Assert.True(pipes.activeSelf);
            clickOn(hotspot("Toggle pipes"));
            Assert.False(pipes.activeSelf);

            clickOn(hotspot("Plan"));
            Assert.True(Engine.RunUntil(() => shows("attached.jpg"), 5));
            Assert.Equal(40, find("image").GetComponent<Image>().sprite.texture.width);

            clickOn(hotspot("Sound"));
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(a => a.isPlaying), 5));

            clickOn(hotspot("Table")); // an info table that changes on the node's timeline
            Assert.True(Engine.RunUntil(() => shows("tiled"), 5));
            Assert.True(Engine.RunUntil(() => shows("painted"), 5));

            clickOn(hotspot("Go to Scene 3"));
            Assert.True(Engine.RunUntil(() => activeScene() == "Scene 3", 5));
        } finally {
            Application.logMessageReceived -= onLog;
        }
    }

    [Fact]
    public void handOver_copiesTheProjectAndTheInstallersIntoThePickedFolder() {
        var p = newProject(out _);
        openInThePlayer(p);
        using (startServers()) {
            foreach (var installer in new[] { "win/HoloViewerEU_InstallerWin64.exe", "win/HoloViewerEU_InstallerWin32.exe", "mac/HoloViewerEU_InstallerMac.dmg" }) {
                var f = Path.Combine(serverData, "downloads.sitetours.example", "downloads", installer);
                Directory.CreateDirectory(Path.GetDirectoryName(f));
                File.WriteAllText(f, "installer " + installer);
            }
            var usb = Directory.CreateDirectory(Path.Combine(dataDir, "usb-" + Guid.NewGuid().ToString("N"))).FullName;
            SFB.StandaloneFileBrowser.chosen.Enqueue(new[] { usb }); // the folder the user picks
            {
                var helpIcon = at("WrapperForPadding/VerticalPanel/HorizontalPanel").transform;
                clickOn(helpIcon.GetChild(helpIcon.childCount - 1).gameObject);
                click("CHOOSE LOCATION");
                // the installers are downloaded by pool threads, which the pool adds in real time
                Assert.True(Engine.RunUntil(() => { Thread.Sleep(10); return UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.text.StartsWith("Your project has successfully been copied to ")); }, 30));
            }
            Assert.Equal("installer win/HoloViewerEU_InstallerWin64.exe", File.ReadAllText(Path.Combine(usb, "HoloViewer_InstallerWin64.exe")));
            Assert.True(File.Exists(Path.Combine(usb, "HoloViewer_InstallerMac.dmg")));
            var copy = Path.Combine(usb, p.getProjectFolder().getFileName());
            Assert.True(File.Exists(Path.Combine(copy, "slides.json")));
            Assert.True(File.Exists(Path.Combine(copy, "SphereV3_scene1", "scene1.jpg")));
        }
    }

    const string email = "ann@site.example", password = "secret1";

    // The viewer with its servers (frames in real time, as the servers answer in real time): the login process asks to log in.
    static void startViewerAndLogIn() {
        Engine.realTime = true;
        startViewer(online: true);
        Assert.True(logIn(email, password));
    }

    // A project that the app made and uploaded from another device of the user: two sheets; on the server only. (The
    // app's upload of 360 scenes does not finish here yet, see the report.)
    static string uploadedByTheApp() {
        var p = newProject(out _, synced: false, withScenes: false);
        bool? done = null;
        p.setStatus(HoloStatus.PENDING_UPLOAD);
        p.setStatus(HoloStatus.TOUR_STATUS_UPLOADING);
        p.startUploadingJWProject(ok => done = ok);
        Assert.True(Engine.RunUntil(() => done != null, 30) && done.Value, "upload failed");
        var id = p.id;
        ProjectStatusManager.deleteHoloFromDevice(p);
        Engine.RunFrames(2);
        return id;
    }

    [Fact]
    public void logIn_showsNoProjectReady_andSwitchAccountLogsOut() {
        using (startServers("--user", email + ":" + password + ":Ann Builder")) {
            try {
                startViewerAndLogIn();
                Assert.True(Engine.RunUntil(() => find("panel-switch-acc")?.activeInHierarchy == true, 10));
                Assert.False(find("button-proxy-settings")?.activeInHierarchy ?? false); // the server answers: no proxy needed
                click("SWITCH ACCOUNT");
                Assert.True(Engine.RunUntil(() => UcHoloplayer.UI.UserManager.Instance.loggedInUser == null && find("email-inputField") != null, 10));
            } finally { Engine.realTime = false; }
        }
    }

    [Fact]
    public void download_byProjectId_showsItsProgress_keepsTheProjectOnTheDevice_andAFailedOneItsError() {
        using (startServers("--user", email + ":" + password + ":Ann Builder")) {
            try {
                startViewerAndLogIn();
                var id = uploadedByTheApp();
                Assert.True(Engine.RunUntil(() => find("panel-switch-acc")?.activeInHierarchy == true, 10));
                backToTheList();
                click("Add"); // a project that is not there: its error
                Engine.RunFrames(3);
                type("InputField", "4711");
                click("DOWNLOAD");
                Assert.True(Engine.RunUntil(() => shows("Download failed"), 10));
                click("OK");
                Engine.RunFrames(3);

                click("Add");
                Engine.RunFrames(3);
                type("InputField", "https://app.sitetours.example/app/?p=" + id);
                click("DOWNLOAD");
                Assert.True(Engine.RunUntil(() => shows("Downloading your ZenteRio Project: " + "") || UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.text.StartsWith("Downloading your ZenteRio Project: ")), 10));
                Assert.True(Engine.RunUntil(() => ProjectStatusManager.getTours().FirstOrDefault(x => x.first.id == id)?.first.isStatusSynced() == true, 60));
                var local = ProjectStatusManager.getTours().First(x => x.first.id == id).first;
                Assert.Equal(new[] { "Ground floor", "First floor" }, TourManager.getSlideContainer(local).getFloorplanSlides().Select(s => s.slideName));
            } finally { Engine.realTime = false; }
        }
    }

    [Fact]
    public void timeTravel_keepsTheTimeWhenMovingToAnotherScene_andTheFirstSceneIsTheFirstSheetsFirst() {
        var p = newProject(out var sc);
        openInThePlayer(p);
        Assert.Equal("Scene 1", activeScene()); // the first scene of the first sheet
        click("button-menu");
        click("Scene 2");
        Engine.RunFrames(3);
        dropdownIn(at("Prefab_TimeTravelDropDown/DropDownParent")).value = 1; // a month back
        Engine.RunFrames(3);
        click("Scene 1"); // the time is kept: its variant of a month back
        Engine.RunFrames(3);
        Assert.Equal("Scene 1 (older)", activeScene());
        dropdownIn(at("Prefab_TimeTravelDropDown/DropDownParent")).value = 0; // back to now
        Engine.RunFrames(3);
        Assert.Equal("Scene 1", activeScene());
        click("Scene 2");
        Engine.RunFrames(3);
        Assert.Equal("Scene 2", activeScene());
    }

    [Fact]
    public void detailsController_opensTheProjectInThe3dPlayer_whichStepsThroughTheScenesOfASheet_andStopsAtTheEnds() {
        var p = newProject(out _);
        startViewer();
        IoC.inject<ZentaFen.Controller.HoloDetailsScreenController>(p).onOpenProjectClicked(SimpleUiScreen.getOrAddScreen("MainScreen"), p);
        Engine.RunUntil(() => Zenterio.instance?.activeSlide?.slideName == "Scene 1", 10); // the project is loaded in the background
        var player = Zenterio.instance;
        Assert.Equal("Scene 1", player.activeSlide.slideName);
        Assert.False(player.switchToPreviousSlide()); // the first scene of the sheet
        Assert.True(player.switchToNextSlide());
        Assert.Equal("Scene 2", player.activeSlide.slideName);
        Assert.False(player.switchToNextSlide()); // the last scene of the sheet
        Assert.Equal("Scene 2", player.activeSlide.slideName);
        Assert.True(player.switchToPreviousSlide());
        Assert.Equal("Scene 1", player.activeSlide.slideName);
        Assert.False(IoC.inject<ZentaFen.Controller.HoloDetailsScreenController>(p).allowEditProject());
    }

}
