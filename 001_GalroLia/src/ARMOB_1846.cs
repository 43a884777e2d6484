/*
 * Loads a list of MarkerV3 entries from a text resource and points their local photo paths at a
 * chosen placeholder photo. It then queues each marker's slicing work on one TaskQueueV3. When the
 * queue starts a task, its newTaskStarted hook writes the shared marker list to
 * processedMarkers.json. A last task, added after all slicing tasks, hands the same list to
 * startUploadingAfterAllProcessingDone on the main thread.
 */
using SimpleUi.Util;
using UcHoloplayer.DataModel;
using System.Collections.Generic;
using SimpleUi;
using System;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi.Util;
using UnityEngine;

/**
 * this test script ARMOB_1846.cs is meant to run directly in unity
 **/
public partial class ARMOB_1846 : MonoBehaviour
{
  /// <summary>
  /// Placeholder photo chosen by startTest. It is null when the key is null, and it keeps its
  /// previous value for any key other than "1x1", "2x1" or "4x2".
  /// </summary>
  private FileX fotoPlaceHolder;

  /// <summary>
  /// Resource path passed to ReplaceHelper.getMarkerV3List. ARMOB_1846_wrapper overwrites it before
  /// it calls startTest.
  /// </summary>
  public string testMarkerV3Examples = "ARMOB-1846/processingTestMarkerV3Examples.txt";

  /// <summary>
  /// startTest takes the placeholder key as its own parameter, which shadows this field inside that
  /// method.
  /// </summary>
  public string pickedPhotoPlaceHolder = "1x1";

  public ARMOB_1846() { }

  public void OnEnable()
  {
    MainThread.getInstance();
  }

  public void startTest(string pickedPhotoPlaceHolder)
  {
    // Matching is exact and case-sensitive, so "2X1" misses every branch and leaves
    // fotoPlaceHolder unchanged.
    if (pickedPhotoPlaceHolder == null)
      this.fotoPlaceHolder = null;
    else if (pickedPhotoPlaceHolder.Equals("1x1"))
      this.fotoPlaceHolder = ReplaceHelper.getPlaceholderPhotoFile_1x1();
    else if (pickedPhotoPlaceHolder.Equals("2x1"))
      this.fotoPlaceHolder = ReplaceHelper.getPlaceholderPhotoFile_2x1();
    else if (pickedPhotoPlaceHolder.Equals("4x2"))
      this.fotoPlaceHolder = ReplaceHelper.getPlaceholderPhotoFile_4x2();



    List<MarkerV3> markerV3List = ReplaceHelper.getMarkerV3List(testMarkerV3Examples);
    var queue = new TaskQueueV3<bool>(1);


    // The snapshot serializes the same markerV3List objects that the slicing tasks work on, so it
    // reflects their state whenever the hook fires.
    queue.newTaskStarted = () =>
    {
      //save the processing marker list as a json file. To investigate.
      FileX output = IO.getFolderForUserFriendlyInteraction("Tests/ARMOB_1846", false, true);
      FileX output_toi = new FileX(output, "processedMarkers.json");

      IO.saveToJsonFile(markerV3List, output_toi);
    };

    foreach (var m in markerV3List)
    {
      // Each marker gets its local paths swapped for the placeholder before its slicing tasks are
      // queued.
      ReplaceHelper.replaceLocalFilePathes(m, fotoPlaceHolder);
      m.addSlicingTasksIfNeeded(queue);
    }

    // Added after every marker's slicing tasks, so it sits behind them in the queue. It returns
    // true at once and only schedules the upload start through MainThread.InvokeAsync.
    queue.addTask(() =>
    {
      MainThread.InvokeAsync(() =>
      {
        startUploadingAfterAllProcessingDone(markerV3List);
      });
      return true;
    });

    
  }


}
