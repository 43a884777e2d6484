/*
 * Shows the capture procedure (place the 360° camera, then tap its spot on the sheet) using
 * factory widgets. It hands over to the floor plan HUD when OK is pressed. The constructor flags
 * the shared tour as using the 360° camera if a camera connection already exists. It only ever
 * sets that flag to true, never resets it. The class is marked obsolete as an error in favour of
 * V2.
 */
using System;
using UcHoloplayer.DataModel;
using GalroLia.Osc;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using UcGoogleAnalytics;

namespace GalroLia
{
	[Obsolete("use V2", true)]
	public class StepInfoProcedureViaWiFi : UiScreen
    {
        Project proj;
        SlideContainer tour;

        public StepInfoProcedureViaWiFi(Project proj, SlideContainer tour)
        {
            this.proj = proj;
            this.tour = tour;

            // The check runs once, at construction time, not when the screen is shown.
            if (Cam360Manager.getConnection().isConnectedToCamera())
                this.tour.usingCam360 = true;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var root = f.newDefaultVerticalContainer(target);

            // add actionbar
            root.aEx_addChild(f.newActionbar(ui, "Procedure"));

            var panel = root.aEx_addChild(f.newVerticalPanel(48, 48));

            panel.aEx_addChild(f.newImage("GalroLia/Icons/ic_theta_waypoint_white", 200, null, 175));

            panel.aEx_addChild(f.newTextCaption("1. Place your 360° camera"));
            panel.aEx_addChild(f.newTextCaption("2. Tap the corresponding location on your sheet. \nThe tap will trigger the camera"));

            var buttonRow = panel.aEx_addChild(f.newHorizontalPanel());
            // Weights of 0.7, 0.3 and 0.1 push the OK button towards the right edge of the row.
            buttonRow.aEx_addChild(f.newPlaceholder(0.7f));
            buttonRow.aEx_addChild(f.newButton("OK", 0.3f, f.usedColors.colorAccent, (a) => {
                // The same project and tour objects are passed on, so changes made in the HUD
                // affect this caller's instances.
                ui.show(new FloorplanManagerHudV2(proj, tour), false);
            }));
            buttonRow.aEx_addChild(f.newPlaceholder(0.1f));

            panel.aEx_addChild(buttonRow);
        }
    }
}
