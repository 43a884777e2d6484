/*
 * Takes a project id typed on the screen, loads that project's history list and every JSON slide
 * container in its histories folder, then picks the container whose file-name key matches the
 * first history entry's timestamp. Each hotspot in that container gets its x and y overwritten
 * from a slide with the same id found in another history entry's container. The edited container
 * is written to fixedSlides.json and the folder is opened. createUi wires the input to projectId
 * and the Fix button to OnFixClicked.
 */
using UnityEngine;
using System.Collections.Generic;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;

using UnityEngine.UI;

public class FixWaypointPosition : MonoBehaviour, UiScreen
{
    /// <summary>
    /// Set by the input field's callback and used by OnFixClicked to choose the project folder; it
    /// stays null until the field reports a value.
    /// </summary>
    string projectId;

    void OnEnable()
    {
        MainThread.getInstance();
    }
    public void createUi(SimpleUiScreen ui, SimpleUiFactory f,
       GameObject target)
    {
        var container = f.newDefaultVerticalContainer(target);
        container.aEx_addChild(f.newActionbar(ui, "Fixing Waypoint Position"));
        var descriptionContainer = container.aEx_addChild(f.newVerticalPanel(3));
        descriptionContainer.aEx_addChild(f.newInputFieldV2("Insert project id: ", 1f, "0",
            (vl) => { projectId = vl; return true; }, null, InputField.ContentType.Autocorrected));
        descriptionContainer.aEx_addChild(f.newButton("Fix", (c) =>
        {
            // The fix runs only when saveScreen returns true.
            if (ui.saveScreen())
            {
                OnFixClicked();
            }
        }));

        descriptionContainer.aEx_addChild(f.newButton("Open active folder", (c) =>
        {
            ShareHelper.openFile(LoadProjectExtension.getOuterZenterioFolder().getChild("histories").createDirIfNeeded());
        }));
    }

    void OnFixClicked()
    {
        var projectParentFolder = LoadProjectExtension.getOuterZenterioFolder().getChild("histories").getChild(projectId);
        var mainVersionList = projectParentFolder.getChild("history.txt").loadJsonFile<HoloVersionListResponse>();
        var scontainerList = new List<SlideContainer>();
        foreach (var child in projectParentFolder.getChildren())
        {
            if (child.isFile() && child.extension == "json")
            {
                var scContainer = child.loadJsonFile<SlideContainer>();
                // containerFileName is later compared with entry timestamps as strings, so the
                // file naming decides which container belongs to which history entry.
                scContainer.containerFileName = child.getFileName().Substring("_");
                scontainerList.Add(scContainer);
            }
        }

        // Entry 0 picks the container being edited; updateWpPos only searches entries from index 1
        // up.
        var firstTimeStamp = mainVersionList.data.entries[0].timestamp.ToString();
        
        Log.e("firstTimeStamp: " + firstTimeStamp );

        var liveSlideContainer = scontainerList.Find(x => x.containerFileName == firstTimeStamp);
        // Without a matching container nothing is written.
        if (liveSlideContainer == null)
        {
            Log.e("No slide container found for timestamp: " + firstTimeStamp);
            return;
        }

        Log.e("liveSlideContainer container filename: "+ liveSlideContainer.containerFileName);

        // Edit the values of the liveSlideContainer
        for (int i = 0; i < liveSlideContainer.slides.Count; i++)
        {
            var fpSlide = liveSlideContainer.slides[i];
            // Hotspots are changed in place, so the saved container carries the new coordinates.
            for (int j = 0; j < fpSlide.floorplanDetails.hotspotsV2.Count; j++)
            {
                var wp = fpSlide.floorplanDetails.hotspotsV2[j];

                // Search older entries 
                updateWpPos(fpSlide, wp, scontainerList, mainVersionList.data.entries);
            }
        }

        // Save this json
        var fixedFile = projectParentFolder.getChild("fixedSlides.json");
        IO.saveToJsonFile( liveSlideContainer, fixedFile);
        ShareHelper.openFile( projectParentFolder); 
    }

    void updateWpPos(Slide fpSlide, FloorplanItem wp, List<SlideContainer> scList, List<BaseHistory> entries)
    {
        // Walks backward and never reaches index 0; with 3 entries it checks index 2, then 1, and
        // stops at the first container holding a slide with the hotspot's sId.
        for (int i = entries.Count - 1; i > 0; i--)
        {
            var entry = entries[i];
            var scon = scList.Find(x => x.containerFileName == entry.timestamp.ToString());
            var odlSlide = LoadProjectExtension.getSlideForId(scon, wp.sId);
            if (odlSlide == null)
                continue;

            var odlFP = odlSlide.getFloorplanItem();

            // Only x and y are copied; other hotspot fields keep their values.
            wp.x = odlFP.x;
            wp.y = odlFP.y;
            break;
        }
    }

}
