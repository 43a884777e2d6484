/*
 * Collects asset paths and layer orders as compile-time constants. Each icon path joins a folder
 * prefix to a file name with no extension, so moving a folder means editing one prefix. Several
 * public names share one path as aliases. Because the values are const, they are copied into the
 * code that uses them, and a change takes effect only after that code is rebuilt.
 * ScreenOrderConsts ranks layers by integer, from ordinary canvases at 1 up to the progress screen
 * at 10000.
 */
namespace RenraVo.SimpleUi.Util
{
    /// <summary>
    /// Resource consts defines the assets used by SimpleUi. Changes will affect
    /// the look ofus.
    /// </summary>
    public static class ResourceConsts
    {
        /// <summary>
        /// Base folder for icons outside the white subfolder. Only ic_hotspot_active uses it
        /// directly; the two prefixes below repeat its text literally, so renaming this one does
        /// not update them.
        /// </summary>
        private const string iconsFolder = "UcSimpleUi/SimpleUi/Icons/";
        /// <summary>
        /// Prefix for most icons; for example, ic_info resolves to
        /// UcSimpleUi/SimpleUi/Icons/white/info44.
        /// </summary>
        private const string iconsFolderWhite = "UcSimpleUi/SimpleUi/Icons/white/";
        /// <summary>
        /// Toolbar prefix; for example, ic_tb_add resolves to
        /// UcSimpleUi/SimpleUi/Icons/white/toolbar/ic_add_white_48dp.
        /// </summary>
        private const string tbFolder = "UcSimpleUi/SimpleUi/Icons/white/toolbar/";

        /// <summary>
        /// Separate root for the background, checkbox, radio and ic_circle2 images.
        /// </summary>
        private const string materialIconsFolder = "UcSimpleUi/MaterialUi/Images/";




        // BACKGROUNDS
        public const string roundedSquareBackground = materialIconsFolder + "RoundedSquare_Stroke/roundedsquare_stroke_100%";



        // MATERIAL SMALL ICONS

        public const string ic_checkboxChecked = materialIconsFolder + "Checkbox/checkbox_200%";
        /// <summary>
        /// Lives beside the checked image in the same Checkbox subfolder; the percent sign is a
        /// literal part of the file name.
        /// </summary>
        public const string ic_checkboxUnchecked = materialIconsFolder + "Checkbox/checkboxframe_thin_200%";
       
        /// <summary>
        /// The checked and unchecked radio images differ only in file name within the Radio
        /// subfolder.
        /// </summary>
        public const string ic_radioBtnChecked = materialIconsFolder + "Radio/radio_dot_200%";
        public const string ic_radioBtnUnchecked = materialIconsFolder + "Radio/radio_ring_200%";



        // TOOLBAR ICONS

        public const string ic_tb_search = tbFolder + "ic_search_white_48dp";
        /// <summary>
        /// The filled variant sits next to this one under the same base name with a _full suffix,
        /// and the favorite pair follows the same pattern.
        /// </summary>
        public const string ic_tb_star = tbFolder + "25182";
        public const string ic_tb_star_filled = tbFolder + "25182_full";
        public const string ic_tb_mail = tbFolder + "25236";
        public const string ic_tb_voteUp = tbFolder + "25297";
        public const string ic_tb_voteDown = tbFolder + "25237";
        public const string ic_tb_edit = tbFolder + "25359";
        public const string ic_tb_add = tbFolder + "ic_add_white_48dp";
        public const string ic_tb_clear_cancel = tbFolder + "ic_clear_white_48dp";
        public const string ic_tb_phone = tbFolder + "25377";
        public const string ic_tb_save = tbFolder + "25398";
        public const string ic_tb_favorite = tbFolder + "25451";
        public const string ic_tb_favorite_filled = tbFolder + "25451_full";
        /// <summary>
        /// ic_tb_confirm and ic_tb_yes resolve to the identical path, so replacing that image
        /// changes both.
        /// </summary>
        public const string ic_tb_confirm = tbFolder + "25643";
        public const string ic_tb_yes = tbFolder + "25643";
        public const string ic_tb_back = tbFolder + "backWithoutRing";
        public const string ic_tb_delete = tbFolder + "can";
        public const string ic_tb_dotDotDot = tbFolder + "dot11";
        /// <summary>
        /// ic_tb_dotDotDot_vertical and ic_tb_menu share one image.
        /// </summary>
        public const string ic_tb_dotDotDot_vertical = tbFolder + "dot11_vert";
        public const string ic_tb_menu = tbFolder + "dot11_vert";
        public const string ic_tb_download = tbFolder + "download11";
        public const string ic_tb_eye = tbFolder + "eye50";
        public const string ic_tb_link = tbFolder + "link";
        public const string ic_tb_down = tbFolder + "menu57";
        public const string ic_tb_power = tbFolder + "power_settings";
        public const string ic_tb_settings = tbFolder + "settings48";
        public const string ic_tb_share = tbFolder + "social24";
        public const string ic_tb_sort = tbFolder + "sort";
        /// <summary>
        /// Restart, update and refresh all point to update26; to give one of them its own icon,
        /// edit only that constant.
        /// </summary>
        public const string ic_tb_restart = tbFolder + "update26";
        public const string ic_tb_update = tbFolder + "update26";
        public const string ic_tb_refresh = tbFolder + "update26";
        public const string ic_tb_user = tbFolder + "user168";
        public const string ic_tb_web_browser = tbFolder + "web";
        public const string ic_tb_rotate = tbFolder + "rotate90degree";
        public const string ic_tb_redo = tbFolder + "ic_redo_white_48dp";
        public const string ic_tb_undo = tbFolder + "ic_undo_white_48dp";
        public const string ic_tb_list_white = tbFolder + "ic_list_white";
        public const string ic_tb_question = tbFolder + "ic_question";
        public const string ic_tb_fullscreen = tbFolder + "ic_fullscreen";
        public const string ic_tb_zoom_out = tbFolder + "ic_zoom_out_white_48dp";
        public const string ic_tb_zoom_in = tbFolder + "ic_zoom_in_white_48dp";

        public const string ic_tb_tags = tbFolder + "ic_tags";


        // "Normal" Icons
        public const string ic_info = iconsFolderWhite + "info44";
        public const string ic_warning = iconsFolderWhite + "ic_warning";
        /// <summary>
        /// ic_question and ic_help share questions1.
        /// </summary>
        public const string ic_question = iconsFolderWhite + "questions1";
        public const string ic_help = iconsFolderWhite + "questions1";
        /// <summary>
        /// ic_yes, ic_selected and ic_confirm all resolve to 25179, and ic_no and ic_cancel both
        /// resolve to 25364.
        /// </summary>
        public const string ic_yes = iconsFolderWhite + "25179";
        public const string ic_no = iconsFolderWhite + "25364";
        public const string ic_selected = iconsFolderWhite + "25179";

        public const string ic_circle = iconsFolderWhite + "circular56";
        /// <summary>
        /// Unlike ic_circle, this circle comes from the material image root rather than the white
        /// icon folder.
        /// </summary>
        public const string ic_circle2 = materialIconsFolder + "Circle/56px/circle_56px_400%";

        public const string ic_menu = iconsFolderWhite + "menu33";

        public const string ic_add = iconsFolderWhite + "interface";
        public const string ic_camera = iconsFolderWhite + "camera";
        public const string ic_cancel = iconsFolderWhite + "25364"; 
        public const string ic_confirm = iconsFolderWhite + "25179";
        public const string ic_location = iconsFolderWhite + "25613";
        public const string ic_play = iconsFolderWhite + "25306";
        public const string ic_gallery = iconsFolderWhite + "dot13";

        /// <summary>
        /// ic_logout and ic_exit are aliases for exit22.
        /// </summary>
        public const string ic_logout = iconsFolderWhite + "exit22";
        public const string ic_exit = iconsFolderWhite + "exit22";
        public const string ic_power = iconsFolderWhite + "technology";
        public const string ic_back = iconsFolderWhite + "back";
        public const string ic_next = iconsFolderWhite + "next";
        public const string ic_qrCode = iconsFolderWhite + "qrCode";




        // FILE ICONS

        public const string ic_file = iconsFolderWhite + "ic_file_white";
        /// <summary>
        /// ic_folder and ic_folderV2 point to different files in the same folder.
        /// </summary>
        public const string ic_folder = iconsFolderWhite + "ic_folder_white2";
        public const string ic_folderV2 = iconsFolderWhite + "ic_folder3";
        public const string ic_folder_up = iconsFolderWhite + "ic_folder_up_white";
        public const string ic_add_white = iconsFolderWhite + "ic_add_circle_white";
        public const string ic_cloud_white = iconsFolderWhite + "ic_cloud_white";
        public const string ic_cloud_upload_white = iconsFolderWhite + "ic_cloud_upload_white";
        public const string ic_cloud_download_white = iconsFolderWhite + "ic_cloud_download_white";
        public const string ic_iphone_white = iconsFolderWhite + "ic_phone_iphone_white";

        // HELP ICONS

        public const string ic_help_white = iconsFolderWhite + "ic_help_white";
        public const string ic_white_clock = iconsFolderWhite +"ic_clock_white";


        // OTHER ICONS
        public const string ic_compare_arrow_white = iconsFolderWhite + "ic_compare_arrows_white";
        public const string ic_expand = iconsFolderWhite + "ic_expand";
        public const string ic_compress = iconsFolderWhite + "ic_compress";
        public const string ic_fit_to_width = iconsFolderWhite + "ic_fit_to_width";
        public const string ic_focus = iconsFolderWhite + "ic_focus";
        public const string ic_filter = iconsFolderWhite + "ic_filter";
        public const string ic_filter_full = iconsFolderWhite + "ic_filter_full";
        public const string ic_touch = iconsFolderWhite + "ic_touch";
        /// <summary>
        /// The only constant built on iconsFolder, so it resolves outside the white subfolder.
        /// </summary>
        public const string ic_hotspot_active = iconsFolder + "hotspot_simple";
        public const string ic_square_o = iconsFolderWhite + "ic_fa_square_o";
        public const string ic_triangle = iconsFolderWhite + "triangle-256";

        // OTHER TOOLBAR ICONS
        public const string ic_tb_link_2 = iconsFolderWhite + "ic_fa_share";
        /// <summary>
        /// This group carries toolbar names but uses the white icon folder rather than tbFolder, so
        /// it follows iconsFolderWhite.
        /// </summary>
        public const string ic_tb_audio = iconsFolderWhite + "ic_fa_volume_up";
        public const string ic_tb_back_2 = iconsFolderWhite + "ic_fa_mail_reply";
        public const string ic_tb_forward = iconsFolderWhite + "ic_fa_external_link";
    }


    /// <summary>
    /// The common canvas order all UI Canvases will be sorted on.
    /// To sort Screens correctly on them.
    /// </summary>
    public static class ScreenOrderConsts
    {
        /// <summary>
        /// Ordinary canvases take 1, and every layer below uses a larger value, so each layer ranks
        /// above the screen content.
        /// </summary>
        public const int canvasOrder = 1;
        public const int sprRendererOrder = 1; // the order(depth) of all sprite renderers

        public const int dialogBoxOrder = 2;
        /// <summary>
        /// Toasts and snackbars share 100, so these constants set no order between the two.
        /// </summary>
        public const int toastOrder = 100;
        public const int snackbarOrder = 100;
        public const int transparentOverlayOrder = 200;
        /// <summary>
        /// Sits far above every other value, which leaves room for new layers between 200 and 10000
        /// without renumbering.
        /// </summary>
        public const int progressScreenOrder = 10000;
    }
}
