/*
 * On Start, shows a screen that loads a project description from a fixed folder under the projects
 * folder and zips the project folder into test.holo there. The zip callback points the project's
 * path at that archive, logs the resulting project folder and opens the projects folder in an
 * external app.
 */
using SimpleUi.Util;
using UcHoloplayer.DataModel;
using UcSimpleUi;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEditor;
using UcHoloplayer.UI;
using SimpleUi;

public class TestHoloZipExec : MonoBehaviour
{
  public TestHoloZipExec()
  {
  }

  public static SimpleUiScreen getMainScreen()
  {
    return SimpleUiScreen.getOrAddScreen("MainScreen");
  }

  void Start()
  {
    MainThread.getInstance();

    getMainScreen().show(new TestHoloZip());
  }
}

class TestHoloZip : UiScreen
{
  public TestHoloZip()
  {
  }

  public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
  {

    var p = new Project();
    var projectDescr = LoadProjectExtension.getHoloProjectsFolder().getChild("5078829846495232").getChild("projectDescr.json");

    // The Project created above is replaced by the loaded description.
    p = HoloLoader.loadProjDescFromFile(projectDescr);

    var targetZipFile = LoadProjectExtension.getHoloProjectsFolder().getChild("test.holo");

    p.zipProjectFolder(targetZipFile, null, (ZipFileX a) =>
    {
      var zip = targetZipFile as ZipFileX;
      p.updateProjectPathV2(zip);

      Log.e("project folder: " + LoadProjectExtension.getProjectFolder(p));

      LoadProjectExtension.getHoloProjectsFolder().openInExternalApp();

    });
  }
}
