/*
 * Builds a test project with five floorplan setups and runs slicing on the first node slide of
 * each container slide. The whole job is posted to the main thread. It creates the slide
 * container, adds the setups, updates the JSON and marks the project public and uploading.
 * Processing tasks go into a queue bound to the upload helper's slicing scheduler. The container
 * status is refreshed whenever a task starts and once more after the last task, when each
 * processed slide's slice list is checked.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;

using Newtonsoft.Json;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcHoloplayer;

using GalroLia.TestScripts.Util;

namespace GalroLia.TestScripts
{
    public class ProcessingQueueTest : MonoBehaviour
    {
        public void Start()
        {
            MainThread.InvokeAsync(() =>
            {
                SlideContainer sc = new SlideContainer();
                sc.premium = new Premium();

                sc.settings = new Settings();

                Project proj = UploadTestsHelper.newTestProject(sc);

                // Each iteration adds one floorplan setup to sc and proj, five in all.
                for (int i = 0; i < 5; i++)
                {
                    UnitTestsHelper.setupFloorplanSlideWithTTNode(sc, proj);
                }

                proj.updateJson();

                proj.accessLevel = "public";
                proj.status = HoloStatus.TOUR_STATUS_UPLOADING;

                List<Slide> slidesToSlice = new List<Slide>();
                // Takes the first entry of slideNodesV2 for every slide in the container. First
                // throws if a slide has no nodes.
                ZentaFen.TourManager.getSlideContainer(proj).slides.ForEach((s) =>
                {
                    slidesToSlice.Add(s.slideNodesV2.First());
                });

                System.Action processingQueueOnSlideProcessed = () =>
                {
                    sc.updateStatus(proj);
                };

                TaskQueueV3<bool> parentProcessingQueue = new TaskQueueV3<bool>(HoloUploadHelper.instance(true).getSlicingTaskScheduler());
                HoloUploadLogicV2.createAllProcessingTasks(sc, slidesToSlice, parentProcessingQueue);
                // Both handlers are assigned after createAllProcessingTasks has filled the queue.
                // One callback serves both the per-task start and the finish.
                parentProcessingQueue.newTaskStarted = processingQueueOnSlideProcessed;
                parentProcessingQueue.OnFinishedLastTask = () => {
                    

                    processingQueueOnSlideProcessed();

                    slidesToSlice.ForEach((slide) =>
                    {
                        // A null or empty slice list is logged as an error instead of being
                        // iterated.
                        if (!slide.markerV3.slices.isNullOrEmpty())
                        {
                            slide.markerV3.slices.ForEach((slice) =>
                            {
                                slice.localSources.ForEach((sl_lsrc)=> {
                                });
                            });
                        } else
                        {
                            Log.e("slide.markerV3 slices == null");
                        }
                    });
                    Log.e("DONE OnFinishedLastTask Processing Queue");
                };

            });
        }
    }
}
