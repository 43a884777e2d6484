// A project's sheets and menus from its details: a second sheet added, a sheet renamed, storage freed, the project renamed and removed.
using System;
using System.IO;
using System.Linq;
using GalroLia;
using GalroLia.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZentaFen;

public class ProjectSheetsTests : EngineTest
{
    static SimpleUiScreen main { get { return SimpleUiScreen.getOrAddScreen("MainScreen"); } }

    static void clickProjectMenu() {
        var menu = UnityEngine.Object.FindObjectsOfType<Transform>().Single(t => t.name == "button-menu" && t.parent.name == "Prefab_VelvatroProjDetailScreenV3");
        UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.IPointerClickHandler>(menu.gameObject,
            new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        Engine.RunFrames(3);
    }

    [Fact]
    public void details_addsASheet_renamesIt_freesUploadedPhotos_andRemovesTheProject() {
        var p = PhotoSphereTests.projectWithPhotos("Mill");
        var user = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "user"));
        File.WriteAllBytes(Path.Combine(user.FullName, "upper.jpg"), new Texture2D(60, 80).EncodeToJPG());
        openDetails(p.name);
        var shown = ProjectStatusManager.getTours().First(x => x.first.name == p.name).first;
        var sc = TourManager.getSlideContainer(shown);

        // a second sheet from a picked file
        click("NewAddSheet");
        Engine.RunFrames(3);
        click("Pick a file");
        Engine.RunFrames(3);
        click("user");
        Engine.RunFrames(3);
        click("upper.jpg");
        Assert.True(Engine.RunUntil(() => find("footer-text") != null && find("footer-text").activeInHierarchy, 10)); // the footer shows once a file is picked
        click("footer-text");
        Assert.True(Engine.RunUntil(() => main.getCurrentScreenAs<SheetPreviewUIV2>() != null, 10));
        Engine.RunFrames(3);
        click("button-confirm");
        Assert.True(Engine.RunUntil(() => main.getCurrentScreenAs<VelvatroFloorplanHudV3>() != null, 10));
        click("BackButton");
        Engine.RunFrames(3);
        Assert.Equal(2, sc.getFloorplanSlides().Count);
        var rows = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "Title" && t.parent.parent.parent.name == "SheetsWrapper2").Select(t => t.GetComponent<Text>().text).ToList();
        Assert.Equal(new[] { "Ground floor", "upper.jpg" }, rows.OrderBy(x => x));

        // the sheet menu renames the new sheet
        click("button-menu"); // the last row's menu
        Engine.RunFrames(3);
        type("SheetName-InputField", "Upper floor");
        Assert.Equal("Upper floor", sc.getFloorplanSlides().Last().slideName);
        SimpleUiScreen.getOrAddScreen("MenuOverlayV2").cancelAndCloseScreen();
        Engine.RunFrames(3);

        // free storage: only a photo that was uploaded (it has its online copy) leaves the device
        var waypoints = sc.getFloorplanSlides().First().slideNodesV2;
        waypoints[0].markerV3.originImageUrl = "https://files.example/ground/kitchen.jpg";
        var uploaded = waypoints[0].markerV3.getLatestLocal360Photo().localPhotoFile;
        var notUploaded = waypoints[1].markerV3.getLatestLocal360Photo().localPhotoFile;
        clickProjectMenu();
        click("ReduceLocalData");
        Assert.True(Engine.RunUntil(() => find("DialogTitle") != null, 10));
        Assert.Equal("Storage space freed up", textOf("DialogTitle"));
        Assert.False(uploaded.exists);
        Assert.True(notUploaded.exists);
        click("ConfirmButton");
        Engine.RunFrames(3);

        // rename and remove from the device, with its confirm
        clickProjectMenu();
        type("ProjectName-InputField", "Old Mill");
        Assert.Equal("Old Mill", shown.name);
        var folder = shown.getProjectFolder();
        click("RemoveFromDeviceButton");
        Engine.RunFrames(3);
        click("ConfirmButton");
        Engine.RunFrames(5);
        Assert.False(folder.exists);
        Assert.DoesNotContain(ProjectStatusManager.getTours(), x => x.first.name == "Old Mill");
        Assert.Null(main.getCurrentScreenAs<VelvatroProjDetailScreenV3>()); // back on the list
    }
}
