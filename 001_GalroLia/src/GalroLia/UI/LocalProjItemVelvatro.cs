/*
 * List row for a project stored on the device: tapping opens its detail screen once its slide
 * container has loaded, the menu button opens the local project popup, and the left icon
 * broadcasts the local left-icon event.
 */
using UnityEngine;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine.UI;
using UcHoloplayer.DataModel;
using ZentaFen;

namespace GalroLia.UI
{
	internal class LocalProjItemVelvatro : ListUiItemForProject
	{
		private const string prefabName = "LocalProjItemVelvatro";
		internal override string getPrefabName ()
		{
			return prefabName;
		}
		internal override void onProjectClicked (SimpleUiScreen ui, Pair<Project, bool> model)
		{
			// The loaded container is not used; the screen is opened inside MainThread.Invoke so
			// it happens on the main thread.
			TourManager.getSlideContainerAsync (model.first, (sc) => {
				MainThread.Invoke (() => {
					ui.show (new VelvatroProjDetailScreenV3 (model.first), removeOldScreenFromHistory: false);
				});
			});
		}
		internal override void onProjectMenuClicked (SimpleUiScreen ui, Pair<Project, bool> model)
		{
			MenuOverlayV2.show<PopupProjListVelvatro> (new PopupProjListVelvatro (ui, model.first));
		}
		internal override string getProjStatusText (Pair<Project, bool> proj)
		{
			return proj.first.getSubtext ();
		}
		internal override void onLeftButtonClicked(Pair<Project,bool> item)
		{
			EventBus.Broadcast (EVENT_LEFT_ICON_CLICKED_LOCAL,item);
		}
	}
}
