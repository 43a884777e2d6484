// The 360 photo screen of a waypoint that holds a photo: opened from the floor-plan HUD, renamed, linked, tagged.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using GalroLia;
using GalroLia.Algorithms;
using GalroLia.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZentaFen;

public class PhotoSphereTests : EngineTest
{
    // A project on the device whose sheet has three waypoints, each with a 360 photo (2:1), as a capture or a download leaves it.
    internal static Project projectWithPhotos(string name) {
        Thread.Sleep(1000 - DateTime.Now.Millisecond + 20);
        var jpg = Path.Combine(Directory.CreateDirectory(dataDir).FullName, Guid.NewGuid().ToString("N") + ".jpg");
        File.WriteAllBytes(jpg, new Texture2D(80, 60).EncodeToJPG());
        TourManager.newProject(new FileX(jpg), out var project, out var sc, "Ground floor");
        project.name = name;
        var sheet = sc.getFloorplanSlides().First();
        var photo = new Texture2D(256, 128);
        for (int i = 0; i < 3; i++) {
            if (i > 0) Thread.Sleep(1000 - DateTime.Now.Millisecond + 20); // photos are named by the second
            var wp = AlgoFloorplanManager.createNewSlideObj(sheet, sc);
            wp.setPositionOnFp(new Float4(0.2f + 0.3f * i, 0.5f, 0, 0), sheet);
            wp.saveToJpg(photo.EncodeToJPG(), project.getProjectFolder(true));
        }
        sc.labels = new Labels { allowedToUse = new System.Collections.Generic.List<Label> { new Label("Electrical"), new Label("Plumbing") } }; // the project's categories, as set online
        project.updateJson();
        sc.saveSlideJsonFileWithBackups(project.getSlideContainerFileUnzipped());
        Engine.RunFrames(2);
        return project;
    }

    static SimpleUiScreen main { get { return SimpleUiScreen.getOrAddScreen("MainScreen"); } }

    [Fact]
    public void photoScreen_opensFromTheHud_renamesLinksAndTags() {
        var p = projectWithPhotos("Photo house");
        openDetails(p.name);
        Assert.Equal("3 Photos", textOf("SubText"));
        click("button-main");
        Engine.RunFrames(5);
        var shown = ProjectStatusManager.getTours().First(x => x.first.name == p.name).first;
        var sc = TourManager.getSlideContainer(shown);
        var sheet = sc.getFloorplanSlides().First();
        var first = sc.getSlideForId(sheet.floorplanDetails.hotspotsV2[0].sId);
        var second = sc.getSlideForId(sheet.floorplanDetails.hotspotsV2[1].sId);

        // a photo still being written (converted) is not opened: the code's toast instead
        var third = sc.getSlideForId(sheet.floorplanDetails.hotspotsV2[2].sId);
        using (File.Open(third.markerV3.getLatestLocal360Photo().localPhotoFile.path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) {
            click("WP_" + third.sId);
            Engine.RunFrames(2);
            click("HistoryButton");
            Engine.RunFrames(3);
        }
        Assert.IsType<VelvatroFloorplanHudV3>(main.getCurrentScreenAndUi().first);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<Text>(), t => t.text == "Processing image. Please wait, try again later...");

        click("WP_" + first.sId);
        Engine.RunFrames(2);
        click("HistoryButton");
        Engine.RunFrames(5);
        Assert.IsType<PhotoSphereUIV2>(main.getCurrentScreenAndUi().first);
        Assert.True(PhotoSphereUIV2.getSphereObjSingleton().transform.childCount > 0); // the sphere made from the photo
        Assert.False(find("noSphereText")?.activeInHierarchy ?? false);
        Assert.False(shows("Loading the 360 photo..."));

        Assert.True(Engine.RunUntil(() => find("SlideNameText").GetComponent<InputField>() != null, 5)); // the name becomes editable
        var name = find("SlideNameText").GetComponent<InputField>();
        Assert.Equal("Scene 1", textOf("SlideNameText"));
        name.text = "Kitchen";
        name.onEndEdit.Invoke("Kitchen");
        Assert.Equal("Kitchen", first.slideName);

        click("button-goTo");
        Engine.RunFrames(3);
        click(second.slideName);
        Engine.RunFrames(3);
        Assert.Contains(first.nodes, n => n.command != null && n.command.name == "gotoSlide");

        click("button-categories");
        Engine.RunFrames(3);
        click("Plumbing");
        Engine.RunFrames(3);
        Assert.Equal(new[] { "Plumbing" }, first.labels.used.Select(l => l.name));
        Assert.Equal("1", textOf("categoriesText"));

        click("button-goTo"); // a second link, then the photo opened again: each link deleted goes
        Engine.RunFrames(3);
        click(third.slideName);
        Engine.RunFrames(3);
        back(); // the categories
        back(); // the photo, to the sheet with the photo still selected
        click("HistoryButton");
        Engine.RunFrames(5);
        foreach (var link in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "Node Go to Scene").Select(t => t.gameObject).ToList()) {
            clickOn(link);
            Assert.True(Engine.RunUntil(() => shows("Do you want to delete this link?"), 5));
            click("Delete");
            Engine.RunFrames(3);
        }
        Assert.Empty(first.nodes);
    }

    [Fact]
    public void photoScreen_withTheGyroSetOn_turnsWithTheDevice() {
        SystemInfo.simulateGyroscope(true); // a phone
        JobWalkSettings.setGyroModeEnabled(true); // "checkbox-gyro" of the settings
        var p = projectWithPhotos("Gyro house");
        openDetails(p.name);
        click("button-main");
        Engine.RunFrames(5);
        var sc = TourManager.getSlideContainer(ProjectStatusManager.getTours().First(x => x.first.name == p.name).first);
        click("WP_" + sc.getFloorplanSlides().First().floorplanDetails.hotspotsV2[0].sId);
        Engine.RunFrames(2);
        click("HistoryButton");
        Engine.RunFrames(5);
        Assert.IsType<PhotoSphereUIV2>(main.getCurrentScreenAndUi().first);
        Engine.RunFrames(80); // the view's camera is set up a second after the sphere
        Input.gyro.attitude = Quaternion.Euler(90, 0, 0); // held upright: the view looks ahead
        Engine.RunFrames(2);
        Assert.True(Quaternion.Angle(Quaternion.identity, UcCamera.UserHead.transform.localRotation) < 0.5f);
        Input.gyro.attitude = Quaternion.identity; // laid flat, screen up: the view looks down
        Engine.RunFrames(2);
        Assert.True(Quaternion.Angle(Quaternion.Euler(90, 0, 0), UcCamera.UserHead.transform.localRotation) < 0.5f);
    }
}
