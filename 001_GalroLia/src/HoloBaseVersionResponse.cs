/*
 * Serializable shapes for a server reply about a base version: a status to compare with the two
 * STATUS_ constants, error and message text, and data pairing one BaseHistory entry with the
 * current Project; BaseHistory also carries user and company ids, timestamps and counts of
 * spheres, sheets and collaborators.
 */
using UcHoloplayer.DataModel;

[System.Serializable]
public class HoloBaseVersionResponse
{
    public const string STATUS_SUCCESS = "success";
    public const string STATUS_ERROR = "error";
    public string status;
    public string error;
    public string message;
    public HoloBaseVersionResponseData data;
}

[System.Serializable]
public class HoloBaseVersionResponseData
{
    public BaseHistory baseHistoryEntry;
    public Project currentVersion;
}

[System.Serializable]
public class BaseHistory
{
    public string slideJsonUrl;
    public long id;
    public long projectId;
    public string userId;
    public long timestamp;
    public long baseVersionTimestamp;
    public string historyEntryType;
    public string userMail;
    public string userAgent;
    public long companyId;
    public HistoryStats stats;
}

[System.Serializable]
public class HistoryStats
{
    public long spheres;
    public long sheets;
    public long collaborators;
}
