/*
 * Shows a tour intro screen from the "CreateTourInfoUIV2" prefab, wires its "button-start" element
 * to save and close the screen, and registers lifecycle hooks that remove "OnChooseFloorplan"
 * event listeners.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia
{
    public class CreateTourInfoUIV2: UiScreen
    {
      public void createUi (SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
        var prefab = IO.loadPrefab("CreateTourInfoUIV2");
        var uiGo = target.addChild(prefab);

        // The map resolves prefab elements by id, as with "button-start" below.
        var uiMap = uiGo.createUiInjectionLinkMap();

        uiMap.setupButton("button-start", (g) => {
          ui.saveAndCloseScreen();
        });

        target.GetOrAddComponent<LifecycleListener>().setup(() => {
          EventBus.RemoveAllEventListenersForEvent("OnChooseFloorplan");
        }, () => {
          EventBus.RemoveEventListener(target, "OnChooseFloorplan");
        });
      }
    }
}
