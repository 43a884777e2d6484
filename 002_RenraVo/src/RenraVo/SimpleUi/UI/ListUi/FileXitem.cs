/*
 * A file or folder (a FileX) as an entry of the file browser lists: title = file name, icon = folder
 * or file icon; folders list their children (folders first), create "New folder" subfolders and delete
 * children after the user confirmed it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;

namespace RenraVo.SimpleUi.UI.ListUi {
    public class FileXitem : FileX, IFileItem {
        public FileXitem(FileX file, bool warnIfNotExists = true) : base(file.path, warnIfNotExists) {
        }

        public string getTitle() {
            return getFileName();
        }

        public string getSubtext() {
            if (isDirectory()) return "Folder";
            return isFile() ? (new FileInfo(path).Length / 1024) + " KB" : "";
        }

        public string getIconPath() {
            return isDirectory() ? ResourceConsts.ic_folder : ResourceConsts.ic_file;
        }

        /// <summary> Folders are always allowed; files if their extension (with or without dot) is in the set, or if no set is given. </summary>
        public bool isAllowedInFileList(HashSet<string> allowedExtensions) {
            if (isDirectory() || allowedExtensions.isNullOrEmpty()) return true;
            string ext = extension;
            return allowedExtensions.Any(e => e.TrimStart('.').ToLower() == ext);
        }

        public bool createNewChild(SimpleUiScreen ui) {
            if (!isDirectory()) return false;
            string name = "New folder";
            for (int i = 2; getChild(name, false).exists; i++) name = "New folder " + i;
            return createSubDir(name) != null;
        }

        public FilterableList<Pair<IFileItem, bool>> getAllChildren() {
            var children = isDirectory() ? getChildren() : null;
            var items = (children ?? new List<FileX>()).Select(c => new Pair<IFileItem, bool>(new FileXitem(c, false), false)).ToList();
            return new FilterableList<Pair<IFileItem, bool>>(items);
        }

        public bool removeChildren(SimpleUiScreen ui, FilterableList<Pair<IFileItem, bool>> allItems, IEnumerable<Pair<IFileItem, bool>> itemsToRemove) {
            var toRemove = itemsToRemove.ToList();
            if (toRemove.Count == 0) return false;
            DialogBoxOverlayV2.show("Delete", "Delete " + toRemove.Count + " item(s)?", "Delete", () => {
                foreach (var item in toRemove) {
                    if (item.first is FileX file && file.delete(true)) allItems.Remove(item);
                }
                allItems.refreshList();
            });
            return true;
        }
    }
}
