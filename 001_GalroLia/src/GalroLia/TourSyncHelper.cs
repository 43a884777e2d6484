/*
 * Uploads every tour marked PENDING_UPLOAD, one at a time, once internet is available. The chain
 * waits for internet, checks for pending tours and gets the logged-in user, asking again until one
 * is returned. It then loads the first pending tour's slide container and sends the tour to an
 * upgrade screen, a project form or straight to upload. Each finished upload looks for the next
 * pending tour, so the loop ends when none is left. Tour status is the shared state: while any
 * tour is uploading or an upload queue is non-empty, no new upload begins.
 */
using ZentaFen;
using UcHoloplayer.DataModel;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.UI;

namespace GalroLia
{
	public class TourSyncHelper {

		[Obsolete("use startUploadWhenInternetAvailableV2 instead, will wait for inet automatically", true)]
		public static void startUploadIfAllowed() {
			InternetConnectionHelper.isInternetAvailable(JobWalkSettings.getUploadSettingsWiFiOnlyEnabled(), delegate(bool hasInet) {
				startUploadHelper(true);
			});
		}

		public static void startUploadWhenInternetAvailableV2(Action onInternetAvailable = null) {
			InternetConnectionHelper.waitForInternet( delegate() { 
					//on internet
					onInternetAvailable.InvokeIfNotNull();
					startUploadHelper(true); //we still try to upload async until internet actually works
				}, 
				JobWalkSettings.getUploadSettingsWiFiOnlyEnabled(),
				2f
			);
		}

		/// <summary>
		/// Returns true only when pending tours exist and hasInternet is true, in which case the
		/// login-and-upload chain starts; with no pending tours it returns false and shows no
		/// message.
		/// </summary>
		private static bool startUploadHelper(bool hasInternet) {
			List<Project> holos = ProjectStatusManager.getToursWithStatus(HoloStatus.PENDING_UPLOAD);
			if( ! holos.isNullOrEmpty() ) {
				if (!hasInternet) {
					Toast.show("Can't connect to internet. Check internet connection!");
					return false;
				}
				loginUserAndTryToUploadAllToursAsHolos( JobWalkStart.getMainScreen() );
				return true;
			}
			return false;
		}

		//--> step-1 login user
		private static void loginUserAndTryToUploadAllToursAsHolos(SimpleUiScreen ui) {
			const string keyLoginUserandProceedInprogress = "loginUserAndTryToUploadAllToursAsHolos";
			ProgressScreen.showProgress(keyLoginUserandProceedInprogress);
			UserManager.Instance.getLoggedInUser(ui, delegate (HoloUser holoUser)
			{
				MainThread.InvokeAsync(delegate()
				{
					if (holoUser != null) {
						if( ! JobWalkSettings.getLogoutEnabled() ) {
							JobWalkSettings.setLogoutEnabled( true );
						}

						uploadNextFoundPendingHolo( holoUser );
					} else {
						// A null user starts the login request again, so this repeats until a user
						// is returned.
						loginUserAndTryToUploadAllToursAsHolos( ui );
					}
				});
			});
			ProgressScreen.showProgress(keyLoginUserandProceedInprogress, 100);
		}

		//--> step-2 Upload pending tours 
		private static bool uploadNextFoundPendingHolo(HoloUser holoUser) {
			List<Project> pendingUploadTours = ProjectStatusManager.getToursWithStatus(HoloStatus.PENDING_UPLOAD);
			if( pendingUploadTours.isNullOrEmpty() ) {
				return false; //nothing todo
			}

			List<Project> uploadingTours = ProjectStatusManager.getToursWithStatus(HoloStatus.TOUR_STATUS_UPLOADING); 
			if ( ! uploadingTours.isNullOrEmpty() ) {
				return false; //something is currently uploading, then we wait for this until it's done
			}

			if (queuesAreBusy())
				return false;

			uploadFirstProjectFound(holoUser, pendingUploadTours);

			return false;
		}

		private static void uploadFirstProjectFound( HoloUser holoUser, List<Project> pendingUploadProjects ) {
			if (pendingUploadProjects.isNullOrEmpty()  || queuesAreBusy() )
				return;
			// The project is removed from the list before it is tried, so a failed preparation
			// moves the recursive retry on to the next entry and each entry is tried at most once
			// per chain.
			Project toUpload = pendingUploadProjects[0];
			pendingUploadProjects.Remove(toUpload);
			if (toUpload == null )
				return;

			try {
				prepareProjectToUpload(holoUser, toUpload, onProjectPreparedUploaded: delegate(bool onPreparedUpload)
				{
					// Only a failed preparation (no slide container) puts the tour back to
					// PENDING_UPLOAD and tries the next one; on success nothing more happens here.
					if( ! onPreparedUpload ) {
						toUpload.setStatus(HoloStatus.PENDING_UPLOAD);
						uploadFirstProjectFound( holoUser, pendingUploadProjects );
					}
				});
			} catch (Exception e) {
				Log.e(e);
			}
		}

		private static void prepareProjectToUpload(HoloUser holoUser, Project projToUpload, Action<bool> onProjectPreparedUploaded)
		{
			// Marking the tour as uploading first makes any other call of
			// uploadNextFoundPendingHolo return early until this tour changes status.
			projToUpload.setStatus(HoloStatus.TOUR_STATUS_UPLOADING);

			TourManager.getSlideContainerAsync(projToUpload, delegate (SlideContainer sc)
			{
				SlideContainer container = sc;

				MainThread.Invoke(delegate()
				{

					if (container != null) {
						if (JobWalkSettings.getUploadSettingsWiFiOnlyEnabled()) {
							HoloUploadHelper.addEventListenerOnInetChangedOnDataMode(projToUpload, delegate() {
								HoloUploadHelper.instance(false).removeQueueFromUploadQueuePool(projToUpload);
								projToUpload.setStatusToUploadError("Upload cancelled.\nVELVATRO is using mobile carrier network.\nPlease connect to internet via WiFi or disable \"Upload/Download via WiFi only\" in VELVATRO's settings.");
							});
						}

						prepareUpload(holoUser, projToUpload, container);
						onProjectPreparedUploaded.InvokeIfNotNull(true);
					}
					else {
						onProjectPreparedUploaded.InvokeIfNotNull(false);
					}
				});

			});

		}

		static bool queuesAreBusy() {
			if( HoloUploadHelper.instance(true).getUploadQueuePoolSize() > 0 ) {
				Log.e( "prepareHoloForUpload canceled because there are still tasks in the queues" );
				return true;
			}
			return false;
		}

		static void prepareUpload(  HoloUser holoUser, Project projToUpload, SlideContainer container ) {
			// Branch order matters: the two upgrade screens end the chain without calling
			// uploadProject, so they are checked before an access level is assigned or an upload
			// starts.
			if (holoUser != null && !holoUser.isInactiveUser()
			    && !holoUser.isAllowedToCreateUnlistedProjects(projToUpload)
			    && projToUpload.calcIfProjectsNeedToBePaidProject(container) 
			    && ! projToUpload.isCollabProject()) {
				SimpleUiScreen.getOrAddScreen("Upgrade Plan")
					.show(new UnlistedUpgradeUIV2(projToUpload, holoUser));
			}
			else if (holoUser.isInactiveUser()  && ! projToUpload.isCollabProject()) {
				SimpleUiScreen.getOrAddScreen("Upgrade Plan")
					.show(new BasicUpgradeUIV2(projToUpload));
			}
			else if (projToUpload.accessLevel.isNullOrEmpty()) {
				// An empty access level becomes "unlisted" when the user may use it, else
				// "public", and the method runs again; with the level now set, that call falls
				// through to the upload branches.
				projToUpload.accessLevel = holoUser.unlistedAllowed(projToUpload) ? "unlisted" : "public";
				prepareUpload(holoUser, projToUpload, container);
			}
			else {
				if ( ! projToUpload.hasValidId()
				    && holoUser.hasCollabPlan() 
					&& holoUser.isOwnerOf(projToUpload)
				) {
					// A new project owned by a collab-plan user with zero square footage or no
					// address first shows the project form, and uploads from the form's callback.
					if (projToUpload.sqrftUse == 0L
					    || projToUpload.address.isNullOrEmpty()) {
							JobWalkStart.getMainScreen().show(new UploadProjectUIV2(projToUpload, delegate(Project a, SlideContainer b)
							{
								uploadProject(projToUpload, holoUser);
							}));
					}
					else {
						uploadProject(projToUpload, holoUser);
					}
				}
				else {
					uploadProject(projToUpload, holoUser);
				}
			}
		}

		//--> step-3 try to start uploading
		internal static void uploadProject(Project holoProjToUpload, HoloUser holoUser) {
			// The next pending upload starts whether or not this one succeeded.
			UploadHoloV3.startUploadingJWProject(holoProjToUpload, delegate(bool succ)
			{
				uploadNextFoundPendingHolo( holoUser ); //--> start next upload
			});
		}
	}
}
