/*
 * Presents projects with selection flags through a generic CRUD list, with multi-select on and
 * create and delete off. The constructor wraps each project in a CheckListItem that carries the
 * item icon, and keeps each flag in a new pair. createUi builds a multi-select footer with
 * disabled View and Share buttons and a single-select footer whose buttons act on the first
 * flagged item. The confirm button is labelled Download. The list's events are handled here: a
 * confirmed selection goes to onSelectionDone, add, remove and single clicks return false, toggles
 * are accepted, and search matches project names.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using System.Linq;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UcGoogleAnalytics;


public class ProjectCheckListCRUD
    : UiScreen, CrudListEvents<Pair<CheckListItem, bool>>
{

    /// <summary>
    /// ConvertAll builds new pairs, so flags changed in this list are held apart from the caller's
    /// pairs.
    /// </summary>
    public ProjectCheckListCRUD(List<Pair<Project, bool>> projectList,
        Action<SimpleUiScreen, IEnumerable<Pair<CheckListItem, bool>>> onSelectionDone,
        String ic_item_left = "UcHoloplayer/Icons/yellow/ic_cloud_download",
        String ic_foot_right = "UcSimpleUi/SimpleUi/Icons/white/toolbar/download11",
        String ic_foot_mid = "UcSimpleUi/SimpleUi/Icons/white/toolbar/social24",
        String ic_foot_left = "UcSimpleUi/SimpleUi/Icons/white/toolbar/eye50"
        ) {

        this.ic_foot_right = ic_foot_right;
        this.ic_foot_mid = ic_foot_mid;
        this.ic_foot_left = ic_foot_left;
        this.onSelectionDone = onSelectionDone;

        this.checkList = new FilterableList<Pair<CheckListItem, bool>>(
             projectList.ConvertAll(x => new Pair<CheckListItem, bool>(new CheckListItem(x.first, ic_item_left), x.second))
            );
    }

    /// <summary>
    /// These flags are passed into the CrudListConfig built in createUi.
    /// </summary>
    private readonly bool isCreateAllowed = false;
    private readonly bool isDeleteAllowed = false;
    private readonly String ic_foot_right;
    private readonly String ic_foot_mid;
    private readonly String ic_foot_left;

    private FilterableList<Pair<CheckListItem, bool>> checkList;
    private Action<SimpleUiScreen, IEnumerable<Pair<CheckListItem, bool>>> onSelectionDone;
    private readonly bool allowMultiSelect = true;


    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
        // Records a screen event every time the screen is built, even when the list is empty.
        AnalyticsHelper.TrackScreenEvent("ProjectCheckListCRUD", "project list", string.Empty, -1);

        if (!checkList.isNullOrEmpty()) {
            CrudListFactory.CrudListConfig config = new CrudListFactory.CrudListConfig(allowMultiSelect, isCreateAllowed, isDeleteAllowed);
            config.confBtnIcon = ic_foot_right;
            config.confBtnText = "Download";

            setupMultiSelectFooter(f, config);

            setupSingleSelectFooter(f, config, checkList);

            target.aEx_addChild(CrudListFactory.newCrudList<CheckListItem>(f, ui, this, checkList, "Online Projects", config));
        } else {
            GameObject generalDefaultContainer = f.newDefaultVerticalContainer(target);

            generalDefaultContainer.aEx_addChild(f.newActionbar(ui, "Online Projects", TextAnchor.MiddleLeft));
            GameObject horizontalContainer = generalDefaultContainer.aEx_addChild(f.newHorizontalPanel(16, 24, TextAnchor.MiddleCenter));
            horizontalContainer.aEx_addChild(f.newTextCaption("Currently there are no online projects that haven't been downloaded to your device", 20, TextAnchor.MiddleCenter));

        }
    }


    private void setupMultiSelectFooter(SimpleUiFactory f, CrudListFactory.CrudListConfig config) {


        config.multiSelectFooter = f.newHorizontalPanel(TextAnchor.MiddleCenter);

        GameObject viewBtn_ms = config.newDisableIconButtonWithText(f, ic_foot_left, "View");
        config.multiSelectFooter.aEx_addChild(viewBtn_ms);

        GameObject shareBtn_ms = config.newDisableIconButtonWithText(f, ic_foot_mid, "Share");
        config.multiSelectFooter.aEx_addChild(shareBtn_ms);

    }

    private void setupSingleSelectFooter(SimpleUiFactory f, CrudListFactory.CrudListConfig config, FilterableList<Pair<CheckListItem, bool>> checkList) {

        config.singleSelectFooter = f.newHorizontalPanel(TextAnchor.MiddleCenter);

        GameObject viewBtn = config.newIconButtonWithText(f, ic_foot_left, "View", delegate (GameObject go) {
            // Acts on the first flagged pair and relies on at least one pair being flagged.
            Pair<CheckListItem, bool> selectedProject = checkList.Filter(item => item.second).First();

            ShareHelper.openUrl(selectedProject.first.project.getShareUrlForHolo(), false);
        });
        config.singleSelectFooter.aEx_addChild(viewBtn);

        GameObject shareBtn = config.newIconButtonWithText(f, ic_foot_mid, "Share", delegate (GameObject go) {
            Pair<CheckListItem, bool> selectedProject = checkList.Filter(item => item.second).First();

            ShareHelper.shareUrl(selectedProject.first.project.getShareUrlForHolo(), null, "Share..");
        });
        config.singleSelectFooter.aEx_addChild(shareBtn);

    }

    #region crudListEvents


    public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<CheckListItem, bool>> l) {
        return false;
    }

    /// <summary>
    /// Passes the selected pairs to the completion callback and reports the event as handled.
    /// </summary>
    public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<CheckListItem, bool>> selectedItems) {

        onSelectionDone.InvokeIfNotNull(ui, selectedItems);
        return true;
    }

    public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<CheckListItem, bool>> l, IEnumerable<Pair<CheckListItem, bool>> itemsToRemove) {
        return false;
    }


    /// <summary>
    /// A null search string matches everything. Otherwise only the project name is lowercased, so
    /// "demo" matches "Demo Tour" but "Demo" does not.
    /// </summary>
    public bool onSearchFilterRequest(Pair<CheckListItem, bool> elem, string searchString) {
        if (searchString == null) {
            return true;
        }

        return elem.first.project.name.ToLower().Contains(searchString);
    }


    public bool onSingleItemClicked(SimpleUiScreen ui, Pair<CheckListItem, bool> clickedItem) {
        return false;
    }


    /// <summary>
    /// Every toggle request is accepted, whatever the new state.
    /// </summary>
    public bool onItemToggleRequest(SimpleUiScreen ui, Pair<CheckListItem, bool> toggeledItem, bool newToggleState) {
       return true;
    }
    #endregion

}
