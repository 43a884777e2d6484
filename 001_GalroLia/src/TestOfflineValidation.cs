/*
 * On Start, shows a screen that loads the project description and slides.json for the given id
 * from the projects folder. It attaches the slides to the project and brings them up to date with
 * updateToLatestDatamodel. It then opens the project folder externally and runs the offline
 * validation of all slides against that folder.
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

public class TestOfflineValidation : MonoBehaviour {

  public TestOfflineValidation()
  {
  }

  public static SimpleUiScreen getMainScreen()
  {
    return SimpleUiScreen.getOrAddScreen("MainScreen");
  }

  void Start()
  {
    MainThread.getInstance();

    getMainScreen().show(new ValidateAllAssetsTest("5078829846495232"));
  }
}

class ValidateAllAssetsTest : UiScreen
{
  private string projectId;

  public ValidateAllAssetsTest(string v)
  {
    this.projectId = v;
  }

  public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
    {
    var p = new Project();
    var projectDescr = LoadProjectExtension.getHoloProjectsFolder().getChild(projectId).getChild("projectDescr.json");

    p = HoloLoader.loadProjDescFromFile(projectDescr);

    var sc = LoadProjectExtension.getHoloProjectsFolder().getChild(projectId).getChild("slides.json");
    SlideContainer slideContainer = sc.loadJsonFile<SlideContainer>();
    // setSlideContainer runs before updateToLatestDatamodel, so the update receives a project that
    // already holds this container.
    p.setSlideContainer(slideContainer);
    slideContainer.updateToLatestDatamodel(p);


    LoadProjectExtension.getProjectFolder(p).openInExternalApp();


    bool isValid = slideContainer.validateAllSlidesToWorkOfflineV2(p, LoadProjectExtension.getProjectFolder(p));
    
  }



}
