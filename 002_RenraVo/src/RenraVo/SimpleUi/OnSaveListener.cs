/*
 * Holds a bool-returning save callback. In the editor, outside edit-mode script execution, it logs
 * an error if the callback is still unset a frame after enabling.
 */
using System;
using UnityEngine;

namespace RenraVo.SimpleUi
{
    public class OnSaveListener : MonoBehaviour
    {
        public Func<bool> onSave;

        private void OnEnable() {
            // Checking on the next frame gives code that sets onSave right after enabling the
            // component time to do so.
            this.execOnNextFrame(() => {
                if (onSave == null && !CoreSystemHelper.isExecutingScriptInEditMode(true) && Util.SystemHelper.isRunningInUnityEditor()) {
                    Log.e("Unused OnSaveListener found! Prefab has to be cleaned up!", gameObject);
                }
            });
        }
    }
}
