/*
 * Wraps one BaseHistory record as a CrudListItem for display in a list: the title is the entry's
 * own timestamp in local time, and the subtext combines the user agent, the entry type, the local
 * time of the version it was based on and, when present, sphere and sheet counts.
 */
using RenraVo.SimpleUi.UI.ListUi;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.Util;

class BaseHistoryCrudListItem : CrudListItem
{
    public BaseHistory history;

    public BaseHistoryCrudListItem(BaseHistory baseHistory)
    {
        this.history = baseHistory;
    }

    public string getIconPath()
    {
        return ("UcSimpleUi/SimpleUi/Icons/white/ic_file_white");
    }

    public string getSubtext()
    {
        string modified = "modified by ";
        string baseUpdatedTime = DateTimeExtention.NewDateTimeFromUnixTimestamp(history.baseVersionTimestamp).ToLocalTime().ToString("yyyy/MM/dd HH:mm");
        string userMail = history.userAgent;
        // Stats are optional, so when they are null the subtext simply ends after the base version
        // time.
        var stats = !(history.stats == null) ? "\nspheres: " + history.stats.spheres + ",sheets: " + history.stats.sheets : "";
        return modified + userMail
            + " \nhistoryEntryType: " + history.historyEntryType
            + "\nfrom version: " + baseUpdatedTime + stats;
    }

    public string getTitle()
    {
        return DateTimeExtention.NewDateTimeFromUnixTimestamp(history.timestamp).ToLocalTime().ToString("yyyy/MM/dd HH:mm");
    }
}
