/*
 * Static extension methods over the project data model: a slide container holds a tree of slides,
 * where floorplan sheets carry hotspots that position child 360 slides and those can hold
 * time-travel steps, and slides hold trees of nodes. One group packs projects into zip archives
 * (.holo files, debug zips) and uploads them. Another walks and edits the slide tree: it inserts
 * slides at ordered positions, removes slides together with their hotspot and the nodes whose
 * commands point at them, and finds parents. Most tree operations exist twice, once for
 * Slide/Node/SlideContainer and once for the Mergeable types, with the same logic over
 * slideNodesV2 versus slideNodes. The rest derives facts such as latest timestamps, hotspot
 * distances, permissions and the paid status, converts old data models after loading, and checks
 * that the files needed offline exist under the project folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ExifLib;
using Ionic.Zlib;
using UC_aEx;
using UcHoloplayer;
using UcHoloplayer.Controller;
using UcHoloplayer.Controller.FixLogic;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using Ionic.Zip;
using UcHoloplayer.UI;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

/// <summary>
/// Declares no static fields, so no state is kept between calls; every method works only on the
/// objects passed in or on global singletons such as UserManager and MainThread.
/// </summary>
public static class HoloModelExtensions
{
    /// <summary>
    /// Writes the container as slides.json into a temporary subfolder named after the save
    /// timestamp, zips that single file into &lt;name&gt;.holo beside the subfolder, deletes the
    /// json and reports the archive through onSaved. With no slides it logs and calls onSaved with
    /// null instead of throwing. A target archive that already exists throws, so one timestamp can
    /// be saved only once.
    /// </summary>
    public static void createHoloFileAfterUploadOfAllAssets(this SlideContainer container, FileX targetFolder,
        Action<FileX> onSaved)
    {
        if (container.slides.isNullOrEmpty())
        {
            Log.e("slides is null/empty! can't save holoFile to " + targetFolder);
            onSaved.InvokeIfNotNull(null);
            return;
        }

        if (!targetFolder.exists)
        {
            Log.e("writeHoloFile: targetFolder doesn't exist, creating it..");
            targetFolder.createDir();
        }

        // The timestamp is the only thing that makes the name unique, so two saves within the same
        // timestamp unit hit the exists check below and throw.
        string datetime = "save_" + DateTime.Now.toUnixTimestamp();

        FileX targetHoloFile = targetFolder.getChild(datetime + ".holo", false);
        if (targetHoloFile.exists)
        {
            // Log.e returns the exception it logs, so this logs and throws in one step.
            throw Log.e("Target .holo file already exists: " + targetHoloFile);
        }

        // The json file sits in a subfolder named like the archive without its extension; the
        // archive entry is taken from this path.
        FileX tempJsonFile = targetFolder.getChild(datetime, false).getChild("slides.json", false);

        saveRawSlideContainerIntoJsonFile(container, tempJsonFile);
        using (ZipFile zipFile = new ZipFile())
        {
            zipFile.CompressionLevel = CompressionLevel.Default;
            // An empty directory-in-archive argument places slides.json at the archive root
            // instead of under its disk path.
            zipFile.AddFile(tempJsonFile.path, String.Empty);
            zipFile.Save(targetHoloFile.path);
        }

        // Runs only after Save has written the archive, so the json exists on disk for the whole
        // zip step.
        tempJsonFile.aEx_delete(true);

        onSaved.InvokeIfNotNull(targetHoloFile);
    }

    /// <summary>
    /// Serializes the container exactly as it is; no null cleanup or data-model fixes are applied
    /// between the caller and saveToJsonFile.
    /// </summary>
    public static void saveRawSlideContainerIntoJsonFile(this SlideContainer container, FileX tempJsonFile)
    {
        tempJsonFile.saveToJsonFile(container);
    }

    /// <summary>
    /// True only if the project folder exists and contains slides.json. The folder is first probed
    /// with getProjectFolder(false), and only when that exists is the getProjectFolder(true) lookup
    /// used for the child.
    /// </summary>
    public static bool hasLocalSlideContainerFile(this Project project)
    {
        if (!project.getProjectFolder(false).isNotNullAndExists())
        {
            return false;
        }

        return project.getProjectFolder(true).getChild("slides.json", true).isNotNullAndExists();
    }

    /// <summary>
    /// Builds a label stamped with the current local time as a Unix timestamp. createdBy is set
    /// only for a non-empty userId; otherwise the Label keeps whatever its constructor gives it.
    /// </summary>
    internal static Label createNewLabel(string newLabel, string userId = null)
    {
        Label label = new Label(newLabel);
        label.createdAt = ServerDate.getLocalDateTime().toUnixTimestamp();
        if (!userId.isNullOrEmpty())
        {
            label.createdBy = userId;
        }

        return label;
    }

    /// <summary>
    /// Obsolete as an error, so any call fails to compile. The three uploads are chained: the
    /// project description json, then the unzipped slide container json, then a zip of the json
    /// files, each success callback appending its URL to the mail body before starting the next. If
    /// the zip is missing, the mail goes out with two codes; any upload failure only logs and sends
    /// no mail.
    /// </summary>
    [Obsolete("use sendDebugZipFileInfoViaEmail instead", true)]
    public static void sendDebugInfoViaEmail(this Project proj)
    {
        HoloRestHelper.uploadFileV2(proj.getProjectDescrJsonFile(), "application/json",
            (uploadUrl, md5hash) =>
            {
                string errorText = "Project " + proj.id + ": " + "\nDebug Code (1):" + uploadUrl;
                string mailTitle = "Project " + proj.id + " Debug codes";
                    HoloRestHelper.uploadFileV2(proj.getSlideContainerFileUnzipped(),
                        "application/json",
                        (uploadUrl2, md5hash2) =>
                        {
                            errorText = errorText + " - " + "\nDebug Code (2):" + uploadUrl2;
                            // The zip of json files is written into the project folder itself
                            // under a fixed name, so a later run reuses the same path.
                            FileX debugInfoFile = new FileX(proj.getProjectFolder(true), "filesForDebug.holo", false);
                            proj.zipJsonFiles(debugInfoFile);
                            if (debugInfoFile.isNotNullAndExists())
                            {
                                HoloRestHelper.uploadFileV2(debugInfoFile, "application/json", (uploadUrl3,
                                        md5hash3) =>
                                    {
                                        errorText = errorText + " - " + "\nDebug Code (3):" + uploadUrl3;
                                        ShareHelper.sendMail(Constants.supportEmail, mailTitle, errorText);
                                    },
                                    (errorMessage) => { Log.e("Debug Mode: Upload Error. Message: " + errorMessage); });
                            }
                            else
                            {
                                Log.e("Failed zipping json files");
                                ShareHelper.sendMail(Constants.supportEmail, mailTitle, errorText);
                            }
                        },
                        (errorMessage) => { Log.e("Debug Mode: Upload Error. Message: " + errorMessage); });
        }, (errorMessage) => { Log.e("Debug Mode: Upload Error. Message: " + errorMessage); });
    }

    /// <summary>
    /// Obsolete as an error; calling it fails to compile. It zips the top-level .json files of the
    /// project folder into debugInfo.zip, uploads the archive and mails the resulting URL to the
    /// support address.
    /// </summary>
    [Obsolete("Please use uploadDebugZip instead", true)]
    public static void sendDebugZipFileInfoViaEmail(this Project proj)
    {
        // The archive lives inside the folder it zips; only .json children are selected, so an
        // earlier debugInfo.zip is not packed into the new one.
        FileX debugInfoZipFile = proj.getProjectFolder(true).getChild("debugInfo.zip", true);
        using (var zip = new ZipFile())
        {
            var projFolder = proj.getProjectFolder(true).getChildren().Where(x => x.extension == "json");
            if (projFolder == null)
            {
                Log.e("can't find json files in folder: " + proj.getProjectFolder(true));
                return;
            }

            // Put the json files into the root folder of the zip archive.
            projFolder.ForEach(child => { zip.AddFile(child.path, String.Empty); });
            zip.Save(debugInfoZipFile.path);
        }

        if (!debugInfoZipFile.isNotNullAndExists())
        {
            Log.e("Failed zipping debug info for proj: " + proj);
            return;
        }


        string errorText = "Project " + proj.id;
        string mailTitle = "Project " + proj.id + " Debug codes";

        if (debugInfoZipFile.isNotNullAndExists())
        {
            HoloRestHelper.uploadFileV2(debugInfoZipFile, "application/zip",
                (debugInfoZipUrl, md5hash3) =>
                {
                    errorText = errorText + "\nDebug Info Zip:" + debugInfoZipUrl;
                    Log.e("debug code for proj: " + proj + ": " + debugInfoZipUrl);
                    ShareHelper.sendMail(Constants.supportEmail, mailTitle, errorText);
                },
                (errorMessage) => { Log.e("Debug Mode: Upload Error. Message: " + errorMessage); });
        }
        else
        {
            errorText += "Failed zipping json files";
            Log.e(errorText);
            ShareHelper.sendMail(Constants.supportEmail, mailTitle, errorText);
        }
    }

    /// <summary>
    /// Packs every top-level .json file of the project folder into debugInfo.zip in that same
    /// folder and uploads it as application/zip. The single optional callback receives the upload
    /// URL on success, the error message on failure, or the literal "not_found" when no archive
    /// file exists afterwards, so callers must tell these apart by content.
    /// </summary>
    public static void uploadDebugZip(this Project proj, Action<string> onDebugZipUploaded = null)
    {
        FileX debugInfoZipFile = proj.getProjectFolder(true).getChild("debugInfo.zip", true);
        using (var zip = new ZipFile())
        {
            // Where yields an empty sequence for a folder without json files, which produces an
            // archive with no entries rather than an early return.
            var projFolder = proj.getProjectFolder(true).getChildren().Where(x => x.extension == "json");
            if (projFolder == null)
            {
                Log.e("can't find json files in folder: " + proj.getProjectFolder(true));
                return;
            }

            // Put the json files into the root folder of the zip archive.
            projFolder.ForEach(child => { zip.AddFile(child.path, String.Empty); });
            zip.Save(debugInfoZipFile.path);
        }

        // Checked after the using block, so the archive has been saved and the ZipFile disposed
        // before the file is tested and uploaded.
        if (!debugInfoZipFile.isNotNullAndExists())
        {
            Log.e("Failed zipping debug info for proj: " + proj);
            onDebugZipUploaded.InvokeIfNotNull("not_found");
            return;
        }

        HoloRestHelper.uploadFileV2(debugInfoZipFile, "application/zip",
            (debugInfoZipUrl, md5hash3) =>
            {
                Log.e("debug code for proj: " + proj + ": " + debugInfoZipUrl);
                onDebugZipUploaded.InvokeIfNotNull(debugInfoZipUrl);
            },
            (errorMessage) =>
            {
                Log.e("Debug Mode: Upload Error. Message: " + errorMessage + ",for project: " + proj);
                onDebugZipUploaded.InvokeIfNotNull(errorMessage);
            });
    }

    /// <summary>
    /// Drops null slides from the top-level list, then cleans each remaining slide: null nodes at
    /// every depth and, for loaded children, null child slides recursively.
    /// </summary>
    public static void removeNullElements(this SlideContainer container)
    {
        container.slides.removeAllNullEntries();
        foreach (var slide in container.slides)
        {
            slide.removeNullElementsRecursive();
        }
    }

    /// <summary>
    /// Counts floorplan hotspots over every Slide element the walker visits. Example: two floorplan
    /// sheets with 3 and 4 hotspotsV2 entries give 7. A null container or an empty slide list
    /// returns 0 without walking.
    /// </summary>
    public static int getHotspotSum(this SlideContainer sc)
    {
        int sum = 0;
        if (sc == null || sc.slides.isNullOrEmpty())
        {
            return sum;
        }

        VisitorSlideContainerWalker.visit(sc, elem =>
        {
            Slide slide = elem as Slide;
            // Non-slide elements such as nodes also reach this visitor, so the as-cast filters
            // them out; slides without floorplan details or hotspots add nothing.
            if (slide != null && slide.floorplanDetails != null && !slide.floorplanDetails.hotspotsV2.isNullOrEmpty())
            {
                sum += slide.floorplanDetails.hotspotsV2.Count();
            }

            // Returns true for every element, whatever its type.
            return true;
        }, true);
        return sum;
    }

    /// <summary>
    /// The project is not used; the result depends only on sc, and a null sc gives 0.
    /// </summary>
    public static int getHotspotSum(this Project p, SlideContainer sc)
    {
        return sc.getHotspotSum();
    }

    /// <summary>
    /// Clears null nodes on this slide first, then, only when its child slides are loaded, removes
    /// null child entries and recurses into each child. Unloaded children are left untouched, and a
    /// null slide is ignored.
    /// </summary>
    public static void removeNullElementsRecursive(this Slide s)
    {
        if (s != null)
        {
            removeNullNodes(s);
            if (s.hasLoadedSlideNodes())
            {
                s.slideNodesV2.removeAllNullEntries();
                foreach (var slideElem in s.slideNodesV2)
                {
                    slideElem.removeNullElementsRecursive();
                }
            }
        }
    }

    /// <summary>
    /// The archive sits beside the project folder, in its parent directory, named
    /// project-&lt;id&gt;.holo; for example id 42 gives project-42.holo.
    /// </summary>
    public static FileX getDefaultHoloZipProjectFile(this Project p)
    {
        return p.getProjectFolder(true).parentDir.getChild("project-" + p.id + ".holo", true);
    }

    /// <summary>
    /// Combines status and id, for example status "draft" and id 7 give "draft_project_7".
    /// </summary>
    public static string getProjectTaskName(this Project p)
    {
        return p.status + "_project_" + p.id;
    }

    /// <summary>
    /// Switches a project from its unpacked folder to a zipped .holo file. The folder is deleted
    /// first, and only when that succeeds is _projectPathV2 pointed at the archive. Returns true
    /// only if getProjectFolder(true) then resolves to a ZipFileX; false if the delete failed or
    /// the folder accessor does not yield the archive view.
    /// </summary>
    public static bool updateProjectPathV2(this Project p, ZipFileX holoTargetFile)
    {
        if (p.getProjectFolder(true).aEx_delete(true))
        {
            // The status broadcast is queued onto the main thread through MainThread.InvokeAsync,
            // so it runs later and not inside this call.
            MainThread.InvokeAsync(() =>
            {
                EventBus.Broadcast<Project, String>("Update project status", p,
                    "Done zipping files. Opening project...");
            });

            // Set after the delete, so a failed delete leaves the project pointing at its unpacked
            // folder.
            p._projectPathV2 = holoTargetFile;
            if (!(p.getProjectFolder(true) is ZipFileX))
            {
                Log.e("folder: " + p.getProjectFolder(true) + " isn't a ZipFileX");
                return false;
            }

            return true;
        }

        Log.e("folder: " + p.getProjectFolder(true) + " still exist!");

        return false;
    }

    /// <summary>
    /// Zips the whole project folder into holoTargetFile without compression, sets fileAttribute
    /// (read-only by default) on the result and hands it to OnFilesZipped as a ZipFileX. Progress
    /// and failure texts are broadcast as project status on the main thread. A failed zip and a
    /// missing result file both end in OnZippErr with the same exception message. The number of
    /// entries is compared with the folder's child count taken at call time, and a difference is
    /// only logged, not treated as failure.
    /// </summary>
    public static void zipProjectFolder(this Project p, FileX holoTargetFile, Action<Exception> OnZippErr,
        Action<ZipFileX> OnFilesZipped, FileAttributes fileAttribute = FileAttributes.ReadOnly)
    {
        // Counted before the asynchronous zip starts, so the comparison below is against the
        // folder as it was when this method was called.
        int filesInFolder = p.getProjectFolder(true).getChildren().Count;
        p.zipAllAssets(holoTargetFile, succ =>
        {
            if (succ)
            {
                if (holoTargetFile.isNotNullAndExists())
                {
                    // Setting ReadOnly, the default, keeps the archive file from being opened for
                    // writing by ordinary file writes afterwards.
                    holoTargetFile.fileInfos.Attributes = fileAttribute;
                    // Reopens the written file as a zip view so its entries can be counted and the
                    // same object passed on to OnFilesZipped.
                    var holoTargetFileZip = ZipFileX.getAsZipFileIfPossible(holoTargetFile) as ZipFileX;
                    if (holoTargetFileZip.getChildren().Count != filesInFolder)
                    {
                        Log.e("files in folder before zipped: " + filesInFolder + " != after zipped:" +
                              holoTargetFileZip.getChildren().Count);
                    }

                    OnFilesZipped.InvokeIfNotNull(holoTargetFileZip);
                }
                else
                {
                    MainThread.InvokeAsync(() =>
                    {
                        EventBus.Broadcast<Project, String>("Update project status", p,
                            "Something is wrong while zipping files!");
                    });
                    Log.e("zipping .holo file failed - holoTargetFile: " + holoTargetFile + " doesn't exist");
                    OnZippErr.InvokeIfNotNull(new Exception("Project isn't fully downloaded"));
                }
            }
            else
            {
                MainThread.InvokeAsync(() =>
                {
                    EventBus.Broadcast<Project, String>("Update project status", p,
                        "Something is wrong while zipping files!");
                });
                Log.e("zipping .holo file failed");
                OnZippErr.InvokeIfNotNull(new Exception("Project isn't fully downloaded"));
            }
        }, CompressionMethod.None, (progressCallback) =>
        {
            MainThread.InvokeAsync(() =>
            {
                EventBus.Broadcast<Project, String>("Update project status", p,
                    "Zipping project files... " + progressCallback +
                    " %\nIt can take a few minutes. Please wait...");
            });
        });
    }

    /// <summary>
    /// Runs ZipHelper.zipFolder as a Future task and reduces the outcome to one bool callback: an
    /// exception gives false, otherwise the task's own return value is passed on. The progress
    /// screen shows 0 before the task starts, 10 when the task body begins and 100 on either
    /// outcome, so it is always closed out.
    /// </summary>
    private static void zipAllAssets(this Project p, FileX targetZippedFile, Action<bool> onHoloZipped,
        CompressionMethod compressMethod, Action<float> onProgress)
    {
        FileX projectRootFolder = p.getProjectFolder(true);
        Future<bool> f = new Future<bool>();
        String currentTask = "zippin all assets";
        ProgressScreen.showProgress(currentTask, 0);

        // The task body reads getProjectFolder(true) again when it runs rather than using a value
        // captured here.
        f.setTask(() =>
        {
            ProgressScreen.showProgress(currentTask, 10);
            return ZipHelper.zipFolder(p.getProjectFolder(true), targetZippedFile, compressMethod, onProgress);
        });
        // On error the exception stored in the Future is logged before the callback reports false.
        f.OnError((aFuture) =>
        {
            ProgressScreen.showProgress(currentTask, 100);
            Log.e("Exception while zipping " + targetZippedFile);
            Log.e(f.error);
            onHoloZipped.InvokeIfNotNull(false);
        });
        f.OnSuccess((succ) =>
        {
            ProgressScreen.showProgress(currentTask, 100);
            onHoloZipped.InvokeIfNotNull(succ);
        });

        f.startTask(-1, true);
    }

    /// <summary>
    /// Writes a best-compression archive to targetZippedFile containing the base-version project
    /// json and slide-container json under a baseVersion folder plus every top-level .json of the
    /// project folder at the root. Nothing is written when the project folder is missing, which is
    /// why callers check whether the target exists afterwards.
    /// </summary>
    public static void zipJsonFiles(this Project p, FileX targetZippedFile)
    {
        if (!p.getProjectFolder(true).isNotNullAndExists())
        {
            Log.e("project folder doesn't exist! " + p.getProjectFolder(true));
            return;
        }

        using (var zip = new ZipFile())
        {
            zip.CompressionLevel = CompressionLevel.BestCompression;

            // Base versions go into their own archive folder, so a base file and a current file
            // with the same name do not collide at the root.
            if (p.getBaseVersionOfProjectJsonFile().isNotNullAndExists())
            {
                zip.AddFile(p.getBaseVersionOfProjectJsonFile().path, "baseVersion");
            }

            if (p.getBaseVersionOfSlideContainerJsonFile().isNotNullAndExists())
            {
                zip.AddFile(p.getBaseVersionOfSlideContainerJsonFile().path, "baseVersion");
            }


            if (!p.getProjectFolder(true).getChildren().isNullOrEmpty())
            {
                p.getProjectFolder(true).getChildren().ForEach(child =>
                {
                    // The extension is compared exactly and case-sensitively, so only files whose
                    // extension reads "json" are added.
                    if (child.extension.Equals("json"))
                    {
                        zip.AddFile(child.path, String.Empty);
                    }
                });
            }

            zip.Save(targetZippedFile.path);
        }
    }

    /// <summary>
    /// Only branded projects download a logo; every other project gets the callback with null at
    /// once. The branding file location depends on the first top-level slide's sId, or 0 when there
    /// are no slides, and that long is cast to int for the lookup.
    /// </summary>
    public static void fixBrandingIfNeeded(this Project p, SlideContainer sc, Action<FileX> OnDownloadedBranding)
    {
        if (sc.premium != null && sc.premium.branding != null && sc.premium.branding.isBranded)
        {
            long firstSlideSid = 0;
            if (!sc.slides.isNullOrEmpty())
            {
                firstSlideSid = sc.slides[0].sId;
            }

            FileX brandingFile =
                LoadProjectExtension.getBrandingFile(sc.premium.branding, (int) firstSlideSid,
                    p.getProjectFolder(true));
            brandingFile.downloadFileAsync(sc.premium.branding.brandingLogoUrl, true,
                (downloadedBrandingLogo) =>
                {
                    OnDownloadedBranding.InvokeIfNotNull(downloadedBrandingLogo);
                });
        }
        else
        {
            OnDownloadedBranding.InvokeIfNotNull(null);
        }
    }

    /// <summary>
    /// Default premium block for a new project: edit button kept, branding present but neither
    /// branded nor white-labelled; all other fields keep their constructor defaults.
    /// </summary>
    public static Premium getDefaultPremium()
    {
        Premium premium = new Premium();
        premium.removeEditButton = false;
        Branding branding = new Branding();
        premium.branding = branding;
        branding.isBranded = false;
        branding.useWhiteLabel = false;

        return premium;
    }

    /// <summary>
    /// Defaults for a new project: OPC UA off with an empty server URL, statistics hidden, the
    /// latest project format version and the app's own bundle identifier from Unity's
    /// Application.identifier.
    /// </summary>
    public static Settings getDefaultSettings()
    {
        return new Settings()
        {
            opcuaEnabled = false,
            opcuaServerUrl = String.Empty,
            showStatistics = false,
            projectFormatVersion = Settings.getLatestProjVersion(),
            bundleAppId = Application.identifier,
        };
    }

    /// <summary>
    /// For every hotspot collects the distances to all other hotspots closer than relative radius 1
    /// and returns them sorted ascending. Each pair is seen from both ends, so every distance
    /// appears twice. Example: hotspots at (0,0) and (0.3,0.4) give [0.5, 0.5]. Hotspots on exactly
    /// the same spot are skipped, and a null or non-floorplan slide logs and returns null.
    /// </summary>
    public static List<float> getAllDistancesOnFloorplan(this Slide plan)
    {
        if (plan == null || !plan.isFloorplanSlide())
        {
            Log.e("passed slide " + plan + " was not a floorplan slide");
            return null;
        }

        List<float> distances = new List<float>();

        foreach (var hotspot in plan.floorplanDetails.hotspotsV2)
        {
            // getWaypointsAt returns null instead of an empty list when no other hotspot is in
            // range, hence the null check before adding.
            var res = plan.getWaypointsAt(hotspot.GetPosition(), 1);
            if (res != null)
            {
                // Only the distance half of each pair is kept; the neighbouring slides are
                // dropped.
                distances.AddRange(res.Map(e => e.second));
            }
        }

        distances.Sort();

        return distances;
    }

    /// <summary>
    /// Finds this slide's hotspot on its nearest floorplan ancestor and lists the other hotspot
    /// slides within relativeMaxRadius, nearest first. Returns null when no other hotspot lies in
    /// range.
    /// </summary>
    public static List<Pair<Slide, float>> getNeighboursOnFloorplan(this Slide self, float relativeMaxRadius)
    {
        return self.getParentFloorplan().getWaypointsAt(self.getFloorplanItem().GetPosition(), relativeMaxRadius);
    }

    /// <summary>
    /// Lists the slides whose hotspots lie strictly closer than relativeMaxRadius to relPosOnPlan,
    /// each paired with its Euclidean distance in relative plan units and sorted nearest first.
    /// Each slide is looked up by sId below the floorplan slide and is null if it is not loaded.
    /// Example: query (0,0), radius 0.5 and hotspots at (0,0), (0.3,0) and (0.6,0) give one pair at
    /// 0.3. Returns null for no hits or a non-floorplan slide.
    /// </summary>
    public static List<Pair<Slide, float>> getWaypointsAt(this Slide plan, Vector2 relPosOnPlan,
        float relativeMaxRadius)
    {
        if (plan == null || !plan.isFloorplanSlide())
        {
            Log.e("passed slide " + plan + " was not a floorplan slide");
            return null;
        }

        var res = new List<Pair<Slide, float>>();
        List<FloorplanItem> hotspots = plan.floorplanDetails.hotspotsV2;
        foreach (var polygon in hotspots)
        {
            // A hotspot at the query position is taken to be the queried slide itself and skipped;
            // Unity's Vector2 equality is approximate, so hotspots almost on that spot are skipped
            // as well.
            if (polygon.GetPosition() == relPosOnPlan)
            {
                continue;
            }

            float magnitude = (relPosOnPlan - polygon.GetPosition()).magnitude;
            if (magnitude < relativeMaxRadius)
            {
                res.Add(new Pair<Slide, float>(plan.getChildById(polygon.sId), magnitude));
            }
        }

        if (res.isNullOrEmpty())
        {
            return null;
        }

        // Sorted by distance so the nearest neighbour comes first.
        return res.OrderBy(ele => ele.second).ToList();
    }

    /// <summary>
    /// Depth-first search of this slide and its loaded descendants for sId. The slide itself is
    /// checked first, so the floorplan's own id returns the floorplan; a null slide or no match
    /// gives null.
    /// </summary>
    private static Slide getChildById(this Slide self, long sId)
    {
        if (self == null || self.sId == sId)
        {
            return self;
        }

        if (self.slideNodesV2 == null)
        {
            return null;
        }

        foreach (var childSlide in self.slideNodesV2)
        {
            var res = getChildById(childSlide, sId);
            if (res != null)
            {
                return res;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Same depth-first search for the mergeable model, walking slideNodes instead of slideNodesV2.
    /// </summary>
    private static SlideMergeable getChildById(this SlideMergeable self, long sId)
    {
        if (self == null || self.sId == sId)
        {
            return self;
        }

        if (self.slideNodes == null)
        {
            return null;
        }

        foreach (var childSlide in self.slideNodes)
        {
            var res = getChildById(childSlide, sId);
            if (res != null)
            {
                return res;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the nearest floorplan ancestor and returns its hotspot whose sId matches this slide.
    /// For a slide that is itself a floorplan, the search is for a hotspot with its own id in its
    /// own list. Null when no floorplan ancestor exists or no hotspot matches.
    /// </summary>
    public static FloorplanItem getFloorplanItem(this Slide self)
    {
        Slide parentFloorplan = self.getParentFloorplan();
        if (parentFloorplan == null)
        {
            return null;
        }

        return parentFloorplan.floorplanDetails.getFloorplanItemOfSlide(self.sId);
    }
    
    /// <summary>
    /// Mergeable version: the ancestor is found through the stored parent links, then the same
    /// hotspot lookup by sId is done.
    /// </summary>
    public static FloorplanItem getFloorplanItem(this SlideMergeable self)
    {
        SlideMergeable parentFloorplan = self.getParentFloorplan();
        if (parentFloorplan == null)
        {
            return null;
        }

        return parentFloorplan.floorplanDetails.getFloorplanItemOfSlide(self.sId);
    }

    /// <summary>
    /// Climbs the tree until a floorplan slide is reached; a floorplan slide returns itself. A
    /// slide typed floorplan but without floorplanDetails does not count, so the climb goes past
    /// it. Each step calls getParentSlide, which searches the whole tree from the container's
    /// top-level slides.
    /// </summary>
    public static Slide getParentFloorplan(this Slide self)
    {
        if (self == null || self.isFloorplanSlide())
        {
            return self;
        }

        Slide parentSlide = self.getParentSlide();
        if (parentSlide == null)
        {
            return null;
        }

        return getParentFloorplan(parentSlide);
    }
    
    /// <summary>
    /// Mergeable version, climbing through getParentSlide, which returns the stored parentSlide
    /// reference instead of searching.
    /// </summary>
    public static SlideMergeable getParentFloorplan(this SlideMergeable self)
    {
        if (self == null || self.isFloorplanSlide())
        {
            return self;
        }

        SlideMergeable parentSlide = self.getParentSlide();
        if (parentSlide == null)
        {
            return null;
        }

        return getParentFloorplan(parentSlide);
    }

    /// <summary>
    /// Linear scan returning the first hotspot with the given sId, or null. The floorplan itself
    /// must not be null here, unlike in removeFloorplanItemOfSlide, which checks it.
    /// </summary>
    [Obsolete("use getFloorplanItem instead")]
    public static FloorplanItem getFloorplanItemOfSlide(this Floorplan f, long sId)
    {
        if (f.hotspotsV2 == null)
        {
            return null;
        }

        foreach (FloorplanItem hotspot in f.hotspotsV2)
        {
            if (hotspot.sId == sId)
            {
                return hotspot;
            }
        }

        return null;
    }

    /// <summary>
    /// Removes only the first hotspot with that sId; further entries with the same id stay. Returns
    /// false for a null floorplan, a missing hotspot list or no match.
    /// </summary>
    [Obsolete("Use slide.removeFloorplanItemOfSlide() instead")]
    public static bool removeFloorplanItemOfSlide(this Floorplan f, long sId)
    {
        if (f == null)
        {
            return false;
        }

        FloorplanItem toRemove = f.getFloorplanItemOfSlide(sId);
        if (toRemove == null || f.hotspotsV2 == null)
        {
            return false;
        }

        return f.hotspotsV2.Remove(toRemove);
    }

    /// <summary>
    /// Removes this slide's hotspot from its nearest floorplan ancestor. For a floorplan slide that
    /// is its own floorplan, looked up by its own id. False for a null slide or when no floorplan
    /// ancestor exists.
    /// </summary>
    public static bool removeFloorplanItemOfSlide(this Slide slideToRemove)
    {
        if (slideToRemove == null)
        {
            return false;
        }

        Slide parentFloorplan = slideToRemove.getParentFloorplan();
        if (parentFloorplan == null)
        {
            return false;
        }

        return parentFloorplan.floorplanDetails.removeFloorplanItemOfSlide(slideToRemove.sId);
    }
    
    /// <summary>
    /// Mergeable version of the same lookup and removal through stored parent links.
    /// </summary>
    public static bool removeFloorplanItemOfSlide(this SlideMergeable slideToRemove)
    {
        if (slideToRemove == null)
        {
            return false;
        }

        SlideMergeable parentFloorplan = slideToRemove.getParentFloorplan();
        if (parentFloorplan == null)
        {
            return false;
        }

        return parentFloorplan.floorplanDetails.removeFloorplanItemOfSlide(slideToRemove.sId);
    }

    /// <summary>
    /// True only when s is one of the container's top-level slides, compared with List.Contains;
    /// nested slides give false.
    /// </summary>
    [Obsolete("Should not be used anymore, use the methods on the Slide object!")]
    public static bool isParentSlide(this SlideContainer self, Slide s)
    {
        if (self.getSlides().isNullOrEmpty())
        {
            return false;
        }

        return self.getSlides().Contains(s);
    }

    /// <summary>
    /// Obsolete as an error; it only forwards to removeSlideFromHolo and ignores the container it
    /// is called on.
    /// </summary>
    [Obsolete("use slide.removeSlideFromHolo() instead", true)]
    public static bool removeSlide(this SlideContainer self, Slide s)
    {
        return s.removeSlideFromHolo();
    }

    /// <summary>
    /// Detaches the slide and removes what refers to it, in a fixed order: first its hotspot on the
    /// enclosing floorplan, then the slide from its parent's child list or the container's top
    /// level, and only if that succeeded every node whose command targets this slide's sId. Returns
    /// whether the slide was removed from its list; the hotspot removal has already happened even
    /// when that fails.
    /// </summary>
    public static bool removeSlideFromHolo(this Slide slideToRemove)
    {
        // remove related floorplan item
        slideToRemove.removeFloorplanItemOfSlide();

        SlideContainer sc = slideToRemove.parent;
        // Looked up before the removal for the same reason; null means the slide is at the
        // container's top level.
        Slide slideToRemoveParent = slideToRemove.getParentSlide();
        bool succ;
        if (slideToRemoveParent == null)
        {
            succ = sc.slides.Remove(slideToRemove);
        }
        else
        {
            // Matched by sId, so the child entry with this id is removed even when it is a
            // different object than slideToRemove.
            Slide toRemove = slideToRemoveParent.slideNodesV2.Find(x => x.sId == slideToRemove.sId);
            succ = slideToRemoveParent.slideNodesV2.Remove(toRemove);
        }

        // delete all corresponding nodes
        if (succ)
        {
            // delete all related triggers
            var nodesToRemove = sc.getAllNodesWithPredicate(n =>
                (n.command != null && n.command.value != null &&
                 n.command.value.slideNr.Equals(slideToRemove.sId)));
            nodesToRemove.ForEach(n => { n.removeFromContainer(sc); });
        }

        return succ;
    }
    
    /// <summary>
    /// Mergeable version of the same sequence: hotspot first, then the slide from the parent's
    /// slideNodes or the root container's slides, then the nodes commanding a jump to it. The
    /// container comes from getRoot and the parent from getParent rather than from a search.
    /// </summary>
    public static bool removeSlideFromHolo(this SlideMergeable slideToRemove)
    {
        // remove related floorplan item
        slideToRemove.removeFloorplanItemOfSlide();

        SlideContainerMergeable sc = slideToRemove.getRoot();
        SlideMergeable slideToRemoveParent = slideToRemove.getParent();
        bool succ;
        if (slideToRemoveParent == null)
        {
            succ = sc.slides.Remove(slideToRemove);
        }
        else
        {
            SlideMergeable toRemove = slideToRemoveParent.slideNodes.Find(x => x.sId == slideToRemove.sId);
            succ = slideToRemoveParent.slideNodes.Remove(toRemove);
        }

        // delete all corresponding nodes
        if (succ)
        {
            // delete all related triggers
            var nodesToRemove = sc.getAllNodesWithPredicate(n =>
                (n.command != null && n.command.value != null &&
                 n.command.value.slideNr.Equals(slideToRemove.sId)));
            nodesToRemove.ForEach(n => { n.removeFromContainer(sc); });
        }

        return succ;
    }


    /// <summary>
    /// Compares the slide only with its direct children and returns the one with the largest
    /// timeStamp. OrderBy is stable and Last takes the final element, so on equal stamps the later
    /// entry wins, with children after the parent. Example: parent 100 and children 50 and 200 give
    /// the child with 200; no children gives the slide itself.
    /// </summary>
    [Obsolete("Use v2 instead")]
    public static Slide getLatestSlideByTimestamp(this Slide slide)
    {
        if (slide.slideNodesV2.isNullOrEmpty())
        {
            return slide;
        }

        List<Slide> problem = new List<Slide>();
        problem.Add(slide);
        problem.AddRange(slide.slideNodesV2);

        return problem.OrderBy(x => x.timeStamp).ToList().Last();
    }

    /// <summary>
    /// Returns the slide followed by its direct children sorted oldest first, or null, not a
    /// one-element list, when there are no children.
    /// </summary>
    public static List<Slide> slidesByTimestamp(this Slide slide)
    {
        if (slide.slideNodesV2.isNullOrEmpty())
        {
            return null;
        }

        List<Slide> problem = new List<Slide>();
        problem.Add(slide);
        problem.AddRange(slide.slideNodesV2);

        return problem.OrderBy(x => x.timeStamp).ToList();
    }

    /// <summary>
    /// Newest stamp among the slide and its descendants. Loaded children are searched through the
    /// whole loaded subtree; unloaded children are judged from their summaries, so nothing has to
    /// be loaded. Example: a slide at 100 with a loaded grandchild at 300 gives 300; a slide
    /// without child nodes gives its own 100.
    /// </summary>
    public static long GetLatestTimestamp(this Slide slide)
    {
        long latestTimeStamp = 0;

        if (slide.hasSlideNodes())
        {
            if (slide.hasLoadedSlideNodes())
            {
                latestTimeStamp = slide.getLatestSlideByTimestampV2().timeStamp;
            }
            else
            {
                latestTimeStamp = slide.getLatestSlideSummaryByTimestamp().timeStamp;
            }
        }

        // The slide's own stamp is kept when it is newer than or equal to the best child stamp.
        return slide.timeStamp > latestTimeStamp ? slide.timeStamp : latestTimeStamp;
    }

    /// <summary>
    /// Takes the last loaded child by list position instead of comparing stamps, so the result
    /// equals the newest child only when children are stored in time order. Null when children are
    /// missing or not loaded.
    /// </summary>
    public static Slide getLatestTimestampSlide(this Slide slide)
    {
        if (slide.hasSlideNodes() && slide.hasLoadedSlideNodes())
        {
            if (slide.slideNodesV2.isNullOrEmpty())
            {
                return null;
            }

            return slide.slideNodesV2.Last();
        }

        return null;
    }

    /// <summary>
    /// Searches the whole loaded subtree rather than one level, using timestamp order through
    /// compareRecursively.
    /// </summary>
    [Obsolete("Use slide.GetLatestTimestamp() where possible")]
    public static Slide getLatestSlideByTimestampV2(this Slide s)
    {
        return compareRecursively(s, findLatestModified);
    }

    /// <summary>
    /// Negative when other is newer, which is the case in which compareRecursively replaces the
    /// current best with other.
    /// </summary>
    private static int findLatestModified(Slide currentBest, Slide other)
    {
        return currentBest.timeStamp.CompareTo(other.timeStamp);
    }

    /// <summary>
    /// Reduces the subtree to one slide: each child's subtree is first reduced to its own best,
    /// which is then compared with the running best that starts as this slide. The best is replaced
    /// only when the comparison is below zero, so on ties the earlier slide, parent before children
    /// and earlier sibling before later, stays. Example with stamps: root 5, child A 9 with a child
    /// at 12, child B 10 gives the slide at 12.
    /// </summary>
    private static Slide compareRecursively(this Slide slide, Comparison<Slide> smallerIsBetter)
    {
        List<Slide> slideNodes = slide.slideNodesV2;
        if (slideNodes.isNullOrEmpty())
        {
            return slide;
        }

        Slide bestSlide = slide;
        foreach (var childSlide in slideNodes)
        {
            Slide candidateInChild = childSlide.compareRecursively(smallerIsBetter);
            if (smallerIsBetter(bestSlide, candidateInChild) < 0)
            {
                bestSlide = candidateInChild;
            }
        }

        return bestSlide;
    }

    /// <summary>
    /// Linear scan for the summary with the largest timeStamp; on ties the first one stays. Null
    /// when the slide has no summaries.
    /// </summary>
    private static SlideSummary getLatestSlideSummaryByTimestamp(this Slide slide)
    {
        var latestSlideSummary = slide.slideNodesSummary;
        if (latestSlideSummary.isNullOrEmpty())
        {
            return null;
        }

        SlideSummary theOne = latestSlideSummary.First();
        foreach (var candidate in latestSlideSummary)
        {
            if (theOne.timeStamp < candidate.timeStamp)
            {
                theOne = candidate;
            }
        }

        return theOne;
    }

    /// <summary>
    /// Stores the time as a Unix timestamp through toUnixTimestamp; the mergeable overload below
    /// does the same.
    /// </summary>
    public static void setTimeStamp(this Slide s, DateTime value)
    {
        s.timeStamp = value.toUnixTimestamp();
    } 
    public static void setTimeStamp(this SlideMergeable s, DateTime value)
    {
        s.timeStamp = value.toUnixTimestamp();
    }

    /// <summary>
    /// Formats the stored Unix timestamp with toReadableDateTimeString, in local time.
    /// </summary>
    public static string getReadableTimeStampString(this Slide s)
    {
        return toReadableDateTimeString(s.timeStamp);
    }


    /// <summary>
    /// calcTimeDiffInHTo subtracts this value from a time it has converted to UTC, so both operands
    /// are meant to be UTC.
    /// </summary>
    public static DateTime getTimeStampUtc(this Slide s)
    {
        return new DateTime().NewDateTimeFromUnixTimestamp(s.timeStamp);
    }

    public static DateTime getTimeStampUtc(this SlideMergeable s)
    {
        return new DateTime().NewDateTimeFromUnixTimestamp(s.timeStamp);
    }

    /// <summary>
    /// Zero means unset; every non-zero stamp counts as valid.
    /// </summary>
    public static bool hasValidTimeStamp(this Slide s)
    {
        return s.timeStamp != 0L;
    }

    /// <summary>
    /// Allowed exactly when the branding does not use white label.
    /// </summary>
    public static bool isZenterioAllowedToBeShown(this Branding branding)
    {
        return !branding.useWhiteLabel;
    }

    /// <summary>
    /// Records where this slide sits on a floorplan as a hotspot, using only x and y of the given
    /// Float4. Without currentFloorplanSlide the container's legacy floorplan is used, otherwise
    /// that slide's floorplanDetails, and either is created when missing. A slide without a
    /// container cannot reach any floorplan, so its position is parked in parent_floorplan_pos_temp
    /// and false is returned; otherwise the result is true.
    /// </summary>
    public static bool setPositionOnFp(this Slide self, Float4 posOfSlideOnFloorplan, Slide currentFloorplanSlide = null)
    {
        if (self.parent == null)
        {
            return useFallbackLogicForPosOfSlideOnFp(self, posOfSlideOnFloorplan);
        }

        if (currentFloorplanSlide == null)
        {
            if (self.parent.floorplan == null)
            {
                self.parent.floorplan = new Floorplan();
            }
        }
        else
        {
            if (currentFloorplanSlide.floorplanDetails == null)
            {
                currentFloorplanSlide.floorplanDetails = new Floorplan();
            }
        }

        Floorplan floorplan = currentFloorplanSlide == null
            ? self.parent.floorplan
            : currentFloorplanSlide.floorplanDetails;
        return addHotspotForSlide(floorplan, self, posOfSlideOnFloorplan);
    }
    
    /// <summary>
    /// Mergeable version; currentFloorplanSlide is a required parameter here but may still be null,
    /// which again selects the container's floorplan.
    /// </summary>
    public static bool setPositionOnFp(this SlideMergeable self, Float4 posOfSlideOnFloorplan, SlideMergeable currentFloorplanSlide)
    {
        if (self.parent == null)
        {
            return useFallbackLogicForPosOfSlideOnFp(self, posOfSlideOnFloorplan);
        }

        if (currentFloorplanSlide == null)
        {
            if (self.parent.floorplan == null)
            {
                self.parent.floorplan = new Floorplan();
            }
        }
        else
        {
            if (currentFloorplanSlide.floorplanDetails == null)
            {
                currentFloorplanSlide.floorplanDetails = new Floorplan();
            }
        }

        Floorplan floorplan = currentFloorplanSlide == null
            ? self.parent.floorplan
            : currentFloorplanSlide.floorplanDetails;
        return addHotspotForSlide(floorplan, self, posOfSlideOnFloorplan);
    }

    /// <summary>
    /// Upserts by sId: the first existing hotspot for the slide gets the new x and y, otherwise a
    /// new hotspot is appended, so repeated calls move the hotspot instead of adding duplicates.
    /// Any further hotspots with the same sId are left as they are. A missing list is created
    /// first; always returns true.
    /// </summary>
    private static bool addHotspotForSlide(Floorplan floorplan, Slide slide, Float4 pos)
    {
        if (floorplan.hotspotsV2 == null)
        {
            floorplan.hotspotsV2 = new List<FloorplanItem>();
        }

        var foundPreexistentHotspot =
            floorplan.hotspotsV2.Where(h => h.sId == slide.sId).ToList();
        if (foundPreexistentHotspot.Count > 0)
        {
            // edit
            FloorplanItem firstHotspot = foundPreexistentHotspot.First();
            if (firstHotspot != null)
            {
                firstHotspot.x = pos.x;
                firstHotspot.y = pos.y;
            }
        }
        else
        {
            // new
            FloorplanItem fpItem = new FloorplanItem();
            fpItem.sId = slide.sId;
            fpItem.x = pos.x;
            fpItem.y = pos.y;
            floorplan.hotspotsV2.Add(fpItem);
        }

        return true;
    }
    
    /// <summary>
    /// Mergeable version of the same upsert by sId.
    /// </summary>
    private static bool addHotspotForSlide(Floorplan floorplan, SlideMergeable slide, Float4 posOfSlideOnFloorplan)
    {
        if (floorplan.hotspotsV2 == null)
        {
            floorplan.hotspotsV2 = new List<FloorplanItem>();
        }

        var foundPreexistentHotspot =
            floorplan.hotspotsV2.Where(h => h.sId == slide.sId).ToList();
        if (foundPreexistentHotspot.Count > 0)
        {
            // edit
            var firstHotspot = foundPreexistentHotspot.First();
            if (firstHotspot != null)
            {
                firstHotspot.x = posOfSlideOnFloorplan.x;
                firstHotspot.y = posOfSlideOnFloorplan.y;
            }
        }
        else
        {
            // new
            FloorplanItem fpItem = new FloorplanItem();
            fpItem.sId = slide.sId;
            fpItem.x = posOfSlideOnFloorplan.x;
            fpItem.y = posOfSlideOnFloorplan.y;
            floorplan.hotspotsV2.Add(fpItem);
        }

        return true;
    }

    /// <summary>
    /// Used when the slide has no container yet: the position is kept on the slide in
    /// parent_floorplan_pos_temp, and false tells the caller that no hotspot was written.
    /// </summary>
    [Obsolete("Only used for importing old projects / only active during conversion")]
    private static bool useFallbackLogicForPosOfSlideOnFp(Slide s, Float4 posOfSlideOnFloorplan)
    {
        Debug.LogWarning("parent of " + s + " was not set (was null), will store pos in tempPosHelper");
        s.parent_floorplan_pos_temp = posOfSlideOnFloorplan;

        return false;
    }
    
    [Obsolete("Only used for importing old projects / only active during conversion")]
    private static bool useFallbackLogicForPosOfSlideOnFp(SlideMergeable s, Float4 posOfSlideOnFloorplan)
    {
        Debug.LogWarning("parent of " + s + " was not set (was null), will store pos in tempPosHelper");
        s.parent_floorplan_pos_temp = posOfSlideOnFloorplan;

        return false;
    }

    /// <summary>
    /// Looks up the slide's hotspot on the given floorplan and, when there is none, retries with
    /// the parent slide, so a nested child reports the position of the nearest ancestor that owns a
    /// hotspot. Ends with null when no ancestor has one. currentFloorplanSlide must not be null.
    /// </summary>
    [Obsolete("Use slide.getFloorplanItem().GetPositionF4() instead")]
    public static Float4 getPositionOnFp(this Slide self, Slide currentFloorplanSlide)
    {
        if (self == null)
        {
            return null;
        }

        if (currentFloorplanSlide.floorplanDetails == null)
        {
            return null;
        }

        FloorplanItem fpItem =
            currentFloorplanSlide.floorplanDetails.getFloorplanItemOfSlide(self.sId);

        if (fpItem != null)
        {
            return fpItem.GetPositionF4();
        }

        return getPositionOnFp(self.getParentSlide(), currentFloorplanSlide);
    }

    /// <summary>
    /// Finds the parent by searching the container's tree from the top for a slide that lists this
    /// sId among its loaded children. Top-level slides give null, and so does a slide without a
    /// container, which is also logged.
    /// </summary>
    public static Slide getParentSlide(this Slide s)
    {
        if (s.parent == null)
        {
            Log.e("s.parent was null, cant find parent slide");
            return null;
        }

        return searchInChildren(s.sId, null, s.parent.getSlides());
    }
    
    /// <summary>
    /// Mergeable slides keep a direct parent reference, so no search is needed.
    /// </summary>
    public static SlideMergeable getParentSlide(this SlideMergeable s)
    {
        return s.parentSlide;
    }

    /// <summary>
    /// Depth-first search that returns the parent argument of the level where the id is found. A
    /// match in the top-level list therefore returns the initial null, the same as no match.
    /// Example: for a tree A &gt; B &gt; C, searching C's id returns B.
    /// </summary>
    private static Slide searchInChildren(long searchedSlideId, Slide parent, List<Slide> slides)
    {
        if (!slides.isNullOrEmpty())
        {
            foreach (var s in slides)
            {
                // searched slide found in children?
                if (s.sId.Equals(searchedSlideId))
                {
                    return parent;
                }

                if (!s.slideNodesV2.isNullOrEmpty())
                {
                    Slide tmp = searchInChildren(searchedSlideId, s, s.slideNodesV2);
                    if (tmp != null)
                    {
                        return tmp;
                    }
                }
            }
        }

        return null;
    }
    
    /// <summary>
    /// Mergeable version of the same depth-first parent search over slideNodes.
    /// </summary>
    private static SlideMergeable searchInChildren(long searchedSlideId, SlideMergeable parent, List<SlideMergeable> slides)
    {
        if (!slides.isNullOrEmpty())
        {
            foreach (var s in slides)
            {
                // searched slide found in children?
                if (s.sId.Equals(searchedSlideId))
                {
                    return parent;
                }

                if (!s.slideNodes.isNullOrEmpty())
                {
                    SlideMergeable tmp = searchInChildren(searchedSlideId, s, s.slideNodes);
                    if (tmp != null)
                    {
                        return tmp;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Removes the node from wherever it sits inside its owning slide. Without parentSlide the
    /// owner is searched across the whole container, and a node belonging to no slide is left in
    /// place. A direct child of the slide is removed from slide.nodes; otherwise the nested node
    /// holding it is found and the node removed from that node's list.
    /// </summary>
    public static void removeFromContainer(this Node self, SlideContainer container, Slide parentSlide = null)
    {
        if (parentSlide == null)
        {
            parentSlide = getParentSlide(self, container);
        }

        if (parentSlide == null)
        {
            return;
        }

        if (!parentSlide.nodes.isNullOrEmpty() && parentSlide.nodes.Contains(self))
        {
            parentSlide.nodes.Remove(self);
        }
        else
        {
            // search recursively in slides nodes
            Node parentNode = self.getParentNode(parentSlide);
            if (parentNode != null)
            {
                parentNode.nodes.Remove(self);
            }
            else
            {
                // Falls back to the slide's own list when no holding node is found.
                parentSlide.nodes.Remove(self);
            }
        }
    }
    
    /// <summary>
    /// Mergeable version: without parentSlide it uses the node's getRoot, and the holding node
    /// comes from getParent instead of a search.
    /// </summary>
    public static void removeFromContainer(this NodeMergeable self, SlideContainerMergeable container, SlideMergeable parentSlide = null)
    {
        if (parentSlide == null)
        {
            parentSlide = self.getRoot();
        }

        if (parentSlide == null)
        {
            return;
        }

        if (!parentSlide.nodes.isNullOrEmpty() && parentSlide.nodes.Contains(self))
        {
            parentSlide.nodes.Remove(self);
        }
        else
        {
            // search recursively in slides nodes
            NodeMergeable parentNode = self.getParent();
            if (parentNode != null)
            {
                parentNode.nodes.Remove(self);
            }
            else
            {
                parentSlide.nodes.Remove(self);
            }
        }
    }

    /// <summary>
    /// Searches each top-level node of the slide for the node that directly holds this one and
    /// returns the first hit. Without a predicate matching uses Equals; with one, a child
    /// satisfying it marks its holder as the result. A node that is itself one of the slide's
    /// top-level nodes is returned as its own holder, which is how callers also recognise top-level
    /// nodes. Null when the slide has no nodes.
    /// </summary>
    private static Node getParentNode(this Node node, Slide slide, Predicate<Node> predicate = null)
    {
        if (slide.nodes.isNullOrEmpty())
        {
            return null;
        }

        for (int i = 0; i < slide.nodes.Count; i++)
        {
            Node child = slide.nodes[i];

            Node tmp;
            if (predicate == null)
            {
                tmp = node.searchInChildren(child);
            }
            else
            {
                tmp = node.searchInChildrenWithPredicate(child, predicate);
            }

            if (tmp != null)
            {
                return tmp;
            }
        }

        return null;
    }

    /// <summary>
    /// Scans the top-level slides in order and returns the first whose node tree contains a node
    /// with this node's modelGUID; each top-level slide is checked before its loaded descendants,
    /// which checkIfNodeBelongsToSlide searches. Because the match is by modelGUID, any node
    /// sharing that GUID counts. Null for an empty container or no match.
    /// </summary>
    public static Slide getParentSlide(this Node self, SlideContainer container)
    {
        if (container.slides.isNullOrEmpty())
        {
            return null;
        }

        for (int i = 0; i < container.slides.Count; i++)
        {
            Slide slide = container.slides[i];
            if (self.getParentNode(slide, (x) => x.modelGUID == self.modelGUID) != null)
            {
                return slide;
            }

            var res = self.checkIfNodeBelongsToSlide(slide);
            if (res != null)
            {
                return res;
            }
        }

        return null;
    }

    /// <summary>
    /// Depth-first over loaded child slides, checking each child before its own descendants and
    /// then the next sibling; returns the first child slide whose node tree contains a node with
    /// this modelGUID. The slide passed in is not checked itself.
    /// </summary>
    private static Slide checkIfNodeBelongsToSlide(this Node self, Slide slide)
    {
        if (slide.slideNodesV2.isNullOrEmpty())
        {
            return null;
        }

        for (int i = 0; i < slide.slideNodesV2.Count; i++)
        {
            var tmpNodeSlide = slide.slideNodesV2[i];
            if (self.getParentNode(tmpNodeSlide, (x) => x.modelGUID == self.modelGUID) != null)
            {
                return tmpNodeSlide;
            }

            if (!tmpNodeSlide.slideNodesV2.isNullOrEmpty())
            {
                var res = self.checkIfNodeBelongsToSlide(tmpNodeSlide);
                if (res != null)
                {
                    return res;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the node whose nodes list directly contains this node, searching parent's subtree
    /// depth-first; when parent is the node itself, parent is returned. Null when the node is not
    /// below parent.
    /// </summary>
    private static Node searchInChildren(this Node node, Node parent)
    {
        if (node.Equals(parent))
        {
            return parent;
        }

        if (!parent.nodes.isNullOrEmpty())
        {
            foreach (var child in parent.nodes)
            {
                if (child.Equals(node))
                {
                    return parent;
                }

                if (!child.nodes.isNullOrEmpty())
                {
                    Node tmp = node.searchInChildren(child);
                    if (tmp != null)
                    {
                        return tmp;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Like searchInChildren, except that at parent's level the predicate decides which child is a
    /// match.
    /// </summary>
    private static Node searchInChildrenWithPredicate(this Node node, Node parent, Predicate<Node> predicate)
    {
        if (node.Equals(parent))
        {
            return parent;
        }

        if (!parent.nodes.isNullOrEmpty())
        {
            foreach (var child in parent.nodes)
            {
                if (predicate.Invoke(child))
                {
                    return parent;
                }

                if (!child.nodes.isNullOrEmpty())
                {
                    Node tmp = node.searchInChildren(child);
                    if (tmp != null)
                    {
                        return tmp;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Removes null entries from the slide's node list and from every nested node list below it;
    /// child slides are handled by removeNullElementsRecursive.
    /// </summary>
    public static void removeNullNodes(this Slide slide)
    {
        if (slide != null && slide.nodes != null)
        {
            slide.nodes.removeAllNullEntries();
            foreach (var node in slide.nodes)
            {
                node.removeNullNodesRecursive();
            }
        }
    }

    public static void removeNullNodesRecursive(this Node node)
    {
        if (node != null && node.nodes != null)
        {
            node.nodes.removeAllNullEntries();
            foreach (var child in node.nodes)
            {
                child.removeNullNodesRecursive();
            }
        }
    }

    /// <summary>
    /// Hours between now on the local clock from ServerDate and the slide's timestamp, following
    /// its latest loaded step.
    /// </summary>
    public static double calcTimeDiffInHToCurrentTime(this Slide self)
    {
        return self.calcTimeDiffInHTo(ServerDate.getLocalDateTime());
    }

    /// <summary>
    /// Positive when the slide is later than timeTravelBeginTime. A slide with loaded children is
    /// not measured itself; the last child is followed recursively, so the value comes from the
    /// leaf reached through last-child links. Example: a leaf stamped 3 hours after the begin time
    /// gives 3.0.
    /// </summary>
    public static double calcTimeDiffInHTo(this Slide self, DateTime timeTravelBeginTime)
    {
        // Both sides of the subtraction are UTC after this. ToUniversalTime treats an Unspecified
        // DateTime as local, and returns a Utc value unchanged, so repeating it on each recursive
        // step has no further effect.
        timeTravelBeginTime = timeTravelBeginTime.ToUniversalTime();
        DateTime selfDateTime = self.getTimeStampUtc();
        if (self.slideNodesV2.isNullOrEmpty())
        {
            var timeDiff = selfDateTime.Subtract(timeTravelBeginTime);
            double totalHours = timeDiff.TotalHours;
            return totalHours;
        }

        return self.slideNodesV2.Last().calcTimeDiffInHTo(timeTravelBeginTime);
    }

    public static List<Slide> getSlides(this SlideContainer s)
    {
        return s.slides;
    }

    /// <summary>
    /// Packs the hotspot's x and y into the first two components, with z and w 0. Null input gives
    /// null, so it can follow getFloorplanItem directly.
    /// </summary>
    public static Float4 GetPositionF4(this FloorplanItem item)
    {
        if (item == null)
        {
            return null;
        }

        return new Float4(item.x, item.y, 0, 0);
    }

    /// <summary>
    /// Server ids take precedence: when both projects have a valid id, only ids are compared and
    /// file names are ignored. Otherwise, for example when one of them has not been uploaded yet,
    /// both projectFileName values must be set and equal. A null project or no usable identifier
    /// gives false.
    /// </summary>
    public static bool hasEqualIdentifier(this Project self, Project proj)
    {
        if (proj != null)
        {
            if (proj.hasValidId() && self.hasValidId())
            {
                return self.id.Equals(proj.id);
            }

            if (proj.projectFileName != null && self.projectFileName != null)
            {
                return self.projectFileName.Equals(proj.projectFileName);
            }
        }

        return false;
    }

    /// <summary>
    /// Linear search with hasEqualIdentifier instead of reference equality, so a different instance
    /// with the same id or file name counts as contained.
    /// </summary>
    public static bool ContainsProject(this List<Project> projList, Project proj)
    {
        if (projList.isNullOrEmpty())
        {
            return false;
        }

        foreach (var project in projList)
        {
            if (project.hasEqualIdentifier(proj))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same search over the project half of each pair; the bool is ignored.
    /// </summary>
    public static bool ContainsProjectV2(this FilterableList<Pair<Project, bool>> projList, Project proj)
    {
        if (projList.isNullOrEmpty())
        {
            return false;
        }

        foreach (var project in projList)
        {
            if (project.first.hasEqualIdentifier(proj))
            {
                return true;
            }
        }

        return false;
    }

    public static bool isValidJWSlide(this Slide s)
    {
        // By operator precedence this reads as (sphere marker and markerV3 present) or no marker
        // at all; markerType must not be null.
        return s.markerType.Equals("TYPE_SPHERE") && s.markerV3 != null || s.hasNoMarker();
    }

    public static void setSphereMarkerType(this Slide s)
    {
        s.markerType = "TYPE_SPHERE";
    }

    public static void setParent(this Slide s, SlideContainer parent)
    {
        s.parent = parent;
    }

    /// <summary>
    /// Only the literal "NONE" counts here, whereas isArWithoutMarkerSlide also accepts null and
    /// "-1".
    /// </summary>
    public static bool hasNoMarker(this Slide s)
    {
        return s.markerType.Equals("NONE");
    }

    /// <summary>
    /// True when uploaded slices exist or the newest pending local photo is on disk; a null slide
    /// or one without markerV3 has none.
    /// </summary>
    public static bool hasOneOrMorePhotos(this Slide s)
    {
        if (s == null || s.markerV3 == null)
        {
            return false;
        }

        return !s.markerV3.slices.isNullOrEmpty() || s.hasOneOrMoreLocalPhotos();
    }

    /// <summary>
    /// Only the most recent pending local photo is checked: if its file is missing the result is
    /// false and the mismatch is logged, even when older local photos exist. markerV3 must not be
    /// null.
    /// </summary>
    public static bool hasOneOrMoreLocalPhotos(this Slide s)
    {
        bool hasLocalPhotos = s.markerV3.getLatestLocal360Photo() != null;
        if (hasLocalPhotos)
        {
            hasLocalPhotos &= s.markerV3.getLatestLocal360Photo().localPhotoFile.isNotNullAndExists();
            if (!hasLocalPhotos)
            {
                Log.e("slide s: " + s + ", localPhotoFile != null but can't find the file on the device!");
            }
        }

        return hasLocalPhotos;
    }

    public static bool hasLocationMarkerSlide(this Slide s)
    {
        return s.getLocationMarkerSum() > 0;
    }

    /// <summary>
    /// Counts hotspot slides carrying the "Location Marker" label. Returns -1, not 0, for a
    /// non-floorplan slide, a floorplan without hotspots or unloaded children without summaries, so
    /// a caller testing &gt; 0 treats these like 0. With loaded children each hotspot's slide is
    /// looked up in the container by id; otherwise the labels of all child summaries are counted.
    /// </summary>
    public static int getLocationMarkerSum(this Slide s)
    {
        if (s == null || !s.isFloorplanSlide() || s.floorplanDetails.hotspotsV2.isNullOrEmpty())
        {
            return -1;
        }

        int locationMarkerSum = 0;
        if (s.hasLoadedSlideNodes())
        {
            for (int i = 0; i < s.floorplanDetails.hotspotsV2.Count; i++)
            {
                var hotspot = s.floorplanDetails.hotspotsV2[i];
                // A slide not found here arrives as null, which hasLocationMarkerLabel treats as
                // having no labels.
                var loadSlideWithId = s.parent.getSlideForId(hotspot.sId);
                if (loadSlideWithId.hasLocationMarkerLabel())
                {
                    locationMarkerSum++;
                }
            }
        }
        else
        {
            if (s.slideNodesSummary.isNullOrEmpty())
            {
                return -1;
            }

            foreach (var slideSummary in s.slideNodesSummary)
            {
                if (!slideSummary.usedLabels.isNullOrEmpty() && slideSummary.usedLabels.Contains("Location Marker"))
                {
                    locationMarkerSum++;
                }
            }
        }

        return locationMarkerSum;
    }

    /// <summary>
    /// Contains compares the used labels against a new probe label named "Location Marker" through
    /// Label's Equals.
    /// </summary>
    public static bool hasLocationMarkerLabel(this Slide slide)
    {
        if (slide.isUsedLabelNullOrEmpty())
        {
            return false;
        }

        Label locationMarkerLabel = new Label("Location Marker");
        if (slide.labels.used.Contains(locationMarkerLabel))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Removes only the first used label named "Location Marker", matched by name. Does nothing for
    /// a null slide, missing labels or no such label.
    /// </summary>
    public static void removeLocationMarker(this Slide s)
    {
        if (s == null || s.labels == null || s.labels.used.isNullOrEmpty())
        {
            return;
        }

        int locationMarkerIndex = s.labels.used.FindIndex(x => x.name == "Location Marker");
        if (locationMarkerIndex < 0)
        {
            return;
        }

        s.labels.used.RemoveAt(locationMarkerIndex);
    }

    private static void removeLocationMarkerFromParentIfNeeded(SlideContainer sc)
    {
        // Returns without change for a missing container, label set, allowed-label list or slide
        // list.
        if (sc == null || sc.labels == null || sc.labels.allowedToUse.isNullOrEmpty() || sc.slides.isNullOrEmpty())
        {
            return;
        }

        bool hasAtLeastOneLocationMarker = true;
        for (int i = 0; i < sc.slides.Count; i++)
        {
            var slide = sc.slides[i];
            hasAtLeastOneLocationMarker |= slide.getLocationMarkerSum() > 0;
        }

        if (!hasAtLeastOneLocationMarker)
        {
            // Only the first allowed label with that name is removed.
            int locationMarkerIndex = sc.labels.allowedToUse.FindIndex(x => x.name == "Location Marker");
            if (locationMarkerIndex < 0)
            {
                return;
            }

            sc.labels.allowedToUse.RemoveAt(locationMarkerIndex);
        }
    }

    private static bool isUsedLabelNullOrEmpty(this Slide slide)
    {
        return slide == null || slide.labels == null || slide.labels.used.isNullOrEmpty();
    }

    /// <summary>
    /// Drops the last pending local photo, which is the newest one because addRelatedPhoto appends;
    /// markerV3 must not be null.
    /// </summary>
    public static void removeLatestLocal360Photo(this Slide s)
    {
        var local360Photos = s.markerV3.getLocal360Photos();
        if (!local360Photos.isNullOrEmpty())
        {
            local360Photos.Remove(local360Photos.Last());
        }
    }

    /// <summary>
    /// Obsolete as an error; it returns the last entry of the slide marker's pending photo list, or
    /// null.
    /// </summary>
    [Obsolete("only still in here for tests", true)]
    public static LocalMarkerV3Photo getLatestLocal360Photo(this Slide s)
    {
        var local360Photos = s.getLocal360Photos();
        if (local360Photos.isNullOrEmpty())
        {
            return null;
        }

        return local360Photos.Last();
    }

    [Obsolete("only still in here for tests", true)]
    public static List<LocalMarkerV3Photo> getLocal360Photos(this Slide s)
    {
        if (s.markerV3 == null)
        {
            return null;
        }

        return s.markerV3.local360PhotosToUpload;
    }

    /// <summary>
    /// The last entry is the newest, since addRelatedPhoto appends new photos to the end.
    /// </summary>
    public static LocalMarkerV3Photo getLatestLocal360Photo(this MarkerV3 s)
    {
        var local360Photos = s.getLocal360Photos();
        if (local360Photos.isNullOrEmpty())
        {
            return null;
        }

        return local360Photos.Last();
    }

    /// <summary>
    /// Returns the marker's own list rather than a copy, so addRelatedPhoto appends to the marker
    /// through it.
    /// </summary>
    public static List<LocalMarkerV3Photo> getLocal360Photos(this MarkerV3 m)
    {
        if (m == null)
        {
            return null;
        }

        return m.local360PhotosToUpload;
    }

    /// <summary>
    /// Obsolete as an error. True only when every source of every slice has its hashed file in
    /// parentFolder; slices without sources are logged and skipped instead of failing, and a marker
    /// without slices gives false.
    /// </summary>
    [Obsolete("will be removed", true)]
    public static bool slicesLocallyAvailable(this MarkerV3 markerV3, FileX parentFolder)
    {
        if (markerV3.slices.isNullOrEmpty())
        {
            return false;
        }

        foreach (var slp in markerV3.slices)
        {
            if (slp.sources.isNullOrEmpty())
            {
                Log.e("slice.sources does not exist");
            }
            else
            {
                for (int i = 0; i < slp.sources.Count; i++)
                {
                    if (!slp.getSliceHashedFileName(i, parentFolder).exists)
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Clears device-local references on every loaded slide: local thumbnail, pending local photos
    /// and per-slice local sources, after first moving any leftover local slice files to their
    /// hashed names. Slides inside unloaded subtrees are not reached.
    /// </summary>
    public static void resetAllLocalPathesToNull(this SlideContainer container)
    {
        HashSet<Slide> loadedSlides = container.collectAllLoadedSlidesRecursively();
        if (loadedSlides.isNullOrEmpty())
        {
            return;
        }

        foreach (var slide in loadedSlides)
        {
            slide.setLocalPathToNull();
        }
    }

    /// <summary>
    /// A slide without markerV3 returns before the thumbnail is cleared, so its localThumbnail
    /// stays.
    /// </summary>
    private static void setLocalPathToNull(this Slide slide)
    {
        if (slide.markerV3 == null)
        {
            return;
        }

        slide.localThumbnail = null;
        slide.markerV3.setLocalPathToNull();
    }

    private static void setLocalPathToNull(this MarkerV3 markerV3)
    {
        markerV3.local360PhotosToUpload = null;

        if (markerV3.slices == null)
        {
            return;
        }

        for (int i = 0; i < markerV3.slices.Count; i++)
        {
            var slp = markerV3.slices[i];
            if (!slp.localSources.isNullOrEmpty())
            {
                Log.e("This will not happen for new projects anymore because now the files are moved right away");
                // The files are renamed before localSources is cleared, because the rename reads
                // the local paths by index.
                slp.copyLocalSliceFiles();
                slp.localSources = null;
            }

            slp.setuploadedLocalSourcesToNull();
        }
    }

    /// <summary>
    /// Logs when both lists are present but differ in count, then discards uploadedLocalSources in
    /// every case.
    /// </summary>
    [Obsolete("uploadedLocalSources will not be used anymore, so always be null in the future")]
    private static void setuploadedLocalSourcesToNull(this SlicePack s)
    {
        if (!s.uploadedLocalSources.isNullOrEmpty() && s.sources.Count != s.uploadedLocalSources.Count)
        {
            Log.e("slices != uploadedLocalSources");
        }

        s.uploadedLocalSources = null;
    }

    /// <summary>
    /// Iterates over sources indexes; renameSphereSliceFileToUrlHash returns false for indexes past
    /// localSources, so extra sources are simply skipped.
    /// </summary>
    private static void copyLocalSliceFiles(this SlicePack sphereSlice)
    {
        if (sphereSlice == null || sphereSlice.localSources.isNullOrEmpty())
        {
            return;
        }

        for (var i = 0; i < sphereSlice.sources.Count; i++)
        {
            sphereSlice.renameSphereSliceFileToUrlHash(i);
        }
    }

    /// <summary>
    /// Moves localSources[i] within its folder to the name derived from the hash of sources[i],
    /// pairing the two lists by index. Example: index 2 renames the third local file to s_&lt;hash
    /// of the third source URL&gt;.jpg. Returns false for a null pack, an index past localSources
    /// or a missing file, otherwise the result of moveTo.
    /// </summary>
    public static bool renameSphereSliceFileToUrlHash(this SlicePack slicePack, int indexInBothArrays)
    {
        if (slicePack == null)
        {
            return false;
        }

        if (indexInBothArrays >= slicePack.localSources.Count)
        {
            return false;
        }

        FileX sliceFileToRename = slicePack.localSources[indexInBothArrays];
        if (sliceFileToRename.isNotNullAndExists())
        {
            return sliceFileToRename.moveTo(slicePack.getSliceHashedFileName(indexInBothArrays, sliceFileToRename.parentDir), false);
        }

        return false;
    }

    /// <summary>
    /// Turns the slide into a fresh floorplan sheet: new id, current timestamp, empty child list,
    /// empty Floorplan and an unconfigured livestream. markerType "-1" is one of the values
    /// isArWithoutMarkerSlide reads as no marker. A null or empty name becomes "Master Sheet".
    /// Returns the same instance for chaining.
    /// </summary>
    public static Slide setDefaultFloorplanSlideAttributes(this Slide self, string sheetName = null)
    {
        self.sId = Slide.generateNewSlideId();
        self.setTimeStamp(ServerDate.getLocalDateTime());
        self.slideNodesV2 = new List<Slide>();
        self.slideDescription = String.Empty;
        self.slideType = "floorplan";
        self.markerType = "-1";
        self.slideName = sheetName.isNullOrEmpty() ? "Master Sheet" : sheetName;
        self.floorplanDetails = new Floorplan();
        self.livestream = new LiveStream();
        self.livestream.isConfigured = false;
        return self;
    }

    /// <summary>
    /// Makes the slide a fresh 360 slide: type "ar" with a sphere marker, which is exactly what
    /// is360Slide checks, zero cinematic duration and an unconfigured livestream. Name and markerV3
    /// are left unchanged.
    /// </summary>
    public static Slide setDefault360SlideAttributes(this Slide self)
    {
        self.sId = Slide.generateNewSlideId();
        self.setTimeStamp(ServerDate.getLocalDateTime());
        self.slideNodesV2 = new List<Slide>();
        self.slideDescription = String.Empty;
        self.slideType = "ar";
        self.markerType = "TYPE_SPHERE";
        self.cinematicDuration = 0L;
        self.livestream = new LiveStream();
        self.livestream.isConfigured = false;
        return self;
    }

    /// <summary>
    /// Sliced sphere marker stored on the server, with a new rotation whose order is XYZ and whose
    /// components keep their defaults.
    /// </summary>
    public static void setDefaultMarkerV3Attributes(this MarkerV3 markerV3)
    {
        markerV3.type = "TYPE_SLICED_SPHERE_V3";
        markerV3.onServer = true;
        markerV3.rotation = new MarkerRotation();
        markerV3.rotation.order = "XYZ";
    }

    /// <summary>
    /// Same defaults as setDefaultMarkerV3Attributes except that the marker type is the sliced
    /// cube.
    /// </summary>
    public static void setDefaultMarkerV3CubeMapAttributes(this MarkerV3 markerV3)
    {
        markerV3.type = "TYPE_SLICED_CUBE";
        markerV3.onServer = true;
        markerV3.rotation = new MarkerRotation();
        markerV3.rotation.order = "XYZ";
    }

    /// <summary>
    /// Attaches a 360 photo to the slide as a pending local photo. Data from earlier uploads is
    /// reset first: thumbnail URLs, marker name, thumbnail and slices. Then the marker rotation is
    /// taken from the photo's XMP pose, the photo is appended and the marker is named after the
    /// file. GPS data is recorded only while Unity's location service is running and GPS is active.
    /// </summary>
    public static void addRelatedPhoto(this Slide wp, FileX photoFile)
    {
        LocalMarkerV3Photo local360Photo = wp.setupLocalPhotoForWP(photoFile);

        if (wp.markerV3 == null)
        {
            wp.markerV3 = new MarkerV3();
        }

        if (wp.markerV3.local360PhotosToUpload == null)
        {
            wp.markerV3.local360PhotosToUpload = new List<LocalMarkerV3Photo>();
        }

        // The duplicate check runs only in the editor and only logs; the photo is added again
        // regardless.
        if (SystemHelper.isRunningInUnityEditor())
        {
            var currentRelatedPhotos = wp.markerV3.getLocal360Photos();
            foreach (var relatedPhoto in currentRelatedPhotos)
            {
                if (relatedPhoto.localPhotoFile.Equals(photoFile))
                {
                    Log.e("Photo " + photoFile + " already in related photos, logic is executed multiple times");
                }
            }
        }

        // The reset comes before the append, so the new photo replaces earlier uploaded data;
        // resetUploadedInformation clears the name, which is set again from the photo file below.
        wp.resetUrls();
        wp.markerV3.resetUploadedInformation();
        wp.markerV3.setUnityRotation(CoordSysConvMath.fromXmpToUnityRotQuad(local360Photo.getRawXmpRotation()));
        wp.markerV3.getLocal360Photos().Add(local360Photo);
        wp.markerV3.name = local360Photo.localPhotoFile.getFileName();
        if (Input.location.status == LocationServiceStatus.Running)
        {
            wp.setGPSData(Input.location.lastData);
        }
    }

    /// <summary>
    /// Slices become an empty list, not null.
    /// </summary>
    private static void resetUploadedInformation(this MarkerV3 markerV3)
    {
        markerV3.name = null;
        markerV3.thumbnail = null;
        markerV3.slices = new List<SlicePack>();
    }

    private static LocalMarkerV3Photo setupLocalPhotoForWP(this Slide s, FileX photoFile)
    {
        var photo = new LocalMarkerV3Photo(photoFile);
        return photo;
    }

    private static void resetUrls(this Slide slide)
    {
        slide.thumbnailUrl = null;
        slide.localThumbnail = null;
    }

    /// <summary>
    /// Stores only x, y and z of the web-space quaternion; w is dropped, and getUnityRotation
    /// rebuilds a rotation from those three with 0 in the fourth slot.
    /// </summary>
    internal static void setUnityRotation(this MarkerV3 markerV3, Quaternion unityFromXMP)
    {
        if (markerV3.rotation == null)
        {
            markerV3.rotation = new MarkerRotation();
        }

        var rotationToWeb = CoordSysConvMath.fromUnityToWebQuat(unityFromXMP);
        markerV3.rotation.x = rotationToWeb.x;
        markerV3.rotation.y = rotationToWeb.y;
        markerV3.rotation.z = rotationToWeb.z;
    }

    /// <summary>
    /// A missing marker or rotation gives Quaternion.identity.
    /// </summary>
    internal static Quaternion getUnityRotation(this MarkerV3 m)
    {
        if (m == null || m.rotation == null)
        {
            return Quaternion.identity;
        }

        var rotationForConv = new Float4(m.rotation.x, m.rotation.y, m.rotation.z, 0);
        return CoordSysConvMath.fromWebToUnityQuat2(rotationForConv);
    }

    public static Quaternion GetUnityRotation(this Node self)
    {
        return CoordSysConvMath.fromWebToUnityQuat3(self.rotation);
    }

    public static void setUnityRotation(this Node self, Quaternion rotation)
    {
        self.rotation = CoordSysConvMath.fromUnityToWebQuat3(rotation);
    }

    public static Vector3 GetUnityPosition(this Node self)
    {
        return CoordSysConvMath.fromWebToUnityPos(self.position);
    }

    public static void SetUnityPosition(this Node self, Vector3 pos)
    {
        self.position = CoordSysConvMath.fromUnityToWebPos(pos);
    }

    /// <summary>
    /// x is stored negated and w set to 0 when converting to the stored scale.
    /// </summary>
    public static void setUnityScale(this Node self, Vector3 scale)
    {
        self.scale = new Float4(-1f * scale.x, scale.y, scale.z, 0);
    }

    /// <summary>
    /// Reads the EXIF GPS image direction from the file and returns it as a float; any exception
    /// while reading is logged and gives 0.
    /// </summary>
    private static float getCompassNorthValueFromExif(FileX image)
    {
        try
        {
            ExifReader reader = new ExifReader(image.getFullPath());
            double imgDirection;
            reader.GetTagValue<double>(ExifTags.GPSImgDirection,
                out imgDirection);
            reader.Dispose();
            float value = Convert.ToSingle(imgDirection);
            return value;
        }
        catch (Exception e)
        {
            Log.e(e);
            return 0;
        }
    }

    /// <summary>
    /// Replaces gpsData with a new object built from the Unity location sample, but only while
    /// GpsLocationListener reports GPS as active; otherwise the slide's earlier gpsData stays.
    /// </summary>
    private static void setGPSData(this Slide slide, LocationInfo locInfo)
    {
        if (GpsLocationListener.isGpsActive())
        {
            slide.gpsData = new GPSData();
            slide.gpsData.GPSLatitude = locInfo.latitude;
            slide.gpsData.GPSLongitude = locInfo.longitude;
            slide.gpsData.GPSAccuracy = locInfo.horizontalAccuracy;
            slide.gpsData.GPSAltitude = locInfo.altitude;
            slide.gpsData.GPSAltitudeAccuracy = locInfo.verticalAccuracy;
        }
    }


    /// <summary>
    /// Extracts a number for key from one line of XMP text. The element form key&gt;value&lt;/key
    /// is tried first and the attribute form key=value/&gt; only when that has no match; only the
    /// first match is used. Example: GPano:PoseHeadingDegrees="87.5"/&gt; leaves "87.5" once the
    /// quotes are filtered out, giving 87.5. Without any match the default "0" parses to 0, and a
    /// parse failure is logged and also gives 0.
    /// </summary>
    public static float GetValueFromXMP(string text, string key)
    {
        var pattern = string.Format("{0}>(.+?)</{1}", key, key);
        var res = Regex.Matches(text, pattern);
        string valueInTag = "0";
        if (res.Count > 0)
        {
            foreach (Match match in res)
            {
                valueInTag = match.Value;
                valueInTag = valueInTag.Replace(String.Format("{0}>", key), string.Empty);
                valueInTag = valueInTag.Replace(String.Format("</{0}", key), string.Empty);
                break;
            }
        }
        else
        {
            pattern = string.Format("{0}=(.+?)/>", key);
            res = Regex.Matches(text, pattern);
            if (res.Count > 0)
            {
                foreach (Match match in res)
                {
                    valueInTag = match.Value;
                    valueInTag = valueInTag.Replace(String.Format("{0}=", key), string.Empty);
                    valueInTag = valueInTag.Replace("/>", string.Empty);
                    break;
                }
            }
        }

        // Keeps only characters that can occur in a number, which strips quotes, spaces and
        // leftover markup before parsing.
        valueInTag = new string(valueInTag.ToArray().Where(c => Char.IsDigit(c)
                                                                || c == '.'
                                                                || c == 'E'
                                                                || c == 'e'
                                                                || c == '-'
                                                                || c == '+'
                                                                || c == ','
                                                                || c == '.').ToArray());
        float value = 0;
        try
        {
            // The invariant culture keeps '.' as the decimal separator whatever the device locale
            // is.
            value = float.Parse(valueInTag, CultureInfo.InvariantCulture);
        }
        catch (Exception e)
        {
            Log.e(e);
        }

        return value;
    }

    /// <summary>
    /// Scans the image file line by line as text for GPano pose tags, putting heading in y, pitch
    /// in x and roll in z, and stops at the closing xmpmeta marker without reading the rest of the
    /// file. Tags not found stay 0, and a missing file gives Vector3.zero. With useRad the degree
    /// values are multiplied by pi/180, so a heading of 90 becomes about 1.5708.
    /// </summary>
    public static Vector3 getHeadPitchRollFromXMP(this FileX imageFile, bool useRad = true)
    {
        if (!imageFile.isNotNullAndExists())
        {
            Log.e("Could not find imageFile=" + imageFile);
            return Vector3.zero;
        }

        Vector3 headPitchRoll;
        headPitchRoll = new Vector3();

        // The XMP packet is stored as plain text inside the image file, so reading the binary file
        // as text lines can still find its tags.
        using (StreamReader sr = new StreamReader(imageFile.path))
        {
            while (!sr.EndOfStream)
            {
                string text = sr.ReadLine();

                if (text.Contains("GPano:PoseHeadingDegrees"))
                {
                    headPitchRoll.y = GetValueFromXMP(text, "GPano:PoseHeadingDegrees");
                }

                if (text.Contains("GPano:PosePitchDegrees"))
                {
                    headPitchRoll.x = GetValueFromXMP(text, "GPano:PosePitchDegrees");
                }

                if (text.Contains("GPano:PoseRollDegrees"))
                {
                    headPitchRoll.z = GetValueFromXMP(text, "GPano:PoseRollDegrees");
                }

                if (text.Contains("/x:xmpmeta"))
                {
                    break;
                }
            }
        }

        if (useRad)
        {
            headPitchRoll = headPitchRoll * 0.017453292f;
        }

        return headPitchRoll;
    }

    /// <summary>
    /// Replaces the pending photo list by reference and creates markerV3 if needed; unlike
    /// addRelatedPhoto it resets no uploaded data and sets no rotation.
    /// </summary>
    [Obsolete("use slide.addRelatedPhoto(..) instead")]
    public static void setLocalPhotosForMarkerV3(this Slide s, List<LocalMarkerV3Photo> local360Photos)
    {
        if (s.markerV3 == null)
        {
            s.markerV3 = new MarkerV3();
        }

        s.markerV3.local360PhotosToUpload = local360Photos;
    }

    /// <summary>
    /// Folder name is SphereV3_ plus the marker name, cut before the first space or slash when the
    /// name contains a slash. Example: "abc/def" gives SphereV3_abc, while "abc def" without a
    /// slash stays whole; a null name gives just SphereV3_.
    /// </summary>
    public static FileX getDownloadFolderForSlices(this MarkerV3 markerV3, FileX parentFolder)
    {
        string dirName = markerV3.name;
        if (markerV3.name != null && markerV3.name.Contains("/"))
        {
            dirName = markerV3.name.Split(' ', '/')[0];
        }

        return parentFolder.getChild("SphereV3_" + dirName, false);
    }

    /// <summary>
    /// Names slice i s_&lt;hash of its source URL&gt;.jpg in parentFolder, so the same URL always
    /// maps to the same local file name. Returns null when the pack has no sources; i must be a
    /// valid sources index.
    /// </summary>
    public static FileX getSliceHashedFileName(this SlicePack self, int i, FileX parentFolder)
    {
        if (self.sources.isNullOrEmpty())
        {
            Log.e("self.sources.isNullOrEmpty");
            return null;
        }

        string s = "s_" + getHash(self.sources[i]) + ".jpg";
        return parentFolder.getChild(s, false);
    }

    private static string getHash(string urlForSlice)
    {
        return urlForSlice.aEx_GetSHA1Hash();
    }

    /// <summary>
    /// Reads the image path from the container's legacy floorplan; null when the container has
    /// none, for example after convertToMultiSheetsModel moved the floorplan to a floorplan slide.
    /// </summary>
    public static FileX getPathToFloorplanImg(this SlideContainer s)
    {
        if (s.floorplan == null)
        {
            return null;
        }

        return s.floorplan.localPathToFloorplanImg;
    }

    /// <summary>
    /// Refuses to replace a path that exists on disk with one that does not and only logs; every
    /// other change, including one missing path replaced by another, is applied. A missing
    /// floorplan is created first.
    /// </summary>
    [Obsolete(
        "this should only be used by serialization logic (should only be called if an old datamodel is loaded)")]
    public static void setPathToFloorplanImg(this SlideContainer s, FileX localPathToFloorplanImg)
    {
        if (s.floorplan == null)
        {
            s.floorplan = new Floorplan();
        }

        if (s.floorplan.localPathToFloorplanImg.isNotNullAndExists() && !localPathToFloorplanImg.isNotNullAndExists())
        {
            Log.e("setPathToFloorplanImg tried to change a valid path to an invalid one");
        }
        else
        {
            s.floorplan.localPathToFloorplanImg = localPathToFloorplanImg;
        }
    }

    /// <summary>
    /// Replaces the list reference only; the parent references of old and new slides are not
    /// touched.
    /// </summary>
    public static void setSlides(this SlideContainer slideContainer, List<Slide> newSlides)
    {
        var oldSlides = slideContainer.slides;
        slideContainer.slides = newSlides;
    }

    public static void setSlideContainerFileName(this SlideContainer self, String containerFileName)
    {
        self.containerFileName = containerFileName;
    }

    public static string getModifiedAtDate(this Project self)
    {
        return HoloModelExtensions.toReadableDateTimeString(self.modifiedAt);
    }

    public static string getCreatedAtDate(this Project self)
    {
        return HoloModelExtensions.toReadableDateTimeString(self.createdAt);
    }

    /// <summary>
    /// Converts to local time here; toReadableDateTimeString calls ToLocalTime again, which leaves
    /// a value already of Local kind unchanged.
    /// </summary>
    private static DateTime toDateTime(long unixTimeStamp)
    {
        DateTime dateTime = new DateTime().NewDateTimeFromUnixTimestamp(unixTimeStamp).ToLocalTime();
        return dateTime;
    }

    /// <summary>
    /// Formats as abbreviated month name, two-digit day, four-digit year and 24-hour time; no
    /// culture is passed, so month names follow the current culture.
    /// </summary>
    public static string toReadableDateTimeString(this long unixTimeStamp)
    {
        var dateTime = toDateTime(unixTimeStamp);
        var dateTimeLocal = dateTime.ToLocalTime();
        return dateTimeLocal.ToString("MMM dd, yyyy HH:mm");
    }

    public static void setContainerCreationDate(this SlideContainer self, DateTime creationDate)
    {
        self.containerCreationDate = creationDate.toUnixTimestamp();
    }

    /// <summary>
    /// Only server-known projects can be blocked: a project with a valid id but no fileUrl counts
    /// as blocked, while a project without a valid id never does.
    /// </summary>
    public static bool isContentBlockedByBackend(this Project self)
    {
        if (!self.hasValidId())
        {
            return false;
        }

        return self.fileUrl.isNullOrEmpty();
    }

    /// <summary>
    /// True only for a projectType of exactly "COLLAB", case-sensitive; a null or empty type gives
    /// false.
    /// </summary>
    public static bool isCollabProject(this Project p)
    {
        return !p.projectType.isNullOrEmpty() && p.projectType.Equals("COLLAB");
    }

    /// <summary>
    /// Checks run in order. A purely local project, with no creator and no valid id, is readable by
    /// anyone, even when nobody is logged in; past that a logged-in user is required. The creator
    /// may read a project that has no valid id yet. All other cases depend on currentUserRights:
    /// its userId, if set, must equal the user's, and its permissions must contain "read", "*" or
    /// "admin".
    /// </summary>
    public static bool hasReadPermission(this Project proj)
    {
        if (proj.creatorId.isNullOrEmpty() && !proj.hasValidId())
        {
            return true;
        }

        HoloUser holoUser = UserManager.Instance.loggedInUser;
        if (holoUser == null)
        {
            return false;
        }

        if (!proj.creatorId.isNullOrEmpty() && proj.creatorId == holoUser.userId && !proj.hasValidId())
        {
            return true;
        }

        bool hasUserRights = true;
        if (!proj.getCurrentUserRightUserId().isNullOrEmpty())
        {
            hasUserRights &= holoUser.userId == proj.getCurrentUserRightUserId();
        }

        return hasUserRights && proj.currentUserRights != null && !proj.currentUserRights.permissions.isNullOrEmpty()
                             && (proj.currentUserRights.permissions.Contains("read") ||
                                 proj.currentUserRights.permissions.Contains("*") ||
                                 proj.currentUserRights.permissions.Contains("admin"));
    }

    /// <summary>
    /// Empty ids are returned as null, so callers need only one emptiness check.
    /// </summary>
    private static string getCurrentUserRightUserId(this Project proj)
    {
        if (proj.currentUserRights == null || proj.currentUserRights.userId.isNullOrEmpty())
        {
            return null;
        }

        return proj.currentUserRights.userId;
    }

    /// <summary>
    /// Without a user and with a creator set, editing is refused. Past that check, non-collab
    /// projects are editable, even with no user logged in. Collab projects need a user who either
    /// has "admin" among currentUserRights permissions or is the creator.
    /// </summary>
    public static bool isCurrentUserAllowedToEditProperties(this Project proj, HoloUser u = null)
    {
        if (u == null)
        {
            u = UserManager.Instance.loggedInUser;
        }

        if (u == null)
        {
            if (!proj.creatorId.isNullOrEmpty())
            {
                return false;
            }
        }

        if (proj.isCollabProject())
        {
            if (u == null)
            {
                return false;
            }
            else
            {
                if (proj.currentUserRights != null && !proj.currentUserRights.permissions.isNullOrEmpty() &&
                    proj.currentUserRights.permissions.Contains("admin"))
                {
                    return true;
                }
                else
                {
                    return proj.creatorId == u.userId;
                }
            }
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// With no permission entries, a project without creator counts as owned by anyone and
    /// otherwise only by its creator. With permission entries present, only the creator, matched by
    /// userId, owns it; a null user owns nothing then.
    /// </summary>
    public static bool isOwnerOf(this HoloUser user, Project proj)
    {
        bool isOwner = proj.creatorId.isNullOrEmpty() ||
                       (user != null && proj.creatorId == user.userId);
        bool b = false;
        if (proj.currentUserRights == null || proj.currentUserRights.permissions.isNullOrEmpty())
        {
            b = proj.creatorId.isNullOrEmpty() ||
                (user != null && proj.creatorId == user.userId);
        }
        else
        {
            b = (user != null && proj.creatorId == user.userId);
        }

        return b;
    }

    /// <summary>
    /// Mirrors hasReadPermission with write rights. A local project without creator or id is
    /// writable by anyone, and the creator may always write, here also for projects with a valid
    /// id. Everyone else needs currentUserRights granting "write", "*" or "admin" to them. An
    /// explicitly passed user is checked instead of the logged-in one.
    /// </summary>
    public static bool hasWritePermission(this Project proj, HoloUser user = null)
    {
        if (proj.creatorId.isNullOrEmpty() && !proj.hasValidId())
        {
            return true;
        }

        if (user == null)
        {
            user = UserManager.Instance.loggedInUser;
        }

        if (user == null)
        {
            return false;
        }

        if (!proj.creatorId.isNullOrEmpty() && proj.creatorId == user.userId)
        {
            return true;
        }

        return proj.hasWritePermissionForUser(user);
    }

    /// <summary>
    /// If the rights carry a userId it must match the given user; rights without a userId apply to
    /// whoever asks.
    /// </summary>
    private static bool hasWritePermissionForUser(this Project proj, HoloUser user)
    {
        bool hasUserRights = true;
        if (!proj.getCurrentUserRightUserId().isNullOrEmpty())
        {
            hasUserRights &= user.userId == proj.getCurrentUserRightUserId();
        }

        return hasUserRights && proj.currentUserRights != null && !proj.currentUserRights.permissions.isNullOrEmpty()
                             && (proj.currentUserRights.permissions.Contains("write") ||
                                 proj.currentUserRights.permissions.Contains("*") ||
                                 proj.currentUserRights.permissions.Contains("admin"));
    }

    /// <summary>
    /// A project needs payment when it is unlisted or private, has more than one floorplan sheet,
    /// or contains any loaded time-travel child; later checks are skipped once one holds. An
    /// exception during the slide checks is logged, and the result gathered so far is returned.
    /// Example: a public project with two floorplan sheets is paid; a public one with one sheet and
    /// no time-travel steps is not.
    /// </summary>
    public static bool calcIfProjectsNeedToBePaidProject(this Project self, SlideContainer sc)
    {
        bool isPaidProject = self.accessLevel == "unlisted" ||
                             self.accessLevel == "private";

        try
        {
            if (!isPaidProject)
            {
                // getFloorplanSlides filters top-level slides by type only, without requiring
                // floorplan details.
                var floorplanSlides = sc.getFloorplanSlides();
                if (!floorplanSlides.isNullOrEmpty())
                {
                    isPaidProject |= floorplanSlides.Count > 1;
                }
            }

            if (!isPaidProject)
            {
                // Only loaded slides are examined, so time-travel children inside unloaded
                // subtrees are not counted.
                var slides = sc.collectAllLoadedSlidesRecursively().Filter(slide => slide.isTimetravelChild());
                var countTimetravelChildren = slides.Count();
                bool hasTimetravelToGoBack = countTimetravelChildren > 0;
                isPaidProject |= hasTimetravelToGoBack;
            }
        }
        catch (Exception e)
        {
            Log.e(e);
        }

        return isPaidProject;
    }

    public static bool isUnlistedProject(this Project self)
    {
        return self.accessLevel == "unlisted";
    }

    public static bool isPublicProject(this Project self)
    {
        return self.accessLevel == "public";
    }

    /// <summary>
    /// Brings a freshly loaded container up to the current data model. A null slide list becomes
    /// empty first, then the old single-floorplan model is converted and the slide-container fix
    /// passes run on the result. The project-level URL fix and fixBaseJsons come last, and their
    /// exceptions are logged without affecting the result. Returns true when the conversion or any
    /// fix pass changed something.
    /// </summary>
    public static bool updateToLatestDatamodel(this SlideContainer slideContainer,
        Project holo)
    {
        if (slideContainer == null)
        {
            Log.e("updateToLatestDatamodel: passed slideContainer was null for project: " + holo);
            return false;
        }

        if (slideContainer.slides == null)
        {
            Log.e("initialize slides, because it's null");
            slideContainer.slides = new List<Slide>();
        }

        bool fixRequired = slideContainer.convertToMultiSheetsModel(holo.name);
        // |= on bools always evaluates the right side, so the fix passes run even when the
        // conversion already reported a change.
        fixRequired |= slideContainer.updateSCToLatestDatamodel();

        try
        {
            FixBrokenUrls.fixBrokenUrls(holo);
            slideContainer.fixBaseJsons(holo);
        }
        catch (Exception e)
        {
            Log.e(e);
        }

        return fixRequired;
    }

    public static bool updateSCToLatestDatamodel(this SlideContainer slideContainer)
    {
        if (slideContainer == null)
        {
            Log.e("updateToLatestDatamodel: passed slideContainer was null");
            return false;
        }

        if (slideContainer.slides.isNullOrEmpty())
        {
            Log.e("updateToLatestDatamodel: slideContainer.slides.isNullOrEmpty");
        }

        return HoloModelExtensions.fixSlideContainerIfNeeded(slideContainer);
    }

    /// <summary>
    /// Runs the fix passes in a fixed order and ORs together whether any of them changed something;
    /// the time-travel nested-children search contributes no result. An exception in one pass stops
    /// the remaining passes, is logged, and what was fixed up to then is returned.
    /// </summary>
    private static bool fixSlideContainerIfNeeded(SlideContainer slideContainer)
    {
        bool somethingFixed = false;
        try
        {
            somethingFixed |= FixNullEntriesInLists.fixNullSlides(slideContainer);

            if (FixBrokenUrls.fixBrokenUrls(slideContainer))
            {
                Log.e("done fixing broken urls");
                somethingFixed = true;
            }

            var fixedMissingFields = FixSlideContainerExtensions.fixMissingFieldsInSlideContainer(slideContainer);
            somethingFixed |= fixedMissingFields;

            fixedMissingFields |= FixEmtpySlides.fixEmptySlides(slideContainer);
            somethingFixed |= fixedMissingFields;

            SearchForTimetravelNestedChildrenBug.searchForTimetravelNestedChildrenBug(slideContainer);

            fixedMissingFields = FixFloorplanLocalFileNames.fixFloorplanLocalFileNames(slideContainer);

            somethingFixed |= fixedMissingFields;

            fixedMissingFields = FixNonExistingLocalFileNames.fixNonExistingLocalFileNames(slideContainer);
            somethingFixed |= fixedMissingFields;

            fixedMissingFields = FixNodes.fixNodes(slideContainer);
            somethingFixed |= fixedMissingFields;

            fixedMissingFields = FixMarkerSelectionCanceledSlides.fixMarkerSelectionCanceled(slideContainer);
            somethingFixed |= fixedMissingFields;
        }
        catch (Exception e)
        {
            Log.e(e);
        }

        return somethingFixed;
    }

    /// <summary>
    /// Converts the old model, in which the container itself held one floorplan, into a floorplan
    /// slide. A container without a floorplan is left alone and gives false. Otherwise settings get
    /// a format version if missing, a new floorplan sheet named after the project is appended,
    /// takes over the floorplan and receives the slides its hotspots reference. True on success,
    /// which also clears the container's floorplan, so a second run does nothing.
    /// </summary>
    private static bool convertToMultiSheetsModel(this SlideContainer slideContainer, String sheetName)
    {
        if (slideContainer == null)
        {
            Log.e("Passed SlideContainer was null");
            return false;
        }

        if (slideContainer.floorplan == null)
        {
            return false;
        }

        if (slideContainer.settings == null)
        {
            slideContainer.settings = new Settings();
        }

        if (slideContainer.settings.projectFormatVersion.isNullOrEmpty())
        {
            slideContainer.settings.projectFormatVersion = Settings.getLatestProjVersion();
        }

        // add floorplan slide to slideContainer so that later floorplan related information can be added to the floorplan slide
        Slide floorplanSlide = new Slide(slideContainer);
        floorplanSlide.setDefaultFloorplanSlideAttributes(sheetName);
        slideContainer.addSlide(floorplanSlide);

        if (slideContainer.moveFloorplanComponentsToFloorplanSlide(floorplanSlide))
        {
            return true;
        }
        else
        {
            Log.e("Failed to change old slide to a floorplanSlide");
        }

        return false;
    }

    /// <summary>
    /// Inserts slideToAdd before the first slide whose value in order is greater than its own,
    /// keeping the list in order-map order. A new slide missing from order counts as last, its
    /// index taken as the current count, and existing slides missing from order count as -1, so
    /// nothing is ever inserted before them. Example: order {1:0, 2:1, 3:2} and list [1,3] put
    /// slide 2 at index 1, giving [1,2,3]. Without order or without a larger entry the slide is
    /// appended.
    /// </summary>
    public static Slide addSlide(this SlideContainer slideContainer, Slide slideToAdd,
        System.Collections.Generic.Dictionary<long, int> order)
    {
        if (slideContainer.slides.isNullOrEmpty())
        {
            slideContainer.slides = new List<Slide>();
        }

        int foundIndex = -1;

        if (order != null)
        {
            var newIndexOfSlide = order.getValue(slideToAdd.sId, slideContainer.slides.Count);
            foundIndex = slideContainer.slides.FindIndex(x => newIndexOfSlide < order.getValue(x.sId, -1));
        }

        if (foundIndex < 0)
        {
            slideContainer.slides.Add(slideToAdd);
        }
        else
        {
            slideContainer.slides.Insert(foundIndex, slideToAdd);
        }

        return slideToAdd;
    }


    /// <summary>
    /// Same ordering rule for the mergeable container, except that the slide list is not created
    /// when missing.
    /// </summary>
    public static SlideMergeable addSlide(this SlideContainerMergeable slideContainer, SlideMergeable slideToAdd,
        System.Collections.Generic.Dictionary<long, int> order)
    {
        int foundIndex = -1;

        if (order != null)
        {
            var newIndexOfSlide = order.getValue(slideToAdd.sId, slideContainer.slides.Count);
            foundIndex = slideContainer.slides.FindIndex(x => newIndexOfSlide < order.getValue(x.sId, -1));
        }

        if (foundIndex < 0)
        {
            slideContainer.slides.Add(slideToAdd);
        }
        else
        {
            slideContainer.slides.Insert(foundIndex, slideToAdd);
        }

        return slideToAdd;
    }

    /// <summary>
    /// Appends without ordering; an empty list is replaced by a new one first.
    /// </summary>
    public static Slide addSlide(this SlideContainer slideContainer, Slide slideToAdd)
    {
        if (slideContainer.slides.isNullOrEmpty())
        {
            slideContainer.slides = new List<Slide>();
        }

        slideContainer.slides.Add(slideToAdd);

        return slideToAdd;
    }
    
    /// <summary>
    /// Clears the stored parent link, since the slide now lives at the top level. While a merge is
    /// in progress, which MergeManager.SlideContainerOrder being set indicates, the insert index is
    /// found among the container's nodes sorted by that order, using the same greater-than rule as
    /// the ordered overloads, and the slide is inserted at that index in the container's slides.
    /// Otherwise it is appended.
    /// </summary>
    public static SlideMergeable addSlide(this SlideContainerMergeable slideContainer, SlideMergeable slideToAdd)
    {
        slideToAdd.parentSlide = null;

        if (MergeManager.SlideContainerOrder != null) // only if a merge is in progress
        {
            var currentSorted = slideContainer.getNodes().sortByIndexMap(MergeManager.SlideContainerOrder);
            var indexToInsertAt = currentSorted.FindIndex(x =>
                MergeManager.SlideContainerOrder.getValue(x.sId, -1) >
                MergeManager.SlideContainerOrder.getValue(slideToAdd.sId, MergeManager.SlideContainerOrder.Count));

            if (indexToInsertAt < 0)
            {
                slideContainer.slides.Add(slideToAdd);
            }
            else
            {
                slideContainer.slides.Insert(indexToInsertAt, slideToAdd);
            }
        }
        else
        {
            slideContainer.slides.Add(slideToAdd);
        }

        return slideToAdd;
    }

    /// <summary>
    /// Same ordered insertion into this slide's children. Example: children [a,c] with order {a:0,
    /// b:1, c:2} receive b between them.
    /// </summary>
    public static Slide addSlide(this Slide parentSlide, Slide slideToAdd,
        System.Collections.Generic.Dictionary<long, int> order)
    {
        if (parentSlide.slideNodesV2.isNullOrEmpty())
        {
            parentSlide.slideNodesV2 = new List<Slide>();
        }

        int foundIndex = -1;

        if (order != null)
        {
            var newIndexOfSlide = order.getValue(slideToAdd.sId, parentSlide.slideNodesV2.Count);
            foundIndex = parentSlide.slideNodesV2.FindIndex(x => newIndexOfSlide < order.getValue(x.sId, -1));
        }

        if (foundIndex < 0)
        {
            parentSlide.slideNodesV2.Add(slideToAdd);
        }
        else
        {
            parentSlide.slideNodesV2.Insert(foundIndex, slideToAdd);
        }

        return slideToAdd;
    }
    
    /// <summary>
    /// Mergeable child variant: the index is found within the children sorted by order, and a new
    /// slide missing from order counts as last.
    /// </summary>
    public static SlideMergeable addSlide(this SlideMergeable parentSlide, SlideMergeable slideToAdd,
        System.Collections.Generic.Dictionary<long, int> order)
    {
        int foundIndex = -1;

        if (order != null)
        {
            var sortedChildren = parentSlide.getChildren().sortByIndexMap(order);
            foundIndex = sortedChildren.FindIndex(x => order.getValue(x.sId, -1) > order.getValue(slideToAdd.sId, order.Count));
        }

        if (foundIndex < 0)
        {
            parentSlide.slideNodes.Add(slideToAdd);
        }
        else
        {
            parentSlide.slideNodes.Insert(foundIndex, slideToAdd);
        }

        return slideToAdd;
    }

    /// <summary>
    /// Appends a child without ordering; an empty child list is replaced by a new one first.
    /// </summary>
    public static Slide addSlide(this Slide parentSlide, Slide slideToAdd)
    {
        if (parentSlide.slideNodesV2.isNullOrEmpty())
        {
            parentSlide.slideNodesV2 = new List<Slide>();
        }

        parentSlide.slideNodesV2.Add(slideToAdd);

        return slideToAdd;
    }

    /// <summary>
    /// slideType "ar" covers both AR and 360 slides; the marker type tells them apart (see
    /// is360Slide).
    /// </summary>
    private static bool isSlideType3D(this Slide self)
    {
        return self.slideType.Equals("ar");
    }
    
    private static bool isSlideType3D(this SlideMergeable self)
    {
        return self.slideType.Equals("ar");
    }

    /// <summary>
    /// Names what a child of this slide is called: floorplan sheets hold scenes, 360 slides hold
    /// time-travel steps, anything else holds none.
    /// </summary>
    public static string childTypeOfSlide(this Slide self)
    {
        if (self.isFloorplanSlide())
        {
            return "Scene";
        }

        if (self.is360Slide())
        {
            return "TimeTravel step";
        }

        return "None";
    }
    
    public static string childTypeOfSlide(this SlideMergeable self)
    {
        if (self.isFloorplanSlide())
        {
            return "Scene";
        }

        if (self.is360Slide())
        {
            return "TimeTravel step";
        }

        return "None";
    }


    /// <summary>
    /// A slide typed "floorplan" without floorplanDetails is logged and treated as no floorplan, so
    /// callers can use floorplanDetails after a true result. Calling Equals on the literal keeps a
    /// null slideType safe.
    /// </summary>
    public static bool isFloorplanSlide(this Slide self)
    {
        if (self == null)
        {
            return false;
        }

        var isFloorplanSlide = "floorplan".Equals(self.slideType);
        if (isFloorplanSlide && self.floorplanDetails == null)
        {
            Log.e("floorplanDetails missing");
            return false;
        }

        return isFloorplanSlide;
    }
    
    /// <summary>
    /// Unlike the Slide version, slideType is dereferenced directly and must not be null.
    /// </summary>
    public static bool isFloorplanSlide(this SlideMergeable self)
    {
        if (self == null)
        {
            return false;
        }

        var isFloorplanSlide = self.slideType.Equals("floorplan");
        if (isFloorplanSlide && self.floorplanDetails == null)
        {
            Log.e("floorplanDetails missing");
            return false;
        }

        return isFloorplanSlide;
    }

    /// <summary>
    /// A 360 slide that has child nodes heads a time-travel series.
    /// </summary>
    public static bool isTimetravelParent(this Slide self)
    {
        return self != null && self.is360Slide() && self.hasSlideNodes();
    }

    /// <summary>
    /// A 360 slide whose parent slide is also 360 is a time-travel step. Top-level slides and
    /// slides directly under a floorplan are not, since is360Slide is false for a null or floorplan
    /// parent.
    /// </summary>
    public static bool isTimetravelChild(this Slide self)
    {
        return self != null && self.is360Slide() && getParentSlide(self).is360Slide();
    }
    
    public static bool isTimetravelChild(this SlideMergeable self)
    {
        return self != null && self.is360Slide() && getParentSlide(self).is360Slide();
    }

    /// <summary>
    /// Type "ar" with a sphere or cube marker; slideType and markerType must not be null here.
    /// </summary>
    internal static bool is360Slide(this Slide self)
    {
        return self != null && self.isSlideType3D() &&
               (self.markerType.Equals("TYPE_SPHERE") || self.markerType.Equals("TYPE_CUBE"));
    }
    
    internal static bool is360Slide(this SlideMergeable self)
    {
        return self != null && self.isSlideType3D() &&
               (self.markerType.Equals("TYPE_SPHERE") || self.markerType.Equals("TYPE_CUBE"));
    }

    /// <summary>
    /// Any "ar" slide that is not 360, so one with a 2D or 3D marker or none at all.
    /// </summary>
    internal static bool isArSlide(this Slide self)
    {
        return self != null && self.isSlideType3D() && !self.is360Slide();
    }

    /// <summary>
    /// Accepts a null markerType as well as "NONE" and "-1".
    /// </summary>
    internal static bool isArWithoutMarkerSlide(this Slide self)
    {
        return self != null && self.isSlideType3D() &&
               (self.markerType == null || self.markerType.Equals("NONE") ||
                self.markerType.Equals("-1"));
    }

    internal static bool isArWithMarkerSlide(this Slide self)
    {
        return self != null && self.isSlideType3D() &&
               (self.markerType.Equals("TYPE_2D") || self.markerType.Equals("TYPE_3D"));
    }
    
    internal static bool isArWithMarkerSlide(this SlideMergeable self)
    {
        return self != null && self.isSlideType3D() &&
               (self.markerType.Equals("TYPE_2D") || self.markerType.Equals("TYPE_3D"));
    }

    /// <summary>
    /// Moves the slide referenced by each hotspot under the floorplan slide, in hotspot order; ids
    /// without a slide are skipped. Returns true unless the container has no slides.
    /// </summary>
    private static bool moveHotspotSlidesToFloorplanSlide(this SlideContainer slideContainer, Slide floorplanSlide)
    {
        if (slideContainer.slides.isNullOrEmpty())
        {
            return false;
        }

        for (int i = 0; i < floorplanSlide.floorplanDetails.hotspotsV2.Count; i++)
        {
            var hotspot = floorplanSlide.floorplanDetails.hotspotsV2[i];
            slideContainer.moveSlideOnFloorplanToFloorplanSlide(floorplanSlide, hotspot.sId);
        }

        return true;
    }

    /// <summary>
    /// Hands the container's floorplan object to the floorplan slide by reference, derives the
    /// slide thumbnail, moves the hotspot slides and only then clears the container's floorplan.
    /// Throws when the container has no floorplan.
    /// </summary>
    private static bool moveFloorplanComponentsToFloorplanSlide(this SlideContainer slideContainer,
        Slide floorplanSlide)
    {
        if (slideContainer.floorplan == null)
        {
            throw new Exception("cant execute moveFloorplanComponentsToFloorplanSlide for project without floorplan");
        }

        floorplanSlide.floorplanDetails = slideContainer.floorplan;

        HoloModelExtensions.fixFloorplanSlideThumbnail(floorplanSlide);

        if (slideContainer.floorplan.hotspotsV2.isNullOrEmpty() ||
            slideContainer.moveHotspotSlidesToFloorplanSlide(floorplanSlide))
        {
            slideContainer.floorplan = null;
            return true;
        }
        else
        {
            Log.e("Failed moving floor plan components to a floorplanSlide obj");
        }

        return false;
    }

    /// <summary>
    /// Uses the floorplan image URL as the thumbnail only when no thumbnail URL is set yet. Returns
    /// true whenever it gets past the guards, even if the floorplan has no URL to copy.
    /// </summary>
    private static bool fixFloorplanSlideThumbnail(Slide floorplanSlide)
    {
        if (!floorplanSlide.thumbnailUrl.isNullOrEmpty())
        {
            return false;
        }

        if (floorplanSlide.floorplanDetails == null)
        {
            return false;
        }

        if (!floorplanSlide.floorplanDetails.url.isNullOrEmpty())
        {
            floorplanSlide.thumbnailUrl = floorplanSlide.floorplanDetails.url;
        }

        return true;
    }

    /// <summary>
    /// Removal from the top-level list comes before adding under the floorplan, so the slide never
    /// sits in both places.
    /// </summary>
    private static void moveSlideOnFloorplanToFloorplanSlide(this SlideContainer slideContainer, Slide floorplanSlide,
        long hotspotId)
    {
        Slide foundLocationMarker = slideContainer.getSlideForId(hotspotId);
        if (foundLocationMarker != null)
        {
            slideContainer.slides.Remove(foundLocationMarker);
            floorplanSlide.addSlide(foundLocationMarker);
        }
    }

    /// <summary>
    /// Top-level slides typed "floorplan", matched without the floorplanDetails check of
    /// isFloorplanSlide; null when the container has no slides.
    /// </summary>
    public static List<Slide> getFloorplanSlides(this SlideContainer slideContainer)
    {
        if (slideContainer.slides.isNullOrEmpty())
        {
            return null;
        }

        System.Collections.Generic.IEnumerable<Slide> onlyFloorplanSlides = slideContainer.slides.Filter(s =>
            s.slideType.Equals("floorplan"));
        if (onlyFloorplanSlides != null)
        {
            return onlyFloorplanSlides.ToList();
        }

        return null;
    }

    /// <summary>
    /// Accepts the latest format version plus 2.3 and 2.4, which are also logged because json
    /// parsing should already have converted them. Null settings, a missing version or any other
    /// version are rejected.
    /// </summary>
    public static bool isParsableProjectVersion(this Settings s)
    {
        if (s == null)
        {
            Log.e("isParsableProjectVersion: passed settings object was null!");
            return false;
        }

        var latestProjVersion = Settings.getLatestProjVersion();
        if (s.projectFormatVersion.isNullOrEmpty())
        {
            Log.e("isParsableProjectVersion: projectFormatVersion missing");
            return false;
        }

        if ("2.3".Equals(s.projectFormatVersion))
        {
            Log.e("The loaded project still had version " + s.projectFormatVersion +
                  " even though it should have been converted to the latest version (" + latestProjVersion +
                  ") during json parsing!");
            return true;
        }

        if ("2.4".Equals(s.projectFormatVersion))
        {
            Log.e("The loaded project still had version " + s.projectFormatVersion +
                  " even though it should have been converted to the latest version (" + latestProjVersion +
                  ") during json parsing!");
            return true;
        }

        if (latestProjVersion.Equals(s.projectFormatVersion)
           )
        {
            return true;
        }

        Log.e("Project version cant be processed: " + s.projectFormatVersion);
        return false;
    }

    /// <summary>
    /// Collects every top-level slide and every descendant reachable through loaded child lists
    /// into a set; an empty container gives an empty set, never null.
    /// </summary>
    public static HashSet<Slide> collectAllLoadedSlidesRecursively(this SlideContainer slideContainer)
    {
        var loadedSlides = new HashSet<Slide>();
        if (slideContainer.slides.isNullOrEmpty())
        {
            return loadedSlides;
        }

        foreach (var slide in slideContainer.slides)
        {
            slide.collectAllLoadedChildren(loadedSlides);
        }

        return loadedSlides;
    }

    /// <summary>
    /// True only for a node whose markupData exists and is flagged as markup; null gives false.
    /// </summary>
    public static bool isMarkupObj(this Node self)
    {
        if (self == null)
        {
            return false;
        }

        return self.markupData != null && self.markupData.isMarkup;
    }

    /// <summary>
    /// Adds this slide and its loaded descendants depth-first to targetList and returns that same
    /// set; a null set is logged and gives null without adding anything.
    /// </summary>
    public static HashSet<Slide> collectAllLoadedChildren(this Slide self, HashSet<Slide> targetList)
    {
        if (targetList == null)
        {
            Log.e("Slide was null");
            return null;
        }

        if (!targetList.Contains(self)) 
        {
            targetList.Add(self);
        }                

        if (self.hasLoadedSlideNodes())
        {
            foreach (var slide in self.slideNodesV2)
            {
                slide.collectAllLoadedChildren(targetList);
            }
        }

        return targetList;
    }

    /// <summary>
    /// For each top-level slide whose children are not loaded, registers the project's slide-node
    /// loader if none is registered yet; failures of that registration are ignored. It then
    /// collects, per direct child, that child or its newest time-travel step.
    /// </summary>
    private static HashSet<Slide> collectLatestSlideLeaves(this SlideContainer slideContainer, Project project)
    {
        var flatSlideSet = new HashSet<Slide>();

        foreach (var slide in slideContainer.slides)
        {
            if (!slide.hasLoadedSlideNodes() && project.slideNodesLoaderProvider == null)
            {
                try
                {
                    project.registerSlideNodesLoaderProvider(slideContainer);
                }
                catch
                {
                }
            }

            var tmpChild = slide.slideNodesV2;
            slide.searchForLatestTTSlide(flatSlideSet);
        }

        return flatSlideSet;
    }

    /// <summary>
    /// Adds each direct child that has no children itself, and for each other child the newest of
    /// the child and its own direct children. Example: a floorplan with scene A without steps and
    /// scene B at 7 with steps at 5 and 9 adds A and the step at 9.
    /// </summary>
    private static void searchForLatestTTSlide(this Slide fpSlide, HashSet<Slide> targetList)
    {
        if (fpSlide == null || fpSlide.slideNodesV2.isNullOrEmpty())
        {
            return;
        }

        foreach (var currentSlide in fpSlide.slideNodesV2)
        {
            if (currentSlide.slideNodesV2.isNullOrEmpty())
            {
                targetList.Add(currentSlide);
            }
            else
            {
                targetList.Add(currentSlide.getLatestSlideByTimestamp());
            }
        }
    }

    /// <summary>
    /// The newest leaf of every scene plus all top-level floorplan sheets, so older time-travel
    /// steps are left out. Null when the container has no slides.
    /// </summary>
    public static HashSet<Slide> getSlidesNeededToWorkOffline(this SlideContainer self, Project project)
    {
        if (self.slides.isNullOrEmpty())
        {
            Log.e("slideContainer slides is null/empty found at getSlidesNeededToWorkOffline()");
            return null;
        }

        var allSlidesNeeded = self.collectLatestSlideLeaves(project);
        foreach (var slide in self.slides)
        {
            // also preload all floorplan scenes 
            if (slide.isFloorplanSlide())
            {
                allSlidesNeeded.Add(slide);
            }
        }

        return allSlidesNeeded;
    }

    /// <summary>
    /// Walks each needed slide and gathers the local files that exist: floorplan images and, for
    /// every marker slice, the hashed slice files or their local originals. A slice with fewer
    /// found files than sources is logged, but its found files are still added. Returns an empty
    /// set, never null, when nothing is needed.
    /// </summary>
    public static HashSet<FileX> getAllFilesNeededToWorkOffline(this SlideContainer slideContainer, FileX projectFolder,
        Project project)
    {
        var allFilesNeeded = new HashSet<FileX>();

        var slidesNeededToWorkOffline = slideContainer.getSlidesNeededToWorkOffline(project);
        if (slidesNeededToWorkOffline == null)
        {
            return allFilesNeeded;
        }

        slidesNeededToWorkOffline.ForEach(slide =>
        {
            VisitorSlideContainerWalker.visit(slide, elem =>
            {
                Floorplan fp = elem as Floorplan;

                if (fp != null)
                {
                    if (fp.localPathToFloorplanImg.isNotNullAndExists())
                    {
                        allFilesNeeded.Add(fp.localPathToFloorplanImg);
                    }

                    // The visitor returns false for a floorplan element and true for every other
                    // element.
                    return false;
                }

                MarkerV3 markerV3 = elem as MarkerV3;

                if (markerV3 != null)
                {
                    if (!markerV3.slices.isNullOrEmpty())
                    {
                        markerV3.slices.ForEach(slice =>
                        {
                            if (!slice.sources.isNullOrEmpty())
                            {
                                HashSet<FileX> fs =
                                    slice.getAssetsLocalPath(markerV3.getDownloadFolderForSlices(projectFolder));
                                if (slice.sources.Count != fs.Count)
                                {
                                    Log.e("marker has no local assets: " + markerV3.name);
                                }

                                allFilesNeeded.AddRange(fs);
                            }
                        });
                    }
                }

                return true;
            });
        });


        return allFilesNeeded;
    }

    /// <summary>
    /// Obsolete as an error; validateAllSlidesToWorkOfflineV2 checks each needed slide's floorplan
    /// image, marker slices and top-level nodes directly instead of through the walker.
    /// </summary>
    [Obsolete("use V2 instead", true)]
    public static bool validateAllSlidesToWorkOffline(this SlideContainer sc, Project project,
        FileX projectFolder)
    {
        bool valid = true;

        var slidesNeededToWorkOffline = sc.getSlidesNeededToWorkOffline(project);

        if (slidesNeededToWorkOffline.isNullOrEmpty())
        {
            return valid;
        }

        slidesNeededToWorkOffline.ForEach(slide =>
        {
            VisitorSlideContainerWalker.visit(slide, elem =>
            {
                Floorplan fp = slide.floorplanDetails;

                if (fp != null)
                {
                    valid &= fp.getFloorplanToShow(projectFolder).isNotNullAndExists();
                    return false;
                }

                MarkerV3 markerV3 = slide.markerV3;
                if (markerV3 != null)
                {
                    valid &= markerV3.validateMarkerV3(projectFolder, slide);
                    return false;
                }

                Node n = elem as Node;
                if (n != null)
                {
                    valid = validateNode(projectFolder, slide, n);
                }

                return true;
            });
        });

        return valid;
    }

    /// <summary>
    /// Checks that the files a node depends on exist in the project folder. A 3D object with a file
    /// URL needs &lt;modelGUID&gt;.zip, an external 2D image the file named by the hash of its URL,
    /// and an uploaded 2D image a file named by its modelGUID. attachFile and addSound commands
    /// also need their command file; other kinds of node only have their command checked.
    /// </summary>
    private static bool validateNode(FileX projectFolder, Slide slide, Node n)
    {
        bool valid = true;
        if (n.is3dObject() && !n.fileUrl.isNullOrEmpty())
        {
            FileX nodeFile = projectFolder.getChild(n.modelGUID + ".zip", true);
            valid &= nodeFile.isNotNullAndExists();
            bool exists = nodeFile.isNotNullAndExists();
            if (!exists)
            {
                Log.e("node: " + n.displayName + "," + nodeFile + ", in slide: " + slide + " doesn't exist!");
            }
            else
            {
                valid &= exists;
            }
        }
        else if (n.is2dImage())
        {
            // ExternalImage
            if (!n.fileUrl.isNullOrEmpty())
            {
                FileX nodeFile = projectFolder.getChild(n.fileUrl.aEx_GetSHA1Hash(), true);
                bool exists = nodeFile.isNotNullAndExists();
                if (!exists)
                {
                    Log.e("node: " + n.displayName + "," + nodeFile + ", in slide: " + slide + " doesn't exist!");
                }

                valid &= exists;
            }
            // uploaded Image
            else
            {
                FileX nodeFile = projectFolder.getChild(n.modelGUID, true);
                bool exists = nodeFile.isNotNullAndExists();
                if (!exists)
                {
                    Log.e("node: " + n.displayName + "," + nodeFile + ", in slide: " + slide + " doesn't exist!");
                }
                valid &= projectFolder.getChild(n.modelGUID, true).isNotNullAndExists();
            }
        }

        if (n.command != null && n.command.value != null)
        {
            if (n.command.name.Equals("attachFile") || n.command.name.Equals("addSound"))
            {
                if (!n.command.value.fileName.isNullOrEmpty())
                {
                    valid &= projectFolder.getChild(n.command.value.fileName, true).isNotNullAndExists();
                }
                else
                {
                    // Without a stored file name, the name comes from this callback; it affects
                    // the result only if the callback runs before this method returns.
                    n.command.getFileNameForCommandFile(filename =>
                    {
                        if (!filename.isNullOrEmpty())
                        {
                            valid &= projectFolder.getChild(filename, true).isNotNullAndExists();
                        }
                    });
                }
            }
        }
        return valid;
    }

    /// <summary>
    /// A marker is valid when every slice with sources has a local file for each source; slices
    /// without sources are ignored, and a marker without slices is valid.
    /// </summary>
    private static bool validateMarkerV3(this MarkerV3 markerV3, FileX projectFolder, Slide slide)
    {
        bool valid = true;
        if (!markerV3.slices.isNullOrEmpty())
        {
            markerV3.slices.ForEach(slice =>
            {
                if (!slice.sources.isNullOrEmpty())
                {
                    valid &= slice.validateSlicePack(projectFolder, slide);
                }
            });
        }

        return valid;
    }

    /// <summary>
    /// ANDs together, for every needed slide, its floorplan image, its marker slices and each of
    /// its top-level nodes; nested nodes are not checked. Returns true when nothing is needed.
    /// </summary>
    public static bool validateAllSlidesToWorkOfflineV2(this SlideContainer sc, Project project,
        FileX projectFolder)
    {
        bool valid = true;

        var slidesNeededToWorkOffline = sc.getSlidesNeededToWorkOffline(project);

        if (slidesNeededToWorkOffline.isNullOrEmpty())
        {
            return valid;
        }

        slidesNeededToWorkOffline.ForEach(slide =>
        {
            if (slide.floorplanDetails != null)
            {
                valid &= slide.floorplanDetails.getFloorplanToShow(projectFolder).isNotNullAndExists();
            }

            if (slide.markerV3 != null)
            {
                valid &= slide.markerV3.validateMarkerV3(projectFolder, slide);
            }

            if (!slide.nodes.isNullOrEmpty())
            {
                slide.nodes.ForEach(node =>
                {
                    valid &= validateNode(projectFolder, slide, node);
                });
            }
        });

        return valid;
    }

    /// <summary>
    /// Valid when the number of local files found equals the number of sources; a pack without
    /// sources is valid.
    /// </summary>
    private static bool validateSlicePack(this SlicePack slice, FileX projectFolder, Slide slide)
    {
        bool valid = true;
        if (!slice.sources.isNullOrEmpty())
        {
            HashSet<FileX> localPaths =
                slice.getAssetsLocalPath(slide.markerV3.getDownloadFolderForSlices(projectFolder));
            valid = slice.sources.Count == localPaths.Count;
        }

        return valid;
    }

    /// <summary>
    /// For each source index prefers the hashed download file and falls back to the local original
    /// at the same index; indexes with neither are left out, so the set's size tells how many
    /// sources are available locally.
    /// </summary>
    private static HashSet<FileX> getAssetsLocalPath(this SlicePack self, FileX parentFolder)
    {
        var localAssets = new HashSet<FileX>();
        if (self == null)
        {
            Log.e("can't getAssetsLocalPath, because slicePack is null!");
        }

        for (int i = 0; i < self.sources.Count; i++)
        {
            var sourceVisualization = self.getSliceHashedFileName(i, parentFolder);
            if (sourceVisualization.isNotNullAndExists())
            {
                localAssets.Add(sourceVisualization);
            }
            else if (!self.localSources.isNullOrEmpty() && self.localSources[i].isNotNullAndExists())
            {
                localAssets.Add(self.localSources[i]);
            }
        }

        if (localAssets.Contains(null))
        {
            Log.e("getAssetsLocalPath contains null!");
        }

        return localAssets;
    }

    /// <summary>
    /// Returns a new list of every node the walker reaches that matches the predicate, in walk
    /// order. Because matches are only collected here, callers can change the tree afterwards, as
    /// removeSlideFromHolo does.
    /// </summary>
    public static List<Node> getAllNodesWithPredicate(this SlideContainer slideContainer, Predicate<Node> predicate)
    {
        List<Node> nodesFound = new List<Node>();
        VisitorSlideContainerWalker.visit(slideContainer, elem =>
        {
            Node node = elem as Node;
            if (node != null && predicate.Invoke(node))
            {
                nodesFound.Add(node);
            }

            return true;
        }, true);

        return nodesFound;
    }

    /// <summary>
    /// Same collection for the mergeable model, over NodeMergeable elements.
    /// </summary>
    public static List<NodeMergeable> getAllNodesWithPredicate(this SlideContainerMergeable slideContainer, Predicate<NodeMergeable> predicate)
    {
        List<NodeMergeable> nodesFound = new List<NodeMergeable>();
        VisitorSlideContainerWalker.visit(slideContainer, elem =>
        {
            NodeMergeable node = elem as NodeMergeable;
            if (node != null && predicate.Invoke(node))
            {
                nodesFound.Add(node);
            }

            return true;
        });

        return nodesFound;
    }

    /// <summary>
    /// Fields run from two-digit year down to second, so default names sort in creation order
    /// within a century.
    /// </summary>
    public static string getProjectDefaultName(this DateTime dateTimeNow)
    {
        return "Project-" + dateTimeNow.ToString("yy-MM-dd-HH-mm-ss");
    }
}
