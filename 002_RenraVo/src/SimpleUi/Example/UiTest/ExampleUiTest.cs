/*
 * Scripted UI test for the sample app, run as a Start coroutine. For each stage it waits until
 * UiTestManager reports the screen, then waits for the named elements. It goes through screen 1,
 * then screen 2, then screen 1 again, with a toast after each stage. At the end it waits for a
 * GameObject to appear and vanish.
 */
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.UI;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using RenraVo.SimpleUi.Util;
using SimpleUi.Testing;
using RenraVo.SimpleUi.UI;

namespace SimpleUi.Example.UiTest {
class ExampleUiTest : MonoBehaviour {

		void OnEnable() {
			this.inject<UiTestManager>();
		}

		IEnumerator Start() {
			UiTestManager test = this.inject<UiTestManager>();

			yield return test.waitForScreen<ExampleUiApp_Screen1>();
			{
				InjectionTestMngr mngr_s1 = test.getTestMngrForScreen<ExampleUiApp_Screen1>();
				yield return mngr_s1.waitForInjection("captionText");
				yield return mngr_s1.waitForAndThenClick("confirmButton");
			}
			Toast.show("Test on screen 1 done");

			yield return test.waitForScreen<ExampleUiApp_Screen2>();
			{
				InjectionTestMngr mngr_s2 = test.getTestMngrForScreen<ExampleUiApp_Screen2>();
				yield return mngr_s2.waitForInjection("captionText");
				yield return mngr_s2.waitForAndThenClick("confirmButton");
				yield return mngr_s2.waitForInjectionDisappear("confirmButton");
			}
			Toast.show("Test on screen 2 done");

			// ExampleUiApp_Screen1 is not a MonoBehaviour, so this wait ends as soon as any
			// Screen1 entry exists, including the one recorded in the first stage.
			yield return test.waitForScreen<ExampleUiApp_Screen1>();
			{
				InjectionTestMngr mngr_s1 = test.getTestMngrForScreen<ExampleUiApp_Screen1>();
				yield return mngr_s1.waitForInjection("captionText");
				yield return mngr_s1.waitForAndThenClick("confirmButton");
			}
			Toast.show("Second Test on screen 1 done");

			yield return TestHelper.waitForGameObject("GameObject 1");
			yield return TestHelper.waitForGameObjectDisappear("GameObject 1");

			Toast.show("All tests are done");
		}

	}
}
