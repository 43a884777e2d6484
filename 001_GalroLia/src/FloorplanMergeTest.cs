/*
 * Runs a three-way merge of slide containers on enable. Base, local and online versions are loaded
 * from JSON test data under the Assets folder and wrapped in SlideContainerMergeable. They are
 * merged into the base wrapper, with MergeManager collecting conflicts. Every collected conflict
 * is resolved by its useOnlineVersion action, and finalizeSCMerge then yields the merged
 * SlideContainer.
 */
using UnityEngine;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;

public class FloorplanMergeTest : MonoBehaviour  {

	private void OnEnable() {

        MainThread.getInstance();
        
		FileX assetsFolder = IO.getFolderForUserFriendlyInteraction("Assets");
		SlideContainer baseSC = new FileX(assetsFolder, "/Editor/GalroLiaTests/TestData/MergeTest/base.json", true).loadJsonFile<SlideContainer>();
		SlideContainer localSC = new FileX(assetsFolder, "/Editor/GalroLiaTests/TestData/MergeTest/local.json", true).loadJsonFile<SlideContainer>();
		SlideContainer onlineSC = new FileX(assetsFolder, "/Editor/GalroLiaTests/TestData/MergeTest/online.json", true).loadJsonFile<SlideContainer>();



		MergeManager mergeConflicts = new MergeManager();
        SlideContainerMergeable baseContainer = new SlideContainerMergeable(baseSC);
        SlideContainerMergeable localContainer = new SlideContainerMergeable(localSC);
        SlideContainerMergeable onlineContainer = new SlideContainerMergeable(onlineSC);
        bool nodesMergedWithoutConflicts = baseContainer.merge(localContainer, onlineContainer, mergeConflicts);

		var conflicts = mergeConflicts.getAllMergeConflicts();

		conflicts.ForEach(conflict => {
			// The null-conditional skips conflicts that have no useOnlineVersion action.
			conflict.useOnlineVersion?.InvokeIfNotNull();
		});


		baseSC = baseContainer.finalizeSCMerge();

    }
}
