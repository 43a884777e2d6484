/*
 * Builds a login-process screen from a prefab. One frame later it checks for internet over wifi
 * and fetches the logged-in user. When a project is ready to download, the screen closes itself
 * and starts downloading the first such project. A ping decides whether the proxy-settings row
 * becomes visible, and saving proxy settings reruns the login process. When no project is ready, a
 * switch-account panel appears whose button logs out and reopens this screen with the same
 * checkLocalProjs flag.
 */
using System.Linq;
using UcHoloplayer;
using UcHoloplayer.Controller;
using UcHoloplayer.UI;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace UcAfterLife {
    public class AfterLifeLoginProcessUi : UiScreen {
        #region members

        private string jsession;

        #endregion

        #region constructors

        private bool checkLocalProjs;
        public AfterLifeLoginProcessUi(bool checkLocalProj=false) {
            checkLocalProjs = checkLocalProj;
        }

        #endregion


        #region overrideMethods

        private RenraVo.SimpleUi.UI.UiInjectionLinkMap uiMap;
        private GameObject vertPanel;
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            var vertPanel = target.aEx_addChild(IO.loadPrefab("AL_LoginProcessUI"));
            uiMap = vertPanel.createUiInjectionLinkMap();

            // The proxy row starts hidden and is revealed only by a failed ping. After the proxy
            // screen saves, its callback restarts the login process on this screen.
            uiMap.setupButton("button-proxy-settings", _ => {
                ui.show(new SetupProxySettingsUI(() => { setupLoginProcess(ui, f); }));
            });
            //Proxy button
            uiMap.getTargetComp<Button>("button-proxy-settings").gameObject.aEx_GetParent().aEx_SetActive(false);

            //Switch acc button
            uiMap.getTargetComp<GameObject>("panel-switch-acc").aEx_SetActive(false);
            // Logging out opens a fresh instance of this screen, carrying over checkLocalProjs.
            uiMap.setupButton("button-switch-acc", _ => {
                UserManager.Instance.logoutV2(b => { ui.show(new AfterLifeLoginProcessUi(checkLocalProjs)); });
            });

            //Ping 
            JalmeRia.Util.PingHelper
                .ping("https://app.zenterio.eu", (success, pingInS) => {
                    // Only a failed ping reveals the proxy row; a success leaves it hidden.
                    if (!success) {
                        uiMap.getTargetComp<Button>("button-proxy-settings").gameObject.aEx_GetParent().aEx_SetActive(true);
                    }
                }, 10f);

            // The signed-in address is shown only if a user is already known while the screen is
            // built; it is not added after a later login.
            if (UserManager.Instance.loggedInUser != null) {
                f.initTransformStretchBottom(target.aEx_addChild(
                    f.newText("Logged in as: " + UserManager.Instance.loggedInUser.mailAddress)));
            }

            // The first cancel while fullscreen only leaves fullscreen and returns false, so the
            // screen stays open. A cancel while windowed returns true.
            target.aEx_GetOrAddComponent<RenraVo.SimpleUi.OnCancelListener>().onCancel = () => {
                if (Screen.fullScreen) {
                    Screen.fullScreen = false;
                    return false;
                }

                return true;
            };

            // Starts the login process only after createUi has finished building the screen and
            // its uiMap.
            ui.execOnNextFrame(() => { setupLoginProcess(ui, f); });
        }

        private void setupLoginProcess(SimpleUiScreen ui, SimpleUiFactory f) {
            startLoginProcess(ui, f);
        }


        //Starts the login process
        private void startLoginProcess(SimpleUiScreen ui, SimpleUiFactory f) {
            // Without wifi internet, only a toast is shown and nothing retries, and a null user
            // leads to no action. With projects ready, this screen is cancelled before the first
            // project's download starts; otherwise the switch-account panel is shown.
            InternetConnectionHelper.hasInternetViaWifi(inetViaWifi => {
                if (inetViaWifi) {
                    UserManager.Instance.getLoggedInUser(ui, user => {
                        if (user != null) {
                            AfterLifeHelper.getTheProjectsThatIsReadyToDownload(projetcs => {
                                    ui.cancelAndCloseScreen();
                                    AfterLifeHelper.downloadProjectAssets(ui, projetcs.First().id);
                                },
                                () => { uiMap.getTargetComp<GameObject>("panel-switch-acc").aEx_SetActive(true); });
                        }
                    });
                }
                else {
                    SimpleUi.UI.Toast.show("Please connect to the internet!", 5);
                }
            });
        }

        #endregion
    }
}
