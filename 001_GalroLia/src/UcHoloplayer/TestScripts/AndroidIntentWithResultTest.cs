/*
 * A MonoBehaviour with an empty OnEnable and a static getMainScreen, which gets or creates the
 * MainScreen game object and its SimpleUiScreen component so that repeated calls return the same
 * screen.
 */
using UnityEngine;
using UnityEditor;
using ZXing;
using UC_aEx;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UcHoloplayer.TestScripts;
using UcHoloplayer.UI;

namespace UcHoloplayer.TestScripts {
    public class AndroidIntentWithResultTest: MonoBehaviour {
        public AndroidIntentWithResultTest() {
        }

        private void OnEnable() {
        }

        public static SimpleUiScreen getMainScreen() {
            GameObject go = "MainScreen".aEx_GetOrAddGOSingleton();
            return go.aEx_GetOrAddComponent<SimpleUiScreen>();
        }
    }
}
