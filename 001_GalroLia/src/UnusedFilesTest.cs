/*
 * Builds a small mock tour in Start and then deletes the files the slide container reports as
 * unused. It creates a project from a placeholder photo and gives the first floorplan a child
 * floorplan slide with a photo and two photo-bearing child slides. It then adds a second sheet
 * whose floorplan gets its own child, and saves the container JSON to the project's unzipped slide
 * container file. Processing tasks for the four new slides are queued, followed by one task that
 * removes each file returned by getUnusedFiles. The class is marked obsolete with error set, so
 * any code that references it fails to compile.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UcHoloplayer.DataModel;
using ZentaFen;
using GalroLia;
using GalroLia.TestScripts.Util;
using SimpleUi.Model;
using SimpleUi.Ui;
using SimpleUi.Util;
using RenraVo.SimpleUi.Model;
using RenraVo.SimpleUi.UI.Core;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Task = System.Threading.Tasks.Task;

[Obsolete("Use UnusedFilesTestV2 instead", true)]
public class UnusedFilesTest : MonoBehaviour
{
    public void Start()
    {
        SlideContainer sc = new SlideContainer();
        FileX imageAsset = ReplaceHelper.newClone(ReplaceHelper.getPlaceholderPhotoFile().path);
		Project holoProj;
		// newProject hands back the project and its container through out parameters, replacing
		// the empty container created just above.
		ZentaFen.TourManager.newProject(imageAsset, out holoProj, out sc, "Master Blub");
        //find first floorplan of first sheet
        Slide floorplanSlide = sc.getFloorplanSlides()[0];
        var floorplanSttach =MockDataV1.getChildFloorplanSlide(sc, floorplanSlide);

        FileX firstRoomPhoto = MockDataV1.getSlideMarkerPhoto(holoProj, floorplanSttach, getRandomPhoto());
       floorplanSttach.addRelatedPhoto(firstRoomPhoto);
       floorplanSttach.markerV3.name = firstRoomPhoto.getFileName();
       // A fresh child list, so the two slides below are this floorplan's only children.
       floorplanSttach.slideNodesV2 =new List<Slide>();

        var firstTTChild = MockDataV1.getSlide(sc);
        FileX firstTTChildPhoto = MockDataV1.getSlideMarkerPhoto(holoProj, firstTTChild, getRandomPhoto());
        firstTTChild.addRelatedPhoto(firstTTChildPhoto);
        firstTTChild.markerV3.name = "1st tt child_" + firstTTChildPhoto.getFileName();
        floorplanSttach.slideNodesV2.Add(firstTTChild);
        var sTtChild = MockDataV1.getSlide(sc);
        FileX sndTTChildPhotot = MockDataV1.getSlideMarkerPhoto(holoProj, sTtChild, getRandomPhoto());
        sTtChild.addRelatedPhoto(sndTTChildPhotot);
        sTtChild.markerV3.name = "2nd tt child_" + sndTTChildPhotot.getFileName();
        floorplanSttach.slideNodesV2.Add(sTtChild);

		// Adding a second sheet is what makes getFloorplanSlides()[1] available below.
		ZentaFen.TourManager.addAdditionalSheet(ReplaceHelper.newClone(ReplaceHelper.getPlaceholderPhotoFile().path), holoProj, sc, "2nd Master Sheet");

        var adidtionalfloorplanSlide = sc.getFloorplanSlides()[1];
        var nextFloorplanSlide =MockDataV1.getChildFloorplanSlide(sc, adidtionalfloorplanSlide);  

        FileX nextRoomPhoto = MockDataV1.getSlideMarkerPhoto(holoProj, nextFloorplanSlide, getRandomPhoto());
       nextFloorplanSlide.addRelatedPhoto(nextRoomPhoto);
       nextFloorplanSlide.markerV3.name = nextRoomPhoto.getFileName();

       adidtionalfloorplanSlide.slideNodesV2.Add(nextFloorplanSlide);

        // The first child floorplan is attached to the top floorplan only after its own subtree
        // has been built.
        floorplanSlide.slideNodesV2.Add(floorplanSttach);

        SlideContainer slideContainer = ZentaFen.TourManager.getSlideContainer(holoProj);
        FileX slideContainerFileUnzipped = holoProj.getSlideContainerFileUnzipped();
        // The container fetched from TourManager for holoProj is written to the unzipped slide
        // container file before any processing task is queued.
        IO.saveToJsonFile(slideContainer,slideContainerFileUnzipped);
        
         
         TaskQueueV3<bool> uploadQueue = new TaskQueueV3<bool>(1);

        // The four slides that received marker photos are the ones passed to
        // createAllProcessingTasks.
        List<Slide> tobeUploaded = new List<Slide>();
        tobeUploaded.Add(floorplanSttach);
        tobeUploaded.Add(firstTTChild);
        tobeUploaded.Add(sTtChild);
        tobeUploaded.Add(nextFloorplanSlide);
        HoloUploadLogicV2.createAllProcessingTasks(sc,tobeUploaded,uploadQueue);
 
	
			// Each time the queue starts a task, the container's status is refreshed against the
			// project.
			uploadQueue.newTaskStarted = () => { sc.updateStatus(holoProj); };
			uploadQueue.addTask(() =>
		{
			// Queued after the processing tasks. It asks the container for unused project files
			// and deletes each one with aEx_delete(true).
			var unusedfiles = sc.getUnusedFiles(holoProj);
			
 			unusedfiles.ForEach(x=>x.aEx_delete(true)); 

            sTtChild.markerV3.slices.ForEach(s=>s.localSources.ForEach(ls=> {
            }));
            nextFloorplanSlide.markerV3.slices.ForEach(s=>s.localSources.ForEach(ls=> {
            }));
	     
			return true;

		},(a)=>{//error handler
			Debug.LogError(a);
			
		});		
	}

    /// <summary>
    /// Each call makes a new clone of the placeholder photo, so every slide gets its own file.
    /// </summary>
    FileX getRandomPhoto()
    {
        return ReplaceHelper.newClone(ReplaceHelper.getPlaceholderPhotoFile().path);
    }

}
