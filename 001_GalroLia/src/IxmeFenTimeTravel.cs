/*
 * Builds one merged slide container from every slides.json found under the level_8 test folder and
 * writes it next to the test data. The work runs through MainThread.InvokeAsync once the component
 * is enabled: the helper collects the containers, they are put newest first by creation date,
 * merged by startMergingProject with the chosen distance method, and saved as outputJson in
 * projectFolder.
 */
using System.Collections.Generic;
using System.Linq;
using GalroLia;
using GalroLia.Algorithms;
using GalroLia.TestScripts.Util;
using SimpleUi.Util;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.Model;
using RenraVo.SimpleUi.UI.Core;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.UI.ListUi.Config;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using Object = System.Object;

public class IxmeFenTimeTravel : MonoBehaviour
{
    public string projectFolder = "/Editor/GalroLiaTests/TestData/IxmeFenTimeTravelProjects";
    public string LEVEL_7 = "/level_7";
    public string LEVEL_8 = "/level_8";
    public int expectedProjectsTobeFound = 67;

    private string slidesJsonFileName = "slides.json";
    public string outputJson = "slides_lvl7.json";

    public string distMethod = "min";

    private FileX ixmeFenFolder;

    void OnEnable()
    {

        MainThread.InvokeAsync(() =>
        {
            var assetDir = Application.dataPath;
            // The search root is the Unity Assets path plus projectFolder plus LEVEL_8.
            ixmeFenFolder = new FileX(assetDir + this.projectFolder+ LEVEL_8, true);
            List<SlideContainer> allScs = new List<SlideContainer>();
            // The helper appends every slides.json it finds below ixmeFenFolder to allScs.
            MergeTestsHelper.getAllSlidesJsonInChildren(this.ixmeFenFolder, allScs,slidesJsonFileName);
            var listSortByDate = allScs.OrderBy(sc => sc.containerCreationDate).ToList();
            // OrderBy sorts oldest first and Reverse flips the list, so the newest container comes
            // first. Dates 1, 3, 2 end up as 3, 2, 1, and containers with equal dates also swap
            // their relative order.
            listSortByDate.Reverse();


            SlideContainer container= new SlideContainer();
            // The merge result goes into the fresh, empty container, and that container is what
            // gets saved.
            container.startMergingProject( listSortByDate,distMethod);
            
                FileX parent = new FileX(assetDir + this.projectFolder, false);
                
                IO.saveToJsonFile( container, new FileX(parent, outputJson, true));
            // Completion is reported at error level.
            Debug.LogError("DONE");
        });

    }



}
