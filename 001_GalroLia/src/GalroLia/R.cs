/// <summary>Link ids (UiInjectionLink names) of the views, checked by the compiler like Android's R class.</summary>
public static class R
{
    public static class id
    {
        public const string add_image = "add_image";
        public const string add_markup = "add_markup";
        public const string button_back = "button_back";
        public const string button_howto = "button_howto";
        public const string button_openBrowser = "button_openBrowser";
        public const string button_return_proj_screen = "button_return_proj_screen";
        public const string button_sheet_item = "button_sheet_item";
        public const string conflictCaption = "conflictCaption";
        public const string conflictContainer = "conflictContainer";
        public const string delete_scene = "delete_scene";
        public const string input_text = "input_text";
        public const string lastEditor = "lastEditor";
        public const string link_scene = "link_scene";
        public const string localInfoText = "localInfoText";
        public const string onlineInfoText = "onlineInfoText";
        public const string open_in_browser = "open_in_browser";
        public const string retake_image = "retake_image";
        public const string room_name = "room_name";
        public const string RoomContainer = "RoomContainer";
        public const string set_categories = "set_categories";
        public const string useLocal = "useLocal";
        public const string useOnline = "useOnline";
    }

    public static class itemnames
    {
        public const string UiTitle = "UiTitle";
    }
}
