/*
 * Shows a FixMissingWaypoint screen for rootFolder when enabled, using the singleton "MainScreen"
 * SimpleUiScreen, which is created if it is absent.
 */
using System;
using RenraVo.SimpleUi;
using UnityEngine;
using CoreUnityExtensionV2.CoreUnityExtensions;

[Obsolete("Use MainScreenToFix instead")]
public class MergeContainersHelper : MonoBehaviour {
	public string rootFolder = "D:/holos/Circa";
	private void OnEnable() {
		getMainScreen().show(new FixMissingWaypoint(rootFolder));
	}

	public static SimpleUiScreen getMainScreen()
	{
		GameObject gameObject = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
		return gameObject.aEx_GetOrAddComponent<SimpleUiScreen>();
	}

}
