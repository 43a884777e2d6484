/*
 * Static layout helpers for the SimpleUi factory. The row builders wrap a given object in a
 * horizontal row with spacer placeholders and add that row to the vertical panel passed in. The
 * other helpers build a two-caption note panel and radio buttons with text or an icon, and return
 * the new object. The last three change padding or preferred sizes on the target in place.
 */
using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.UI;

namespace GalroLia
{
	public static class UIHelperClass
	{
        /// <summary>
        /// Places middleGO between two placeholders of the same width, giving equal spacers on both
        /// sides.
        /// </summary>
        public static void addRowOnVerticalPanel(SimpleUiFactory f, GameObject vPanel, GameObject middleGO, float padding = 0.1f)
        {
            GameObject h_panel = vPanel.aEx_addChild(f.newHorizontalPanel());
            h_panel.aEx_addChild(f.newPlaceholder(padding));
            h_panel.aEx_addChild(middleGO);
            h_panel.aEx_addChild(f.newPlaceholder(padding));
        }

        /// <summary>
        /// The icon takes the place of the left spacer, so the row keeps only a 0.1 spacer on the
        /// right.
        /// </summary>
        public static void addRowOnVerticalPanelWithIcon(SimpleUiFactory f, GameObject vPanel, GameObject middleGO, GameObject iconGO)
        {
            GameObject h_panel = vPanel.aEx_addChild(f.newHorizontalPanel());
            h_panel.aEx_addChild(iconGO);
            h_panel.aEx_addChild(middleGO);
            h_panel.aEx_addChild(f.newPlaceholder(0.1f));
        }

        public static GameObject getPleaseNoteGO(SimpleUiFactory f, string text) {
            GameObject v_panel = f.newVerticalPanel();
            v_panel.aEx_addChild(f.newTextCaption("Please note:", 14));
            v_panel.aEx_addChild(f.newTextCaption(text, 14));
            return v_panel;
        }

        /// <summary>
        /// The factory radio button gets no label; a spacer, the text and another spacer are then
        /// appended to it in that order.
        /// </summary>
        public static GameObject newRadioButton(SimpleUiFactory f, GameObject textGo, bool currentValue, System.Func<bool, bool> saveCallback)
        {
            GameObject h_panel = f.newRadioButton(null, currentValue, saveCallback);
            h_panel.aEx_addChild(f.newPlaceholder(0.1f), false, true);
            h_panel.aEx_addChild(textGo, false, true);
            h_panel.aEx_addChild(f.newPlaceholder(0.1f), false, true);
            return h_panel;
        }

        public static GameObject newRadioButtonWithIcon(SimpleUiFactory f, GameObject textGo, GameObject iconGo, bool currentValue, System.Func<bool, bool> saveCallback)
        {
            GameObject h_panel = f.newRadioButton(null, currentValue, saveCallback);
            h_panel.aEx_addChild(textGo, false, true);
            h_panel.aEx_addChild(iconGo, false, true);
            return h_panel;
        }

        /// <summary>
        /// Both sides are always written, so an omitted argument resets that side to 0; for
        /// example, (p, 8) gives top 8 and bottom 0. RectOffset is a class, so changing these
        /// fields changes the layout group's own padding.
        /// </summary>
        public static void setTopBottomPaddingHorPanel(GameObject horizontalP, int top = 0, int bott = 0) {
            RectOffset padding = horizontalP.aEx_GetOrAddComponent<HorizontalLayoutGroup>().padding;
            padding.top = top;
            padding.bottom = bott;
        }

        /// <summary>
        /// Same rule for left and right: (p, 0, 12) sets left to 0 and right to 12.
        /// </summary>
        public static void setLeftRightPaddingHorPanel(GameObject horizontalP, int left = 0, int right = 0) {
            RectOffset padding = horizontalP.aEx_GetOrAddComponent<HorizontalLayoutGroup>().padding;
            padding.left = left;
            padding.right = right;
        }

        /// <summary>
        /// Both fitters size the object to its preferred size, and the LayoutElement supplies the
        /// preferred height and width they use.
        /// </summary>
        public static void setContentSizeFitter(GameObject target, float preferredHeight, float preferredWidth) {
            target.aEx_GetOrAddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            target.aEx_GetOrAddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            target.aEx_GetOrAddComponent<LayoutElement>().preferredHeight = preferredHeight;
            target.aEx_GetOrAddComponent<LayoutElement>().preferredWidth = preferredWidth;
        }
    }
}
