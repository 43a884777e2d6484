// 360 cameras against the camera stand-in (stubs/Servers/CameraDevice.cs and its protocol files): connect from the
// floor-plan HUD, capture to a waypoint, retake, cancel, lost connection, the camera's error screens, each camera
// type that Cam360Manager makes, the project's camera test screens.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using GalroLia;
using GalroLia.Algorithms;
using GalroLia.Osc;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZentaFen;

public abstract class CameraTest : EngineTest
{
    protected readonly List<string> toasts = new List<string>();
    protected static readonly HttpClient http = new HttpClient();
    protected string serverUrl;

    protected CameraTest() {
        Application.logMessageReceived += (c, s, t) => { if (c.StartsWith("Toast: ")) lock (toasts) toasts.Add(c.Substring(7)); };
        JobWalkSettings.setHDRInfoscreenShown(true);
        JobWalkSettings.setProcessingOnBgEnabled(false);
    }

    protected Microsoft.AspNetCore.Builder.WebApplication camera(params string[] args) {
        var s = startServers(new[] { "--camera-width", "512", "--camera-capture-ms", "600" }.Concat(args).ToArray());
        serverUrl = s.Urls.First();
        return s;
    }

    // Changes the camera's settings as the user would with the device (POST /camera-control/settings).
    protected void setCamera(string query) {
        var r = http.PostAsync(serverUrl + "/camera-control/settings?" + query, null).Result;
        Assert.True(r.IsSuccessStatusCode, r.Content.ReadAsStringAsync().Result);
    }

    protected string cameraGet(string path) { return http.GetStringAsync(serverUrl + path).Result; }

    // Runs frames until cond holds or realSeconds of real time pass (the camera shoots in real time).
    protected static bool until(Func<bool> cond, double realSeconds = 20) {
        var w = Stopwatch.StartNew();
        while (!cond()) {
            if (w.Elapsed.TotalSeconds > realSeconds) return false;
            Engine.Frame();
        }
        return true;
    }

    protected static bool shown(string text) {
        return UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.text == text && t.gameObject.activeInHierarchy);
    }

    protected static Project newProject(out SlideContainer sc) {
        Thread.Sleep(1000 - DateTime.Now.Millisecond + 20);
        var jpg = Path.Combine(Directory.CreateDirectory(dataDir).FullName, Guid.NewGuid().ToString("N") + ".jpg");
        File.WriteAllBytes(jpg, new Texture2D(800, 600).EncodeToJPG());
        TourManager.newProject(new FileX(jpg), out var project, out sc, "Ground floor");
        Engine.RunFrames(2);
        return project;
    }

    // The app from its start: the project's details, then its sheet in the floor-plan HUD.
    protected static Project openSheet(out SlideContainer sc) {
        var p = newProject(out _);
        FloorplanHudTests.openSheet(p);
        var shown = ProjectStatusManager.getTours().First(x => x.first.name == p.name).first;
        sc = TourManager.getSlideContainer(shown);
        return shown;
    }

    protected static void tapSheet(float x, float y) {
        var go = find("FloorplanImage");
        var e = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { pointerPress = go, pointerEnter = go, position = new Vector2(x, y), pressPosition = new Vector2(x, y) };
        UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.IPointerDownHandler>(go, e, UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
        UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.IPointerUpHandler>(go, e, UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
        UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.IPointerClickHandler>(go, e, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        Engine.RunFrames(2);
    }

    protected static List<Slide> waypoints(SlideContainer sc) {
        return sc.getFloorplanSlides().First().floorplanDetails.hotspotsV2.Select(h => sc.getSlideForId(h.sId)).ToList();
    }

    protected static FileX latestPhoto(Slide wp) {
        return wp.markerV3?.getLatestLocal360Photo()?.localPhotoFile;
    }

    // Width and height of a JPEG file (its SOF marker).
    protected static (int w, int h) jpegSize(FileX f) {
        var b = File.ReadAllBytes(f.getFullPath());
        Assert.True(b[0] == 0xFF && b[1] == 0xD8, "not a JPEG");
        for (int i = 2; i < b.Length - 9;) {
            int len = (b[i + 2] << 8) | b[i + 3];
            if (b[i + 1] == 0xC0 || b[i + 1] == 0xC2) return ((b[i + 7] << 8) | b[i + 8], (b[i + 5] << 8) | b[i + 6]);
            i += 2 + len;
        }
        throw new Exception("no frame header");
    }

    // A camera connected through the app's connect API (the connect screen's call), with the given type and address.
    protected static Cam360Connection connect(string type, string ip) {
        bool connected = false, notFound = false;
        ConnectCamInfoUIV3.connectOscIfNeeded(SimpleUiScreen.getOrAddScreen("MainScreen"), ui => connected = true, type, () => notFound = true, ip, 10000);
        Assert.True(until(() => connected || notFound), "no answer from the camera");
        Assert.True(connected, "camera not found");
        return Cam360Manager.getConnection();
    }

    // A new waypoint on the project's first sheet, as the HUD makes it while a camera is connected.
    protected static Slide newWaypoint(SlideContainer sc) {
        Slide wp = null;
        sc.getFloorplanSlides().First().createSlideWithRelativePos(sc, new Float4(0.3f, 0.4f, 0, 0), s => wp = s);
        Assert.NotNull(wp);
        wp.setSphereMarkerType();
        return wp;
    }
}

public class CameraTests : CameraTest
{
    [Fact]
    public void connect_fromTheHudsCaptureButton_notFoundThenConnectedWithHdrInfo() {
        JobWalkSettings.setHDRInfoscreenShown(false);
        using (camera("--camera-power", "off")) {
            openSheet(out var sc);
            Assert.Equal("360 camera not connected", textOf("CamConnectionStatusText"));
            tapSheet(300, 700);
            click("CaptureButton");
            Assert.True(until(() => find("Prefab_ConnectCamInfoUIV4") != null, 5));
            Assert.Equal("Continue with Ricoh Theta V", textOf("ButtonConnectText"));

            click("button-connect"); // the camera is off: the code's not-found path
            Assert.True(until(() => toasts.Contains("No camera connected to Wi-Fi!")));
            Assert.True(find("button-connect").GetComponent<Button>().interactable);

            setCamera("power=on");
            click("button-connect");
            Assert.True(until(() => toasts.Contains("360 camera connected")));
            Assert.True(until(() => find("Prefab_HDRInfoScreenUIV2") != null, 5));
            // the discovery of the first try may still find the camera and connect once more
            Assert.True(until(() => Cam360Manager.getConnection().isConnectedToCamera(), 5));
            click("checkbox-hdrOn");
            click("button-ok");
            Assert.True(until(() => cameraGet("/camera-control/settings").Contains("\"hdr\":true"), 5));
            Assert.True(JobWalkSettings.getHDREnabled());
            Assert.True(JobWalkSettings.getHDRInfoscreenShown());
            Assert.True(until(() => textOf("CamConnectionStatusText") == "360 camera connected", 5));
        }
    }

    [Fact]
    public void capture_newWaypoints_photoSavedShownAndRetaken() {
        using (camera()) {
            openSheet(out var sc);
            Assert.True(until(() => textOf("CamConnectionStatusText") == "360 camera connected")); // the HUD connects on its own
            tapSheet(300, 700);
            click("CaptureButton");
            Assert.True(until(() => waypoints(sc).Count == 1 && latestPhoto(waypoints(sc)[0]).isNotNullAndExists()));
            var wp = waypoints(sc)[0];
            var first = latestPhoto(wp);
            Assert.Equal((512, 256), jpegSize(first));
            var firstBytes = File.ReadAllBytes(first.getFullPath());
            Assert.True(until(() => find("bottom-panel-confirm") != null && find("bottom-panel-confirm").activeInHierarchy, 5));
            Assert.NotNull(find("Prefab_PhotoSphereUIV2"));
            Assert.NotNull(find("PhotoSphereGO").transform.Find(wp.slideName)); // the photo sphere of the waypoint

            click("bottom-ic-retake"); // retake: the photo is replaced by a new one
            click("button-retake");
            Assert.True(until(() => cameraGet("/camera-control/captures").Contains("\"number\":2,\"width\":512,\"height\":256,\"started\"")));
            Assert.True(until(() => latestPhoto(wp).isNotNullAndExists() && !File.ReadAllBytes(latestPhoto(wp).getFullPath()).SequenceEqual(firstBytes)));
            Assert.Single(wp.markerV3.getLocal360Photos());

            Assert.True(until(() => find("button-back")?.activeInHierarchy == true, 5)); // back once the new sphere shows
            click("button-back");
            Assert.True(until(() => find("Prefab_PhotoSphereUIV2") == null, 5));
            Assert.True(latestPhoto(wp).isNotNullAndExists());

            tapSheet(700, 1100); // a second waypoint from the HUD
            click("CaptureButton");
            Assert.True(until(() => waypoints(sc).Count == 2 && latestPhoto(waypoints(sc)[1]).isNotNullAndExists()));
        }
    }

    [Fact]
    public void capture_withBackgroundProcessing_slicedWhenThePhotoScreenCloses() {
        JobWalkSettings.setProcessingOnBgEnabled(true);
        Cam360Manager.createNewConnection(true); // the OSC camera, whichever type an earlier test connected
        var errors = new List<string>();
        Application.logMessageReceived += (c, s, t) => { if ((c + s).Contains("hasSlicesGO")) lock (errors) errors.Add(c); };
        using (camera("--camera-width", "4096")) {
            openSheet(out var sc);
            Assert.True(until(() => textOf("CamConnectionStatusText") == "360 camera connected"));
            tapSheet(300, 700);
            click("CaptureButton");
            Assert.True(until(() => waypoints(sc).Count == 1 && latestPhoto(waypoints(sc)[0]).isNotNullAndExists()));
            var wp = waypoints(sc)[0];
            Assert.True(until(() => find("bottom-panel-confirm") != null && find("bottom-panel-confirm").activeInHierarchy, 10));
            click("bottom-ic-confirm");
            Assert.True(until(() => find("Prefab_PhotoSphereUIV2") == null, 5));
            Assert.True(until(() => wp.hasAllSlicesCreated(), 30));
            Assert.Equal(new[] { "2x1:2", "1x1:1" }, wp.markerV3.slices.Select(p => p.dimX + "x" + p.dimY + ":" + p.localSources.Count));

            click("WP_" + wp.sId); // reopened from the HUD: the sphere from its slices, its name
            Engine.RunFrames(2);
            click("HistoryButton");
            Assert.True(until(() => find("SlideNameText")?.GetComponent<InputField>() != null, 5));
            Engine.RunFrames(5);
            Assert.Equal("Scene 1", wp.slideName);
            Assert.Equal(wp.slideName, textOf("SlideNameText"));
            Assert.False(find("noSphereText")?.activeInHierarchy ?? false);
            Assert.Empty(errors); // the photo screen's check for a sphere of slices
        }
    }

    [Fact]
    public void takePhoto_pollsStatusUntilDone_cancelEndsAsMinus2() {
        using (camera("--camera-capture-ms", "1500")) {
            var p = newProject(out var sc);
            connect(Cam360Manager.OSC_CONNECTION, "192.168.1.1");
            var wp = newWaypoint(sc);
            bool taken = false, cancelled = false;
            Action cancel = null;
            OscApiHelper.takePhotoOscV3(sc, p, wp, true, () => taken = true, ref cancel, () => cancelled = true, null);
            Assert.True(until(() => taken));
            Assert.Matches("\"polls\":([2-9]|\\d\\d)", cameraGet("/camera-control/captures")); // asked for the status until the photo was done
            Assert.Equal((512, 256), jpegSize(latestPhoto(wp)));

            var photo = latestPhoto(wp).getFullPath();
            taken = false;
            OscApiHelper.takePhotoOscV3(sc, p, wp, true, () => taken = true, ref cancel, () => cancelled = true, null);
            cancel();
            Assert.True(until(() => cancelled || taken));
            Assert.True(cancelled);
            Assert.False(taken);
            Assert.Equal(photo, latestPhoto(wp).getFullPath());
        }
    }

    [Fact]
    public void takePhoto_lostConnection_showsReconnectAndRetakes_videoModeShowsItsError() {
        using (camera("--camera-capture-ms", "1500")) {
            var p = newProject(out var sc);
            connect(Cam360Manager.OSC_CONNECTION, "192.168.1.1");
            var wp = newWaypoint(sc);
            bool taken = false;
            Action cancel = null, retake = null;
            retake = () => OscApiHelper.takePhotoOscV3(sc, p, wp, true, () => taken = true, ref cancel, null, retake);
            retake();
            Assert.True(until(() => cameraGet("/camera-control/captures").Contains("\"number\":1")));
            setCamera("power=off"); // the phone leaves the camera's Wi-Fi
            Assert.True(until(() => shown("WiFi connection lost! Trying to reconnect...")));
            setCamera("power=on");
            Assert.True(until(() => taken)); // reconnected and shot again
            Assert.True(latestPhoto(wp).isNotNullAndExists());
            Assert.False(shown("WiFi connection lost! Trying to reconnect..."));

            setCamera("mode=video");
            var wp2 = newWaypoint(sc);
            OscApiHelper.takePhotoOscV3(sc, p, wp2, true, () => taken = true, ref cancel, null, null);
            Assert.True(until(() => shown("Error: Your 360 camera is currently in video mode. Please change it to photo mode")));
            Assert.DoesNotContain(waypoints(sc), w => w == wp2); // the waypoint without a photo is removed
        }
    }

    [Fact]
    public void errorScreens_batteryVideoModeCalibrationOtherErrorsAndLowMemory() {
        foreach (var (args, expected) in new[] {
            (new[] { "--camera-battery", "0.2" }, "Your camera's battery level is LOW!"),
            (new[] { "--camera-mode", "video" }, "Currently your camera is in the <b>video mode</b>!"),
            (new[] { "--camera-error", "HIGH_TEMPERATURE" }, " - HIGH_TEMPERATURE"),
            (new[] { "--camera-error", "COMPASS_CALIBRATION" }, "Camera calibration needed!"),
        }) {
            using (camera(args)) {
                connect(Cam360Manager.OSC_CONNECTION, "192.168.1.1");
                Assert.True(until(() => shown(expected), 5), expected);
                click(expected == "Camera calibration needed!" ? "button-ok" : "OK");
                Engine.RunFrames(3);
                Assert.False(shown(expected));
                ConnectCamInfoUIV3.disconnectOscApi();
                Engine.RunFrames(2);
            }
        }
        OscErrorScreens.showLowMemorySizeScreen();
        Engine.RunFrames(3);
        Assert.True(shown("Your device is low on memory. This can affect the performance of Job Walk App"));
    }

    [Fact]
    public void stepScreens_procedureHintOpensTheSheet_disconnectHintEnds() {
        var p = newProject(out var sc);
        var ui = SimpleUiScreen.getOrAddScreen("MainScreen");
        ui.show(new StepInfoProcedureViaWiFiV2(p, sc));
        Engine.RunFrames(3);
        click("button-ok");
        Assert.True(Engine.RunUntil(() => find("WaypointContainer") != null, 10));
        bool done = false;
        ui.show(new StepDisconnectThetaWifiV2(s => done = true));
        Engine.RunFrames(3);
        Assert.NotNull(find("Prefab_StepDisconnectThetaWifiV2"));
        click("button-ok");
        Assert.True(done);
    }

    [Theory]
    [InlineData(Cam360Manager.OSC_CONNECTION, "theta-s", "192.168.1.1")]   // API level 1: session and camera.getImage
    [InlineData(Cam360Manager.OSC_CONNECTION, "gear360", null)]            // found by the address search
    [InlineData(Cam360Manager.INSTAPRO_OSC_CONNECTION, "insta-pro", null)]
    [InlineData(Cam360Manager.INSTAONE_OSC_CONNECTION, "insta-one-x", null)]
    [InlineData(Cam360Manager.FLY360_CONNECTION, "fly360", null)]
    [InlineData(Cam360Manager.VIRB_CONNECTION, "virb", null)]
    public void cameraTypes_connectAndDeliverAPhoto(string type, string model, string ip) {
        using (camera("--camera-model", model)) {
            var p = newProject(out var sc);
            var cam = connect(type, ip);
            Assert.Equal(type, cam.connectionType());
            var wp = newWaypoint(sc);
            bool taken = false, cancelled = false;
            Action cancel = null;
            OscApiHelper.takePhotoOscV3(sc, p, wp, true, () => taken = true, ref cancel, () => cancelled = true, null);
            Assert.True(until(() => taken || cancelled));
            if (model == "insta-one-x") {
                Assert.True(cancelled); // its code cannot stitch here and ends with "-2 Error stitching the image"
            } else {
                Assert.True(taken);
                Assert.Equal((512, 256), jpegSize(latestPhoto(wp)));
            }
        }
    }
    [Fact]
    public void connectScreen_modelPickedInTheDropdown_connectsItsType() {
        using (camera("--camera-model", "virb")) {
            bool connected = false;
            SimpleUiScreen.getOrAddScreen("Connect Cam Info").show(new ConnectCamInfoUIV3(ui => connected = true));
            Engine.RunFrames(3);
            Assert.True(find("vp-ThetaV").activeInHierarchy); // the first model's description
            Assert.Equal("Continue with Ricoh Theta V", textOf("ButtonConnectText"));
            var dropdown = find("Prefab_ConnectCamInfoUIV4").GetComponentInChildren<Dropdown>();
            dropdown.value = dropdown.options.FindIndex(o => o.text == "<b>Garmin VIRB</b>");
            Engine.RunFrames(2);
            Assert.Equal("Continue with Garmin VIRB", textOf("ButtonConnectText"));
            Assert.True(find("vp-Virb").activeInHierarchy);
            click("button-connect");
            Assert.True(until(() => connected));
            Assert.Equal(Cam360Manager.VIRB_CONNECTION, Cam360Manager.getConnection().connectionType());
            Assert.Contains("360 camera connected", toasts);
        }
    }

    [Fact]
    public void oscApiV2TestUi_sendsItsRequestsToTheCamera() {
        using (camera()) {
            var go = new GameObject("OscApiV2TestUi");
            go.AddComponent(typeof(OscApiHelper).Assembly.GetType("GalroLia.Osc.Test.OscApiV2TestUi"));
            go.AddComponent<SimpleUiScreen>();
            Engine.RunFrames(3);
            click("GET /osc/info");
            Assert.True(until(() => toasts.Any(t => t.Contains("\"model\":\"RICOH THETA V\""))));
            click("POST camera.takePicture via sendV2() with useHttpContinue=false"); // its request has no download handler to show the answer
            Assert.True(until(() => cameraGet("/camera-control/captures").Contains("\"done\":true")));
            click("POST camera.takePicture with useHttpContinue=true");
            Assert.True(until(() => toasts.Any(t => t.StartsWith("text=") && t.Contains("\"id\":\"2\""))));
            click("test post to https://reqres.in/api/users");
            Assert.True(until(() => toasts.Any(t => t.StartsWith("text=") && t.Contains("\"name\":\"Bob\"") && t.Contains("createdAt"))));
        }
    }

    [Fact]
    public void oscApiUITest_connectsAndShowsTheCamerasErrors() {
        using (camera("--camera-battery", "0.25")) {
            new GameObject("OscApiUITest").AddComponent<GalroLia.TestScripts.OscApiUITest>();
            Engine.RunFrames(3);
            Assert.True(shown("Waiting...."));
            Assert.True(until(() => toasts.Contains("360 camera connected")));
            Assert.True(until(() => shown("Your camera's battery level is LOW!"), 5));
        }
    }
}
