/*
 * On enable, opens a file browser on the main screen, rooted at the folder from
 * IO.getFolderForUserFriendlyInteraction and limited to jpg, jpeg and pdf files. Context menus are
 * on, reordering and swiping are off. Separate footers are set for single and multiple selection.
 * The browser's first callback always returns true. The second callback rewrites the multi-select
 * footer text whenever more than one item is selected.
 */
using System;
using System.Collections.Generic;
using DevionGames.UIWidgets;
using GalroLia.UI;
using UcSimpleUi;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.ExternalLibs;
using RenraVo.SimpleUi.Helper;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.GalroLia.UI
{
  public class TestFileBrowserUI : MonoBehaviour
  {
    void OnEnable()
    {
      var rootTmp = IO.getFolderForUserFriendlyInteraction();

      var uiPerm = new CrudListFactory.CrudListConfig(allowContextMenu: true, allowReordering: false, allowSwipe: false);

      var singleSelectFooter = IO.loadPrefab("FileBrowserFooterPrefab");
      var map = singleSelectFooter.createUiInjectionLinkMap();

      // The same prefab is loaded a second time, so each footer has its own instance and link map,
      // and their texts can differ.
      var multiSelectFooter = IO.loadPrefab("FileBrowserFooterPrefab");
      var uiMap2 = multiSelectFooter.createUiInjectionLinkMap();

      map.setupText("footer-text", "IMPORT 1 FILE AS SHEET");
      uiMap2.setupText("footer-text", "IMPORT FILES AS SHEETS");

      uiPerm.singleSelectFooter = singleSelectFooter;
      uiPerm.multiSelectFooter = multiSelectFooter;

      getMainScreen().show(
        new FileBrowserUiV2<FileXitem>(
          new FileXitem(rootTmp), uiPerm,
          new HashSet <String>{"jpg", "jpeg", "pdf"},
          (sui, selectedItems) =>
          {
            return true;
          },
          (config, selected) =>
          {
            // For one or zero selected items the text is left unchanged. For 3 items the
            // multi-select footer reads "IMPORT 3 FILES AS SHEETS".
            if (selected > 1)
            {
              uiMap2.setupText("footer-text", "IMPORT " + selected + " FILES AS SHEETS");
            }
          }));
    }

    public static SimpleUiScreen getMainScreen()
    {
      var go = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
      return go.aEx_GetOrAddComponent<SimpleUiScreen>();
    }
  }
}
