/*
 * Static polling waits on GameObjects found by name with GameObject.Find, which returns only
 * active objects. A wait ends when the object is active in the hierarchy, or when it no longer is.
 */
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.UI;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using RenraVo.SimpleUi.Util;

namespace SimpleUi.Testing {
	class TestHelper {
        public TestHelper() { }

		public static IEnumerator waitForGameObject(string goName, float waitTimeout = -1) {
			yield return YieldHelper.WaitFor(() => { return isActiveInHirachy(goName); }, waitTimeout);
		}

		private static bool isActiveInHirachy(string goName) {
			GameObject go = GameObject.Find(goName);
			return go != null && go.activeInHierarchy;
		}

		public static IEnumerator waitForGameObjectDisappear(string goName, float waitTimeout = -1) {
			// Ends at once if the object is already absent.
			if(!isActiveInHirachy(goName)) yield break;
			yield return YieldHelper.WaitFor(() => { return !isActiveInHirachy(goName); }, waitTimeout);
		}

	}
}
