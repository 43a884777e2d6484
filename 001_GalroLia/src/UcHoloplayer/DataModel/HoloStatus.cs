using System;
namespace UcHoloplayer.DataModel
{
    /// <summary>
    /// use this for a quick way to determine what is the current status of 
    /// the tour
    /// </summary>
    public enum HoloStatus
    {
        /// <summary>
        /// no copying process has begun
        /// </summary>
        TOUR_STATUS_INIT,
        /// <summary>
        /// copy process successfully began.
        /// </summary>
        TOUR_STATUS_COPYING,
        /// <summary>
        /// all assets are copied into the directory correctly
        /// </summary>
        PENDING_UPLOAD,
        //--------upload status
        /// <summary>
        /// upload failed to start, project could not be registered online
        /// </summary>
        [Obsolete("dont use anymore, use .setStatusToUploadError instead")]
        UPLOAD_FAILURE,
        /// <summary>
        /// is currently uploading to online db, cannot be committed offline unless
        /// the timeout is complete
        /// </summary>
        TOUR_STATUS_UPLOADING,
        /// <summary>
        /// obsolete, use HoloStatus.Synced instead
        /// </summary>
        [Obsolete("use HoloStatus.Synced instead")]
        TOUR_STATUS_FINISHED,

        /// <summary>
        /// project has no pending changes, the local and
        /// the online version share the same state,
        /// renamed from TOUR_STATUS_FINISHED
        /// </summary>
        Synced,

        /// <summary>
        /// there exist changes which are stored on the online server
        /// </summary>
        HasOnlineChanges,
        /// <summary>
        /// download of data has been started
        /// </summary>
        Downloading,
        /// <summary>
        /// the data is currently merged
        /// </summary>
        Merging,
        /// <summary>
        /// this element has been selected by the user
        /// for merge but the process has not yet started
        /// </summary>
        PendingMerge,
        /// <summary>
        /// the download of the data has been completed but assets
        /// (mostly images but not in the current state to avoid high download size)
        /// have not yet been fully downloaded
        /// </summary>
        IsNotFullyDownloaded,
        /// <summary>
        /// element has been scheduled for a download
        /// </summary>
        PendingDownload,
    }
}
