/*
 * Places its RectTransform (a tooltip) right below targetRt, or above it when there is no room below,
 * targetPadding pixels away and shifted horizontally so that it stays inside the screen.
 */
using UnityEngine;

namespace RenraVo.SimpleUi.UI.Tooltips {
    public class TooltipPlacer : MonoBehaviour {
        public int targetPadding = 8;
        public RectTransform targetRt;
        readonly Vector3[] corners = new Vector3[4];

        void LateUpdate() {
            var rt = transform as RectTransform;
            if (targetRt == null || rt == null) return;
            targetRt.GetWorldCorners(corners);
            float targetBottom = corners[0].y, targetTop = corners[1].y;
            float centerX = (corners[0].x + corners[2].x) / 2;
            Vector2 size = Vector2.Scale(rt.rect.size, rt.lossyScale);

            float y = targetBottom - targetPadding - size.y * (1 - rt.pivot.y);
            if (y - size.y * rt.pivot.y < 0) y = targetTop + targetPadding + size.y * rt.pivot.y;
            float x = Mathf.Clamp(centerX, size.x * rt.pivot.x, Screen.width - size.x * (1 - rt.pivot.x));
            rt.position = new Vector3(x, y, rt.position.z);
        }
    }
}
