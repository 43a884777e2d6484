// Stand-in for GoogleDrive.File of the unity-googledrive plug-in: a Drive file or folder's metadata, made from the
// project's JsonGoogleDataModel (so this file belongs to 001_GalroLia, beside that model).
using System;
using System.Collections.Generic;
using UcGoogleDrive.Util;

namespace GoogleDrive
{
    public class File
    {
        public string ID { get; private set; }
        public string Title { get; private set; }
        public string FileExtension { get; private set; }
        public bool IsFolder { get; private set; }
        public DateTime ModifiedDate { get; private set; }
        public List<string> Parents { get; private set; }

        public File(JsonGoogleDataModel metadata) {
            ID = metadata.id;
            Title = metadata.title;
            FileExtension = metadata.fileExtension;
            IsFolder = metadata.mimeType == "application/vnd.google-apps.folder";
            ModifiedDate = metadata.modifiedDate;
            Parents = metadata.parents == null ? new List<string>() : metadata.parents.ConvertAll(p => p.id);
        }
    }
}
