/*
 * Keeps the color of the Graphic on its GameObject equal to a named color of the current palette
 * (usedColors of the SimpleUiFactory above it, else of the template factory); re-applies it when the
 * selection or the palette ("uiColorsChanged") changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI {
    public class ThemeColorEnforcer : MonoBehaviour {
        public enum MaterialColorElem { Primary, Error, colorShadows, colorWarningText }

        [SerializeField] MaterialColorElem _selectedColor = MaterialColorElem.Primary;

        public MaterialColorElem selectedColor {
            get { return _selectedColor; }
            set { _selectedColor = value; applyColor(); }
        }

        void OnEnable() {
            applyColor();
            EventBus.AddEventListener(this, UiColorCollection.UI_COLORS_CHANGED, applyColor);
        }

        void OnDisable() {
            EventBus.RemoveEventListener(this, UiColorCollection.UI_COLORS_CHANGED);
        }

        void applyColor() {
            var graphic = GetComponent<Graphic>();
            var f = GetComponentInParent<SimpleUiFactory>();
            if (f == null) f = Singleton.instance<SimpleUiFactory>(false);
            if (graphic == null || f == null || f.usedColors == null) return;
            var c = f.usedColors;
            switch (_selectedColor) {
                case MaterialColorElem.Primary: graphic.color = c.colorPrimary; break;
                case MaterialColorElem.Error: graphic.color = c.colorWarningText; break;
                case MaterialColorElem.colorShadows: graphic.color = c.colorShadows; break;
                case MaterialColorElem.colorWarningText: graphic.color = c.colorWarningText; break;
            }
        }
    }
}
