/*
 * A manual test screen with one button that loads mock slide data, keeps the floorplan slides and
 * opens PopupPickARoom over them. Picking a room toasts its name. If the room has child slide
 * nodes, another popup opens for them, titled with the room name.
 */
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using UcHoloplayer.DataModel;
using System.Linq;
using System.Collections.Generic;
using GalroLia.UI;
using RenraVo.SimpleUi.UI.ListUi;

namespace GalroLia.UI.tests
{
    [RequireComponent(typeof(SimpleUiScreen))]
    public class PopupPickARoomTests : MonoBehaviour, UiScreen 
    {
		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			var uiBox = f.newDefaultVerticalScreen(ui, target, "PopupPickARoomTests");

			uiBox.aEx_addChild(f.newButton("Show PopupPickARoom", (a) =>
			{
				var q = MockDataV2.loadSlideContainer("DefaultSlideJson/p3");
				var slidesOfSheet1 = q.slides.Filter(HoloModelExtensions.isFloorplanSlide);

                showRoomsUi(slidesOfSheet1, "All sheets of the project");
			}));
		}

        private static void showRoomsUi(IEnumerable<Slide> roomsToShow, string uiTitle)
        {
            var pickRoomUi = MenuOverlayV2.show(new PopupPickARoom(new FilterableList<Slide>(roomsToShow.ToList()), (r) =>
            {
                Toast.show("Selected " + r.slideName, 16, 1.5f);
                // Recurses on the child nodes, so each level of nesting gets its own popup.
                if (!r.slideNodesV2.isNullOrEmpty())
                {
                    showRoomsUi(r.slideNodesV2, (string.Empty + r.slideName));
                }
                // Returning false leaves the current popup open.
                return false;
            }));
            pickRoomUi.uiTitle = uiTitle;
        }
    }
}
