using System;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia
{
    /// <summary>
    /// Asks for the password of a slide's site stream and hands it to onPasswordSet.
    /// </summary>
    public class SlidePasswordConfiguration : UiScreen
    {
        readonly Action<string> onPasswordSet;
        readonly Action onCancel;
        string password;

        public SlidePasswordConfiguration(Action<string> onPasswordSet, Action onCancel) {
            this.onPasswordSet = onPasswordSet;
            this.onCancel = onCancel;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            var vertical = f.newDefaultVerticalScreen(ui, target, "Stream Password");
            vertical.aEx_addChild(f.newText("Set a password for the live stream of this scene:"));
            vertical.aEx_addChild(f.newInputField("Password", 1, password, newValue => {
                password = newValue;
                return !password.isNullOrEmpty();
            }));
            vertical.aEx_addChild(f.newCancelOkButtons(ui, "Cancel", "Ok", () => {
                if (password.isNullOrEmpty()) {
                    onCancel.InvokeIfNotNull();
                } else {
                    onPasswordSet.InvokeIfNotNull(password);
                }
            }, onCancel));
            target.aEx_GetOrAddComponent<OnCancelListener>().onCancel = () => {
                onCancel.InvokeIfNotNull();
                return true;
            };
        }
    }
}
