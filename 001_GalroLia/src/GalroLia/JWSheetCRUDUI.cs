/*
 * Builds a filterable, selectable list of a slide container's floorplan slides and handles that
 * list's events. The constructor wraps each floorplan slide in a SheetCheckListItem paired with
 * false. createUi passes that list to CrudListFactory and registers this object as its event
 * handler. Adding closes this screen and opens ChooseFloorplanUIV2. Removing takes each slide off
 * the holo and out of the list, and a confirmed selection is passed to the callback given to the
 * constructor.
 */
using System;
using RenraVo.SimpleUi;
using System.Collections.Generic;
using UcHoloplayer.DataModel;
using ZentaFen;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace GalroLia
{
    /// <summary>
    /// Lets you add, remove and select sheets
    /// </summary>
    public class JWSheetCRUDUI : UiScreen, CrudListEvents<Pair<SheetCheckListItem, bool>>
    {
        private Func<SimpleUiScreen, IEnumerable<Pair<SheetCheckListItem, bool>>, bool> onSelectionDone;

        private FilterableList<Pair<SheetCheckListItem, bool>> sheets;
        private SlideContainer slideContainer;
        bool allowMultiSelect = true;
        bool isCreateAllowed = true;
        bool isDeleteAllowed = true;
        Project project;

        public JWSheetCRUDUI(Project project, SlideContainer slideContainer, Func<SimpleUiScreen, IEnumerable<Pair<SheetCheckListItem, bool>>, bool> onItemsSelected)
        {
            this.project = project;
            this.slideContainer = slideContainer;
            List<Slide> slides = slideContainer.getFloorplanSlides();
            // Every pair starts with its second value false, and every item uses the same icon
            // path.
            sheets = new FilterableList<Pair<SheetCheckListItem, bool>>(
                slides.ConvertAll(x => new Pair<SheetCheckListItem, bool>(
                    new SheetCheckListItem(x, "UcSimpleUi/SimpleUi/Icons/white/toolbar/download11"), false)));
            this.onSelectionDone = onItemsSelected;
        }


        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            // Nothing shown here changes these three fields from true, so the list always allows
            // multi-select, create and delete.
            var config = new CrudListFactory.CrudListConfig(allowMultiSelect: allowMultiSelect, allowCreate: isCreateAllowed, allowDelete: isDeleteAllowed);
            target.aEx_addChild(CrudListFactory.newCrudList<SheetCheckListItem>(f, ui, this, sheets, "Available Sheets", config));
        }

        public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<SheetCheckListItem, bool>> l)
        {
            // Returns true without changing l, so no sheet is added to this list here; the chooser
            // screen replaces this one.
            ui.saveAndCloseScreen();
            ui.show(new ChooseFloorplanUIV2(project, slideContainer));
            return true;
        }

        public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<SheetCheckListItem, bool>> selectedItems)
        {
            // With no callback given, selection is reported as not handled (false).
            if (onSelectionDone != null) return onSelectionDone(ui, selectedItems);
            return false;
        }

        public bool onItemToggleRequest(SimpleUiScreen ui, Pair<SheetCheckListItem, bool> toggeledItem, bool newToggleState) { return true; }

        public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<SheetCheckListItem, bool>> l, IEnumerable<Pair<SheetCheckListItem, bool>> itemsToRemove)
        {
            // For each item, its slide is removed from the holo before the pair is removed from
            // the list.
            itemsToRemove.ForEach(item => { item.first.rootSlide.removeSlideFromHolo(); l.Remove(item); });
            return true;
        }

        public bool onSearchFilterRequest(Pair<SheetCheckListItem, bool> elem, string searchString)
        {
            string name = elem.first.rootSlide.slideName;
            // If either the slide name or the search text is null or empty, the item passes the
            // filter. Otherwise the match is a case-insensitive substring test; for example,
            // "Level 2" with "lev" compares "level 2" to "lev" and passes.
            if (!name.isNullOrEmpty() && !searchString.isNullOrEmpty())
            {
                return name.ToLower().Contains(searchString.ToLower());
            }
            return true; 
        }

        public bool onSingleItemClicked(SimpleUiScreen ui, Pair<SheetCheckListItem, bool> clickedItem)
        {
            return true;
        }

    }

    /// <summary>
    /// Title and subtext are read from rootSlide on each call, so later changes to the slide's name
    /// or description show the next time the list asks.
    /// </summary>
    public class SheetCheckListItem : CrudListItem
    {
        public string icon;
        public Slide rootSlide;

        public SheetCheckListItem(Slide rootSlide, string icon) 
        {
            this.rootSlide = rootSlide;
            this.icon = icon;
        }

        public string getTitle()
        {
            return rootSlide.slideName;
        }

        public string getIconPath()
        {
            return icon;
        }

        public string getSubtext()
        {
            return rootSlide.slideDescription;
        }
    }
}
