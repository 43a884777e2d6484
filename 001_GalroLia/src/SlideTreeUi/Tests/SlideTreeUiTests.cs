/*
 * Test screen: loads mock slides from a resource path, builds the slide tree with a do-nothing
 * selection handler and adds it under the target.
 */
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace SlideTreeUi.Tests
{
	[RequireComponent(typeof(SimpleUiScreen))]
	public class SlideTreeUiTests : MonoBehaviour, UiScreen
	{
		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			var slides = MockDataV2.loadSlideContainer("DefaultSlideJson/p3");
			var slideTreeUiController = new SlideTreeUiController();
			// Empty handler, so row clicks do nothing here.
			slideTreeUiController.onSlideSelected = enteredSlide => { };
			var go = slideTreeUiController.loadAndSetupTreeUiPrefab(slides);

			target.aEx_addChild(go);
		}
	}
}
