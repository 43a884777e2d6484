/*
 * Turns a user's choice of online projects into local downloads. syncToursWithWebV2 calls
 * ProjectStatusManager.syncHolos only after an internet check succeeds. OnOnlineProjectSelectedV3
 * passes the selection to applySyncedProjectsChangesV2, which skips projects already present
 * locally, marks the rest PendingDownload, registers them and requests each remote project.
 * downloadSlideJsonAndAssets then fetches the slides json into a per-project queue, copies the
 * remote metadata and slide container onto the local project, sets Downloading, and downloads
 * either all assets or the selected ones. Errors abort that queue and move the project to a
 * download error status.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CaldaDor;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.UI.ListUi;
using JalmeRia;
using Newtonsoft.Json;
using UcHoloplayer.UI;
using CaldaDor.DataModel;
using RenraVo;
using ZentaFen;

namespace ZentaFen.Controller
{
	public static class SyncProjectListLogic
	{
        [Obsolete("Do not use! Instead use paged recent-projects requests via RestV2ProjectsRoute.RecentProjectsList", true)]
		private static void getProjectsForCurrentUser(SimpleUiScreen ui, Action<List<Project>> HBProjects)
		{
			UserManager.Instance.getUserProjects(ui, (List<Project> projects) => {
                HBProjects.InvokeIfNotNull(projects);
			});
		}


		/// <summary>
		/// syncs to tours with web V2 if the user has internet connection.
		/// </summary>
		public static void syncToursWithWebV2()
		{
			// When there is no internet, nothing happens and no message is shown.
			InternetConnectionHelper.hasInternet((bool hasInternet)=>{
				if (hasInternet)
				{
					ProjectStatusManager.syncHolos();
				}
			}, 1.5f);
		}

		private static bool isInLocalListV2(FilterableList<Pair<Project, bool>> localProjects, Project p)
		{
            // A project counts as local if it has a local slide container file or if any local
            // entry has the same id; a null or empty list leaves only the file check.
            if (p.hasLocalSlideContainerFile())
            {
                return true;
            }
            if (localProjects.isNullOrEmpty())
            {
                return false;
            }
			foreach (Pair<Project, bool> each in localProjects)
			{
				if (each.first.id == p.id)
				{
					return true;
				}
			}
			return false;
		}


        /// <summary>
        /// The user has selected to sync to online.
        /// Will first get all online projects and then show a checkbox list so the user can choose what to add to local.
        /// </summary>
        [Obsolete("Do not use! Instead use paged recent-projects requests via RestV2ProjectsRoute.RecentProjectsList")]
		public static void onOnlineProjectClickedV2(FilterableList<Pair<Project, bool>> itemList, SimpleUiScreen ui, Action<List<Pair<Project, bool>>> OnOnlineProjectCreated)
		{
			ProgressScreen.showProgress("hasInternet", progress: 0f, allowCancel: true, errorCode: null, timeout: 30000);
			InternetConnectionHelper.hasInternet((bool inetAvail) => {

				if (inetAvail)
				{
					ProjectStatusManager.syncHolos();
					createCheckedProjectsListsV2(itemList, ui,(List<Pair<Project, bool>> onlineProjects) => {
                        OnOnlineProjectCreated.InvokeIfNotNull(onlineProjects);
					});
				}
				else
				{
					SimpleUi.UI.Toast.show("Please connect to the internet!");
				}
				// Progress is set to 100 after the check whether or not there was internet, while
				// the project list callback may still be pending.
				ProgressScreen.showProgress("hasInternet", 100f, true, null, 30000);
			}, 1.5f);
		}




        /// <summary>
        /// To be called when the user selects which projects to sync to local
        /// </summary>
        /// <param name="forceDownloadAllAssets">Use this when the user clicks "sync all" and we should download all slide assets.</param>
        public static void OnOnlineProjectSelectedV3(FilterableList<Pair<Project, bool>> localProjects, List<Project> selectedProjects, bool downloadLayoutOnly, bool forceDownloadAllAssets, Action onProjectSynced)
		{
			// onProjectSynced fires only for a non-empty selection, and it runs once downloads
			// have started, not when they finish.
			if (applySyncedProjectsChangesV2(localProjects, selectedProjects, downloadLayoutOnly, forceDownloadAllAssets))
			{
				onProjectSynced.InvokeIfNotNull();
			}
		}



        [Obsolete("use V3 instead", true)]
		private static Action<List<Project>, bool/*downloadLayoutOnly*/> OnOnlineProjectSelectedV2(FilterableList<Pair<Project, bool>> localProjects, bool forceDownloadAllAssets, Action onProjectSynced)
		{
			return (List<Project> selectedProjects, bool downloadLayoutOnly) =>
			{
				if (applySyncedProjectsChangesV2(localProjects, selectedProjects, downloadLayoutOnly, forceDownloadAllAssets))
				{
					onProjectSynced.InvokeIfNotNull();
				}
			};
		}





        [Obsolete("Do not use! Instead use paged recent-projects requests via RestV2ProjectsRoute.RecentProjectsList", true)]
		public static void createCheckedProjectsListsV2(FilterableList<Pair<Project, bool>> localSyncedProjects, SimpleUiScreen ui, Action<List<Pair<Project, bool>>> projectPairs)
		{
			getProjectsForCurrentUser(ui, (List<Project> onlineProjects) => {
				List<Pair<Project, bool>> checkedLists = createCheckedProjectListV2(onlineProjects, localSyncedProjects);
				projectPairs(checkedLists);
			});
		}


        /// <summary>
        /// Returns the online projects that are not in the local list, newest first, each paired with an unchecked flag.
        /// </summary>
        [Obsolete("Do not use! Instead use paged recent-projects requests via RestV2ProjectsRoute.RecentProjectsList", true)]
        private static List<Pair<Project, bool>> createCheckedProjectListV2(List<Project> allOnlineProjects, FilterableList<Pair<Project, bool>> localProjects)
		{
			var ret = new List<Pair<Project, bool>>();
			if (allOnlineProjects.isNullOrEmpty())
			{
				return ret;
			}
			// Every returned pair starts with its flag set to false.
			allOnlineProjects.Sort(TourManager.compareByDateTimeV2);
			allOnlineProjects.Reverse();
			foreach (Project each in allOnlineProjects)
			{
				if (!isInLocalListV2(localProjects, each))
				{
					Pair<Project, bool> temp = new Pair<Project, bool>(each, false);
					ret.Add(temp);
				}
			}
			return ret;
		}


        /// <summary>
        /// Validates which of the checked online projects should actually be downloaded and starts the downloading for each project.
        /// Returns false if there was nothing to sync.
        /// </summary>
        /// <param name="projectsFromWebList">can be null if no new tours were synced</param>
		private static bool applySyncedProjectsChangesV2(FilterableList<Pair<Project, bool>> localProjects, List<Project> projectsFromWebList, bool downloadLayoutOnly, bool forceDownloadAllAssets = false)
		{
			// Returns true for any non-empty list, even if every project was skipped as already
			// local.
			if (projectsFromWebList.isNullOrEmpty())
			{
				return false;
			}
			projectsFromWebList.ForEach((Project proj) =>
			{
				if (!isInLocalListV2(localProjects, proj))
				{
					// The status is set and the project registered with ProjectStatusManager
					// before the remote request starts.
					proj.setStatus(HoloStatus.PendingDownload);
					ProjectStatusManager.addOrReplaceProject(proj);
					proj.downloadRemoteHoloProject((HoloResponse response) =>
					{
						var remoteProject = response.data;
						var onError = new Action(()=>{
							// A project still in PendingDownload is first moved to Downloading so
							// it can receive the error status; projects in any other status keep
							// it.
							if (proj.status == HoloStatus.PendingDownload) proj.setStatus(HoloStatus.Downloading); // setStatusToDownloadError only leaves Downloading
							if (proj.isStatusDownloading())
							{
								proj.setStatusToDownloadError("Failed downloading project");
							}
						});
						downloadSlideJsonAndAssets(forceDownloadAllAssets, downloadLayoutOnly, proj, remoteProject, onError);
					}, (Exception e, string errorCode) => {
						// Failures of the project request itself go to onDownloadErrorResponse
						// with the error code, not to onError.
						SyncExtensions.onDownloadErrorResponse(proj, errorCode);
					});
				}
				else
				{
					Log.e("p:" + proj + " should not be in the list to download, because the local copy exists!");
				}
			});
			return true;
		}

		public static void downloadSlideJsonAndAssets(bool forceDownloadAllAssets, bool downloadLayoutOnly, Project proj, Project remoteProject, Action OnError, Action OnAssetsDownloaded = null)
		{
			// Each call creates its own queue on the shared download scheduler and registers it
			// for this project, and onException aborts that queue's tasks.
			var downloadQueue = new TaskQueueV3<bool>(HoloUploadHelper.instance(true).getDownloadTaskScheduler());
			HoloUploadHelper.instance(false).addToDownloadQueuePool(proj, downloadQueue);
			Action<Exception> onException = (Exception e) =>
			{
				Log.e("downloadSlideJsonAndAssets onException: " + e);
				downloadQueue.AbortAndCancelAllTasks();
				OnError.InvokeIfNotNull();
			};
			remoteProject.downloadNeededSlideJsonV2(LoadProjectExtension.getProjectFolder(proj), downloadQueue, (SlideContainer remoteSlideContainer) => {
				if (remoteSlideContainer != null)
				{
					// May throw DataLossPreventionException inside this callback before any local
					// field is overwritten, if a loaded container still has assets that are not
					// uploaded.
					proj.assertStatusTransitionV2(HoloStatus.Downloading);

					// Update and save project members
					remoteProject.status = proj.status;
					// remoteProject first takes the local status, so updateProjectValues keeps it
					// without logging a mismatch.
					proj.updateProjectValues(remoteProject);
					proj.setSlideContainer(remoteSlideContainer);
					// Update and save slidecontainer members
					proj.updateJson();

					proj.setStatus(HoloStatus.Downloading);

					if (forceDownloadAllAssets)
					{
						proj.downloadFullAssetsProject(TourManager.getSlideContainer(proj), LoadProjectExtension.getProjectFolder(proj),
						downloadQueue, onException, OnAssetsDownloaded);
					}
					else
					{
						// The flag that showDownloadFullProjectWarningIfNeeded passes back, not
						// the original downloadLayoutOnly, decides what
						// downloadSelectedAssetsProject fetches.
						proj.showDownloadFullProjectWarningIfNeeded(downloadLayoutOnly, (bool _downloadLayoutOnly) =>
						{
							proj.downloadSelectedAssetsProject(downloadQueue, onException, _downloadLayoutOnly, OnAssetsDownloaded);
						});
					}
				}
				else
				{
					// A null container is treated as an error: it is logged, then routed through
					// onException so the queue is aborted and OnError runs.
					Log.e("Can't download assets, slideContainer is null, proj:" + proj);
					onException(new Exception("slideContainer is null, proj:" + proj));
				}
			}, (Exception e) =>
			{
				onException(e);
			});
		}
	}

}
