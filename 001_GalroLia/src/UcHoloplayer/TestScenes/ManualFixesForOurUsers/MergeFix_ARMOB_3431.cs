/*
 * On enable, runs a three-way merge of base, local and online slide JSON files from a named data
 * folder, and shows the conflicts UI when the helper finds it is needed. The shared helper methods
 * do all the loading and merging, so this component only chooses the folder and the file names.
 */
using UnityEngine;
using UnityEditor;
using ZXing;
using UC_aEx;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UcHoloplayer;
using UcHoloplayer.DataModel;

namespace UcHoloplayer.TestScenes.ManualFixesForOurUsers {
    public class MergeFix_ARMOB_3431: MonoBehaviour {

        public MergeFix_ARMOB_3431() {
        }

        public void OnEnable() {
            FileX projectFolderWithTestData = ManualFixesHelpers.getFolderWithTicketRelatedFiles("MergeFix_ARMOB_3431");
            SlideContainer baseSlideContainer = ManualFixesHelpers.loadSlideContainer(projectFolderWithTestData, "base.json");
            SlideContainer localSlideContainer = ManualFixesHelpers.loadSlideContainer(projectFolderWithTestData, "local.json");
            SlideContainer onlineSlideContainer = ManualFixesHelpers.loadSlideContainer(projectFolderWithTestData, "online.json");

            ManualFixesHelpers.doAMergeAndShowConflictsUiIfNeeded(
                projectFolderWithTestData,
                baseSlideContainer,
                localSlideContainer,
                onlineSlideContainer
            );
        }
    }
}
