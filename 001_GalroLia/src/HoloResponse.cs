/*
 * Serializable shapes for a server reply about a project: status holds one of the STATUS_ strings,
 * error, error_v2 and message hold text, data carries the Project, and mergeData or errorData add
 * detail for merge and group errors. Nothing here acts on the values; callers read status and code
 * themselves.
 */
using System.Collections.Generic;
using UcHoloplayer.DataModel;

[System.Serializable]
public class HoloResponse
{
    public const string STATUS_SUCCESS = "success";
    public const string STATUS_ERROR = "error";
    public const string STATUS_MERGE_NEEDED = "mergeError"; //upload couldn't be done because the project must be merged before it can be uploaded.
    public const string STATUS_ERR_NOT_ENOUGH_CREDITS = "not_enough_credits_error";
    public const string STATUS_ERR_NOT_ENOUGH_SQFT = "not_enough_sqrft_error";
    public const string STATUS_ERR_NO_PLAN = "no_meet_plan_was_found";
    public const string STATUS_ERR_NOT_FOUND = "not_found_error";
    public const string STATUS_ERR_NO_WRITE_PERMISSIONS = "no_write_permissions";
    public const string STATUS_ERR_NO_READ_PERMISSIONS = "no_read_permissions";
    public const string STATUS_ERR_ACCESS_LEVEL = "save_accesslevel_error";
    public const string STATUS_ERR_ARCHIVED = "archived";
    public const string STATUS_ERR_AMBIGOUS_GROUP = "ambiguous_target_group";
    public const string STATUS_WARNING = "warning";
    public const string CODE_MERGE_REJECTED = "projectMergeRejected";
    public string status;
    public string error;
    public string error_v2;
    public string message;
    public Project data;
    public MergeData mergeData;
    public string code;
    public ErrorUploadData errorData;
}

[System.Serializable]
public class ErrorUploadData
{
    public string reference;
    /// <summary>
    /// details lists the company's groups, each with its manager count, role and sqftAssigned and
    /// sqftUsed numbers.
    /// </summary>
    public GroupParameter parameters;
    public GroupDetails details;
}
[System.Serializable]
public class GroupDetails
{
    public string companyId;
    public List<GroupDetail> groups;
}
[System.Serializable]
public class GroupDetail
{
    public string id;
    public string name;
    public int numManagers;
    public int sqftAssigned;
    public int sqftUsed;
    public string role;
}

[System.Serializable]
public class GroupParameter
{
    public GroupId groupId;
}
[System.Serializable]
public class GroupId
{
    public string type;
    public string message;
    public string devMessage;
    /// <summary>
    /// Typed object, so whatever the deserializer produces for it must be type-checked before use.
    /// </summary>
    public object actual;
    /// <summary>
    /// expectedOneOf lists the accepted values to set against actual.
    /// </summary>
    public List<string> expectedOneOf;
}

[System.Serializable]
public class MergeData
{
    public bool hasBeenSaved;
    public LastEditor lastEditor;
    public HistoryEntry newHistoryEntry;
    public long lastModified;
}

[System.Serializable]
public class HistoryEntry
{
    public long timestamp;
}
