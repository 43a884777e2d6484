/*
 * Loads one stored slide container from the test assets, upgrades it to the current data model
 * under a placeholder project, and removes a 4 by 2 first slice from every slide node. The fixed
 * container is written as slides.json beside the source file only if every node passed the check
 * in fixSlice.
 */
using UnityEngine;
using UcHoloplayer.DataModel;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;

public class ARMOB_1898 : MonoBehaviour
{
	void OnEnable()
	{
		MainThread.getInstance();
	}

	// Use this for initialization
	void Start ()
	{
		FileX f = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), "ARMOB-1898/5750080694910976.json");

		SlideContainer sc = f.loadJsonFile<SlideContainer>();

		Project p = new Project();
		p.name = "Holo Project";
		sc.updateToLatestDatamodel(p);

		bool success = true;

		sc.slides.ForEach(fpSlide => {
			fpSlide.slideNodesV2.ForEach((Slide sn) => {
					// Because this is &= and not &&, fixSlice still runs on every node after one
					// fails, so all nodes are edited even when nothing gets saved.
					success &= fixSlice(sn);
					});
		});

		if(success) {
			FileX targetJson = new FileX(f.parentDir, "slides.json");
			IO.saveToJsonFile(sc, targetJson);
		}
	}

	/// <summary>
	/// Returns false when the marker is missing or does not hold exactly three slices. Otherwise it
	/// removes the first slice only when it is 4 by 2, and keeps the result of Remove.
	/// </summary>
	private bool fixSlice(Slide slide) {
		bool suc = true;
		suc &= slide.markerV3 != null;
		if (!suc) {
			return false;
		}
		suc &= slide.markerV3.slices.Count == 3;
		if (!suc) {
			return false;
		}
		SlicePack wrongSlice = slide.markerV3.slices[0];
		if(wrongSlice.dimX == 4 &&
				wrongSlice.dimY == 2) {
			suc &= slide.markerV3.slices.Remove(wrongSlice);
		}
		return suc;
	}
}
