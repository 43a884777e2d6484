// The app's tool and test-scene MonoBehaviours, each started as in its scene, with the data it reads made at run time.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using GalroLia.TestScripts.ExecutableHelperScripts;
using GalroLia.UI.tests;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZentaFen;

public class StartScreensTests : EngineTest
{
    // the slides.json of a project that the app makes from a picked sheet image
    static string newSlidesJson(string sheetName) {
        var jpg = Path.Combine(Directory.CreateDirectory(dataDir).FullName, Guid.NewGuid().ToString("N") + ".jpg");
        File.WriteAllBytes(jpg, new Texture2D(8, 8).EncodeToJPG());
        TourManager.newProject(new FileX(jpg), out var project, out var sc, sheetName);
        Engine.RunFrames(2);
        return project.getProjectFolder().getChild("slides.json", false).path;
    }

    [Fact]
    public void fixingBrokenSlide_writesTheUpdatedModelBesideIt_asFixedJson() {
        var broken = Path.Combine(Directory.CreateDirectory(Path.Combine(dataDir, "broken-" + Guid.NewGuid().ToString("N"))).FullName, "slides.json");
        File.Copy(newSlidesJson("Roof"), broken);
        var go = new GameObject("Fix");
        go.SetActive(false);
        go.AddComponent<FixingBrokenSlide>().path = broken;
        go.SetActive(true);
        Engine.RunFrames(3);
        var fixedJson = new FileX(Path.Combine(Path.GetDirectoryName(broken), "fixed.json"));
        Assert.True(fixedJson.exists);
        Assert.Equal("Roof", fixedJson.loadJsonFile<SlideContainer>().slides.Single().slideName);
    }

    [Fact]
    public void popupPickARoomTests_listsTheSheetsOfTestProjectP3_andReportsThePick() {
        // the test project the scene reads: <Assets>/Editor/GalroLiaTests/TestData/DefaultSlideJson/p3/slides.json
        var p3 = Directory.CreateDirectory(Path.Combine(Application.dataPath, "Editor", "GalroLiaTests", "TestData", "DefaultSlideJson", "p3")).FullName;
        File.Copy(newSlidesJson("Ground floor"), Path.Combine(p3, "slides.json"), true);
        new GameObject("Scene").AddComponent<PopupPickARoomTests>();
        Engine.RunFrames(3);
        click("Show PopupPickARoom");
        Engine.RunFrames(3);
        Assert.Equal("All sheets of the project", textOf("UiTitle"));
        Assert.Equal("Ground floor", textOf("room_name"));
        click("room_name");
        Engine.RunFrames(2);
        Assert.True(shows("Selected Ground floor"));
    }
}
