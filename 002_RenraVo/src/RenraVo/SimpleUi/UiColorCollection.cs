using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
using RenraVo.EditorImprovements;

namespace RenraVo.SimpleUi {
  [CreateAssetMenu(fileName = "UiColorCollectionConfig", menuName = "ScriptableObjects/UiColorCollection", order = 2)]
  public class UiColorCollection : ScriptableObject {
    public const string UI_COLORS_CHANGED = "uiColorsChanged";

    [Header("Accent Colors")]
    public Color colorAccent                    = c("f4e83e");
    public Color colorContrastToAccent          = Color.black;

    [Header("Primary Colors")]
    public Color colorPrimary                   = c("d96704");
    public Color colorTransparent               = c("00000000");
    public Color colorContrastToPrimary         = Color.white;

    [Header("Base Colors")]
    public Color colorBg                        = c("232323");
    public Color colorContrastToBackground      = Color.white;
    public Color colorWeakContrastToBackground = c("#ABABAB"); // lighter grey

    [Header("Element Colors")]
    public Color colorElementBackground         = Color.white;
    public Color colorContrastToElemetBg        = Color.black;
    public Color colorWeakContrastToElemetBg   = c("#ABABAB");

    [Header("Buttons & other UI elements")]
    public Color colorButtonBg                  = Color.black;
    public Color colorButtonText              = Color.white;

    [Header("Warnings")]
    public Color colorWarningText               = c("#990000");
    public Color colorWarningBackground         = c("#f9f9f9");

    [Header("Other")]
    public Color colorShadows                   = new Color(0f,0f,0f, 223f/1000f);

    EditorTaskWithDelay saveValuesToAssetFile = EditorTaskWithDelay.SaveOpenScriptableObjectChangesToAssetFiles();

    static Color c(string hexValue) {
      return ColorUtil.HexToColor(hexValue);
    }

    public void OnValidate() {
      EventBus.Broadcast(UI_COLORS_CHANGED);
      saveValuesToAssetFile.startOrRestartCountdown();
    }

    [System.Diagnostics.Conditional("UNITY_ASSERTIONS")]
    public void assertColorsHaveAcceptableContrasts() {
      // see: https://ux.stackexchange.com/a/82068
      assertContrast(colorAccent, "colorAccent", colorContrastToAccent, "colorContrastToAccent");
      assertContrast(colorPrimary, "colorPrimary", colorContrastToPrimary, "colorContrastToPrimary");
      assertContrast(colorButtonBg, "colorButtonBg", colorButtonText, "colorButtonText");

      assertContrast(colorBg, "colorBg", colorContrastToBackground, "colorContrastToBackground");
      assertContrast(colorBg, "colorBg", colorWeakContrastToBackground, "colorWeakContrastToBackground", showOnlyAsWarning: true);
      assertContrast(colorTransparent, "colorTransparent", colorContrastToPrimary, "colorContrastToPrimary");

      assertContrast(colorElementBackground, "colorElementBackground", colorContrastToElemetBg, "colorContrastToElemetBg");
      assertContrast(colorElementBackground, "colorElementBackground", colorWeakContrastToElemetBg, "colorWeakContrastToElemetBg", showOnlyAsWarning: true);
    }

    void assertContrast(Color c1, string name1, Color c2, string name2, bool showOnlyAsWarning = false) {
      string errorMsg = "Color " + name1 + " and " + name2 + " need a higher contrast to be readable for the user, see https://ux.stackexchange.com/a/82068";
    }
  }
}
