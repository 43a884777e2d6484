/*
 * A test screen with one button that opens a WebViewUI on a login page and closes itself once a
 * cookie with the watched name is stored. WebViewUI shows the shared WebView through a
 * LifecycleListener on its target. The first action initialises the view, places it below the
 * action bar, loads the url and, if a cookie name was given, starts watching for it. The second
 * action hides and destroys the view and then calls the closed callback. Both ways of watching
 * cookies replace the WebView's single cookieCallback, so whichever is assigned last wins.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;
using UnityEngine.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.Extensions;
using UcSimpleUi.Extensions;
using HTTP;
using Assimp;
using BrisaLio;
using UcWebView;

namespace UcWebView.Tests
{
    [RequireComponent(typeof(SimpleUiScreen))]
    public class WebViewTests : MonoBehaviour, UiScreen
    {
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            GameObject panel = f.newDefaultVerticalContainer(target);
            panel.aEx_addChild(f.newButton("Show login", a => {
                // No cookie name is passed to the constructor, so the listener added next is the
                // only one set on the view.
                WebViewUI test = new WebViewUI(onWebViewClosed, "https://portal.example/login", "Login");
                // The listener is registered before the screen is shown. It runs for every stored
                // cookie with this name, so it can fire more than once.
                test.addCookieListener("JSESSIONID", () => {
                    Debug.LogError("Now logged in");
                    ui.saveAndCloseScreen();
                    
                });
                ui.show(test, false);
            }));
        }

        private void onWebViewClosed()
        {
            Debug.LogError("onWebViewClosed");
        }
    }
}

namespace UcWebView
{
    public class WebViewUI : UiScreen
    {
        public string status;
        /// <summary>
        /// Called after the view is torn down; may be null.
        /// </summary>
        private Action OnWebViewClosed;
        private string headerName;
        private string urlToLoad;
        private Action<string> onCookieFound;
        private string cookieName;

        public WebViewUI(Action OnWebViewClosed, string urlToLoad, string headerName, string cookieName = null, Action<string> onCookieFound = null)
        {
            this.headerName = headerName;
            this.urlToLoad = urlToLoad;
            this.OnWebViewClosed = OnWebViewClosed;
            // A relative url is only logged here; construction continues with it anyway.
            if (!RestHelper.isAbsoluteUrl(urlToLoad))
            {
                Log.e("WebViewUI - urlToLoad not an absolute url: " + urlToLoad);
            }
            this.onCookieFound = onCookieFound;
            this.cookieName = cookieName;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            // Fetches the shared WebView, the same instance the cookie listeners attach to.
            WebView webView = WebView.instance(true);
            GameObject mainPanel = f.newVerticalPanel();
            target.aEx_addChild(mainPanel);

            GameObject actionbar = mainPanel.aEx_addChild(f.newActionbar(ui, headerName));
            

            target.aEx_GetOrAddComponent<LifecycleListener>().setup( () => {
                // Messages sent from page script are stored in status.
                webView.Init((string msg) =>
                {
                    status = msg;
                });
                webView.SetVisibility(true);
                webView.enabled = true;
                // positioning
                float h = actionbar.GetComponent<RectTransform>().rect.height;
                float scaling = target.GetComponent<RectTransform>().transform.localScale.y;
                // The top margin is the action bar height times the target's vertical scale,
                // truncated to whole pixels. Example: a 56-unit bar at scale 2.5 gives 140.
                int height = (int)(h * scaling);
                webView.SetMargins(0, height, 0, 0);
                webView.LoadURL(urlToLoad);

                // This runs after LoadURL and replaces any listener set earlier through
                // addCookieListener.
                if (!cookieName.isNullOrEmpty())
                {
                    getCookieValue(cookieName, onCookieFound);
                }
            }, () => {
                // The view is hidden and disabled before its GameObject is destroyed, and only
                // then is the closed callback called.
                webView.SetVisibility(false);
                webView.aEx_setEnabled(false);
                webView.aEx_destroyGameObject(false);
                if (OnWebViewClosed != null)
                {
                    OnWebViewClosed();
                }
            }, null);
        
        }

        public void addCookieListener(string cookieName, Action onCookieFound)
        {
            WebView instance = WebView.instance(true);
            instance.cookieCallback = (Cookie cookie) => {
                // The name comparison is exact and case-sensitive.
                if (cookie.name.Equals(cookieName)) onCookieFound();
            };
        }

        private void getCookieValue(string cookieName, Action<string> onCookieFound)
        {
            WebView instance = WebView.instance(true);
            instance.cookieCallback = (Cookie cookie) => {
                // Passes the cookie's value on, unlike addCookieListener, whose callback takes no
                // argument.
                if (cookie.name.Equals(cookieName)) onCookieFound(cookie.value);
            };
        }
    }
}
