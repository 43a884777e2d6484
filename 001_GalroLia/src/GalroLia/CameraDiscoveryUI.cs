/*
 * Shows a list of discovered camera intents as buttons, each labelled with the camera name taken
 * from its intent string. Pressing a button passes the full intent to the caller's callback and
 * closes the screen. Any empty entry in the set opens a how-to screen instead.
 */
using System;

using System.Collections.Generic;
using UnityEngine.Events;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;

using UnityEngine;

namespace GalroLia
{
    class CameraDiscoveryUI : UiScreen
    {
        /// <summary>
        /// Each entry is a colon-separated string; its third field is shown as the button label.
        /// </summary>
        HashSet<string> intents;
        Action<string> onCameraPicked;
        
        CamDiscovery camDiscovery;
        GameObject listener;

        public CameraDiscoveryUI(CamDiscovery camDiscovery, HashSet<string> intents, Action<string> onCameraPicked, GameObject listener)
        {
            this.intents = intents;
            this.onCameraPicked = onCameraPicked;
            this.camDiscovery = camDiscovery;
            this.listener = listener;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            GameObject defaultVContainer = f.newDefaultVerticalContainer(target);
            GameObject actionbar = defaultVContainer.aEx_addChild(f.newActionbar(ui, "Cameras Found", TextAnchor.MiddleLeft));

            GameObject vertContents = defaultVContainer.aEx_addChild(f.newVerticalPanel());
            
            vertContents.aEx_addChild(f.newText("Choose a camera to connect:"));

            // An empty or null set adds no buttons, leaving only the prompt text.
            if (!intents.isNullOrEmpty())
            {
                intents.ForEach(
                    intent =>
                    {
                        if (!intent.isNullOrEmpty())
                        {
                            var username = getCameraUsername(intent);
                            vertContents.aEx_addChild(f.newButton(username, (a) =>
                            {
                                resolveCameraIntent(ui, target, username, intent);
                            }));
                        }
                        else
                        {
                            // Runs once for each empty intent and keeps this screen in history, so
                            // the user can come back to the list.
                            ui.show(new SiteStreamHowToUI(), removeOldScreenFromHistory: false);
                        }
                    });
            }
        }
        
        void resolveCameraIntent(SimpleUiScreen ui, GameObject target, string username, string intent)
        {
            // The callback runs before the screen closes and gets the whole intent string, not
            // just the displayed name.
            onCameraPicked.InvokeIfNotNull(intent);       
            ui.saveAndCloseScreen();
        }

        /// <summary>
        /// Splits on colons and takes the third field. For example, "a:b:cam1" gives "cam1".
        /// </summary>
        static string getCameraUsername(string intent)
        {
            var intentArr = intent.Split(':');
            var camName = intentArr[2];
            return camName;
        }
    }
}
