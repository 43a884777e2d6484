/*
 * Walks every object in one project's slide container and gathers the asset URLs held by slices,
 * markers, slides and floorplans. It then drops blank entries, writes the list as JSON to
 * slidesToDelete.txt in the project's test folder, and opens that folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UcHoloplayer.DataModel;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.Widgets.UnityUi.Settings;
using RenraVo.SimpleUi.Widgets.UnityUi.Settings.Base;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class BACK_1472_CollectorScript : MonoBehaviour {

    void OnEnable() {
        string projId = "BACK-1472";
        var c = MockDataV2.loadSlideContainer(projId);


        List<string> urlsToDelete = new List<string>();


        // The callback type-tests each visited object against all four types, so an object
        // matching more than one type adds URLs for each match.
        UcHoloplayer.Controller.VisitorSlideContainerWalker.visit(c, delegate (object x) {
            var slice = x as SlicePack;
            if (slice != null) {
                urlsToDelete.AddRange(slice.sources);
            }

            var marker = x as MarkerV3;
            if (marker != null) {
                urlsToDelete.Add(marker.originImageUrl);
                urlsToDelete.Add(marker.thumbnail);
            }

            var slide = x as Slide;
            if (slide != null) {
                urlsToDelete.Add(slide.thumbnailUrl);
            }

            var floor = x as Floorplan;
            if (floor != null) {
                urlsToDelete.Add(floor.url);
            }

            return true;
        }, true);


        // A marker or slide without a thumbnail would otherwise add null or empty entries.
        // Duplicates are kept, so a URL shared by several objects is listed once per object.
        urlsToDelete = urlsToDelete.Filter((s) => !s.isNullOrEmpty()).ToList();

        FileX projectFolder = GalroLia.TestScripts.Util.UnitTestsHelper.getFolderOrZipWithTestFiles(projId);
        // The list is written as a JSON array even though the file ends in .txt.
        var json = IO.newDefaultJsonWriter().Write(urlsToDelete);

        projectFolder.getChild("slidesToDelete.txt", true).saveTextToFile(json);
        projectFolder.openInExternalApp();
    }
}
