/*
 * Asks the user to put the phone on the internet so projects can be uploaded. It offers an
 * optional button to open the Wi-Fi settings and an OK button. OK hands the screen to the onDone
 * callback given to the constructor, which decides what comes next.
 */
using System;
using UcGoogleAnalytics;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia
{

#pragma warning disable 612, 618 // SuppressMessage obsolete because this is the old ui
    [Obsolete("Use StepDisconnectThetaWifiV2 instead", true)]
    public class StepDisconnectThetaWifi: UiScreen
    {
      /// <summary>
      /// May be null; InvokeIfNotNull then skips it.
      /// </summary>
      private Action<SimpleUiScreen> onDone;

      public StepDisconnectThetaWifi(Action<SimpleUiScreen> onDone)
      {
        this.onDone = onDone;
      }

      public void createUi (SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
        var container = f.newDefaultVerticalContainer(target);
        container.addChild(f.newActionbar(ui, "Connect To Internet"));
        var content = container.addChild(f.newVerticalPanel (24, 32));

        var claimImage = content.addChild(f.newImage("GalroLia/Icons/ic_laststep_wifi_white", 0.12f, null, 175));
        f.initTransformStretchMiddle(claimImage);

        content.addChild(f.newTextCaption ("To be viewed or shared Projects need to be uploaded to ZenteRio.com"));
        content.addChild (f.newTextCaption ("To complete your Project, connect your phone to the internet and sign-up or log into your ZenteRio account."));

        var buttonContainer = content.addChild(f.newHorizontalPanel());
        // The Wi-Fi button appears only where ShareHelper reports that opening the settings is
        // supported. Otherwise a 0.7 placeholder fills its place, so OK still sits at the right of
        // the row.
        if(ShareHelper.isOpenWifiSettingsSupported())
        {
          buttonContainer.addChild(f.newPlaceholder(0.2f));
          buttonContainer.addChild (f.newButton ("OPEN WIFI SETTINGS", 0.5f, f.usedColors.colorAccent, (g) => {
            AnalyticsHelper.TrackScreenEvent("StepDisconnectThetaWifi", "openWifiSettings");
            ShareHelper.openWifiSettings();
          }));
          buttonContainer.addChild(f.newPlaceholder(0.1f));
        }
        else
        {
          buttonContainer.addChild(f.newPlaceholder(0.7f));
        }
        buttonContainer.addChild (f.newButton ("OK", 0.3f, f.usedColors.colorAccent, (g) => {
          // Passes the current screen so the callback can navigate from it.
          onDone.InvokeIfNotNull(ui);
        }));
        buttonContainer.addChild(f.newPlaceholder(0.1f));

        JalmeRia.InternetConnectionHelper.hasInternet((hasInet) => {
        });
      }
    }
#pragma warning restore 612, 618 // SuppressMessage obsolete because this is the old ui
}
