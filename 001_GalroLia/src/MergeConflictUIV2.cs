/*
 * Lists every merge conflict from the MergeManager and lets the user keep either the local or the
 * online version of each. Each conflict gets its own entry prefab with captions, the last editor's
 * name and optional images. Choosing a side runs the conflict's matching action and removes the
 * entry. Once the container has no children left, the screen records an analytics event and tries
 * to save and close, and it calls onAllMergeConflictsResolved only if that succeeds. Cancelling
 * the screen sets the project's status to PendingMerge and lets it close.
 */
using System;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Overlays;
using RenraVo.SimpleUi.Util;
using UcGoogleAnalytics;
using SimpleUi.UI;
using UnityEngine;

public class MergeConflictUIV2 : UiScreen
{

    const string velvatroMergeConflictPrefabName = "MergeConflictUIV2";
    const string velvatroMergeConflictListEntry = "ConflictListItem";

    MergeManager mergeManager;
    Action onAllMergeConflictsResolved;
    LastEditor lastEditor;
    Project proj;
    public MergeConflictUIV2(Project proj, MergeManager mergeManager, LastEditor lastEditor, Action onAllMergeConflictsResolved)
    {
        this.mergeManager = mergeManager;
        this.lastEditor = lastEditor;
        this.onAllMergeConflictsResolved= onAllMergeConflictsResolved;
        this.proj = proj;
    }

    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
    {
        var uiContainer = target.aEx_addChild(IO.loadPrefab(velvatroMergeConflictPrefabName));

        var uiMap = uiContainer.createUiInjectionLinkMap();
        var uiConflictContainer = uiMap.getGameObject(R.id.conflictContainer);

        var allMergeConflicts = mergeManager.getAllMergeConflicts();
        // An empty list adds no entries. The close check runs only after a button click, so in
        // that case the screen does not close on its own.
        foreach (var conflict in allMergeConflicts)
        {
            var uiBox = uiConflictContainer.aEx_addChild(IO.loadPrefab(velvatroMergeConflictListEntry));
            var uiBoxMap = uiBox.createUiInjectionLinkMap();
            fillUiBoxForConflixt(conflict, lastEditor, ui, f, uiBox, uiBoxMap, uiConflictContainer, onAllMergeConflictsResolved);
        }

        target.aEx_GetOrAddComponent<OnCancelListener>().onCancel = () => {
            proj.setStatus(HoloStatus.PendingMerge);
            return true;
        };
    }

    private static void fillUiBoxForConflixt(MergeConflict conflict, LastEditor lastEditor, SimpleUiScreen ui, SimpleUiFactory f, GameObject uiBox, UiInjectionLinkMap uiMap, GameObject parentOfAllUiBoxes, Action onAllMergeConflictsResolved)
    {
        uiMap.setupText(R.id.conflictCaption, conflict.mergeCaption);
        uiMap.setupText(R.id.localInfoText, conflict.localInfoText);
        // The text puts a rich-text bold tag around the editor's name.
        uiMap.setupText(R.id.lastEditor, "Online version last edited by <b>" + lastEditor.name + "</b>: ");
        uiMap.setupText(R.id.onlineInfoText, conflict.onlineInfoText);
        // Images are added only for non-empty paths, as extra children of the entry alongside its
        // prefab content.
        if (!conflict.localImgUrl.isNullOrEmpty())
            uiBox.aEx_addChild(f.newImage(new FileX(conflict.localImgUrl), "JobWalk version", 200));
        if (!conflict.onlineImgUrl.isNullOrEmpty())
            uiBox.aEx_addChild(f.newImage(new FileX(conflict.onlineImgUrl), "Online version", 200));

        // Order matters: the conflict's action runs first, then the entry is removed, then the
        // empty-container check decides whether to close.
        uiMap.setupButton(R.id.useLocal, (a) =>
        {
            conflict.useLocalVersion.InvokeIfNotNull();

            hideUiBoxAfterMergeConflictResolved(uiBox, parentOfAllUiBoxes);
            closeScreenIfAllChildrenAreHidden(ui, parentOfAllUiBoxes, onAllMergeConflictsResolved);
        });

        uiMap.setupButton(R.id.useOnline, (a) =>
        {
            conflict.useOnlineVersion.InvokeIfNotNull();

            hideUiBoxAfterMergeConflictResolved(uiBox, parentOfAllUiBoxes);
            closeScreenIfAllChildrenAreHidden(ui, parentOfAllUiBoxes, onAllMergeConflictsResolved);
        });

        uiBox.aEx_GetOrAddComponent<OnSaveListener>().onSave = () =>
        {
            return false;
        };
    }

    private static void closeScreenIfAllChildrenAreHidden(SimpleUiScreen ui, GameObject parentOfAllUiBoxes, Action onAllMergeConflictsResolved)
    {
        if (parentOfAllUiBoxes.aEx_GetChildCount() == 0)
        {
            AnalyticsHelper.TrackScreenEvent("MergeConflictUi","Close Merge UI");
            // If saving fails, the screen stays and a toast asks the user to finish the conflicts;
            // the resolved callback runs only after a successful close.
            if (!ui.saveAndCloseScreen())
            {
                Toast.show("Please resolve all Merge conflicts");
            }
            else
            {
                onAllMergeConflictsResolved.InvokeIfNotNull();
            }
        }
    }

    /// <summary>
    /// Climbs up from uiBox until it reaches the direct child of parentOfAllUiBoxes, then destroys
    /// that child. For a node C inside entry B under the container, the first call sees parent B
    /// and recurses with B; that call sees the container as parent and destroys B. Returns false
    /// without destroying anything when called with the container itself.
    /// </summary>
    private static bool hideUiBoxAfterMergeConflictResolved(GameObject uiBox, GameObject parentOfAllUiBoxes)
    {
        if (parentOfAllUiBoxes == uiBox)
        {
            Log.e("hideUiBoxAfterMergeConflictResolved: parentOfAllUiBoxes == uiBox");
            return false;
        }

        var parent = uiBox.aEx_GetParent();
        if (parentOfAllUiBoxes == parent)
        {
            return uiBox.aEx_destroy();
        }
        else
        {
            return hideUiBoxAfterMergeConflictResolved(parent, parentOfAllUiBoxes);
        }
    }
}
