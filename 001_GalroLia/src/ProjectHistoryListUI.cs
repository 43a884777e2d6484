/*
 * Shows a CRUD list of project history entries, where selecting entries is the only action that
 * does work. Selected entries are sorted by timestamp, each gets a JSON file name under
 * projectFolder, and one download task per entry is added to the queue passed in. Each task blocks
 * its worker thread until its download callback fires. onSelectionDone then runs and the screen
 * closes without waiting for the queued downloads. The add, remove and single-click handlers
 * return false, while toggle and search filter return true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.GridNavigation;
using RenraVo.SimpleUi.UI.ListUi;
using UnityEngine;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;

class ProjectHistoryListUI : UiScreen, CrudListEvents<Pair<BaseHistoryCrudListItem, bool>>
{
    TaskQueueV3<bool> downloadQueue;
    FilterableList<Pair<BaseHistoryCrudListItem, bool>> historyList;
    Action onSelectionDone;
    FileX projectFolder;

    public ProjectHistoryListUI(FileX projectFolder, FilterableList<Pair<BaseHistoryCrudListItem, bool>> history, TaskQueueV3<bool> downloadQueue, Action onSelectionDone)
    {
        this.projectFolder = projectFolder;
        this.historyList = history;
        this.downloadQueue = downloadQueue;
        this.onSelectionDone = onSelectionDone;
    }

    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
    {
        var contentContainer = f.newDefaultVerticalContainer(target);
        var container = CrudListFactory.newCrudList(f, ui, this, historyList, "Project History"
            , new CrudListFactory.CrudListConfig(true, false, false));
        target.aEx_addChild(container);
    }

    public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<BaseHistoryCrudListItem, bool>> l)
    {
        return false;
    }

    public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<BaseHistoryCrudListItem, bool>> selectedItems)
    {
        List<System.Threading.Tasks.Task> tasksWaitingForCompletion = new List<System.Threading.Tasks.Task>();
        int counter = 0;

        // After sorting, counter equals the chronological rank, so the file name prefix 0_ marks
        // the oldest selected entry.
        selectedItems = selectedItems.OrderBy(x => { return x.first.history.timestamp; });

        selectedItems.ForEach(it =>
        {
            var fileName = DateTimeExtention.NewDateTimeFromUnixTimestamp(it.first.history.timestamp).ToLocalTime().ToString("yyyy-MM-dd_HH-mm");
            var baseVersionTimestampFileName = DateTimeExtention.NewDateTimeFromUnixTimestamp(it.first.history.baseVersionTimestamp).ToLocalTime().ToString("yyyy-MM-dd_HH-mm");

            var platform = "web";

            // jobwalkapp is checked before Android, so a user agent containing both maps to
            // velvatro, and anything else stays web.
            if (it.first.history.userAgent.Contains("jobwalkapp"))
                platform = "velvatro";
            else if (it.first.history.userAgent.Contains("Android"))
                platform = "Android";
            
            // For example, 12 spheres and 3 sheets give spheres_12_3, while null stats give an
            // empty string that leaves a trailing underscore before .json.
            var statTxt = it.first.history.stats == null ? "" : "spheres_" + it.first.history.stats.spheres + "_" + it.first.history.stats.sheets;

            // For example, counter 0, timestamp 1000, base 900, platform web, entry type T, mail m
            // and no stats give 0_1000_base_900_web_T_m_.json.
            var slideJson = projectFolder.getChild(counter + "_" + it.first.history.timestamp + "_base_" + it.first.history.baseVersionTimestamp + "_"+ platform+"_" + it.first.history.historyEntryType + "_" + it.first.history.userMail + "_" + statTxt + ".json", true);

                downloadQueue.addTask(() =>
                {
                    // The worker thread waits in 10 ms steps until the download callback sets
                    // done.
                    bool done = false;
                    slideJson.downloadFileAsync(it.first.history.slideJsonUrl, false, a => { done = true; });
                    while (!done)
                    {
                        System.Threading.Thread.Sleep(10);
                    }

                    return true;
                }, null);
            counter++;
        });

        // This runs right after the tasks are queued, not after the downloads finish.
        onSelectionDone.InvokeIfNotNull();

        ui.saveAndCloseScreen();
        return true;
    }

    public bool onItemToggleRequest(SimpleUiScreen ui, Pair<BaseHistoryCrudListItem, bool> toggeledItem, bool newToggleState)
    {
        return true;
    }

    public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<BaseHistoryCrudListItem, bool>> l, IEnumerable<Pair<BaseHistoryCrudListItem, bool>> itemsToRemove)
    {
        return false;
    }

    public bool onSearchFilterRequest(Pair<BaseHistoryCrudListItem, bool> elem, string searchString)
    {
        return true;
    }

    public bool onSingleItemClicked(SimpleUiScreen ui, Pair<BaseHistoryCrudListItem, bool> clickedItem)
    {
        return false;
    }
}
