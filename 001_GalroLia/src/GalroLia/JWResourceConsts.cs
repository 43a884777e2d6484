using UnityEngine;

namespace GalroLia
{
    public static class JWResourceConsts
    {
        private const string jobWalksIconsFolder = "GalroLia/Icons/";
        private const string jobWalksIconsFolderWhite = "GalroLia/Icons/white/";
        private const string jobWalksPrefabsFolder = "GalroLia/Prefabs/";
        /// <summary>
        /// Did not work in 2019, loading manually
        /// </summary>
        public const string ic_android_com = "GalroLia/AppIconAndroid";

        /// <summary>
        /// Did not work in 2019, loading manually
        /// </summary>
        public const string ic_ios_com = "GalroLia/AppIconiOS";

        public const string ic_android_eu = "GalroLia/eu_velvatro_icon_android";

        public const string ic_ios_eu = "GalroLia/eu_velvatro_icon_ios";

        /// <summary>
        /// Blue Theta Camera Icon
        /// </summary>
        public const string ic_camera_blue = jobWalksIconsFolder + "ic_camera_blue";

        /// <summary>
        /// Icon looking like a sperioal go to button, it loads a 2d image 
        /// </summary>
        public const string ic_pick_a_file = jobWalksIconsFolder + "ic_pick_a_file";

        /// <summary>
        /// Theta Camera Icon
        /// </summary>
        public const string ic_theta = jobWalksIconsFolder + "ic_theta_01";

        /// <summary>
        /// Theta PC Icon
        /// </summary>
        public const string ic_theta_pc = jobWalksIconsFolder + "ic_theta_pc";

        /// <summary>
        /// Theta tablet Icon for the old theta connection logic
        /// </summary>
        public const string ic_theta_tablet = jobWalksIconsFolder + "ic_theta_ipad";

        public const string ic_or = jobWalksIconsFolder + "ic_or";

        public const string ic_waypoint = jobWalksIconsFolder + "ic_waypoint";

        public const string ic_theta_pc_full = jobWalksIconsFolder + "ic_connect_theta_computer";

        /// <summary>
        /// Common add icon
        /// </summary>
        public const string ic_add = jobWalksIconsFolder + "ic_add_green";

        public const string ic_retake = jobWalksIconsFolder + "retake";

        public const string ic_folder_up = jobWalksIconsFolder + "folder-with-up-arrow";
        public const string ic_folder = jobWalksIconsFolderWhite + "ic_folder";

        public const string ic_prev_folder = jobWalksIconsFolderWhite + "ic_prev_folder";

        public const string ic_completed_tour = jobWalksIconsFolder + "ic_completed_tour";

        public const string ic_unfinished_tour = jobWalksIconsFolder + "ic_unfinished_tour";

        public const string ic_connectTheta = jobWalksIconsFolder + "ic_connectTheta";
        public const string ic_connectThetaS = jobWalksIconsFolder + "ic_connectThetaS";

        public const string ic_connectCamWiFi = jobWalksIconsFolder + "ic_connectCamWiFi";

        /// <summary>
        /// it has the blue theta icon inside
        /// </summary>
        public const string ic_velvatro_go_to_scene = jobWalksIconsFolder + "ic_velvatro_go_to_scene";

        /// <summary>
        /// it has the blue theta icon inside
        /// </summary>
        public const string ic_velvatro_add_2d_image = jobWalksIconsFolder + "ic_velvatro_add_2d_image";

        public const string ic_laststep_wifi = jobWalksIconsFolder + "ic_laststep_wifi_white";

        public const string ic_connectThetaNew = jobWalksIconsFolder + "ic_connectTheta_new";

        public const string ic_theta_waypoint_white = jobWalksIconsFolder + "ic_theta_waypoint_white";

        public const string ic_retake_circle = jobWalksIconsFolderWhite + "ic_retakeImg_circle";

        public const string ic_gridline_white = jobWalksIconsFolderWhite + "ic_grid";

        public const string ic_hdr_on = jobWalksIconsFolder + "ic_hdr_on";

        public const string ic_hdr_off = jobWalksIconsFolder + "ic_hdr_off";

        public const string ic_gotoSlide = jobWalksIconsFolder + "ic_gotoSlide";

        public const string ic_download_green = jobWalksIconsFolder + "ic_download_green_circle";

        public const string ic_library_books = jobWalksIconsFolder + "ic_library_books_white";

        public const string ic_dropbox = jobWalksIconsFolderWhite + "ic_dropbox";

        public const string ic_jobwalkLogo = jobWalksIconsFolderWhite + "ic_jobwalk_logo";

        public const string pr_linkSuggestion = jobWalksPrefabsFolder + "LinkSuggestion";

        /// <summary>
        /// overriden background for the app icon
        /// </summary>
        public const string gridline = "GalroLia/gridline";

        #region actionObjectGotoIconConstants
        /// <summary>
        /// do not delete these constants
        /// </summary>
        public const string pathForGotoSlideCommandIcons = "GalroLia/LinkIcon/ic_gotoSlide.png";
        public const string fileNameFor2dImageCommandIcons = "ic_showImage.png";
        public const string fileNameForMarkupIcons = "ic_markup.png";

        public const string actionObjectGotoIconGUID = "onPremiseGotoIconGuidNotAvailableInVELVATRO";
        public const string actionObjectGotoIconBlobKey = "onPremiseGotoIconBlobkeyNotAvailableInVELVATRO";
        #endregion
    }
}
