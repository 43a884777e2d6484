/*
 * Shows a prefab-based form that asks for a camera password, starting from the previous value. The
 * input field keeps the last non-empty entry. Connect passes that value to the caller only after
 * the screen has saved and closed. The Cancel button and the screen's cancel event both call the
 * optional cancel callback.
 */
using System;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine.Events;

using UnityEngine;

namespace GalroLia
{
    class CameraPasswordUI : UiScreen
    {
        Action<string> onCameraPasswordSubmitted;
        Action onCancel;

        string cameraPassword;

        public CameraPasswordUI(string oldPAssword, Action<string> onCameraPasswordSubmitted, Action onCancel = null)
        {
            this.onCameraPasswordSubmitted = onCameraPasswordSubmitted;
            this.onCancel = onCancel;

            cameraPassword = oldPAssword;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            GameObject cameraSettingsContainer = target.aEx_addChild(IO.loadPrefab("CameraPasswordUI"));
            UiInjectionLinkMap iLinkMap = cameraSettingsContainer.createUiInjectionLinkMap();

            // The submit callback is skipped if saveAndCloseScreen reports failure.
            iLinkMap.setupButton("Button:Connect", (a) =>
            {
                if (ui.saveAndCloseScreen())
                {
                    onCameraPasswordSubmitted.InvokeIfNotNull(cameraPassword);
                }
            });

            iLinkMap.setupButton("Button:Cancel", (a) =>
            {
                onCancel.InvokeIfNotNull();
            }); 

            // An empty entry does not overwrite the stored password. The returned flag is true
            // only while a non-empty password is stored, so clearing a field that had a value
            // still counts as valid.
            iLinkMap.setupInputField("cameraPassword", cameraPassword, (newValue) =>
            {
                if (!newValue.isNullOrEmpty())
                {
                    cameraPassword = newValue;
                }
                return !cameraPassword.isNullOrEmpty();
            });

            // Returning true reports the cancel event as handled after the optional callback runs.
            target.aEx_GetOrAddComponent<OnCancelListener>().onCancel = () =>
            {
                onCancel.InvokeIfNotNull();
                return true;
            };
        }
    }
}
