/*
 * Imports floorplan sheets from Dropbox into a project. The screen first asks the user to get
 * online, offering a Wi-Fi settings button when there is no Wi-Fi, and polls for a connection
 * until one is found. Once online, it authorizes Dropbox through a browser callback if needed,
 * lists the root folder and opens a file picker. Selected files with a supported extension are
 * downloaded into a temp cache, unless they are already there, and then converted. With several
 * files, each converted file either creates the project or adds a sheet, and after the last queued
 * task the floorplan editor opens on the first floorplan slide.
 */
using ZentaFen;
using System;
using System.Collections.Generic;
using System.Linq;

using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using JalmeRia;

using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;

using UcDropbox;
using UcGoogleAnalytics;
using UnityEngine;
using UnityEngine.Events;

namespace GalroLia.UI
{
    public class DropboxJWUI : UiScreen
    {
        Project project;
        /// <summary>
        /// May start out null. The first converted file in a multi-file import then fills it,
        /// together with project, through TourManager.newProject.
        /// </summary>
        SlideContainer slideContainer;
        bool allowMultiSelect;

        string iconFilePath;
        string iconFolderPath;
        string iconfolderUpPath;

        const float horLayout = 0.1f;

        /// <summary>
        /// Shared progress key, so the download progress and the final 100 percent update refer to
        /// the same progress entry.
        /// </summary>
        static string downloadTaskName = "dropboxDownload";
        static string downloadingText = "Downloading..";

        public DropboxJWUI(Project project, SlideContainer slideContainer, bool allowMultiSelect, string iconfolderUpPath,
                                            string iconFolderPath, string iconFilePath)
        {
            this.project = project;
            this.slideContainer = slideContainer;
            this.allowMultiSelect = allowMultiSelect;
            this.iconfolderUpPath = iconfolderUpPath;
            this.iconFolderPath = iconFolderPath;
            this.iconFilePath = iconFilePath;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, UnityEngine.GameObject target)
        {
            GameObject defaultVContainer = f.newDefaultVerticalContainer(target);
            
            GameObject actionbar = defaultVContainer.aEx_addChild(f.newActionbar(ui, "Choose A Sheet", TextAnchor.MiddleLeft));
            
            defaultVContainer.aEx_addChild(f.newPlaceholder(0.2f));
            
            GameObject horizontalParent = defaultVContainer.aEx_addChild(f.newHorizontalPanel());
            horizontalParent.aEx_addChild(f.newPlaceholder(horLayout));
            horizontalParent.aEx_addChild(f.newTextCaption("To gain access to your DropBox please connect your smartphone to the internet.", 20, TextAnchor.MiddleCenter));
            horizontalParent.aEx_addChild(f.newPlaceholder(horLayout));
            
            GameObject horizontalParent2 = defaultVContainer.aEx_addChild(f.newHorizontalPanel());
            horizontalParent2.aEx_addChild(f.newPlaceholder(horLayout));
            horizontalParent2.aEx_addChild(f.newTextCaption("You will then automatically be redirected to your DropBox.", 20, TextAnchor.MiddleCenter));
            horizontalParent2.aEx_addChild(f.newPlaceholder(horLayout));

            defaultVContainer.aEx_addChild(f.newPlaceholder(0.2f));
            
            GameObject horizontalPanel = defaultVContainer.aEx_addChild(f.newHorizontalPanel());

            // Adds the Wi-Fi settings button only when the Wi-Fi check reports no connection
            // within its 1.5 second timeout. This runs alongside the polling loop started below.
            InternetConnectionHelper.hasInternetViaWifi((inetViaWifi) =>
            {
                if (!inetViaWifi)
                {
                    addWifiSettingsButton(f, horizontalPanel);
                }
            }, 1.5f);

            defaultVContainer.aEx_addChild(f.newPlaceholder(0.5f));

            checkInternetConnection(ui, f);
        }

        static void addWifiSettingsButton(SimpleUiFactory f, GameObject horizontalPanel)
        {
            if (ShareHelper.isOpenWifiSettingsSupported())
            {
                horizontalPanel.aEx_addChild(f.newPlaceholder(horLayout));
                horizontalPanel.aEx_addChild(f.newButton("OPEN WIFI SETTINGS", 1, f.usedColors.colorAccent, (a) =>
                {
                    AnalyticsHelper.TrackScreenEvent("DropboxUI", "openWifiSettings");
                    ShareHelper.openWifiSettings();
                }));

                horizontalPanel.aEx_addChild(f.newPlaceholder(horLayout));
            }
        }

        /// <summary>
        /// Each attempt waits 0.5 seconds and then checks the connection with a 1.5 second timeout.
        /// On failure it calls itself again, so polling repeats until a connection is found, and
        /// linkDropbox then runs once.
        /// </summary>
        void checkInternetConnection(SimpleUiScreen ui, SimpleUiFactory f)
        {
            // delay a bit, to avoid repeating too often
            MainThread.getInstance().execAfterXSec(0.5f, () =>
            {
               InternetConnectionHelper.hasInternet((inetViaWifi) =>
                {
                    if (inetViaWifi)
                    {
                        linkDropbox(ui, f);
                    }
                    else
                    {
                        checkInternetConnection(ui, f);
                    }
                }, 1.5f);
            });
        }

        void linkDropbox(SimpleUiScreen ui, SimpleUiFactory f)
        {
            // A missing email address also forces the login path, even when the client reports
            // being authorized.
            if (!DropBoxClientV2.getInstance().IsAuthorized || DropBoxClientV2.getEmailAddr() == null)
            {
                IntentFilter.instance();
                // The listener is registered before Authorize starts the browser flow, so the
                // returning callback intent has a handler. On success, the handler's listeners are
                // removed and its GameObject destroyed, and then the root folder (null path) is
                // listed.
                EventBus.AddEventListener<string>(LoginCallbackIntentHandler.instance(true), "OnIntentFilter", (intent) =>
                {
                    // Resolve the intent
                    DropBoxClientV2.handleBrowserCallbackResponseIntent(intent, ()=> 
                    {
                        //success callback
                        EventBus.RemoveAllEventListeners(LoginCallbackIntentHandler.instance(true));
                        LoginCallbackIntentHandler.instance(true).aEx_destroyGameObject(true);

                        DropBoxClientV2.GetFolderList(null, contents =>
                        {
                            ui.saveAndCloseScreen();
                            // The picker is limited to the floorplan types and routes its
                            // selection to onItemsSelected. The false argument keeps the old
                            // screen in history.
                            ui.show(new DropboxCRUDListV2(null, contents, allowMultiSelect, iconfolderUpPath, iconFolderPath, iconFilePath, onItemsSelected, 
                                JWConstants.jobWalkFloorplanValidType, "Supported image file: .jpeg, .jpg, .pdf"),false);
                        });

                    }, err =>
                    {
                        Log.e("error handling intent for dropbox is caused by " + err);
                    });
                });

                DropBoxClientV2.getInstance().Authorize();
            }
            else
            {
                DropBoxClientV2.GetFolderList(null, contents =>
                {
                    ui.saveAndCloseScreen();
                    ui.show(new DropboxCRUDListV2(null, contents, allowMultiSelect, iconfolderUpPath, iconFolderPath, iconFilePath, onItemsSelected,
                        JWConstants.jobWalkFloorplanValidType, "Supported image file: .jpeg, .jpg, .pdf"),false);
                });
            }
        }

        /// <summary>
        /// Returns false for a null selection. A single item is downloaded if needed, converted,
        /// and then the progress is set to complete. That path does not call addNewSheetOrProject.
        /// Two or more items go through downloadEachItemV2, as does an empty selection, which
        /// returns false there.
        /// </summary>
        bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<DropboxListItemV2, bool>> dropboxItemsSelected)
        {
            if (dropboxItemsSelected == null)
            {
                return false;
            }

            // avoid multiple enumeration
            var itemList = dropboxItemsSelected.ToList();

            if (itemList.Count == 1) // special settings - special observer for single file selection
            {
                // get existing file and switch screens if already downloaded

                var targetFile = LoadProjectExtension.getTempFileCacheFolder()
                                     .getChild(System.IO.Path.GetFileName(itemList.First().first.metaData.path_lower), true);

                // An unsupported extension returns false without downloading anything.
                if (JWConstants.jobWalkFloorplanValidType.ContainsUsingToLower(targetFile.extension))
                {
                    TaskQueueV3<bool> conversionQueue = new TaskQueueV3<bool>(1);
                    var taskName = "pdfConverter";
                    if (!targetFile.exists)
                    {
                        downloadFileFromDropBoxV2(ui, itemList.First().first.metaData, targetFile, project, slideContainer, (downloadedPath) =>
                        {
                            RedirectHelper.ConvertDownloadedFile(ui, conversionQueue, new FileX(downloadedPath), project, slideContainer, true, (convertedFile) => 
                            {
                                ProgressScreen.showProgress(downloadTaskName, 100, true, downloadingText, 30000);
                            });
                        });
                    }
                    else
                    {
                        // which means its already available
                        ProgressScreen.showProgress(taskName, 0, true, "Please wait...", 30000);
                        RedirectHelper.ConvertDownloadedFile(ui, conversionQueue, targetFile, project, slideContainer, true, (convertedFile) => 
                        {
                            ProgressScreen.showProgress(taskName, 100, true, "Please wait...", 30000);
                        });
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                SimpleUiFactory f = Singleton.instance<SimpleUiFactory>();
                return downloadEachItemV2(ui, f, itemList);
            }
        }

        /// <summary>
        /// Files with an unsupported extension are skipped silently. Files already in the cache are
        /// converted right away, while missing ones are queued as download tasks. The completion
        /// handler is attached after all tasks are added, and the method returns true for any
        /// non-empty list.
        /// </summary>
        bool downloadEachItemV2(SimpleUiScreen ui, SimpleUiFactory f, List<Pair<DropboxListItemV2, bool>> itemList)
        {
            if (itemList.isNullOrEmpty())
            {
                return false;
            }

            TaskQueueV3<bool> conversionQueue = new TaskQueueV3<bool>(1);

            itemList.ForEach(item =>
            {
                var path = item.first.metaData.path_lower;

                var targetFile = LoadProjectExtension.getTempFileCacheFolder().getChild(System.IO.Path.GetFileName(path), true);
               
                if (JWConstants.jobWalkFloorplanValidType.ContainsUsingToLower(targetFile.extension))
                {
                    if (!targetFile.exists)
                    {
                        // The task hands the download to the main thread and then sleeps in 10 ms
                        // steps until the success callback sets downloaded. The task therefore
                        // finishes only after its file has been downloaded and handed to
                        // conversion.
                        conversionQueue.addTask(() =>
                        {
                            bool downloaded = false;

                            // the download is a coroutine, which only the main thread may start
                            MainThread.InvokeAsync(() => downloadFileFromDropBoxV2(ui, item.first.metaData, targetFile, project, slideContainer, (downloadedFile) =>
                            {
                                downloaded = true;
                                FileX df = new FileX(downloadedFile);
                                convertFileIfNeeded(ui, conversionQueue, df);
                            }));

                            // busy waiting means blocking the download task
                            while (!downloaded)
                            {
                                System.Threading.Thread.Sleep(10);
                            }
                            return true;
                        }, null);
                    }
                    else
                    {
                        convertFileIfNeeded(ui, conversionQueue, targetFile);
                    }
                }
            });

            // Shows completion, puts the floorplan manager into edit mode, and opens the editor
            // HUD on the first floorplan slide of slideContainer, which may have been created by
            // addNewSheetOrProject during this import.
            conversionQueue.OnFinishedLastTask = () =>
            {
                ProgressScreen.showProgress(downloadTaskName, 100, true, downloadingText, 30000);
                FloorplanManagerV2.instance().setMode(FloorplanManagerV2.Mode.edit, 0);
                ui.show(new VelvatroFloorplanHudV3(project, slideContainer, slideContainer.getFloorplanSlides().First()), removeOldScreenFromHistory: false);
            };
            return true;
        }

        void convertFileIfNeeded(SimpleUiScreen ui, TaskQueueV3<bool> conversionQueue, FileX targetFile)
        {
            RedirectHelper.ConvertDownloadedFile(ui, conversionQueue, targetFile, project, slideContainer, false, (convertedFile) =>
            {
                addNewSheetOrProject(convertedFile);
            });
        }

        /// <summary>
        /// Uses slideContainer being null to tell a new project from an existing one. Because
        /// newProject fills the fields through out parameters, later files are added as extra
        /// sheets. For example, with three files and no container, the first converted file creates
        /// the project and the next two become sheets, each named after its file.
        /// </summary>
        void addNewSheetOrProject(FileX convertedFile)
        {
            if (slideContainer == null)
            {
                ZentaFen.TourManager.newProject(convertedFile, out project, out slideContainer, floorplanName: convertedFile.getFileName());
            }
            else
            {
                ZentaFen.TourManager.addAdditionalSheet(convertedFile, project, slideContainer, floorplanName: convertedFile.getFileName());
            }
        }

        static void newWarningDialog(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            target.aEx_addChild(f.newWarningText("Supported image file: .jpeg, .jpg, .pdf"));
        }

        /// <summary>
        /// Resets the shared progress to 0 before the request starts. Only the success callback
        /// passes the path on, while the error callback sets progress to 100 and logs the path.
        /// </summary>
        static void downloadFileFromDropBoxV2(SimpleUiScreen ui, Boxit2.Responses.Metadata pickedFile, FileX targetFile, Project project, SlideContainer slideContainer, Action<string> downloadedFilePath)
        {
            ProgressScreen.showProgress(downloadTaskName, 0, true, downloadingText, 30000);
            DropBoxClientV2.downloadFile(pickedFile, targetFile.getFullPath(), (requestID, path) =>
            {
                downloadedFilePath(path);
            }, (requestID, progress) =>
            {
                ProgressScreen.showProgress(downloadTaskName, 80 * (int)progress, true, downloadingText, 30000);
            }, (requestID, path) =>
            {
                ProgressScreen.showProgress(downloadTaskName, 100, true, downloadingText, 30000);
                Log.e("Error downloading data " + path);
            });
        }
    }
}
