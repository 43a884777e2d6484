/*
 * A screen with one scrollable vertical panel; the panel can be filled before the screen is shown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI {
    public class DefaultUiScreen : UiScreen {
        GameObject verticalPanel;

        /// <returns>the screen's vertical panel (created with f on first call)</returns>
        public GameObject getVerticalPanel(SimpleUiFactory f) {
            if (verticalPanel == null) verticalPanel = f.newVerticalPanel();
            return verticalPanel;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            GameObject wrapper = target.aEx_addChild(f.newScrollWrapper(getVerticalPanel(f)));
            wrapper.aEx_GetOrAddComponent<Image>().color = f.usedColors.colorBg;
        }
    }
}
