/*
 * Builds and recycles project list rows whose model pairs a Project with a bool selection flag,
 * leaving prefab name, status text and click reactions to the online and local subclasses.
 * Clicking a row's left icon selects it: the checked icon shows, the row's main buttons are
 * redirected to deselect it, and the flag change is broadcast. Rows also listen on the event bus
 * for project status updates and for multi-select broadcasts carrying the whole list, redrawing
 * their icons from the flags.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine.UI;
using UcHoloplayer.DataModel;
using ZentaFen;

namespace GalroLia.UI
{
	internal class OnlineProjItemVelvatro : ListUiItemForProject
	{
		private const string prefabName = "OnlineProjItemVelvatro";
		internal override string getPrefabName ()
		{
			return prefabName;
		}
		internal override void onProjectClicked (SimpleUiScreen ui, Pair<Project, bool> model)
		{
			MenuOverlayV2.show<PopupOnlineProjListVelvatro> (new PopupOnlineProjListVelvatro (ui, model.first));
		}
		internal override void onProjectMenuClicked (SimpleUiScreen ui, Pair<Project, bool> model)
		{
			MenuOverlayV2.show<PopupOnlineProjListVelvatro> (new PopupOnlineProjListVelvatro (ui, model.first));
		}
		internal override string getProjStatusText (Pair<Project, bool> proj)
		{
			return "Last modifed at " + proj.first.getModifiedAtDate ();
		}
		internal override void onLeftButtonClicked(Pair<Project,bool> item)
		{
			EventBus.Broadcast (EVENT_LEFT_ICON_CLICKED_ONLINE,item);
		}
	}

	/// <summary>
	/// Velvatro adds a long tab press for the dialog popup window to this class.
	/// </summary>
	internal abstract class ListUiItemForProject : ListUiItem<Pair<Project,bool>>
	{
		/// <summary>
		/// These strings are the event bus names, so a broadcaster and its listeners must use the
		/// same value; changing one text changes which handlers fire.
		/// </summary>
		internal static string EVENT_LEFT_ICON_CLICKED_ONLINE = "Left icon of an online project is clicked";
		internal static string EVENT_LEFT_ICON_CLICKED_LOCAL = "Left icon of a local project is clicked";
		internal static string EVENT_MULTI_SELECT_ACTIVE_ONLINE = "Multiselect online is active";
		internal static string EVENT_MULTI_SELECT_ACTIVE_LOCAL = "Multiselect local is active";

		/// <summary>
		/// Widget references are cached on this item when the prefab is first built and reused by
		/// later setupUi calls that pass the same object back.
		/// </summary>
		private Text projectName;
		private Text detailsText;
		private Button projectButton;
		private Button projectMenuButton;
		private Button mutliSelectMode_icon;
		private Button mutliSelectMode_iconWrapper;
		private Button normalMode_icon;
		internal abstract string getProjStatusText (Pair<Project, bool> proj);
		internal abstract string getPrefabName ();
		internal abstract void onProjectClicked (SimpleUiScreen ui, Pair<Project,bool> model);
		internal abstract void onProjectMenuClicked (SimpleUiScreen ui, Pair<Project,bool> model);
		internal abstract void onLeftButtonClicked (Pair<Project,bool> item);
		/// <summary>
		/// Returns the row object, building it from the prefab when reusableObj is null and
		/// rebinding its cached widgets otherwise. Handlers are recreated on every call so they
		/// capture the current proj, which is why each button's click action is set again in the
		/// reuse branch.
		/// </summary>
		public GameObject setupUi (GameObject reusableObj, SimpleUiScreen ui, SimpleUiFactory f, Pair<Project,bool> proj)
		{
			UnityAction<GameObject> onProjectButtonClicked = (a) => {
				onProjectClicked (ui, proj);
			};
			UnityAction<GameObject> onProjectMenuButtonClicked = (a) => {
				onProjectMenuClicked (ui, proj);
			};
			UnityAction<GameObject> onSelectedIconClicked = (a) => {
				onSelectedActiveClicked(proj,onProjectButtonClicked,onProjectMenuButtonClicked,reusableObj,f);
			};

			// Bound to plain clicks on the default left icon and the empty square, this enters
			// selection: both main buttons now deselect the row instead of opening it, the checked
			// icon replaces the default one, the flag becomes true and the change is broadcast.
			UnityAction<GameObject> onLongTimeProjectButtonClicked = (a) => {
				projectButton.setOnClickAction(b => {
					onSelectedActiveClicked(proj,onProjectButtonClicked,onProjectMenuButtonClicked,reusableObj,f);
				});
				projectMenuButton.setOnClickAction(c => {
					onSelectedActiveClicked(proj,onProjectButtonClicked,onProjectMenuButtonClicked,reusableObj,f);
				});
				multiSelectedActivate(true);
				proj.setSecond(true);
				onLeftButtonClicked(proj);
			};

			if (reusableObj == null) {
				reusableObj = IO.loadPrefab(getPrefabName());
				var map = reusableObj.createUiInjectionLinkMap();
				projectName = map.setupText ("ProjectName", proj.first.name);
				detailsText = map.setupText ("ProjStatusText", getProjStatusText (proj));
				projectButton = map.setupButton ("ProjectButton", onProjectButtonClicked);
				projectMenuButton = map.setupButton ("ProjMenuButton", onProjectMenuButtonClicked);
				normalMode_icon = map.setupButton ("default-left-button", onLongTimeProjectButtonClicked);
				mutliSelectMode_icon = map.setupButton ("icon-check-selected", onSelectedIconClicked);
				mutliSelectMode_iconWrapper = map.setupButton ("icon-square-left", onLongTimeProjectButtonClicked);
				multiSelectedActivate(proj.second);
				activateLeftSquareIconIfNeeded(true);
			} else {
				projectName.text = proj.first.name;
				detailsText.text = getProjStatusText (proj);
				projectButton.setOnClickAction (onProjectButtonClicked);
				projectMenuButton.setOnClickAction (onProjectMenuButtonClicked);
				mutliSelectMode_icon.setOnClickAction (onSelectedIconClicked);
				normalMode_icon.setOnClickAction (onLongTimeProjectButtonClicked);
				mutliSelectMode_iconWrapper.setOnClickAction (onLongTimeProjectButtonClicked);
				multiSelectedActivate(proj.second);
				activateLeftSquareIconIfNeeded(true);
			}
			// Removing first means a recycled row does not keep a status handler bound to the
			// project it showed before.
			EventBus.RemoveEventListener (reusableObj, "Update project status");

			EventBus.AddEventListener<Project, string> (reusableObj, "Update project status", (eventProj, statusMsg) => {
				if (eventProj.Equals (proj.first)) {
					updateProjStatusIfNeeded(proj.first, eventProj);
					// A null or empty message falls back to the subclass status text.
					detailsText.text = (statusMsg.isNullOrEmpty ()) ? getProjStatusText (proj) : statusMsg;
					projectName.text = eventProj.name;
				}
			});
			// Each list listens on its own multi-select event; the payload is the full list, and
			// the empty square shows only while at least one entry in it is selected.
			if(this is OnlineProjItemVelvatro)
			{
				EventBus.RemoveEventListener (reusableObj, EVENT_MULTI_SELECT_ACTIVE_ONLINE);
				EventBus.AddEventListener<FilterableList<Pair<Project,bool>>> (reusableObj, EVENT_MULTI_SELECT_ACTIVE_ONLINE, (onlineProjects) => {
					var selectedItems = onlineProjects.Where(x => x.second == true).ToList();
					mutliSelectMode_icon.gameObject.aEx_SetActive(proj.second);
					activateLeftSquareIconIfNeeded(!selectedItems.isNullOrEmpty());
				});
			}
			else
			{
				EventBus.RemoveEventListener (reusableObj, EVENT_MULTI_SELECT_ACTIVE_LOCAL);
				EventBus.AddEventListener<FilterableList<Pair<Project,bool>>> (reusableObj, EVENT_MULTI_SELECT_ACTIVE_LOCAL, (localProjects) => {
					var selectedItems = localProjects.Where(x => x.second == true).ToList();
					mutliSelectMode_icon.gameObject.aEx_SetActive(proj.second);
					activateLeftSquareIconIfNeeded(!selectedItems.isNullOrEmpty());
				});
			}

			if (proj.first.status.Equals(HoloStatus.PENDING_UPLOAD))
			{
				ProjectStatusManager.setProjToPendingUpload (proj.first);
			}
			return reusableObj;
		}

		/// <summary>
		/// With global multi-select on, the empty square follows activateEmptySquare and the
		/// default icon shows only if the square is not active in the hierarchy, so an inactive
		/// parent also brings the default icon back. With it off, the square is hidden and the
		/// default icon shown.
		/// </summary>
		private void activateLeftSquareIconIfNeeded(bool activateEmptySquare)
		{
			if(MultiSelectHelper.instance(true)._isMultiSelectActive)
			{
				if(this is OnlineProjItemVelvatro)
				{
					this.mutliSelectMode_iconWrapper.gameObject.aEx_SetActive(activateEmptySquare);
					this.normalMode_icon.gameObject.SetActive(!this.mutliSelectMode_iconWrapper.gameObject.activeInHierarchy);
				}
				else if(this is LocalProjItemVelvatro)
				{
					this.mutliSelectMode_iconWrapper.gameObject.aEx_SetActive(activateEmptySquare);
					this.normalMode_icon.gameObject.SetActive(!this.mutliSelectMode_iconWrapper.gameObject.activeInHierarchy);
				}
			}
			else
			{
				this.mutliSelectMode_iconWrapper.gameObject.aEx_SetActive(false);
				this.normalMode_icon.gameObject.aEx_SetActive(true);
			}
		}

		/// <summary>
		/// Leaves selection for this row, restoring the open and menu click handlers and
		/// broadcasting the cleared flag.
		/// </summary>
		private void onSelectedActiveClicked(Pair<Project,bool> proj, UnityAction<GameObject> onProjectButtonClicked, UnityAction<GameObject> onProjectMenuButtonClicked, GameObject reusableObj, SimpleUiFactory f)
		{
			multiSelectedActivate (false);
			projectButton.setOnClickAction (onProjectButtonClicked);
			projectMenuButton.setOnClickAction (onProjectMenuButtonClicked);
			proj.setSecond(false);
			onLeftButtonClicked (proj);
		}

		private void multiSelectedActivate(bool isChecked)
		{
			normalMode_icon.gameObject.SetActive(!isChecked);
			mutliSelectMode_icon.gameObject.aEx_SetActive(isChecked);
		}

		/// <summary>
		/// Projects that compare equal can still differ in status; the list's copy takes the
		/// event's status and the mismatch is logged as an error.
		/// </summary>
		private static void updateProjStatusIfNeeded(Project tour, Project eventProj)
		{
			if (tour.status != eventProj.status) {
				Log.e ("tour.status != eventProj status, will change tour.status with eventProj.status, proj: " + tour);
				tour.status = eventProj.status;
			}
		}
	}
}
