// One test per job of the app's start (JobWalkStart): project list, project details, settings, the app opened with a sheet image.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using GalroLia;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZentaFen;

public class AppTests : EngineTest
{
    // A new project on the device, as the app makes one from a picked sheet image (one per second: folders are named by time).
    static Project newProject(string sheetName) {
        Thread.Sleep(1000 - DateTime.Now.Millisecond + 20);
        var jpg = Path.Combine(Directory.CreateDirectory(dataDir).FullName, Guid.NewGuid().ToString("N") + ".jpg");
        File.WriteAllBytes(jpg, new Texture2D(64, 48).EncodeToJPG());
        TourManager.newProject(new FileX(jpg), out var project, out var sc, sheetName);
        Engine.RunFrames(2); // the project file is written on the main thread
        return project;
    }

    static void startApp() {
        new GameObject("App").AddComponent<JobWalkStart>();
        Engine.RunFrames(5);
    }

    [Fact]
    public void projectList_showsBothProjectsOnTheDevice() {
        var a = newProject("Ground floor");
        FileX sheetOf(Project p) { return TourManager.getSlideContainer(p).getFloorplanSlides()[0].floorplanDetails.localPathToFloorplanImg; }
        string sheet = sheetOf(a).getFullPath();
        Thread.Sleep(1000); // the clone's folder is named by the time too
        a.cloneProject(); // the clone gets copies of the sheet, the original keeps its own
        Assert.Equal(sheet, sheetOf(a).getFullPath());
        var b = newProject("First floor");
        startApp();
        Assert.NotEqual(a.name, b.name);
        Assert.True(shows(a.name) && shows(b.name));
        Assert.True(Engine.RunUntil(() => !shows("Refreshing.."), 5)); // a toast on top takes the back key
        back();
        Assert.True(Engine.quitRequested); // back on the project list quits the app
    }

    // The app opened with a sheet image (a file:// URL on the player's command line): a project with that image as its sheet.
    [Fact]
    public void openedWithAnImage_makesAProjectOfIt() {
        var jpg = Path.Combine(Directory.CreateDirectory(dataDir).FullName, "opened.jpg");
        File.WriteAllBytes(jpg, new Texture2D(64, 48).EncodeToJPG());
        var before = TourManager.loadAllToursV2().Select(p => p.name).ToList(); // earlier tests' folders may still be there
        var player = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("stubs", "Player", "bin")), "Player.dll");
        var run = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet", $"\"{player}\" JobWalkStart OpenFloorplanIntentHandler IntentFilter file://{jpg}") { RedirectStandardInput = true });
        run.StandardInput.WriteLine("wait 3s");
        run.StandardInput.Close();
        Assert.True(run.WaitForExit(60000));
        Assert.False(File.Exists(jpg));
        var sheet = TourManager.getSlideContainer(TourManager.loadAllToursV2().Single(p => !before.Contains(p.name))).getFloorplanSlides().Single(); // as the next start loads it
        Assert.Equal("Master Sheet", sheet.slideName);
        Assert.Equal(64, IO.loadTextureFromFile(sheet.floorplanDetails.localPathToFloorplanImg).width);
    }

    [Fact]
    public void clickingAProject_showsItsDetailsWithItsSheet() {
        var p = newProject("Basement");
        startApp();
        click(p.name);
        Assert.True(Engine.RunUntil(() => find("text-project-name") != null, 10));
        Engine.RunFrames(3);
        Assert.Equal(p.name, textOf("text-project-name"));
        Assert.Equal("Basement", textOf("Title"));
    }

    [Fact]
    public void settingsCheckbox_isKeptAfterARestart() {
        startApp();
        click("SidebarButton");
        Engine.RunFrames(3);
        click("BtnSettings");
        Engine.RunFrames(3);
        bool before = find("checkbox-wifionly").GetComponent<Toggle>().isOn;
        click("checkbox-wifionly");
        click("SidebarButton"); // leaving the settings saves them
        Engine.RunFrames(3);

        Engine.Reset();
        MainThread.getInstance();
        startApp();
        click("SidebarButton");
        Engine.RunFrames(3);
        click("BtnSettings");
        Engine.RunFrames(3);
        Assert.Equal(!before, find("checkbox-wifionly").GetComponent<Toggle>().isOn);
    }
}
