using RenraVo.SimpleUi;
using UnityEngine;



public class AdminToolStart : MonoBehaviour {

  

    public static SimpleUiScreen getMainScreen() {
        return SimpleUiScreen.getOrAddScreen("MainScreen");
    }



    void OnEnable() {
        // Call our main thread singleton the first time, so that it gets its first
        //  call from the main thread. This is important, because it needs to memorize the
        //  main thread's ID
        MainThread.getInstance();

        var mainScreen = getMainScreen();
        mainScreen.show(new AdminToolScreen());
    }
}
