/*
 * Builds an HDR settings screen with two radio options backed by JobWalkSettings, a note and an OK
 * button. showHDRInfoScreen stores the completion callback in a static field, then attaches this
 * component to the shared "HDRInfoScreen" singleton object; RequireComponent makes Unity add a
 * SimpleUiScreen alongside it. Choosing an option writes the HDR flag immediately. OK records that
 * the info screen was shown, closes the screen, runs the stored callback and destroys the
 * singleton object. Cancel only destroys the object, so the callback does not run.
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

    [Obsolete("Use HDRInfoScreenUIV2 instead", true)]
    [RequireComponent(typeof(SimpleUiScreen))]
    internal class HDRInfoScreenUI : MonoBehaviour, UiScreen
    {
      /// <summary>
      /// Static, so it holds the callback from the latest showHDRInfoScreen call across instances;
      /// a second call replaces the first.
      /// </summary>
      static Action m_onSaved;

      public static void showHDRInfoScreen(Action onSaved)
      {
        // Stored before the component is added, so it is in place by the time the OK button reads
        // it.
        m_onSaved = onSaved;
        var uiGo = Singleton.GetOrAddGOSingleton("HDRInfoScreen");
        uiGo.GetOrAddComponent<HDRInfoScreenUI>();
      }

      public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
      {
        var container = f.newDefaultVerticalContainer(target);
        container.addChild(f.newActionbar("Image Quality", f.usedColors.colorPrimary, ui));
        UIHelperClass.addRowOnVerticalPanel(f, container, f.newTextCaption("Please choose your HDR setting:"), 0.1f);
        UIHelperClass.addRowOnVerticalPanel(f, container, f.newTextCaption("HDR will improve image quality, but slow down the image taking process. HDR only works properly when a tripod is used.", 14), 0.1f);

        var radioGroup = container.addChild(f.newVerticalPanel());

        f.setupAsToggleRadioGroup(radioGroup);
        var hdrOffTextGO = f.newTextCaption("HDR Off");
        var hdrOffLongTextGO = hdrOffTextGO.addChild(f.newTextCaption("Recommended for fast image taking without tripod.", 14));
        // Each callback gets the button's new checked state. False returns true without touching
        // settings; true returns whether setHDREnabled accepted the change. Selecting HDR Off
        // passes true, so setHDREnabled(false) is called.
        var hdrOffButtonGO = radioGroup.addChild(UIHelperClass.newRadioButtonWithIcon(f, hdrOffTextGO, IconHelper.getHDRImgOffGO(f), !JobWalkSettings.getHDREnabled(), (turnOffHdr) => {
          if(!turnOffHdr) return true;
          if(JobWalkSettings.setHDREnabled(!turnOffHdr)) return true;
          return false;
        }));

        var hdrOnTextGO = f.newTextCaption("HDR On");
        var hdrOnLongTextGO = hdrOnTextGO.addChild(f.newTextCaption("Recommended for higher image quality, when a tripod is used", 14));
        var hdrOnButtonGO = radioGroup.addChild(UIHelperClass.newRadioButtonWithIcon(f, hdrOnTextGO, IconHelper.getHDRImgOnGO(f), JobWalkSettings.getHDREnabled(), (turnOnHdr) => {
          if(!turnOnHdr) return true;
          if(JobWalkSettings.setHDREnabled(turnOnHdr)) return true;
          return false;
        }));

        string pleaseNote = "You will able to turn HDR on/off for every image by tapping the HDR icon.";
        UIHelperClass.addRowOnVerticalPanel(f, container, UIHelperClass.getPleaseNoteGO(f, pleaseNote), 0.1f);

        container.addChild(addOKButton(ui, f));

        target.GetOrAddComponent<OnCancelListener>().onCancel = () => { return Singleton.GetOrAddGOSingleton("HDRInfoScreen").destroy(); };
      }

      private GameObject addOKButton(SimpleUiScreen ui, SimpleUiFactory f)
      {
        GameObject fillContainer = f.newHorizontalPanel();
        fillContainer.addChild(f.newPlaceholder(0.7f));
        fillContainer.addChild(f.newButton("OK", 0.3f, f.usedColors.colorAccent, (g) => {
          JobWalkSettings.setHDRInfoscreenShown(true);
          ui.saveAndCloseScreen();
          // InvokeIfNotNull lets showHDRInfoScreen be called with a null callback.
          m_onSaved.InvokeIfNotNull();
          Singleton.GetOrAddGOSingleton("HDRInfoScreen").destroy();
        }));
        fillContainer.addChild(f.newPlaceholder(0.1f));
        return fillContainer;
      }
    }

#pragma warning restore 612, 618 // SuppressMessage obsolete because this is the old ui
}
