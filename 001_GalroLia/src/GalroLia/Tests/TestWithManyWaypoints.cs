/*
 * Clones a test project from a large zipped slide JSON when the screen is built, passing false in
 * the position where the download screen passes its delete-other-projects flag. It then downloads
 * the assets with the layout-only flag set and adds a button. That button resets the project's
 * status and opens the detail screen for the project directly, without clearing its cached slide
 * container.
 */
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;

using ZentaFen.Controller;

using UcHoloplayer.UI;
using UcHoloplayer.DataModel;

using GalroLia.UI;

namespace GalroLia.Tests{
    [RequireComponent(typeof(SimpleUiScreen))]
    public class TestWithManyWaypoints: MonoBehaviour, UiScreen {

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            IoC.registerDefaultSingletonProvider<HoloDetailsScreenController>(Singleton.instance<JWHoloDetailsScreenController>());
            IoC.registerDefaultSingletonProvider<UserManager>(Singleton.instance<UserManager>());

            var view = f.newDefaultVerticalScreen(ui, target, "TestWithManyWaypoints MainScreen");

            MockDataV2.cloneTestProjectAsync("TestWithManyWaypoints", (p) => {
                Log.e("cloneTestProjectAsync done! starting downloadProjectAssets now");

                MockDataV2.downloadProjectAssets(p, true, () => {
                    view.aEx_addChild(f.newButton("Test VelvatroProjDetailScreenV3", (go) => {
                        p.status = HoloStatus.TOUR_STATUS_INIT;
                        ui.show(new VelvatroProjDetailScreenV3(p));
                    })
                           );
                }); 
            }, "DefaultSlideJson/p4-large.zip", false);
        }
    }
}
