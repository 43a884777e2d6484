/*
 * When enabled, shows a history list for folderPath on the SimpleUiScreen of the shared
 * "MainScreen" object, creating the object or component if absent.
 */
using System;
using SimpleUi.Util;
using GalroLia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

[Obsolete("use MainScreenToFix")]
public class ProjectHistoryListUIV2 : MonoBehaviour
{
    public string folderPath = "D:/holos/Circa";

    void OnEnable()
    {
        getMainScreen().show(new ListHistoryJsonUI(folderPath));
    }

    public static SimpleUiScreen getMainScreen()
    {
        var mainScreen = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
        return mainScreen.aEx_GetOrAddComponent<SimpleUiScreen>();
    }
}
