/*
 * Marker in a view (prefab) that names its GameObject for code: the key in the UiInjectionLinkMap
 * built by createUiInjectionLinkMap().
 */
using UnityEngine;

namespace RenraVo.SimpleUi.UI {
    public class UiInjectionLink : MonoBehaviour {
        public string injectionName;
    }
}
