/*
 * On enable, shows a download screen for a placeholder project named "Test Project" on the shared
 * MainScreen object. getMainScreen finds or creates that object and its SimpleUiScreen component.
 */
using UcAfterLife;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.UI;

namespace UcHoloplayer.UI
{
public class TestUIHelper : MonoBehaviour {

	void OnEnable(){
		Project dummyProject = new Project ();
		dummyProject.name = "Test Project";

		TestUIHelper.getMainScreen ().show( new DownloadUIScreenV2( dummyProject, null, null ), false );
	}

    public static SimpleUiScreen getMainScreen () {
	GameObject mainGameObj = Singleton.aEx_GetOrAddGOSingleton ("MainScreen");
	return mainGameObj.aEx_GetOrAddComponent<SimpleUiScreen> ();
    }

}
}
