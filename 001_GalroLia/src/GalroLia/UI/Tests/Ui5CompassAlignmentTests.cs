/*
 * A manual test screen that registers default singleton providers, then clones a test project from
 * mock data asynchronously and downloads its assets. Only after both callbacks have run does it
 * add a button, which opens VelvatroFloorplanHudV3 on the project's first floorplan slide.
 */
using System.Linq;
using UnityEngine;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using GalroLia;
using ZentaFen;
using ZentaFen.Controller;
using UcHoloplayer.UI;

namespace GalroLia.UI.Tests
{
    [RequireComponent(typeof(SimpleUiScreen))]
    public class Ui5CompassAlignmentTests : MonoBehaviour, UiScreen
    {
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            // Registered before the async steps start, so both providers are in place before the
            // button can open the HUD.
            IoC.registerDefaultSingletonProvider<HoloDetailsScreenController>(Singleton.instance<JWHoloDetailsScreenController>());
            IoC.registerDefaultSingletonProvider<UserManager>(Singleton.instance<UserManager>());
            var uiBox = f.newDefaultVerticalScreen(ui, target, "Ui4FloorplanHudTests");

            var filename = "DefaultSlideJson/p3";
            var forceNewBasedOnExistingPj = false;
            MockDataV2.cloneTestProjectAsync("Test-VelvatroFloorplanHudV3", (p) =>
            {
                MockDataV2.downloadProjectAssets(p, true, () =>
                {
                    var sc = TourManager.getSlideContainer(p);
                    // First() throws if the project has no floorplan slides.
                    var sheet = sc.getFloorplanSlides().First();
                    uiBox.aEx_addChild(f.newButton("Open floorplan so that I can open a waypoint (to see the spitscreen UI)", (a) =>
                    {
                        ui.show(new VelvatroFloorplanHudV3(p, sc, sheet));
                    }));
                });
            }, filename, forceNewBasedOnExistingPj);
        }
    }
}
