/*
 * First sample screen. It builds its UI from a prefab, gathers the injected links, sets the
 * caption and wires the confirm button to switch to screen 2.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace SimpleUi.Example.UiTest {

public class ExampleUiApp_Screen1 : UiScreen {

	public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {

			target.aEx_addChild(IO.loadPrefab("ExampleUiApp_Screen1"));

			//'createUiInjectionLinkMap' create a list of all injected UiInjectionLink's
			UiInjectionLinkMap links = target.createUiInjectionLinkMap();

            //'setupText' looks up the UiInjectionLink and gets/modifies that behaviour
            var text_label1 = links.setupText("captionText", "Screen 1 - abc");

            //'setupButton' looks up the UiInjectionLink which links to the button and sets a 'OnClick' callback
		    links.setupButton("confirmButton", (GameObject a) => {
			    // The caption is changed just before show replaces this screen with screen 2, the
			    // screen ExampleUiTest waits for after its click.
			    text_label1.text = "Button OK was clicked";
				ui.show(new ExampleUiApp_Screen2()); //btw, switching between screens is as easy as calling 'show'
			});
	}

}

}
