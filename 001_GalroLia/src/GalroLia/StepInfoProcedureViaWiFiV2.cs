/*
 * Presents the capture-procedure info from a prefab. Its back arrow closes the screen, and its OK
 * button moves on to floor plan editing. OK logs an analytics event and switches the shared floor
 * plan manager into edit mode. It then shows the floor plan HUD for the first floor plan slide of
 * the container. The slide container is stored only to be passed on.
 */
using ZentaFen;
using System.Linq;
using UcHoloplayer.DataModel;
using GalroLia.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI;
using UnityEngine;
using UcGoogleAnalytics;

namespace GalroLia
{
    public class StepInfoProcedureViaWiFiV2 : UiScreen
    {
        Project proj;
        SlideContainer slideContainer;

        public StepInfoProcedureViaWiFiV2(Project proj, SlideContainer slideContainer)
        {
            this.proj = proj;
            this.slideContainer = slideContainer;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var uiGo = target.aEx_addChild(
                    IO.loadPrefab("StepInfoProcedureViaWiFiV2"),
                    worldPositionStays: false, insertAsFirstChild: false);

            // create ui injection map
            var map = uiGo.createUiInjectionLinkMap();

            // inject events
            map.setupButton("button-arrow-injection", (GameObject a) =>
            {
                ui.cancelAndCloseScreen();
            });

            map.setupButton("button-ok", (GameObject a) =>
            {
                AnalyticsHelper.TrackScreenEvent("StepInfoProcedureViaWiFiV2", "ok");
                // The mode is set before the HUD is shown, so the HUD starts with the manager
                // already in edit mode.
                FloorplanManagerV2.instance().setMode(FloorplanManagerV2.Mode.edit);
                // First() throws InvalidOperationException when there are no floor plan slides, so
                // the container must hold at least one.
                ui.show(new VelvatroFloorplanHudV3(proj, slideContainer, slideContainer.getFloorplanSlides().First()), false);
            });
        }
    }
}
