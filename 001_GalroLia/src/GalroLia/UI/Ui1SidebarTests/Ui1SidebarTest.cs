/*
 * Builds a test screen with two buttons on a vertical layout under the target object. One button
 * opens a VelvatroSideBar inside MenuOverlayV2, and the other shows a VelvatroHelpFeedbackUI
 * through the passed screen.
 */
namespace GalroLia.UI.Ui1SidebarTests {
    using JWUi;

    using GalroLia.JWUi;
    using RenraVo.SimpleUi;




    using UnityEngine;
    using UnityEngine.Networking;
    using UnityEngine.UI;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    using RenraVo.SimpleUi.Util;
    using RenraVo.SimpleUi.UI;
    using Newtonsoft.Json;
    using System.Net.Http;


    using Ionic.Zip;

    #region --- create object tree   ------------------------------------------------------
    public class Ui1SidebarTest : MonoBehaviour, UiScreen {
        public void createUi(
            RenraVo.SimpleUi.SimpleUiScreen ui,
            SimpleUiFactory f,
            GameObject target
            ) {
            GameObject ui1 = f.newDefaultVerticalScreen(ui, target, $"Ui1SidebarTest MainScreen");

            // Each click builds a new sidebar for the same screen and shows it in the overlay
            // named "MenuOverlayV2".
            ui1.aEx_addChild(
                f.newButton("Open sidebar", a => RenraVo.SimpleUi.UI.MenuOverlayV2.show(new VelvatroSideBar(ui,false),"MenuOverlayV2")),
                false, false
                );

            // Each click creates a new VelvatroHelpFeedbackUI instance.
            ui1.aEx_addChild(
                f.newButton("Show VelvatroHelpFeedbackUI", a => ui.show(new GalroLia.JWUi.VelvatroHelpFeedbackUI(), false)),
                false, false
                );
        }
    }
    #endregion --- create object tree   ------------------------------------------------------
}
