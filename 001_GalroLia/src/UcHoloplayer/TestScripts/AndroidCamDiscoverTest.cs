/*
 * Screen for testing camera discovery. A Start button asks a CamDiscovery instance to collect
 * cameras matching the given service type and name, then shows a discovery UI over the results,
 * and a Stop button stops discovery on the same instance. The MonoBehaviour only provides
 * getMainScreen, and its OnEnable is empty.
 */
using UnityEngine;
using UnityEditor;
using ZXing;
using UC_aEx;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UcHoloplayer.TestScripts;
using UcHoloplayer.UI;

namespace UcHoloplayer.TestScripts {
    public class AndroidCamDiscoverTest: MonoBehaviour {
        public AndroidCamDiscoverTest() {
        }

        private void OnEnable() {
        }

        /// <summary>
        /// Gets or creates the MainScreen object and its SimpleUiScreen, so repeated calls reuse
        /// one screen.
        /// </summary>
        public static SimpleUiScreen getMainScreen() {
            GameObject go = "MainScreen".aEx_GetOrAddGOSingleton();
            return go.aEx_GetOrAddComponent<SimpleUiScreen>();
        }
    }

    class CamDiscoveryTest : UiScreen {

        /// <summary>
        /// Service type in DNS-SD form (_service._protocol.), passed together with serviceName to
        /// the discovery call.
        /// </summary>
        string serviceType = "_osc._tcp.";
        string serviceName = "THETA";

        public CamDiscoveryTest() {
        }

        public void createUi(
                SimpleUiScreen ui,
                SimpleUiFactory f,
                GameObject target
                ) {
            var view = f.newDefaultVerticalContainer(target);

            view.aEx_addChild(f.newActionbar(ui, "Android Cam Discovery Test", TextAnchor.MiddleLeft));

            view.aEx_addChild(f.newPlaceholder());

            // Both buttons share one instance, so Stop acts on the discovery that Start began.
            CamDiscovery camDiscovery = new CamDiscovery();

			view.aEx_addChild(f.newButton("Start Discovery", (go) => {
                        camDiscovery.collectAllCamerasFound(serviceType, serviceName, target, (intents) => {
                                // The UI receives the same discovery instance and the results
                                // found; the chosen camera is only logged and shown in a toast.
                                ui.show(new GalroLia.CameraDiscoveryUI(camDiscovery, intents, (camInfo)=>{
                                            Log.e("#### DONE camInfo: " + camInfo);
                                    SimpleUi.UI.Toast.show("DONE", 16);
                                }, target));
                            });
                    }));

            view.aEx_addChild(f.newButton("Stop Discovery", (go) => {
                        camDiscovery.stopCamDiscovery();
                        SimpleUi.UI.Toast.show("DONE", 16);
                    }));
        }
    }
}
