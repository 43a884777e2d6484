/*
 * Adds the "SiteStreamInfo" prefab under the target and wires two buttons: a back button that
 * cancels and closes this screen, and a how-to button that opens Constants.howToSiteStream in a
 * browser.
 */
using UcHoloplayer;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia
{
    public class SiteStreamHowToUI : UiScreen
    {
        private string prefabName = "SiteStreamInfo";

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var uiContainer = target.aEx_addChild(IO.loadPrefab(prefabName));
            var uiMap = uiContainer.createUiInjectionLinkMap();

            uiMap.setupButton(R.id.button_back, (a) =>
            {
                ui.cancelAndCloseScreen();
            });

            uiMap.setupButton(R.id.button_howto, (a) =>
            {
                ShareHelper.openUrl( Constants.howToSiteStream );
            });
        }
    }
}
