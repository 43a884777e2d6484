/*
 * Serializable reply listing version history: a status to compare with the STATUS_ constants,
 * error and message text, and a list of BaseHistory entries.
 */
using System.Collections.Generic;

[System.Serializable]
public class HoloVersionListResponse
{
    public const string STATUS_SUCCESS = "success";
    public const string STATUS_ERROR = "error";
    public string status;
    public string error;
    public string error_v2;
    public string message;
    public HoloVersionListData data;
}

[System.Serializable]
public class HoloVersionListData
{
    public List<BaseHistory> entries;
}
