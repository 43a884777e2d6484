/*
 * Starts cloning a test project from a large zipped slide JSON as soon as the screen is built,
 * then downloads its assets with the layout-only flag set, and only then adds a button to the
 * view. That button resets the project's status and clears its cached slide container before
 * showing the project list, so it cannot appear before the download finishes.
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
    public class TestLoadingLargeSlideJsonInProjectList: MonoBehaviour, UiScreen {

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            IoC.registerDefaultSingletonProvider<HoloDetailsScreenController>(Singleton.instance<JWHoloDetailsScreenController>());
            IoC.registerDefaultSingletonProvider<UserManager>(Singleton.instance<UserManager>());

            var view = f.newDefaultVerticalScreen(ui, target, "TestLoadingLargeSlideJsonInProjectList MainScreen");

            MockDataV2.cloneTestProjectAsync("TestLoadingLargeSlideJsonInProjectList", (p) => {
                Log.e("cloneTestProjectAsync done! starting downloadProjectAssets now");

                MockDataV2.downloadProjectAssets(p, true, () => {
                    view.aEx_addChild(f.newButton("Test VelvatroProjDetailScreenV3", (go) => {
                        p.status = HoloStatus.TOUR_STATUS_INIT;
                        p._jwSlideContainer = null;
                        ui.show(new VelvatroProjectListV3());
                    })
                           );
                }); 
            }, "DefaultSlideJson/p4-large.zip");
        }
    }
}
