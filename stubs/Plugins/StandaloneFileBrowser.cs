// Stand-in for gkngkc's UnityStandaloneFileBrowser (SFB): there is no native dialog here, so every panel returns, or
// calls back with, an empty selection, as a cancelled dialog does.
using System;

namespace SFB
{
    public class StandaloneFileBrowser
    {
        public static string[] OpenFolderPanel(string title, string directory, bool multiselect) { return new string[0]; }

        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb) { cb(new string[0]); }

        public static void OpenFilePanelAsync(string title, string directory, string extension, bool multiselect, Action<string[]> cb) {
            cb(new string[0]);
        }
    }
}
