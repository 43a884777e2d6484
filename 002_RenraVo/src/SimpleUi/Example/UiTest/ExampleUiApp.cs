/*
 * Entry point of the two-screen sample: on Start it gets or creates the screen host named
 * MainScreen and shows screen 1.
 */
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.UI;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using RenraVo.SimpleUi.Util;

namespace SimpleUi.Example.UiTest {
public class ExampleUiApp : MonoBehaviour {

	// Use this for initialization
	void Start () {		
		SimpleUiScreen.getOrAddScreen("MainScreen").show(new ExampleUiApp_Screen1());
	}
}

}
