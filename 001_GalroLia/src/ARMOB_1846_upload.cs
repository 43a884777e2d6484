using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public partial class ARMOB_1846
{
  /** uploads the slices of the processed test markers and saves the markers with their urls next to processedMarkers.json */
  void startUploadingAfterAllProcessingDone(List<MarkerV3> markers)
  {
    var uploadQueue = new TaskQueueV3<bool>(HoloUploadHelper.instance(true).getUploadTaskScheduler());
    var serverAssets = new List<HoloUpload.ServerAsset>();
    foreach (var m in markers)
    {
      m.slices?.ForEach(s => HoloUploadLogicV2.addUploadTasksIfNeeded(s, uploadQueue, serverAssets));
    }

    uploadQueue.OnFinishedLastTask = () =>
    {
      FileX output = IO.getFolderForUserFriendlyInteraction("Tests/ARMOB_1846", false, true);
      IO.saveToJsonFile(markers, new FileX(output, "uploadedMarkers.json"));
    };
    uploadQueue.addTask(() => true);
  }
}
