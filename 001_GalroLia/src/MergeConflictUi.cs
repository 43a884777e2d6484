/*
 * Builds a screen that lists every merge conflict reported by the merge manager, each with its
 * local and online text, optional images and two buttons for picking a version. Choosing a version
 * runs that conflict's callback, destroys the conflict's box, and then checks whether the shared
 * panel is empty. When the panel reports no children, the screen tries to save and close; the
 * completion callback runs only if closing succeeds, and otherwise a toast asks the user to
 * resolve all conflicts. Cancelling the screen marks the project as pending merge.
 */
using System;
using System.Collections.Generic;
using SimpleUi;
using SimpleUi.UI;
using UcGoogleAnalytics;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;

[Obsolete("Use MergeConflictUIV2 instead", true)]
public class MergeConflictUi : UiScreen
{
	private MergeManager mergeManager;
	private Action onAllMergeConflictsResolved;
	private LastEditor lastEditor;
	private Project proj;



	public MergeConflictUi (Project proj, MergeManager mergeManager, LastEditor lastEditor, Action onAllMergeConflictsResolved)
	{
		this.mergeManager = mergeManager;
		this.lastEditor = lastEditor;
		this.onAllMergeConflictsResolved = onAllMergeConflictsResolved;
		this.proj = proj;
	}



	public void createUi (SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
	{
		GameObject ll = f.newDefaultVerticalContainer (target);

		ll.aEx_addChild (f.newActionbar (ui, "Merge Conflicts"));

		GameObject vPanelWithAllConflixts = ll.aEx_addChild (f.newVerticalPanel (16, 16));

		List<MergeConflict> allMergeConflicts = mergeManager.getAllMergeConflicts ();
		foreach (var conflict in allMergeConflicts) {
			// Each conflict gets its own box as a direct child of the shared panel, so the hide
			// helper can walk up to that child and destroy it.
			GameObject uiBox = vPanelWithAllConflixts.aEx_addChild (f.newVerticalPanel ());
			fillUiBoxForConflixt (conflict, lastEditor, ui, f, uiBox, vPanelWithAllConflixts, onAllMergeConflictsResolved);
		}



		// On cancel the project status is set to PendingMerge, and the handler returns true.
		target.aEx_GetOrAddComponent<OnCancelListener> ().onCancel = delegate {
			proj.setStatus (HoloStatus.PendingMerge);
			return true;
		};

	}



	private static void fillUiBoxForConflixt (MergeConflict conflict, LastEditor lastEditor, SimpleUiScreen ui, SimpleUiFactory f, GameObject uiBox, GameObject parentOfAllUiBoxes, Action onAllMergeConflictsResolved)
	{
		uiBox.aEx_addChild (f.newText (conflict.mergeCaption, 1f));

		GameObject localRow = uiBox.aEx_addChild (f.newHorizontalPanel (TextAnchor.MiddleCenter));
		localRow.aEx_addChild (f.newText ("JobWalk version:", 0.3f));
		localRow.aEx_addChild (f.newText (conflict.localInfoText, 0.6f));

		GameObject onlineRow = uiBox.aEx_addChild (f.newHorizontalPanel (TextAnchor.MiddleCenter));
		onlineRow.aEx_addChild (f.newText ("Online version last edited by <b>" + lastEditor.name + "</b>: ", 0.3f));
		onlineRow.aEx_addChild (f.newText (conflict.onlineInfoText, 0.6f));

		// An image is added only for a non-empty URL, so a box can show zero, one or two images.
		if (!conflict.localImgUrl.isNullOrEmpty ()) {
			uiBox.aEx_addChild (f.newImage (new FileX (conflict.localImgUrl, false), "JobWalk version", 200f, null, 1f));
		}
		if (!conflict.onlineImgUrl.isNullOrEmpty ()) {
			uiBox.aEx_addChild (f.newImage (new FileX (conflict.onlineImgUrl, false), "Online version", 200f, null, 1f));
		}

		GameObject buttonRow = uiBox.aEx_addChild (f.newHorizontalPanel (TextAnchor.MiddleCenter));
		// Each handler does three things in order: it applies the chosen version, removes the box,
		// and only then tests whether the panel is empty, so the last choice is what can close the
		// screen.
		buttonRow.aEx_addChild (f.newButton ("Use JobWalk version", 0.5f, f.usedColors.colorAccent, (GameObject button) => {
			conflict.useLocalVersion.InvokeIfNotNull ();
			hideUiBoxAfterMergeConflictResolved (uiBox, parentOfAllUiBoxes);
			closeScreenIfAllChildrenAreHidden (ui, parentOfAllUiBoxes, onAllMergeConflictsResolved);
		}));
		buttonRow.aEx_addChild (f.newButton ("Use ONLINE version", 0.5f, f.usedColors.colorAccent, (GameObject button) => {
			conflict.useOnlineVersion.InvokeIfNotNull ();
			hideUiBoxAfterMergeConflictResolved (uiBox, parentOfAllUiBoxes);
			closeScreenIfAllChildrenAreHidden (ui, parentOfAllUiBoxes, onAllMergeConflictsResolved);
		}));

		uiBox.aEx_addChild (f.newSeperatorLine (2f));

		// Each conflict box registers a save handler that returns false.
		uiBox.aEx_GetOrAddComponent<OnSaveListener> ().onSave = () => false;
	}



	private static void closeScreenIfAllChildrenAreHidden (SimpleUiScreen ui, GameObject parentOfAllUiBoxes, Action onAllMergeConflictsResolved)
	{
		// This runs after every resolution, but it acts only when the shared panel reports zero
		// children.
		if (parentOfAllUiBoxes.aEx_GetChildCount () == 0) {

			AnalyticsHelper.TrackScreenEvent ("MergeConflictUi", "Close Merge UI");

			if (!ui.saveAndCloseScreen ()) {
				Toast.show ("Please resolve all Merge conflicts");
			} else {
				onAllMergeConflictsResolved.InvokeIfNotNull ();
			}
		}
	}



	/// <summary>
	/// Walks up the parent chain from the given object until it reaches the ancestor whose parent
	/// is the shared panel, then destroys that ancestor and returns the destroy result; if it is
	/// given the panel itself, it logs an error and returns false.
	/// </summary>
	private static bool hideUiBoxAfterMergeConflictResolved (GameObject uiBox, GameObject parentOfAllUiBoxes)
	{
		if (parentOfAllUiBoxes == uiBox) {
			Log.e ("hideUiBoxAfterMergeConflictResolved: parentOfAllUiBoxes == uiBox", null);
			return false;
		}
		GameObject parent = uiBox.aEx_GetParent ();
		if (parentOfAllUiBoxes == parent) {
			return uiBox.aEx_destroy (false);
		}
		return hideUiBoxAfterMergeConflictResolved (parent, parentOfAllUiBoxes);
	}
}
