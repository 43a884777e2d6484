/*
 * Sets up a merge test scene, where a MonoBehaviour shows a screen whose buttons run three-way
 * merges of base, local and online slide containers loaded from JSON files in a test folder. Each
 * test first calls initTest with its subfolder; this creates a new MergeManager and reloads all
 * three containers into shared fields, so each run starts from freshly loaded files. The merge
 * itself runs inside the preprocessing callback, which wraps the containers as mergeables, reads
 * conflicts from the manager, and replaces the local container with the result of the base
 * mergeable's finalizeSCMerge.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEditor;
using UC_aEx;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UcHoloplayer.TestScripts;
using UcHoloplayer.UI;
using GalroLia.TestScripts.Util;


/// <summary>
/// On enable, shows the merge test screen on the shared MainScreen.
/// </summary>
public class MergeTestScene_Format2_5: MonoBehaviour {
    public MergeTestScene_Format2_5() {
    }

    private void OnEnable() {
        MainThread mainThread = MainThread.getInstance();

        getMainScreen().show(new MergeScreenTestFormat2_5());
    }

    /// <summary>
    /// Gets or creates the MainScreen game object and its SimpleUiScreen component, so repeated
    /// calls reuse the same screen.
    /// </summary>
    public static SimpleUiScreen getMainScreen() {
        GameObject go = "MainScreen".aEx_GetOrAddGOSingleton();
        return go.aEx_GetOrAddComponent<SimpleUiScreen>();
    }
}

class MergeScreenTestFormat2_5: UiScreen {

    /// <summary>
    /// Shared by initTest and the three test methods; replaced on every initTest call.
    /// </summary>
    private MergeManager cm;
    private FileX slideJsonsFolder;
    private SlideContainer baseSlideContainer;
    private SlideContainer localSlideContainer;
    private SlideContainer onlineSlideContainer;

    public MergeScreenTestFormat2_5() {
    }

    public void createUi(
            SimpleUiScreen ui,
            SimpleUiFactory f,
            GameObject target
            ) {

        GameObject view = f.newDefaultVerticalContainer(target);

        view.aEx_addChild(f.newActionbar(ui, "Merge 2.5 Test Scene"));

        GameObject vp = view.aEx_addChild(f.newVerticalPanel());

        vp.aEx_addChild(f.newButton("Open Test Folder", (go) => {
                    UnitTestsHelper.getFolderOrZipWithTestFiles("MergeTest").openInExternalApp();
                }));

        vp.aEx_addChild(f.newButton("(1) Test ARMOB-5031-1 use local", (go) => {
                    ARMOB_5031_1_useLocal();
                }));

        vp.aEx_addChild(f.newButton("(2) Test ARMOB-5031-1 use online", (go) => {
                    ARMOB_5031_1_useOnline();
                }));

        vp.aEx_addChild(f.newButton("(3) Test ARMOB-5031-2 no conflict", (go) => {
                    ARMOB_5031_2();
                }));
    }

    /// <summary>
    /// Must run before each merge, because the test methods read the manager and all three
    /// containers from these fields.
    /// </summary>
    private void initTest(string folderName) {
        cm = new MergeManager();
        LoadProjectExtension.getTempFileCacheFolder();
        var baseTestFolder = UnitTestsHelper.getFolderOrZipWithTestFiles("MergeTest");
        // Makes sure the test folder exists before its subfolder is resolved.
        baseTestFolder.createDir();
        slideJsonsFolder = baseTestFolder.getChild(folderName);

        // Clearing first means that if a later load throws, the containers after it stay null
        // instead of keeping data from the previous test.
        baseSlideContainer = null;
        localSlideContainer = null;
        onlineSlideContainer = null;

        baseSlideContainer = slideJsonsFolder.getChild("base.json").loadJsonFile<SlideContainer>();
        localSlideContainer = slideJsonsFolder.getChild("local.json").loadJsonFile<SlideContainer>();
        onlineSlideContainer = slideJsonsFolder.getChild("online.json").loadJsonFile<SlideContainer>();
    }

    private void ARMOB_5031_1_useLocal() {
        // The subfolder name is passed with its leading slash to getChild.
        initTest("/ARMOB-5031-1");
        // Everything that needs the preprocessed containers runs inside this callback.
        MergeExtensions.preProcessContainersForMerge( baseSlideContainer, localSlideContainer, onlineSlideContainer, cm, () => {
            SlideContainerMergeable baseSCMergeable = new SlideContainerMergeable(baseSlideContainer);
            SlideContainerMergeable localSCMergeable = new SlideContainerMergeable(localSlideContainer);
            SlideContainerMergeable onlineSCMergeable = new SlideContainerMergeable(onlineSlideContainer);
            // The data in this folder must produce at least one conflict, because the first
            // conflict is resolved with the local version before finalizing.
            List<MergeConflict> conflicts = cm.getAllMergeConflicts();
            (conflicts[0]).useLocalVersion();
            // The finalized merge comes from the base mergeable and replaces the local container
            // field.
            localSlideContainer = baseSCMergeable.finalizeSCMerge();

            Log.e("##### ARMOB_5031_1_useLocal --- DONE");
        });
    }

    private void ARMOB_5031_1_useOnline() {
        initTest("/ARMOB-5031-1");
        MergeExtensions.preProcessContainersForMerge( baseSlideContainer, localSlideContainer, onlineSlideContainer, cm, () => {
            SlideContainerMergeable baseSCMergeable = new SlideContainerMergeable(baseSlideContainer);
            SlideContainerMergeable localSCMergeable = new SlideContainerMergeable(localSlideContainer);
            SlideContainerMergeable onlineSCMergeable = new SlideContainerMergeable(onlineSlideContainer);
            // Same flow as the local variant, except that the first conflict takes the online
            // version.
            List<MergeConflict> conflicts = cm.getAllMergeConflicts();
            (conflicts[0]).useOnlineVersion();
            localSlideContainer = baseSCMergeable.finalizeSCMerge();

            // Reads the floorplan item of the first node in the first slide of the merged result,
            // so the merge must leave at least one slide with one node.
            FloorplanItem testFloorplanItem = localSlideContainer.slides[0].slideNodesV2[0].getFloorplanItem();

            Log.e("##### ARMOB_5031_1_useOnline --- DONE");
        });
    }

    private void ARMOB_5031_2() {
        initTest("/ARMOB-5031-2");
        MergeExtensions.preProcessContainersForMerge( baseSlideContainer, localSlideContainer, onlineSlideContainer, cm, () => {
            SlideContainerMergeable baseSCMergeable = new SlideContainerMergeable(baseSlideContainer);
            SlideContainerMergeable localSCMergeable = new SlideContainerMergeable(localSlideContainer);
            SlideContainerMergeable onlineSCMergeable = new SlideContainerMergeable(onlineSlideContainer);
            // No conflict is resolved before finalizing; the button label marks this data as
            // having no conflict.
            List<MergeConflict> conflicts = cm.getAllMergeConflicts();
            localSlideContainer = baseSCMergeable.finalizeSCMerge();

            Log.e("##### ARMOB_5031_2 --- DONE");
        });
    }
}
