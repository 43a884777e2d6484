/*
 * Keeps a (UI) object at the size it had on screen when it started: compensates the scaling of its
 * parents (global scale) by the local scale, bounded by maxScaleFactor times the initial local scale.
 */
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    public class LockToScreenSizeV2 : MonoBehaviour {
        public float initialLocalScale;
        public float initialGlobalScale;
        public float maxScaleFactor = 1;

        void Start() {
            if (initialLocalScale == 0f) {
                initialLocalScale = transform.localScale.x;
                initialGlobalScale = transform.lossyScale.x;
            }
        }

        void LateUpdate() {
            if (initialLocalScale == 0f || initialGlobalScale == 0f) return;
            float parentScale = transform.lossyScale.x / transform.localScale.x;
            if (parentScale == 0f || float.IsNaN(parentScale)) return;
            float s = Mathf.Min(initialGlobalScale / parentScale, initialLocalScale * maxScaleFactor);
            transform.localScale = new Vector3(s, s, s);
        }
    }
}
