/*
 * Builds a static intro screen for creating tours: an action bar, a waypoint icon, two explanatory
 * captions and a START button that saves and closes the screen. It also attaches lifecycle
 * callbacks that drop "OnChooseFloorplan" event listeners.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using UnityEngine;

namespace GalroLia
{
    public class CreateTourInfoUI: UiScreen
    {
      public void createUi (SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
        var screen = f.newDefaultVerticalContainer(target);
        screen.addChild(f.newActionbar("JobWalk App", f.usedColors.colorPrimary,ui));
        var content = screen.addChild(f.newVerticalPanel (40, 32));

        content.addChild(f.newImage("GalroLia/Icons/ic_theta_waypoint_white", 200, null, 175));

        content.addChild(f.newTextCaption ("Easily create virtual tours on site while you are there."));
        content.addChild(f.newTextCaption ("Take 360° images, mark their positions on a sheet and lean back while your virtual tour is created automatically."));
        content.addChild(f.newButton ("START", 0.6f, f.usedColors.colorAccent, (g) => {
          ui.saveAndCloseScreen();
        }));
        // Of the two callbacks, the first removes every listener for the event and the second
        // removes only those registered on target.
        target.GetOrAddComponent<LifecycleListener>().setup(() => {
          EventBus.RemoveAllEventListenersForEvent("OnChooseFloorplan");
        }, () => {
          EventBus.RemoveEventListener(target, "OnChooseFloorplan");
        });
      }
    }
}
