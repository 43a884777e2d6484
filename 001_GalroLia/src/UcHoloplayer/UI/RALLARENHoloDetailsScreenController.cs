/*
 * Implements the holo-details controller with almost every action left empty and both feature
 * checks returning false, so project editing and layout-only download stay off. Only opening a
 * project does work. It hands the current screen to the Zenterio singleton and disables that
 * screen. Then it loads the slide container from the project's unzipped JSON file and shows the
 * project.
 */
using System;
using UcAfterLife;
using ZentaFen.Controller;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using UnityEngine;

namespace UcHoloplayer.UI
{
    internal class RALLARENHoloDetailsScreenController : HoloDetailsScreenController
    {
        public void AddEventListenerOnDownloadClicked (Project holo)
        {
        }

        public bool allowEditProject ()
        {
            return false;
        }

        public void enableLogoutSettingsIfNeeded ()
        {
        }

        public bool isDownloadLayoutOnlyEnabled ()
        {
            return false;
        }

        public void OnAddSheetButtonClicked (SimpleUiScreen ui, Project holo, SlideContainer slideContainer)
        {
        }

        public void onEditProjectClicked (SimpleUiScreen ui, Project holo, SlideContainer slideContainer)
        {
        }

        public void OnMergeClicked (Project holo, Action onMerged, Action onMergedFailed)
        {
        }

        public void onOpenProjectClicked (SimpleUiScreen ui, Project project)
        {
            var zenterio = Singleton.instance<Zenterio>();
            
            zenterio.ui = ui;
		    // Disables the calling screen while the holo project is shown.
		    ui.enabled = false;

            // The slide container is stored on the singleton before showHoloProjectV2 is called,
            // so it is already set when the project is shown.
            zenterio.slideContainer = project.getSlideContainerFileUnzipped ().loadJsonFile<SlideContainer>();
            zenterio.showHoloProjectV2 (project);
        }

        public void OnUploadClicked ()
        {
        }

        public void showFloorplan (SimpleUiScreen ui, Project holo, SlideContainer slideContainer, Slide currentFloorplanSlide, bool timetravel, double maxTimeTravelIntervalInH)
        {
        }

        public void showSiteStreamInfoScreen (SimpleUiScreen ui)
        {
        }

        public void startSiteStreamDiscovery (SimpleUiScreen ui, GameObject target, Project holo, SlideContainer slideContainer)
        {
        }
    }
}
