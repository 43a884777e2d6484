// The floor-plan HUD as the app opens it: a project's sheet from its details, waypoints placed, moved and deleted.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using GalroLia;
using GalroLia.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using ZentaFen;

public class FloorplanHudTests : EngineTest
{
    static Project newProject(string sheetName, int w = 800, int h = 600) {
        Thread.Sleep(1000 - DateTime.Now.Millisecond + 20);
        var jpg = Path.Combine(Directory.CreateDirectory(dataDir).FullName, Guid.NewGuid().ToString("N") + ".jpg");
        File.WriteAllBytes(jpg, new Texture2D(w, h).EncodeToJPG());
        TourManager.newProject(new FileX(jpg), out var project, out var sc, sheetName);
        Engine.RunFrames(2);
        return project;
    }

    // The app from its start: the project's details, then its first sheet in the floor-plan HUD.
    internal static void openSheet(Project p) {
        openDetails(p.name);
        click("button-main");
        Assert.True(Engine.RunUntil(() => find("WaypointContainer") != null, 10));
        Engine.RunFrames(3);
    }

    protected static PointerEventData pointer(GameObject go, Vector2 at) {
        return new PointerEventData(EventSystem.current) { pointerPress = go, pointerEnter = go, position = at, pressPosition = at };
    }

    protected static void tap(string name, Vector2 at) {
        var go = find(name);
        var e = pointer(go, at);
        ExecuteEvents.Execute<IPointerDownHandler>(go, e, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute<IPointerUpHandler>(go, e, ExecuteEvents.pointerUpHandler);
        ExecuteEvents.Execute<IPointerClickHandler>(go, e, ExecuteEvents.pointerClickHandler);
        Engine.RunFrames(2);
    }

    static GameObject[] markers() {
        return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith("WP_")).Select(t => t.gameObject).ToArray();
    }

    [Fact]
    public void hud_placesMovesAndDeletesWaypoints() {
        var p = newProject("Ground floor");
        openSheet(p);
        var shown = ProjectStatusManager.getTours().First(x => x.first.name == p.name).first; // the list's copy of the project
        var sc = TourManager.getSlideContainer(shown);
        var sheet = sc.getFloorplanSlides().First();
        sc.usingCam360 = false; // no 360 camera here (the camera stand-in is tested in CameraTests): waypoints are placed without one
        foreach (var at in new[] { new Vector2(300, 700), new Vector2(500, 900), new Vector2(700, 1100) }) {
            tap("FloorplanImage", at);
            Assert.NotNull(find("selected"));
            click("CaptureButton");
            Engine.RunFrames(3);
        }
        Assert.Equal(3, sheet.floorplanDetails.hotspotsV2.Count);
        Assert.Equal(new[] { "Scene 1", "Scene 2", "Scene 3" }, sheet.floorplanDetails.hotspotsV2.Select(h => sc.getSlideForId(h.sId).slideName));

        click("BackButton"); // the sheet again from the details: its waypoints as markers
        Engine.RunFrames(3);
        click("button-main");
        Engine.RunFrames(5);
        Assert.Equal(3, markers().Length);

        // move: press and hold the first marker, then drag it
        var first = sheet.floorplanDetails.hotspotsV2[0];
        float x0 = first.x, y0 = first.y;
        var wp = find("WP_" + first.sId);
        var e = pointer(wp, Vector2.zero);
        ExecuteEvents.Execute<IPointerDownHandler>(wp, e, ExecuteEvents.pointerDownHandler);
        Engine.RunFrames(60);
        e.delta = new Vector2(40, -30);
        ExecuteEvents.Execute<IBeginDragHandler>(wp, e, ExecuteEvents.beginDragHandler);
        ExecuteEvents.Execute<IDragHandler>(wp, e, ExecuteEvents.dragHandler);
        ExecuteEvents.Execute<IEndDragHandler>(wp, e, ExecuteEvents.endDragHandler);
        ExecuteEvents.Execute<IPointerUpHandler>(wp, e, ExecuteEvents.pointerUpHandler);
        Assert.True(first.x > x0 && first.y < y0);
        Assert.Equal(HoloStatus.TOUR_STATUS_INIT, shown.status);

        // delete: select the second marker, its options, delete and confirm
        var second = sheet.floorplanDetails.hotspotsV2[1];
        click("WP_" + second.sId);
        Engine.RunFrames(2);
        click("OptionsButton");
        Engine.RunFrames(3);
        click("button-delete");
        Engine.RunFrames(3);
        click("ConfirmButton");
        Engine.RunFrames(3);
        Assert.Null(sc.getSlideForId(second.sId));
        Assert.Equal(2, sheet.floorplanDetails.hotspotsV2.Count);
        Assert.Equal(2, markers().Length);
    }

    [Fact]
    public void hud_optionsFilter_howTo_andTheTimeTravelPlanGate() {
        var p = PhotoSphereTests.projectWithPhotos("Gate house");
        openSheet(p);
        var shown = ProjectStatusManager.getTours().First(x => x.first.name == p.name).first;
        var sc = TourManager.getSlideContainer(shown);
        var hotspots = sc.getFloorplanSlides().First().floorplanDetails.hotspotsV2;

        // options, and its filter before the HUD's own filter was ever opened
        click("MoreButton");
        Engine.RunFrames(3);
        Assert.Equal("Gate house", textOf("ProjectNameText"));
        click("Filter");
        Engine.RunFrames(3);
        var filters = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "FilterName").Select(t => t.GetComponent<UnityEngine.UI.Text>().text).ToList();
        Assert.Contains("Electrical", filters);
        Assert.Contains("Plumbing", filters);
        SimpleUiScreen.getOrAddScreen("MenuOverlayV2").cancelAndCloseScreen();
        SimpleUiScreen.getOrAddScreen("MenuOverlayV2").cancelAndCloseScreen();
        Engine.RunFrames(3);

        // a location marker's how-to
        var marker = sc.getSlideForId(hotspots[2].sId);
        marker.labels = new Labels { used = new System.Collections.Generic.List<Label> { new Label("Location Marker") } };
        click("WP_" + marker.sId);
        Engine.RunFrames(2);
        click("HelpButton");
        Engine.RunFrames(3);
        Assert.NotNull(find("Button-Back"));
        click("Button-Back");
        Engine.RunFrames(5);

        // a new capture of a place (time travel) needs a plan with it: a user without one is shown the upgrade dialog
        UcHoloplayer.UI.UserManager.Instance.loggedInUser = new HoloUser { userId = "u1", subscrRoles = new System.Collections.Generic.List<string>() };
        click("WP_" + hotspots[0].sId);
        Engine.RunFrames(2);
        click("CaptureButton");
        Engine.RunFrames(3);
        Assert.Equal("Feature not allowed", textOf("DialogTitle"));
        Assert.Null(sc.getSlideForId(hotspots[0].sId).slideNodesV2?.FirstOrDefault()); // no new time-travel capture
    }
}
