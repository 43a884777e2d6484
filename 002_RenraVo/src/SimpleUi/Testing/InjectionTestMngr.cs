/*
 * Gives a test access to one screen's UiInjectionLinks by injection name. Its coroutines wait,
 * through YieldHelper.WaitFor polling, until a link is active and enabled or until it is gone.
 * clickOn sends a pointer click through the current EventSystem.
 */
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.UI;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using RenraVo.SimpleUi.Util;
using UnityEngine.Events;
using System.Collections.Generic;

namespace SimpleUi.Testing {
	public class InjectionTestMngr {

		internal UiScreen screen;
		internal UiInjectionLinkMap allLinks = new UiInjectionLinkMap();

		//	API

		public InjectionTestMngr() { 
		}

		/// <summary>
		/// Merges another link map into allLinks; if allLinks is null, the passed map is used as it
		/// is.
		/// </summary>
		internal void putLinkMap(UiInjectionLinkMap linksForScreen) {
			if (allLinks == null) allLinks = linksForScreen;
			else allLinks.AddRange(linksForScreen);
		}

		public IEnumerator waitForInjection(string injectionName, float waitTimeout = -1) {
			yield return YieldHelper.WaitFor(() => { return injectionIsActiveAndEnabled(injectionName); }, waitTimeout);
		}

		private bool injectionIsActiveAndEnabled(string injectionName) {
			UiInjectionLink link = getUiInjection(injectionName);
			return link != null && link.isActiveAndEnabled;
		}

		public UiInjectionLink getUiInjection(string injectionName) {
			return allLinks.TryGetValue(injectionName);
		}

		public IEnumerator waitForInjectionDisappear(string injectionName, float waitTimeout = -1) {
			// Ends at once when the link is already missing or inactive, so no polling starts.
			if(!injectionIsActiveAndEnabled(injectionName)) yield break;
			yield return YieldHelper.WaitFor(() => { return !injectionIsActiveAndEnabled(injectionName); }, waitTimeout);
		}

		public bool clickOn(string injectionName) {
			return clickOn(getUiInjection(injectionName).gameObject);
		}

		/// <summary>
		/// Runs only IPointerClickHandler listeners on the target itself and returns whether it had
		/// one.
		/// </summary>
		public static bool clickOn(GameObject targetGo) {
			return ExecuteEvents.Execute<IPointerClickHandler>(targetGo, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		}

		public IEnumerator waitForAndThenClick(string injectionName, float waitTimeout = -1) {
			yield return waitForInjection(injectionName, waitTimeout);
			clickOn(injectionName);
			yield return null;
		}

		
	}
}
