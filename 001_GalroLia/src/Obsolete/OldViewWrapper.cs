/*
 * A component that shows a web page, marked obsolete as an error so any use fails to compile. On
 * Start it opens the inspector url if displayOnStart is set. displayWebpage logs an error and
 * passes the url to Application.OpenURL; the cookie, callback and margins play no part in that.
 */
using UnityEngine;
using System;
using UcWebView;

namespace Obsolete
{
    /// <summary>
    /// Wraps GameObjects with subviews imlementations for all platforms
    /// </summary>
    [System.Obsolete("Use WebView instead", true)]
    public class OldViewWrapper : MonoBehaviour
    {
        private WebView webView;

        #region Inspector

        public string url = "http://www.google.de";

        /// <summary>
        /// When true and url is not empty, Start opens url immediately.
        /// </summary>
        public bool displayOnStart = false;

        public bool transparent = false;

        #endregion

        #region Singleton

        public static OldViewWrapper instance(bool createIfNull)
        {
            return Singleton.instance<OldViewWrapper>(createIfNull);
        }

        #endregion

        private void Start()
        {
            if (displayOnStart && !string.IsNullOrEmpty(url))
                displayWebpage(url);
        }

        public void displayWebpage(System.Action<string> callback = null, int marginLeft = 0, int marginTop = 0, int marginRight = 0, int marginBottom = 0)
        {
            // Uses the inspector url and an empty cookie, and passes the callback and margins
            // through.
            displayWebpage(url, string.Empty, callback, marginLeft, marginTop, marginRight, marginBottom);
        }

        public void displayWebpage(string url, string cookie = "", System.Action<string> callback = null, int marginLeft = 0, int marginTop = 0, int marginRight = 0, int marginBottom = 0)
        {
            Debug.LogError("displayWebpage() not implemented for this plattform!");
            Application.OpenURL(url);
        }

        #region Private

        /// <summary>
        /// Adds a WebView to this GameObject and sets it up in the order Init, SetMargins,
        /// SetVisibility, so the callback and margins are in place before it is shown.
        /// </summary>
        private void initWebView(System.Action<string> callback = null, int marginLeft = 0, int marginTop = 0, int marginRight = 0, int marginBottom = 0)
        {
            webView = gameObject.AddComponent<WebView>();
            webView.Init(callback, transparent);
            webView.SetMargins(marginLeft, marginTop, marginRight, marginBottom);
            webView.SetVisibility(true);
        }

        #endregion
    }
}
