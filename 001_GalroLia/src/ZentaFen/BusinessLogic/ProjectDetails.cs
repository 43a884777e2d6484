/*
 * Static helpers for the project details screen. They cover opening a floorplan in time-travel
 * mode, the upgrade dialog, refreshing the user's rights from the server, the editability check,
 * syncing, starting an upload and sending debug info. Most work is asynchronous: each operation
 * opens ProgressScreen with its own key at 0, closes it at 100 and reports through caller
 * callbacks. Uploading runs a status check, then an internet check. onUploadTriggered then runs
 * either at once or later, when the InternetNowAvailable event fires for that project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleUi.UI;
using ZentaFen.Controller;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.Helper;
using UnityEngine;

namespace ZentaFen.BusinessLogic
{
    public static class ProjectDetails
    {
        public static string NOT_ALLOWED_TO_EDIT = "Your project has unsynced changes.\nPlease hit \"DOWNLOAD PROJECT\" to sync your project and start editing again";
        internal static string NO_ACTIVE_PLAN_TEXT = "Please subscribe to a plan\n\nYour account has no active plan at the moment. You need to upgrade your plan to continue editing this project. Please contact us to get a quote.";
        internal static string READ_PERMISSION_TEXT = "You don't have edit-permissions for this project. \nClick SYNC PROJECT to refresh your access permissions.";
        internal static string BLOCKED_BY_SERVER = "This project does no longer have collaboration capabilities. \nPlease contact the owner to upgrade it again.";

        public static bool showFloorplanInTimetravelMode(
            SimpleUiScreen ui, Project holo, SlideContainer slideContainer,
            Slide currentFloorplanSlide)
        {
            // The same -5 is used both to test the slides and as the interval passed when the user
            // picks Continue. Start New and the no-dialog path pass 0 instead.
            var maxTimetravelIntervalInH = -5d;
            var controller = IoC.inject<HoloDetailsScreenController>(holo);

            // The choice dialog appears only when some, but not all, 360 slides pass the time
            // filter. Otherwise the floorplan opens directly with an interval of 0.
            if (hasRecentButAlsoOldSlides(currentFloorplanSlide, maxTimetravelIntervalInH))
            {
                DialogBoxOverlayV2.showWithTwoOptions(
                    message1: "Do you want to CONTINUE your current JobWalk or start a NEW one?",
                    message2: "If you CONTINUE an existing JobWalk all locations that have been captured during the last few hours will be checked. If you start a NEW one all locations will be unchecked.", 
                    posBtn1: "Continue", 
                    pos1Callback: () =>
                    {
                        controller. showFloorplan(
                            ui,
                            holo,
                            slideContainer,
                            currentFloorplanSlide,
                            true,
                            maxTimetravelIntervalInH
                        );
                    }, posBtn2: "Start New",
                    pos2Callback: () =>
                    {
                        controller. showFloorplan(
                            ui,
                            holo,
                            slideContainer,
                            currentFloorplanSlide,
                            true,
                            // resetting timeTravelInH to 0
                            0
                        );
                    });
            }
            else
            {
                controller.showFloorplan(
                    ui,
                    holo,
                    slideContainer,
                    currentFloorplanSlide,
                    true,
                    // resetting timeTravelInH to 0
                    0);
            }

            // Returns true in every case; the floorplan itself is opened by the controller,
            // possibly after the dialog.
            return true;
        }

        private static bool hasRecentButAlsoOldSlides(Slide floorplanSlide, double maxTimetravelIntervalInH)
        {
            // Collects the loaded child slides of the floorplan, starting from an empty set.
            var allSlideViews = floorplanSlide.collectAllLoadedChildren(new HashSet<Slide>());
            var all360Slides = allSlideViews.Filter(x => x.is360Slide());
            // Keeps only the 360 slides whose time difference is below the given value. With -5, a
            // slide at -6 counts and a slide at -3 does not.
            var slidesNewerThanTimetravel = all360Slides.Filter(s => s.calcTimeDiffInHToCurrentTime() < maxTimetravelIntervalInH);

            var newerCount = slidesNewerThanTimetravel.Count();
            var allCount = all360Slides.Count();

            // Example: with 10 360-slides, 3 matching gives true, while 0 or 10 matching gives
            // false. No 360 slides at all also gives false.
            var ifHasNewerButAlsoOlderSlide =
                newerCount > 0 &&
                newerCount != allCount;

            return ifHasNewerButAlsoOlderSlide;
        }

        public static void showTimeTravelUpgradeDialogBox(string projName, SimpleUiScreen holoDetailsUI, bool inactiveUser = false)
        {
            var text =
                "It seems like your current account doesn't allow you to use TimeTravel feature. You need a Construction Plan to be able to use TimeTravel feature.";

            // Inactive users get the no-active-plan wording instead. Both texts lead to the same
            // pricing-page button.
            if (inactiveUser)
            {
                text =
                    "Your account has no active plan at the moment. You need to upgrade your plan to continue editing this project. Please contact us to get a quote.";
            }
            DialogBoxOverlayV2.show(
                titleText: "Feature not allowed",
                bodyText: text,
                buttonText: "UPGRADE NOW",
                submitCallback: () =>
                {
                    ShareHelper.openUrl(Constants.pricingPageUrl, true);
                });
        }

        public static void updateHoloPermission(Project holo, Action onUpdated, Action<string> onError = null)
        {
            // Only currentUserRights is copied from the server's copy onto the local project
            // before updateJson is called; all other local fields stay as they are.
            holo.downloadRemoteHoloProject(
                remoteHolo: (response) =>
                {
                    var updatedHolo = response.data;
                    holo.currentUserRights = updatedHolo.currentUserRights;
                    holo.updateJson();

                    onUpdated.InvokeIfNotNull();
                },
                onError: (error, errText) => onError.InvokeIfNotNull(errText)
            );
        }

        public static bool isNotEditableForCurrentUser(this Project holo)
        {
            // The project counts as not editable only if someone is logged in, that user is
            // inactive and the project is not a collaboration project. With nobody logged in it
            // counts as editable.
            var nonEditableRole = UcHoloplayer.UI.UserManager.Instance.loggedInUser != null &&
                               UcHoloplayer.UI.UserManager.Instance.loggedInUser.isInactiveUser() &&
                               !holo.isCollabProject();
            return nonEditableRole;
        }

        public static void syncProject(Project holo, Action onProjectChanged, Action onProjectDeleted)
        {
            var checkLatestOnlineVersion = "syncProject";
            ProgressScreen.showProgress(checkLatestOnlineVersion, 0);

            // Without internet the progress screen is closed and neither callback runs.
            InternetConnectionHelper.hasInternet(hasInternet =>
            {
                if (hasInternet)
                {
                    holo.syncProject(onProjectUpdated =>
                    {
                        ProgressScreen.showProgress(checkLatestOnlineVersion, 100);
                        // The project is treated as deleted only when the sync reports no update
                        // and the local project folder is missing. A false result with the folder
                        // still present goes to onProjectChanged.
                        if (!onProjectUpdated && !holo.getProjectFolder(true).isNotNullAndExists())
                        {
                            onProjectDeleted();
                        }
                        else
                        {
                            onProjectChanged();
                        }
                    });
                }
                else
                {
                    ProgressScreen.showProgress(checkLatestOnlineVersion, 100);
                }
            });
        }

        public static void OnUploadClicked(
            Project holo, 
            bool viaWiFiOnly,
            Action onUploadTriggered, 
            Action onInternetChecked)
        {
            var checkLatestOnlineVersion = "OnUploadClicked";
            ProgressScreen.showProgress(checkLatestOnlineVersion, 0);

            // Prevents a second upload while one is running. Like the other early returns, it
            // closes the progress screen first so it is not left open.
            if (holo.isStatusUploading())
            {
                ProgressScreen.showProgress(checkLatestOnlineVersion, 100);
                Log.e("OnUpload is clicked even though proj. is uploading. Will not trigger another upload");
                Toast.show("Project is currently uploading", durationInSec: 1.5f);
                return;
            }

            var hasLocalUploadableChanges =
                HoloUploadLogicV2.allAssetsUploaded(holo.getSlideContainer(), holo.isStatusSynced());

            // If the project is synced and allAssetsUploaded returns true, nothing happens and
            // neither callback runs.
            if (holo.isStatusSynced() && hasLocalUploadableChanges)
            {
                ProgressScreen.showProgress(checkLatestOnlineVersion, 100);
                return;
            }
            
            // Forces the status back to TOUR_STATUS_INIT by direct assignment, not through
            // setStatus, when the current status allows no local changes and allAssetsUploaded
            // returned false.
            if (!holo.isStatusWhereLocalChangesPossible() && !hasLocalUploadableChanges)
            {
                Log.e($"onUploadClicked: proj has local changes but status {holo.status}! will reset the status to TOUR_STATUS_INIT");
                holo.status = HoloStatus.TOUR_STATUS_INIT;
            }

            // Shared continuation for both connectivity checks; only the error text shown in the
            // no-internet dialog differs.
            Action<bool, string> _onInetChecked = (hasInet, errText) =>
            {
                ProgressScreen.showProgress(checkLatestOnlineVersion, 100);
                if (hasInet)
                {
                    // Only an editable status proceeds. PENDING_UPLOAD is set just once, then the
                    // upload is triggered.
                    if (holo.isStatusEditable())
                    {
                        if (!holo.isStatusPendingUpload())
                        {
                            holo.setStatus(HoloStatus.PENDING_UPLOAD);
                        }

                        onUploadTriggered();
                    }
                    else
                    {
                        Log.e("project " + holo + " is trying to upload with invalid status: " +
                                        holo.status);
                        Toast.show("Can't upload the project. please try again!");
                    }
                }
                else
                {
                    // no internet -> show dialog
                    SimpleUiScreen
                        .getOrAddScreen("DialogBoxOverlayV2")
                        .show(new NoInternetDialog(errText));

                    holo.setStatus(HoloStatus.PENDING_UPLOAD, "Waiting for internet connection");

                    // Any earlier listener for this project is removed first, so repeated clicks
                    // leave exactly one. The listener removes itself when it fires, so the upload
                    // is triggered once per registration.
                    EventBus.RemoveEventListener(holo, "InternetNowAvailable");
                    EventBus.AddEventListener(holo, "InternetNowAvailable", () =>
                    {
                        var removed = EventBus.RemoveEventListener(holo, "InternetNowAvailable");

                        // The status message is refreshed only if the project is still pending
                        // upload; onUploadTriggered runs either way.
                        if (holo.isStatusPendingUpload())
                        {
                            holo.setStatus(HoloStatus.PENDING_UPLOAD, "Start uploading project...");
                        }
                        onUploadTriggered();
                    });
                }

                // Runs after every internet-check outcome, but not after the early returns above.
                onInternetChecked.InvokeIfNotNull();
            };

            if (viaWiFiOnly)
            {
                const string errText = "The project cannot be uploaded. Please check if the device is connected to a WiFi.";
                // WiFi-only uploads check WiFi connectivity instead of general internet.
                InternetConnectionHelper.hasInternetViaWifi(hasInternet => _onInetChecked(hasInternet, errText));
                return;
            } 

            const string err2Text = "The project cannot be uploaded. Please check if the device is still connected to the camera instead of the internet.";
            InternetConnectionHelper.hasInternet(hasInternet => _onInetChecked(hasInternet, err2Text));
        }

        public static void sendDebugCode(SimpleUiScreen ui, Project proj)
        {
            // The mail body starts as the project id. The link to the uploaded debug zip is
            // appended to it when the user chooses to send.
            var errorText = "Project " + proj.id;
            var mailTitle = "Project " + proj.id + " Debug codes";
            Action<string> offerMail = uploadedDebugZip => DialogBoxOverlayV2.show(
                "Report a problem",
                "Do you want to send debug information about this project to our support via email?",
                "SEND MAIL",
                () =>
                {
                    errorText += "\nDebug Info Zip:" + uploadedDebugZip;
                    ShareHelper.sendMail(Constants.supportEmail,
                        mailTitle, errorText);
                });
            // An empty result shows a retry toast. "authentication_error" leads to a login attempt
            // and one retry. Any other value is treated as the uploaded zip and offered by mail.
            proj.uploadDebugZip(uploadedDebugZip =>
            {
                if (uploadedDebugZip.isNullOrEmpty())
                {
                    Toast.show("Please try again later!");
                    return;
                }

                if (uploadedDebugZip == "authentication_error")
                {
                    //Try to auto-login
                    UserManager.Instance.getLoggedInUser(ui, user =>
                    {
                        if (user != null)
                        {
                            // Retried once after a successful login; an empty result or another
                            // authentication error ends with a toast.
                            proj.uploadDebugZip(retriedZip =>
                            {
                                if (retriedZip.isNullOrEmpty() || retriedZip == "authentication_error")
                                {
                                    Toast.show("Please try again later!");
                                    return;
                                }

                                offerMail(retriedZip);
                            });
                        }
                        else
                        {
                            Toast.show("Please login first before reporting a problem.");
                        }
                    });

                    return;
                }


                offerMail(uploadedDebugZip);
            });
        }
    }
}
