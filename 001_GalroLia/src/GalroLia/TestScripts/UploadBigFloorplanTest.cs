/*
 * Builds a test project with five floorplan setups and marks it public and uploading. It then
 * creates all upload tasks for the project in one queue and collects the server assets into a
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using Newtonsoft.Json;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcHoloplayer;
using ZentaFen;
using GalroLia.TestScripts.Util;

namespace GalroLia.TestScripts {
    public class UploadBigFloorplanTest : MonoBehaviour
    {
        public void Start()
        {
            SlideContainer sc = new SlideContainer();
            sc.premium = new Premium();

            sc.settings = new Settings();

            Project proj = UploadTestsHelper.newTestProject(sc);

            for (int i = 0; i < 5; i++) {
                UnitTestsHelper.setupFloorplanSlideWithTTNode(sc, proj);
            }

            proj.updateJson();

            proj.accessLevel = "public";
            proj.status = HoloStatus.TOUR_STATUS_UPLOADING;

            TaskQueueV3<bool> processingQueue = new TaskQueueV3<bool>(1);
            ICollection<HoloUpload.ServerAsset> serverAssets = new List<HoloUpload.ServerAsset>();
            // The slide container is looked up through proj. Upload tasks go into processingQueue
            // and server assets into serverAssets.
            HoloUploadLogicV2.createAllUploadingTasks(TourManager.getSlideContainer(proj), proj, processingQueue, serverAssets);

            processingQueue.OnFinishedLastTask = () =>
            {
            };
        }
    }
}
