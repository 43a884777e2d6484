/*
 * Checks each frame whether at least visiblePercentage of its RectTransform lies inside the screen and
 * reports (isVisible, changedFromShownToNotShown) to onVisibilityChecked whenever that state changes.
 */
using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    public class IsVisibleOnScreenListener : MonoBehaviour {
        public float visiblePercentage = 0.5f;
        public Action<bool, bool> onVisibilityChecked;
        bool? wasVisible;
        readonly Vector3[] corners = new Vector3[4];

        void Update() {
            var rt = transform as RectTransform;
            if (rt == null) return;
            rt.GetWorldCorners(corners);
            Rect r = Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
            float area = r.width * r.height;
            float w = Mathf.Min(r.xMax, Screen.width) - Mathf.Max(r.xMin, 0);
            float h = Mathf.Min(r.yMax, Screen.height) - Mathf.Max(r.yMin, 0);
            bool visible = area > 0 && w > 0 && h > 0 && w * h / area >= visiblePercentage;
            if (wasVisible == visible) return;
            bool shownToNotShown = wasVisible == true && !visible;
            wasVisible = visible;
            onVisibilityChecked.InvokeIfNotNull(visible, shownToNotShown);
        }
    }
}
