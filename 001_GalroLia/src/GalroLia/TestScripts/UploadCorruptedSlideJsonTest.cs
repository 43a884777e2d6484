/*
 * Builds a test project with two floorplan setups, processes the first node slide of each
 * floorplan, changes the slide container and then uploads the project. The processing tasks and a
 * follow-up task share one queue. The follow-up refreshes the status and passes the container to
 * manipulateSlideContainer. The upload starts from the queue's OnFinishedLastTask handler.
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
using ZentaFen;

namespace GalroLia.TestScripts
{
    public class UploadCorruptedSlideJsonTest : MonoBehaviour
    {

        /// <summary>
        /// This is the loop count for the floorplan setups created in Start.
        /// </summary>
        private int MAX_SLIDE_SUM = 2;

        public void Start()
        {
            SlideContainer sc = new SlideContainer();
            sc.premium = new Premium();

            Project proj = UploadTestsHelper.newTestProject(sc);
            proj.name = "Corrupted SlideJson Test";


            for (int i = 0; i < MAX_SLIDE_SUM; i++)
            {
                UnitTestsHelper.setupFloorplanSlideWithTTNode(sc, proj);
            }

            TourManager.getSlideContainer(proj).updateStatus(proj);

            proj.accessLevel = "public";
            proj.status = HoloStatus.TOUR_STATUS_UPLOADING;


            List<Slide> slideToProcess = new List<Slide>();
            TourManager.getSlideContainer(proj)
                .getFloorplanSlides().ForEach((fpSlide)=> {
                    // First throws if a floorplan slide has no nodes.
                    slideToProcess.Add(fpSlide.slideNodesV2.First());
                });
            TaskQueueV3<bool> parentProcessingQueue = new TaskQueueV3<bool>(1);
            TaskQueueV3<bool> processingQueue = new TaskQueueV3<bool>(1);
            ICollection<HoloUpload.ServerAsset> serverAssets = new List<HoloUpload.ServerAsset>();



            HoloUploadLogicV2.createAllProcessingTasks(TourManager.getSlideContainer(proj), slideToProcess, parentProcessingQueue);

            // This is added after the processing tasks, so in the queue it follows them. It
            // refreshes the status before the container is changed.
            parentProcessingQueue.addTask(() =>
            {
                TourManager.getSlideContainer(proj).updateStatus(proj);
                UnitTestsHelper.manipulateSlideContainer(sc);
                return true;
            });
            // The handler is assigned before the last task is added below.
            parentProcessingQueue.OnFinishedLastTask = () => {
                UploadHoloV3.startUploadingJWProject(proj, (b) =>
                {
                });
            };
            // A task that returns true at once, added after the finish handler is set.
            parentProcessingQueue.addTask(() => true);
        }
    }
}
