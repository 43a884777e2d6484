/*
 * Lists the projects known on this device in an editable CRUD list and turns the list's callbacks
 * into actions. Adding opens a nested screen that takes a project ID or share link and starts the
 * asset download. Removing deletes each project from the device and from the list. Clicking opens,
 * downloads or reports a failure, depending on the project's state. The list comes from
 * ProjectStatusManager.getTours() and is refreshed through a lifecycle listener. Each item is a
 * Pair whose first element is the Project, and only that element is read in this file.
 */
using System;
using System.Collections.Generic;
using Ionic.Zip;
using Newtonsoft.Json;
using UcAfterLife;
using ZentaFen;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

internal class OfflineViewerMainScreenUI : UiScreen, RenraVo.SimpleUi.UI.ListUi.CrudListEvents<Pair<Project,bool>> {

    #region public methods

    /// <summary>
    /// The same projectList instance goes to the CRUD list and into the lifecycle callback, so
    /// refreshList acts on the list the UI is showing.
    /// </summary>
    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
        var projectList = ProjectStatusManager.getTours();

        var listQuery = f.newDefaultVerticalContainer(target);
        // The config takes (allowMultiSelect, allowCreate, allowDelete): one item at a time (onItemsSelected is
        // not supported), add by project ID, and a delete icon on each item. The search filter matches names.
        var allowMultiSelect = false;
        var allowCreate = true;
        var allowDelete = true;
        const string HEADLINE = "Offline Projects";

        var listConfig = new RenraVo.SimpleUi.UI.ListUi.CrudListFactory.CrudListConfig(allowMultiSelect, allowCreate,
            allowDelete);

        var newCrudList =
            RenraVo.SimpleUi.UI.ListUi.CrudListFactory.newCrudList(f, ui, this, projectList, HEADLINE, listConfig);
        target.aEx_addChild(newCrudList);
        // Only the first lifecycle callback is set, and it refreshes the list; the other two are
        // null.
        target.aEx_GetOrAddComponent<RenraVo.SimpleUi.Controls.LifecycleListener>()
            .setup(() => { projectList.refreshList(); }, null, null);
    }

    /// <summary>
    /// Returns whatever ui.show reports; the download itself starts from the nested screen's
    /// DOWNLOAD button.
    /// </summary>
    public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<Project, bool>> l) {
        return ui.show(new AddOfflineProjectUI(l));
    }

    public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<Project, bool>> selectedItems) {
        throw new NotSupportedException();
    }

    public bool onItemToggleRequest(SimpleUiScreen ui, Pair<Project, bool> toggeledItem, bool newToggleState) {
        return true;
    }

    /// <summary>
    /// Each item is deleted from the device first and then removed from the list, one at a time.
    /// The method returns true on every call, even for an empty selection.
    /// </summary>
    public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<Project, bool>> l,
        IEnumerable<Pair<Project, bool>> itemsToRemove) {
        itemsToRemove.ForEach(it => {
            ProjectStatusManager.deleteHoloFromDevice(it.first);
            l.Remove(it);
        });
        return true;
    }

    /// <summary>
    /// Keeps the projects whose name contains the (lower-case) search string; no search string keeps all.
    /// </summary>
    public bool onSearchFilterRequest(Pair<Project, bool> elem, string searchString) {
        return searchString.isNullOrEmpty() || elem.first.name.ToLower().Contains(searchString);
    }

    /// <summary>
    /// Checks in order. With no slide container, the download-failed overlay is shown. A synced
    /// project opens in the viewer, and a project still needing download starts its asset download.
    /// A project with a container but neither status gets no action, and true is returned in every
    /// case.
    /// </summary>
    public bool onSingleItemClicked(SimpleUiScreen ui, Pair<Project, bool> clickedItem) {
        var sceneController = TourManager.getSlideContainer(clickedItem.first);
        if (sceneController == null) {
            TransparentOverlay.showOverlay(AfterLifeHelper.OnDownloadFailed);
        }
        else if (clickedItem.first.isStatusSynced()) {
            TourManager.getSlideContainer(clickedItem.first);
            AfterLifeHelper.openZenteRioViewer(ui, clickedItem.first, false);
        }
        else if (clickedItem.first.isStatusNeedToDownload()) {
            AfterLifeHelper.downloadProjectAssets(ui, clickedItem.first.id);
        }
        return true;
    }

    #endregion

    /// <summary>
    /// The DOWNLOAD button reads projId only when ui.saveAndCloseScreen() returns true. projId is
    /// written only when the input validator accepts a non-empty parsed ID.
    /// </summary>
    public class AddOfflineProjectUI : UiScreen {
        private FilterableList<Pair<Project, bool>> l;
        private string projId;

        public AddOfflineProjectUI(FilterableList<Pair<Project, bool>> l) {
            this.l = l;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            var addOfflineProjectCont = f.newDefaultVerticalScreen(ui, target, "Add New Project");
            var projectIdInput = f.newInputFieldV2("Project ID or Share Link*", 1f, string.Empty,
                hb2ProjectId => {
                    // Empty results are rejected with a toast and false. Otherwise the parsed ID
                    // is kept, e.g. a link containing p=1234 stores 1234, and plain 1234 is stored
                    // as typed.
                    var parsedProjId = getProjectId(hb2ProjectId);
                    if (parsedProjId.isNullOrEmpty()) {
                        SimpleUi.UI.Toast.show("Please enter a valid URL or project ID");
                        return false;
                    }

                    projId = parsedProjId;
                    return true;
                });
            addOfflineProjectCont.aEx_addChild(projectIdInput);

            var downloadButton = f.newButton("DOWNLOAD", _ => {
                if (ui.saveAndCloseScreen()) {
                    AfterLifeHelper.downloadProjectAssets(ui, projId);
                }
            });
            addOfflineProjectCont.aEx_addChild(downloadButton);
        }

        /// <summary>
        /// Only text containing p= is parsed as a URI, and a non-empty value of the p query
        /// parameter wins. Every other case falls back to the raw input, e.g. a link ending in
        /// ?p=1234 yields 1234, while 1234 alone comes back unchanged.
        /// </summary>
        private string getProjectId(string inputText) {
            Uri parsedUri;
            if (!inputText.isNullOrEmpty() && inputText.Contains("p=")
                && Uri.TryCreate(inputText, UriKind.Absolute, out parsedUri)) {
                var queryParams = UnityWebRequestExtensions.getQueryParams(parsedUri);
                // An empty parameter map returns the raw text unchanged.
                if (queryParams.isNullOrEmpty()) return inputText;
                string projId;
                if (queryParams.TryGetValue("p", out projId) && !projId.isNullOrEmpty()) {
                    return projId;
                }
            }

            return inputText;
        }
    }
}
