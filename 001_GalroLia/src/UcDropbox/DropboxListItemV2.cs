/*
 * Wraps one folder entry's Metadata as a list row, or as a parent-directory row when isParent is
 * set, and answers the row's icon path, title and subtext from it. The three icon paths are passed
 * in and stored unchanged.
 */
using Boxit2;
using Boxit2.Responses;
using System.Linq;
using RenraVo.SimpleUi.UI.ListUi;
using UnityEngine;

namespace UcDropbox
{
    public class DropboxListItemV2 : CrudListItem
    {
        /// <summary>
        /// content from the dropbox data struct
        /// </summary>
        public Metadata metaData;

        /// <summary>
        /// flag if this item should be folder up item style aka parrent
        /// </summary>
        public bool isParentFolderLink;


        private string folderIcon;
        private string parentIcon;
        private string fileIcon;

        public DropboxListItemV2(Metadata data, string iconfolderUpPath, string iconFolderPath, string iconFilePath, bool isParent = false) : base()
        {
            this.metaData = data;
            this.isParentFolderLink = isParent;

            this.parentIcon = iconfolderUpPath;
            this.folderIcon = iconFolderPath;
            this.fileIcon = iconFilePath;

        }

        public string getIconPath()
        {
            // The parent check comes first, so parent rows get the up icon and none of these
            // getters reads metaData for them.
            if (this.isParentFolderLink)
                return this.parentIcon;
            if (this.isFolder())
                return this.folderIcon;
            return this.fileIcon;
        }
        public string getTitle()
        {
            if (this.isParentFolderLink)
                return ". . .";

            // For a normal row metaData must be set, since its name is read directly.
            return this.metaData.name;
        }

        public string getSubtext()
        {
            if (this.isParentFolderLink)
                return "Parent Directory";
            // Returns server_modified as received, without parsing or formatting.
            return this.metaData.server_modified;
        }

        internal bool isFolder()
        {
            // Exact, case-sensitive match on the tag string; any other tag, including null, counts
            // as a file.
            return this.metaData.tag == "folder";
        }
    }
}
