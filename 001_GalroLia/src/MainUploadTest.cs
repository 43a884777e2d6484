/*
 * Drives upload tests for projects built from a slides.json file. Each entry point gets a
 * SlideContainer, either by download, from a relative path or from an existing project folder,
 * wraps it in a Project and marks it as uploading. It then refreshes or upgrades the data model
 * through updateSlideContainerIfNeeded and hands the project to UploadHoloV3. The URL-based flow
 * runs as a queued task: it pushes download, login and upload onto the main thread, then blocks
 * its own thread until the upload callback sets a flag. When openProjectAfterUploaded is set, the
 * share URL is opened after upload.
 */
using System;
using System.Threading;
using ZentaFen;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcHttp;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi;
using static RenraVo.SimpleUi.UI.ListUi.CrudListFactory;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.ListUi;
using UnityEngine;
using CoreUnityExtensionV2.CoreUnityExtensions;

///USE-CASE:
///* Upload Holo
public class MainUploadTest : MonoBehaviour
{
   //GUI CONFIG
   public bool openProjectAfterUploaded;
   /// <summary>
   /// When true, a container whose projectFormatVersion differs from Settings.getLatestProjVersion
   /// is upgraded before upload.
   /// </summary>
   public bool autoUpdateToLatestModel = true;


   //INTERFACE ************************

   //flow
   public void startTestWithJsonUrl(String jsonUrl)
   {
      TaskQueueV3<bool> queue = new TaskQueueV3<bool>(1);
      queue.addTask(delegate
      {
         // Written by the upload callback on the main thread and read by the polling loop on the
         // queued task's thread.
         bool isFullyDoneWithProjectUpload = false;

         Debug.LogError("Now starting with tests for jsonUrl=" + jsonUrl);
         // Download, login and upload all start on the main thread, while this task waits in the
         // loop below.
         MainThread.InvokeAsync(delegate
         {
            Downloader downloader = new Downloader();
            // The file is stored as slides.json in the shared test-assets folder, and the callback
            // receives that local file.
            downloader.downloadToFolderIfNeededAsync(jsonUrl, UploadTestsHelper.getFolderContainingAllTestAssets(),
               "slides.json",
               delegate(FileX downloadedSlidesJson)
               {
                  
                  SimpleUiScreen screen = SimpleUiScreen.getOrAddScreen("UserLoginUi");

                  // The upload starts only inside this callback, after getLoggedInUser has
                  // produced a user.
                  UserManager.Instance.getLoggedInUser(screen, delegate(HoloUser a)
                  {
                     runTestForLocalSlideJsonX(downloadedSlidesJson, delegate(Project project)
                     {
                        isFullyDoneWithProjectUpload = true;
                     });
                  });
               });
         });

         // Polls every 100 ms. If the upload callback never fires, this task never returns and the
         // queue stays busy.
         while (!isFullyDoneWithProjectUpload)
         {
            Thread.Sleep(100);
         }

         return true;
      }, null);
   }
   
	[Obsolete("use .startTestWithJsonUrl instead")]
	public void startUploadOfLocalSlidesJson(string pathToSlideJson)
   {
      MainThread.InvokeAsync(delegate
      {
         SimpleUiScreen screen = SimpleUiScreen.getOrAddScreen("UserLoginUi");

         UserManager.Instance.getLoggedInUser(screen, delegate(HoloUser a)
         {
            emulateJWProcessToUploadProject(pathToSlideJson);
         });
      });
   }

   /// <summary>
   /// Unlike the other flows, this one uploads an existing project. It resolves the path against
   /// the placeholder photo's folder, loads slides.json and the projectDescr.json beside it, and
   /// attaches the container to that project instead of creating a new test project.
   /// </summary>
   public void startUploadOfLocalSlidesJsonV2(string relPathToSlideJson)
   {
      SimpleUiScreen screen = SimpleUiScreen.getOrAddScreen("UserLoginUi");

      FileX absPathToSlideJson = new FileX(ReplaceHelper.getPlaceholderPhotoFile().parentDir, relPathToSlideJson);

      SlideContainer loadedSlideJson = absPathToSlideJson.loadJsonFile<SlideContainer>();

      FileX projDescr = new FileX(absPathToSlideJson.parentDir, "projectDescr.json");
      Project prj = projDescr.loadJsonFile<Project>();
      prj.setSlideContainer(loadedSlideJson);
      prj.status = HoloStatus.TOUR_STATUS_UPLOADING;
      updateSlideContainerIfNeeded(prj.getSlideContainer(), prj);

      UploadHoloV3.startUploadingJWProject(prj, delegate (bool a)
      {
         if (openProjectAfterUploaded)
         {
            ShareHelper.openUrl(prj.getShareUrlForHolo());
         }
      });
   }

	private void emulateJWProcessToUploadProject(String relPathToSlideJson)
	{
		FileX absPathToSlideJson = new FileX(ReplaceHelper.getPlaceholderPhotoFile().parentDir, relPathToSlideJson);

		runTestForLocalSlideJsonX(absPathToSlideJson, null);
	}

	/// <summary>
	/// Builds a fresh test project around the loaded container, with unlisted access and uploading
	/// status, before uploading it. onJWProjectUploaded may be null, as it is when called from
	/// emulateJWProcessToUploadProject.
	/// </summary>
	private void runTestForLocalSlideJsonX(FileX absolutePathToSlideJson, Action<Project> onJWProjectUploaded)
	{
		SlideContainer loadedSlideJson = absolutePathToSlideJson.loadJsonFile<SlideContainer>();

		//START actual test
		Project tourForUpload = UploadTestsHelper.newTestProject(loadedSlideJson);
		tourForUpload.accessLevel = "unlisted";
		tourForUpload.status = HoloStatus.TOUR_STATUS_UPLOADING;
		// The photo must be copied before the upload starts, because this step also rewrites the
		// container's local file paths to point at the copy.
		copyPlaceholderPhotoIntoProjectFolder(tourForUpload);

		updateSlideContainerIfNeeded(loadedSlideJson, tourForUpload);

		UploadHoloV3.startUploadingJWProject(tourForUpload, delegate (bool a)
      {
         if (openProjectAfterUploaded)
         {
            ShareHelper.openUrl(tourForUpload.getShareUrlForHolo());
         }
			//callback
			if (onJWProjectUploaded != null)
			{
				// Invoked only after UploadHoloV3 reports back, which lets startTestWithJsonUrl
				// end its polling loop.
				onJWProjectUploaded(tourForUpload);
			}
      });
	}

   /// <summary>
   /// Copies the placeholder photo into a "SphereV3_" subfolder of the project folder. For example,
   /// placeholder.jpg ends up as &lt;project&gt;/SphereV3_placeholder/placeholder.jpg, and the
   /// container's local paths are rewritten against that copy.
   /// </summary>
   private static void copyPlaceholderPhotoIntoProjectFolder(Project tourForUpload)
   {
      FileX placeholderPhoto = ReplaceHelper.getPlaceholderPhotoFile();
      FileX dirForPhotoInProject = 
				new FileX(tourForUpload.getProjectFolder(), "SphereV3_" + placeholderPhoto.GetFileNameWithoutExtension()).createDirIfNeeded();
      FileX photoPathInProject = new FileX(dirForPhotoInProject, placeholderPhoto.getFileName(), false);
      placeholderPhoto.copyTo(photoPathInProject);
		ReplaceHelper.replaceLocalFilePathes(tourForUpload.getSlideContainer(), photoPathInProject, tourForUpload.getProjectFolder());
   }

   /// <summary>
   /// updateStatus always runs. The upgrade runs only when autoUpdateToLatestModel is set and the
   /// version differs, and the version is stamped after updateToLatestDatamodel so the upgrade is
   /// not repeated.
   /// </summary>
   private void updateSlideContainerIfNeeded(SlideContainer slideJsonOriginal, Project project)
   {
      project.getSlideContainer().updateStatus(project, null);


      //autoUpdateToLatestModel
      if (autoUpdateToLatestModel &&
          project.getSlideContainer().settings.projectFormatVersion != Settings.getLatestProjVersion())
      {
         project.getSlideContainer().updateToLatestDatamodel(project);
         project.getSlideContainer().settings.projectFormatVersion = Settings.getLatestProjVersion();
      }

   }
}
