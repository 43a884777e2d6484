/*
 * Loads every slide*.json file in a chosen folder and compares the files with
 * VersionDiffCalculator, either as a sequence or as a chosen pair. Opening a folder fills slides
 * and sets i to the last index. Each Next Diff compares slides[i] with slides[i-1] and moves i
 * down one, so the walk runs from the end of the folder listing to its start. Each loaded file
 * also gets a checkbox that adds it to or removes it from slideDic; Compare selected uses slideDic
 * when exactly two are ticked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using SFB;

using UcHoloplayer.Controller;

using RenraVo.SimpleUi.Util;

using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.Events;




public class ProjectDiffUI : UiScreen {
    List<SlideContainer> slides;
    int i;
    Dictionary<string, SlideContainer> slideDic = new Dictionary<string, SlideContainer>();
    GameObject tableGO;
    GameObject resetButton;

    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
        var main = f.newDefaultVerticalContainer(target);

        main.aEx_addChild(f.newActionbar(ui, "Merge", TextAnchor.MiddleLeft));

        // Main Controls
        var buttonOpen = main.aEx_addChild(f.newButton("Open folder with slide... .json", a => {
            openSlideContainer(f, target, scs => {
                MonoCommandFactory.execOnNextUpdate(target, () => {
                    slides = scs;
                    // With three files, i starts at 2. Next Diff first compares 2 with 1, then 1
                    // with 0; the third press finds i at 0 and adds the reset button instead.
                    i = slides.Count() - 1;
                });
            });
        }));

        var buttonNext = main.aEx_addChild(f.newButton("Next Diff", a => {
            if(slides == null) return;
            if(slides.Count() > 1 && i >= 1) {
                SlideContainer slideB = slides[i];
                SlideContainer slideA = slides[i - 1];

                VersionDiffCalculator.calcDifferences(slideB, slideA, null, null);
                i--;
            } else if(resetButton == null) {
                resetButton = main.aEx_addChild(f.newButton("All slides compared, Reset count", d => {
                    i = slides.Count() - 1;
                }));
            }
        }));


        var buttonCompareSelected = main.aEx_addChild(f.newButton("Compare selected", a => {

            if(slideDic.Keys.Count == 2) {

                // First and Last of the key set give the two ticked entries. Their order follows
                // the dictionary's enumeration, which is not guaranteed to match the order in
                // which they were ticked.
                SlideContainer slideA = slideDic.getValue(slideDic.Keys.First(), null);
                SlideContainer slideB = slideDic.getValue(slideDic.Keys.Last(), null);
                VersionDiffCalculator.calcDifferences(slideA, slideB, slideDic.Keys.First(), slideDic.Keys.Last());
            } else {
                SimpleUi.UI.Toast.show("Select 2 slides");
            }

        }));

        tableGO = main.aEx_addChild(f.newVerticalPanel());
    }



    private void openSlideContainer(SimpleUiFactory f, GameObject target, Action<List<SlideContainer>> onComplete) {
        StandaloneFileBrowser.OpenFolderPanelAsync("Open Slide Container", "", false, paths => {

            if(paths == null || !paths.Any()) return;
            var slideFolder = new FileX(paths.First(), true);

            var fullPaths = new List<string>();
            foreach(var path in slideFolder.getChildren()) {

                // Only file names that contain "slide" and end in ".json" are kept. The match is
                // case-sensitive, so names ending in ".JSON" are skipped.
                if(path.getFileName().Contains("slide") && path.getFileName().EndsWith(".json")) {

                    fullPaths.Add(path.getFullPath());
                }
            }

            MonoCommandFactory.execOnNextUpdate(f, () => {
                var sliceContainerList = new List<SlideContainer>();
                foreach(var path in fullPaths) {
                    var oPath = Uri.UnescapeDataString(path);
                    if(oPath.StartsWith("file:")) {
                        oPath = oPath.Substring("file://".Length);
                    }
                    var scFile = new FileX(oPath, true);
                    if(!scFile.isNotNullAndExists()) {
                        throw new Exception("did not find slide container json file: " + scFile);
                    }
                    var sc = scFile.loadJsonFile<SlideContainer>() as SlideContainer;
                    sliceContainerList.Add(sc);
                    // Each checkbox keys slideDic by file name. The lambda captures this
                    // iteration's scFile and sc, so every checkbox refers to its own file.
                    tableGO.aEx_addChild(f.newCheckbox("Slide: " + scFile.getFileName(), false, null, isOn => {
                        if(!isOn) {
                            if(slideDic.ContainsKey(scFile.getFileName())) {
                                slideDic.Remove(scFile.getFileName());
                            }
                        } else {
                            slideDic.AddOrReplace(scFile.getFileName(), sc);
                        }
                        return true;
                    }));
                }
                onComplete?.Invoke(sliceContainerList);
            }, 1, 1, 0);
        });
    }
}
