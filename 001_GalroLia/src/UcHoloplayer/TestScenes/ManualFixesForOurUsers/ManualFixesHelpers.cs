/*
 * Helpers for manual repairs of slide containers. They locate a per-case folder of test assets,
 * load container JSON, and replace pending local 360 photo uploads with a single slice pointing at
 * the origin image URL. They also run a three-way merge that either saves the result or opens a
 * conflict screen. The repair walks the slide tree recursively and collects the touched slides in
 * a list supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using RenraVo.SimpleUi.Util;

using UcHoloplayer.DataModel;

using UcHoloplayer.TestScripts;

using UnityEngine;




namespace UcHoloplayer.TestScenes.ManualFixesForOurUsers {

    class ManualFixesHelpers {



        // HERE WE DEFINE THE PATH TO THE API ASSETS FOLDER THAT WOULD BE USED FOR TESTING THE CHANGES OR FOR DOWNLOADING THE FILES
        //  (No need to touch this one!)
        public static FileX getFolderWithTicketRelatedFiles(string jiraTicketName) {
            var folderContainingAllApiRelatedTestingFiles = UcHoloplayerTestHelper.getFolderContainingAllTestAssets()
                .getChild("ManualFixesForOurUsers", true);

            var folderContainingTicketRelevantFiles = folderContainingAllApiRelatedTestingFiles.getChild(jiraTicketName, true);

            // A missing folder is created and opened, and then the call throws so the caller
            // stops. Only a later call, after the folder exists, returns it.
            if(!folderContainingTicketRelevantFiles.isNotNullAndExists()) {
                folderContainingTicketRelevantFiles.createDir();
                folderContainingTicketRelevantFiles.openInExternalApp();
                throw new Exception("Folder did not yet exist, please put the test related files there: " + folderContainingTicketRelevantFiles);
            }
            return folderContainingTicketRelevantFiles;
        }



        public static SlideContainer loadSlideContainer(FileX slideJsonsFolder, string name) {
            // name is a file name inside slideJsonsFolder. If that file is missing, the folder is
            // opened before the exception is thrown.
            var jsonFile = new FileX(slideJsonsFolder, name, true);
            if(!jsonFile.isNotNullAndExists()) {
                slideJsonsFolder.openInExternalApp();
                throw new Exception("did not find slide container json file: " + jsonFile);
            }

            var slideContainer = jsonFile.loadJsonFile<SlideContainer>() as SlideContainer;
            return slideContainer;
        }



        public static void fixNotUploadedSlide(ref Slide slide, ref List<Slide> changedSlides) {
            var originUrl = slide.markerV3.originImageUrl;
            // Slides without an origin image URL are left unchanged but are still added to
            // changedSlides.
            if(!originUrl.isNullOrEmpty()) {
                // local360PhotosToUpload must be non-null here. The recursive caller only comes
                // here when the list is not empty.
                slide.markerV3.local360PhotosToUpload.Clear();
                slide.markerV3.local360PhotosToUpload = null;
                if(slide.markerV3.slices.isNullOrEmpty()) {
                    // The fallback is a 1 by 1 slice pack whose only source is the origin image.
                    // It is added only when no slices exist yet.
                    var sp = new SlicePack();
                    sp.dimX = 1;
                    sp.dimY = 1;
                    sp.sources = new List<string> { originUrl };
                    if(slide.markerV3.slices == null) {
                        slide.markerV3.slices = new List<SlicePack>();
                    }
                    slide.markerV3.slices.Add(sp);
                }
            }
            changedSlides.Add(slide);
        }



        /// <summary>
        /// recursive function for checking all child slides
        /// </summary>
        private static void fixNotUploadedSlides(List<Slide> slides, ref List<Slide> changedSlides) {
            if(slides.isNullOrEmpty()) {
                return;
            }

            for(int i = 0; i < slides.Count(); ++i) {
                var slide = slides[i];

                // Slides whose markerV3 is null, or that have nothing to upload, are not changed,
                // but their children are still visited.
                if(slide.markerV3 != null && !slide.markerV3.local360PhotosToUpload.isNullOrEmpty()) {
                    fixNotUploadedSlide(ref slide, ref changedSlides);
                }

                fixNotUploadedSlides(slide.slideNodesV2, ref changedSlides);
            }
        }



        public static void fixNotUploadedSlideContainer(SlideContainer slideContainer, ref List<Slide> changedSlides) {
            // slides must not be null here, whereas fixNotUploadedSlides itself accepts a null or
            // empty list.
            if(slideContainer.slides.Count > 0) {
                var slides = slideContainer.slides;
                fixNotUploadedSlides(slides, ref changedSlides);
            }
        }



        public static void doAMergeAndShowConflictsUiIfNeeded(FileX slideJsonsFolder, SlideContainer baseSlideContainer, SlideContainer localContainer, SlideContainer onlineContainer) {
            var mergeManager = new MergeManager();
            var mergeLocalSCM = new SlideContainerMergeable(localContainer);
            var mergeBaseSCM = new SlideContainerMergeable(baseSlideContainer);
            var mergeOnlineSCM = new SlideContainerMergeable(onlineContainer);
            // The base wrapper merges in local and online, and finalizeSCMerge then builds the
            // merged container. Reassigning baseSlideContainer only changes the local parameter,
            // not the caller's reference.
            mergeBaseSCM.merge(mergeLocalSCM, mergeOnlineSCM, mergeManager);

            baseSlideContainer = mergeBaseSCM.finalizeSCMerge();

            if(mergeManager.hasMergeConflicts()) {
                var lastEditor = new LastEditor();
                lastEditor.name = "LastEditor";
                var project = new Project();
                // When there are conflicts, nothing is saved yet. The screen's callback finalizes
                // the merge a second time and writes it under a different file name than the
                // conflict-free path uses.
                RenraVo.SimpleUi.SimpleUiScreen.getOrAddScreen("MergeConflictTestUi").show(new MergeConflictUIV2(project, mergeManager, lastEditor, () => {
                    slideJsonsFolder.getChild("afterConflictsResolved_LocalSlide.json", true).saveToJsonFile(mergeBaseSCM.finalizeSCMerge()); // with the choices made
                    slideJsonsFolder.openInExternalApp();
                }));
            } else {
                slideJsonsFolder.getChild("autoMerged_LocalSlide.json", true).saveToJsonFile(baseSlideContainer);
                slideJsonsFolder.openInExternalApp();
            }
        }
    }
}
