namespace GalroLia.UI.Ui1SidebarTests {
    using JWCommon;
    using JWUi;

    using GalroLia.FUract;
    using GalroLia.JWUi;
    using RenraVo.SimpleUi;
    using RenraVo.SimpleUi.SimpleScreenStateManager;
    using UcZennemexScratchpad.SensorData;

    using UcSimpleUi.zxing;
    using vJobWalkCommonLib;



    using UnityEngine;
    using UnityEngine.Networking;
    using UnityEngine.UI;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    using UcSimpleUi;
    using UcSimpleUi.util;
    using UcSimpleUi.Assets.SimpleUi.lib;
    using GalroLia.JWUi.Popups.jwMenuOverlayV2;
    using RenraVo.SimpleUi.UI;
    using GalroLia.JobWalk;
    using UcSimpleUi.modularLib.jsonFx;
    using Newtonsoft.Json;
    using System.Net.Http;


    using Ionic.Zip;
    using RenraVo.SimpleUi.LongTask;
    using RenraVo.SimpleUi.Panels.thpHelpBubble2;
    using RenraVo.SimpleUi.Database;
    using vJobWalkCommon;

    #region --- create object tree   ------------------------------------------------------
    public class Ui1SidebarTest : MonoBehaviour, UiScreen {
        public void createUi(
            RenraVo.SimpleUi.SimpleUiScreen ui,
            SimpleUiFactory f,
            GameObject target
            ) {
            GameObject ui1 = f.newDefaultVerticalScreen(ui, target, $"Ui1SidebarTest MainScreen");

            ui1.aEx_addChild(
                f.newButton("Open sidebar", a => RenraVo.SimpleUi.UI.MenuOverlayV2.show(new VelvatroSideBar(ui,false),"MenuOverlayV2")),
                false, false
                );

            ui1.aEx_addChild(
                f.newButton("Show VelvatroHelpFeedbackUI", a => ui.show(new GalroLia.JWUi.VelvatroHelpFeedbackUI(), false)),
                false, false
                );
        }
    }
    #endregion --- create object tree   ------------------------------------------------------
}
