/*
 * Keeps the state a web view screen relies on: a message callback, a visibility flag, the last
 * loaded address and a cookie listener. LoadURL only records the address, whose host addCookies
 * later uses to scope cookies. A semicolon-separated cookie string is split, each piece is stored
 * in the shared CookieJar and then handed to cookieCallback. Messages from page script come in
 * through CallFromJS, which URL-unescapes them and passes them to the callback given to Init.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using HTTP;
using UnityEngine.Networking;

namespace UcWebView
{
    [Obsolete("Most probably you want to use WebViewUi instead of the webview singleton directly!")]
    public class WebView : MonoBehaviour
    {
        /// <summary>
        /// Set by Init; a later Init replaces it.
        /// </summary>
        private Action<string> callback;
        private bool visibility;
        /// <summary>
        /// Holds a single listener, so assigning it replaces whatever was set before.
        /// </summary>
        public Action<Cookie> cookieCallback;
        /// <summary>
        /// Set by LoadURL(string); addCookies reads its Host, so a url has to be loaded first.
        /// </summary>
        private Uri url;
        #region Singleton
        public static WebView instance(bool createIfNull)
        {
            return Singleton.instance<WebView>(createIfNull);
        }
        #endregion

        public bool IsKeyboardVisible { get { return false; } }

        public void Init(Action<string> cb = null, bool transparent = false)
        {
            callback = cb;
        }

        protected virtual void OnDestroy()
        {
            
        }

        public void SetCenterPositionWithScale(Vector2 center, Vector2 scale)
        {

        }

        public void SetMargins(int left, int top, int right, int bottom)
        {

        }
        public void SetVisibility(bool v)
        {
            if(v == visibility)
            {
                return;
            }
            visibility = v;
        }
        public bool GetVisibility()
        {
            return visibility;
        }

        public void clearCookies()
        {
            HTTP.CookieJar.Instance.ClearCookies(true);
        }

        [Obsolete("do not use anymore", true)]
        public bool IsCookieAvailable(string name)
        {
            return !CookieJar.Instance.getCookies(name).isNullOrEmpty();
        }

        public void LoadURL(string url)
        {
            // The Uri constructor throws on a relative or malformed string.
            this.url = new Uri(url);
            NativeWebView.load(this.url, addCookies);
        }

        public void LoadURL(string url, string cookie)
        {
        }

        public void EvaluateJS(string js)
        {
        }

        public void CallFromJS(string message)
        {
            if (callback != null)
            {
                // The message is unescaped only when a callback exists to receive it.
                message = WWW.UnEscapeURL(message);

                callback(message);
            }
        }


        public void addCookies(string cookieString)
        {
            // Example: "a=1; b=2" becomes "a=1; path=/; domain=.host" and "b=2; path=/;
            // domain=.host". Empty pieces, such as the one after a trailing ';', are skipped.
            string[] cookies = cookieString.Split(';');
            foreach(string str in cookies)
            {
                if (!string.IsNullOrEmpty(str.Trim()))
                {
                    string fullCookie = str.Trim();
                    // Every cookie gets the root path and the host of the last url loaded through
                    // LoadURL(string).
                    fullCookie += "; path=/; domain=."+this.url.Host;

                    this.addCookie(fullCookie);
                }
            }
        }

        public void addCookie(string cookieString)
        {
            // The cookie is stored before the listener runs, so the listener sees it already in
            // the jar.
            Cookie c = new Cookie(cookieString);
            CookieJar.Instance.SetCookie(c, true);
            if(this.cookieCallback != null)
            {
                this.cookieCallback(c);
            }
        }

        private void SyncCookies()
        {
        }

        private void OnEnable()
        {
        }
    }
}
