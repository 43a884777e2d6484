// Stand-in for gkngkc's UnityStandaloneFileBrowser (SFB): there is no native dialog here. Each panel returns what the
// user was told to pick for the next dialog (the player's `choose` command, or a test, adds it to `chosen`); with
// nothing to pick it returns an empty selection, as a cancelled dialog does.
using System;
using System.Collections.Concurrent;

namespace SFB
{
    public class StandaloneFileBrowser
    {
        /// <summary>the picks for the next dialogs, one entry (paths) per dialog</summary>
        public static readonly ConcurrentQueue<string[]> chosen = new ConcurrentQueue<string[]>();

        static string[] next() { return chosen.TryDequeue(out var paths) ? paths : new string[0]; }

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect) { return next(); }

        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb) { cb(next()); }

        public static void OpenFilePanelAsync(string title, string directory, string extension, bool multiselect, Action<string[]> cb) {
            cb(next());
        }
    }
}
