/*
 * Reads history.json from the project folder as a version list, wraps each entry in a list item
 * paired with a false flag, and shows ProjectHistoryListUI with a shared task queue. The callback
 * attaches the queue's completion handler, which opens the folder and closes the screen.
 */
using UcHoloplayer;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;

public class ListHistoryJsonUI : UiScreen {

    private string folderPath;
    public const string HISTORY_FILENAME = "history.json";

    public ListHistoryJsonUI(string folderPath) {
        this.folderPath = folderPath;
    }


    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
        var projectFolder = new FileX(folderPath);
        var historyFile = projectFolder.getChild(HISTORY_FILENAME, false);
        HoloVersionListResponse projectHistoryItem = historyFile.loadJsonFile<HoloVersionListResponse>();
        var firstQueue = new TaskQueueV3<bool>();
        var historyItemEntries = new FilterableList<Pair<BaseHistoryCrudListItem, bool>>(projectHistoryItem.data.entries.ConvertAll(x => new Pair<BaseHistoryCrudListItem, bool>(new BaseHistoryCrudListItem(x), false)));

        ui.show(new ProjectHistoryListUI(projectFolder, historyItemEntries, firstQueue,
            delegate{
                // Setting the handler inside the callback means it is attached when the list
                // screen invokes it, not when this screen is built.
                firstQueue.OnFinishedLastTask = delegate {
                    Log.e("### DONE ###");
                    projectFolder.openInExternalApp();
                    ui.saveAndCloseScreen();
                };
            }
        ));

    }
}
