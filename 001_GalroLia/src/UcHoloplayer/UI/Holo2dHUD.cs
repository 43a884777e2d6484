/*
 * Builds the 2D heads-up display of the holo player. The top bar holds an exit button, slide
 * navigation (previous, dropdown, next), either a branding logo or a share button, and a layers
 * button. The bottom bar holds animation speed and pause controls and a network host/client
 * switch, each shown when HoloSettings enables it. The class is marked obsolete with error set, so
 * any reference to it fails to compile. createUi reads the project through the zenterio field,
 * which must be set first, and registers EventBus listeners that keep the dropdown and layers
 * button in step with slide changes.
 */
namespace UcHoloplayer.UI
{
    using RenraVo.SimpleUi;
    using UnityEngine;
    using System.Collections.Generic;
    using RenraVo.SimpleUi.UI.DropdownExt;
    using RenraVo.SimpleUi.Util;
    using UcGoogleAnalytics;
    using UnityEngine.UI;
    using Log = global::Log;

    [System.ObsoleteAttribute("use PlayerMode2dHUD instead", true)]
    public class Holo2dHUD : UiScreen
    {
        /// <summary>
        /// When false, the layers button is still created and has its visibility updated on each
        /// slide change, but it is never added to the top bar.
        /// </summary>
        public bool showModelGroupUiIcon = true;

        /// <summary>
        /// Static, so it applies to every instance of the HUD.
        /// </summary>
        public static bool showExitButton = true;
        /// <summary>
        /// Must be assigned before createUi; the slides, navigation, share and layer actions all go
        /// through it.
        /// </summary>
        internal Zenterio zenterio;

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            ui.lastScreenCanBeClosed = false;
            SlideContainer slideContainer = zenterio.getHoloProject();
            // create controls
            //  exit button
            //  display name
            //  slide controls
            //  | back button
            //  | slide dropdown
            //  | next button
            List<Slide> slides = slideContainer.slides[0].slideNodesV2;
            // The navigation built below uses the slideNodesV2 list of the container's first
            // slide, not the container's own slide list.
            Premium premium = slideContainer.premium;

            GameObject topBar = target.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));

            if (showExitButton)
            {
                // The screen is cancelled and closed before the holo itself is closed.
                topBar.aEx_addChild(f.newDefaultBackButton((_) =>
                {
                    AnalyticsHelper.TrackScreenEvent("Holo2dHUD", "close holo");
                    ui.cancelAndCloseScreen();
                    zenterio.closeHolo();
                }));
            }

            topBar.aEx_addChild(f.newPlaceholder(.3f));
            // Created even when no dropdown is built, so the enteredNewSlide listener always has a
            // controller to call.
            RemoteContr dropdownContr = new RemoteContr();
            // Navigation appears only with two or more slides; with one slide the top bar has no
            // previous, dropdown or next.
            if (!slides.isNullOrEmpty() && slides.Count > 1)
            {
                List<Pair<Dropdown.OptionData, System.Action>> dropdownItems = new List<Pair<Dropdown.OptionData, System.Action>>();
                // Position of the active slide in the list, and 0 if it is not found; with three
                // slides and the second one active it ends as 1.
                int enteredSlideIndex = 0;
                for (int i = 0; i < slides.Count; i++)
                {
                    var slide = slides[i];
                    dropdownItems.Add(newDropdownItemForSlide(slide));
                    if (slide == zenterio.activeSlide)
                    {
                        enteredSlideIndex = i;
                    }
                }

                topBar.aEx_addChild(f.newImage("UcSimpleUi/SimpleUi/Icons/white/back", .1f, (_) =>
                {
                    zenterio.switchToPreviousSlide();
                }));
                topBar.aEx_addChild(f.newDropdown(dropdownItems, enteredSlideIndex, dropdownContr, .6f));
                topBar.aEx_addChild(f.newImage("UcSimpleUi/SimpleUi/Icons/white/next", .1f, (_) =>
                {
                    zenterio.switchToNextSlide();
                }));
            }

            GameObject bottomBar = target.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
            // Stretches the bottom bar along the bottom edge of the target.
            f.initTransformStretchBottom(bottomBar);

            //  add pause controls
            if (HoloSettings.getShowPauseButtons() && slideContainer.hasAnimations())
            {
                //  slow down animation
                addAnimationControllingUi(f, bottomBar);
            }

            //  network
            bottomBar.aEx_addChild(f.newPlaceholder(.5f));
            if (HoloSettings.getShowNetwork())
            {
                addNetworkLogic(f, bottomBar);
            }



            //branding logo.
            if (premium != null && premium.branding != null && premium.branding.isBranded)
            {
                //  top right logo
                topBar.aEx_addChild(f.newPlaceholder(.2f));
                // The logo is appended to the top bar only when loading finishes, so if the
                // callback runs later it can land after the layers button.
                Zenterio.instance.loadBrandingLogo(premium.branding, (int)slideContainer.slides[0].sId, branding => {
                    topBar.aEx_addChild(f.newImage(branding.path, .5f, (_) =>
                    {
                        // A tap on the logo opens the branding website only when a URL is set.
                        if (false == string.IsNullOrEmpty(premium.branding.brandingWebsiteUrl))
                        {
                            Application.OpenURL(premium.branding.brandingWebsiteUrl);
                        }
                    }));
                });
            }
            else
            {
                // Unbranded projects get a share button in the logo's place.
                topBar.aEx_addChild(f.newPlaceholder(.3f));
                topBar.aEx_addChild(f.newImage("UcSimpleUi/SimpleUi/Icons/white/toolbar/social24", .1f, (a) =>
                {
                    ShareHelper.shareUrl(zenterio.project.getShareUrlForHolo(), "ZenteRio.example - " + zenterio.project.name, "Share..");
                }));
            }


            // The button is always created so its visibility can follow the active slide, whether
            // or not it is shown in the bar.
            var modelGroupUiButton =f.newImage("UcSimpleUi/SimpleUi/Icons/white/menu33", .1f, (_) =>
            {
                showModelGroupUi(ui);
            });
            if (showModelGroupUiIcon)
            {
                topBar.aEx_addChild(modelGroupUiButton);
            }
            setVisibilityOfModelGroupUiButtonBasedOnSlide(modelGroupUiButton, zenterio.activeSlide);

            // Registered with this HUD as owner. On every slide change it selects the slide's
            // dropdown entry via getSlideIndexFor and shows or hides the layers button; a null
            // slide is logged and ignored.
            EventBus.AddEventListener<Slide>(this, "enteredNewSlide", (newSlide) =>
            {
                if (null == newSlide)
                {
                    Log.e("Passed slide was null");
                    return;
                }
                if (dropdownContr != null)
                    dropdownContr.selectEntry(LoadProjectExtension.getSlideIndexFor(zenterio.slideContainer, newSlide));
                else
                    Debug.LogError("dropdownContr was null!");

                setVisibilityOfModelGroupUiButtonBasedOnSlide(modelGroupUiButton, newSlide);
            });
        }

        /// <summary>
        /// Each speed press shifts the animation time scale by 0.1, so two presses of faster add
        /// 0.2 in total.
        /// </summary>
        private static void addAnimationControllingUi(SimpleUiFactory f, GameObject parentUi)
        {
            parentUi.aEx_addChild(f.newImage("UcHoloplayer/Icons/slower", .1f, (a) =>
            {
                HoloAnimation.changeAnimationTimeScaleBy(-.1f);
            }));
            parentUi.aEx_addChild(f.newImage("UcHoloplayer/Icons/pause", .1f, (a) =>
            {
                HoloAnimation.setAnimationOnOff();
            }));
            parentUi.aEx_addChild(f.newImage("UcHoloplayer/Icons/faster", .1f, (a) =>
            {
                HoloAnimation.changeAnimationTimeScaleBy(+.1f);
            }));
        }

        /*
         * build new host/client ui
         */
        static GameObject buttonSwitchToHostMode;
        /// <summary>
        /// Static, like the button, and true only after this UI has switched the network into host
        /// mode.
        /// </summary>
        private static bool isHost;
        private void addNetworkLogic(SimpleUiFactory f, GameObject parentUi)
        {
            // The switch starts on, in client mode. Turning it off stops discovery and the client,
            // recreates the factory as host and reports off. Turning it on recreates a client only
            // if isHost is set, stopping the server first, and reports on; otherwise it reports
            // off.
            buttonSwitchToHostMode = f.newImageSwitch("UcHoloplayer/Icons/network", true, Color.white, Color.green, .1f, f.defaultElementHeight, (state) =>
            {
                // toggle between client and host instance
                if (false == state)
                {
                    // a) switch to host instance
                    ZenterioNetworkFactory.stopDiscovery();
                    ZenterioNetworkFactory.stopClient();
                    ZenterioNetworkFactory.deleteInstance();
                    ZenterioNetworkFactory.isHost = true;
                    ZenterioNetworkFactory instance = ZenterioNetworkFactory.instance(true);
                    isHost = true;
                    return false;
                }
                else
                {
                    // b) switch to client instance
                    if (isHost)
                    {
                        isHost = false;
                        // stop incorrectly configured server
                        ZenterioNetworkFactory.stopDiscovery();
                        ZenterioNetworkFactory.stopServer();
                        ZenterioNetworkFactory.deleteInstance();
                        ZenterioNetworkFactory.isHost = false;
                        ZenterioNetworkFactory newClient =  ZenterioNetworkFactory.instance(true);
                        return true;
                    }
                    else
                    {
                        // Turning the switch on without a prior switch to host leaves it reported
                        // as off.
                        return false;
                    }
                }
                
            }, 
            (imageSwitchRemote) =>
            {
            });

            // lookup host
            if (ZenterioNetworkFactory.instance(false) == null)
            {
                // With no network instance yet, the switch stays hidden behind a connection button
                // that creates the instance, then hides itself and reveals the switch.
                buttonSwitchToHostMode.SetActive(false);
                parentUi.aEx_addChild(f.newImage("UcHoloplayer/Icons/connection", .1f, (buttonStartNetworkMode) =>
                {
                    ZenterioNetworkFactory.instance(true);
                    buttonStartNetworkMode.SetActive(false);
                    buttonSwitchToHostMode.SetActive(true);
                }));
            }

            buttonSwitchToHostMode.name = "networkingUiButtonHost";
            parentUi.aEx_addChild(buttonSwitchToHostMode);

            // The host switch is hidden while a connection is established and shown again when the
            // connection is lost.
            EventBus.AddEventListener(this, "onConnectionEstablished", () =>
            {
                buttonSwitchToHostMode.SetActive(false);
            });
            EventBus.AddEventListener(this, "onConnectionLost", () =>
            {
                buttonSwitchToHostMode.SetActive(true);
            });
        }

        /// <summary>
        /// Each dropdown entry is labelled with the slide name, and selecting it switches to that
        /// slide.
        /// </summary>
        private Pair<Dropdown.OptionData, System.Action> newDropdownItemForSlide(Slide slide)
        {
            return new Pair<Dropdown.OptionData, System.Action>(new Dropdown.OptionData(slide.slideName), () =>
            {
                zenterio.switchToSlideX(slide);
            });
        }

        private void showModelGroupUi(SimpleUiScreen ui1)
        {
            ui1.show("ModelGroupUi", (ui, f, target) =>
            {
                var content = f.newDefaultDialogBox(target);
                var titleBar = content.aEx_addChild(f.newActionbar(ui, "Layers", TextAnchor.MiddleLeft));

                // edit zenterio state so that multiple layers can be activated at the same time.
                Slide currenSlide = zenterio.activeSlide;
                // This lets several layers be visible at once; nothing here sets the flag back
                // after the dialog closes.
                zenterio.activeSlide.allowOnlyOneActiveLayer = false;

                List<Node> outerGroups = currenSlide.getOuterGroupNodes();
                foreach (var g in outerGroups)
                {
                    content.aEx_addChild(newCheckboxUiForModelGroup(f, g, currenSlide));
                }

                // Apply only closes the dialog, because each checkbox already applies its change
                // when toggled.
                content.aEx_addChild(f.newCloseButton(ui, "Apply"));
            });
        }

        private static GameObject newCheckboxUiForModelGroup(SimpleUiFactory f, Node targetGroup, Slide activeSlide)
        {
            // Starts from the group's current visibility and applies each toggle straight away,
            // always accepting the new value.
            return f.newCheckbox(targetGroup.displayName,
            targetGroup.getGroupVisibility(), (bool newValue) =>
            {
                activeSlide.switchActiveGroupTo(targetGroup, newValue);
                return true;
            });
        }

        private void setVisibilityOfModelGroupUiButtonBasedOnSlide(GameObject groupUiButton, Slide s)
        {
            // The layers button is shown only when the slide has at least one outer group node.
            var isVis = s.getOuterGroupNodes().Count > 0;
            groupUiButton.SetActive(isVis);
        }
    }
}
