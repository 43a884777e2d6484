/*
 * Second sample screen: it builds its UI from its own prefab, and its confirm button closes the
 * screen to go back to screen 1.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace SimpleUi.Example.UiTest {

public class ExampleUiApp_Screen2 : UiScreen {

	public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {

			target.aEx_addChild(IO.loadPrefab("ExampleUiApp_Screen2"));

			//'createUiInjectionLinkMap' create a list of all injected UiInjectionLink's
			UiInjectionLinkMap links = target.createUiInjectionLinkMap();

            // The caption component is only looked up; its text stays as the prefab has it.
            links.getTargetComp<Text>("captionText");

		    links.setupButton("confirmButton", (GameObject a) => {
			    ui.saveAndCloseScreen(); //go back to screen1
			});
	}

}

}
