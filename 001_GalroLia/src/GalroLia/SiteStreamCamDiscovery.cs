/*
 * Finds cameras on the network, lets the user pick one and checks its password before reporting
 * back through the callback given to the constructor. startDiscovery shows a progress screen keyed
 * "collectAllCameraFound" and asks a CamDiscovery for cameras of a fixed service type and name.
 * Its callback either shows a CameraDiscoveryUI over the found intents or, if none came back,
 * logs, toasts and opens SiteStreamHowToUI. A picked intent string goes to checkCameraPassword,
 * which takes the IP, camera id and password from it and sets up the shared
 * CameraWiFiClientConnection before checking.
 */
using System;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using RenraVo.SimpleUi.UI;

namespace GalroLia
{
    public class SiteStreamCamDiscovery
    {
        private Action onPasswordValid;

        public SiteStreamCamDiscovery(Action onPasswordValid)
        {
            this.onPasswordValid = onPasswordValid;
        }

        public void startDiscovery(SimpleUiScreen ui, GameObject target)
        {
            ProgressScreen.showProgress("collectAllCameraFound", 0, true, "Searching for available cameras...", 30000);
            var camDiscovery = new CamDiscovery();
            camDiscovery.collectAllCamerasFound(
                CamDiscovery.SERVICE_TYPE,
                CamDiscovery.THETA_SERVICE_NAME,
                target,
                (intents) =>
                {
                    // Sets the same progress key to 100 once discovery answers, whether or not any
                    // cameras were found.
                    ProgressScreen.showProgress("collectAllCameraFound", 100, true, null, 30000);
                    if (!intents.isNullOrEmpty())
                    {
                        ui.show(new CameraDiscoveryUI(camDiscovery, intents, (camIntentPicked) =>
                        {
                            checkCameraPassword(ui, camIntentPicked);
                        }, target));
                    }
                    else
                    {
                        Log.e("no camera found (WiFi client mode)!");
                        Toast.show("no camera found!", 16, 1.5f);

                        ui.show(new SiteStreamHowToUI());
                    }

                }
            );
        }

        private void checkCameraPassword(SimpleUiScreen ui, string camIntentPicked)
        {
            if (!camIntentPicked.isNullOrEmpty())
            {
                // Needs at least three colon-separated fields: for "a:b:c" the IP is "a" and the
                // camera id is "c", and the middle field is not used.
                var tokens = camIntentPicked.Split(":");
                var ip = tokens[0];
                var cameraId = tokens[2];
                var password = cameraId.SubstringAfter("YL");//password is part of camera intent in WiFi Client mode

                // check for password
                var wifiCl = CameraWiFiClientConnection.instance(true);
                wifiCl.init(cameraId, password, ip, Constants.jobwatcherPackageName);
                wifiCl.isPlugginRunning((isRunning) =>
                {
                    // When the plugin is not running, the password is checked through the plugin
                    // helper; a running plugin counts as valid straight away.
                    if (!isRunning)
                    {
                        Action onInvalid = () =>
                        {
                            onPasswordInvalid();
                        };
                        JobWatchPluginHelper.checkCameraPasswordV2(ui, password, () => { onPasswordValid.InvokeIfNotNull(); }, onInvalid);

                    }
                    else
                    {
                        onPasswordValid.InvokeIfNotNull();
                    }
                });
            }
            else
            {
                onPasswordInvalid();
            }
        }

        /// <summary>
        /// Destroys the game object of the connection instance, then invokes the callback passed to
        /// the constructor.
        /// </summary>
        private void onPasswordInvalid()
        {
            CameraWiFiClientConnection.instance(false).aEx_destroyGameObject(true);
            onPasswordValid.InvokeIfNotNull();
        }
    }
}
