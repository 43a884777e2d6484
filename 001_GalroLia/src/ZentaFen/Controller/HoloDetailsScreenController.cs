using System;
using RenraVo.SimpleUi;
using UcHoloplayer.DataModel;

namespace ZentaFen.Controller
{
    /// <summary>
    /// What an app does when the user acts on the project details screen; each app registers its own
    /// implementation with IoC.
    /// </summary>
    public interface HoloDetailsScreenController
    {
        void AddEventListenerOnDownloadClicked(Project holo);
        bool allowEditProject();
        void enableLogoutSettingsIfNeeded();
        bool isDownloadLayoutOnlyEnabled();
        void OnAddSheetButtonClicked(SimpleUiScreen ui, Project holo, SlideContainer slideContainer);
        void OnMergeClicked(Project holo, Action onMerged, Action onMergedFailed);
        void onOpenProjectClicked(SimpleUiScreen ui, Project holo);
        void OnUploadClicked();
        void showFloorplan(SimpleUiScreen ui, Project holo, SlideContainer slideContainer, Slide floorplanSlide, bool timetravel, double maxTimeTravelIntervalInH);
    }
}
