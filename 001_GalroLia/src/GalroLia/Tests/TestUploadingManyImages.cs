/*
 * Test screen for one large project. It clones and downloads the project once and keeps it in the
 * project field, then lets the user count its spheres, add 100 dummy images to its slide JSON,
 * open the project list or open the projects folder. The sphere-count and add-images buttons first
 * call loadTestProject, which reads projectDescr.json from disk only while the field is still
 * null, so a project kept from an earlier load or clone is reused. On the clone path the field is
 * set only after the asset download finishes and the project has been saved.
 */
using UnityEngine;
using UnityEngine.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;

using ZentaFen.Controller;

using UcHoloplayer.UI;
using UcHoloplayer.DataModel;

using GalroLia.UI;
using GalroLia.TestScripts.Util;

namespace GalroLia.Tests {
    [RequireComponent(typeof(SimpleUiScreen))]
    public class TestUploadingManyImages: MonoBehaviour, UiScreen {

        /// <summary>
        /// Stays null until it is loaded from disk or set by the clone path; loadTestProject does
        /// nothing once it holds a project.
        /// </summary>
        private Project project = null;
        /// <summary>
        /// Used both as the name passed to the clone call and as the folder name under the holo
        /// projects folder.
        /// </summary>
        private string projectName = "TestUploadingManyImages";

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            IoC.registerDefaultSingletonProvider<HoloDetailsScreenController>(Singleton.instance<JWHoloDetailsScreenController>());
            IoC.registerDefaultSingletonProvider<UserManager>(Singleton.instance<UserManager>());

            var view = f.newDefaultVerticalScreen(ui, target, "TestUploadingManyImages MainScreen");

            // The returned object is kept so the count buttons can later replace its text.
            var markerV3Text = view.aEx_addChild(f.newText("Found markerV3 = 0"));

            view.aEx_addChild(f.newButton("Clone Big Project Async", (go) => {
                        // If the project folder already exists, it is loaded instead of being
                        // cloned again.
                        if (LoadProjectExtension.getHoloProjectsFolder().getChild(projectName).isNotNullAndExists()) {
                            loadTestProject();
                        } else {
                            // Each phase is shown at 0 when it starts and at 100 when its callback
                            // runs; only the final call passes false as the third argument.
                            ProgressScreen.showProgress("cloning big project", 0, true, null, 60000);

                            MockDataV2.cloneTestProjectAsync(projectName, (p) => {
                                Log.e("cloneTestProjectAsync done! starting downloadProjectAssets now");

                                ProgressScreen.showProgress("cloning big project", 100, true, null, 30000);

                                ProgressScreen.showProgress("download assets big project", 0, true, null, 60000);

                                MockDataV2.downloadProjectAssets(p, true, () => { 
                                        ProgressScreen.showProgress("download assets big project", 100, false, null, 30000);

                                        p.status = HoloStatus.TOUR_STATUS_INIT;
                                        p._jwSlideContainer = null;
                                        // The reset status is saved to disk before the project is
                                        // stored in the field.
                                        p.saveToJson();
                                        project = p;
                                    }); 
                            }, "DefaultSlideJson/p4-large.zip");
                        }
                    }));

            // Tries an initial load while the screen is built; if the folder is missing, this only
            // shows a toast.
            loadTestProject();

            view.aEx_addChild(f.newButton("Refresh sphere count", (go) => {
                        loadTestProject();
                        if (project == null) { return; }
                        // The count runs in the async callback, so the label changes only once the
                        // slide container is available.
                        ZentaFen.TourManager.getSlideContainerAsync(project, (SlideContainer sc) => {
                                markerV3Text.GetComponent<Text>().text = "#Spheres = " + MockDataV2.countAllMarkerV3(sc);
                            });
                    }));

            view.aEx_addChild(f.newButton("Add 100 images to the project!", (go) => {
                        loadTestProject();
                        if (project == null) { return; }
                        ZentaFen.TourManager.getSlideContainerAsync(project, (SlideContainer sc) => {
                                // Adds 100 dummy slides using files from the project folder,
                                // writes the slide JSON with backups, and only then recounts, so
                                // the label shows the count of the container that was just saved.
                                MockDataV2.addDummySlidesToUpload(sc, LoadProjectExtension.getHoloProjectsFolder().getChild(projectName), 100);
                                sc.saveSlideJsonFileWithBackups(project.getSlideContainerFileUnzipped());
                                markerV3Text.GetComponent<Text>().text = "#Spheres = " + MockDataV2.countAllMarkerV3(sc);
                            });
                    }));

            view.aEx_addChild(f.newButton("Show main list", (go) => {
                        ui.show(new VelvatroProjectListV3());
                    }));

            view.aEx_addChild(f.newButton("Open project folder", (go) => {
                        LoadProjectExtension.getHoloProjectsFolder().openInExternalApp();
                    }));
        }

        /// <summary>
        /// Loads the project from projectDescr.json in its folder only while the field is null,
        /// then resets the status to init and saves it back; if the folder is missing it only shows
        /// a toast and leaves the field null.
        /// </summary>
        private void loadTestProject() {
            if (project == null) {
                if (LoadProjectExtension.getHoloProjectsFolder().getChild(projectName).isNotNullAndExists()) {
                    project = LoadProjectExtension.getHoloProjectsFolder().getChild(projectName).getChild("projectDescr.json").loadJsonFile<Project>();
                    project.status = HoloStatus.TOUR_STATUS_INIT;
                    project.saveToJson();
                }else{
                    RenraVo.SimpleUi.UI.Toast.show("Can't load a tetst project", 16);
                }
            }
        }
    }
}
