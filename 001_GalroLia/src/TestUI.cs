/*
 * Test behaviour that, on enable, opens a TagEditorUI titled "Test UI" on the main screen. The
 * editor gets six fixed labels, each paired with false.
 */
using System;
using System.Collections.Generic;
using DevionGames.UIWidgets;
using UcHoloManager.UI;
using UcHoloplayer;
using UcSimpleUi;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.ExternalLibs;
using RenraVo.SimpleUi.Helper;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

public class TestUI : MonoBehaviour
{
  void OnEnable()
  {
    // Each label is paired with a bool, and all six start as false. The labels are passed in the
    // order they are added.
    List<Pair<Label, bool>> tmpList = new List<Pair<Label, bool>>();
    Label tmpLabel1 = new Label("Quality Control");
    Label tmpLabel2 = new Label("Quality Assurance");
    Label tmpLabel3 = new Label("Progress Control");
    Label tmpLabel4 = new Label("Milestones");
    Label tmpLabel5 = new Label("RFI Documentation");
    Label tmpLabel6 = new Label("Demolition");
    tmpList.Add(new Pair<Label, bool>(tmpLabel1, false));
    tmpList.Add(new Pair<Label, bool>(tmpLabel2, false));
    tmpList.Add(new Pair<Label, bool>(tmpLabel3, false));
    tmpList.Add(new Pair<Label, bool>(tmpLabel4, false));
    tmpList.Add(new Pair<Label, bool>(tmpLabel5, false));
    tmpList.Add(new Pair<Label, bool>(tmpLabel6, false));

    getMainScreen().show(new TagEditorUI(tmpList, "Test UI"));
  }

  /// <summary>
  /// Finds or creates the singleton object named MainScreen and returns its SimpleUiScreen
  /// component, the same lookup the other test behaviours use.
  /// </summary>
  public static SimpleUiScreen getMainScreen()
  {
    var go = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
    return go.aEx_GetOrAddComponent<SimpleUiScreen>();
  }
}
