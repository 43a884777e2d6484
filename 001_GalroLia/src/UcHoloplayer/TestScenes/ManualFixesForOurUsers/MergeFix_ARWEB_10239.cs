/*
 * Follows the same flow as the other manual merge component but uses its own data folder. On
 * enable it loads base, local and online slide containers and hands them to the helper that merges
 * them and shows the conflicts UI if needed.
 */
using UnityEngine;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using RenraVo.SimpleUi.Util;
using UC_aEx;
namespace UcHoloplayer.TestScenes.ManualFixesForOurUsers {
    public class MergeFix_ARWEB_10239: MonoBehaviour {
        public MergeFix_ARWEB_10239() {
        }
        public void OnEnable() {
            // The folder name is the class name, and the three file names are the same as in the
            // other manual merge component.
            FileX projectFolderWithTestData = ManualFixesHelpers.getFolderWithTicketRelatedFiles("MergeFix_ARWEB_10239");
            SlideContainer baseSlideContainer = ManualFixesHelpers.loadSlideContainer(projectFolderWithTestData, "base.json");
            SlideContainer localSlideContainer = ManualFixesHelpers.loadSlideContainer(projectFolderWithTestData, "local.json");
            SlideContainer onlineSlideContainer = ManualFixesHelpers.loadSlideContainer(projectFolderWithTestData, "online.json");
            ManualFixesHelpers.doAMergeAndShowConflictsUiIfNeeded(projectFolderWithTestData, baseSlideContainer, localSlideContainer, onlineSlideContainer);
        }
    }
}
