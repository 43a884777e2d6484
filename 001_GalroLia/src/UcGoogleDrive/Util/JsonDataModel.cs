using System;
using System.Collections.Generic;

namespace UcGoogleDrive.Util
{
    [Serializable]
    public class JsonGoogleDataModel
    {
        //WARNING don't rename the following fields. Used by the JSON deserializer, which will break if the name of any field is changed. As no custom deserializer is used here.
        //To rename any field you would need to write custom deserializer to manually assign the names
        public List<JsonGoogleDataModel> items;
        public string id;
        public string title;
        public string mimeType;
        public List<ParentFolder> parents;
        public string description;
        public string date;
        public int count;
        public string error;
        public string error_description;
        public ResponseError respError;
        public string thumbnailLink;
        public string downloadUrl;
        public string md5Checksum;
        public string fileSize;
        public string fileExtension;
        public DateTime modifiedDate;
    }

    [Serializable]
    public class ResponseError
    {
        public int code;
        public string message;
        public string error;
        public string error_description;
    }

    [Serializable]
    public class ParentFolder
    {
        public ParentFolder(string iD)
        {
            this.id = iD;
        }
        public string id;
        public bool isRoot;
    }

    [Serializable]
    public class TokenDataModel
    {
        //error response
        public string error;
        public string error_description;

        //success
        public string audience;
        public string scope;
        public string user_id;
        public int expires_in;
        public string email;
        public string token_type;
        public string refresh_token;
        public string access_token;
    }

    [Serializable]
    public class GDChildrenDataModel
    {
        public List<GDChildItem> items;
    }

    [Serializable]
    public class GDChildItem
    {
        public string id;
        public string childLink;
    }

    public class GoogleDataModel
    {
        public List<FileResourceGD> items;
    }

    [Serializable]
    public class FileResourceGD
    {
        public string id;
        public string title;
        public string mimeType;
        public List<ParentFolder> parents;
        public string thumbnailLink;
        public string downloadUrl;
        public string md5Checksum;
        public string fileSize;
        public string fileExtension;
    }
}
