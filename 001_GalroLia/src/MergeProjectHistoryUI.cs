/*
 * Admin screen for a three-way merge of slide containers. Three buttons each load a JSON file into
 * the base, local or online field. The merge button passes all three to ManualFixesHelpers
 * together with a chosen output folder; each field is filled only by its own button, so a
 * container that was never loaded reaches the merge as null. Another button runs the local-photo
 * fix on one container, writes fixed_slides.json beside it and lists each changed slide's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Newtonsoft.Json;

using SFB;

using UcHoloplayer.DataModel;

using UcHoloplayer.TestScenes.ManualFixesForOurUsers;

using RenraVo.SimpleUi.Util;

using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.Events;




public class MergeProjectHistoryUI : UiScreen {
    SlideContainer baseSlideContainer;
    SlideContainer localContainer;
    SlideContainer onlineContainer;



    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
        var main = f.newDefaultVerticalContainer(target);

        main.aEx_addChild(f.newActionbar(ui, "Version Diff Summary", TextAnchor.MiddleLeft));

        // Main Controls
        var buttonBase = main.aEx_addChild(f.newButton("Open Base Slide Container", a => {
            openSlideContainer((SlideContainer sc, FileX file) => {
                baseSlideContainer = sc;
            });
        }));

        var buttonLocal = main.aEx_addChild(f.newButton("Open Local Slide Container", a => {
            openSlideContainer((SlideContainer sc, FileX file) => {
                localContainer = sc;
            });
        }));

        var buttonOnline = main.aEx_addChild(f.newButton("Open Online Slide Container", a => {
            openSlideContainer((SlideContainer sc, FileX file) => {
                onlineContainer = sc;
            });
        }));

        var buttonMerge = main.aEx_addChild(f.newButton("Merge", a => {
            // The folder dialog returns its result through the callback. A cancelled dialog gives
            // no paths, and nothing is merged.
            StandaloneFileBrowser.OpenFolderPanelAsync("Save Merged Slide Container", "", false, (string[] paths) => {
                if(paths == null || paths.Length == 0) { return; }
                var saveFile = new FileX(paths.First(), true);
                ManualFixesHelpers.doAMergeAndShowConflictsUiIfNeeded(saveFile, baseSlideContainer, localContainer, onlineContainer);
            });
        }));

        var buttonFixesLocalPhotos = main.aEx_addChild(f.newButton("Open Container to fix slides with local photos", a => {
            openSlideContainer((SlideContainer sc, FileX file) => {
                List<Slide> changedSlide = new List<Slide>();
                ManualFixesHelpers.fixNotUploadedSlideContainer(sc, ref changedSlide);
                var newFile = file.parentDir.getChild("fixed_slides.json", true);
                newFile.saveToJsonFile(sc);
                foreach(var slide in changedSlide) {
                    // Names are appended to the main container on each run, so repeated runs add
                    // further entries below the earlier ones.
                    main.aEx_addChild(f.newText(slide.slideName));
                }
            });
        }));
    }



    private void openSlideContainer(Action<SlideContainer, FileX> onComplete) {
        StandaloneFileBrowser.OpenFilePanelAsync("Open Slide Container", "", "", false, paths => {
            if(paths.Count() > 0) {
                var path = Uri.UnescapeDataString(paths.First());
                if(path.StartsWith("file:")) {
                    path = path.Substring("file://".Length);
                }
                var jsonFile = new FileX(path, true);
                // If the file is missing, this throws inside the dialog callback and onComplete is
                // never called.
                if(!jsonFile.isNotNullAndExists()) {
                    throw new Exception("did not find slide container json file: " + jsonFile);
                }

                var slideContainer = jsonFile.loadJsonFile<SlideContainer>() as SlideContainer;
                onComplete?.Invoke(slideContainer, jsonFile);
            }
        });
    }
}
