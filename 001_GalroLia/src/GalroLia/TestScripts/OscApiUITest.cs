/*
 * Shows a warning screen reading "Waiting...." on the shared main screen when the component is
 * enabled. The lifecycle listener attached to the screen's target gets two callbacks. The first
 * leaves fullscreen and opens a new OSC camera connection. The second sets fullscreen back to
 * true. Once the connection reports back, a toast and the OSC error check run on the target's next
 * update.
 */
using GalroLia.Osc;
using RenraVo.SimpleUi;
using UnityEngine;

namespace GalroLia.TestScripts
{
    public class OscApiUITest : MonoBehaviour
    {
        public OscApiUITest()
        {
        }

        void OnEnable()
        {
            getMainScreen().show(new OscApiWarningUI());
        }

        /// <summary>
        /// Fetches or creates the singleton GameObject named "MainScreen" and reuses or adds its
        /// SimpleUiScreen, so every caller shares one screen.
        /// </summary>
        public static SimpleUiScreen getMainScreen()
        {
            var mainScreen = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
            return mainScreen.aEx_GetOrAddComponent<SimpleUiScreen>();
        }
    }

    class OscApiWarningUI : UiScreen
    {
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var vLayoutContainer = f.newDefaultVerticalContainer(target);
            vLayoutContainer.aEx_addChild(f.newActionbar(ui, "WARNING"));
            var panelInVLayoutContainer =
                vLayoutContainer.aEx_addChild(f.newVerticalPanel(padding: 3));
            panelInVLayoutContainer.aEx_addChild(f.newText("Waiting...."));
            target.AddComponent<RenraVo.SimpleUi.Controls.LifecycleListener>().setup(()=>
            {
                Screen.fullScreen = false;
                var oscapi = Cam360Manager.createNewConnection(false, "osc connection");
                oscapi.connect(() =>
                {
                    // Defers the toast and the error check to the target's next update instead of
                    // running them inside the connect callback.
                    MonoCommandFactory.execOnNextUpdate(target, () =>
                    {
                        RenraVo.SimpleUi.UI.Toast.show("360 camera connected", 16, 1.5f);
                        OscErrorScreens.checkForOscErrors(oscapi);
                    });
                });
         
            }, () =>
            {
                Screen.fullScreen = true;
            });
        }
    }
}
