/*
 * Shows a two-step TimeTravel help as transparent overlays: CONTINUE on the first step opens the
 * second, and OK on the second clears the UI history. Both steps share one layout: the TimeTravel
 * icon, built at size 75 and tinted with the factory's accent color, then half-size spacing,
 * caption texts from TimeTravelInfoScreen.newCaptionGO, more spacing and the button. The captions
 * come from the constants below, two for step one and three for step two.
 */
using System;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Enums;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ZentaFen.Controller
{
    public class TimeTravelInfoScreenHelpIcon
    {
        #region strings TimeTravel help texts

        /// <summary>
        /// TT_1_x texts belong to step one, TT_2_x texts to step two.
        /// </summary>
        const string textTT_1_1 = "Simply add 360° photos of the same location on different days to your existing project.";
        const string textTT_1_2 = "This way people viewing your project can move from location to location and from time to time.";
        const string textTT_2_1 = "To create a new TimeTravel tap the TimeTravel button and setup your 360° camera.";
        const string textTT_2_2 = "Then select the location on the sheet where you want to take the new 360° photo.";
        const string textTT_2_3 = "After the project has been uploaded you will be able to navigate between the different dates while viewing your project.";

        #endregion

        internal static void show()
        {
            // Step two is reached only through step one's CONTINUE button.
            showScreen1(delegate
            {
                showScreen2();
            });
        }

        static void showScreen1(Action onClosed)
        {
            TransparentOverlay.showOverlay(delegate(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
            {
                // create icon
                var iconGO = target.aEx_addChild(f.newImage("UcHoloplayer/Icons/white/ic_timetravel_white", 1f, null, 75f));
                // The accent tint goes on the element's Image component, recoloring the white
                // icon.
                var icon = iconGO.aEx_GetOrAddComponent<Image>();
                icon.color = f.usedColors.colorAccent;

                target.aEx_addChild(f.newPlaceholder(0.5f));
                
                // text
                target.aEx_addChild(TimeTravelInfoScreen.newCaptionGO(f, textTT_1_1));
                target.aEx_addChild(TimeTravelInfoScreen.newCaptionGO(f, textTT_1_2));
                
                // done
                target.aEx_addChild(f.newPlaceholder(0.5f));
                // Clicking runs onClosed, which show supplies to open step two.
                target.aEx_addChild(f.newButton("CONTINUE", 1f, delegate { onClosed(); }));
            }, false,
            true);
        }

        static void showScreen2()
        {
            TransparentOverlay.showOverlay(delegate(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
            {
                // create icon
                var iconGO = target.aEx_addChild(f.newImage("UcHoloplayer/Icons/white/ic_timetravel_white", 1f, null, 75f));
                var icon = iconGO.aEx_GetOrAddComponent<Image>();
                icon.color = f.usedColors.colorAccent;

                target.aEx_addChild(f.newPlaceholder(0.5f));

                // text
                target.aEx_addChild(TimeTravelInfoScreen.newCaptionGO(f, textTT_2_1));
                target.aEx_addChild(TimeTravelInfoScreen.newCaptionGO(f, textTT_2_2));
                target.aEx_addChild(TimeTravelInfoScreen.newCaptionGO(f, textTT_2_3));

                // done
                target.aEx_addChild(f.newPlaceholder(0.5f));
                // Clearing the history ends the help flow; no further overlay follows.
                target.aEx_addChild(f.newButton("OK", 1f, delegate { ui.clearHistory(); }));
            },false, true);
        }
    }
}
