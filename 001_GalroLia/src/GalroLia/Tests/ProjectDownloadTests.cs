/*
 * Builds a test screen with two checkboxes and two buttons: one button clones a test project from
 * a slide JSON path and then downloads its assets, and the other opens the project list screen.
 * The checkbox callbacks write straight into the two public fields. The download button reads
 * those fields only when it is clicked, so the checkbox state at click time decides whether only
 * the layout is downloaded and whether other projects are deleted.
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
    public class ProjectDownloadTests: MonoBehaviour, UiScreen {

        public bool downloadLayoutOnly = false;
        public bool deleteOtherProjectsWhenDownloading = true;

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            // Registers the controller and user manager providers before the view is built, so
            // screens opened from here can resolve them through IoC.
            IoC.registerDefaultSingletonProvider<HoloDetailsScreenController>(Singleton.instance<JWHoloDetailsScreenController>());
            IoC.registerDefaultSingletonProvider<UserManager>(Singleton.instance<UserManager>());

            var view = f.newDefaultVerticalScreen(ui, target, "TestLoadingLargeSlideJsonInProjectList MainScreen");

            view.aEx_addChild(f.newCheckbox("downloadLayoutOnly", downloadLayoutOnly, null, (newVal)=> {downloadLayoutOnly = newVal;return true;}));
            view.aEx_addChild(f.newCheckbox("deleteOtherProjectsWhenDownloading", deleteOtherProjectsWhenDownloading, null, (newVal)=> {deleteOtherProjectsWhenDownloading = newVal;return true;}));

                addButtonForTest(ui, f, view, "JiraBugs/ARMOB-4436");

            view.aEx_addChild(f.newButton("Show VelvatroProjectListV3", (go) => {
                        ui.show(new VelvatroProjectListV3());
                    }));
        }

        private void addButtonForTest(SimpleUiScreen ui, SimpleUiFactory f, GameObject v, string slideJsonPath)
        {
            v.aEx_addChild(f.newButton("Download " + slideJsonPath, (go) => {
                        // Cloning comes first and the download starts inside its completion
                        // callback, so the download always receives the finished clone p.
                        MockDataV2.cloneTestProjectAsync("Load " + slideJsonPath, (p) => {
                            Log.e("cloneTestProjectAsync done! starting downloadProjectAssets now for " + slideJsonPath);

                            MockDataV2.downloadProjectAssets(p, downloadLayoutOnly, () => {
                                // After the download, the status goes back to init and the cached
                                // slide container reference is cleared on the project.
                                p.status = HoloStatus.TOUR_STATUS_INIT;
                                p._jwSlideContainer = null;
                                });
                            }, slideJsonPath, deleteOtherProjectsWhenDownloading);
                    }));
        }
    }
}
