// Rules the floor-plan HUD rests on: waypoints kept relative to their sheet, filtered by category, marked done in time travel.
using System;
using System.Collections.Generic;
using System.Linq;
using GalroLia;
using GalroLia.Algorithms;
using RenraVo.SimpleUi;
using UcHoloplayer.DataModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZentaFen;

public class FloorplanRuleTests : EngineTest
{
    [Fact]
    public void relativePosition_isTheSameOnAScaledOrRotatedSheet() {
        Assert.Equal(new[] { 0.25f, 0.25f }, new[] { AlgoFloorplanManager.toRelativeV2(new Vector3(300, 150), 1200, 600).x, AlgoFloorplanManager.toRelativeV2(new Vector3(300, 150), 1200, 600).y });
        var half = AlgoFloorplanManager.toRelativeV2(new Vector3(150, 75), 600, 300); // the same plan at half the size
        Assert.Equal(0.25f, half.x);
        Assert.Equal(0.25f, half.y);
        var turned = AlgoFloorplanManager.toRelativeV2(new Vector3(150, 300), 600, 1200); // a sheet turned by 90°: width and height swap
        Assert.Equal(0.25f, turned.x);
        Assert.Equal(0.25f, turned.y);

        // on the HUD a marker sits at its relative position times the sheet's size, whatever the zoom
        var p = PhotoSphereTests.projectWithPhotos("Scale house");
        FloorplanHudTests.openSheet(p);
        var sc = TourManager.getSlideContainer(ProjectStatusManager.getTours().First(x => x.first.name == p.name).first);
        var h = sc.getFloorplanSlides().First().floorplanDetails.hotspotsV2[0];
        find("FloorplanImage").transform.localScale = new Vector3(3, 3, 1); // zoomed in
        var rt = find("WP_" + h.sId).GetComponent<RectTransform>();
        var size = find("WaypointContainer").GetComponent<RectTransform>().rect.size;
        Assert.Equal(new Vector2(80, 60), size); // the sheet image's pixels
        Assert.Equal(h.x * 80, rt.anchoredPosition.x, 3);
        Assert.Equal(h.y * 60, rt.anchoredPosition.y, 3);
    }

    [Fact]
    public void waypoints_filteredByCategory_andDoneInTimeTravel() {
        var p = PhotoSphereTests.projectWithPhotos("Filter house");
        openDetails(p.name);
        var shown = ProjectStatusManager.getTours().First(x => x.first.name == p.name).first;
        var sc = TourManager.getSlideContainer(shown);
        var wps = sc.getFloorplanSlides().First().floorplanDetails.hotspotsV2.Select(x => sc.getSlideForId(x.sId)).ToList();
        wps[0].labels = new Labels { used = new List<Label> { sc.labels.allowedToUse[1] } }; // Plumbing
        wps[1].labels = new Labels { used = new List<Label> { sc.labels.allowedToUse[0] } }; // Electrical
        click("button-main"); // the sheet in time-travel mode: it has waypoints
        Engine.RunFrames(5);

        // a new capture of the third place, after this walk began (a time-travel child)
        var child = new Slide(sc);
        child.setDefault360SlideAttributes();
        child.setTimeStamp(DateTime.Now.AddMinutes(10));
        wps[2].addSlide(child);

        click("FiltersButton");
        Engine.RunFrames(3);
        var electrical = UnityEngine.Object.FindObjectsOfType<Text>().Single(t => t.name == "FilterName" && t.text == "Electrical").transform.parent;
        var toggle = electrical.GetComponent<Toggle>();
        Assert.True(toggle.isOn);
        toggle.isOn = false; // Electrical off
        Engine.RunFrames(3);

        Image marker(int i) { return find("WP_" + wps[i].sId).GetComponent<Image>(); }
        Assert.Equal(AlgoFloorplanManager.getInactiveWaypointColor(), marker(1).color);
        Assert.Equal(AlgoFloorplanManager.getActiveWaypointColor(sc), marker(0).color);
        Assert.True(AlgoFloorplanManager.isInTimeTravelMode(wps[2], ZentaFen.FloorplanManagerV2.Mode.timetravel, ZentaFen.FloorplanManagerV2.timeTravelStartTime, 0));
        Assert.False(AlgoFloorplanManager.isInTimeTravelMode(wps[0], ZentaFen.FloorplanManagerV2.Mode.timetravel, ZentaFen.FloorplanManagerV2.timeTravelStartTime, 0));
        Assert.NotEqual(marker(0).sprite, marker(2).sprite); // the done icon for the place captured again
    }
}
