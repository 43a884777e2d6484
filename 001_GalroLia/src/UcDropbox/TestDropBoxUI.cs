/*
 * Starts a browser login when enabled. It listens for the callback intent, passes the intent to
 * the client to take the token and fetch the account, and then removes the listener and destroys
 * its object. Finally it lists the top-level folder and ignores the result.
 */
using UnityEngine;

using UC;
using Boxit2.Responses;
using RenraVo.SimpleUi;
using UcHoloplayer;

namespace UcDropbox {
    public class TestDropBoxUI : MonoBehaviour {
        void OnEnable() {
            IntentFilter.instance(); //ensures intents are passed on (that means Custom URLs)
            // The listener is registered before Authorize, so the callback that the login triggers
            // has a handler waiting for it.
            EventBus.AddEventListener<string>(LoginCallbackIntentHandler.instance(), "OnIntentFilter", (intent) => {
                DropBoxClientV2.handleBrowserCallbackResponseIntent(intent, () => {
                    // Listeners are removed only on success; after an error the handler stays
                    // registered and a later intent can retry.
                    EventBus.RemoveAllEventListeners(LoginCallbackIntentHandler.instance());
                    LoginCallbackIntentHandler.instance().aEx_destroyGameObject();
                    DropBoxClientV2.GetFolderList(null, (contents) => {
                    });
                }, (err) => {
                    Log.e(err);
                });
            });
            DropBoxClientV2.getInstance().Authorize(); //performs browser login procedure to app to get access token
        }

        /// <summary>
        /// Creates the MainScreen object and its SimpleUiScreen component on first call and returns
        /// the same one afterwards.
        /// </summary>
        public static SimpleUiScreen getMainScreen() {
            GameObject obj = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
            return obj.aEx_GetOrAddComponent<SimpleUiScreen>();
        }
    }
}
