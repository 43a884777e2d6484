/*
 * Guards project status changes against losing local work. assertStatusTransitionV2 first throws
 * the exception returned by Log.e for the one forbidden transition, which is from uploading back
 * to pending upload. After that it checks only target statuses that bring in remote data: online
 * changes, pending download, downloading and not fully downloaded. For these it logs when the
 * current status shows unsent local changes or the upload is not fully finished. It throws
 * DataLossPreventionException only when a loaded slide container still has assets that are not
 * uploaded.
 */
using System;
using UnityEngine;
using ZentaFen;
using UcHoloplayer.DataModel;

namespace CaldaDor.DataModel
{
    public static class ProjectStatusAssertionExtensions
    {
		public static void assertStatusTransitionV2(this Project self, HoloStatus newStatus)
        {
            if (isForbiddenTransition(self.status, newStatus))
            {
                throw Log.e("Forbidden transition from " + self.status + " to " + newStatus + " for project=" + self);
            }
            if (newStatusCouldCauseDataLoss(newStatus))
            {
                HoloStatus oldStatus = self.status;
                if (isCurrentStatusIndicatingOpenLocalChanges(oldStatus))
                {
                    Log.e("CurrentStatus=" + oldStatus + " of project overwritten by newStatus=" + newStatus);
                }
                // This check only logs, and the transition goes ahead even when the upload is
                // unfinished; only the asset check below stops it.
                if (!HoloUploadLogicV2.isProjectUploadFullyFinished(self, true))
                {
                    Log.e("data loss prevention: project " + self + " upload not fully finished (currentStatus=" + oldStatus + ") but trying to set status to " + newStatus);
                }
                // The asset check runs only when the slide container is already in memory, so an
                // unloaded container lets the transition through without throwing.
                if (self.isSlideContainerLoaded())
                {
                    SlideContainer slideContainer = TourManager.getSlideContainer(self);
                    if (slideContainer != null && !HoloUploadLogicV2.allAssetsUploaded(slideContainer, true))
                    {
                        // prevent setting the status to downloaded if not all assets have been uploaded
                        throw new DataLossPreventionException(self, self.status, newStatus);
                    }
                }
            }
        }

        private static bool newStatusCouldCauseDataLoss(HoloStatus s)
        {
            return  s == HoloStatus.HasOnlineChanges
                 || s == HoloStatus.PendingDownload
                 || s == HoloStatus.Downloading
                 || s == HoloStatus.IsNotFullyDownloaded;
        }

        private static bool isCurrentStatusIndicatingOpenLocalChanges(HoloStatus s)
        {
            return s == HoloStatus.PENDING_UPLOAD
                || s == HoloStatus.UPLOAD_FAILURE
                || s == HoloStatus.TOUR_STATUS_UPLOADING
                || s == HoloStatus.TOUR_STATUS_COPYING;
        }

        private static bool isForbiddenTransition(HoloStatus from, HoloStatus to)
		{
			if (from == HoloStatus.TOUR_STATUS_UPLOADING && to == HoloStatus.PENDING_UPLOAD)
			{
                // cannot be undone 
                return true;
			}
			return false;
		}
    }

    public class DataLossPreventionException : Exception
    {
        public Project project;
        public HoloStatus oldStatus;
        public HoloStatus newStatus;
        public DataLossPreventionException(Project project, HoloStatus oldStatus, HoloStatus newStatus)
        {
            this.project = project;
            this.oldStatus = oldStatus;
            this.newStatus = newStatus;
            // The exception logs itself as soon as it is built, so the message is recorded even if
            // a caller catches it.
            Log.e(string.Empty + this);
        }

        public override string ToString()
        {
            return "data loss prevention: not all assets uploaded but trying to set status of proj:"+ project+ " from "+oldStatus+" to => "+newStatus;
        }
    }
}
