/*
 * Loads a slide container JSON file, removes floorplan hotspots whose sId matches no slide in that
 * container, and saves the result next to the input file. The first button opens a file browser at
 * the projects folder and stores the one chosen file in jsonFile. The second button reads that
 * field, so a file has to be picked first; until then the button does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SFB;

using RenraVo.SimpleUi.UI.ListUi;

using RenraVo.SimpleUi.Util;

using RenraVo.SimpleUi;
using UnityEngine;



public class FixGeisterBild : UiScreen {
    private FileX jsonFile;



    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
        var main = f.newDefaultVerticalContainer(target);

        main.aEx_addChild(f.newActionbar(ui, "Fix geister build", true));

        var go1 = main.aEx_addChild(f.newVerticalPanel());

        go1.aEx_addChild(f.newButton("Load json", a => {

            var conf = new CrudListFactory.CrudListConfig(false, false, false);
            var extensions = new HashSet<string> { ".json", "json" };

            ui.show(new FileBrowserUiV2<FileXitem>(new FileXitem(LoadProjectExtension.getHoloProjectsFolder(), false), conf, extensions, (sui, selectedItems) => {
                // Any selection other than exactly one item leaves jsonFile unchanged and keeps
                // the browser open. The callback returns true in every case.
                if(selectedItems.Count() == 1) {
                    jsonFile = selectedItems.First().first as FileX;
                    sui.cancelAndCloseScreen();
                }
                return true;
            }));
        }));

        var go2 = go1.aEx_addChild(f.newButton("load slideContainer & fixed geister bild!", (a) => {
            if(jsonFile == null) { return; }

            var sc = jsonFile.loadJsonFile<SlideContainer>();
            SimpleUi.UI.Toast.show("Done loading slide container", 16, 1.5f);

            var fps = sc.getFloorplanSlides();
            for(int i = 0; i < fps.Count; i++) {
                var fp = fps[i];
                if(fp.floorplanDetails != null && !fp.floorplanDetails.hotspotsV2.isNullOrEmpty()) {
                    // Hotspots to drop are collected first and removed after the scan. Removing
                    // from hotspotsV2 while indexing it with j would skip the element after each
                    // removed one.
                    var wpToRemove = new List<FloorplanItem>();
                    for(int j = 0; j < fp.floorplanDetails.hotspotsV2.Count; j++) {
                        var wp = fp.floorplanDetails.hotspotsV2[j];
                        if(sc.getSlideForId(wp.sId) == null) {
                            Log.e("FP=" + fp + ",found geister bild! wp=" + wp.sId, null);
                            wpToRemove.Add(wp);
                        }
                    }

                    Log.e("in floor plan= " + fp.slideName + " found " + wpToRemove.Count + " geisterBild!", null);
                    Log.e("#1 Floorplan  wp before removing geister bild=" + fp.floorplanDetails.hotspotsV2.Count, null);
                    for(int j = 0; j < wpToRemove.Count; j++) {
                        var wp = wpToRemove[j];
                        fp.floorplanDetails.hotspotsV2.Remove(wp);
                    }
                    Log.e("#2 Floorplan  wp _after_ removing geister bild=" + fp.floorplanDetails.hotspotsV2.Count, null);
                }
            }

            // The output always has the same file name in the input's folder. The source JSON
            // itself is not written back.
            jsonFile.parentDir.getChild("fixed_geisterBild_slides.json", true).saveToJsonFile(sc);
            jsonFile.parentDir.openInExternalApp();
        }));
    }
}
