/*
 * A popup that lists slides in a filterable list with a search box and passes the slide the user
 * taps to a callback. setupUiLinks stores the link map and builds one non-pooled
 * VelvatroRoomListItem per slide. It also re-filters the list on every keystroke, and a
 * LifecycleListener on the search field clears the search text and refreshes the list. Item clicks
 * reach this popup through the current screen, so the popup has to be the current screen while its
 * items are built.
 */
using System;
using System.Linq;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using RenraVo.SimpleUi.Controls;

namespace GalroLia.UI
{
    class PopupPickARoom : MenuOverlayV2
    {
        public FilterableList<Slide> roomsToShow;
        public Func<Slide, bool> onRoomSelected;
        public string listItemPrefabName;

        public PopupPickARoom(FilterableList<Slide> roomsToShow, Func<Slide, bool> onRoomSelected, string popupUiPrefabName = "PopupPickARoom", string listItemPrefabName = "VelvatroRoomListItem") : base(popupUiPrefabName)
        {
            this.roomsToShow = roomsToShow;
            this.onRoomSelected = onRoomSelected;
            this.listItemPrefabName = listItemPrefabName;
        }

        /// <summary>
        /// Null until setupUiLinks runs; the search and title members check it before they use it.
        /// </summary>
        private UiInjectionLinkMap uiLinks;
        private InputField getSearchInputField()
        {
            // Returns null while the link map is null or empty, and currentSearchString then gives
            // an empty string.
            return uiLinks.isNullOrEmpty() ? null : uiLinks.getTargetComp<InputField>(R.id.input_text);
        }

        private string currentSearchString
        {
            get
            {
                return getSearchInputField() != null ? getSearchInputField().text : string.Empty;
            }
        }

        /// <summary>
        /// A title set before setupUiLinks has run is silently ignored.
        /// </summary>
        public string uiTitle
        {
            set
            {
                if (uiLinks == null)
                {
                    return;
                }
                uiLinks.setupText(R.itemnames.UiTitle, value);
            }
        }

        public override void setupUiLinks(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, UiInjectionLinkMap map)
        {
            uiLinks = map;

            //-------- POPULATE ALL SHEETS NODES
            NonPooledFilterableListUi.createNonPooledListUi<Slide, VelvatroRoomListItem>(roomsToShow, ui, f, map.getGameObject(R.id.RoomContainer));

            // The prefab must contain the R.id.input_text field, because the result is used here
            // without a null check.
            getSearchInputField().onValueChanged.AddListener((a) =>
            {
                // Each change replaces the filter. The filter reads the field's current text,
                // drops null slides and keeps the rest by onSearchFilterRequest.
                roomsToShow.setFilter(delegate (Slide e) { return e != null ? onSearchFilterRequest(e.slideName, currentSearchString) : false; });
            });
            //--------
            getSearchInputField().gameObject.aEx_GetOrAddComponent<LifecycleListener>().setup(null, delegate { getSearchInputField().text = string.Empty; roomsToShow.refreshList(); }, null);
        }

        private bool onSearchFilterRequest(string slideName, string searchString)
        {
            // An empty search keeps every slide. Otherwise the match is a case-insensitive
            // substring test, e.g. "kit" matches "Kitchen".
            return searchString.isNullOrEmpty() || slideName.ToLower().Contains(searchString.ToLower());
        }

        /// <summary>
        /// If the room sits directly on a floorplan, the room itself is left out; otherwise its
        /// parent slide is left out. For a room R nested under node N of plan P, N is excluded and
        /// every other node in P.slideNodesV2 is returned.
        /// </summary>
        public static FilterableList<Slide> getNeighborRoomsOnSameSheet(Slide currentRoom)
        {
            var currentSlidesParent = currentRoom.getParentSlide();
            var currentSlideFpId = currentSlidesParent.isFloorplanSlide() ? currentRoom.sId : currentSlidesParent.sId;

            var neighborSlidesOnSamePlan = from s in currentRoom.getParentFloorplan().slideNodesV2
                                           where s.sId != currentSlideFpId
                                           select s;

            return new FilterableList<Slide>(neighborSlidesOnSamePlan.ToList());
        }

        /// <summary>
        /// title and button are stored when this item first builds a prefab, and the reuse branch
        /// writes to those same fields.
        /// </summary>
        class VelvatroRoomListItem : ListUiItem<Slide>
        {
            Text title;
            Button button;
            public GameObject setupUi(GameObject reusableObj, SimpleUiScreen ui, SimpleUiFactory f, Slide model)
            {
                var screen = ui.getCurrentScreenAs<PopupPickARoom>();
                var btnOnClick = new UnityEngine.Events.UnityAction<GameObject>((a) =>
                {
                    // The popup closes only when the callback returns true; a false result keeps
                    // it open.
                    if (screen.onRoomSelected(model))
                    {
                        ui.cancelAndCloseScreen();
                    }
                });

                if (reusableObj == null)
                {
                    reusableObj = IO.loadPrefab(screen.listItemPrefabName);
                    var animLinks = reusableObj.createUiInjectionLinkMap();

                    var showSlideName = model.slideName;
                    // Time-travel children show their readable timestamp instead of the slide
                    // name.
                    if (model.isTimetravelChild())
                    {
                        showSlideName = model.getReadableTimeStampString();
                    }

                    title = animLinks.setupText(R.id.room_name, showSlideName);
                    button = animLinks.setupButton(R.id.button_sheet_item, btnOnClick);
                }
                else
                {
                    title.text = model.slideName;
                    button.setOnClickAction(btnOnClick);
                }

                return reusableObj;
            }
        }
    }
}
