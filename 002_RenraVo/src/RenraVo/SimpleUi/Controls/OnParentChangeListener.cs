/*
 * Reports the new parent GameObject each time its transform gets another parent.
 */
using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    public class OnParentChangeListener : MonoBehaviour {
        public Action<GameObject> onParentChange;

        void OnTransformParentChanged() {
            var parent = transform.parent;
            if (parent != null) onParentChange.InvokeIfNotNull(parent.gameObject);
        }
    }
}
