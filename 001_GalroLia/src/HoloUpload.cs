/*
 * Groups the serializable reply shapes of an upload flow: a reply that hands out an upload URL
 * with method and type, a reply for an uploaded file that returns a ServerAsset record of size,
 * blob key and md5 hash, and a signed-URL reply that adds request headers.
 */
using System;
using System.Collections.Generic;

public class HoloUpload
{
    [System.Serializable]
    public class GenerateUploadURLResponse
    {
        public string status;
        public GenerateUploadURLResponseData data;
    }

    [System.Serializable]
    public class GenerateUploadURLResponseData
    {
        //this is the url used for the http request
        public string uploadUrl;
        public string method;
        public string type;
    }

    [System.Serializable]
    public class UploadFileResponse
    {
        public string status;
        public string error_v2;
        public ServerAsset data;
    }

    [System.Serializable]
    public class ServerAsset
    {
        public long fileSize;
        public string uploadUrl;
        public string blobKey;
        public string md5hash;
        /// <summary>
        /// The true flag makes any code reference to this field a compile error, while the field
        /// itself still exists for deserialization.
        /// </summary>
        [Obsolete("use only md5hash",true)]
        public string md5hash64;
        public const string TYPE_SLICED_SPHERE_V3_SLICE = "TYPE_SLICED_SPHERE_V3_SLICE";
        public const string TYPE_THUMBNAIL = "Thumbnail";
        public const string TYPE_FLOORPLAN = "Floorplan";
        public string type;
    }

    [System.Serializable]
    public class SignedURLResponse
    {
        public string status;
        public string error;
        public string error_v2;
        public SignedURLResponseData data;
        [Obsolete("Always 'unspecified', should not be used")]
        public string code;
    }

    [System.Serializable]
    public class SignedURLResponseData
    {
        //this is the url used for the http request
        public string uploadUrl;
        public string method;
        /// <summary>
        /// Constants are static, so they sit beside the fields for comparison but are never part of
        /// an instance's serialized data.
        /// </summary>
        public const string PUT_METHOD = "PUT";
        public string type;
        public const string TYPE_APP_OCTETSREAM = "application/octet-stream";
        public Dictionary<string, string> headers;
    }
}
