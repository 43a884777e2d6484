/*
 * Shows a waiting screen and, on the next update, fetches the logged-in user. On success it
 * enables logout, saves the user's unlisted-project permission, starts an internet check that
 * leads to a lookup of tours pending upload, and opens the project list with history cleared. A
 * null user makes it ask again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UcGoogleAnalytics;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia
{
#pragma warning disable 612, 618 // SuppressMessage obsolete because this is the old ui

    [Obsolete("use LoginHelper in JWHelperClass instead", true)]
    public class LoginInfoUI: UiScreen
    {
      public void createUi (SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
        var screen = f.newDefaultVerticalContainer(target);
        screen.addChild(f.newActionbar(ui, "Redirecting..."));

        screen.addChild(f.newPlaceholder(0.3f));
        screen.addChild(f.newTextCaption ("Redirecting automatically. Please wait...", 20, TextAnchor.MiddleCenter));

        // Deferred to the next update, so the waiting screen is built before the login request
        // starts.
        MonoCommandFactory.execOnNextUpdate(target, () => {
          loginUserAndTryToUploadAllToursAsHolos(ui);
        });
      }

      private void loginUserAndTryToUploadAllToursAsHolos(SimpleUiScreen ui)
      {
        UserManager.Instance.getLoggedInUser(ui, (holoUser) =>
        {
          // The rest runs through MainThread.InvokeAsync, so settings and UI work happen on the
          // main thread.
          MainThread.InvokeAsync(() =>
          {
            if(holoUser != null)
            {
              if(!JobWalkSettings.getLogoutEnabled())
              {
                JobWalkSettings.setLogoutEnabled(true);
              }
              JobWalkSettings.saveUserIsAllowedToCreateUnlistedProjects(holoUser.isAllowedToCreateUnlistedProjects(null));
              // The WiFi-only upload setting is passed into the availability check.
              InternetConnectionHelper.isInternetAvailable(JobWalkSettings.getUploadSettingsWiFiOnlyEnabled(), (inetViaWifi) =>
              {
                checkInternetToUploadHolo(inetViaWifi);
              });
              ui.clearHistory();
              ProjectMainListV2.showProjectMainList(ui);
            }
            else
            {
              // try again
              loginUserAndTryToUploadAllToursAsHolos(ui);
            }
          });
        });
      }

      private void checkInternetToUploadHolo(bool internetAvailable)
      {
        if(internetAvailable) //this means we are online! (either over WiFi or not)
        {
          List<Project> toursWOStatusPending = ZentaFen.ProjectStatusManager.getToursWithStatus(HoloStatus.PENDING_UPLOAD).ToList();
          // No tours in PENDING_UPLOAD status means there is nothing to process.
          if(toursWOStatusPending.isNullOrEmpty())
          {
            return; //nothing to do
          }
          foreach(Project tour in toursWOStatusPending)
          {
          }
        }
      }
    }

#pragma warning restore 612, 618 // SuppressMessage obsolete because this is the old ui
}
