/*
 * Hooks that a list screen calls so the owner of a list of T can take over add, remove, select,
 * toggle, click and search handling. Every hook except the search filter returns a bool saying
 * whether the owner handled the event; false leaves the event to the screen's own behaviour. The
 * search filter instead judges one element at a time against the current search string and decides
 * whether that element stays visible.
 */
using RenraVo.SimpleUi.Util;
using System.Collections.Generic;

namespace RenraVo.SimpleUi.UI.ListUi
{
    /// <summary>
    /// The add and remove hooks receive the FilterableList itself, so a handler that returns true
    /// can work on the list it was given. onItemsSelected and onItemToggleRequest see only the
    /// items, and onSingleItemClicked sees a single item. A minimal implementation returns false
    /// from the five bool hooks and true from onSearchFilterRequest. That leaves every event to the
    /// screen and keeps every element shown whatever the search string is.
    /// </summary>
    public interface CrudListEvents<T>
    {
        /// <summary>
        /// <para>Is called, when user clicked the button that requests to add a new item to the list.</para>
        /// 
        /// <para>If this method returns true, that means the event is handled.</para>
        /// 
        /// <para>If this method returns false, the screen will display a file selection screen. The
        /// chosen file will be passed to this class.</para>
        /// 
        /// <para>If you don't want to handle this event by your own, just return false.</para>
        /// </summary>
        bool onAddRequest(SimpleUiScreen ui, FilterableList<T> l);

        /// <summary>
        /// <para>Is called, when user clicked the button that requests to remove selected items.</para>
        /// 
        /// <para>If this method returns true, that means the event is handled.</para>
        /// 
        /// <para>If this method returns false, the screen will display a warning which requests a final remove-confirm by the user.</para>
        /// 
        /// <para>If you don't want to handle this event by your own, just return false.</para>
        /// </summary>
        bool onRemoveRequest(SimpleUiScreen ui, FilterableList<T> l, IEnumerable<T> itemsToRemove);

        /// <summary>
        /// <para>Is called, when the user finished selecting all items (Click on done button).</para>
        /// 
        /// <para>This methods only has a effect, if the UI is in selection mode.</para>
        /// 
        /// <para>If this method returns true, that means the event is handled.</para>
        /// 
        /// <para>If this method returns false, the screen will close and call the corresponding callback.</para>
        /// 
        /// <para>If you don't want to handle this event by your own, just return false.</para>
        /// </summary>
        bool onItemsSelected(SimpleUiScreen ui, IEnumerable<T> selectedItems);

        /// <summary>
        /// <para>Is called, when user toggles/switches an item.</para>
        /// 
        /// <para>If this method returns true, that means the event is handled.</para>
        /// 
        /// <para>If you don't want to handle this event by your own, just return false.</para>
        /// </summary>
        bool onItemToggleRequest(SimpleUiScreen ui, T toggeledItem, bool newToggleState);

        /// <summary>
        /// Is called when user clicks on an item. 
        /// If this method returns true, that means the event is handled - otherwise false.
        /// 
        /// If you don't want to handle this event by your own, just return false.
        /// </summary>
        bool onSingleItemClicked(SimpleUiScreen ui, T clickedItem);


		/// <summary>
		/// <para>Is called when this list is searched.</para>
		/// 
		/// <para>If the item should be displayed for the given search string, return true. Otherwise false.</para>
		/// </summary>
    	bool onSearchFilterRequest(T elem, string searchString);
    }
}
