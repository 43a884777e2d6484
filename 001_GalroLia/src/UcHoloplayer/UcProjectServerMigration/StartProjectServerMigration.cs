/*
 * Screen that loads one project into a local folder and republishes it through
 * ProjectServerMigrationHelperEU. A project comes either by id from the admin REST API (IMPORT
 * PROJECT) or from a chosen JSON or zipped JSON file (Load json). Both paths set slideContainer
 * and targetFolder and then reveal the export button. Export asks the user to log in, builds a new
 * Project around the loaded container, replaces its assets through the upload queues and finally
 * uploads the project. The fields carry state between these button callbacks, so export depends on
 * an earlier import or load.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using RenraVo.SimpleUi.UI.ListUi;
using UnityEngine.Events;
using static RenraVo.SimpleUi.Util.GameObjectExtensions;
using UcHoloplayer.Util;
using System.Linq;

namespace UcHoloplayer.UcProjectServerMigration {
    class StartProjectServerMigration : UiScreen {
        long projectId;
        SlideContainer slideContainer;
        FileX slideJson;
        FileX targetFolder;
        FileX rootFolder;
        /// <summary>
        /// rootFolder is where the file browser starts; createUi swaps in Application.dataPath when
        /// it does not exist.
        /// </summary>
        public StartProjectServerMigration(string rootFolder) {
            this.rootFolder = new FileX(rootFolder, true);
        }
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, UnityEngine.GameObject target) {
            var container = f.newDefaultVerticalContainer(target, -1);
            container.aEx_addChild(f.newActionbar(ui, "Project Importer US => EU"), false);
            var input = container.aEx_addChild(f.newVerticalPanel(3), false);
            input.aEx_addChild(f.newInputFieldV2("Project id: ", 1, "", onSaveCallback: value => {
                // Text that does not parse as a long sets projectId to -1; the callback returns
                // true either way.
                if (!long.TryParse(value, out projectId)) {
                    Log.e("failed parsing input!");
                    projectId = -1;
                }
                return true;
            }, contentType: UnityEngine.UI.InputField.ContentType.IntegerNumber), false);

            string loginUrl = "https://app.eu-projects.example/user-module/#login";
            var startExportingButton = input.aEx_addChild(f.newButton("Start Exporting Project", command: go => {
                UserManager.Instance.generateLoginUi(ui, user => {
                    // Export proceeds only when login yields a user; a null user does nothing.
                    if (user != null) {
                        var project = new Project();
                        project.accessLevel = "unlisted";
                        // The id "-1" is replaced by the server's id in uploadProjectToEUServer
                        // once the upload succeeds.
                        project.id = "-1";
                        project._projectPathV2 = targetFolder;
                        project._jwSlideContainer = slideContainer;
                        project.name = "Bluuuuuub";
                        project.sqrftUse =1;
                        project.address = "Sample Builders Inc";
                        // updateJson and updateStatus run only after the asset queues finish, so
                        // they see the rewritten URLs, and they run before the project is zipped
                        // and uploaded.
                        ProjectServerMigrationHelperEU.downloadAndReplaceAssetsUsingQueue(slideContainer, targetFolder, () => {
                            project.updateJson();
                            project._jwSlideContainer.updateStatus(project);
                            ProjectServerMigrationHelperEU.uploadProjectToEUServer(project, targetFolder);
                        });
                    }
                }, loginUrl);
            }), false);
            // Hidden until an import or a Load json has set slideContainer and targetFolder.
            startExportingButton.aEx_SetActive(false);
            // saves the id field but keeps this screen (closing it destroyed the export button shown after the import)
            input.aEx_addChild(f.newButton("IMPORT PROJECT", command: _ => {
                ui.saveScreen();
                // Example: id 4711 gives a subfolder named 4711 in the holo projects folder.
                targetFolder = LoadProjectExtension.getHoloProjectsFolder().getChild(projectId.ToString(), true);
                targetFolder.createDir();
                ZenteRioAdminRestApi.getProjectIncludingVersionHistory(projectId, resp => {
                    // A missing response, data or fileUrl ends the import silently, and the export
                    // button stays hidden.
                    if (resp != null && resp.data != null && !resp.data.fileUrl.isNullOrEmpty()) {
                        var baseFile = targetFolder.getChild("baseSlideContainer", true);
                        // The download is kept as baseSlideContainer and copied to slides.json,
                        // which is the file slideJson points at and the one parsed.
                        LoadProjectExtension.downloadFileAsync(baseFile, resp.data.fileUrl,false, downloadedFile => {
                            slideJson = targetFolder.getChild("slides.json", true);
                            downloadedFile.copyTo(targetFolder.getChild("slides.json", true));
                            slideContainer = slideJson.loadJsonFile<SlideContainer>();
                            targetFolder.openInExternalApp();
                            startExportingButton.aEx_SetActive(true);
                        });
                    }
                });
            }), false);

            var validType = new System.Collections.Generic.HashSet<string>();
            validType.Add("json");
            var crudListConfig = new CrudListFactory.CrudListConfig {
                shouldShowCreateButton = false,
                shouldShowDeleteButton = false,
                shouldShowRenameButton = false
            };
            if (!rootFolder.isNotNullAndExists()) {

                rootFolder = new FileX(UnityEngine.Application.dataPath, true);
            }

            input.aEx_addChild(f.newButton("Load json", command: go => {
                // Makes sure targetFolder exists before browsing; a successful selection replaces
                // it with the selected file's parent folder.
                if (!targetFolder.isNotNullAndExists()) {
                    targetFolder = LoadProjectExtension.getHoloProjectsFolder();
                    targetFolder.createDir();
                }
                ui.show(new FileBrowserUiV2<FileXitem>(new FileXitem(rootFolder), crudListConfig, validType, (sui, selectedItems) => {

                    // Only a single selected file with a json extension, in any case, is accepted;
                    // anything else returns without changing state.
                    if (selectedItems.Count() == 1) {
                        var selectedFile = (selectedItems.First().first as FileX);
                        if (selectedFile.extension.Equals("json", System.StringComparison.OrdinalIgnoreCase)) {

                            slideJson = selectedFile;
                            targetFolder = selectedFile.parentDir;


                            slideContainer = slideJson.loadJsonFile<SlideContainer>();
                            // A file that does not parse as a slide container is opened as a zip,
                            // and its slides.json is read. If it is not a zip either, the error is
                            // logged and the browser stays open.
                            if (slideContainer == null) {
                                var z = ZipFileX.getAsZipFileIfPossible(selectedFile) as ZipFileX;
                                if (z == null) {
                                    Log.e("failed loading slide container from json!");
                                    return true;
                                }
                                slideContainer = z.getChild("slides.json", true).loadJsonFile<SlideContainer>();
                            }
                            //if we have an 2.5 slide splitted, we must download everything (not in cache) and override the json first otherwise we cant do anythng with the data
                            if (slideContainer.settings.projectFormatVersion == "2.5") {
                                SlideSplittingHelper.downloadAndLoad25SlideContainer(rootFolder, slideContainer);
                            }
                            // After a successful load the folder is opened, export is enabled and
                            // the browser screen is closed.
                            targetFolder.openInExternalApp();
                            startExportingButton.aEx_SetActive(true);
                            sui.saveAndCloseScreen();
                            return true;
                        }
                    }

                    return true;
                }));
            }), false);
        }
    }
}
