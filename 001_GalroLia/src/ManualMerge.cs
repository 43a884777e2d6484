/*
 * Runs a three-way merge of three slide containers from the target folder outside the online sync
 * flow. The screen checks that all three files exist and otherwise shows which are missing and a
 * close button. The MERGE button wraps each container, merges with base as the common ancestor,
 * and either hands conflicts to MergeConflictUIV2 or finalizes directly; both paths write
 * merged_slides.json.
 */
using System;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
/*
 * Mimic the steps of merging SlideContainers of the OnlineSync features
 * 
 * Loads base.json, local.json and online.json from the target folder,
 * merges them by hand and saves the result as merged_slides.json
 */
public class ManualMerge : UiScreen {
    
    private const String onlineJson = "online.json";
    private const String baseSlideJson = "base.json";
    private const String localJson = "local.json";
    private long projId;
    private FileX targetProjectFolder;
    private Project localProject;

    public ManualMerge(FileX rootFolder) {
        this.targetProjectFolder = rootFolder;
        localProject = new Project();
    }

    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
        GameObject container = f.newDefaultVerticalContainer(target);
        container.aEx_addChild(f.newActionbar(ui, "Manually Merge SlideContainer"));

        GameObject otherContainer = container.aEx_addChild(f.newVerticalPanel());

        var localPath = targetProjectFolder.getChild(localJson);
        var apiPath = targetProjectFolder.getChild(baseSlideJson);
        var onlinePath = targetProjectFolder.getChild(onlineJson);

        // Each flag is true when its file is missing, and the message below prints these three
        // flags.
        var localPathIsNotValid = !localPath.isNotNullAndExists();
        var apiPathIsNotValid = !apiPath.isNotNullAndExists();
        var onlinePathIsNotValid = !onlinePath.isNotNullAndExists();

        if (localPathIsNotValid || apiPathIsNotValid || onlinePathIsNotValid) {
            Log.e("Can't do merge! can't find slides.json");
            otherContainer.aEx_addChild(f.newText("Missing slides.json for base: " + apiPathIsNotValid + ",local: " + localPathIsNotValid + ",online: " + onlinePathIsNotValid));
            otherContainer.aEx_addChild(f.newButton("Close Screen", delegate {
                ui.cancelAndCloseScreen();
            }));
            return;
        }
        // Loaded once while the screen is built; the MERGE button works on these same objects each
        // time it is pressed.
        var localSlideContainer = localPath.loadJsonFile<SlideContainer>();
        var baseSlideContainer = apiPath.loadJsonFile<SlideContainer>();
        var onlineSlideContainer = onlinePath.loadJsonFile<SlideContainer>();


        otherContainer.aEx_addChild(f.newButton("MERGE", delegate {

            if ( localSlideContainer == null || baseSlideContainer == null || onlineSlideContainer == null) {
                Log.e("Can't do merge! can't load slide container");
                return;
            }
            var projMerge = new MergeManager();

            var localP = new SlideContainerMergeable(localSlideContainer);
            var baseMergeable = new SlideContainerMergeable(baseSlideContainer);
            var onlineP = new SlideContainerMergeable(onlineSlideContainer);

            // A false result is only logged; finalizing and saving still go ahead.
            if ( !MergeExtensions.merge(baseMergeable, localP, onlineP, projMerge)) {
                Debug.LogError("The server reported a merge confl. but the slideContainer merge said that no merge was needed");
            }

            // The conflict screen gets the base container through this project.
            localProject.setSlideContainer(baseSlideContainer);

            //if has conflicts
            if (projMerge.hasMergeConflicts()) {
                // A placeholder editor whose only set field is the name, needed to open the
                // conflict screen.
                var tempLastEditor = new LastEditor();
                tempLastEditor.name = "Test last editor";
                SimpleUiScreen.getOrAddScreen("MergeUi").show(new MergeConflictUIV2(localProject, projMerge, tempLastEditor, delegate {
                    // Finalizing waits until the conflict screen calls back, so the saved file
                    // reflects the conflict resolutions.
                    baseSlideContainer = baseMergeable.finalizeSCMerge();

                    targetProjectFolder.getChild("merged_slides.json").saveToJsonFile(baseSlideContainer);
                }));
            } else {
                baseSlideContainer = baseMergeable.finalizeSCMerge();
                targetProjectFolder.getChild("merged_slides.json").saveToJsonFile(baseSlideContainer);
            }
        }));

        otherContainer.aEx_addChild(f.newButton("Open folder: " + targetProjectFolder.getFileName(), delegate {
            targetProjectFolder.openInExternalApp();
            ui.saveAndCloseScreen();
        }));



    }

}
