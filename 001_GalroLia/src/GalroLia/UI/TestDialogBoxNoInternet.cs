/*
 * Test behaviour that shows a TestDialogBoxNoInetUI on the main screen each time it is enabled.
 */
using UcHoloplayer;
using UcHoloplayer.UI;
using GalroLia.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Helper;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace GalroLia.UI
{
  public class TestDialogBoxNoInternet : MonoBehaviour
  {
    void OnEnable()
    {
      getMainScreen().show(new TestDialogBoxNoInetUI());
    }

    /// <summary>
    /// Same MainScreen singleton lookup as TestUI and TestFileBrowserUI use.
    /// </summary>
    public static SimpleUiScreen getMainScreen()
    {
      var go = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
      return go.aEx_GetOrAddComponent<SimpleUiScreen>();
    }
  }
}
