/*
 * Collects proxy username, password, server and port from a prefab, and each field accepts only
 * non-empty text. On save, the values are joined into a user:password@server:port string and
 * handed to SystemHelper.setupProxyServer. The optional callback then runs; the login screen
 * passes one that restarts its login process.
 */
using System;
using UcAfterLife;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace UcAfterLife {
    class SetupProxySettingsUI : UiScreen {
        private string username;
        private string password;
        private string proxyServer;
        private string port;
        Action onProxySet;

        private string PROXY_SETTING_PREFAB = "ProxySettingsUI";
        public SetupProxySettingsUI(Action onProxySet = null) {
            this.onProxySet = onProxySet;

        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            var vertPanel = target.aEx_addChild(IO.loadPrefab(PROXY_SETTING_PREFAB));
            var uiMap = vertPanel.createUiInjectionLinkMap();
            // Each validator stores its value only when it is non-empty and otherwise returns
            // false.
            uiMap.setupInputField("username", string.Empty, username => {
                if (!username.isNullOrEmpty()) {
                    this.username = username;
                    return true;
                }

                return false;
            });
            uiMap.setupText("text-username", "Username*");

            uiMap.setupInputField("password", string.Empty, password => {
                if (!password.isNullOrEmpty()) {
                    this.password = password;
                    return true;
                }

                return false;
            });
            uiMap.setupText("text-password", "Password*");

            uiMap.setupInputField("proxy-server", string.Empty, proxyServer => {
                if (!proxyServer.isNullOrEmpty()) {
                    this.proxyServer = proxyServer;
                    return true;
                }

                return false;
            });
            uiMap.setupText("text-proxy-server", "Proxy server*");

            uiMap.setupInputField("port", string.Empty, port => {
                if (!port.isNullOrEmpty()) {
                    this.port = port;
                    return true;
                }

                return false;
            });
            uiMap.setupText("text-port", "Port*");

            uiMap.setupButton("Button:SaveProxySettings", _ => {
                // The fields are read only when saveAndCloseScreen returns true, e.g. user a,
                // password b, server host and port 8080 give a:b@host:8080.
                if (ui.saveAndCloseScreen()) {
                    var proxyUrl = username + ":" + password + "@" + proxyServer + ":" + port;
                    SystemHelper.setupProxyServer(proxyUrl);
                    onProxySet.InvokeIfNotNull();
                }
                else {
                    SimpleUi.UI.Toast.show("Can't setup proxy. Please check again your input!");
                }
            });
            // Cancel closes the screen without touching the proxy or calling onProxySet.
            uiMap.setupButton("Button:Cancel", _ => { ui.cancelAndCloseScreen(); });
        }
    }
}
