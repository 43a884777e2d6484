/*
 * Puts a TranslationMonitor on every Text under this object, once shortly after Start and again
 * whenever its direct children change. It also keeps a set of Texts reported as ignored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RenraVo.SimpleUi.Localization
{
    public class TranslationTextSearcher : MonoBehaviour
    {
        private HashSet<MonoBehaviour> blackList = new HashSet<MonoBehaviour>();

        internal bool addToListOfIgnoredTextObjs(UnityEngine.UI.Text text) {
            // Returns true only when the Text wasn't already in the set.
            return blackList.Add(text);
        }

        private void OnTransformChildrenChanged() {
            showFoundTexts();
        }

        private void showFoundTexts() {
            var componentsInChildren = GetComponentsInChildren<UnityEngine.UI.Text>();
            foreach (var componentsIn in componentsInChildren)
            {
                // GetOrAdd keeps rescans from stacking a second monitor on the same Text.
                componentsIn.gameObject.aEx_GetOrAddComponent<TranslationMonitor>();
            }
        }

        private void Start() {
            gameObject.execOnNextUpdate(showFoundTexts, -1, 10);
        }
    }
}
