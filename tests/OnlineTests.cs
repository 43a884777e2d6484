// One test per online job of the app's start (JobWalkStart) against the backend stand-in (stubs/Servers/Backend.cs):
// log in, log out, the online project list, download, sync, upload, sharing and permissions.
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using GalroLia;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZentaFen;

// The steps the online tests share: the user, projects of this device and of another one, the web app's session.
public abstract class OnlineTestBase : EngineTest, IDisposable
{
    protected const string email = "ann@site.example", password = "secret1", userName = "Ann Builder";
    protected static readonly string[] user = { "--user", email + ":" + password + ":" + userName };

    // Frames in real time, as in the player: the server answers in real time.
    protected OnlineTestBase() {
        Engine.realTime = true;
    }

    public void Dispose() { Engine.realTime = false; }

    // A project made on the device from a sheet image (one per second: folders are named by time).
    protected static Project newProject(string sheetName) {
        Thread.Sleep(1000 - DateTime.Now.Millisecond + 20);
        var jpg = Path.Combine(Directory.CreateDirectory(dataDir).FullName, Guid.NewGuid().ToString("N") + ".jpg");
        File.WriteAllBytes(jpg, new Texture2D(64, 48).EncodeToJPG());
        TourManager.newProject(new FileX(jpg), out var project, out var sc, sheetName);
        Engine.RunFrames(2);
        return project;
    }

    // Uploads a project of this device through the app's upload (UploadHoloV3); true on success.
    protected static bool upload(Project p) {
        bool? done = null;
        if (!p.isStatusPendingUpload()) p.setStatus(HoloStatus.PENDING_UPLOAD);
        p.setStatus(HoloStatus.TOUR_STATUS_UPLOADING);
        p.startUploadingJWProject(ok => done = ok);
        Assert.True(Engine.RunUntil(() => done != null, 30), "upload did not finish");
        return done.Value;
    }

    // Another device of the logged-in user: it makes a project there and uploads it; the project is not on this device.
    protected static Project uploadFromAnotherDevice(string name) {
        var p = newProject("Plan of " + name);
        p.name = name;
        Assert.True(upload(p));
        var online = JsonNode.Parse(File.ReadAllText(Path.Combine(p.getProjectFolder(true).path, Project.DEFAULT_FILE_NAME)));
        ProjectStatusManager.deleteHoloFromDevice(p);
        Engine.RunFrames(2);
        return new Project { id = (string)online["id"], name = name };
    }

    // The project opened from the refreshed list, its details' upload clicked once the screen is set up, as a user sees it.
    protected static void clickUploadInDetails(Project p) {
        pullToRefresh();
        click(p.name);
        Assert.True(Engine.RunUntil(() => find("button-upload") != null, 5));
        Engine.RunFrames(2);
        click("button-upload");
    }

    // The user pulls the project list down (RefreshProjectListListener) and lets go.
    protected static void pullToRefresh() {
        var rt = find("RefreshListListener").GetComponent<RectTransform>();
        var was = rt.anchoredPosition;
        rt.anchoredPosition = new Vector2(was.x, -100);
        Engine.RunUntil(() => rt.GetComponent<RefreshProjectListListener>().refreshCurrentlyTriggered, 2);
        rt.anchoredPosition = was;
    }

    // Pulls to refresh until cond() holds (a pull while the list still loads is skipped by the app, and a page request
    // may take up to its timeout on a loaded machine): up to 6 pulls.
    protected static bool refreshUntil(Func<bool> cond) {
        for (int i = 0; i < 6; i++) {
            pullToRefresh();
            if (Engine.RunUntil(cond, 12)) return true;
        }
        return false;
    }

    protected static void startApp() {
        new GameObject("App").AddComponent<JobWalkStart>();
        Engine.RunFrames(5);
    }

    protected static bool showsOnline(string name) {
        var list = find("OnlineProjects");
        return list != null && list.GetComponentsInChildren<Text>().Any(t => t.text == name);
    }

    protected static bool showsLocal(string name) {
        var list = find("LocalProjects");
        return list != null && list.GetComponentsInChildren<Text>().Any(t => t.text == name);
    }

    protected static JsonObject serverProject(string id) {
        return JsonNode.Parse(File.ReadAllText(Path.Combine(serverData, "backend", "projects", id, "project.json"))).AsObject();
    }

    protected static JsonArray serverHistory(string id) {
        return JsonNode.Parse(File.ReadAllText(Path.Combine(serverData, "backend", "projects", id, "history.json"))).AsArray();
    }

    // Starts the app and logs in from the project list's login button.
    protected static void startAppAndLogIn() {
        startApp();
        Assert.True(Engine.RunUntil(() => find("LoginButton") != null && find("LoginButton").activeInHierarchy, 10)); // shown once the internet check answers
        click("LoginButton");
        Assert.True(logIn(email, password));
        Engine.RunFrames(60); // the first page comes (real time)
    }

    // A session of the web app (the owner's dashboard, another device) at the backend stand-in.
    protected static HttpClient webSession(string mail, string pw) {
        var c = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) {
            BaseAddress = UnityEngine.Networking.HostMap.Route(new Uri("https://app.sitetours.example/"))
        };
        var r = c.PostAsync("v1/auth/basicLogin", new FormUrlEncodedContent(new Dictionary<string, string> { ["userId"] = mail, ["password"] = pw })).Result;
        Assert.Equal("success", (string)JsonNode.Parse(r.Content.ReadAsStringAsync().Result)["status"]);
        return c;
    }

    protected static JsonObject post(HttpClient c, string path, JsonObject body) {
        var r = c.PostAsync(path, new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json")).Result;
        return JsonNode.Parse(r.Content.ReadAsStringAsync().Result).AsObject();
    }

    // Saves a project record as the web app does (its file is one uploaded before, e.g. another project's .holo).
    protected static JsonObject saveOnWeb(HttpClient c, JsonObject project) {
        var resp = post(c, "v2/projects", project);
        Assert.Equal("success", (string)resp["status"]);
        return resp["data"].AsObject();
    }

}

public class OnlineTests : OnlineTestBase
{
    [Fact]
    public void logIn_fromProjectList_showsUserInSidebar_andOnlineProjects() {
        using (startServers(user)) {
            startApp();
            click("LoginButton");
            Assert.True(logIn(email, password));
            Engine.RunFrames(60);
            var other = uploadFromAnotherDevice("Site office");
            Assert.True(refreshUntil(() => showsOnline("Site office")));
            click("SidebarButton");
            Engine.RunFrames(3);
            Assert.Equal(userName, textOf("Text-UserName"));
            Assert.Equal(email, textOf("Text-UserEmail"));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "user", "userDetails.txt")));
        }
    }

    [Fact]
    public void logIn_wrongPassword_andEmptyEmail_showTheScreensMessages() {
        using (startServers(user)) {
            startApp();
            click("LoginButton");
            Assert.False(logIn(email, "wrong"));
            Assert.True(Engine.RunUntil(() => shows("Login failed"), 5));
            Assert.True(shows("Please, check your email and password."));
            Assert.Null(UserManager.Instance.loggedInUser);
            click("ConfirmButton");
            Engine.RunFrames(2);
            type("email-inputField", "");
            click("signin-button");
            Engine.RunFrames(2);
            Assert.True(find("email-warning").activeInHierarchy);
        }
    }

    [Fact]
    public void forgotPassword_sendsTheResetRequest() {
        using (startServers(user)) {
            startApp();
            click("LoginButton");
            Assert.True(Engine.RunUntil(() => find("email-inputField") != null, 10));
            type("email-inputField", email);
            click("forgot-button");
            Assert.True(Engine.RunUntil(() => find("ConfirmButton") != null, 5));
            click("ConfirmButton");
            Assert.True(Engine.RunUntil(() => shows("Email sent!"), 10));
            Assert.Contains("to " + email + ": password reset link", File.ReadAllText(Path.Combine(serverData, "backend", "mails.log")));
        }
    }

    [Fact]
    public void logOut_fromSidebar_clearsUserAndHidesOnlineList() {
        using (startServers(user)) {
            startAppAndLogIn();
            click("SidebarButton");
            Engine.RunFrames(3);
            click("BtnLogout");
            Assert.True(Engine.RunUntil(() => UserManager.Instance.loggedInUser == null && find("NotLoggedIn") != null, 10));
            Assert.False(find("OnlineProjects")?.activeInHierarchy ?? false);
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "user", "userDetails.txt")));
            var sessions = JsonNode.Parse(File.ReadAllText(Path.Combine(serverData, "backend", "sessions.json"))).AsObject();
            Assert.Empty(sessions);
        }
    }
    [Fact]
    public void onlineList_leavesOutProjectsOnTheDevice_andSearchFiltersBothLists() {
        using (startServers(user)) {
            startAppAndLogIn();
            var yard = newProject("Yard plan");
            Assert.True(upload(yard));
            var web = webSession(email, password);
            var file = serverProject(yard.id)["fileUrl"].ToString();
            saveOnWeb(web, new JsonObject { ["name"] = "Harbour office", ["accessLevel"] = "public", ["fileUrl"] = file });
            saveOnWeb(web, new JsonObject { ["name"] = "Depot", ["accessLevel"] = "public", ["fileUrl"] = file });
            Assert.True(refreshUntil(() => showsOnline("Harbour office") && showsOnline("Depot")));
            Assert.True(showsLocal(yard.name));
            Assert.False(showsOnline(yard.name));
            find("SearchInput").GetComponent<InputField>().text = "HARB";
            Engine.RunFrames(3);
            Assert.True(showsOnline("Harbour office"));
            Assert.False(showsOnline("Depot") || showsLocal(yard.name));
        }
    }

    [Fact]
    public void onlineList_withoutConnection_showsNoInternet() {
        // The servers' host is down (nothing listens on port 1 of this machine) and the device has no connection.
        UnityEngine.Networking.HostMap.Set(UnityEngine.Networking.HostMap.DefaultSpec.Replace("http://localhost:5080", "http://localhost:1"));
        Application.internetReachability = NetworkReachability.NotReachable;
        startApp();
        Assert.True(Engine.RunUntil(() => find("NoInternetAvailable") != null, 10));
        Assert.Null(find("LoginButton"));
    }

    // The code asks for pages of 5 (RestV2ProjectsRoute.RecentProjectsList): 7 projects come as 5, then 2, newest first.
    [Fact]
    public void recentProjects_comeInPagesOfFive_newestFirst() {
        using (startServers(user)) {
            startApp();
            click("LoginButton");
            Assert.True(logIn(email, password));
            var web = webSession(email, password);
            for (int i = 1; i <= 7; i++) {
                saveOnWeb(web, new JsonObject { ["name"] = "P" + i, ["accessLevel"] = "public", ["fileUrl"] = "https://app.service.example/files/none" });
                if (i < 7) Thread.Sleep(1000 - DateTime.Now.Millisecond + 10); // one change time per second
            }
            var pages = new RestV2ProjectsRoute_Pages();
            pages.next();
            Assert.Equal(new[] { "P7", "P6", "P5", "P4", "P3" }, pages.names);
            pages.next();
            Assert.Equal(new[] { "P7", "P6", "P5", "P4", "P3", "P2", "P1" }, pages.names);
            pages.next(more: false); // past the last page
            Assert.Equal(new[] { "P7", "P6", "P5", "P4", "P3", "P2", "P1" }, pages.names);
        }
    }

    class RestV2ProjectsRoute_Pages
    {
        readonly UcHoloplayer.RestV2ProjectsRoute.RecentProjectsList list = new UcHoloplayer.RestV2ProjectsRoute.RecentProjectsList();
        public readonly List<string> names = new List<string>();
        public void next(bool more = true) {
            int before = names.Count;
            Exception error = null;
            list.loadNextPage(p => names.Add(p.name), (e, code) => error = e);
            Assert.Equal(more, Engine.RunUntil(() => names.Count > before || error != null, more ? 10 : 3));
            Engine.RunFrames(2);
            Assert.Null(error);
        }
    }

    [Fact]
    public void download_fullAndLayoutOnly_makesTheProjectsLocal() {
        using (startServers(user)) {
            startAppAndLogIn();
            var bridge = uploadFromAnotherDevice("Bridge");
            var tower = uploadFromAnotherDevice("Tower");
            Assert.True(refreshUntil(() => showsOnline("Bridge") && showsOnline("Tower")));
            click("Bridge");
            Assert.True(Engine.RunUntil(() => find("DownloadFullProj") != null, 5));
            click("DownloadFullProj");
            Assert.True(Engine.RunUntil(() => showsLocal("Bridge") && ProjectStatusManager.getTours().Any(x => x.first.id == bridge.id && x.first.isStatusSynced()), 20));
            Assert.False(JobWalkSettings.isDownloadLayoutOnlyEnabled());
            var folder = Path.Combine(Application.persistentDataPath, "ZenterioEu", "Projects", bridge.id);
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(folder, "floorplans")));
            Assert.True(File.Exists(Path.Combine(folder, "slides.json")));
            click("Tower");
            Assert.True(Engine.RunUntil(() => find("DownloadLayoutProj") != null, 5));
            click("DownloadLayoutProj");
            Assert.True(Engine.RunUntil(() => showsLocal("Tower") && ProjectStatusManager.getTours().Any(x => x.first.id == tower.id && x.first.isStatusSynced()), 20));
            Assert.True(JobWalkSettings.isDownloadLayoutOnlyEnabled());
            Assert.False(showsOnline("Bridge") || showsOnline("Tower"));
            JobWalkSettings.enableDownloadLayoutOnly(false);
        }
    }

    [Fact]
    public void download_wifiOnly_onMobileData_isRefused() {
        using (startServers(user)) {
            startAppAndLogIn();
            uploadFromAnotherDevice("Bridge");
            Assert.True(refreshUntil(() => showsOnline("Bridge")));
            JobWalkSettings.setUploadSettingsWiFiOnlyEnabled(true);
            try {
                Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
                click("Bridge");
                Assert.True(Engine.RunUntil(() => find("DownloadFullProj") != null, 5));
                click("DownloadFullProj");
                Assert.True(Engine.RunUntil(() => shows("The project cannot be downloaded. Please check if the device is connected to a WiFi."), 10));
                Assert.False(showsLocal("Bridge"));
            } finally {
                JobWalkSettings.setUploadSettingsWiFiOnlyEnabled(false);
            }
        }
    }

    // Another device saves a newer version: the start/refresh sync marks the local copy (online changes) and the
    // details screen's download button brings the new version.
    [Fact]
    public void sync_newerOnlineVersion_isShown_andDownloadedFromDetails() {
        using (startServers(user)) {
            startAppAndLogIn();
            var p = newProject("Hall plan");
            Assert.True(upload(p));
            var web = webSession(email, password);
            var online = serverProject(p.id);
            online["name"] = "Hall (renamed on the web)";
            Thread.Sleep(1000 - DateTime.Now.Millisecond + 10);
            saveOnWeb(web, online);
            Assert.True(refreshUntil(() => p.isStatusNeedToDownload()));
            click(p.name);
            Assert.True(Engine.RunUntil(() => find("button-download-project") != null, 5));
            click("button-download-project");
            Assert.True(Engine.RunUntil(() => p.isStatusSynced() && p.name == "Hall (renamed on the web)", 20));
            Assert.Equal((long)serverProject(p.id)["modifiedAt"], p.modifiedAt);
        }
    }

    [Fact]
    public void upload_fromDetails_leavesTheNewVersionOnTheServer() {
        using (startServers(user)) {
            startAppAndLogIn();
            var p = newProject("Basement");
            clickUploadInDetails(p);
            Assert.True(Engine.RunUntil(() => p.hasValidId() && p.isStatusSynced(), 30));
            var record = serverProject(p.id);
            Assert.Equal("public", (string)record["accessLevel"]);
            Assert.Single(serverHistory(p.id));
            var holo = new HttpClient().GetByteArrayAsync(UnityEngine.Networking.HostMap.Route(new Uri((string)record["fileUrl"]))).Result;
            using (var zip = new System.IO.Compression.ZipArchive(new MemoryStream(holo)))
                Assert.Contains("Basement", new StreamReader(zip.GetEntry("slides.json").Open()).ReadToEnd());
            Assert.Null(find("TOUR_STATUS_UPLOADING_project_" + p.id));
            // the upload moved the project to its id's folder: its sheet still opens in the HUD with its image
            Assert.True(Engine.RunUntil(() => find("button-main") != null, 10));
            Engine.RunFrames(3);
            click("button-main");
            Assert.True(Engine.RunUntil(() => find("FloorplanImage")?.GetComponent<Image>().sprite != null, 10));
        }
    }

    [Fact]
    public void upload_projectWithPhotos_leavesItsPhotosOnTheServer() {
        using (startServers(user)) {
            startAppAndLogIn();
            var p = PhotoSphereTests.projectWithPhotos("Photo shed");
            clickUploadInDetails(p);
            Assert.True(Engine.RunUntil(() => p.hasValidId() && p.isStatusSynced(), 30));
            var holo = new HttpClient().GetByteArrayAsync(UnityEngine.Networking.HostMap.Route(new Uri((string)serverProject(p.id)["fileUrl"]))).Result;
            using (var zip = new System.IO.Compression.ZipArchive(new MemoryStream(holo))) {
                var sources = System.Text.RegularExpressions.Regex.Matches(new StreamReader(zip.GetEntry("slides.json").Open()).ReadToEnd(), "\"sources\":\\[\"[^\"]+/files/(\\w+)\"");
                Assert.Equal(3, sources.Count);
                Assert.All(sources, m => Assert.True(File.Exists(Path.Combine(serverData, "backend", "files", m.Groups[1].Value))));
            }
        }
    }

    [Fact]
    public void sharing_linkAndPermissionSync() {
        using (startServers(user.Concat(new[] { "--user", "bob@site.example:pw2:Bob" }).ToArray())) {
            startApp();
            click("LoginButton");
            Assert.True(logIn("bob@site.example", "pw2"));
            Engine.RunFrames(60);
            var ann = webSession(email, password);
            var bob = webSession("bob@site.example", "pw2");
            // Bob's own upload gives a file; Ann saves a project of hers with it and shares it with Bob for writing.
            var own = newProject("Bob plan");
            Assert.True(upload(own));
            var shared = saveOnWeb(ann, new JsonObject { ["name"] = "Annex", ["accessLevel"] = "public", ["fileUrl"] = serverProject(own.id)["fileUrl"].ToString() });
            string id = (string)shared["id"];
            Assert.Equal("success", (string)post(ann, "v2/projects/" + id + "/share", new JsonObject { ["email"] = "bob@site.example", ["permissions"] = new JsonArray("read", "write") })["status"]);
            Assert.True(refreshUntil(() => showsOnline("Annex")));
            var opened = new List<string>();
            Application.LogCallback log = (msg, st, type) => { if (msg.StartsWith("Application.OpenURL: ")) opened.Add(msg); };
            Application.logMessageReceived += log;
            try {
                click("Annex");
                Assert.True(Engine.RunUntil(() => find("OpenInBrowserButton") != null, 5));
                click("OpenInBrowserButton");
                Engine.RunFrames(2);
            } finally { Application.logMessageReceived -= log; }
            Assert.Equal("Application.OpenURL: https://app.projects.example/app/?p=" + id, opened.Single());
            click("Annex");
            Assert.True(Engine.RunUntil(() => find("DownloadFullProj") != null, 5));
            click("DownloadFullProj");
            Assert.True(Engine.RunUntil(() => ProjectStatusManager.getTours().Any(x => x.first.id == id && x.first.isStatusSynced()), 20));
            var annex = ProjectStatusManager.getTours().First(x => x.first.id == id).first;
            // Ann takes the write permission away: the sync brings it, the details show the read-only text.
            post(ann, "v2/projects/" + id + "/share", new JsonObject { ["email"] = "bob@site.example", ["permissions"] = new JsonArray("read") });
            Assert.True(refreshUntil(() => !annex.hasWritePermission()));
            click("Annex");
            Assert.True(Engine.RunUntil(() => find("button-synced-project") != null, 5));
            Assert.StartsWith("You don't have edit-permissions for this project.", textOf("text-warning"));
            // Ann gives it back; SYNC PROJECT refreshes the permission.
            post(ann, "v2/projects/" + id + "/share", new JsonObject { ["email"] = "bob@site.example", ["permissions"] = new JsonArray("read", "write") });
            click("button-synced-project");
            Assert.True(Engine.RunUntil(() => annex.hasWritePermission(), 10));
        }
    }
}
