/*
 * Listens on EventBus for newUiLinkMapInjected and keeps, for each UiScreen type, a test manager
 * built from that screen's link map. Tests then poll until a screen type is recorded and fetch its
 * InjectionTestMngr.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace SimpleUi.Testing {

    public class UiTestManager : MonoBehaviour {

		Dictionary<Type, InjectionTestMngr> recentScreens = new Dictionary<Type, InjectionTestMngr>();

        void OnEnable() {
			EventBus.AddEventListener<UiInjectionLinkMap, GameObject>(this, "newUiLinkMapInjected", onNewMapFound);
        }

		private void onNewMapFound(UiInjectionLinkMap linksForScreen, GameObject parent){
			// The screen is the current UI modifier of the nearest SimpleUiScreen above the
			// injected GameObject.
			UiScreen screen = parent.aEx_getComponentInParents<SimpleUiScreen>().getCurrentUiModifier();
			var screenTestMngr = new InjectionTestMngr(){ screen = screen };
			screenTestMngr.putLinkMap(linksForScreen);
			// A newer map for the same screen type replaces the older manager, so each type keeps
			// only its latest one.
			recentScreens.AddOrReplace(screen.GetType(), screenTestMngr);
		}

		public IEnumerator waitForScreen<T>(float waitTimeout = -1) where T : UiScreen {
			yield return YieldHelper.WaitFor(() => {	
					var foundScreen = recentScreens.TryGetValue(typeof(T));
					if(foundScreen != null) {
						if(foundScreen.screen is MonoBehaviour) return ((MonoBehaviour)(object)foundScreen.screen).isActiveAndEnabled;	
						else return true; 
					}
					return false;
			}, waitTimeout);
		}

		public InjectionTestMngr getTestMngrForScreen<T>() where T : UiScreen {
			return recentScreens.TryGetValue(typeof(T));
		}

	}
}
