// Sheets and services from the web, as the user reaches them in the app, against the stand-in servers (stubs/Servers):
// Dropbox, Google Drive and Google Maps sheets, the app-update check, analytics, the web view, QR codes, mail and share.
using System;
using System.IO;
using System.Linq;
using System.Text;
using GalroLia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ZentaFen;

public class WebSourceTests : EngineTest
{
    static byte[] pdf() { return NewProjectTests.pdf(); }

    // A folder of this machine holding two plan photos, a PDF plan and a text file.
    static string plansFolder() {
        var dir = Directory.CreateDirectory(Path.Combine(dataDir, "cloud-" + Guid.NewGuid().ToString("N"), "Plans")).FullName;
        File.WriteAllBytes(Path.Combine(dir, "ground.jpg"), new Texture2D(64, 48).EncodeToJPG());
        File.WriteAllBytes(Path.Combine(dir, "first.jpeg"), new Texture2D(48, 64).EncodeToJPG());
        File.WriteAllBytes(Path.Combine(dir, "basement.pdf"), pdf());
        File.WriteAllText(Path.Combine(dir, "notes.txt"), "keys at the gate");
        return Path.GetDirectoryName(dir);
    }

    static bool shows(string text) { return UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.text == text && t.gameObject.activeInHierarchy); }

    // The check box in the list row that shows `text`.
    static void toggleRow(string text) {
        var row = UnityEngine.Object.FindObjectsOfType<Text>().Last(t => t.text == text).transform;
        Toggle toggle = null;
        for (; toggle == null && row != null; row = row.parent) toggle = row.GetComponentInChildren<Toggle>();
        ExecuteEvents.Execute<IPointerClickHandler>(toggle.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    // From the app's start: the new project's details, then the sheet source screen.
    static void newProjectUpToSheetSource(string name) {
        new GameObject("App").AddComponent<JobWalkStart>();
        Engine.RunFrames(5);
        click("NewProjectButton");
        Engine.RunFrames(3);
        type("input-projName", name);
        type("input-projArea", "250");
        type("input-projAddress", "2 Harbour Rd");
        click("button-upload");
        Engine.RunFrames(3);
    }

    // The settings screen, as the sidebar opens it.
    static void showSettings() {
        var settings = typeof(JobWalkStart).Assembly.GetType("GalroLia.UI.JWSettingsScreenV2").GetMethod("newSettingsUiScreen").Invoke(null, null);
        JobWalkStart.getMainScreen().show((UiScreen)settings);
    }

    static Project projectNamed(string name) { return ProjectStatusManager.getTours().Select(x => x.first).First(x => x.name == name); }

    [Fact]
    public void dropbox_twoJpegsAndAPdf_becomeThreeSheets_otherTypesRefused() {
        using (startServers("--dropbox-folder", plansFolder())) {
            newProjectUpToSheetSource("Harbour");
            click("dropBoxLine");
            Assert.True(Engine.RunUntil(() => shows("Plans"), 60), "the Dropbox root after sign-in");
            click("Plans");
            Assert.True(Engine.RunUntil(() => shows("ground.jpg"), 60));
            Assert.True(shows("basement.pdf") && shows("first.jpeg") && shows("notes.txt"));

            toggleRow("notes.txt");
            Engine.RunFrames(3);
            Assert.True(shows("Unsupported type"));
            click("OK");
            Engine.RunFrames(3);

            toggleRow("ground.jpg");
            toggleRow("first.jpeg");
            toggleRow("basement.pdf");
            click("Select");
            Assert.True(Engine.RunUntil(() => find("SheetNameCaption") != null, 120), "the floor-plan HUD");
            var sheets = TourManager.getSlideContainer(projectNamed("Harbour")).getFloorplanSlides().Select(s => s.slideName).OrderBy(n => n).ToList();
            Assert.Equal(new[] { "basement.jpg", "first.jpeg", "ground.jpg" }, sheets);

            // settings: unlink the account
            showSettings();
            Engine.RunFrames(3);
            Assert.Equal("Logout from Dropbox \n(user@dropbox.example)", textOf("text-logoutDropBox"));
            click("button-logoutDropBox");
            Engine.RunFrames(3);
            Assert.False(UcDropbox.DropBoxClientV2.isLinked());
            Assert.False(UcDropbox.DropBoxClientV2.getInstance().IsAuthorized);
        }
    }

    [Fact]
    public void mapsArea_becomesASheetWithTheGpsCornersOfTheChosenArea() {
        using (startServers()) {
            newProjectUpToSheetSource("Quarry");
            click("mapLine");
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<OnlineMapsLocationService>() != null, 30), "the map");
            // the phone's GPS position, where the map centres first
            UnityEngine.Object.FindObjectOfType<OnlineMapsLocationService>().position = new Vector2(6.0838f, 50.7753f);
            Assert.True(Engine.RunUntil(() => find("button-crop-white") != null && find("button-crop-white").activeInHierarchy, 30));
            Assert.True(shows("Click the crop icon to select an area.\nThen adjust the crop box on the map to crop the area you want to use as a sheet."));
            Engine.RunFrames(120); // the map centres on the user's position
            click("button-crop-white");
            Engine.RunFrames(2);
            var box = find("2dCropboxui").GetComponent<RenraVo.SimpleUi.Controls.Cropbox2d>();
            Vector3 bl = box.getHandle1Position(), tr = box.getHandle2Position();
            type("input-floorplan-name", "Quarry map");
            click("button-footer-confirm");
            Assert.True(Engine.RunUntil(() => find("SheetNameCaption") != null, 30), "the floor-plan HUD");

            var sheet = TourManager.getSlideContainer(projectNamed("Quarry")).getFloorplanSlides().Single();
            Assert.Equal("Quarry map", sheet.slideName);
            var gps = sheet.floorplanDetails.gpsCoords;
            // the map (1024 px square, zoom 11, 256 px tiles) fills the portrait screen's height: degrees of longitude per screen pixel
            double mapPx = 1024.0 / Screen.height, degPerPx = mapPx * 360 / (256 * Math.Pow(2, 11));
            Assert.Equal((tr.x - bl.x) * degPerPx, gps.bottomRightLon - gps.topLeftLon, 4);
            Assert.Equal(6.0838, (gps.topLeftLon + gps.bottomRightLon) / 2, 3);
            Assert.Equal(50.7753, (gps.topLeftLat + gps.bottomRightLat) / 2, 3);
            Assert.True(gps.topLeftLat > gps.bottomRightLat);
            // north-south extent by Web Mercator: pixels to metres at this latitude
            double metresPerPx = 40075016.686 * Math.Cos(50.7753 * Math.PI / 180) / (256 * Math.Pow(2, 11)) * mapPx;
            double heightKm = OnlineMapsUtils.DistanceBetweenPointsD(new Vector2(6.0838f, gps.topLeftLat), new Vector2(6.0838f, gps.bottomRightLat));
            Assert.Equal((tr.y - bl.y) * metresPerPx / 1000, heightKm, 1);
        }
    }

    static string versionsFolder(string version) {
        var dir = Directory.CreateDirectory(Path.Combine(dataDir, "updates-" + Guid.NewGuid().ToString("N"), "downloads")).FullName;
        File.WriteAllText(Path.Combine(dir, "jobWalkVersions.txt"), "{\"id\":\"jobwalk\",\"latestVersions\":[{\"appIdentifierPackage\":\"" + Application.identifier
            + "\",\"platform\":\"Linux\",\"version\":\"" + version + "\",\"updateUrl\":\"https://downloads.sitetours.example/jobwalk-" + version + ".zip\"}]}");
        return Path.GetDirectoryName(dir);
    }

    static string[] openedUrls(Action a) {
        var urls = new System.Collections.Generic.List<string>();
        Application.LogCallback log = (text, trace, type) => { if (text.StartsWith("Application.OpenURL: ")) urls.Add(text.Substring(21)); };
        Application.logMessageReceived += log;
        try { a(); } finally { Application.logMessageReceived -= log; }
        return urls.ToArray();
    }

    static bool updateBannerFor(string installed, string listed) {
        string before = Application.version;
        Application.version = installed;
        try {
            using (startServers("--updates-folder", versionsFolder(listed))) {
                new GameObject("App").AddComponent<JobWalkStart>();
                Engine.RunFrames(5);
                Engine.RunUntil(() => find("NewVersionReadyToDownload") != null && find("NewVersionReadyToDownload").activeInHierarchy, 5);
                return find("NewVersionReadyToDownload") != null && find("NewVersionReadyToDownload").activeInHierarchy;
            }
        } finally {
            Application.version = before;
        }
    }

    [Fact]
    public void updateCheck_newerVersionServed_showsTheBanner_whoseButtonOpensTheUpdate() {
        Assert.True(updateBannerFor("2.3.0", "2.4.0"));
        var urls = openedUrls(() => click("DownloadButton"));
        Assert.Equal(new[] { "https://downloads.sitetours.example/jobwalk-2.4.0.zip" }, urls);
    }

    [Fact]
    public void updateCheck_comparesVersionsByNumber() {
        Assert.True(updateBannerFor("2.9.0", "2.10.0"));
        Engine.Reset();
        MainThread.getInstance();
        Assert.False(updateBannerFor("2.10.0", "2.9.0"));
        Engine.Reset();
        MainThread.getInstance();
        Assert.False(updateBannerFor("2.10.0", "2.10.0"));
    }

    // The Drive import screen; the current sheet-source screen offers no Drive line, so it is opened as its predecessor did.
    static void showDriveImport() {
        new GameObject("App").AddComponent<JobWalkStart>();
        Engine.RunFrames(5);
        var screen = (UiScreen)Activator.CreateInstance(typeof(JobWalkStart).Assembly.GetType("GalroLia.GoogleDriveJWUi"), null, null, true);
        JobWalkStart.getMainScreen().show(screen);
    }

    [Fact]
    public void googleDrive_signIn_pickAJpegAndAPdf_becomeTwoSheets() {
        var drive = plansFolder();
        using (startServers("--drive-folder", drive)) {
            GoogleDriveClient.instance().logOutFromGoogleDrive();
            showDriveImport();
            Assert.True(Engine.RunUntil(() => shows("Plans"), 60), "the Drive root after sign-in");
            Assert.Equal("user@gmail.example", GoogleDriveClient.instance().getLoggedInUser());
            click("Plans");
            Assert.True(Engine.RunUntil(() => shows("ground.jpg"), 60));
            toggleRow("notes.txt");
            Engine.RunFrames(3);
            Assert.True(shows("Unsupported type"));
            click("OK");
            Engine.RunFrames(3);
            toggleRow("ground.jpg");
            toggleRow("first.jpeg");
            toggleRow("basement.pdf");
            File.Delete(Path.Combine(drive, "Plans", "first.jpeg")); // its download fails: the others still come
            click("Select");
            Assert.True(Engine.RunUntil(() => find("SheetNameCaption") != null, 120), "the floor-plan HUD");
            var sheetsOfEachProject = ProjectStatusManager.getTours().Select(x => string.Join(",", TourManager.getSlideContainer(x.first)
                .getFloorplanSlides().Select(sl => sl.slideName).OrderBy(n => n)));
            Assert.Contains("basement.jpg,ground.jpg", sheetsOfEachProject);

            showSettings();
            Engine.RunFrames(3);
            Assert.Equal("Logout from GoogleDrive \n(user@gmail.example)", textOf("text-logoutGDrive"));
            click("button-logoutGDrive");
            Engine.RunFrames(3);
            Assert.False(GoogleDriveClient.instance().isLoggedIn());
        }
    }

    [Fact]
    public void signInCancelled_driveScreenCloses_dropboxScreenStaysWaiting() {
        using (startServers("--google-consent", "deny", "--dropbox-consent", "deny")) {
            GoogleDriveClient.instance().logOutFromGoogleDrive();
            showDriveImport();
            Assert.True(Engine.RunUntil(() => shows("Can't connect to GoogleDrive: access_denied"), 30));
            Assert.False(GoogleDriveClient.instance().isLoggedIn());
            Engine.RunFrames(30);
            Assert.NotNull(find("NewProjectButton")); // back on the project list

            click("NewProjectButton");
            Engine.RunFrames(3);
            type("input-projName", "Yard");
            type("input-projArea", "80");
            type("input-projAddress", "3 Dock Ln");
            click("button-upload");
            Engine.RunFrames(3);
            click("dropBoxLine");
            Engine.RunFrames(300);
            Assert.True(shows("Choose A Sheet"));
            Assert.False(UcDropbox.DropBoxClientV2.isLinked());
        }
    }

    static string[] analyticsHitsWhileUsingTheApp(bool allowed) {
        int before = SA.Analytics.Google.Client.sentHits.Count;
        JobWalkSettings.setEnableAnalytics(allowed);
        using (startServers()) {
            new GameObject("App").AddComponent<JobWalkStart>();
            Engine.RunFrames(5);
            click("NewProjectButton");
            Engine.RunFrames(5);
        }
        return SA.Analytics.Google.Client.sentHits.Skip(before).ToArray();
    }

    [Fact]
    public void analytics_screensAndEventsTracked_onlyWhenTheSettingAllowsIt() {
        try {
            var hits = analyticsHitsWhileUsingTheApp(true);
            Assert.Contains("v=1&t=screenview&cd=VelvatroProjectListV3", hits);
            Assert.Contains("v=1&t=screenview&cd=UploadProjectUIV2", hits);
            Assert.Contains(hits, h => h.StartsWith("v=1&t=event&ec=UploadProjectUIV2&ea=createUi"));
            Engine.Reset();
            MainThread.getInstance();
            Assert.Empty(analyticsHitsWhileUsingTheApp(false));
        } finally {
            JobWalkSettings.setEnableAnalytics(false);
        }
    }

    // A camera frame (bottom row first, as Unity's pixels) that shows a QR code holding `text` on a grey desk.
    static Texture2D cameraFrameWithQrCode(string text) {
        var matrix = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, 200, 200);
        var frame = new Texture2D(320, 240);
        var pixels = new Color32[320 * 240];
        for (int y = 0; y < 240; y++)
            for (int x = 0; x < 320; x++) {
                int qx = x - 60, qy = 239 - y - 20;
                bool inCode = qx >= 0 && qx < 200 && qy >= 0 && qy < 200;
                byte v = inCode ? (matrix[qx, qy] ? (byte)20 : (byte)235) : (byte)128;
                pixels[y * 320 + x] = new Color32(v, v, v, 255);
            }
        frame.SetPixels32(pixels);
        frame.Apply();
        return frame;
    }

    [Fact]
    public void qrCode_inTheCameraFrame_isReadByTheLoginScreen_andItsCodeBecomesTheSession() {
        HTTP.CookieJar.Instance.ClearCookies();
        WebCamTexture.sceneInView = cameraFrameWithQrCode("https://link.sitetours.example/l/Q7xK2pLm9TzR");
        try {
            JobWalkStart.getMainScreen().show((UiScreen)Activator.CreateInstance(typeof(JobWalkStart).Assembly.GetType("UcHoloplayer.UI.LoginUi"), new Action<bool, UcHoloplayer.DataModel.HoloUser>((ok, user) => { })));
            Assert.True(Engine.RunUntil(() => HTTP.CookieJar.Instance.HasCookie("JSESSIONID"), 10));
            Assert.Equal("Q7xK2pLm9TzR", HTTP.CookieJar.Instance.getCookies("JSESSIONID").First().value);
        } finally {
            WebCamTexture.sceneInView = null;
        }
    }

    [Fact]
    public void webView_loginPageLoaded_itsSessionCookieFound_closesTheView() {
        var log = new System.Collections.Generic.List<string>();
        Application.LogCallback onLog = (text, trace, type) => { lock (log) log.Add(text); };
        Application.logMessageReceived += onLog;
        try {
            using (startServers()) {
                HTTP.CookieJar.Instance.ClearCookies();
                new GameObject("WebViewTests").AddComponent<UcWebView.Tests.WebViewTests>();
                Engine.RunFrames(3);
                click("Show login");
                Assert.True(Engine.RunUntil(() => { lock (log) return log.Contains("onWebViewClosed"); }, 30));
                lock (log) Assert.Contains("Now logged in", log);
                var cookie = HTTP.CookieJar.Instance.getCookies("JSESSIONID").Single();
                Assert.Equal(".portal.example", cookie.domain);
                Assert.Matches("^[0-9A-F]{32}$", cookie.value);
            }
        } finally {
            Application.logMessageReceived -= onLog;
        }
    }

    [Fact]
    public void helpScreen_feedbackAndProblemReport_openAMailToSupport() {
        new GameObject("App").AddComponent<JobWalkStart>();
        Engine.RunFrames(5);
        click("SidebarButton");
        Engine.RunFrames(3);
        click("BtnHelp");
        Engine.RunFrames(3);
        var urls = openedUrls(() => { click("SendFeedbackButton"); click("ReportAProblemButton"); });
        Assert.Equal(new[] { "mailto:support@sitetours.example?subject=Feedback%20via%20JobWalk%20App",
            "mailto:support@sitetours.example?subject=Bug%20Report%20via%20JobWalk%20App" }, urls);
    }
}
