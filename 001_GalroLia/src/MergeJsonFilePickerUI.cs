/*
 * Shows a PickJsonsToMerge screen for rootFolder when enabled, on the singleton "MainScreen"
 * SimpleUiScreen, which is added if missing.
 */
using RenraVo.SimpleUi;
using UnityEngine;
using CoreUnityExtensionV2.CoreUnityExtensions;

public class MergeJsonFilePickerUI : MonoBehaviour {
	public string rootFolder = "D:/holos/ARMOB-3623";
	private void OnEnable() {
		getMainScreen().show(new PickJsonsToMerge(rootFolder));
	}

	public static SimpleUiScreen getMainScreen()
	{
		GameObject gameObject = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
		return gameObject.aEx_GetOrAddComponent<SimpleUiScreen>();
	}

}
