/*
 * Opens the merge conflict UI with test data. On enable a MonoBehaviour shows a screen with a
 * START button, and that button loads base, local and online containers for one slide, wraps them
 * as mergeables and finalizes the base merge. It then shows the conflict UI with a new manager, a
 * test editor and an empty completion callback.
 */
using UnityEngine;
using UnityEditor;
using ZXing;
using UC_aEx;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UC_aEx.UnitTests;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcHoloplayer.TestScripts;
using UcSimpleUiExternalLibs.JsonNewtsoft;

namespace UcHoloplayer.TestScenes {
    public class MergeConflictUiTest: MonoBehaviour {

        public MergeConflictUiTest() {
        }

        private void OnEnable() {
            Project project = new Project();
            project.name = "Test Project";

            getMainScreen().show(new MergeConflictUiTestV2());
        }

        /// <summary>
        /// Gets or creates the MainScreen object and its SimpleUiScreen, so repeated calls reuse
        /// one screen.
        /// </summary>
        public static SimpleUiScreen getMainScreen() {
            GameObject go = "MainScreen".aEx_GetOrAddGOSingleton();
            return go.aEx_GetOrAddComponent<SimpleUiScreen>();
        }

        class MergeConflictUiTestV2: UiScreen {
            public MergeConflictUiTestV2() {
            }

            public void createUi(
                    SimpleUiScreen ui,
                    SimpleUiFactory f,
                    GameObject target
                    ) {

                GameObject view = f.newDefaultVerticalContainer(target);

                view.aEx_addChild(f.newButton("START", (details) => {
                    FileX projectDataFolder = UcHoloplayerTestHelper.getFolderContainingAllTestAssets();
                    // The single-slide JSON set is resolved relative to the shared test assets
                    // folder.
                    FileX jsonTestFolder = new FileX(projectDataFolder, "/SlideJsonsMergeTest/oneSlide");

                    SlideContainer baseSlideContainer = new FileX(jsonTestFolder, "baseSlide.json").loadJsonFile<SlideContainer>();
                    SlideContainer localSlideContainer = new FileX(jsonTestFolder, "localSlide.json").loadJsonFile<SlideContainer>();
                    SlideContainer onlineSlideContainer = new FileX(jsonTestFolder, "onlineSlide.json").loadJsonFile<SlideContainer>();
                    MergeManager manager = new MergeManager();
                    SlideContainerMergeable baseContainerMergeable = new SlideContainerMergeable(baseSlideContainer);
                    SlideContainerMergeable localSCMergeable = new SlideContainerMergeable(localSlideContainer);
                    SlideContainerMergeable onlineSCMergeable = new SlideContainerMergeable(onlineSlideContainer);
                    // Finalizing replaces baseSlideContainer before the UI is shown.
                    baseSlideContainer = baseContainerMergeable.finalizeSCMerge();
                    var user = new LastEditor();
                    user.name = "bluub";
                    Project project = new Project();

                    ui.show(new MergeConflictUIV2(
                                project,
                                manager,
                                user,
                                () => {
                                }
                                    ));
                }));
            }
        }
    }
}
