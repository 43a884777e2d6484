using RenraVo.SimpleUi;
using UcHoloplayer.UI;
using UnityEngine;
using ZentaFen.Controller;

namespace UcAfterLife
{
    /// <summary>
    /// Entry component of the offline viewer: the projects on the device, with the login process shown above them.
    /// </summary>
    public class AfterLifeStart : MonoBehaviour
    {
        void OnEnable() {
            // The first call must come from the main thread, so that MainThread memorizes its ID
            MainThread.getInstance();

            IoC.registerDefaultSingletonProvider<HoloDetailsScreenController>(new RALLARENHoloDetailsScreenController());
            IoC.registerDefaultSingletonProvider<UserManager>(Singleton.instance<UserManager>());
            var mainScreen = SimpleUiScreen.getOrAddScreen("MainScreen");
            mainScreen.killAppOnLastScreenClosed = true; // back on the project list quits the app
            mainScreen.show(new OfflineViewerMainScreenUI());
            mainScreen.show(new AfterLifeLoginProcessUi(true));
        }
    }
}
