/*
 * Serializable shapes for an entry's metadata as read and written by Unity's JsonUtility: name,
 * ids, revision, size, paths, and nested media, sharing and property-group details.
 * ServerLocalTime parses the server timestamp and ToString prints pretty JSON.
 */
using System;
using UnityEngine;

namespace Boxit2.Responses
{
    [Serializable]
    public class Metadata
    {
        /// <summary>
        /// This tag refers to the poly morphic model types defined in the docs
        /// file for properties
        /// </summary>
        public string tag;
        public string name;
        public string id;
        public string client_modified;
        public string server_modified;
        public string rev;
        public int size;
        public string path_lower;
        public string path_display;
        public string shared_folder_id;
        public MediaInfo media_info;
        public FileSharingInfo sharing_info;
        public PropertyGroup[] property_groups;
        public bool has_explicit_shared_members;

        /// <summary>
        /// Parses server_modified with DateTime.Parse on every read; a null string throws
        /// ArgumentNullException and an unparsable one FormatException.
        /// </summary>
        public DateTime ServerLocalTime
        {
            get
            {
                return DateTime.Parse(this.server_modified);
            }
        }

        public override string ToString()
        {
            // JsonUtility writes the field as "tag"; the replace renames that key to ".tag", a key
            // name no C# field can have.
            return JsonUtility.ToJson(this, true).Replace("\"tag\":", "\".tag\":");

        }
    }

    /// <summary>
    /// [Serializable] on each nested class lets JsonUtility read and write it as part of Metadata.
    /// </summary>
    [Serializable]
    public class MediaInfo
    {
        public bool pending;
        public MediaMetadata metadata;
    }

    [Serializable]
    public class MediaMetadata
    {
        /// <summary>
        /// Photo and video are both plain fields; nothing in this class limits which one is set.
        /// </summary>
        public PhotoMetadata photo;

        public VideoMetadata video;
    }

    [Serializable]
    public class PhotoMetadata
    {
        public Dimensions dimensions;
        public GpsCoordinates location;
        public string time_taken;
    }

    [Serializable]
    public class VideoMetadata
    {
        public Dimensions dimensions;
        public GpsCoordinates location;
        public string time_taken;
        public ulong duration;        
    }

    [Serializable]
    public class Dimensions
    {
        public ulong height;
        public ulong width;
    }

    [Serializable]
    public class GpsCoordinates
    {
        public double latitude;
        public double longitude;
    }

    [Serializable]
    public class FileSharingInfo
    {
        public bool read_only;
        public string parent_shared_folder_id;
        public string modified_by;
    }

    [Serializable]
    public class PropertyGroup
    {
        public string template_id;
        public PropertyField[] fields;
    }

    [Serializable]
    public class PropertyField
    {
        public string name;
        public string value;
    }
}
