using UnityEngine;

namespace UcHoloplayer.UI
{
    /// <summary>
    /// Settings of the player the user can change, stored in the PlayerPrefs
    /// </summary>
    public static class HoloSettings
    {
        const string KEY_SHOW_PAUSE_BUTTONS = "HoloSettings.showPauseButtons";
        const string KEY_SHOW_NETWORK = "HoloSettings.showNetwork";

        public static bool getShowPauseButtons()
        {
            return PlayerPrefs.GetInt(KEY_SHOW_PAUSE_BUTTONS, 1) == 1;
        }

        public static void setShowPauseButtons(bool show)
        {
            PlayerPrefs.SetInt(KEY_SHOW_PAUSE_BUTTONS, show ? 1 : 0);
            PlayerPrefs.Save();
        }

        public static bool getShowNetwork()
        {
            return PlayerPrefs.GetInt(KEY_SHOW_NETWORK, 0) == 1;
        }

        public static void setShowNetwork(bool show)
        {
            PlayerPrefs.SetInt(KEY_SHOW_NETWORK, show ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
}
