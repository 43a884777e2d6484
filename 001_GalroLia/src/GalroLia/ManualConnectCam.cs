/*
 * Holds camera-connection screens for getting 360° photos onto the phone. ManualConnectCamInfoUI
 * tells the user to attach a Theta in mass storage mode and offers a how-to screen and a manual
 * folder picker. It also registers a DetectTheta callback that hands the detected photo folder,
 * together with every unfinished tour, to matchAndCopyPhotos. ThetaHowTo shows the mass storage
 * steps. ManualProcedureInfoUI explains the capture procedure before opening the floorplan editor
 * for a given project and tour.
 */
using ZentaFen;
using System;
using System.Collections.Generic;
using System.Linq;
using UcGoogleAnalytics;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace GalroLia
{
#pragma warning disable 612, 618 // SuppressMessage obsolete because this is the old ui

    [Obsolete("Manual connect cam is not supported anymore", true)]
    public class ManualConnectCamInfoUI: UiScreen
    {
      private const string COPY_PROGRESS = "copyingPhoto";

      public void createUi (SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
        float iconSize = 150;
        f.setupAsCanvas(target);
        var container = f.newDefaultVerticalContainer(target);
        container.addChild(f.newActionbar(ui, "Last steps"));

        var content = container.addChild(f.newVerticalPanel (10, 10));

        content.addChild(f.newImage("GalroLia/Icons/ic_theta_ipad", 1, null, iconSize));
        f.initTransformStretchMiddle(content);

        content.addChild(f.newTextCaption ("If you have used a Theta put it in", 20, TextAnchor.MiddleCenter));
        var toastTextGO = f.newTextCaption ("Mass Storage Mode (?)", 20, TextAnchor.MiddleCenter);
        toastTextGO.GetOrAddComponent<Image>();
        // The how-to screen opens only while info screens are enabled in settings; otherwise the
        // tap does nothing.
        f.setOnClick(toastTextGO, (g) =>
        {
          if(JobWalkSettings.getInfoscreensEnabled())
          {
            ui.show(new ThetaHowTo(), false);
          }
        }, true);
        content.addChild(toastTextGO);
        content.addChild(f.newTextCaption ("and connect it via USB to your phone", 20, TextAnchor.MiddleCenter));

        var pickFolderTextGO = f.newTextCaption ("Otherwise pick a folder manually (?)", 20, TextAnchor.MiddleCenter);
        pickFolderTextGO.GetOrAddComponent<Image>();
        f.setOnClick(pickFolderTextGO, (g) =>
        {
          // Logged under the ManualConnectCamInfoUI screen name, as is the back button.
          AnalyticsHelper.TrackScreenEvent("ManualConnectCamInfoUI", "Pick folder");
          // The folder browser gets the list of unfinished tours computed at tap time.
          ui.show(new BrowseFolder(getToursForMatching()), false);
        }, true);
        content.addChild(pickFolderTextGO);

        var fillContainer = content.addChild( f.newHorizontalPanel());
        // The back button takes the full row weight of 1 and logs an analytics event before
        // navigating.
        fillContainer.addChild(f.newButton("Back to tour list", 1, (g) =>
        {
          AnalyticsHelper.TrackScreenEvent("ManualConnectCamInfoUI", "Back to tour list");
          ui.clearHistory(false);
          ProjectMainListV2.showProjectMainList(ui);
        }));

        // The callback first removes the detector object from its parent, then matches photos
        // against tours.
        DetectTheta.instance(true).thetaDetected = (photoFolderPathString) =>
        {
          DetectTheta.instance(false).aEx_RemoveFromParent();
          // maybe the selected thetafolder has not been selected fully copied yet, so we have to check for all folder and not only for the new ones
          matchAndCopyPhotos(getToursForMatching(), new FileX(photoFolderPathString, true));
        };
      }

      private bool onFolderPicked(FileX photoFolderPath, SimpleUiScreen ui)
      {
        matchAndCopyPhotos(getToursForMatching(), photoFolderPath);
        return true;
      }

      [Obsolete]
      private List<SlideContainer> getToursForMatching()
      {
        List<SlideContainer> allTours = new List<SlideContainer>();
        // Keeps projects whose status compares below TOUR_STATUS_FINISHED, so HoloStatus order
        // matters. The first element of each kept entry is turned into its SlideContainer. An
        // empty status list yields an empty list.
        ZentaFen.ProjectStatusManager.getTours().Where(t => t.first.status < HoloStatus.TOUR_STATUS_FINISHED).ToList().ForEach(p => allTours.Add(ZentaFen.TourManager.getSlideContainer(p.first)));
        return allTours;
      }

      [Obsolete("This func might be broken. Pls check again before using it", false)]
      internal static void matchAndCopyPhotos(List<SlideContainer> tours, FileX sourcePhotoFolderPath)
      {
        // Returns the main screen to the project list after clearing its history.
        var ui = JobWalkStart.getMainScreen();
        ui.clearHistory(false);
        ProjectMainListV2.showProjectMainList(ui);
      }

      private static GameObject updateProgressBar(SimpleUiFactory uiFactory, int copyProgress)
      {
        GameObject gameObject = uiFactory.newProgressBar(copyProgress, ColorUtil.HexToColor("6BB5D8"));
        return gameObject;
      }
    }


    /// <summary>
    /// Not marked obsolete, unlike the classes around it, so it can still be shown from other
    /// screens.
    /// </summary>
    public class ThetaHowTo : UiScreen
    {
      /// <summary>
      /// Logs a screen event, then lays out a titled image and two numbered steps indented by a 0.2
      /// placeholder. OK saves and closes the screen.
      /// </summary>
      public void createUi(SimpleUiScreen ui, SimpleUiFactory factory, GameObject target)
      {
        AnalyticsHelper.TrackScreenEvent("ThetaHowTo", "show ui");
        int iconSize = 250;
        factory.setupAsCanvas(target);
        GameObject container = factory.newDefaultVerticalContainer(target);
        container.addChild(factory.newActionbar(ui, "Mass Storage Mode"));
        GameObject content = container.addChild(factory.newVerticalPanel());

        content.addChild(factory.newPlaceholder(0.05f));
        content.addChild(factory.newTextCaption("RICOH THETA", 20, TextAnchor.MiddleCenter));
        content.addChild(factory.newImage("GalroLia/Icons/ic_connectTheta_new", 0.5f, null, iconSize));

        GameObject firstStepRow = content.addChild(factory.newHorizontalPanel());
        firstStepRow.addChild(factory.newPlaceholder(0.2f));
        firstStepRow.addChild(factory.newTextCaption("1. Turn the Theta off"));
        GameObject secondStepRow = content.addChild(factory.newHorizontalPanel());
        secondStepRow.addChild(factory.newPlaceholder(0.2f));
        secondStepRow.addChild(factory.newTextCaption("2. Hold the wifi and the trigger button while connecting the theta to your smartphone via USB"));
        content.addChild(factory.newButton("OK", (GameObject g) => ui.saveAndCloseScreen()));
      }
    }

    [Obsolete("Manual connect cam is not supported anymore", true)]
    public class ManualProcedureInfoUI: UiScreen
    {
      /// <summary>
      /// Project and tour are passed on unchanged to the floorplan editor when Start is pressed.
      /// </summary>
      private Project p;
      private SlideContainer tour;

      public ManualProcedureInfoUI(Project p, SlideContainer tour)
      {
        this.p = p;
        this.tour = tour;
      }

      public void createUi (SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
        var screen = f.newDefaultVerticalContainer(target);
        screen.addChild(f.newActionbar(ui, "Procedure"));
        var content = screen.addChild(f.newVerticalPanel(8, 5));

        var imagesRow = content.addChild(f.newHorizontalPanel());
        imagesRow.addChild(f.newImage("GalroLia/Icons/ic_theta_01", 1, null, 120));
        imagesRow.addChild(f.newImage("GalroLia/Icons/ic_waypoint", 1, null, 120));
        content.addChild (f.newTextCaption ("Take a picture with your 360° camera and mark its location by tapping the corresponding spot on the sheet. Repeat this until all pictures are taken", 20, TextAnchor.MiddleCenter));
        content.addChild (f.newPlaceholder(1, 8));
        // Start opens FloorplanManagerHudV2 for the stored project and tour in
        // FloorplanManagerV2.Mode.edit.
        content.addChild (f.newButton ("Start >>", 0.5f, f.usedColors.colorAccent, (g) => ui.show(new FloorplanManagerHudV2(p, tour, null, FloorplanManagerV2.Mode.edit, 0), false)));
      }
    }


#pragma warning restore 612, 618 // SuppressMessage obsolete because this is the old ui
}
