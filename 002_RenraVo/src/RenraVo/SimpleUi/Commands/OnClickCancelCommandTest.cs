/*
 * When enabled, shows an error dialog through DialogBoxOverlayV2.showError with three fixed
 * strings and an empty Action.
 */
using System;
using RenraVo.SimpleUi.UI.Helper;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.Commands {
    public class OnClickCancelCommandTest : MonoBehaviour {
        void OnEnable() {
            DialogBoxOverlayV2.showError("There are local changes that have not been uploaded", 
                        "Please remember to upload your local changes after you shared the project link!", "Share online version", 
                        new Action(() => { }));
        }
    }
}
