/*
 * Serializable project data and its reply wrappers for project lists, archived lists and single
 * projects, plus the runtime settings class HoloConfig. Project is a list item: getTitle,
 * getSubtext and getIconPath derive its title, status text and icon path from name and the
 * HoloStatus status. Besides serialized metadata it carries non-serialized runtime state for its
 * slide container, local folder and node loader. Reading projectFileName can touch the file system
 * and clear a stored name, and hasValidId gates that check.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UcHoloplayer.UI;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace UcHoloplayer.DataModel
{

    [System.Serializable]
    public class HoloProjectListResponse
    {
        public string status;
        /// <summary>
        /// HoloProjectList has its own status, so a list reply nests two status fields, one in the
        /// wrapper and one in data.
        /// </summary>
        public HoloProjectList data;
    }

    [System.Serializable]
    public class HoloProjectList
    {
        public List<Project> data;
        public string next;
        public string status;
    }

    [System.Serializable]
    public class HoloArchivedProjectResponse
    {
        /// <summary>
        /// Unlike the plain list reply, the archived reply keeps the list and next at top level
        /// beside its error fields.
        /// </summary>
        public List<Project> data;
        public string next;

        public string status;
        public string message;
        public string devMessage;
        public string error;
        public string error_v2;
        public string code;
    }

    [System.Serializable]
    public class HoloProjectResponse
    {
        public string status;
        public Project data;
    }

    [System.Serializable]
    public class CurrentUserRights
    {
        public  List<string> permissions;
        public string userId;
    }

    /// <summary>
    /// A full Project plus the ServerAsset records listed in savedAssets.
    /// </summary>
    [System.Serializable]
    public class ProjectUpload : Project
    {
        public List<HoloUpload.ServerAsset> savedAssets;
    }

    [System.Serializable]
    public class LastEditor
    {
        public string userId;
        public string name;
        public string mailAddress;
    }

    [System.Serializable]
    public class ProjectOwner
    {
        public string email;
        public string name;
        public string profileImageUrl;
    }

    [System.Serializable]
    public class Project : CrudListItem
    {
        [Obsolete("use EVENT_UPDATE_STATUS instead", true)]
        public const string EVENT_JSON_UPDATED = "Update Project";

        public const string EVENT_UPDATE_STATUS = "Update project status";
        internal const string EVENT_PROJECT_SYNCED = "Project synced";

        /// <summary>
        /// Constants are static, so none of them is written out with a Project instance.
        /// </summary>
        public const string ACCESS_LEVEL_PUBLIC = "public";
        public const string ACCESS_LEVEL_UNLISTED = "unlisted";
        public const string ACCESS_LEVEL_PRIVATE = "private";

        public const string PERMISSION_READ = "read";
        public const string PERMISSION_WRITE = "write";
        public const string PERMISSION_OWNER = "*";
        public const string PERMISSION_ADMIN = "admin";

        public const string TYPE_COLLAB = "COLLAB";
        public const string TYPE_DEFAULT = "DEFAULT";

        public const string STATE_UNARCHIVED = "UNARCHIVED";
        public const string STATE_ARCHIVED = "ARCHIVED";
        public const string STATE_ARCHIVED_READY_TO_DOWNLOAD = "ARCHIVED_READY_TO_DOWNLOAD";
        public const string STATE_ARCHIVED_DOWNLOADED = "ARCHIVED_DOWNLOADED";

        public const string DEFAULT_FILE_NAME = "projectDescr.json";

        public const string BASE_VERSION_FILE_NAME = "project_baseVersion.json";

        public string id;
        public long modifiedAt;
        public long lastDownloadedAt;
        public long awards;
        [Obsolete("Use views variable instead")]
        public long view;
        public long createdAt;
        public string description;
        public string thumbnailUrl;

        public string name;
        public bool isNew;
        public bool isDeleted;
        public string clientName;

        public string rootFolderId;
        public string parentId;

        public double totalSize;
        public string fileUrl;

        public string creatorId; //only used by JW ("creator")
        public string originalCreatorId; //used by SlideLab ("creatorId")
        public string accessLevel;
        [Obsolete("use getter instead")]
        public bool paid;
        [Obsolete("use project.totalSize instead")]
        public long projectZipSize;

        public List<string> tags;

        public long views;
        public CurrentUserRights currentUserRights;
        public List<string> featureRoles;
        public List<string> creatorRoles;
        public string projectType;

        public long lastModifiedInDB;

        public List<string> categories;
        [Obsolete]
        public Dictionary<string, object> authorities;
        [Obsolete]
        public Dictionary<string, object> fileUrlVersions;
        [Obsolete]
        public long sqrftUse;
        public string address;
        public string archivingState;
        public bool deleted;
        /// <summary>
        /// Backing field for projectFileName, null until set or after the getter's autofix clears
        /// it.
        /// </summary>
        private String _slideContainerFileName = null;
        public Action onItemInListReached;
        public HoloStatus status;
        /// <summary>
        /// These references are skipped by serialization, so they are null after a project is read
        /// from data until code sets them.
        /// </summary>
        [NonSerialized]
        public SlideContainer _jwSlideContainer;
        [NonSerialized]
        public FileX _projectPathV2;
        [NonSerialized]
        public object slideNodesLoaderProvider;
        [System.Obsolete("Dont use this!",true)]
        public bool isOnlineDetailsAvailable = true;

        /// <summary>
        /// Alias for the obsolete sqrftUse field: getting and setting both use that same stored
        /// number.
        /// </summary>
        public long sqftUsed
        {
            get
            {
                return sqrftUse;
            }
            set
            {
                sqrftUse = value;
            }
        }

        //sets the name of the JSON file containing the project. 
        //Used to distinguish between different JWs file names depending on what usecase is needed 
        public string projectFileName
        {
            get
            {
                //validate whether or not our project file name might need to be cleared due legacy absence of projectFileName property, autofix it
                if (_slideContainerFileName != null && hasValidId())
                {
                    FileX newProject = LoadProjectExtension.getProjectFolder(this, true).getChild(Project.DEFAULT_FILE_NAME, true);
                    FileX legacySW = LoadProjectExtension.getProjectFolder(this, true).getChild("slides.json", true);
                    if (newProject.exists && legacySW.exists)
                    {
                        Log.e("Setting projectFileName from " + _slideContainerFileName + " to null, autofixing this..");
                        this._slideContainerFileName = null;
                    }
                }
                return this._slideContainerFileName;
            }
            set
            {
                _slideContainerFileName = value;
            }
        }

        public override string ToString()
        {
            return id + " (" + this.name + ")";
        }

        public bool hasValidId()
        {
            // Only the isNullOrEmpty case and the exact strings -1 and 0 are rejected; any other
            // text, such as 42 or abc, counts as valid.
            if (this.id.isNullOrEmpty() || id == "-1" || id == "0")
            {
                return false;
            }
            return true;
        }

        private bool isLongValue(string id)
        {
            long value = 0;
            return long.TryParse(id, out value);
        }

        private bool isBsonObjectId(string id)
        {
            return Regex.IsMatch(id, "^[0-9a-fA-F]{24}$");
        }

        public string getIconPath()
        {
            // Both icon path and subtext are worked out on each call, so they always follow the
            // current status.
            return getStatusImageString(this.status);
        }

        public string getSubtext()
        {
            return getStatusText(this, this.status);
        }

        public string getTitle()
        {
            return this.name;
        }

        /// <summary>
        /// Static with an explicit self; only Synced uses it, appending the modification date.
        /// Statuses without a case fall to the refresh hint.
        /// </summary>
        static string getStatusText(Project self, HoloStatus status)
        {
            switch (status)
            {
                case HoloStatus.TOUR_STATUS_INIT:
                    return "Local changes, sync to cloud";
                case HoloStatus.TOUR_STATUS_COPYING:
                    return "Copying photos to device..";
                case HoloStatus.PENDING_UPLOAD:
                    return "Pending upload...";
                case HoloStatus.TOUR_STATUS_UPLOADING:
                    return "Uploading...";
                case HoloStatus.TOUR_STATUS_FINISHED:
                    return "Synced";
                case HoloStatus.Synced:
                    return "Synced " + self.getModifiedAtDate();
                case HoloStatus.HasOnlineChanges:
                    return "This project has online changes. Tap to download.";
                case HoloStatus.Downloading:
                    return "Downloading...";
                case HoloStatus.UPLOAD_FAILURE:
                    return "Upload failed";
                case HoloStatus.IsNotFullyDownloaded:
                    return "Download failed";
                case HoloStatus.PendingDownload:
                    return "Pending download...";
                case HoloStatus.Merging:
                    return "Merging local & online version. Please wait...";
                case HoloStatus.PendingMerge:
                    return "Pending merge. Click here to merge";
                default:
                    return "Please click Refresh";
            }
        }

        public static string getStatusImageString(HoloStatus status)
        {
            // Only Synced gets the white check icon and HasOnlineChanges the download icon;
            // TOUR_STATUS_INIT, PENDING_UPLOAD and every unlisted status, such as Downloading,
            // Merging or UPLOAD_FAILURE, share ic_progress1.
            switch (status)
            {
                case HoloStatus.TOUR_STATUS_INIT:
                    return "UcHoloplayer/Icons/yellow/ic_progress1";
                case HoloStatus.TOUR_STATUS_COPYING:
                    return "UcHoloplayer/Icons/yellow/ic_progress2";
                case HoloStatus.PENDING_UPLOAD:
                    return "UcHoloplayer/Icons/yellow/ic_progress1";
                case HoloStatus.HasOnlineChanges:
                    return "UcHoloplayer/Icons/yellow/ic_cloud_download";
                case HoloStatus.TOUR_STATUS_UPLOADING:
                    return "UcHoloplayer/Icons/yellow/ic_progress3";
                case HoloStatus.TOUR_STATUS_FINISHED:
                    return "UcHoloplayer/Icons/yellow/ic_progress4";
                case HoloStatus.Synced:
                    return "UcHoloplayer/Icons/white/ic_hotspot_check";
                default:
                    return "UcHoloplayer/Icons/yellow/ic_progress1";
            }
        }
    }
    /// <summary>
    /// Runtime settings holding a camera, model loader, download queue and two internal callbacks;
    /// the constructor sets only the loader and queue, so cam, the callbacks and show stay null or
    /// false until assigned.
    /// </summary>
    public class HoloConfig
    {
        public UnityEngine.Camera cam;

        public UcModelLoader.ModelLoader modelLoader;
        public RenraVo.SimpleUi.Util.TaskQueueV3<bool> downloadQueue;
        /// <summary>
        /// Factory callback: from a node, a FileX and a GameObject it returns a UnityAction.
        /// </summary>
        internal Func<Node, FileX, UnityEngine.GameObject, UnityEngine.Events.UnityAction> onCreateCommandForNode;
        internal UnityEngine.Events.UnityAction<UnityEngine.EventSystems.PointerEventData> onClickCommandOnSphere;
        public bool show;

        public HoloConfig(UcModelLoader.ModelLoader modelLoader, TaskQueueV3<bool> downloadQueue)
        {
            this.modelLoader = modelLoader;
            this.downloadQueue = downloadQueue;
        }
    }
}
