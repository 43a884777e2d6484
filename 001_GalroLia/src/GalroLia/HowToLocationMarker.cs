/*
 * Builds a how-to screen from the "LocationMarkerHowTo" prefab under the target object, and makes
 * its "Button-Back" button cancel and close the screen.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia
{
	public class HowToLocationMarker : UiScreen
	{
		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
		    UiInjectionLinkMap ulm = target.aEx_addChild(IO.loadPrefab("LocationMarkerHowTo")).createUiInjectionLinkMap();
            ulm.setupButton("Button-Back", delegate (GameObject a)
            {
                ui.cancelAndCloseScreen();
            });
        }

	}
}
