/*
 * Hook interface for customizing a project main list screen, with callbacks for an empty list,
 * item clicks, enabling and disabling the list, building the header and footer, the asset download
 * policy, filtering online projects and choosing projects to download.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine.UI;
using RenraVo.SimpleUi.UI.ListUi;
using UcHoloplayer.DataModel;

namespace ZentaFen.Controller
{
    public interface ProjectMainListEvents
    {
        bool OnProjectListEmpty(SimpleUiScreen ui);
        bool NextScreenToShowOnItemClicked(SimpleUiScreen ui, Project project);
        bool OnEnableMainList(SimpleUiScreen ui, GameObject mainListGO, Action OnSyncToursWithWeb);
        bool OnDisableMainList(GameObject mainListGO, Action OnSyncToursWithWeb = null);
        bool ConfigureHeader(SimpleUiScreen ui, SimpleUiFactory f, GameObject headerActionBar, bool listIsEmpty);
        bool fillFooterUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject footer, CrudListFactory.CrudListConfig config);
        bool forceDownloadAllAssets();
        /// <summary>
        /// Each pair holds a Project and a bool flag, and the method returns the filtered list of
        /// pairs.
        /// </summary>
        List<Pair<Project, bool>> filterAccessToOnlineProjects(List<Pair<Project, bool>> onlineProjects);
        /// <summary>
        /// onSelected receives a list of chosen projects and a bool.
        /// </summary>
        void OnDownloadProjectClicked(SimpleUiScreen ui, IEnumerable<Pair<CheckListItem, bool>> selectedItems, Action<List<Project>, bool> onSelected);
    }
}
