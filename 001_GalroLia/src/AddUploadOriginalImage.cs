/*
 * Shows a screen for one project with three buttons that work on slide JSON files and the project
 * folder. One creates an original image for every MarkerV3 and queues its upload. One checks that
 * each MarkerV3 has an origin image URL. One clears local upload paths and writes a cleaned copy.
 * Generation reads slides.json and saves slides_uploaded.json, while validation and cleanup read
 * slides_uploaded.json. All paths are built by plain string concatenation of a base folder,
 * projectId and file name.
 */
using SimpleUi.Util;
using UcHoloplayer.DataModel;
using System.Collections.Generic;
using System.Threading;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UcHoloplayer.Controller;

public class AddUploadOriginalImage : MonoBehaviour
{
  /// <summary>
  /// Public so the Inspector can set it. It is used as a folder name under both base paths.
  /// </summary>
  public string projectId = "5776219996946432";

  public AddUploadOriginalImage() { }

  // Use this for initialization
  void OnEnable()
  {
    // Each enable shows a new screen instance built from the current projectId.
    getMainScreen().show(new FixOriginalImgUI(projectId));

  }

  public static SimpleUiScreen getMainScreen()
  {
    // Gets or creates a GameObject singleton named MainScreen and makes sure it carries a
    // SimpleUiScreen.
    var mainScreen = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
    return mainScreen.aEx_GetOrAddComponent<SimpleUiScreen>();
  }

  class FixOriginalImgUI : UiScreen
  {
    string projectId;
    /// <summary>
    /// Both base folders must end with a separator because projectId is appended directly. Both
    /// hold the same folder.
    /// </summary>
    string projectFolderPath = "F:/devel/workspaces/JobWalkApp/Zenterio/ARMOB-3555/";
    string slideJsonPath = "F:/devel/workspaces/JobWalkApp/Zenterio/ARMOB-3555/";

    public FixOriginalImgUI(string projectId)
    {
      this.projectId = projectId;
    }


    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
    {
      GameObject vertical = f.newDefaultVerticalContainer(target);
      vertical.aEx_addChild(f.newActionbar(ui, "Add & Upload Original Images"));


      GameObject mainPanel = vertical.aEx_addChild(f.newVerticalPanel(3, 24));

      // slides.json is loaded once when the UI is built, so every press of the generate button
      // works on this same SlideContainer instance.
      SlideContainer sc = new FileX(slideJsonPath + projectId + "/slides.json", true).loadJsonFile<SlideContainer>();
      FileX projectFolder = new FileX(projectFolderPath + projectId + "/", true);

      mainPanel.aEx_addChild(f.newButton("generate original images", (a) =>
      {
        addOriginalImg(sc, projectFolder);
      }));
      mainPanel.aEx_addChild(f.newButton("validate", (a) =>
      {
        // Validate and cleanup reload slides_uploaded.json on each press, so they see whatever the
        // last generate or upload step saved.
        SlideContainer uploadedSS = new FileX(slideJsonPath + projectId + "/slides_uploaded.json", true).loadJsonFile<SlideContainer>();
        bool result = validate(uploadedSS, projectFolder);
      }));

      mainPanel.aEx_addChild(f.newButton("clean up local path", (a) =>
      {
        SlideContainer uploadedSC = new FileX(slideJsonPath + projectId + "/slides_uploaded.json", true).loadJsonFile<SlideContainer>();
        cleanupLocalPath(uploadedSC, projectFolder);

        // The cleaned container goes to a separate file, and slides_uploaded.json itself is not
        // rewritten here.
        new FileX(slideJsonPath + projectId + "/slides_uploaded_clean.json", true).saveToJsonFile(uploadedSC);

      }));
    }

    private void cleanupLocalPath(SlideContainer uploadedSC, FileX projectFolder)
    {
      int count = 0;
      // Only MarkerV3 elements with a non-empty local360PhotosToUpload are cleared and counted, so
      // the logged count is the number of markers that lost their local paths.
      VisitorSlideContainerWalker.visit(uploadedSC, (elem) =>
      {
        var marker = elem as MarkerV3;
        if (marker != null)
        {
          if (!marker.local360PhotosToUpload.isNullOrEmpty())
          {
            marker.local360PhotosToUpload = null;
            count++;
          }
        }
        return true;
      }, true);

      Log.e("Done clean up " + count + " local paths");
    }

    private bool validate(SlideContainer sc, FileX projectFolder)
    {
      bool valid = true;
      int count = 0;
      VisitorSlideContainerWalker.visit(sc, (elem) =>
      {
        var marker = elem as MarkerV3;
        if (marker != null)
        {
          // valid starts true and is ANDed for each marker. One marker without an origin URL makes
          // the result false, and a container with no MarkerV3 returns true.
          valid &= !marker.originImageUrl.isNullOrEmpty();

          if(marker.originImageUrl.isNullOrEmpty())
            Log.e("marker " + marker.name + " has no origin Img url!");

          count++;
        }
        return true;
      }, true);
      Log.e("Done validating: " + count + " markerV3");
      return valid;
    }

    private void addOriginalImg(SlideContainer sc, FileX projectFolder)
    {
      // processingQueue holds the image-building tasks. uploadQueue receives upload tasks that are
      // added from inside those tasks' callbacks.
      TaskQueueV3<bool> uploadQueue = new TaskQueueV3<bool>(1);
      TaskQueueV3<bool> processingQueue = new TaskQueueV3<bool>(1);
      FileX slideJsonFile = new FileX(slideJsonPath + projectId + "/slides_uploaded.json", true);
      VisitorSlideContainerWalker.visit(sc, (elem) =>
      {
        var marker = elem as MarkerV3;
        if (marker != null)
        {
          // One processing task is queued per MarkerV3 during the walk; the walk itself does no
          // image work.
          processingQueue.addTask(() =>
          {
            // The task returns only after the callback has cleared wait, so its completion marks
            // the end of this marker's image creation.
            bool wait = true;
            marker.addOriginalImageFromSlice2x1(marker.getDownloadFolderForSlices(projectFolder), (FileX createdOriginImage) =>
            {
              // wait is cleared before the existence check, so the task also finishes when no
              // image was created.
              wait = false;
              if (createdOriginImage.isNotNullAndExists())
              {
                // Replaces any earlier list with a single entry for the new image.
                marker.local360PhotosToUpload = new List<LocalMarkerV3Photo>();
                marker.local360PhotosToUpload.Add(new LocalMarkerV3Photo(createdOriginImage));
                
                // The save runs on the main thread and writes the whole container, including this
                // marker's new local photo entry.
                MainThread.InvokeAsync(() => {
                  slideJsonFile.saveToJsonFile(sc);
                });
                HoloUploadLogicV2.addUploadOriginalImgTaskIfNeeded(marker, uploadQueue);
              }
            });
            //if there is no local original Image, no need to save into json and to upload
            //this protect the exception of opening two streams onto the same file
            while (wait)
            {
              // Polls every 10 ms until the callback, possibly on another thread, sets the
              // captured wait flag to false.
              Thread.Sleep(10);
            }


            return true;
          });
        }

        return true;
      }, true);

      processingQueue.OnFinishedLastTask = () =>
        {
        };

      // After the last upload task, the whole container is saved again on the main thread, so
      // slides_uploaded.json holds the state after the uploads.
      uploadQueue.OnFinishedLastTask = () =>
      {
        MainThread.InvokeAsync(() =>
        {
          slideJsonFile.saveToJsonFile(sc);
        });
      };
    }
  }
}
