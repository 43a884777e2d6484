/*
 * On enable, fills projList with 50 dummy projects named dummy_0 to dummy_49. Each is stamped with
 * the current local time as a Unix timestamp, gets a totalSize of 1010 and is paired with a false
 * flag.
 */
using SimpleUi.UI;
using UcHoloplayer.DataModel;
using SimpleUi;
using SimpleUi.Util;
using System.Collections.Generic;
using UcSimpleUi;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using UcHoloplayer.UI;

public class TestProjectCheckList : MonoBehaviour
{
  private List<Pair<Project, bool>> projList;

  public static SimpleUiScreen getMainScreen()
  {
    var mainScreen = Singleton.aEx_GetOrAddGOSingleton("MainScreen");

    return mainScreen.aEx_GetOrAddComponent<SimpleUiScreen>();
  }

  void OnEnable()
  {
    // A new list is made on every enable, so enabling again does not add a second set of 50.
    projList = new List<Pair<Project, bool>>();
    getDummyProject();
  }

  private void getDummyProject()
  {
    for (int i = 0; i < 50; i++)
    {
      Project dummy = new Project();
      dummy.name = "dummy_" + i;
      dummy.modifiedAt = ServerDate.getLocalDateTime().toUnixTimestamp();
      dummy.totalSize = 1010;
      projList.Add(new Pair<Project, bool>(dummy, false));
    }
  }


}
