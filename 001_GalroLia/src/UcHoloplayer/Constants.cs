/*
 * Holds app-wide settings as constants: limits on parallel download, processing and upload tasks,
 * and resource paths for icons, 3D models and backgrounds built from shared folder prefixes. It
 * also holds service endpoints composed from protocol, subdomain and domain, plus local file
 * names, frame-rate bounds and a few colours. Most members are const and are folded at compile
 * time. The members declared static instead, such as pricingPageUrl, the installer addresses and
 * the colours, are ordinary fields set when the class is first used.
 */
using UnityEngine;
using RenraVo.SimpleUi;
using JalmeRia;

namespace UcHoloplayer {
	public class Constants {

		/// <summary>
		/// Limits for concurrent downloads (5), processing (1) and uploads (3).
		/// </summary>
		public const int maxParallelDownloadTasks = 5;

		public const int maxParallelProcessTasks = 1;

		public const int maxParallelUploadTasks = 3;

		public const string fallbackZenterioImage = "UcHoloplayer/backgrounds/Quadrat01";

		public const string threeDModelFolder = "UcHoloplayer/3dModels/";

		/// <summary>
		/// Folder prefixes end in '/', so a name can be appended directly. For example,
		/// iconsFolderYellow + "ic_file" gives "UcHoloplayer/Icons/yellow/ic_file". The paths carry
		/// no file extension.
		/// </summary>
		public const string iconsFolder = "UcHoloplayer/Icons/";
		public const string iconsFolderYellow = iconsFolder + "yellow/";
		public const string iconsFolderWhite = iconsFolder + "white/";

		public const string defaultBackgroundFor3dUi = "UcHoloplayer/backgrounds/bg_1";

		// Region ScreenUi Icons
		public const string ic_stereoMode = iconsFolder + "ic_mono_stereo";
		public const string ic_showCameraBackground = iconsFolder + "ic_ar_vr";
		public const string ic_ShowMarker = iconsFolder + "ic_show_hide_marker";
		public const string ic_useSensors = iconsFolder + "direction38";
		public const string ic_zenterioLogo = iconsFolder + "ic_newHB";
		public const string ic_layers = iconsFolder + "ic_layers";
		// EndRegion

		// Region Loading Progress Icons
		public const string ic_progress1 = iconsFolderYellow + "ic_progress1";
		public const string ic_progress2 = iconsFolderYellow + "ic_progress2";
		public const string ic_progress3 = iconsFolderYellow + "ic_progress3";
		public const string ic_progress4 = iconsFolderYellow + "ic_progress4";
		// EndRegion

		// Region USB File Explorer Icons
		public const string ic_folder_up = iconsFolderYellow + "ic_folder_up";
		public const string ic_folder = iconsFolderYellow + "ic_folder";
		public const string ic_file = iconsFolderYellow + "ic_file";
		public const string ic_cloud_download = iconsFolderYellow + "ic_cloud_download";
		// EndRegion

		// Region Mouse Click icons
		public const string ic_mouseDrag = iconsFolderYellow + "ic_mouseDrag";
		public const string ic_mouseClick = iconsFolderYellow + "ic_mouseClick";
		// EndRegion

		// Region TreeUi Icons
		public const string ic_floorplan_treeUI = iconsFolderWhite + "ic_tree_ui_sheet_arrow";
		public const string ic_floorplan_treeUI_empty = iconsFolderWhite + "ic_tree_ui_sheet";
		public const string ic_slide_treeUI = iconsFolderWhite + "ic_tree_ui_scene";
		public const string ic_clock_treeUI = iconsFolderWhite + "ic_tree_ui_time";
        // EndRegion

		public const string ic_crop = iconsFolderWhite + "ic_crop";

		// Region new bottomBar Icons
		public const string ic_animation_faster = iconsFolder + "faster";
		public const string ic_animation_slower = iconsFolder + "slower";
		public const string ic_animation_startpause = iconsFolder + "pause";
		public const string ic_network_host = iconsFolder + "network";
		public const string ic_network_mode = iconsFolder + "connection";
		// EndRegion

		// Region TeleportCompass Icons
		public const string ic_compass_north = iconsFolder + "ic_compass_north";
		public const string ic_compass_calibration = iconsFolder + "ic_compass_calibration";
		// EndRegion

		// Region Scene Icons
		public const string ic_scene_back = iconsFolder + "ic_scene_back";
		public const string ic_scene_next = iconsFolder + "ic_scene_next";
		// EndRegion

		// Region Waypoint Icons
		public const string ic_zenterio_white_logo = iconsFolder + "ic_logo-horizontal-transparent-white";

		public const string defaultWaypointColor = "F4E83E";
		public const string waypointDisabledColor = "8C8C8CFF";

		public const string ic_hotspot_done = iconsFolderWhite + "ic_hotspot_check";
		public const string ic_hotspot = iconsFolderWhite + "ic_hotspot";
		public const string ic_hotspotV2 = iconsFolderWhite + "ic_waypoint";
		public const string ic_hotspot_new = iconsFolderWhite + "ic_waypoint_placed";
		public const string ic_hotspot_selected = iconsFolderWhite + "ic_waypoint_block_selected";
		public const string ic_hotspot_doneV2 = iconsFolderWhite + "ic_waypoint_checked";
		public const string ic_hotspot_unselected_location_marker = iconsFolderWhite + "ic_white_unselected_360";
		public const string ic_hotspot_selected_location_marker = iconsFolderWhite + "ic_white_selected_360";
        public const string ic_flag_white_howTo = iconsFolderWhite + "white_no stroke_project panel";
        public const string ic_hotspot_full = iconsFolder + "hotspot_full";

		/// <summary>
		/// These obsolete aliases hold the same strings as ic_hotspot and ic_hotspot_done, so
		/// switching to those keeps the same resource.
		/// </summary>
		[System.Obsolete("Use ic_hotspot, they are the same now")]
		public const string ic_hotspot_grey = iconsFolderWhite + "ic_hotspot";

		[System.Obsolete("Use ic_hotspot_done, they are the same now")]
		public const string ic_hotspot_done_grey = iconsFolderWhite + "ic_hotspot_check";
		// EndRegion Waypoint Icons

		// Region new UI Buttons Icons
		public const string ic_blue_clock = iconsFolder + "ic_blue_clock";
		public const string ic_timetravel_white = iconsFolderWhite + "ic_timetravel_white";
		public const string ic_camera_white = iconsFolderWhite + "ic_camera";
		public const string ic_cloud_upload = iconsFolderWhite + "ic_cloud_upload_white";
		public const string ic_gdrive = iconsFolderWhite + "ic_gdrive";
		public const string ic_logout = iconsFolderWhite + "ic_logout";
		public const string ic_usb_download = iconsFolderWhite + "ic_usb_download";
		public const string ic_category = iconsFolderWhite + "ic_category_icon";
		// EndRegion

		public const string ic_finger_cursor = iconsFolder + "ic_finger_cursor";
        public const string ic_gmaps = iconsFolderWhite + "ic_gmaps";
        public const string ic_captute_at_location = iconsFolderWhite + "ic_captute_at_location";

        #region Cam rec Icons

        public const string ic_flash_off_white = iconsFolderWhite + "ic_flash_off_white";
        public const string ic_flash_on_white = iconsFolderWhite + "ic_flash_on_white";
        public const string ic_exchange = iconsFolderWhite + "ic_exchange";

        #endregion


        #region Corp Area Usage

        public const string ic_fold = iconsFolderWhite + "ic_fold";
        public const string ic_unfold = iconsFolderWhite + "ic_unfold";

        #endregion

        // Region rest
        public const string outerZenterioFolder = "ZenterioEu";
		public const string incorrectOuterEuZenterioFolder = "Zenterio";
		public const string protocol = "https://";
		public const string domainName = "sitetours.example";
		/// <summary>
		/// These URLs use appSubdomain, which is declared a few lines below. C# constants may refer
		/// to later constants, so each URL resolves to protocol + "app." + domainName followed by
		/// its path.
		/// </summary>
		public const string loginPageUrlForExternalWebview = protocol + appSubdomain + domainName + "/login";
		public const string loginPageUrl = protocol + appSubdomain + domainName + "/user-module/#login";
		public const string shareUrl = protocol + appSubdomain + domainName + "/app/?p=";
		public const string apiSubdomain = "api.";
		public const string appSubdomain = "app.";
        /// <summary>
        /// Being const, every branch on this value is fixed at compile time.
        /// </summary>
        public const bool enableAnalytics = true;
        public const string secureURL = protocol + appSubdomain + domainName;
        public const string holoplayerApiBasepath = secureURL;
        public const int REST_TIMEOUT_DEFAULT = 61000; // in ms
        public const string projectDetailsUrl = protocol + appSubdomain + domainName + "/v2/projects/";
        /// <summary>
        /// error: true turns any use of explorePageRestUrl into a compile error, while use of
        /// projectsUrl only produces a warning.
        /// </summary>
        [System.Obsolete("Use paged version (projectsRecentUrl) instead", true)]
        public const string explorePageRestUrl = protocol + appSubdomain + domainName + "/v2/projects/gallery";
        [System.Obsolete("Use paged version (projectsRecentUrl) instead")]
		public const string projectsUrl = protocol + appSubdomain + domainName + "/v2/projects";
		public const string projectsRecentUrl = protocol + appSubdomain + domainName + "/v2/projects/recent";
		public const string projectsSharedUrl = protocol + appSubdomain + domainName + "/v2/projects/shared";
		/// <summary>
		/// Path suffixes that begin with '/', so they can be appended to a path that has no
		/// trailing slash.
		/// </summary>
		public const string projectBaseVersion = "/baseAndCurrentVersion";
		public const string projectVersions = "/versions";
		/// <summary>
		/// Redirect scheme names, given without "://".
		/// </summary>
		public const string loginRedirectUrlSchemeForHoloPlayer = "holo";
		public const string loginRedirectUrlSchemeForJobwalkApp = "jobwalk";
		public const string loginRedirectUrlSchemeForRevitUploader = "revituploader";
		public const string signedUrl = protocol + appSubdomain + domainName + "/v1/file/signedUrl";
		public const string loginUrl = protocol + appSubdomain + domainName + "/v1/auth/basicLogin";
		public const string logoutUrl = protocol + appSubdomain + domainName + "/v1/users/logout";
		public const string getLoggedInUserUrl = protocol + appSubdomain + domainName + "/v1/users/getLoggedInUser";
		public const string applyTrialURL = protocol + appSubdomain + domainName + "/v2/payments/applyTrial";
		public const string archivedProjectsUrl = protocol + appSubdomain + domainName + "/v2/projects/archived";
        public const string jsessionViaTokenUrl = protocol + appSubdomain + domainName + "/v2/service/token?s=sitestream";
        public const string loginViaToken = protocol + appSubdomain + domainName + "/v2/service/login";
        public const string loginViaSocialULR = protocol + appSubdomain + domainName + "/user-module/#login";
	    public const string loginViaSSOULR = protocol + appSubdomain + domainName + "/user-module/#ssologin";
	    public const string resetPasswordULR = protocol + appSubdomain + domainName + "/v1/auth/resetPw";
        public const string registerURL = protocol + appSubdomain + domainName + "/user-module#register";
        /// <summary>
        /// Base endpoint for the user's companies. userDashboardUsage extends the same path with a
        /// company ID.
        /// </summary>
        public const string userCompanies = protocol + appSubdomain + domainName + "/v3/dashboard/company";
        public const string userDashboardCompany = userCompanies;
        /// <summary>
        /// Inserts companyID at {0}, unescaped. For example, "42" gives a path ending in
        /// /v3/dashboard/company/42/subscription/usage.
        /// </summary>
        public static string userDashboardUsage(string companyID)
        {
            return string.Format(protocol + appSubdomain + domainName + "/v3/dashboard/company/{0}/subscription/usage", companyID);
        }


        /// <summary>
        /// Version files on a separate downloads host, written out in full instead of being built
        /// from protocol and appSubdomain.
        /// </summary>
        public const string holoVierwerUpdateUrl = "https://downloads.sitetours.example/downloads/holoViewerVersions.txt";
		public const string jobwalkUpdateUrl = "https://downloads.sitetours.example/downloads/jobWalkVersions.txt";
        public const string revitUpdateUrl = "https://downloads.sitetours.example/downloads/revit_plugin/revitUploaderVersions.txt";
        // EndRegion

        // Region directories & filenames
        public const string userFolder = "user";
		public const string userJsonFile = "userDetails.txt";
		public const string projectListJsonFile = "projectList.txt";
		internal static string gotoSceneFileUrlFix = "/v1/file/serve?blob-key=c89319b2-a503-4082-ac9e-c14df54fd565";
		public const string MARKER_UI_TAG = "MarkerUiTag";
		//EndRegion

		public const string SITESTREAM_APP_SECRET = "YOUR_SITESTREAM_APP_SECRET";
		public const string SITESTREAM_APP_ID = "YOUR_SITESTREAM_APP_ID";

		/// <summary>
		/// These are internal static fields, neither const nor readonly, so code in the same
		/// assembly can reassign them at runtime.
		/// </summary>
		internal static string holoViewerWin64InstallerUrl = "https://downloads.sitetours.example/downloads/win/HoloViewerEU_InstallerWin64.exe";
		internal static string holoViewerWin32InstallerUrl = "https://downloads.sitetours.example/downloads/win/HoloViewerEU_InstallerWin32.exe";
		internal static string holoViewerMacOSInstallerUrl = "https://downloads.sitetours.example/downloads/mac/HoloViewerEU_InstallerMac.dmg";

		/// <summary>
		/// Not const because it calls a method. appendPremiumPostfix returns its argument
		/// unchanged, so the value is the secure base followed by "/pricing".
		/// </summary>
		public static string pricingPageUrl = protocol + appSubdomain + domainName + appendPremiumPostfix("/pricing");

		private static string appendPremiumPostfix(string urlPath)
		{
			return urlPath;
		}

		/// <summary>
		/// Frame-rate bounds from 24 to 60.
		/// </summary>
		public const int MIN_FPS = 24;
		public const int MAX_FPS = 60;
		public const int MIN_MEMORY = 600;



		/// <summary>
		/// Compile-time switches, so changing them requires a rebuild.
		/// </summary>
		public const bool hideMarkerImageWhenFound = true;

		public const bool useFilesizeForCaching = true;

		/// <summary>
		/// The extension is given without a leading dot.
		/// </summary>
		public const string holoZipExtension = "holo";

		/// <summary>
		/// UnityEngine.Color takes channels from 0 to 1, so the 0–255 values are divided by 255.
		/// For example, 34/255 ≈ 0.133.
		/// </summary>
		internal static Color darkBlue = new Color(34.0f / 255, 49.0f / 255, 63.0f / 255);
		internal static Color lightBlue = new Color(131.0f / 255, 194.0f / 255, 246.0f / 255);
		/// <summary>
		/// Converted from hex strings by ColorUtil.HexToColor when the class is first initialised,
		/// unlike the const members.
		/// </summary>
		internal static Color colorWaypointBlockSelected = ColorUtil.HexToColor("#39B2E7");
		internal static Color colorBgSelected = ColorUtil.HexToColor("#D7D7D7");

		internal static string supportEmail = "support@sitetours.example";

        internal static string insta360FirmwareLink = "https://link.sitetours.example/insta360";
        internal static string instaOneXFirmwareLink = "https://link.sitetours.example/insta360onex";
        internal static string howToSiteStream = "https://link.sitetours.example/start360sitestream";

        internal static string companyDashboard = "https://app.sitetours.example/v3/dashboard/company/";

		internal static string jobwatcherPackageName = "com.zenterio.jobwatcher";
	}
}
