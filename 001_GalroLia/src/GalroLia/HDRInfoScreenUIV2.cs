/*
 * Shows the HDR settings screen from the "HDRInfoScreenUIV2" prefab, binding two checkboxes in a
 * radio group to the HDR flag in JobWalkSettings, plus an OK button. The static callback set by
 * showHDRInfoScreen runs only when OK is pressed, after the info-screen-shown flag is saved and
 * the screen is closed. Cancelling just destroys the shared "HDRInfoScreen" object.
 */
using System;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia
{

#pragma warning disable 612, 618 // SuppressMessage obsolete because this is the old ui
    [RequireComponent(typeof(SimpleUiScreen))]
    internal class HDRInfoScreenUIV2 : MonoBehaviour, UiScreen
    {
      static Action m_onSaved;
      private GameObject uiGo;
      private UiInjectionLinkMap uiMap;

      public static void showHDRInfoScreen(Action onSaved)
      {
        m_onSaved = onSaved;
        var uiGo = Singleton.GetOrAddGOSingleton("HDRInfoScreen");
        uiGo.GetOrAddComponent<HDRInfoScreenUIV2>();
      }

      public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
      {
        uiGo = target.addChild(IO.loadPrefab("HDRInfoScreenUIV2"));

        uiMap = uiGo.createUiInjectionLinkMap();

        // The panel holding both checkboxes is set up as a toggle radio group before either
        // checkbox is configured.
        var radioGroup = uiMap.getTargetComp<GameObject>("radioVerticalPanel");

        f.setupAsToggleRadioGroup(radioGroup);

        // Unchecking returns true with no setting change; checking writes HDR off and reports
        // whether the write succeeded.
        uiMap.setupToggleCheckbox("checkbox-hdrOff", !JobWalkSettings.getHDREnabled(), (turnOffHdr) => {
          if(!turnOffHdr) return true;
          if(JobWalkSettings.setHDREnabled(!turnOffHdr)) return true;
          return false;
        });

        uiMap.setupToggleCheckbox("checkbox-hdrOn", JobWalkSettings.getHDREnabled(), (turnOnHdr) => {
           if(!turnOnHdr) return true;
           if(JobWalkSettings.setHDREnabled(turnOnHdr)) return true;
           return false;
         });

        uiMap.setupButton("button-ok", (g) => {
          JobWalkSettings.setHDRInfoscreenShown(true);
          ui.saveAndCloseScreen();
          m_onSaved.InvokeIfNotNull();
          Singleton.GetOrAddGOSingleton("HDRInfoScreen").destroy();
        });

        target.GetOrAddComponent<OnCancelListener>().onCancel = () => { return Singleton.GetOrAddGOSingleton("HDRInfoScreen").destroy(); };
      }
    }
#pragma warning restore 612, 618 // SuppressMessage obsolete because this is the old ui
}
