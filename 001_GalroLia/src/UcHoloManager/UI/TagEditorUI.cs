using System.Collections.Generic;
using GalroLia.Algorithms;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.Controller;
using UnityEngine;

namespace UcHoloManager.UI
{
    /**
     * Check list of labels (tags), checked where a label is in use. Each change broadcasts all labels with their
     * check state as AlgoFloorplanManagerHud.EVENT_ON_ITEM_SELECTED_PLACEHOLDER, which the slide and filter screens handle.
     */
    public class TagEditorUI : UiScreen, CrudListEvents<Pair<TagItem, bool>>
    {
        private readonly FilterableList<Pair<TagItem, bool>> tags;
        private readonly string title;

        public TagEditorUI(List<Pair<Label, bool>> labels, string title)
        {
            this.title = title;
            this.tags = new FilterableList<Pair<TagItem, bool>>(labels.ConvertAll(x => new Pair<TagItem, bool>(new TagItem(x.first), x.second)));
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            target.aEx_addChild(getCrudList(ui, f));
        }

        public GameObject getCrudList(SimpleUiScreen ui, SimpleUiFactory f)
        {
            var config = new CrudListFactory.CrudListConfig(true, false, false);
            config.enableInstantSelection = true;
            return f.newCrudList<TagItem>(ui, this, tags, title, config);
        }

        public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<TagItem, bool>> selectedItems)
        {
            EventBus.Broadcast<IEnumerable<Pair<TagItem, bool>>>(AlgoFloorplanManagerHud.EVENT_ON_ITEM_SELECTED_PLACEHOLDER, tags);
            return true;
        }

        public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<TagItem, bool>> l)
        {
            return true;
        }

        public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<TagItem, bool>> l, IEnumerable<Pair<TagItem, bool>> itemsToRemove)
        {
            return true;
        }

        public bool onItemToggleRequest(SimpleUiScreen ui, Pair<TagItem, bool> toggeledItem, bool newToggleState)
        {
            return true;
        }

        public bool onSingleItemClicked(SimpleUiScreen ui, Pair<TagItem, bool> clickedItem)
        {
            return false;
        }

        public bool onSearchFilterRequest(Pair<TagItem, bool> elem, string searchString)
        {
            return searchString == null || elem.first.getTitle().ToLower().Contains(searchString.ToLower());
        }
    }
}
