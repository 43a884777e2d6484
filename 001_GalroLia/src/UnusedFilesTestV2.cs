/*
 * Shows a one-button screen that deletes files not needed by a stored project. When the UI object
 * is built, it loads projectDescr.json and slides.json from the folder named by projectId under
 * the holo projects folder. The button runs AlgoCollectAllNotNeededFiles.removeNotNeededFiles for
 * each slide in the container's slides list and then opens the project folder externally.
 */
using GalroLia;
using GalroLia.Algorithms;
using RenraVo.SimpleUi;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;

public class UnusedFilesTestV2 : MonoBehaviour
{
    private string scPath = "hugeJson.json";

    void Start()
    {
        var m = MainThread.getInstance();
    }

    /// <summary>
    /// Shows the UI on the shared singleton "MainScreen".
    /// </summary>
    private void OnEnable()
    {
        getMainScreen().show(new UnusedFilesTestV2UI());
    }

    public static SimpleUiScreen getMainScreen()
    {
        var go = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
        return go.aEx_GetOrAddComponent<SimpleUiScreen>();
    }
}

class UnusedFilesTestV2UI : UiScreen
{
    Project project;
    SlideContainer slideContainer;


    string projectId = "5739136209125376";

    /// <summary>
    /// Both JSON files are read here, when OnEnable constructs the screen, before any button is
    /// pressed.
    /// </summary>
    public UnusedFilesTestV2UI()
    {
        FileX holoProjectsFolder = LoadProjectExtension.getHoloProjectsFolder();
        FileX projectFolder = holoProjectsFolder.getChild(projectId, true);

        FileX scJson = projectFolder.getChild("projectDescr.json", true);

        project = scJson.loadJsonFile<Project>();

        FileX mainSlideContainer = projectFolder.getChild("slides.json", true);
        slideContainer = mainSlideContainer.loadJsonFile<SlideContainer>();
    }


    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
    {
        var container = f.newDefaultVerticalContainer(target);

        container.aEx_addChild(f.newActionbar(ui, "Test unused files", false));
        var vp = container.aEx_addChild(f.newVerticalPanel());

        vp.aEx_addChild(f.newButton("Delete unused images", (v) => {
            // Each entry of slideContainer.slides is passed with the same project folder, resolved
            // again for every slide.
            foreach (Slide slide in slideContainer.slides)
            {
                AlgoCollectAllNotNeededFiles.removeNotNeededFiles(slide, LoadProjectExtension.getHoloProjectsFolder().getChild(projectId, true));
            }
            // Afterwards the project's folder is opened externally so the remaining files can be
            // checked.
            LoadProjectExtension.getProjectFolder(project, true).openInExternalApp();
        }));



    }
}
