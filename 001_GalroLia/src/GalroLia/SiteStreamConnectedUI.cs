/*
 * Shows the screen for a connected camera by adding the "SiteStreamCameraConnected" prefab under
 * the target and wiring two buttons. One opens the project's share URL in a browser. The other
 * pops screen history back to a project detail or project list screen.
 */
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using GalroLia.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia
{
    public class SiteStreamConnectedUI : UiScreen
    {
        private Project project;
        private long slideId;

        private string siteStreamPrefabName = "SiteStreamCameraConnected";

        public SiteStreamConnectedUI(Project proj, long slideId)
        {
            this.project = proj;
            this.slideId = slideId;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var uiContainer = target.aEx_addChild(IO.loadPrefab(siteStreamPrefabName));
            var uiMap = uiContainer.createUiInjectionLinkMap();

            uiMap.setupButton(R.id.button_openBrowser, (a) =>
                {
                    var siteStreamUrl = project.getShareUrlForHolo();                  
                    // A slideId of 0 leaves the URL unchanged; for 42 the code appends "&s=42".
                    if (slideId != 0)
                    {
                        siteStreamUrl = siteStreamUrl + "&s=" + slideId;
                    }
                    ShareHelper.openUrl(siteStreamUrl);
                });

            uiMap.setupButton(R.id.button_return_proj_screen, (a) =>
            {
                ui.clearHistoryUntilScreenFound(false, (x) => x is VelvatroProjDetailScreenV3 || x is VelvatroProjectListV3);

                // Detail screen not found, open it from the project list
                var currentScreen = ui.getCurrentScreenAs<VelvatroProjectListV3>();
                // If history stopped on the detail screen instead, the current screen is not the
                // list and nothing more is shown.
                if (currentScreen != null)
                {
                    ui.show(new VelvatroProjDetailScreenV3(project));
                }
            });
        }
    }
}
