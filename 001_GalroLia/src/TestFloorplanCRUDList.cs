/*
 * On enable, queues work through MainThread.InvokeAsync. That work builds a project and a
 * container of 50 generated floorplan slides, then shows a CRUD sheet for them on the shared main
 * screen. The sheet's callback switches the floorplan manager to edit mode and shows a floorplan
 * HUD for the container's first floorplan slide.
 */
using System.Linq;
using SimpleUi.ImageCaptureUpload;
using UcHoloplayer.DataModel;
using GalroLia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using ZentaFen;

public class TestFloorplanCRUDList : MonoBehaviour
{
    private static string floorplanImg = "/1x1.jpg";

    public string resourceTestDataParentDir = "/Editor/GalroLiaTests/TestData";

    public static SimpleUiScreen getMainScreen()
    {
        var mainScreen = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
        return mainScreen.aEx_GetOrAddComponent<SimpleUiScreen>();
    }

    void OnEnable()
    {
        MainThread.InvokeAsync(() =>
        {
            var resourceFolder = IO.getFolderForUserFriendlyInteraction("Assets");
            var testDataPath = new FileX(resourceFolder + resourceTestDataParentDir);
            var slideContainer = getDummySlideContainer();
            Project project = new Project();
            project.name = "Blub blub";
            getMainScreen().show(new JWSheetCRUDUI(project, slideContainer,
                (ui, selectedItems) =>
                {
                    FloorplanManagerV2.instance().setMode(FloorplanManagerV2.Mode.edit);
                    // First() throws if none of the generated slides counts as a floorplan slide.
                    return ui.show(new GalroLia.UI.VelvatroFloorplanHudV3(project, slideContainer, slideContainer.getFloorplanSlides().First()));
                }));
        });
    }

    private SlideContainer getDummySlideContainer()
    {
        var slideContainer = new SlideContainer();
        createRandomFloorplanSlide(slideContainer);
        return slideContainer;
    }

    internal void createRandomFloorplanSlide(SlideContainer sc)
    {
        // Creates 50 slides whose floorplan attributes are set from their index as text, "0"
        // through "49".
        for (var r = 0; r < 50; r++)
        {
            createRandomSlide(sc, r);
        }
    }

    void createRandomSlide(SlideContainer sc, int idx)
    {
        // The slide is built with its container and then also added to that container's list
        // through addSlide.
        var slide = new Slide(sc);
        slide.setDefaultFloorplanSlideAttributes(idx.ToString());
        sc.addSlide(slide);
    }
}
