/*
 * Builds a static tree demo: TreeUITest shows TreeUI on the MainScreen singleton. TreeUI fills a
 * SlideContainer with 10 floorplan slides holding 10 360 slides each. It then renders one
 * collapsible panel per floorplan slide, with an indented icon-and-name row for each child.
 */
using UcHoloplayer.DataModel;
using System.Collections.Generic;
using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.UI;

public class TreeUITest : MonoBehaviour {

	void OnEnable () {
		getMainScreen().show(new TreeUI());
	}

	public static SimpleUiScreen getMainScreen()
	{
		var mainScreen = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
		return mainScreen.aEx_GetOrAddComponent<SimpleUiScreen>();
  }
}

public class TreeUI : UiScreen
{

  public TreeUI()
  {
  }

  public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
  {
    GameObject vertical = f.newDefaultVerticalContainer(target);
    vertical.aEx_addChild(f.newActionbar(ui, "Tree UI Test"));

    GameObject contentPanel = vertical.aEx_addChild(f.newVerticalPanel(24, 8));
    var sc = new SlideContainer();
    for (int i = 0; i < 10; i++)
    {
      var fpslide = new Slide(sc);
      fpslide.setDefaultFloorplanSlideAttributes(null);
      fpslide.slideNodesV2 = new List<Slide>();
      for (int j = 0; j < 10; j++)
      {
        var slide = new Slide(sc);
        slide.setDefault360SlideAttributes();
        slide.slideName = "Slide " + j;
        fpslide.slideNodesV2.Add(slide);
      }
      sc.addSlide(fpslide);
    }



    // Iterates sc.slides, so the panels follow whatever addSlide stored, in that order.
    for (int i = 0; i < sc.slides.Count; i++)
    {
      // Panel titles use the floorplan index, e.g. i = 3 gives "Fp slide 3". Children are named
      // "Slide 0" to "Slide 9" in every panel, so the names repeat across panels.
      GameObject collapsePanel = f.newVerticalCollapsePanel("Fp slide " + i, -1, 8, 0.06f);
      setupPaddingAndSpacing(collapsePanel);
      GameObject expandPanel = contentPanel.aEx_addChild(collapsePanel);

      for (int j = 0; j < sc.slides[i].slideNodesV2.Count; j++)
      {
        GameObject actionPanel = f.newHorizontalPanel();
        // The 0.05 placeholder before the icon and name gives the indent that marks a row as a
        // child.
        actionPanel.aEx_addChild(f.newPlaceholder(0.05f));
        actionPanel.aEx_addChild(f.newTextWithImage("UcHoloplayer/Icons/white/ic_tree_ui_scene", sc.slides[i].slideNodesV2[j].slideName, 0.06f));
        expandPanel.aEx_addChild(actionPanel);
      }
    }

  }
  private static void setupPaddingAndSpacing(GameObject collapsePanel)
  {
    var layoutGroup = collapsePanel.aEx_GetOrAddComponent<VerticalLayoutGroup>();
    // Negative spacing draws rows 16 units closer than their own heights would place them. Padding
    // is 16 left and right and 8 top and bottom.
    layoutGroup.spacing = -16;
    layoutGroup.padding.left = 16;
    layoutGroup.padding.right = 16;
    layoutGroup.padding.top = 8;
    layoutGroup.padding.bottom = 8;
  }
}
