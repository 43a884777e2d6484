/*
 * Keeps the in-memory list of local projects and the rules for which status changes are allowed.
 * getTours builds the list lazily from the stored tours on first use. Right after loading, it
 * returns projects stuck in Uploading, Downloading or Merging to their pending states. Until that
 * first call has happened, the other list methods find projectsList null and return null, false or
 * do nothing. validateTransition is the check that setStatus runs before every status assignment;
 * it throws only for transitions it explicitly forbids. The class also supplies status icons, the
 * pending-upload message logic and the empty-list text.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.Util.Extensions;
using JalmeRia;
using SimpleUi.Util;

namespace ZentaFen
{
  
    public static class ProjectStatusManager
    {
        /// <summary>
        /// Each entry pairs a project with a bool; every pair created in this class uses false. The
        /// field stays null until getTours has run.
        /// </summary>
        private static FilterableList<Pair<Project, bool>> projectsList;
		/// <summary>
		/// Broadcast by addOrReplaceProject when a project is new to the list, not when an existing
		/// one is replaced.
		/// </summary>
		public static string EVENT_PROJECT_ADDED = "Project added to the local list";

        /// <summary>
        /// Gibt Liste von Touren auf diesem Gerät zurück.
        /// </summary>
        [Obsolete("Do NOT use except in a UI")]
        public static FilterableList<Pair<Project, bool>> getTours()
        {
            // In edit mode the list is never built, and callers receive null.
            if (SystemHelper.isExecutingScriptInEditMode()) return null;
            if (projectsList == null)
            {
                projectsList = new FilterableList<Pair<Project, bool>>(TourManager.loadAllToursV2().ConvertAll(x => new Pair<Project, bool>(x, false)));
                // These resets must follow the assignment, because getToursWithStatus reads
                // projectsList and would return null before it.
                resetUploadingToursToUploadPending();
                resetDownloadingToursToPendingDownload();
                resetMergingToursToPendingMerge();
            }
            return projectsList;
        }

        private static void resetMergingToursToPendingMerge()
        {

            // An exception from any project is logged and swallowed so that getTours still returns
            // the list. The remaining projects in the loop are then not reset.
            try
            {
                List<Project> unfinishedTours = getToursWithStatus(HoloStatus.Merging);
                if (unfinishedTours.isNullOrEmpty()) return;
                foreach (Project um in unfinishedTours)
                {
                    um.setStatus(HoloStatus.PendingMerge);
                }
            }
            catch (Exception e)
            {
                Log.e(e);
            }
        }

        internal static void syncHolos()
        {
            // Only projects the current user can write to are synced; read-only ones are skipped.
            if (projectsList.isNullOrEmpty()) return;

            projectsList.ForEach(proj =>
            {
                if (proj.first.hasWritePermission())
                {
                    proj.first.syncProject();
                }
            });
        }

        [Obsolete]
        public static List<Project> getToursWithStatus(HoloStatus status)
        {
            // Returns null when the list is missing or empty, otherwise a new list that may be
            // empty. The reset methods handle both through isNullOrEmpty.
            if (projectsList.isNullOrEmpty()) return null;
            List<Project> resultList = new List<Project>();
            projectsList.ForEach((t) =>
            {
                if (t.first.status.Equals(status)) resultList.Add(t.first);
            });
            return resultList;
        }

        internal static List<Project> getAllProjCurrentUserAllowedToEditorRead()
        {
            if (projectsList.isNullOrEmpty()) return null;
            List<Project> projCurrentUserAllowedToEdit = new List<Project>();
            projectsList.ForEach((pair) =>
            {
                if (pair.first.hasWritePermission() || pair.first.hasReadPermission())
                {
                    projCurrentUserAllowedToEdit.Add(pair.first);
                }
            });
            return projCurrentUserAllowedToEdit;
        }

        internal static bool isAllowedInTheMainList(this Project proj)
        {
            HoloUser currentUser = UserManager.Instance.loggedInUser;
            // With nobody logged in, only projects without a creator id are shown. With a user,
            // ownership or either permission qualifies.
            if (currentUser == null)
                return proj.creatorId.isNullOrEmpty();
            else
                return currentUser.isOwnerOf(proj) || proj.hasWritePermission() || proj.hasReadPermission();
        }

        /// <summary>
        /// resets all tours with status DOWNLOADING exstatus f.eg. after crashes or sth
        /// </summary>
        public static void resetDownloadingToursToPendingDownload()
        {
            try
            {
                List<Project> unfinishedTours = getToursWithStatus(HoloStatus.Downloading);
                if (unfinishedTours.isNullOrEmpty()) return;
                foreach (Project um in unfinishedTours)
                {
                    // Downloading to PendingDownload is one of the allowed transitions, so this
                    // goes through setStatus and its JSON save.
                    um.setStatus(HoloStatus.PendingDownload, "Pending download. Click here to start downloading");
                }
            }
            catch (Exception e)
            {
                Log.e(e);
            }
        }

        /// <summary>
        /// resets all tours with status uploading after crashes or sth
        /// </summary>
        public static void resetUploadingToursToUploadPending()
        {
            try
            {
                List<Project> unfinishedTours = getToursWithStatus(HoloStatus.TOUR_STATUS_UPLOADING);
                if (unfinishedTours.isNullOrEmpty()) return;
                foreach (Project unfinishedTour in unfinishedTours)
                {
                    // The status is assigned directly and saved with updateJson, bypassing
                    // setStatus. This transition is not in validateTransition's list, and no UI
                    // message is sent.
                    unfinishedTour.status = HoloStatus.PENDING_UPLOAD;
                    unfinishedTour.updateJson();
                }

                
            }
            catch (Exception e)
            {
                Log.e(e);
            }
        }

        public static void setProjToPendingUpload(this Project proj)
        {
            // The work runs as a delayed task of 1000 under a key built from the project's string
            // form. The connectivity check is then asynchronous, and its result selects one of
            // three messages: internet with a logged-in user, internet without one, or no
            // internet.
            DelayedTaskExecutor.instance().addDelayedTask("setProjToPendingUpload_" + proj, 1000, () =>
            {
                InternetConnectionHelper.hasInternet((hasInet) =>
                {
                    if (hasInet)
                    {
                        if(UserManager.Instance.loggedInUser!=null)
                           updateToPendingUploadWithMessage(proj, "Pending upload...");
                        else
                            updateToPendingUploadWithMessage(proj, "Waiting for user login");
                    }
                    else
                    {
                        updateToPendingUploadWithMessage(proj, "Waiting for internet connection");
                    }
                });
            });
        }
        
        private static void updateToPendingUploadWithMessage(Project proj, string message)
        {
            // When the project is already pending upload, only the message changes, which avoids
            // another status change and JSON save.
            if (proj.isStatusPendingUpload())
            {
                proj.setStatusMessageInUi(message);
            }
            else
            {
                proj.setStatus(HoloStatus.PENDING_UPLOAD, message);
            }
        }



        /// <summary>
        /// The public saving function needed when holoprojAvailable
        /// </summary>
        public static bool addOrReplaceProject(Project project)
        {
            // Fails with false until getTours has created the list.
            if (projectsList == null)
            {
                Log.e("trying to addOrReplace projectlist, but projectsList == null, proj: "+project);
                return false;
            }
            if (!projectsList.ContainsProjectV2(project))
            {
                // New projects go to the top of the list, with the bool set to false.
                projectsList.Insert(0, new Pair<Project, bool>(project, false), true);
                EventBus.Broadcast(EVENT_PROJECT_ADDED);
                return true;
            }
            else
            {
                Pair<Project, bool> kvp = getPairFromList(projectsList, project);
                // Swaps the matching entry for a new pair holding the given instance. The result
                // is whatever Replace reports.
                return projectsList.Replace(kvp, new Pair<Project, bool>(project, false));
            }
        }

        public static bool moveProjectOnTopOfList(Project project)
        {
            if (projectsList == null)
            {
                Log.e("trying to move projectlist, but projectsList == null, proj: " + project);
                return false;
            }
            if (projectsList.ContainsProjectV2(project))
            {
                // Removes by a newly built pair rather than by the stored entry, then reinserts at
                // index 0.
                projectsList.Remove(new Pair<Project, bool>(project, false));
                projectsList.Insert(0, new Pair<Project, bool>(project, false), true);

                return true;
            }
            else
            {
                return false;
            }
        }

        private static Pair<Project, bool> getPairFromList(FilterableList<Pair<Project, bool>> listProj, Project proj)
        {
            Pair<Project, bool> resPair = null;
            foreach (Pair<Project, bool> entry in listProj)
            {
                // Entries without a file name are matched by id, all others by file name. For
                // example, a stored entry with file name "a" matches a proj whose file name is "a"
                // regardless of id. Returns null when nothing matches.
                if (entry.first.projectFileName.isNullOrEmpty())
                {
                    if (entry.first.id.Equals(proj.id))
                    {
                        resPair = entry;
                        break;
                    }
                }
                else
                {
                    if (entry.first.projectFileName.Equals(proj.projectFileName))
                    {
                        resPair = entry;
                        break;
                    }
                }
            }
            return resPair;
        }

        public static void deleteHoloFromDevice(Project projectToDelete)
        {
            // If the list is empty or not built, nothing is removed or deleted from disk; the call
            // only logs.
            if (!projectsList.isNullOrEmpty())
            {
                Pair<Project, bool> itemToRemove = getPairFromList(projectsList, projectToDelete);
                if (itemToRemove != null)
                {
                    projectsList.Remove(itemToRemove);
                }
                if (projectToDelete.getProjectFolder(true).exists)
                {
                    // The project folder is deleted only when it exists; destroyProject runs
                    // either way.
                    projectToDelete.getProjectFolder(true).delete(true);
                }
                projectToDelete.destroyProject();
                // Clears only the local parameter; the caller's reference is unaffected.
                projectToDelete = null;
            }
            else
            {
                Log.e("project list is empty. Can't delete proj:" + projectToDelete);
            }

        }

        public static void insertTour(Project newCreatedTour)
        {
            if (!projectsList.ContainsProjectV2(newCreatedTour))
            {
                // Unlike addOrReplaceProject, this appends at the end and broadcasts no event.
                projectsList.Add(new Pair<Project, bool>(newCreatedTour, false));
            }
        }

        /// <summary>
        /// prüft, ob von oldS => newS ein erlaubter übergang ist.
        /// </summary>
        public static void validateTransition(HoloStatus oldS, HoloStatus newS, StackTrace stackTraceOfErr)
        {
            // Forbidden transitions throw, so setStatus leaves the old status in place. For
            // example, UPLOAD_FAILURE to Synced throws InvalidStatusTransitionException.
            if (isStatusTransitionForbidden(oldS, newS))
            {
                throw Log.e(new InvalidStatusTransitionException("status transition isn't allowed! " + oldS + "->" + newS));
            }
            // Synced to Synced is logged but still accepted below, because oldS equals newS.
            if (oldS == HoloStatus.Synced && newS == HoloStatus.Synced)
            {
                Log.e("Project old status was synced and new status as well!");
            }

            // Any transition matching neither this list nor the forbidden set is only logged
            // together with the caller's stack trace, and the status change still goes ahead. For
            // example, Synced to PendingMerge logs an error but does not throw.
            if (oldS == newS
                //Pending upload "If the proj isn't even online yet we don't need to mark(set) it as UPLOADABLE(decorative) but we could simply set it to INIT. If we wouldn't do this we would try to download(sync) the author picture (and others) later although we theoretically shouldn't. 
                || allowed(oldS, newS, HoloStatus.TOUR_STATUS_INIT, HoloStatus.PENDING_UPLOAD)
                || allowed(oldS, newS, HoloStatus.PENDING_UPLOAD, HoloStatus.TOUR_STATUS_INIT)
                || allowed(oldS, newS, HoloStatus.TOUR_STATUS_INIT, HoloStatus.PendingDownload)
                || allowed(oldS, newS, HoloStatus.PENDING_UPLOAD, HoloStatus.TOUR_STATUS_UPLOADING)
                || allowed(oldS, newS, HoloStatus.TOUR_STATUS_UPLOADING, HoloStatus.Synced)
                || allowed(oldS, newS, HoloStatus.TOUR_STATUS_UPLOADING, HoloStatus.UPLOAD_FAILURE)
                || allowed(oldS, newS, HoloStatus.TOUR_STATUS_UPLOADING, HoloStatus.Merging)
                || allowed(oldS, newS, HoloStatus.PENDING_UPLOAD, HoloStatus.UPLOAD_FAILURE)
                || allowed(oldS, newS, HoloStatus.PendingDownload, HoloStatus.HasOnlineChanges) // "ready" wird vmtl nicht gebraucht
                || allowed(oldS, newS, HoloStatus.IsNotFullyDownloaded, HoloStatus.HasOnlineChanges) // "ready" wird vmtl nicht gebraucht weil mergewhatever am ende zu HasOC springt
                || allowed(oldS, newS, HoloStatus.Synced, HoloStatus.HasOnlineChanges) // bsp: wenn bei publishung ein sernder mergw wie bei onlinedatheien vorkomen
                || allowed(oldS, newS, HoloStatus.Synced, HoloStatus.TOUR_STATUS_INIT) // tour ist onlien. wird dan lokal bearbeidt. fertig funktioniert nichts
                || allowed(oldS, newS, HoloStatus.Synced, HoloStatus.Downloading) // bsp merge
                || allowed(oldS, newS, HoloStatus.TOUR_STATUS_INIT, HoloStatus.Downloading) // bsp Backup
                || allowed(oldS, newS, HoloStatus.HasOnlineChanges, HoloStatus.PendingDownload) // ist vmtl false
                || allowed(oldS, newS, HoloStatus.PendingDownload, HoloStatus.Downloading)
                || allowed(oldS, newS, HoloStatus.Downloading, HoloStatus.IsNotFullyDownloaded)
                || allowed(oldS, newS, HoloStatus.HasOnlineChanges, HoloStatus.IsNotFullyDownloaded)
                || allowed(oldS, newS, HoloStatus.Synced, HoloStatus.IsNotFullyDownloaded)
                || allowed(oldS, newS, HoloStatus.IsNotFullyDownloaded, HoloStatus.PendingDownload)
                || allowed(oldS, newS, HoloStatus.Downloading, HoloStatus.Synced)
                || allowed(oldS, newS, HoloStatus.Merging, HoloStatus.TOUR_STATUS_UPLOADING) // Das ist im normalfall nicht erlaubt => aber in diesem spezifischen Fall schon?
                || allowed(oldS, newS, HoloStatus.Merging, HoloStatus.PendingMerge) // Das ist im normalfall nicht erlaubt => aber in diesem spezifischen Fall schon?
                || allowed(oldS, newS, HoloStatus.PendingMerge, HoloStatus.Merging) // Das ist im normalfall nicht erlaubt => aber in diesem spezifischen Fall schon?
                || allowed(oldS, newS, HoloStatus.Downloading, HoloStatus.PendingDownload)
                || allowed(oldS, newS, HoloStatus.UPLOAD_FAILURE, HoloStatus.PENDING_UPLOAD))
            {
            }




            else
            {
                Log.e("Invalid transition from project.status " + oldS + " => " + newS + " \nstack trace: \n" + stackTraceOfErr);
            }
        }

        private static bool isStatusTransitionForbidden(HoloStatus oldS, HoloStatus newS)
        {
            // Only the two states that hold local, not-yet-uploaded changes have forbidden
            // targets: IsNotFullyDownloaded, HasOnlineChanges and Synced. Every other pair returns
            // false.
            switch (oldS)
            {
                case HoloStatus.UPLOAD_FAILURE:
                case HoloStatus.PENDING_UPLOAD:
                    if (newS == HoloStatus.IsNotFullyDownloaded
                        || newS == HoloStatus.HasOnlineChanges
                        || newS == HoloStatus.Synced)
                    {
                        return true;
                    }

                    break;

            }

            return false;
        }

        private static bool allowed(HoloStatus oldStatus, HoloStatus newStatus, HoloStatus o, HoloStatus n)
        {
            // True only for the exact pair: oldStatus equals o and newStatus equals n.
            return oldStatus == o && newStatus == n;
        }

        public static Sprite getStatusImage(HoloStatus status)
        {
            // Several states share icons: INIT, PENDING_UPLOAD and every unlisted status use
            // ic_progress1, while FINISHED and Synced both use ic_progress4. The sprite is loaded
            // again on each call.
            switch (status)
            {
                case HoloStatus.TOUR_STATUS_INIT:
                    return IO.loadAsset<Sprite>("UcHoloplayer/Icons/yellow/ic_progress1");
                case HoloStatus.TOUR_STATUS_COPYING:
                    return IO.loadAsset<Sprite>("UcHoloplayer/Icons/yellow/ic_progress2");
                case HoloStatus.PENDING_UPLOAD:
                    return IO.loadAsset<Sprite>("UcHoloplayer/Icons/yellow/ic_progress1");
                case HoloStatus.HasOnlineChanges:
                    return IO.loadAsset<Sprite>("UcHoloplayer/Icons/yellow/ic_cloud_download");
                case HoloStatus.TOUR_STATUS_UPLOADING:
                    return IO.loadAsset<Sprite>("UcHoloplayer/Icons/yellow/ic_progress3");
                case HoloStatus.TOUR_STATUS_FINISHED:
                    return IO.loadAsset<Sprite>("UcHoloplayer/Icons/yellow/ic_progress4");
                case HoloStatus.Synced:
                    return IO.loadAsset<Sprite>("UcHoloplayer/Icons/yellow/ic_progress4");
                default:
                    return IO.loadAsset<Sprite>("UcHoloplayer/Icons/yellow/ic_progress1");
            }
        }


        internal static void connect(Project p, SlideContainer sc)
        {
            // The container is attached before the project is added, so the list never holds this
            // project without its container.
            p.setSlideContainer(sc);
            insertTour(p);
        }

        public static string getTextForNoProjects()
        {
            string resultText = "Currently there are no Projects on this device";
            string glue = ". \n\nPlease select <b>Online Projects</b> to download Projects to this device or select <b>New Project</b> to start your first Project.";
            // When a user is logged in, the message names their mail address; either way the same
            // instructions are appended.
            if (UserManager.Instance.isUserLoggedIn())
            {
                string name = UserManager.Instance.loggedInUser.mailAddress;
                resultText = "Currently there are no Projects on this device belonging to " + name;
            }
            resultText += glue;
            return resultText;
        }
    }
}
