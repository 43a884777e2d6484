/*
 * Describes list entries by title, subtext and icon path. It extends this for file-tree nodes that
 * filter themselves by a set of extensions, create and remove children, and list their children
 * paired with a bool.
 */
using System.Collections.Generic;
using UnityEngine;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.FM;

namespace RenraVo.SimpleUi.UI.ListUi
{
    public interface CrudListItem
    {
        string getTitle();
        string getSubtext();
        string getIconPath();
    }

    public interface IFileItem : CrudListItem
    {
        bool isAllowedInFileList(HashSet<string> allowedExtensions);
        bool createNewChild(SimpleUiScreen ui);
        FilterableList<Pair<IFileItem, bool>> getAllChildren();
        bool removeChildren(SimpleUiScreen ui, FilterableList<Pair<IFileItem,bool>> allItems, IEnumerable<Pair<IFileItem,bool>> itemsToRemove);
    }
}
