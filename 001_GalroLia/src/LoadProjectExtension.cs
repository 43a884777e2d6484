/*
 * Finds the on-device project and cache folders, downloads and caches project assets, and builds
 * the Unity object tree for a slide. The assets are slide archives, floorplans, thumbnails,
 * branding logos, command files, images and 3D models. loadSlideV2 picks a path by slide type. For
 * an "ar" slide it creates a slide object with a SlideContent child, sets up the marker, and then
 * adds every node through addSlideNode. addSlideNode recurses into group nodes and, for other
 * nodes, uses newSlideObject to load an image, a downloaded model or a built-in asset. Most
 * downloads run as tasks on config.downloadQueue, and each task polls a flag that its asynchronous
 * callback sets. Remote paths are made absolute by getCompleteUrl, cached files are named by ids
 * or SHA1 hashes of URLs, and config.show decides whether GameObjects are built or files are only
 * fetched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UcGoogleAnalytics;
using UcHoloplayer;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using UcHoloplayer.Photosphere;
using CaldaDor.Photosphere;
using UcHttp;
using JalmeRia;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Every field here is a const, so the class keeps no state of its own. What one call leaves for
/// the next lives in the Slide, Node, HoloConfig and files passed in, for example
/// Slide.createdSlideObject and markerPathAbsolute.
/// </summary>
public static class LoadProjectExtension
{
    public const float flipAxisFixForScaleValues = -1;
    /// <summary>
    /// Name of the child under every created slide object that holds the marker and the nodes.
    /// getSlideContentGO finds that child by this exact name, so both sides must use the same
    /// constant.
    /// </summary>
    public const string slideContentGOName = "SlideContent";
    /// <summary>
    /// Prefix for the photo sphere's GameObject name. getPhotoSphereGOName appends the marker name
    /// to it, and the same name is used both to find and to create that child.
    /// </summary>
    private const string sphereGOPrefixName = "SphereV3 ";
    /// <summary>
    /// Subfolder under the outer folder that holds one folder per project, named by the project id
    /// or by its projectFileName.
    /// </summary>
    private const string HB_PROJECTS_FOLDER = "Projects";
    /// <summary>
    /// Subfolder under the outer folder used as a temporary file cache. It is created on demand by
    /// getTempFileCacheFolder.
    /// </summary>
    private const string HB_TEMP_FILE_CACHE_FOLDER = "Cache";
    /// <summary>
    /// Folder inside a project folder that holds floorplan images. Files in it are named "f_" plus
    /// the SHA1 of the floorplan URL.
    /// </summary>
    private const string FLOORPLAN_FOLDERNAME = "floorplans";
    /// <summary>
    /// Subfolder of a project cache folder that holds project thumbnails named "thumb_" plus the
    /// project id.
    /// </summary>
    private const string cachedThumbsFolder = "cachedThumbs";

    /// <summary>
    /// Returns the shared root folder that the project and cache folders live under. On iOS it only
    /// logs errors when that folder is outside IO.persistentDataPath and still returns it, so
    /// callers get the same folder either way.
    /// </summary>
    public static FileX getOuterZenterioFolder()
    {
        StopwatchV2 stopwatch = new StopwatchV2("getOuterZenterioFolder");
        FileX zenterioFolder = IO.getFolderForUserFriendlyInteraction("ZenterioEu", false, true);
        // The check runs only on iOS, and it logs but does not change the returned folder.
        if (SystemHelper.is_iOS() && !zenterioFolder.getFullPath().StartsWith(IO.persistentDataPath))
        {
            Debug.LogError("All persistent files have to be in a subfolder of IO.persistentDataPath, otherwise on iOS this will not work");
            Debug.LogError("   > zenterioFolder.getFullPath()=" + zenterioFolder.getFullPath());
            Debug.LogError("   > IO.persistentDataPath     =" + IO.persistentDataPath);
        }
        return zenterioFolder;
    }

    /// <summary>
    /// Asks for the root again and creates the Projects subfolder if it is missing, so the returned
    /// folder exists on each call.
    /// </summary>
    public static FileX getHoloProjectsFolder()
    {
        return getOuterZenterioFolder().getChild(HB_PROJECTS_FOLDER).createDirIfNeeded();
    }

    /// <summary>
    /// Works like getHoloProjectsFolder but for the Cache subfolder. The directory is created on
    /// demand.
    /// </summary>
    public static FileX getTempFileCacheFolder()
    {
        return getOuterZenterioFolder().getChild(HB_TEMP_FILE_CACHE_FOLDER).createDirIfNeeded();
    }

    /// <summary>
    /// Works out the local file that caches a node's download and hands it to targetFile on the
    /// main thread, so the callback runs later and not inside this call. If the node has a fileUrl,
    /// the name is the SHA1 of that URL, so the same URL always maps to the same cache file.
    /// Otherwise the deprecated modelGUID is the name.
    /// </summary>
    private static void getFileName(this Node n, FileX projectFolder, Action<FileX> targetFile, bool warnIfNotExists = true)
    {
        MainThread.InvokeAsync(() =>
        {
            if (!n.fileUrl.isNullOrEmpty())
            {
                targetFile.InvokeIfNotNull(projectFolder.getChild(n.fileUrl.aEx_GetSHA1Hash(), warnIfNotExists));
            }
            else
            {
#pragma warning disable 0618
                targetFile.InvokeIfNotNull(projectFolder.getChild(n.modelGUID, true));
#pragma warning restore 0618
            }
        });
    }

    /// <summary>
    /// Only "attachFile" and "addSound" commands have files to prefetch. For those it queues a task
    /// that resolves the file name asynchronously and then downloads into extractTo, keeping a file
    /// that already exists.
    /// </summary>
    private static void downloadCommandAssetsIfNeeded(HoloCommand command, FileX extractTo, TaskQueueV3<bool> downloadQueue)
    {
        if (command.name.Equals("attachFile") || command.name.Equals("addSound"))
        {
            downloadQueue.addTask(() =>
            {
                bool downloadDone = false;
                command.getFileNameForCommandFile(filename =>
                {
                    MainThread.InvokeAsync(() =>
                    {
                        // A null name means the command has no value or no URL. The flag is still
                        // set so the queued task can return.
                        if (filename == null)
                        {
                            downloadDone = true;
                            return;
                        }
                        FileX imageFile = extractTo.getChild(filename, true);
                        // Guards against names that leave the extraction folder. For example, a
                        // server name of "../x" resolves to the parent of extractTo, fails
                        // isInsideFolder, and is logged and skipped.
                        if (imageFile != null && !isInsideFolder(imageFile, extractTo))
                        {
                            Log.e("command file name points outside of the target folder, skipping: " + filename);
                            downloadDone = true;
                            return;
                        }
                        imageFile.downloadFileAsync(command.getUrl(), true, downloadedFile => { downloadDone = true; });
                    });
                });
                // Holds the queue task open until a callback above sets downloadDone, polling
                // every 10 ms. The queue therefore counts the task as busy for the whole
                // asynchronous download, not just until it is started.
                while (!downloadDone)
                {
                    Thread.Sleep(10);
                }

                return true;
            });
        }
    }

    /// <summary>
    /// Decides whether file lies inside folder by comparing absolute paths. Path.GetFullPath
    /// resolves ".." segments first, so "a/b/../../c" is judged by where it really points.
    /// </summary>
    private static bool isInsideFolder(FileX file, FileX folder)
    {
        char sep = System.IO.Path.DirectorySeparatorChar;
        // Trims any trailing separators and appends exactly one. This way "/data/proj" does not
        // match a file in "/data/project2", because the prefix checked is "/data/proj/".
        string folderPath = System.IO.Path.GetFullPath(folder.getFullPath()).TrimEnd(sep, System.IO.Path.AltDirectorySeparatorChar) + sep;
        string filePath = System.IO.Path.GetFullPath(file.getFullPath());
        // The comparison is ordinal, so it is case-sensitive even on file systems that are not.
        return filePath.StartsWith(folderPath, StringComparison.Ordinal);
    }

    /// <summary>
    /// Picks the project folder in this order: an overriding _projectPathV2 that exists, then
    /// projectFileName when the id is not valid, then the id. It returns null only when the id is
    /// invalid and projectFileName is null. With createIfNeeded false the path is returned without
    /// creating the directory.
    /// </summary>
    public static FileX getProjectFolder(this Project proj, bool createIfNeeded = true)
    {
        StopwatchV2 stopwatch = new StopwatchV2("getProjectFolder");
        if (proj._projectPathV2.isNotNullAndExists())
        {
            // The override wins only if it is non-null and exists on disk. Otherwise the normal
            // Projects/<id> logic runs even when an override is set.
            return proj._projectPathV2; //return the overriden path
        }
        if (!proj.hasValidId())
        {
            if (proj.projectFileName == null)
            {
                Debug.LogError("both id and projectFileName are null for " + proj);
                return null; //should not happen
            }
            return createIfNeeded ? getHoloProjectsFolder().getChild(proj.projectFileName).createDirIfNeeded() : getHoloProjectsFolder().getChild(proj.projectFileName);
        }
        // "" + proj.id turns the id into the folder name. For example, id 42 gives Projects/42.
        return createIfNeeded ? getHoloProjectsFolder().getChild("" + proj.id).createDirIfNeeded() : getHoloProjectsFolder().getChild("" + proj.id);
    }

    /// <summary>
    /// Points to slides.json inside the project folder. Calling getProjectFolder with its default
    /// creates the folder as a side effect.
    /// </summary>
    public static FileX getSlideContainerFileUnzipped(this Project self)
    {
        return self.getProjectFolder().getChild("slides.json", true);
    }

    /// <summary>
    /// Same folder as the slides file. saveProjectToJson writes a file of this name into whatever
    /// folder it is given.
    /// </summary>
    public static FileX getProjectDescrJsonFile(this Project self)
    {
        return self.getProjectFolder().getChild("projectDescr.json");
    }

    /// <summary>
    /// Returns cachedThumbs/thumb_&lt;id&gt; under the given cache folder, creating cachedThumbs
    /// first. The name has no extension, so callers cannot tell the image type from it.
    /// </summary>
    public static FileX getThumbnailFilename(this Project p, FileX projectCacheFolder)
    {
        FileX thumbnailFolder = projectCacheFolder.getChild(cachedThumbsFolder);
        thumbnailFolder.createDirIfNeeded();

        FileX thumb = thumbnailFolder.getChild("thumb_" + p.id);
        return thumb;
    }

    /// <summary>
    /// Downloads the zipped project, unzips it into projectCacheFolder and reads slides.json from
    /// there. It then either reports an unsupported format version or upgrades the data model and
    /// hands over the container. If slides.json could not be read, onSlideContainerLoaded receives
    /// null. The return value is only whether the zip download was started.
    /// </summary>
    [Obsolete("use project.downloadNeededSlideJsonV2 instead")]
    public static bool downloadSlideContainer(this Project self, FileX projectCacheFolder, Action<SlideContainer> onSlideContainerLoaded, Action<string> onWrongProjectVersion)
    {
        return self.downloadZippedSlideContainerFile(projectCacheFolder, (holoZipFIle) =>
        {
            //do in background, this is a very expensive operation (NOT working in threads, at least on ios)
            holoZipFIle.unzipAsync(projectCacheFolder, future =>
            {
                SlideContainer holoSlides = projectCacheFolder.getChild("slides.json", true).loadJsonFile<SlideContainer>();
                // The version check is skipped when the container or its settings are missing. In
                // that case it falls through to the success path with whatever was loaded.
                if (holoSlides != null && holoSlides.settings != null && !holoSlides.settings.hasSupportedVersionNumber())
                {
                    onWrongProjectVersion(holoSlides.settings.projectFormatVersion);
                }
                else
                {
                    holoSlides?.updateSCToLatestDatamodel();
                    onSlideContainerLoaded(holoSlides);
                }
            });
        });
    }

    /// <summary>
    /// Needs a valid id. It starts a thumbnail download with no callback when a thumbnail URL
    /// exists. It then downloads the project archive to &lt;id&gt;.holo in projectCacheFolder,
    /// replacing any cached copy (neverDownloadIfFileExists is false). It returns true once both
    /// are started, not when they finish.
    /// </summary>
    [Obsolete("use project.downloadNeededSlideJsonV2 instead")]
    public static bool downloadZippedSlideContainerFile(this Project self, FileX projectCacheFolder, Action<FileX> onSlideContainerZipLoaded)
    {
        if (!self.hasValidId())
        {
            Debug.LogError("loadHoloProjectFromWeb: Invalid project " + self);
            return false;
        }

        if (!self.thumbnailUrl.isNullOrEmpty())
        {
            HoloRestHelper.downloadThumnailForProject(new Downloader(), self, projectCacheFolder, null);
        }
        string partialUrl = self.fileUrl;

        FileX outFile = new FileX(projectCacheFolder, self.id + ".holo");
        downloadFileAsync(outFile, partialUrl, false, onSlideContainerZipLoaded);

        return true;
    }

    /// <summary>
    /// Writes the project to projectDescr.json in parentFolder. Any exception is passed to Log.e
    /// and the value Log.e returns is thrown, so the method either returns true or throws.
    /// </summary>
    public static bool saveProjectToJson(this Project p, FileX parentFolder)
    {
        try
        {
            IO.saveToJsonFile(p, parentFolder.getChild("projectDescr.json"));
        }
        catch (Exception exception)
        {
            throw Log.e(exception);
        }
        return true;
    }

    /// <summary>
    /// Returns null for a project without a valid id. Otherwise it appends the id as the "p" query
    /// value of the fixed share address.
    /// </summary>
    public static string getShareUrlForHolo(this Project self)
    {
        if (!self.hasValidId())
        {
            return null;
        }
        return "https://app.projects.example/app/?p=" + self.id;
    }

    /// <summary>
    /// The floorplan folder depends only on projectFolder, not on the floorplan. All floorplans of
    /// a project share it, and it is created if missing.
    /// </summary>
    internal static FileX getFloorplanFolder(this Floorplan floorplan, FileX projectFolder)
    {
        return projectFolder.getChild(FLOORPLAN_FOLDERNAME).createDirIfNeeded();
    }

    /// <summary>
    /// returns the filename under which to find the uploaded floorplan (if already uploaded)
    /// </summary>
    internal static FileX getUploadedFloorplanFilename(this Floorplan floorplan, FileX floorplanFolder)
    {
        if (floorplan == null)
        {
            return null;
        }
        if (floorplan.url.isNullOrEmpty())
        {
            //floorplan not yet uploaded, but local path available then
            return null;
        }
        // The name depends only on the URL. renameWithUrl, downloadFloorplan and
        // getFloorplanToShow therefore all agree on the same "f_<hash>" file for one floorplan.
        return floorplanFolder.getChild("f_" + floorplan.url.aEx_GetSHA1Hash());
    }

    /// <summary>
    /// Prefers the downloaded file named after the URL and falls back to localPathToFloorplanImg.
    /// When neither exists it logs an error but still returns the local path, which may then be
    /// null or point to a missing file.
    /// </summary>
    internal static FileX getFloorplanToShow(this Floorplan floorplan, FileX projectFolder)
    {
        if (floorplan == null)
        {
            return null;
        }

        FileX uploadedFloorplan = floorplan.getUploadedFloorplanFilename(floorplan.getFloorplanFolder(projectFolder));
        if (!uploadedFloorplan.isNotNullAndExists() && !floorplan.localPathToFloorplanImg.isNotNullAndExists())
        {
            Log.e($"no floorplan image found, uploadedFloorplan={uploadedFloorplan} and floorplan.localPathToFloorplanImg={floorplan.localPathToFloorplanImg}");
        }

        return uploadedFloorplan.isNotNullAndExists() ? uploadedFloorplan : floorplan.localPathToFloorplanImg;
    }

    /// <summary>
    /// The true flag on Obsolete makes every call to this method a compile error. Only
    /// getFloorplanToShow and getUploadedFloorplanFilename name these files in callable code.
    /// </summary>
    [Obsolete("use getFloorplanToShow", true)]
    internal static FileX getFloorplanFilename(this Floorplan floorplan, FileX targetProjectFolder)
    {
        if (floorplan == null)
        {
            return null;
        }
        FileX floorplanFolder = new FileX(targetProjectFolder, FLOORPLAN_FOLDERNAME).createDirIfNeeded();
        if (floorplan.url.isNullOrEmpty())
        {
            if (floorplan.localPathToFloorplanImg == null)
            {
                Log.e("Must be a not yet uploaded floorplan, but path to img was null");
            }
            //mobile app uploaded floorplan probably
            return new FileX(floorplanFolder, floorplan.localPathToFloorplanImg.getFileName());
        }
        return new FileX(floorplanFolder, "f_" + floorplan.url.aEx_GetSHA1Hash());
    }

    /// <summary>
    /// Copies a local floorplan image to the URL-based name in the project's floorplan folder, so
    /// later lookups find it as if it had been downloaded. It does nothing when the local file is
    /// missing, and it logs and returns when there is no URL yet.
    /// </summary>
    internal static void renameWithUrl(this Floorplan floorplan, FileX targetProjectFolder)
    {
        if (floorplan.localPathToFloorplanImg == null || !floorplan.localPathToFloorplanImg.exists)
        {
            return;
        }
        FileX floorplanFolder = targetProjectFolder.getChild(FLOORPLAN_FOLDERNAME).createDirIfNeeded();
        if (floorplan.url.isNullOrEmpty())
        {
            Debug.LogError("Can't move floorplan to the correct folder, the url doesn't exist");
            return;
        }
        FileX targetExtractPath = floorplanFolder.getChild("f_" + floorplan.url.aEx_GetSHA1Hash());
        floorplan.localPathToFloorplanImg.copyTo(targetExtractPath, false);
    }

    /// <summary>
    /// Resolves the same "f_&lt;hash&gt;" target as getFloorplanToShow and downloads into it. A
    /// file already present is reused, and onDone receives the resulting file or null. timeout is
    /// passed through to downloadFileAsync.
    /// </summary>
    internal static void downloadFloorplan(this Floorplan floorplan, FileX targetProjectFolder, Action<FileX> onDone, int timeout = 60)
    {
        FileX targetFloorplanFolder = floorplan.getFloorplanFolder(targetProjectFolder);
        FileX uploadedFloorplan = floorplan.getUploadedFloorplanFilename(targetFloorplanFolder);
        uploadedFloorplan.downloadFileAsync(floorplan.url, true, downloadedFile =>
        {
            //done download floorplan
            onDone?.Invoke(downloadedFile);

        }, timeout);
    }

    /// <summary>
    /// Older version of loadSlideV2. It differs in that marker errors go straight to onError
    /// without tearing down created objects, the floorplan download is not put on the download
    /// queue, and sphere markers use PhotosphereFactory.newPhotosphere.
    /// </summary>
    [Obsolete("use loadSlideV2 instead")]
    public static bool loadSlide(this Slide slide, HoloConfig config, FileX targetExtractFolder, Action<Exception> onError, GameObject slideParentGo = null)
    {
        if (slide == null)
        {
            return false;
        }
        switch (slide.slideType)
        {
            case "ar":
                // With config.show false, no GameObjects are created. The marker and nodes are
                // still processed with null parents so their downloads happen.
                if (config.show)
                {
                    GameObject slideObj = new GameObject(slide.slideName);
                    if (slideParentGo != null)
                    {
                        slideParentGo.aEx_addChild(slideObj);
                    }
                    GameObject slideContentGo = slideObj.aEx_addChild(new GameObject(slideContentGOName));
                    slide.createdSlideObject = slideObj;

                    //check for marker
                    slide.setupMarkerForSlide(config, slideObj, slideContentGo, targetExtractFolder, onError);

                    //load objects: 2d images, 3d models, predefined 3d models
                    slide.addAllSlideNodes(config, slideContentGo, targetExtractFolder);

                    //create measuring things visible
                    slide.showAllMeasurementLines(slideContentGo);
                    slide.showAllMeasurementWalls(slideContentGo);

                    AnalyticsHelper.TrackEvent("LoadSlide", "Type 3D");
                }
                else
                {
                    slide.setupMarkerForSlide(config, null, null, targetExtractFolder, onError);

                    slide.addAllSlideNodes(config, null, targetExtractFolder);
                }
                return true;

            case "html":
                //open html file in browser
                FileX htmlFile = targetExtractFolder.getChild(slide.htmlPath, true);
                if (htmlFile.exists)
                {
                    Application.OpenURL(htmlFile.path);
                }
                else
                {
                    //seems to be a web url
                    Application.OpenURL(slide.htmlPath);
                }
                AnalyticsHelper.TrackEvent("LoadSlide", "Type HTML");
                return true;

            case "floorplan":
                slide.floorplanDetails.downloadFloorplan(targetExtractFolder, floorplan => { AnalyticsHelper.TrackEvent("LoadSlide", "Type Floorplan"); }, 30);
                return true;

            default:
                Debug.LogError("Slide not shown, unsupported slideType=" + slide.slideType);
                AnalyticsHelper.TrackEvent("LoadSlide", "Unsupported", slide.slideType);
                return false;
        }
    }

    /// <summary>
    /// Loads one slide according to slideType and returns true when the type is handled. It returns
    /// false for a null slide or an unknown type. For "ar" slides the created root is stored in
    /// slide.createdSlideObject, which getSlideContentGO, getSphereGO and setOnClickCommandOnSphere
    /// read later.
    /// </summary>
    public static bool loadSlideV2(this Slide slide, HoloConfig config, FileX targetExtractFolder, Action<Exception> onError, GameObject slideParentGo = null)
    {
        if (slide == null)
        {
            return false;
        }
        switch (slide.slideType)
        {
            case "ar":
                if (config.show)
                {
                    // The slide object is named after the slide and optionally parented. Its only
                    // direct child at creation is SlideContent, which receives the marker, the
                    // nodes and the measurement objects.
                    GameObject slideObj = new GameObject(slide.slideName);
                    if (slideParentGo != null)
                    {
                        slideParentGo.aEx_addChild(slideObj);
                    }
                    GameObject slideContentGo = slideObj.aEx_addChild(new GameObject(slideContentGOName));
                    slide.createdSlideObject = slideObj;

                    //check for marker
                    slide.setupMarkerForSlideV2(config, slideObj, slideContentGo, targetExtractFolder, e =>
                    {
                        //marker failed to load
                        slideContentGo.aEx_destroyAllChildren();
                        slideObj.aEx_destroyAllChildren(); //content
                        slideObj.aEx_destroy(); //slideObject
                        slide.createdSlideObject = null;
                        config.downloadQueue.AbortAndCancelAllTasks();

                        //notify
                        onError?.Invoke(e);
                    });

                    //load objects: 2d images, 3d models, predefined 3d models
                    slide.addAllSlideNodes(config, slideContentGo, targetExtractFolder);

                    //create measuring things visible
                    slide.showAllMeasurementLines(slideContentGo);
                    slide.showAllMeasurementWalls(slideContentGo);

                    AnalyticsHelper.TrackEvent("LoadSlide", "Type 3D");
                }
                else
                {
                    // Without show, marker setup and node adding only fetch files. Null parents
                    // are passed, and onError goes straight through because nothing needs tearing
                    // down.
                    slide.setupMarkerForSlideV2(config, null, null, targetExtractFolder, onError);

                    slide.addAllSlideNodes(config, null, targetExtractFolder);
                }
                return true;
            case "html":

                //open html file in browser
                FileX htmlFile = targetExtractFolder.getChild(slide.htmlPath, true);
                if (htmlFile.exists)
                {
                    Application.OpenURL(htmlFile.path);
                }
                else
                {
                    //seems to be a web url
                    Application.OpenURL(slide.htmlPath);
                }
                AnalyticsHelper.TrackEvent("LoadSlide", "Type HTML");
                return true;
            case "floorplan":

                // The floorplan download runs as a queue task that blocks until its callback
                // fires. onError is handed to the queue so it can report a failing task. The
                // method returns true as soon as the task is queued.
                config.downloadQueue.addTask(() =>
                {
                    bool downloadDone = false;
                    slide.floorplanDetails.downloadFloorplan(targetExtractFolder, floorplan =>
                    {
                        AnalyticsHelper.TrackEvent("LoadSlide", "Type Floorplan");
                        downloadDone = true;
                    }, 30);
                    while (!downloadDone)
                    {
                        Thread.Sleep(10);
                    }
                    return true; //just to confirm that task succeeded
                }, onError);

                return true;

            default:
                Log.e("Slide not shown, unsupported slideType=" + slide.slideType);
                AnalyticsHelper.TrackEvent("LoadSlide", "Unsupported", slide.slideType);
                return false;
        }
    }

    /// <summary>
    /// Gets the marker image file. When markerUrl is set it downloads into extractTo under
    /// origFile, or "markerForSlide"+slideName if origFile is empty, and reuses that file when
    /// present. Otherwise the callback runs at once with the local marker path.
    /// </summary>
    public static void downloadMarkerImage(this Slide slide, FileX extractTo, Action<FileX> callback)
    {
        //check for marker as image
        if (slide.markerUrl != null)
        {
            //use shared marker, should be an exact 16:9 rectangle with full white content
            string uniqueName = slide.origFile;
            if (string.IsNullOrEmpty(uniqueName))
            {
                // Used when the slide has no original file name. Two slides with the same name
                // therefore share one cached marker file.
                uniqueName = "markerForSlide" + slide.slideName;
            }
            FileX targetImagePath = extractTo.getChild(uniqueName);

            downloadFileAsync(targetImagePath, slide.markerUrl, true, callback);
        }
        else
        {
            callback(extractTo.getChild(slide.marker, true));
        }
    }

    /// <summary>
    /// Builds the sphere's GameObject name from the marker name. Creating and finding the sphere
    /// both go through here, so they stay in step.
    /// </summary>
    internal static string getPhotoSphereGOName(this MarkerV3 markerV3)
    {
        return sphereGOPrefixName + markerV3.name;
    }

    /// <summary>
    /// Adds onSphereClicked to the OnClickCommand on each child of the sphere object, creating
    /// components as needed. It uses +=, so calling it twice makes one click run the handler twice.
    /// It does nothing before the slide object exists.
    /// </summary>
    internal static void setOnClickCommandOnSphere(this Slide slide, UnityAction<UnityEngine.EventSystems.PointerEventData> onSphereClicked)
    {
        if (slide.createdSlideObject == null)
        {
            return;
        }
        // Looks for the sphere directly under createdSlideObject and creates an empty one there if
        // absent. getSphereGO instead searches under SlideContent.
        GameObject sphereGO = slide.createdSlideObject.aEx_GetOrAddChild(slide.markerV3.getPhotoSphereGOName());
        sphereGO.ForEachChild(child =>
        {
            OnClickCommand clickCommand = child.aEx_GetOrAddComponent<OnClickCommand>();
            clickCommand.onClick += onSphereClicked;
        });
    }

    /// <summary>
    /// Returns the SlideContent child of the created slide object, or null when the slide has not
    /// been built.
    /// </summary>
    private static GameObject getSlideContentGO(this Slide slide)
    {
        if (slide.createdSlideObject == null)
        {
            return null;
        }
        return slide.createdSlideObject.aEx_GetChild(slideContentGOName);
    }
    /// <summary>
    /// Returns the photo sphere under SlideContent. It returns null when the slide is not built,
    /// has no markerV3, or has no content object.
    /// </summary>
    private static GameObject getSphereGO(this Slide slide)
    {
        if (slide.createdSlideObject == null || slide.markerV3 == null)
        {
            return null;
        }
        GameObject slideContentGo = slide.getSlideContentGO();
        if (slideContentGo == null)
        {
            return null;
        }
        return slideContentGo.aEx_GetChild(slide.markerV3.getPhotoSphereGOName());
    }
    /// <summary>
    /// Treats the slide as a cube map only when no sphere object is found and the first child of
    /// SlideContent has exactly six children, one per cube face. Five or seven children count as no
    /// cube map.
    /// </summary>
    private static bool isCubeMap(this Slide slide)
    {
        GameObject sphereGO = slide.getSphereGO();
        if (sphereGO == null)
        {
            GameObject slideContentGO = slide.getSlideContentGO();
            if (slideContentGO != null)
            {
                GameObject childOne = slideContentGO.aEx_GetChild(0);
                if (childOne != null && childOne.aEx_GetChildCount() == 6)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Tells whether the panorama geometry is ready. A cube map always counts. Otherwise it counts
    /// children of the HD slice wrapper and falls back to the low-quality wrapper only when HD has
    /// none. For example, HD 0 and low 4 gives true, and 0 and 0 gives false.
    /// </summary>
    internal static bool hasSlicesGO(this Slide slide)
    {
        if (slide.isCubeMap())
        {
            return true;
        }
        int size = slide.getSphereGO()
                        .aEx_GetChild(PhotosphereFactory.HDSliceWrapperGOName)
                        .aEx_GetChildCount();
        if (size == 0) //hd objects not ready, try low quality
        {
            size = slide.getSphereGO()
                        .aEx_GetChild(PhotosphereFactory.LowSliceWrapperGOName)
                        .aEx_GetChildCount();
        }
        return size > 0;
    }

    /// <summary>
    /// Sets up the marker for the old loadSlide by markerType. The sphere and cube types build the
    /// photosphere at once. TYPE_2D and TYPE_3D download their marker files and finish in
    /// callbacks. "NONE" and "-1" add nothing.
    /// </summary>
    private static void setupMarkerForSlide(this Slide slide, HoloConfig config, GameObject slideObj, GameObject slideContent, FileX targetExtractFolder, Action<Exception> onError)
    {
        //setup marker
        switch (slide.markerType)
        {
            case "TYPE_CUBE":
            case "TYPE_SPHERE":
                if (config.show)
                {
                    //create sphere marker containing all photos
                    GameObject sphere = PhotosphereFactory.newPhotosphere(slide, config, targetExtractFolder, onError);
                    if (sphere != null)
                    {
                        // The sphere is rotated by the marker's stored rotation before being
                        // placed under SlideContent. StayAtCamera is then added to the whole slide
                        // object.
                        sphere.transform.localRotation = slide.markerV3.getUnityRotation();
                        slideContent.aEx_addChild(sphere);
                    }

                    slideObj.aEx_GetOrAddComponent<StayAtCamera>();
                    AnalyticsHelper.TrackEvent("setupMarker", "Showing Sphere Marker");
                }
                else
                {
                    // Without show, the sphere is still built through the factory. The progress
                    // entry is set to 0 and then 100 around that call, under a key unique to the
                    // slide.
                    ProgressScreen.showProgress("createSphereObject_" + slide.slideName, 0);
                    GameObject sphere = PhotosphereFactory.newPhotosphere(slide, config, targetExtractFolder, onError);
                    ProgressScreen.showProgress("createSphereObject_" + slide.slideName, 100);
                }
                break;
            // The marker image arrives in a callback. Only with show is it stored in
            // markerPathAbsolute and turned into a sprite, because new2DMarkerImage reads that
            // path.
            case "TYPE_2D":
                slide.downloadMarkerImage(targetExtractFolder, pathToImg =>
                {
                    if (config.show)
                    {
                        slide.markerPathAbsolute = pathToImg;

                        //create image and place in field of view
                        GameObject image;
                        Action hideImageCallback;
                        slide.new2DMarkerImage(config, out image, out hideImageCallback);
                        slideContent.aEx_addChild(image);

                        // Lowers the whole slide object by half a unit and turns SlideContent 180
                        // degrees about Y. This also affects the nodes placed in SlideContent.
                        slideObj.transform.localPosition = new Vector3(0, -0.5f, 0);

                        //somehow in galaxy S7 Edge it has to be 180, otherwise inverted, and while it looks more like 0... hu? ask galaxy?
                        slideContent.transform.localRotation = Quaternion.Euler(0, 180, 0);
                    }
                });
                break;
            // Downloads the point cloud archive, reusing a cached one. It unzips the archive into
            // a folder named after pointcloudUuid next to it. An existing folder is taken as
            // already unpacked and loaded directly.
            case "TYPE_3D":
                {
                    FileX pointcloudPath = targetExtractFolder.getChild(slide.pointcloudName);
                    pointcloudPath.downloadFileAsync(slide.pointcloudUrl, true, pathToCloudZip =>
                    {
                        FileX cloudUnzipFolder = pathToCloudZip.parentDir.getChild(slide.pointcloudUuid);
                        if (!cloudUnzipFolder.exists)
                        {
                            //do in background
                            pathToCloudZip.unzipAsync(cloudUnzipFolder, future =>
                            {
                                slide.loadCloudMarker(config, slideObj, slideContent, cloudUnzipFolder);
                            });
                        }
                        else
                        {
                            slide.loadCloudMarker(config, slideObj, slideContent, cloudUnzipFolder);
                        }
                    });
                }
                break;
            case "NONE":
                break;
            case "-1":
                break;
            default:
                Debug.LogError("Marker ignored! unsupported slide.markerType=" + slide.markerType);
                if (config.show)
                    AnalyticsHelper.TrackEvent("setupMarker", "Unsupported", slide.markerType);
                break;
        }
    }

    // the new one
    private static void setupMarkerForSlideV2(this Slide slide, HoloConfig config, GameObject slideObj, GameObject slideContent, FileX targetExtractFolder, Action<Exception> onError)
    {
        //setup marker
        switch (slide.markerType)
        {
            // Marker setup for loadSlideV2. It differs from setupMarkerForSlide in four ways:
            // spheres come from PhotosphereFactory.addToDownloadQueueIfNeeded, progress is shown
            // only when show is true, no StayAtCamera is added, and "-1" is logged as corrupt
            // data.
            case "TYPE_CUBE":
            case "TYPE_SPHERE":
                if (config.show)
                {
                    ProgressScreen.showProgress("createSphereObject_" + slide.slideName, 0);

                    //create sphere marker containing all photos
                    GameObject sphere = PhotosphereFactory.addToDownloadQueueIfNeeded(slide, config, targetExtractFolder, onError);

                    ProgressScreen.showProgress("createSphereObject_" + slide.slideName, 100);
                    // addToDownloadQueueIfNeeded may return null. Then nothing is added here, but
                    // the analytics event is still sent.
                    if (sphere != null)
                    {
                        sphere.transform.localRotation = slide.markerV3.getUnityRotation();
                        slideContent.aEx_addChild(sphere);
                    }

                    AnalyticsHelper.TrackEvent("setupMarker", "Showing Sphere Marker");
                }
                else
                {

                    GameObject sphere = PhotosphereFactory.addToDownloadQueueIfNeeded(slide, config, targetExtractFolder, onError);
                }
                break;

            case "TYPE_2D":
                slide.downloadMarkerImage(targetExtractFolder, pathToImg =>
                {
                    if (config.show)
                    {
                        slide.markerPathAbsolute = pathToImg;

                        //create image and place in field of view
                        GameObject image;
                        Action hideImageCallback;
                        slide.new2DMarkerImage(config, out image, out hideImageCallback);
                        slideContent.aEx_addChild(image);

                        slideObj.transform.localPosition = new Vector3(0, -0.5f, 0);

                        //somehow in galaxy S7 Edge it has to be 180, otherwise inverted, and while it looks more like 0... hu? ask galaxy?
                        slideContent.transform.localRotation = Quaternion.Euler(0, 180, 0);
                    }
                });
                break;

            // Same point cloud flow as in setupMarkerForSlide. The zip is reused if present and
            // unpacked only when its folder is missing, then loadCloudMarker runs.
            case "TYPE_3D":
                {
                    FileX pointcloudPath = targetExtractFolder.getChild(slide.pointcloudName);
                    pointcloudPath.downloadFileAsync(slide.pointcloudUrl, true, pathToCloudZip =>
                    {
                        FileX cloudUnzipFolder = pathToCloudZip.parentDir.getChild(slide.pointcloudUuid);
                        if (!cloudUnzipFolder.exists)
                        {
                            //do in background
                            pathToCloudZip.unzipAsync(cloudUnzipFolder, future =>
                            {
                                slide.loadCloudMarker(config, slideObj, slideContent, cloudUnzipFolder);
                            });
                        }
                        else
                        {
                            slide.loadCloudMarker(config, slideObj, slideContent, cloudUnzipFolder);
                        }
                    });
                }
                break;
            case "NONE":
                break;
            case "-1":
                // "-1" adds no marker, just like "NONE", but is logged as an error.
                Debug.LogError("slide json corrupted, markertype -1 should be converted to NONE by web frontend");
                break;
            default:
                Debug.LogError("Marker ignored! unsupported slide.markerType=" + slide.markerType);
                if (config.show)
                    AnalyticsHelper.TrackEvent("setupMarker", "Unsupported", slide.markerType);
                break;
        }
    }

    /// <summary>
    /// Builds the point cloud marker from an unpacked folder. It returns with an error log when the
    /// folder is missing. With show it records the first .yaml file as markerPathAbsolute, then
    /// builds the model and turns SlideContent to (270, 180, 0).
    /// </summary>
    private static void loadCloudMarker(this Slide slide, HoloConfig config, GameObject slideObj, GameObject slideContent, FileX cloudUnzipFolder)
    {
        if (!cloudUnzipFolder.exists)
        {
            Debug.LogError("marker file for " + slide.slideName + " missing!");
            return;
        }

        if (config.show)
        {
            //expecting .yaml for the point cloud, we cannot expect a fileName in the json!
            FileX pointcloudFile = cloudUnzipFolder.getYamlFileIn();
            // new3DMarkerModel looks for the .obj in markerPathAbsolute.parentDir. The .yaml found
            // here therefore also decides where the model is searched for.
            slide.markerPathAbsolute = pointcloudFile;

            //create model and place in field of view
            GameObject model;
            Action hideMarkerCallback;
            slide.new3DMarkerModel(config, out model, out hideMarkerCallback);
            slideContent.aEx_addChild(model);

            slideContent.transform.localRotation = Quaternion.Euler(270, 180, 0);
        }
    }

    /// <summary>
    /// Adds the slide's top-level nodes in list order. A null or empty node list adds nothing.
    /// </summary>
    private static void addAllSlideNodes(this Slide slide, HoloConfig config, GameObject slideObj, FileX extractTo)
    {
        if (slide.nodes.isNullOrEmpty())
        {
            return;
        }
        int countNodes = slide.nodes.Count;
        for (int i = 0; i < countNodes; i++)
        {
            Node s1 = slide.nodes[i];
            slide.addSlideNode(s1, config, slideObj, extractTo);
        }
    }

    /// <summary>
    /// Sends group nodes to addGroupForGroupNode and all others to addSlideObjectForNode.
    /// Exceptions are caught and logged, so one broken node does not stop its siblings in
    /// addAllSlideNodes.
    /// </summary>
    public static void addSlideNode(this Slide slide, Node slideNode, HoloConfig config, GameObject slideObj, FileX extractTo, bool setOnClickNodeRenderer = true)
    {
        try
        {
            if (slideNode.isModelGroupNode())
            {
                slide.addGroupForGroupNode(slideNode, config, slideObj, extractTo);
            }
            else
            {
                slide.addSlideObjectForNode(slideObj, slideNode, config, extractTo, setOnClickNodeRenderer);
            }
        }
        catch (Exception e)
        {
            Log.e(e);
        }
    }

    /// <summary>
    /// With show, inserts a "Layer &lt;name&gt;" object under the parent, links it to the group
    /// node, and calls getGroupVisibility, whose result is not used here. Without show, children
    /// get a null parent and only their downloads happen.
    /// </summary>
    private static void addGroupForGroupNode(this Slide slide, Node layerNode, HoloConfig config, GameObject parentObj, FileX extractTo)
    {
        List<Node> children = layerNode.nodes; //could also be a layer..
        GameObject targetGo = null;
        if (config.show)
        {
            //push a layer GO between
            targetGo = parentObj.aEx_addChild(new GameObject("Layer " + layerNode.displayName));
            layerNode.linkedGameObjectRef = targetGo;
            layerNode.getGroupVisibility();
        }
        foreach (Node child in children)
        {
            // Recurses through addSlideNode, so nested groups nest Layer objects one level per
            // group.
            slide.addSlideNode(child, config, targetGo, extractTo);
        }
    }

    /// <summary>
    /// Name given to a node's holder object. Lookups that find a node's GameObject by name must use
    /// the same "Node " prefix.
    /// </summary>
    internal static string getNodeGOName(this Node n)
    {
        return "Node " + n.displayName;
    }
    /// <summary>
    /// Loads the node's object and, once the loader calls back, builds the holder: a "Node
    /// &lt;name&gt;" object placed with the node's position and rotation. It then attaches click
    /// behaviour when the node has a command or is a markup object. Command files are queued right
    /// away, not in the callback.
    /// </summary>
    private static void addSlideObjectForNode(this Slide slide, GameObject slideObj, Node n, HoloConfig config, FileX extractTo, bool setOnClickNodeRenderer = true)
    {
        newSlideObject(n, config, extractTo, slide, nodeObj =>
        {
            GameObject tmpObj = null;
            if (config.show)
            {
                tmpObj = slideObj.aEx_addChild(new GameObject(n.getNodeGOName()));
                tmpObj.transform.localPosition = n.GetUnityPosition();
                tmpObj.transform.localRotation = n.GetUnityRotation();
                tmpObj.aEx_addChild(n.newLoadingAnimation(config));

                if (n.is2dImage())
                {
                    // Only 2D image nodes get LookAtCam, aimed at config.cam, so that flat images
                    // face the viewer.
                    tmpObj.aEx_GetOrAddComponent<LookAtCam>().cam = config.cam;
                }

                // The placeholder added above is removed again in the same callback, before the
                // loaded object or the null check.
                tmpObj.aEx_destroyAllChildren(); // remove loading anim

                // On a null object the empty holder stays in the scene and no click handler is
                // attached. Command files are still fetched by the call after newSlideObject.
                if (nodeObj == null)
                {
                    //could not load model for marker
                    if (config.show)
                    {
                        Debug.LogError("Could not load model for " + n);
                    }
                    return;
                }

                tmpObj.aEx_addChild(nodeObj);
                try
                {
                    // A texSide of 0 or more chooses a culling shader, and a node colour is
                    // applied when set. Errors here are only logged so the layer assignment below
                    // still runs.
                    if (n.texSide >= 0)
                    {
                        setCullingModeForGO(n, nodeObj);
                    }
                    if (!n.color.isNullOrEmpty())
                    {
                        nodeObj.aEx_setColor(n.getColor());
                    }
                }
                catch (Exception e)
                {
                    Log.e(e);
                }
                // Copies the slide object's layer to every object under the holder, so loaded
                // models render and are hit-tested on the slide's layer.
                tmpObj.aEx_setLayerInChildren(slideObj.layer);
            } //end if config.show

            if (n.command != null || n.isMarkupObj())
            {
                // Click behaviour comes from the config's factory, which may return null. It is
                // wired to renderers only when setOnClickNodeRenderer is true.
                if (config.onCreateCommandForNode != null && config.show)
                {
                    UnityAction clickCommand = config.onCreateCommandForNode(n, extractTo, nodeObj);
                    if (setOnClickNodeRenderer && clickCommand != null)
                    {
                        setOnClickActionForFoundNodeRenderer(n, nodeObj, clickCommand);
                    }
                }
            }
        });

        if (n.command != null)
        {
            downloadCommandAssetsIfNeeded(n.command, extractTo, config.downloadQueue);
        }
    }

    /// <summary>
    /// Adds click handling to every MeshRenderer and SpriteRenderer in the node object. onClick is
    /// assigned with =, not +=, so a second call replaces the earlier handler instead of stacking.
    /// Hover handling is added only for nodes with a command, so markup nodes without one get
    /// clicks but no hover.
    /// </summary>
    private static void setOnClickActionForFoundNodeRenderer(Node n, GameObject nodeObj, UnityAction clickCommand)
    {
        MeshRenderer[] renderers = nodeObj.GetComponentsInChildren<MeshRenderer>();
        var length = renderers.Length;
        for (int i = 0; i < length; i++)
        {
            MeshRenderer rendererGo = renderers[i];

            //add onClick listener
            OnClickCommand onClickForRenderer = rendererGo.gameObject.aEx_GetOrAddComponent<OnClickCommand>();
            if (n.isIntegratedModel())
            {
                // Integrated models get a larger hit area, and only their mesh renderers are set
                // this way. Sprite renderers below never get it.
                onClickForRenderer.forceBiggerHitbox = true;
            }
            onClickForRenderer.onClick = eventData => clickCommand();
            // Whether the click also fires in stereo mode is decided from the node's command. This
            // is done for each renderer, mesh and sprite alike.
            onClickForRenderer.triggerInStereoMode = ZenterioV2Helper.shouldEnableOnClickInStereoMode(n.command);

            if (n.command != null)
            {
                var hover = rendererGo.gameObject.aEx_GetOrAddComponent<HoverOverController>();
                hover.n = n;
                hover.targetGoOfNode = nodeObj;
            }
        }
        SpriteRenderer[] spriteRenderers = nodeObj.GetComponentsInChildren<SpriteRenderer>();
        var spriteRendererLength = spriteRenderers.Length;
        for (int i = 0; i < spriteRendererLength; i++)
        {
            SpriteRenderer spriteRenderer = spriteRenderers[i];

            //add onClick listener
            OnClickCommand onClickForRenderer = spriteRenderer.gameObject.aEx_GetOrAddComponent<OnClickCommand>();
            onClickForRenderer.onClick = eventData => clickCommand();
            onClickForRenderer.triggerInStereoMode = ZenterioV2Helper.shouldEnableOnClickInStereoMode(n.command);

            if (n.command != null)
            {
                var hover = spriteRenderer.gameObject.aEx_GetOrAddComponent<HoverOverController>();
                hover.n = n;
                hover.targetGoOfNode = nodeObj;
            }
        }
        // Clicks need a renderer to sit on. With none in the hierarchy the command cannot be
        // triggered from this node, which is logged.
        if (renderers.Length == 0 && spriteRenderers.Length == 0)
        {
            // there is nothing you can do here except hope that the user will click on some random element in the scene to trigger the action
            Debug.LogError("Can't find any renderer in gameobject " + nodeObj + ", not possible to add command " + n.command + " from node " + n);
        }
    }

    /// <summary>
    /// Maps texSide to a shader: 0 keeps the model's own, 1 uses Custom/CullFront, 2 uses
    /// Custom/CullOff, and any other value is logged and left unchanged.
    /// </summary>
    private static void setCullingModeForGO(this Node n, GameObject result)
    {
        switch (n.texSide)
        {
            case 0:
                break;

            case 1:
                result.aEx_setShader("Custom/CullFront");
                break;

            case 2:
                result.aEx_setShader("Custom/CullOff");
                break;

            default:
                Debug.LogError("Invalid value in n.texSide=" + n.texSide);
                break;
        }
    }

    /// <summary>
    /// Builds the point cloud marker object mirrored on Z by the -1 scale. The first .obj next to
    /// markerPathAbsolute is loaded asynchronously and added as a child when the loader calls back,
    /// so the returned object may be empty at first. The returned callback makes it 30% opaque
    /// white.
    /// </summary>
    private static void new3DMarkerModel(this Slide slide, HoloConfig config, out GameObject markerGO, out Action markerFoundFirstTimeCallback)
    {
        GameObject o = new GameObject("3D Marker for " + slide.slideName);
        o.aEx_setTagSmart("MarkerUiTag");
        o.transform.localScale = new Vector3(1, 1, -1);
        config.modelLoader.load(slide.markerPathAbsolute.parentDir.findFirstChildOfType("obj"),
                               model =>
                               {
                                   o.aEx_addChild(model);
                               }, newProgressListener("marker3d"), false, true);
        markerFoundFirstTimeCallback = () =>
        {
            //set marker semi-transparent
            o.aEx_setColor(new Color(1, 1, 1, 0.3f));
        };
        markerGO = o;
    }

    /// <summary>
    /// Builds a semi-transparent sprite for the 2D marker, sized to the marker's real width and
    /// height and turned -90 on X so it lies in the horizontal plane. The returned callback hides
    /// it.
    /// </summary>
    private static void new2DMarkerImage(this Slide slide, HoloConfig config, out GameObject markerGO, out Action markerFoundFirstTimeCallback)
    {
        markerGO = new GameObject("MarkerImage for " + slide.slideName);
        markerGO.aEx_setTagSmart("MarkerUiTag");

        //load and assign image
        Sprite sprite = IO.loadAsset<Sprite>(slide.markerPathAbsolute);
        SpriteRenderer spriteRenderer = markerGO.aEx_GetOrAddComponent<SpriteRenderer>();
        spriteRenderer.sprite = sprite;

        //set marker semi-transparent
        Color color = spriteRenderer.color;
        color.a = 0.5f;
        spriteRenderer.color = color;

        // Divides by the sprite's larger side so it becomes one unit wide before scaling. For
        // example, a 2 by 1 sprite gives factor 0.5, and markerWidth 0.3 gives an X scale of
        // -0.15, drawing it 0.3 wide. The minus mirrors it on X.
        float fittingFactor = 1 / Math.Max(spriteRenderer.bounds.size.x, spriteRenderer.bounds.size.y);
        markerGO.transform.localScale = new Vector3(-1 * slide.markerWidth * fittingFactor, slide.markerHeight * fittingFactor, 1);
        markerGO.transform.localRotation = Quaternion.Euler(new Vector3(-90, -180, 0));
        markerFoundFirstTimeCallback = createHideMarkerListener(markerGO);
    }

    /// <summary>
    /// Obsolete with error true, so calls do not compile. loadJsonFile&lt;SlideContainer&gt; is the
    /// way to read the file.
    /// </summary>
    [Obsolete("use fileX.loadJsonFile<SlideContainer> instead", true)]
    public static SlideContainer loadSlideContainerFromJson(this FileX slidesJsonFile)
    {
        return slidesJsonFile.loadJsonFile<SlideContainer>();
    }

    /// <summary>
    /// Returns true only for more than one top-level slide. An empty list, or one that
    /// isNullOrEmpty treats as empty, gives false.
    /// </summary>
    public static bool holoHasMoreThenOneSlide(this SlideContainer holoSlides)
    {
        if (holoSlides.slides.isNullOrEmpty())
        {
            return false;
        }
        return holoSlides.slides.Count > 1;
    }

    /// <summary>
    /// returns the slide if already available, otherwise we have to request co the children
    /// </summary>
    /// <param name="holo"></param>
    /// <param name="slideId"></param>
    /// <returns>null: server needed</returns>
    public static Slide getSlideForId(this SlideContainer holo, long slideId)
    {
        // Checks each top-level slide's id first and only then searches its sub-slides. A
        // top-level match therefore wins over a deeper slide with the same id.
        for (int i = 0; i < holo.slides.Count; i++)
        {
            Slide s = holo.slides[i];
            //in case they are already loaded, maybe during the process this leads to a quicker feeling?
            long sId = s.sId;
            if (sId.Equals(slideId))
            {
                return holo.slides[i];
            }
            if (s.hasSlideNodes())
            {
                Slide result = getSlideForId(s, slideId);
                if (result != null)
                {
                    return result;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same search as the SlideContainer overload for the mergeable types. A slide's subtree is
    /// searched only when its slideNodes list is non-empty.
    /// </summary>
    public static SlideMergeable getSlideForId(this SlideContainerMergeable holo, long slideId)
    {
        for (int i = 0; i < holo.slides.Count; i++)
        {
            SlideMergeable s = holo.slides[i];
            //in case they are already loaded, maybe during the process this leads to a quicker feeling?
            long sId = s.sId;
            if (sId.Equals(slideId))
            {
                return holo.slides[i];
            }
            if (!s.slideNodes.isNullOrEmpty())
            {
                SlideMergeable result = s.getSlideForId(slideId);
                if (result != null)
                {
                    return result;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the slide, among self and its direct slideNodesV2 children, whose timestamp is
    /// closest to the given slide. Deeper levels are not considered.
    /// </summary>
    public static Slide getSlideWithSimilarTimestamp(this Slide self, Slide similarTimestampSlide)
    {
        if (self == null)
        {
            return null;
        }

        List<Slide> all = new List<Slide>();
        all.Add(self);
        if (!self.slideNodesV2.isNullOrEmpty())
        {
            all.AddRange(self.slideNodesV2);
        }
        all.sortByTimestamp();

        // Walks the list from newest to oldest and stops when the current entry is strictly closer
        // than the next one. Example: times 10, 8, 5 and target 7. First 3 is not less than 1,
        // then 1 is less than 2, so the slide at 8 is returned. On a tie it moves on, and a single
        // entry returns self.
        for (int i = 0; i < all.Count - 1; i++)
        {
            TimeSpan distanceCurrent = similarTimestampSlide.getTimeStampUtc().Subtract(all[i].getTimeStampUtc());
            TimeSpan distanceNext = similarTimestampSlide.getTimeStampUtc().Subtract(all[i + 1].getTimeStampUtc());

            if (distanceCurrent.Duration() < distanceNext.Duration())
            {
                //next more child is further away in the past, so take the current one
                return all[i];
            }
        }

        return all.Last();
    }

    /// <summary>
    /// Sorts newest first by comparing y to x, the reverse of ascending order.
    /// getSlideWithSimilarTimestamp depends on this order.
    /// </summary>
    public static void sortByTimestamp(this List<Slide> all)
    {
        //sort from most recent
        all.Sort((x, y) => y.getTimeStampUtc().CompareTo(x.getTimeStampUtc()));
    }

    /// <summary>
    /// searches for the given slide in the given slide object and retrieves it either from children or from root
    /// </summary>
    /// <param name="slide"></param>
    /// <param name="slideId"></param>
    /// <returns></returns>
    private static Slide getSlideForId(this Slide slide, long slideId)
    {
        // When a summary of sub-slides exists and does not contain the id, the whole subtree is
        // skipped. An empty or missing summary means the subtree is still searched.
        if (!slide.slideNodesSummary.isNullOrEmpty() && !slide.slideNodesSummary.ContainsSlideWithId(slideId))
        {
            return null;
        }

        // Searches depth-first. Each child's id is checked before its own children, and the first
        // match in list order is returned.
        for (int i = 0; i < slide.slideNodesV2.Count; i++)
        {
            long sId = slide.slideNodesV2[i].sId;
            if (sId.Equals(slideId))
            {
                return slide.slideNodesV2[i];
            }
            else
            {
                if (!slide.slideNodesV2[i].slideNodesV2.isNullOrEmpty())
                {
                    Slide result = slide.slideNodesV2[i].getSlideForId(slideId);
                    if (result != null)
                    {
                        return result;
                    }
                }
                continue;
            }
        }
        return null;
    }

    /// <summary>
    /// Same depth-first search as the Slide overload, without the summary shortcut.
    /// </summary>
    private static SlideMergeable getSlideForId(this SlideMergeable slide, long slideId)
    {
        for (int i = 0; i < slide.slideNodes.Count; i++)
        {
            long sId = slide.slideNodes[i].sId;
            if (sId.Equals(slideId))
            {
                return slide.slideNodes[i];
            }
            else
            {
                if (!slide.slideNodes[i].slideNodes.isNullOrEmpty())
                {
                    SlideMergeable result = slide.slideNodes[i].getSlideForId(slideId);
                    if (result != null)
                    {
                        return result;
                    }
                }
                continue;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the slide after the first one equal to activeSlide. The loop stops one before the
    /// end, so the last slide, or a slide not in the list, gives null.
    /// </summary>
    [Obsolete]
    public static Slide getNextSlide(this List<Slide> slides, Slide activeSlide)
    {
        for (int i = 0; i < slides.Count - 1; i++)
        {
            if (slides[i].Equals(activeSlide))
            {
                return slides[i + 1];
            }
        }
        return null;
    }


    /// <summary>
    /// Mirror of getNextSlide. It starts at index 1, so the first slide, or a slide not in the
    /// list, gives null.
    /// </summary>
    [Obsolete]
    public static Slide getPreviousSlide(this List<Slide> slides, Slide activeSlide)
    {
        for (int i = 1; i < slides.Count; i++)
        {
            if (slides[i].Equals(activeSlide))
            {
                return slides[i - 1];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the index of the first top-level slide equal to s, or -1 if none.
    /// </summary>
    [Obsolete]
    public static int getSlideIndexFor(this SlideContainer holoSlides, Slide s)
    {
        for (int i = 0; i < holoSlides.slides.Count; i++)
        {
            if (holoSlides.slides[i].Equals(s))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Creates a node's object by kind: a 2D image, a downloaded 3D model, or a built-in asset
    /// named by the node. Animated nodes get two wrappers. The outer one is the object the caller
    /// positions, and the inner one carries the keyframe animation, so the animation moves the
    /// object relative to where the caller places it.
    /// </summary>
    private static void newSlideObject(this Node n, HoloConfig config, FileX extractTo, Slide slide, Action<GameObject> OnObjectLoaded)
    {
        if (n.is2dImage())
        {
            n.loadNewImage(config, extractTo, (result) =>
            {
                if (n.animationKeyFrames != null)
                {
                    GameObject wrapper = new GameObject("Animation Wrapper for " + n.displayName);
                    // cinematicDuration is in milliseconds and the animation takes seconds. For
                    // example, 5000 becomes 5.0.
                    AnimationController.createAnimation(wrapper, n, slide.cinematicDuration / 1000f);
                    wrapper.aEx_addChild(result);

                    GameObject wrapperSprite = new GameObject("2D-Obj Wrapper for " + n.displayName);
                    wrapperSprite.aEx_addChild(wrapper);
                    OnObjectLoaded(wrapperSprite);
                }
                else
                {
                    OnObjectLoaded(result);
                }
                AnalyticsHelper.TrackEvent("SlideObject", "Type 2D-Image");
            });
        }
        else if (n.is3dObject())
        {
            //load 3D model
            n.new3dModel(config, extractTo, result =>
            {
                if (result == null)
                {
                    Log.e("Can't load 3d model");
                    OnObjectLoaded(null);
                    return;
                }

                // Flips the model on X with -1 times the node's X scale, just as the loading
                // placeholder in newLoadingAnimation is flipped.
                result.transform.localScale = new Vector3(-1 * n.scale.x, n.scale.y, n.scale.z);
                if (n.animationKeyFrames != null)
                {
                    GameObject wrapper = new GameObject("Animation Wrapper for " + n.displayName);
                    AnimationController.createAnimation(wrapper, n, slide.cinematicDuration / 1000f);
                    wrapper.aEx_addChild(result);

                    GameObject wrapper3d = new GameObject("3D-Obj Wrapper for " + n.displayName);
                    wrapper3d.aEx_addChild(wrapper);
                    OnObjectLoaded(wrapper3d);
                }
                else
                {
                    OnObjectLoaded(result);
                }
                AnalyticsHelper.TrackEvent("SlideObject", "Type 3D-Model");
            });
        }
        else
        {
            newDefaultTool(n, config, slide, OnObjectLoaded);
        }
    }

    /// <summary>
    /// Only runs with show, so without it the callback is never called and no holder is made for
    /// this node. The asset name is ressource when set, otherwise type. A missing asset is logged
    /// and the callback is skipped.
    /// </summary>
    private static void newDefaultTool(Node n, HoloConfig config, Slide slide, Action<GameObject> OnObjectLoaded)
    {
        if (config.show)
        {
            string type = (n.ressource != null) ? n.ressource : n.type;

            GameObject result = newModelFromAssets(type);
            if (result == null)
            {
                Debug.LogError("Node '" + n + "' could not be loaded, will be skipped");
                return;
            }
            // Unlike downloaded 3D models, built-in assets use the node's scale without flipping
            // X. The scale goes on the wrapper from newModelFromAssets, so the fit scale inside is
            // kept.
            result.transform.localScale = new Vector3(n.scale.x, n.scale.y, n.scale.z);

            if (n.animationKeyFrames != null)
            {
                GameObject wrapper = new GameObject("Animation Wrapper for " + n.displayName);
                AnimationController.createAnimation(wrapper, n, slide.cinematicDuration / 1000f);
                wrapper.aEx_addChild(result);

                GameObject wrapper3d = new GameObject("3D-Asset Wrapper for " + n.displayName);
                wrapper3d.aEx_addChild(wrapper);
                OnObjectLoaded(wrapper3d);
            }
            else
            {
                OnObjectLoaded(result);
            }
            AnalyticsHelper.TrackEvent("SlideObject", "Predefined Model");
        } //end if config.show
    }

    /// <summary>
    /// Gives back a slide's thumbnail file, from the cache when present and otherwise by
    /// downloading it. With no thumbnailUrl the callback is never called.
    /// </summary>
    public static void loadThumnailForSlide(this Slide s, FileX thumbCacheFolder, Action<FileX> onLoaded)
    {
        FileX thumbAlt = null;
        if (!s.thumbnailUrl.isNullOrEmpty())
        {
            thumbAlt = s.getThumbnailFile(thumbCacheFolder, s.sId, s.thumbnailUrl);
        }

        if (thumbAlt.isNotNullAndExists())
        {
            //we already have the thumb, dont need to load it
            onLoaded(thumbAlt);
        }
        else if (thumbAlt != null)
        {
            //start loading image
            Downloader.downloadFileAsync(LoadProjectExtension.getCompleteUrl(s.thumbnailUrl), thumbAlt, true, onLoaded);
        }
    }

    /// <summary>
    /// Prefers &lt;sId&gt;.png in the cache folder. When that is missing it returns the name made
    /// from the SHA1 of the thumbnail URL, whether or not that file exists, so the caller can
    /// download into it.
    /// </summary>
    public static FileX getThumbnailFile(this Slide slide, FileX thumbCacheFolder, long sId, string thumbnailUrl)
    {
        FileX thumbAlt = null;
        thumbAlt = thumbCacheFolder.getChild("" + sId + ".png");
        if (!thumbAlt.isNotNullAndExists())
        {
            thumbAlt = thumbCacheFolder.getChild(thumbnailUrl.aEx_GetSHA1Hash());
        }

        return thumbAlt;
    }

    /// <summary>
    /// Requests the project's remote metadata by id. It returns false and reports an error right
    /// away for a null project or an invalid id. Otherwise it returns true once the request is
    /// sent. The result then arrives in remoteHolo or onError.
    /// </summary>
    public static bool downloadRemoteHoloProject(this Project holo, Action<HoloResponse> remoteHolo, Action<Exception, string> onError)
    {
        if (holo == null || !holo.hasValidId())
        {
            Log.e("downloadRemoteHoloProject: invalid holo id? holo=" + holo);
            onError.InvokeIfNotNull(new Exception("holo is null!"), null);
            return false;
        }

        string webUrl = "https://app.projects.example/v2/projects/" + holo.id;

        //check for update:
        UnityWebRequest request = UnityWebRequest.Get(LoadProjectExtension.getCompleteUrl(webUrl));
        request.SendV2().onSuccess<HoloResponse>(holoUrlResponse =>
        {
            // A null response, a non-empty error_v2 or missing data counts as failure. error_v2 is
            // passed as the second argument, while a transport exception below passes null there.
            if (holoUrlResponse == null || !holoUrlResponse.error_v2.isNullOrEmpty() || holoUrlResponse.data == null)
            {
                onError.InvokeIfNotNull(new Exception("holoUrl response is null! Error= " + holoUrlResponse?.error), holoUrlResponse?.error_v2);
                return;
            }

            remoteHolo(holoUrlResponse);
        }).onError = exception =>
        {
            onError.InvokeIfNotNull(exception, null);
        };
        return true;
    }

    /// <summary>
    /// A response counts as a deleted project only when its error is exactly "not_found_error". A
    /// null response is not treated as deleted.
    /// </summary>
    public static bool isHoloDeleted(this HoloResponse self)
    {
        return self != null && "not_found_error".Equals(self.error);
    }

    /// <summary>
    /// Accepts an absolute http or https URL unchanged and prefixes anything else with the
    /// service's base address. It checks the result again and returns null if it is still not an
    /// absolute http or https URL. For example, "/v2/projects/5" becomes the base address followed
    /// by "/v2/projects/5".
    /// </summary>
    public static string getCompleteUrl(this string url)
    {
        Uri uri;
        bool urlIsCompleteAlready = Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        string potentiallyFixedUrl = urlIsCompleteAlready ? url : "https://app.projects.example" + url;
        bool validAbsoluteUrl = Uri.TryCreate(potentiallyFixedUrl, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        if (!validAbsoluteUrl)
        {
            Log.e("LoadProjectExtension.getCompleteUrl: URL not valid. Input: " + url + ", Output: " + potentiallyFixedUrl);
            return null; //there is no url.. unknown project?
        }
        return potentiallyFixedUrl;
    }

    /// <summary>
    /// Returns a progress callback that may be called from any thread. It forwards each percentage
    /// to the progress screen under taskId on the main thread.
    /// </summary>
    private static Action<int> newProgressListener(string taskId)
    {
        return percent =>
        {
            MainThread.InvokeAsync(() =>
            {
                ProgressScreen.showProgress(taskId, percent, true);
            });
        };
    }

    /// <summary>
    /// Gives back the branding logo file, from the cache when present and otherwise by downloading
    /// it. The download target is resolved in the zip version of the cache folder when
    /// getAsZipFileIfPossible provides one.
    /// </summary>
    public static void loadBrandingLogo(this Branding b, int slideId, FileX brandingLogoCacheFolder, Action<FileX> onLoaded)
    {
        FileX thumbAlt = null;
        if (!b.brandingLogoUrl.isNullOrEmpty())
        {
            thumbAlt = b.getBrandingFile(slideId, brandingLogoCacheFolder);
        }

        if (thumbAlt != null && thumbAlt.exists)
        {
            //we already have the thumb, dont need to load it
            onLoaded(thumbAlt);
            return;
        }
        else
        {
            //start loading image
            FileX brandingLogoCachePath = brandingLogoCacheFolder.getAsZipFileIfPossible();

            FileX tl = b.getBrandingFile(slideId, brandingLogoCachePath);
            Downloader.downloadFileAsync(LoadProjectExtension.getCompleteUrl(b.brandingLogoUrl), tl, true, onLoaded);
        }
    }

    /// <summary>
    /// Tries "branding_&lt;id&gt;", then "branding_&lt;id&gt;.png", then the SHA1 of the logo URL
    /// when a URL exists. It returns the last name tried even if that file is missing, so it also
    /// serves as the download target. For id 7 the candidates are branding_7, branding_7.png and
    /// the hash.
    /// </summary>
    public static FileX getBrandingFile(this Branding branding, int slideId, FileX brandingLogoCacheFolder)
    {
        FileX thumbAlt = brandingLogoCacheFolder.getChild("branding_" + slideId);
        if (!thumbAlt.isNotNullAndExists())
        {
            thumbAlt = brandingLogoCacheFolder.getChild("branding_" + slideId + ".png");
        }

        if (!thumbAlt.isNotNullAndExists() && branding != null && !branding.brandingLogoUrl.isNullOrEmpty())
        {
            thumbAlt = brandingLogoCacheFolder.getChild(branding.brandingLogoUrl.aEx_GetSHA1Hash());
        }

        return thumbAlt;
    }

    /// <summary>
    /// Loads a built-in model by type from UcHoloplayer/3dModels/&lt;type&gt;.dae and instantiates
    /// it. It returns the instance inside a new wrapper, or null when the asset is missing.
    /// </summary>
    private static GameObject newModelFromAssets(string type)
    {
        FileX predefinedModelPath = new FileX("UcHoloplayer/3dModels/" + type + ".dae");
        GameObject loadedPrefab = IO.loadAsset<GameObject>(predefinedModelPath);

        if (loadedPrefab == null)
        {
            Debug.LogError("Could not load built-in-model for type='" + type + "'");
            return null;
        }

        GameObject result = UnityEngine.Object.Instantiate(loadedPrefab);
        // Reads a BoxCollider's size as a measure of the model and destroys it right away. Unity's
        // Destroy takes effect at the end of the frame.
        BoxCollider collider = result.aEx_GetOrAddComponent<BoxCollider>();
        float sizeX = collider.size.x;
        float sizeY = collider.size.y;
        float sizeZ = collider.size.z;
        UnityEngine.Object.Destroy(collider);
        // Shrinks any model with a side of at least one unit by 1/40. For example, a side of 40
        // becomes 1, while a 0.5-unit model stays as it is.
        if (sizeX >= 1 || sizeY >= 1 || sizeZ >= 1)
        {
            float fitFactor = 1.0f / 40; //try to fit to 1 meter width
            result.transform.localScale = new Vector3(fitFactor, fitFactor, fitFactor);
        }

        // The wrapper keeps the fit scale on the inner model, because callers later set their own
        // scale on the returned wrapper.
        GameObject wrapper = new GameObject(result.name + "Wrapper");
        wrapper.aEx_addChild(result);

        return wrapper;
    }

    /// <summary>
    /// Queues a task that downloads &lt;modelGUID&gt;.zip, reusing a cached one. It unpacks the
    /// archive into a &lt;modelGUID&gt; folder only when that folder is missing, and then loads the
    /// .obj inside. The listener is called from the model loader, or with null when no .obj is
    /// found.
    /// </summary>
    private static void new3dModel(this Node n, HoloConfig config, FileX extractTo, Action<GameObject> modelCreatedListener)
    {
        if (extractTo is ZipFileX)
        {
            extractTo = new FileX(Application.temporaryCachePath, true); //downloaded models are not stored in zip..
        }
        config.downloadQueue.addTask(() =>
        {
            FileX zipPath = extractTo.getChild(n.modelGUID + ".zip");
            bool downloadDone = false;
            zipPath.downloadFileAsync(n.fileUrl, true, targetDownloadPath =>
            {
                FileX extractedObjFolder = extractTo.getChild(n.modelGUID);
                try
                {
                    if (!extractedObjFolder.exists)
                    {
                        //do in background
                        targetDownloadPath.unzipAsync(extractedObjFolder, future => //NOT working in threads, at least on ios
                                                                                 {
                                                                                     n.loadExtractedObj(config, extractedObjFolder, modelCreatedListener);
                                                                                 });
                    }
                    else
                    {
                        n.loadExtractedObj(config, extractedObjFolder, modelCreatedListener);
                    }
                }
                catch
                {
                    Log.e("#4");
                    Log.e("failed extracting zip file:" + targetDownloadPath); //expecting .zip
                }
                // The flag is set once unpacking has been started, not when it ends. The queue
                // task therefore finishes after the download, while unpacking and loading go on in
                // the background.
                downloadDone = true;
            });
            while (!downloadDone)
            {
                Thread.Sleep(10);
            }

            return true;
        });
    }

    /// <summary>
    /// Finds the local file name for a command's file and passes it to onResult, or null when the
    /// command has no value or no URL. When neither fileName nor fileType is known it first sends a
    /// HEAD request and stores the server's file name in the command value. Later calls then skip
    /// the request.
    /// </summary>
    public static void getFileNameForCommandFile(this HoloCommand self, Action<string> onResult)
    {
        HoloCommandValue cmdValue = self.value;
        if (cmdValue == null)
        {
            onResult(null);
            return;
        }

        if (cmdValue.fileName.isNullOrEmpty() && cmdValue.fileType.isNullOrEmpty())
        {
            // unfortunately the meta data are not always filled out when request comes in from the client. The server stores a fileName now as well, but for
            // projects the meta data might be wrong anyway since the cache is not updated consequently
            Log.e("Filename and type not specified, will try to receive it from the server. command=" + self);

            string url = self.getUrl();
            if (url.isNullOrEmpty())
            {
                onResult(null);
                Log.e("url is null for " + self.name);
                return;
            }

            Rest rest = new Rest();
            rest.head(url, h =>
            {
                if (cmdValue.fileName.isNullOrEmpty())
                {
                    // copy filename from headers
                    cmdValue.fileName = h.getFileNameOnServer();
                }

                //go on
                onResult(getFileNameForCommandFile(self));
            });
        }
        else
        {
            onResult(getFileNameForCommandFile(self));
        }
    }

    /// <summary>
    /// Builds the file name from the stored fileName. Without one, it uses the SHA1 of the URL plus
    /// an extension from fileType: "audio/mp3" gives ".mp3", and any other type is appended as-is,
    /// so "png" gives "&lt;hash&gt;.png". With neither field the bare hash is returned and the gap
    /// is logged.
    /// </summary>
    [Obsolete("Use async version, should only be used interal by async version")]
    private static string getFileNameForCommandFile(this HoloCommand self)
    {
        HoloCommandValue cmdValue = self.value;
        if (cmdValue == null)
        {
            return null;
        }
        string result = cmdValue.fileName ?? self.getUrl().aEx_GetSHA1Hash();

        if (cmdValue.fileName == null) //if nothing was found, try to create something
        {
            if (cmdValue.fileType != null)
            {
                //shitty src-types
                if (cmdValue.fileType == "audio/mp3")
                {
                    result += ".mp3";
                }
                else
                {
                    //this one could help to identify the appropriate way to show the item!
                    result += "." + cmdValue.fileType;
                }
            }
            else
            {
                Log.e("fileType missing in command=" + self);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the first non-empty field in this order: urlToFile, urlToAudio, url, snapshotUrl.
    /// Otherwise it returns null, logging only when there is also no existing local source file.
    /// </summary>
    public static string getUrl(this HoloCommand self)
    {
        HoloCommandValue cmdValue = self.value;
        if (!cmdValue.urlToFile.isNullOrEmpty())
        {
            return cmdValue.urlToFile;
        }
        if (!cmdValue.urlToAudio.isNullOrEmpty())
        {
            return cmdValue.urlToAudio;
        }
        if (!cmdValue.url.isNullOrEmpty())
        {
            return cmdValue.url;
        }
        if (!cmdValue.snapshotUrl.isNullOrEmpty())
        {
            return cmdValue.snapshotUrl;
        }
        if (!cmdValue.localSrc.isNotNullAndExists())
        {
            Log.e("No url specified for command=" + self);
        }
        return null;
    }

    /// <summary>
    /// Loads a node's image. With no fileUrl it uses an existing localSrc at once, or logs and
    /// never calls the listener. Otherwise a queue task resolves the hashed cache file, downloads
    /// into it, reusing a cached file, and builds the image on the main thread when show is on.
    /// </summary>
    private static void loadNewImage(this Node n, HoloConfig config, FileX extractFolder, Action<GameObject> imageCreatedListener)
    {
        if (n.fileUrl.isNullOrEmpty())
        {
            if (n.localSrc.isNotNullAndExists())
            {
                n.createNewImage(n.localSrc, config, imageCreatedListener);
                return;
            }
            else
            {
                Log.e("skip downloading node: " + n + ", because file url is empty");
                return;
            }
        }

        //because the filename was not stored in the past, we have to download the header now, which which draws a request, content-types is turned out to be quite unreliable..
        config.downloadQueue.addTask(() =>
        {
            bool downloadDone = false;
            n.getFileName(extractFolder, targetFile =>
            {
                // we will figure out two things, the filename in the server to hash it as key in the extraction-cache folder, and the format
                targetFile.downloadFileAsync(n.fileUrl, true, imageFile =>
                {
                    if (config.show)
                    {
                        MainThread.InvokeAsync(() =>
                        {
                            n.createNewImage(imageFile, config, imageCreatedListener);
                        });
                    }
                    // The flag is set whether or not an image will be built, so the queue task
                    // ends even without show. The listener is then never called.
                    downloadDone = true;
                });
            }, false);
            while (!downloadDone)
            {
                Thread.Sleep(10);
            }

            return true;
        });
    }

    /// <summary>
    /// Does nothing without show. A file that is missing or still locked gives the listener null.
    /// Otherwise the sprite is built at the node's scale inside a wrapper, so callers can move the
    /// wrapper without touching the image's own transform.
    /// </summary>
    private static void createNewImage(this Node n, FileX imageFile, HoloConfig config, Action<GameObject> OnImageCreated)
    {
        if (!config.show)
        {
            return;
        }
        if (!imageFile.isNotNullAndExists() || imageFile.IsFileLocked())
        {
            Debug.LogError("!finishedDownload.exists: " + imageFile);
            OnImageCreated?.Invoke(null);
            return;
        }

        //load and assign image
        Sprite sprite = IO.loadAsset<Sprite>(imageFile);

        GameObject wrapper = new GameObject("wrapper for " + n.displayName);
        GameObject result = IO.newImage(n.displayName, sprite, n.scale.toVector3());
        wrapper.aEx_addChild(result);
        OnImageCreated(wrapper);
    }

    /// <summary>
    /// Builds a rotating placeholder of four cubes, one unit out on ±X and ±Z, with the node's
    /// scale flipped on X the same way as loaded 3D models.
    /// </summary>
    private static GameObject newLoadingAnimation(this Node n, HoloConfig config)
    {
        GameObject loadingAnim = new GameObject("Loading Placeholder");
        loadingAnim.transform.localScale = new Vector3(-1 * n.scale.x, n.scale.y, n.scale.z);

        loadingAnim.aEx_GetOrAddComponent<RotateAnimation>().speed = 100;

        GameObject cube1 = loadingAnim.aEx_addChild(GameObject.CreatePrimitive(PrimitiveType.Cube));
        cube1.transform.localPosition = new Vector3(1, 0, 0);
        cube1.aEx_setColor(ColorUtil.HexToColor("00C176"));

        GameObject cube2 = loadingAnim.aEx_addChild(GameObject.CreatePrimitive(PrimitiveType.Cube));
        cube2.transform.localPosition = new Vector3(-1, 0, 0);
        cube2.aEx_setColor(ColorUtil.HexToColor("FABE28"));

        GameObject cube3 = loadingAnim.aEx_addChild(GameObject.CreatePrimitive(PrimitiveType.Cube));
        cube3.transform.localPosition = new Vector3(0, 0, 1);
        cube3.aEx_setColor(ColorUtil.HexToColor("FF003C"));

        GameObject cube4 = loadingAnim.aEx_addChild(GameObject.CreatePrimitive(PrimitiveType.Cube));
        cube4.transform.localPosition = new Vector3(0, 0, -1);
        cube4.aEx_setColor(ColorUtil.HexToColor("88C100"));
        return loadingAnim;
    }

    /// <summary>
    /// Looks for the model file in this order: objFileName, then &lt;modelGUID&gt;.obj, then the
    /// first .obj in the folder. It returns the model loader's result. Without show it returns
    /// false and never calls the listener.
    /// </summary>
    private static bool loadExtractedObj(this Node n, HoloConfig config, FileX targetFolder, Action<GameObject> modelCreatedListener)
    {
        if (config.show)
        {
            //.obj file // 3d model search
            FileX fileObj = targetFolder.getChild(n.objFileName);
            FileX fileObj2 = targetFolder.getChild(n.modelGUID + ".obj");
            if (!fileObj.exists && fileObj2.exists)
            {
                fileObj = fileObj2;
            }
            if (!fileObj.exists)
            {
                //last resort
                fileObj = targetFolder.findFirstChildOfType("obj");
            }

            // Only the last fallback can produce null. The listener then gets null and
            // newSlideObject logs that the model could not be loaded.
            if (fileObj == null)
            {
                modelCreatedListener(null);
                return false;
            }
            else
            {
                return config.modelLoader.load(fileObj, modelCreatedListener, newProgressListener("loadModel_" + fileObj), true, true);
            }
        }
        return false;
    }

    /// <summary>
    /// Gets a remote file into targetFile and passes the result to callback. With
    /// neverDownloadIfFileExists and an existing file, it waits until the file can be read and then
    /// calls back on the main thread without downloading. Otherwise it makes the URL absolute and
    /// downloads. If no valid URL results, it calls back with null at once.
    /// </summary>
    internal static void downloadFileAsync(this FileX targetFile, string relativeRemoteUrl, bool neverDownloadIfFileExists, Action<FileX> callback, int timeout = 60)
    {
        if (neverDownloadIfFileExists && targetFile.isNotNullAndExists())
        {
            targetFile.executeWhenReadable(readable =>
                        {
                            MainThread.InvokeAsync(() =>
                            {
                                callback.InvokeIfNotNull(targetFile);
                            });
                        }, 100);
        }
        else
        {
            Downloader downloader = new Downloader();
            string url = LoadProjectExtension.getCompleteUrl(relativeRemoteUrl);
            if (url.isNullOrEmpty())
            {
                callback.InvokeIfNotNull(null);
                return;
            }
            //                  5 tries within 3 is not stable enough on iPads
            downloader.downloadToFileIfNeededAsync(url, targetFile, callback, 5, timeout);
        }
    }

    /// <summary>
    /// Returns the first child whose extension equals "yaml" exactly, with no dot and
    /// case-sensitive, so ".YAML" or ".yml" files are not found. It returns null if there is none.
    /// </summary>
    private static FileX getYamlFileIn(this FileX cloudUnzipFolder)
    {
        List<FileX> children = cloudUnzipFolder.getChildren();
        foreach (FileX child in children)
        {
            if (child.extension == "yaml")
            {
                return child;
            }
        }
        return null;
    }

    /// <summary>
    /// The returned callback deactivates the marker object instead of destroying it, so it can be
    /// activated again later.
    /// </summary>
    private static Action createHideMarkerListener(GameObject markerGO)
    {
        return () =>
        {
            //disable component
            markerGO.SetActive(false);
        };
    }

    /// <summary>
    /// Multiplies x, y and z by 180/π to turn radians into degrees and prints t unchanged. For
    /// example, x = 1.5708 prints as about 90.
    /// </summary>
    public static string ToDegreeString(Float4 self)
    {
        return "(" + self.x * 57.29578f + ", " + self.y * 57.29578f + ", " + self.z * 57.29578f + ", " + self.t + ")";
    }
}
