/*
 * Builds a Unity screen that lists the projects on the device, and handles that list's events.
 * showProjectMainList attaches this component to the screen's object and hands it an event
 * controller. createUi then assembles a header, a login banner, footer buttons and the CRUD list,
 * and passes header, footer, navigation and download decisions to that controller. A lifecycle
 * listener refreshes the list and the "no projects" panel whenever the screen is enabled. Each row
 * listens for "Update project status" events, and a special search string switches the list into
 * debug mode, which changes what a click does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Footers;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ZentaFen.Controller
{
    /// <summary>
    /// Acts as both the screen builder and the list's event handler: add, remove and multi-select
    /// requests all return false, while single clicks and toggles return true.
    /// </summary>
    public class ProjectMainList : MonoBehaviour, UiScreen, CrudListEvents<Pair<Project, bool>>
    {
        /// <summary>
        /// Must be set before createUi runs, since createUi and the callbacks it wires dereference
        /// it without a null check.
        /// </summary>
        private ProjectMainListEvents eventController;
        /// <summary>
        /// Created lazily by setupTextNoProjectsPanel on first use, then reused and only retargeted
        /// on later calls.
        /// </summary>
        private GameObject horizontalPanelTextNoProj;
        /// <summary>
        /// Changed only inside onSearchFilterRequest and read by onSingleItemClicked.
        /// </summary>
        private bool debugMode = false;

        public bool isControllerNull()
        {
            return eventController == null;
        }


        /// <summary>
        /// Because an existing component is reused, a controller passed on a later call is ignored
        /// once one has been set.
        /// </summary>
        public static bool showProjectMainList(SimpleUiScreen ui, ProjectMainListEvents eventController)
        {
            ProjectMainList pUI = ui.gameObject.aEx_GetOrAddComponent<ProjectMainList>();
            if (pUI.isControllerNull())
            {
                pUI.setController(eventController);
            }

            return ui.show(pUI);
        }

        public void setController(ProjectMainListEvents controller)
        {
            eventController = controller;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            ui.lastScreenCanBeClosed = false;

            FilterableList<Pair<Project, bool>> projectList = ProjectStatusManager.getTours();

            string headerText = "Projects On Device";
            CrudListFactory.CrudListConfig cfg = new CrudListFactory.CrudListConfig(false, false, false);
            cfg.singleSelectFooter = null;
            // Runs each time a row's UI is updated, so every bound row gets its status listener
            // attached.
            cfg.onUiForItemUpdated = registerEvents;

            cfg.header = f.newVerticalPanel(-1);

            var projectBarPanel = cfg.newDefaultHeader<Project>(ui, f, this, projectList, headerText);
            GameObject projBar = cfg.header.aEx_addChild(projectBarPanel);

            // The controller learns whether the list is empty so it can adapt the header it
            // configures.
            eventController.ConfigureHeader(ui, f, projBar, projectList.isNullOrEmpty());

            var loginHorizontalPanel = f.newHorizontalPanel(24, 3, TextAnchor.MiddleCenter);
            loginHorizontalPanel.aEx_addChild(f.newText("You are not logged in", 1));
            // After login, a non-null user hides the banner and refreshes the list; a null user
            // leaves the banner showing.
            loginHorizontalPanel.aEx_addChild(f.newButton("LOGIN", 0.4f, f.usedColors.colorAccent,
                _ => UserManager.Instance.getLoggedInUser(ui, user =>
                {
                    if (user != null)
                    {
                        loginHorizontalPanel.aEx_SetActive(false);
                        refreshListUI(f, target, projectList);
                    }

                })));

            loginHorizontalPanel.aEx_SetActive(!UserManager.Instance.isUserLoggedIn());
            cfg.header.aEx_addChild(loginHorizontalPanel);

            GameObject horizontalPanel = f.newHorizontalPanel(TextAnchor.MiddleCenter);

            // The controller fills the footer first, so the online projects button is appended
            // after its controls.
            eventController.fillFooterUi(ui, f, horizontalPanel, cfg);

            horizontalPanel.aEx_addChild(newOnlineProjectsButton(ui, f, cfg, projectList));

            cfg.nonSelectFooter = horizontalPanel;

            GameObject listUi = CrudListFactory.newCrudList(f, ui, this, projectList, headerText, cfg);

            target.aEx_addChild(listUi);

            setupTextNoProjectsPanel(target, f);

            // The list counts as empty only when both the tours and the projects the user may edit
            // or read are empty, the same test setupTextNoProjectsPanel uses.
            if (ProjectStatusManager.getTours().isNullOrEmpty() &&
                ProjectStatusManager.getAllProjCurrentUserAllowedToEditorRead().isNullOrEmpty())
            {
                eventController.OnProjectListEmpty(ui);
            }

            // The first callback runs on enable and re-syncs the login banner and list; the second
            // hands teardown to the controller.
            target.aEx_GetOrAddComponent<LifecycleListener>().setup(() =>
                {
                    Application.targetFrameRate = 24;
                    loginHorizontalPanel.aEx_SetActive(!UserManager.Instance.isUserLoggedIn());
                    refreshListUI(f, target, projectList);



                    eventController.OnEnableMainList(ui, target, () =>
                    {
                        if (target != null)
                        {
                            // The refresh is deferred to the next update and skipped if the target
                            // object has already been destroyed.
                            target.execOnNextUpdate(() => { refreshListUI(f, target, projectList); });
                        }
                    });

                }, () =>
                {
                    eventController.OnDisableMainList(target);
                }
            );
        }

        private void refreshListUI(SimpleUiFactory f, GameObject target, FilterableList<Pair<Project, bool>> projectList)
        {
            // Refreshing re-runs onSearchFilterRequest on each element, so pending-upload handling
            // and filtering are applied again.
            projectList.refreshList();

            setupTextNoProjectsPanel(target, f);
        }

        private void setupTextNoProjectsPanel(GameObject target, SimpleUiFactory f)
        {
            // Fetched on every call so an existing panel also picks up a changed message.
            string noProjMsg = ProjectStatusManager.getTextForNoProjects();
            if (horizontalPanelTextNoProj == null)
            {
                horizontalPanelTextNoProj = f.newHorizontalPanel(24, 3, TextAnchor.MiddleCenter);
                horizontalPanelTextNoProj.name = "NoProjTextGO";

                horizontalPanelTextNoProj.aEx_addChild(f.newText(noProjMsg));
                f.initTransformStretchMiddle(horizontalPanelTextNoProj);
                horizontalPanelTextNoProj.SetActive(false);

                target.aEx_addChild(horizontalPanelTextNoProj);
            }
            else
            {
                // Only the first Text found among the children is updated.
                Text text = horizontalPanelTextNoProj.GetComponentInChildren<Text>();
                if (text != null)
                {
                    text.text = noProjMsg;
                }
            }

            var tours = ProjectStatusManager.getTours();
            var editorProjects = ProjectStatusManager.getAllProjCurrentUserAllowedToEditorRead();

            // For example, no tours but one editable project gives false, so the panel stays
            // hidden.
            bool shouldShowNoProjPanel = tours.isNullOrEmpty() && editorProjects.isNullOrEmpty();

            horizontalPanelTextNoProj.aEx_SetActive(shouldShowNoProjPanel);
        }

        private GameObject newOnlineProjectsButton(SimpleUiScreen ui, SimpleUiFactory f,
            CrudListFactory.CrudListConfig config, FilterableList<Pair<Project, bool>> shownList)
        {
            // The click chain is: fetch the logged-in user, refresh the list, fetch online
            // projects, let the controller filter them, then show a checklist; confirming goes
            // through the controller before the sync starts, and the list is refreshed again once
            // the sync completes.
            return config.newIconButtonWithText(f, "UcSimpleUi/SimpleUi/Icons/white/ic_cloud_white",
                "Online Projects", _ =>
                {
                    UserManager.Instance.getLoggedInUser(ui, u =>
                    {
                        shownList.refreshList();
                        SyncProjectListLogic.onOnlineProjectClickedV2(shownList, ui, onlineProjects =>
                        {
                            var projectsAllowedForCurrentUser =
                                eventController.filterAccessToOnlineProjects(onlineProjects);
                            ui.show(new ProjectCheckListCRUD(projectsAllowedForCurrentUser,
                                (fui, selectedItems) =>
                                {
                                    eventController.OnDownloadProjectClicked(fui, selectedItems,
                                        (selectedProjects, isDownloadLayoutOnlyEnabled) =>
                                        {
                                            SyncProjectListLogic.OnOnlineProjectSelectedV3(shownList,
                                                selectedProjects, isDownloadLayoutOnlyEnabled,
                                                eventController.forceDownloadAllAssets(),
                                                () => { shownList.refreshList(); });

                                        });
                                }));
                        });
                    });
                });
        }

        private void registerEvents(CrudListItem project, Text name, Text descr, Image icon)
        {
            // Removing first keeps a reused row's Text from piling up listeners, including ones
            // for projects it showed earlier.
            EventBus.RemoveEventListener(name.gameObject, "Update project status");
            Project tour = project as Project;

            EventBus.AddEventListener<Project, string>(name.gameObject, "Update project status",
                (eventProj, statusMsg) =>
                {
                    // Every row hears every status event, so only events for this row's own
                    // project may change it.
                    if (eventProj.Equals(tour))
                    {
                        updateProjStatusIfNeeded(tour, eventProj);
                        changeSubText(tour, descr, statusMsg);
                        icon.sprite = ProjectStatusManager.getStatusImage(tour.status);
                    }
                });

            // A pending-upload project is registered with the status manager again each time its
            // row is updated.
            updatePendingUploadProj(project as Project);
        }

        private void updatePendingUploadProj(Project project)
        {
            if (project.status.Equals(HoloStatus.PENDING_UPLOAD))
            {
                ProjectStatusManager.setProjToPendingUpload(project);
            }
        }

        /// <summary>
        /// When the event carries a different status, the row's project takes that status and the
        /// mismatch is logged as an error.
        /// </summary>
        private static void updateProjStatusIfNeeded(Project tour, Project eventProj)
        {
            if (tour.status != eventProj.status)
            {
                Log.e($"tour.status != eventProj status, " +
                      $"will change tour.status with eventProj.status, proj: {tour}");
                tour.status = eventProj.status;
            }
        }

        /// <summary>
        /// Passes no status message, so the subtext falls back to the project's own subtext.
        /// </summary>
        private void updateProjectUI(Project tour, Image image, Text mainText, Text subText)
        {
            image.sprite = ProjectStatusManager.getStatusImage(tour.status);
            mainText.text = tour.name;
            changeSubText(tour, subText);
        }


        /// <summary>
        /// A non-empty statusMsg wins; null or empty falls back to tour.getSubtext().
        /// </summary>
        private static void changeSubText(Project tour, Text subText, string statusMsg = null)
        {
            subText.text = statusMsg.isNullOrEmpty() ? tour.getSubtext() : statusMsg;
        }


        public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<Project, bool>> l)
        {
            return false;
        }

        public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<Project, bool>> l,
            IEnumerable<Pair<Project, bool>> itemsToRemove)
        {
            return false;
        }


        public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<Project, bool>> selectedItems)
        {
            return false;
        }


        /// <summary>
        /// In debug mode a click offers to send the project's debug zip instead of navigating;
        /// either way the click is reported as handled.
        /// </summary>
        public bool onSingleItemClicked(SimpleUiScreen ui, Pair<Project, bool> clickedItem)
        {
            if (debugMode)
            {
                Project proj = clickedItem.first;
                Debug.LogWarning("Tour: " + proj.getSlideContainerFileUnzipped() + ", from a project: " + proj);
                SimpleUiFactory f = Singleton.instance<SimpleUiFactory>();

                DialogBoxOverlayV2.show("Report a problem", "Do you want to send debug information about this project" +
                                                            " to our support via email?", "SEND MAIL", () => proj.uploadDebugZip());
            }
            else
            {
                eventController.NextScreenToShowOnItemClicked(ui, clickedItem.first);
            }

            return true;
        }


        public bool onSearchFilterRequest(Pair<Project, bool> elem, string searchString)
        {
            // Filtering runs for every element, so it doubles as the place where pending-upload
            // projects are re-registered.
            if (elem.first.isStatusPendingUpload())
            {
                updatePendingUploadProj(elem.first);
            }


            // The flag is cleared on each call and set again only when the search string matches,
            // so any other search turns debug mode off.
            if (debugMode)
            {
                debugMode = false;
            }

            if (searchString == null)
            {
                return ProjectStatusManager.isAllowedInTheMainList(elem.first);
            }

            // A match is case-insensitive; "Debug Mode" turns debug mode on and shows every
            // allowed project without filtering by name.
            if (searchString.ToLower() == "debug mode")
            {
                debugMode = true;
                return ProjectStatusManager.isAllowedInTheMainList(elem.first);
            }

            // An empty string matches every allowed project; otherwise the match is a
            // case-insensitive substring of the name, so "ab" matches "Lab Tour".
            return (searchString.isNullOrEmpty() || elem.first.name.ToLower().Contains(searchString.ToLower())) &&
                    ProjectStatusManager.isAllowedInTheMainList(elem.first);
        }


        public bool onItemToggleRequest(SimpleUiScreen ui, Pair<Project, bool> toggeledItem, bool newToggleState)
        {
            return true;
        }
    }
}
