/*
 * Builds the world-space radial menu for the holo player. A transparent fill-parent panel gets one
 * icon per available action, picked by device capabilities and project content, and a
 * RadialLayoutGroup added at the end arranges them. Gyroscope devices without an external main
 * camera get sensor and stereo toggles, and projects with floorplan slides get a floorplan button.
 * Multi-slide holos get previous and next buttons, plus, on head-mounted displays, a slide-list
 * button that fills a sphere with slide thumbnails and a close icon. Non-HMD devices get a share
 * button, and HMDs get an exit button placed in the centre; every action goes through the Zenterio
 * singleton.
 */
using System.Collections.Generic;
using UcHoloplayer.Controller;
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using UcGoogleAnalytics;

namespace UcHoloplayer.UI
{
    class FlyingRadialMenu : ScriptableObject, UiScreen
    {
        /// <summary>
        /// Scale passed to createIconIn3dSpace for every sphere icon, both the slide thumbnails and
        /// the close button.
        /// </summary>
        private const float _3dIconScale = 4f;
        /// <summary>
        /// Assigned at the end of createUi to the layout component on the icon container; it stays
        /// null until createUi has run.
        /// </summary>
        public RadialLayoutGroup radialLayoutController;
        /// <summary>
        /// Height passed to each radial icon created in createUi.
        /// </summary>
        float iconHeight = 90f;

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            ui.lastScreenCanBeClosed = false;

            // Holds every radial icon; RadialLayoutGroup is only attached to it after all buttons
            // have been added.
            GameObject container = target.aEx_addChild(f.newFillParentPanel(Color.clear));

            // add use sensors/stereo mode buttons
            if (VRHelper.supportsGyroscope && !VRHelper.IsExternalMainCam)
            {
                // Both switch callbacks write the singleton flag and return the value read back
                // from the singleton, not the requested value.
                container.aEx_addChild(f.newImageSwitch("UcHoloplayer/Icons/direction38", Zenterio.instance.useSensors, iconHeight, (useSensors) =>
                {
                    Zenterio.instance.useSensors = useSensors;
                    AnalyticsHelper.TrackScreenEvent("RadialMenu", "use sensors");
                    return Zenterio.instance.useSensors;
                }));

                container.aEx_addChild(f.newImageSwitch("UcHoloplayer/Icons/ic_mono_stereo", Zenterio.instance.stereoMode, iconHeight, (enableStereoMode) =>
                {
                    Zenterio.instance.stereoMode = enableStereoMode;
                    AnalyticsHelper.TrackScreenEvent("RadialMenu", "stereo mode");
                    return Zenterio.instance.stereoMode;
                }));
            }



            // add floorplan view button if floorplan slides are
            // present in the project.
            if (!Zenterio.instance.getHoloProject().getFloorplanSlides().isNullOrEmpty() &&
                Zenterio.instance.getHoloProject().getFloorplanSlides().Count > 0)
            {
                container.aEx_addChild(f.newImage("UcSimpleUi/SimpleUi/Icons/white/25613", 1, (a) =>
                {
                    // Reuses the child named Floorplan on the singleton's object, creating it and
                    // its ALFloorplanViewer on the first press, then enables the viewer.
                    Zenterio.instance.gameObject.aEx_GetOrAddChild("Floorplan").aEx_GetOrAddComponent<ALFloorplanViewer>().aEx_setEnabled(true);
                }, iconHeight));
            }

            if (Zenterio.instance.slideContainer.holoHasMoreThenOneSlide())
            {
                // add previous slide button
                container.aEx_addChild(f.newImage("UcSimpleUi/SimpleUi/Icons/white/back", 1, (a) =>
                {
                    AnalyticsHelper.TrackScreenEvent("RadialMenu", "previous slide");
                    Zenterio.instance.switchToPreviousSlide();
                }, iconHeight));

                // On HMDs the slide-list button is added between the previous and next buttons.
                if (VRHelper.IsHmd())
                {
                    // add menu ui button
                    container.aEx_addChild(f.newImage("UcSimpleUi/SimpleUi/Icons/white/menu33", 1, (a) =>
                    {
                        AnalyticsHelper.TrackScreenEvent("RadialMenu", "SlideList Menu");

                        // The sphere host object is reused across openings, but closing destroys
                        // its children, so each opening rebuilds all thumbnails.
                        var sphereUiObj = Zenterio.instance.gameObject.aEx_GetOrAddChild("SphereSlideListMenuUi");
                        sphereUiObj.aEx_SetActive(true);
                        sphereUiObj.aEx_GetOrAddComponent<StayAtCamera>();

                        Queue<GameObject> toBePlacedOnSphere = new Queue<GameObject>();

                        IEnumerable<Slide> slideX = Zenterio.instance.getHoloProject().slides;
                        // Shared by the close icon and every slide icon, so picking a slide or
                        // pressing close both hide the sphere and clear it.
                        UnityEngine.Events.UnityAction<GameObject> closeSphereUiCommand = (_) =>
                        {
                            sphereUiObj.SetActive(false);
                            sphereUiObj.aEx_destroyAllChildren();
                        };
                        // Queues one wrapper per slide in project order; each thumbnail icon is
                        // added to its wrapper later, from the load callback.
                        foreach (var slide in slideX)
                        {
                            toBePlacedOnSphere.Enqueue(
                                createSphereUiForSlide(f, toBePlacedOnSphere, closeSphereUiCommand, slide));
                        }

                        GameObject wrapper = new GameObject("CloseButton");
                        var closeButton = f.createIconIn3dSpace("UcSimpleUi/SimpleUi/Icons/white/25364", closeSphereUiCommand, _3dIconScale);
                        wrapper.aEx_addChild(closeButton.wrapWithAnimation());
                        // The close button is queued after all slides, so SphereUi receives it as
                        // the last entry.
                        toBePlacedOnSphere.Enqueue(wrapper);

                        // set render pos off sphere ui icons
                        var sphereUi = sphereUiObj.aEx_GetOrAddComponent<SphereUi>();
                        // Positions are assigned from the queue now, so a slide wrapper can still
                        // be empty at this point if its thumbnail callback has not run.
                        sphereUi.createSphereUi(toBePlacedOnSphere);

                    }, iconHeight));
                }

                // add next slide button
                container.aEx_addChild(f.newImage("UcSimpleUi/SimpleUi/Icons/white/next", 1, (a) =>
                {
                    AnalyticsHelper.TrackScreenEvent("RadialMenu", "next slide");
                    Zenterio.instance.switchToNextSlide();
                }, iconHeight));
            }

            if (!VRHelper.IsHmd())
            {
                container.aEx_addChild(f.newImage("UcSimpleUi/SimpleUi/Icons/white/toolbar/social24", .1f, (a) =>
                {
                    ShareHelper.shareUrl(Zenterio.instance.project.getShareUrlForHolo(), "ZenteRio.example - " + Zenterio.instance.project.name, "Share..");
                }, iconHeight));
            }

            if (VRHelper.IsHmd())
            {
                GameObject exitButton = container.aEx_addChild(f.newImage("UcSimpleUi/SimpleUi/Icons/white/exit22", 1, (a) =>
                {
                    Zenterio.instance.closeHolo();

                    AnalyticsHelper.TrackScreenEvent("RadialMenu", "close holo");

                }, iconHeight));
                // Unlike the other icons, the exit button is placed at the centre of the ring.
                RadialLayoutGroup.placeInCenter(exitButton);
            }


            // Added only after every icon exists, so the layout covers the complete set.
            radialLayoutController = container.aEx_GetOrAddComponent<RadialLayoutGroup>();

            target.aEx_setImageShader("UI/DefaultToTop");
            f.placeScreenInWorldSpace(target);
        }


        /// <summary>
        /// Returns an empty wrapper named after the slide straight away. Once the slide's thumbnail
        /// has loaded, the callback adds an animated 3D icon to the wrapper; the icon switches to
        /// that slide and then runs the shared close command.
        /// </summary>
        private static GameObject createSphereUiForSlide(SimpleUiFactory f, Queue<GameObject> toBePlacedOnSphere, UnityEngine.Events.UnityAction<GameObject> closeSphereUiCommand, Slide slide)
        {
            var wrapper = new GameObject("SlideWrapper " + slide.slideName);
            Zenterio.instance.loadThumnailForSlide(slide, thumb =>
                {
                    string iconLoadPath_URL = thumb.path;
                    GameObject icon = f.createIconIn3dSpace(iconLoadPath_URL, (iconButton) => {
                    Zenterio.instance.switchToSlideX(slide);
                    closeSphereUiCommand(iconButton);
                }, _3dIconScale);
                wrapper.aEx_addChild(icon.wrapWithAnimation());
            });

            return wrapper;
        }
    }
}
