/*
 * Builds a screen that lists the projects on the device, with header and footer prefabs for
 * settings, refresh, search, login, new project and online projects, and serves as the event
 * handler of the list it creates. All of these actions work on the one FilterableList returned by
 * ProjectStatusManager.getTours(). Search changes that list's filter, and onSearchFilterRequest
 * decides for each item whether it is shown. A lifecycle listener on the target starts a web sync
 * and re-registers a floorplan event when the screen is enabled or disabled. Each row subscribes
 * to project events on the EventBus, so its icon and texts follow status changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UcHoloplayer.DataModel;
using ZentaFen;
using ZentaFen.Controller;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.ListUi;
using UcHoloplayer.UI;
using GalroLia.Osc;
using GalroLia.UI;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using System.Collections.Generic;
using System;
using System.Linq;
using JalmeRia;
using UcGoogleAnalytics;
using ZentaFen.BusinessLogic;

namespace GalroLia {
	[Obsolete("Use VelvatroProjectListV3 instead")]
	public class ProjectMainListV2 : MonoBehaviour, UiScreen, CrudListEvents<Pair<Project,bool>> {
		/// <summary>
		/// Panel that shows the "no projects" message. It is created on the first
		/// setupTextNoProjectsPanel call and reused after that.
		/// </summary>
		private GameObject horizontalPanelTextNoProj;
		/// <summary>
		/// Set by the search text "debug mode" in any letter case and reset on every filter call.
		/// While it is true, clicking a row sends a debug code instead of opening the details
		/// screen.
		/// </summary>
		private bool debugMode = false;

		/// <summary>
		/// Reuses the component if the screen's GameObject already has one, then returns whatever
		/// ui.show reports.
		/// </summary>
		public static bool showProjectMainList(SimpleUiScreen ui) {
			ProjectMainListV2 projectMainListGO = ui.gameObject.aEx_GetOrAddComponent<ProjectMainListV2>();
			return ui.show(projectMainListGO);
		}

		/// <summary>
		/// The header, the footer and the row callback must be stored in config before newCrudList
		/// runs further down. The lambdas capture projectList, so every button acts on the same
		/// list object the CrudList displays.
		/// </summary>
		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target){
			ui.lastScreenCanBeClosed = false;
			FilterableList<Pair<Project,bool>> projectList = ProjectStatusManager.getTours();
			// onUiForItemUpdated calls registerEvents each time the list binds a row to a project,
			// so recycled rows move their bus listeners to the new project.
			CrudListFactory.CrudListConfig config = new CrudListFactory.CrudListConfig(false, false, false){
				singleSelectFooter = null,
				onUiForItemUpdated = registerEvents
			};

			string title = "Projects On Device";

			//header
			UiInjectionLinkMap header = null;
			GameObject headerPrefab = IO.loadPrefab("ProjectMainListV2-header-JobWalk");
			config.header = headerPrefab;
			header = headerPrefab.createUiInjectionLinkMap();
			header.setupButton("button-settings", settings => {
				ui.show(JWSettingsScreenV2.newSettingsUiScreen());
			});

			header.setupButton("button-refresh", refreshButton => {
				UcGoogleAnalytics.AnalyticsHelper.TrackScreenEvent("JobListUI", "reload tours", string.Empty);

				// Refresh syncs only when the current list has entries. With an empty list,
				// pressing it only sends the analytics event.
				if(!projectList.isNullOrEmpty()){
					ZentaFen.Controller.SyncProjectListLogic.syncToursWithWebV2();
					TourSyncHelper.startUploadWhenInternetAvailableV2();
				}
			});

			header.setupText("title", title);

			// The search button toggles. The first press turns the header's Text into an
			// InputField. A second press finds the field already there and runs the reset path
			// with null.
			header.setupButton("button-search", searchButton => {
				string searchIcon = "UcSimpleUi/SimpleUi/Icons/white/toolbar/ic_search_white_48dp";
				Text t = target.GetComponentInChildren<Text>();
				// Read before aEx_GetOrAddComponent runs, because after that call the field would
				// always exist.
				bool isSearchInputFieldWasActive = t.gameObject.GetComponent<InputField>() != null;

				InputField inputField = t.gameObject.aEx_GetOrAddComponent<InputField>();
				// Runs on every text change. Empty or null text removes the field, restores the
				// search icon, puts the title back on the next update and clears the filter. Any
				// other text is lowercased, so typing "Abc" filters with "abc".
				UnityEngine.Events.UnityAction<string> onTextFieldChanged = searchString => {
					if(searchString.isNullOrEmpty()){
						// Reset back to original
						inputField.aEx_setEnabled(false);
						inputField.aEx_RemoveFromParent();
						searchButton.GetComponent<Image>().aEx_setImageSprite(searchIcon);
						target.execOnNextUpdate(() => {t.text = title;});
						searchString = null;
					}else{
						searchString = searchString.ToLower();
					}
					// Null entries are always hidden. Every other entry goes through
					// onSearchFilterRequest with the current string.
					projectList.setFilter(e => e != null ? onSearchFilterRequest(e,searchString) : false);
				};

				if(isSearchInputFieldWasActive){
					onTextFieldChanged(null);
					return;
				}

				// The field edits the existing header Text, so the typed query appears in place of
				// the title.
				inputField.textComponent = t;
				inputField.text="";
				inputField.Select();
				inputField.ActivateInputField();
				searchButton.GetComponent<Image>().aEx_setImageSprite("UcSimpleUi/SimpleUi/Icons/white/toolbar/ic_clear_white_48dp");
				inputField.onValueChanged.AddListener(onTextFieldChanged);
			});

			GameObject loginHorizontalPanel = header.getTargetComp<GameObject>("loginPanel");
			header.setupButton("button-login", loginManual => {
				// The connectivity check only shows a toast. It does not stop the login request
				// below.
				InternetConnectionHelper.hasInternet(hasInet => {
					if(!hasInet){
						Toast.show("no internet connection!", 16, 1.5f);
					}
				}, 1.5f);
				UcHoloplayer.UI.UserManager.Instance.getLoggedInUser(ui, user => {
					// Only after a user comes back does the login panel hide and the list refresh.
					if(user != null){
						loginHorizontalPanel.aEx_SetActive(false);
						refreshListUI(f, target, projectList);
					}
				});
			});
			loginHorizontalPanel.aEx_SetActive(!UcHoloplayer.UI.UserManager.Instance.isUserLoggedIn());

			//footer
			UiInjectionLinkMap footer = null;
			GameObject footerPrefab = IO.loadPrefab("ProjectMainListV2-footer-JobWalk");
			config.nonSelectFooter = footerPrefab;
			footer = footerPrefab.createUiInjectionLinkMap();
			// Shows the memory warning if needed, then opens the floorplan chooser.
			footer.setupButton("button-new", newProjectButton => {
				MemoryWarningUI.showMemoryWarningIfNeeded();
				ui.show(new ChooseFloorplanUIV2());
			});

			footer.setupButton("button-online", _ => { 
				UserManager.Instance.getLoggedInUser(ui, user => {
					projectList.refreshList();
					// Progress moves 0, then 90 after the online fetch, then 100 after the
					// write-permission filter, before the checklist screen opens.
					ProgressScreen.showProgress("online_proj_task", 0);
					SyncProjectListLogic.onOnlineProjectClickedV2(projectList, ui, onlineProjects => {
						ProgressScreen.showProgress("online_proj_task", 90);
						List<Pair<Project,bool>> onlineProjectsWithAccess = filterAccessToOnlineProjects(onlineProjects);
						ProgressScreen.showProgress("online_proj_task", 100);
						ui.show(new ProjectCheckListCRUD(onlineProjectsWithAccess, (fui, selectedItems) => {
							onDownloadProjectClicked(fui, selectedItems, (selectedProjects, isDownloadLayoutOnlyEnabled) => {
								// The false argument is passed as it is. When the download
								// finishes, the shown list refreshes.
								SyncProjectListLogic.OnOnlineProjectSelectedV3(projectList, selectedProjects, isDownloadLayoutOnlyEnabled, false, ()=>{
									projectList.refreshList();
								});
							});
						}, "UcHoloplayer/Icons/yellow/ic_cloud_download", "UcSimpleUi/SimpleUi/Icons/white/toolbar/download11", "UcSimpleUi/SimpleUi/Icons/white/toolbar/social24", "UcSimpleUi/SimpleUi/Icons/white/toolbar/eye50")
						);
					});
				});
			});
			
			// Passes this as the list's event handler. The no-projects panel is added to target
			// after the list.
			GameObject listUI = CrudListFactory.newCrudList<Project>(f, ui, this, projectList, title, config);
			target.aEx_addChild(listUI);
			setupTextNoProjectsPanel(target, f);

			// Checked only once, while the UI is built. When there are no local tours and no
			// projects the user may edit or read, the HDR info flag is reset and the create-tour
			// info screen is shown.
			if(ProjectStatusManager.getTours().isNullOrEmpty() && ProjectStatusManager.getAllProjCurrentUserAllowedToEditorRead().isNullOrEmpty()) {
				JobWalkSettings.setHDRInfoscreenShown(false);
				ui.show(new CreateTourInfoUI());
			}

			// On enable: the frame rate is capped at 24, login panel visibility is refreshed, and
			// the list is refreshed. The floorplan listener is then registered and a sync starts,
			// which refreshes the list again if target still exists. On disable, the listener is
			// removed and a sync starts without a callback.
			target.aEx_GetOrAddComponent<LifecycleListener>().setup(
				() => {
					Application.targetFrameRate = 24; // Setting target frame rate for all projects list
					loginHorizontalPanel.aEx_SetActive(!UserManager.Instance.isUserLoggedIn());
					refreshListUI(f, target, projectList);
					onEnableMainList(ui, target, () => {if(target != null){ refreshListUI(f, target, projectList); }});
				},
				() => {
					onDisableMainList(target, null);
				}, null);
		}
		
		/// <summary>
		/// Reloads the list data first, so the panel check below sees the current state.
		/// </summary>
		private void refreshListUI(SimpleUiFactory f, GameObject target, FilterableList<Pair<Project,bool>> projectList) {
			// update visible list	
			projectList.refreshList();

			// text under if no projs are visible
			setupTextNoProjectsPanel(target, f);
		}

		private void setupTextNoProjectsPanel(GameObject target, SimpleUiFactory f) {
			string noProjectTextMsg = ProjectStatusManager.getTextForNoProjects();
			// The panel is created and attached to target only once per component. Later calls
			// only replace its message text.
			if(this.horizontalPanelTextNoProj == null) {
				this.horizontalPanelTextNoProj = f.newHorizontalPanel(24,3);
				this.horizontalPanelTextNoProj.name = "NoProjTextGO";
				this.horizontalPanelTextNoProj.aEx_addChild(f.newText(noProjectTextMsg));
				f.initTransformStretchMiddle(this.horizontalPanelTextNoProj);
				this.horizontalPanelTextNoProj.SetActive(false);
				target.aEx_addChild(this.horizontalPanelTextNoProj);
			} else {
				Text noProjMsg = this.horizontalPanelTextNoProj.GetComponentInChildren<Text>();
				if(noProjMsg != null) {
					noProjMsg.text = noProjectTextMsg;
				}
			}

			// this does look bogus, but editor reveiews should be shown in the ui as well, and they are now evaluated with the ProjectStatusManager.getTours() and Main list was concentrated only with this function.
			FilterableList<Pair<Project,bool>> onlineProjectsWithAccess = ProjectStatusManager.getTours();
			List<Project> projCanEditAndReview = ProjectStatusManager.getAllProjCurrentUserAllowedToEditorRead();

			// The panel is active only when both lists are empty. For example, zero tours and one
			// reviewable project keep it hidden.
			bool hasProjects = onlineProjectsWithAccess.isNullOrEmpty() && projCanEditAndReview.isNullOrEmpty();
			this.horizontalPanelTextNoProj.aEx_SetActive(hasProjects);
		}

		/// <summary>
		/// Builds an icon button that runs the same online-project flow as the footer's online
		/// button, but without progress updates.
		/// </summary>
		private GameObject newOnlineProjectsButton(SimpleUiScreen ui, SimpleUiFactory f, CrudListFactory.CrudListConfig config, FilterableList<Pair<Project,bool>> shownList){
			return config.newIconButtonWithText(f,"UcSimpleUi/SimpleUi/Icons/white/ic_cloud_white","Online Projects", _ => {
				UserManager.Instance.getLoggedInUser(ui, user => {
					shownList.refreshList();

					SyncProjectListLogic.onOnlineProjectClickedV2(shownList, ui, onlineProjects => {
						List<Pair<Project,bool>> onlineProjectsWithAccess = filterAccessToOnlineProjects(onlineProjects);

						ui.show(new ProjectCheckListCRUD(onlineProjectsWithAccess, (fui, selectedItems) => {
							onDownloadProjectClicked(fui, selectedItems, (selectedProjects, isDownloadLayoutOnlyEnabled) => {
							SyncProjectListLogic.OnOnlineProjectSelectedV3(shownList, selectedProjects, isDownloadLayoutOnlyEnabled, false, ()=>{
									shownList.refreshList();
								});
							});
						}, "UcHoloplayer/Icons/yellow/ic_cloud_download", "UcSimpleUi/SimpleUi/Icons/white/toolbar/download11", "UcSimpleUi/SimpleUi/Icons/white/toolbar/social24", "UcSimpleUi/SimpleUi/Icons/white/toolbar/eye50")
						);
					});
				});
			});
		}

		/// <summary>
		/// Returns a new list of the pairs whose project has write permission, in their original
		/// order. The input list is not changed.
		/// </summary>
		static List<Pair<Project,bool>> filterAccessToOnlineProjects(List<Pair<Project,bool>> onlineProjects){
			List<Pair<Project,bool>> filteredOnlineProject = new List<Pair<Project,bool>>();
			onlineProjects.ForEach((Pair<Project,bool> p) => {
				if(p.first.hasWritePermission()){
					filteredOnlineProject.Add(p);
				}
			});
			return filteredOnlineProject;
		}

		/// <summary>
		/// If the "already shown" flag is set, the stored layout-only choice is reused with no
		/// dialog. Otherwise the dialog asks and the choice is stored. In both paths, onSelected
		/// runs only if saveAndCloseScreen returns true. Three selected items give "Start download
		/// of 3 project(s)".
		/// </summary>
		static void onDownloadProjectClicked(SimpleUiScreen ui, IEnumerable<Pair<CheckListItem,bool>> selectedItems, Action<List<Project>, bool> onSelected){
			string message = "Start download of " + selectedItems.Count() + " project(s)";

			if(JobWalkSettings.isDownloadLayoutOnlyEnabledAlreadyShown()){
				if(ui.saveAndCloseScreen()){
					// Takes the project out of each selected checklist item.
					List<Project> projects = selectedItems.Map(i => i.first.project).ToList();
					onSelected(projects, JobWalkSettings.isDownloadLayoutOnlyEnabled());
				}
			}else{
				ShowDownloadWarningDialogBox(message,
					downloadSelectedLayoutOnlyDB => {
						if(ui.saveAndCloseScreen()){
							List<Project> projects = selectedItems.Map(i => i.first.project).ToList();
						
							// Stores the answer so that a later download can reuse it once the
							// "already shown" flag is set.
							JobWalkSettings.enableDownloadLayoutOnly(downloadSelectedLayoutOnlyDB);

							onSelected(projects, JobWalkSettings.isDownloadLayoutOnlyEnabled());
						}
					}
				);
			}		
		}
		/// <summary>
		/// Full download invokes the callback with false and layout-only invokes it with true. Each
		/// info icon opens an overlay with its explanation. Cancel closes the dialog without
		/// calling the callback.
		/// </summary>
		static void ShowDownloadWarningDialogBox(string warningText, Action<bool> onDownloadClicked) {
			DialogBoxOverlay.showOverlay((dbUi, f, verticalPanel) => {
				GameObject dialogBoxGO = verticalPanel.aEx_addChild(IO.loadPrefab("DownloadWarningDialog"));

				//first gameobject
				UiInjectionLinkMap dbLinkMap = dialogBoxGO.createUiInjectionLinkMap();
				dbLinkMap.setupText("Caption", warningText);	

				dbLinkMap.setupButton("Button:downloadFullProject", b => {
					// Closes the dialog first, so the callback runs with the overlay already
					// closing.
					dbUi.saveAndCloseScreen();
					onDownloadClicked?.Invoke(false);
				});

				string message ="This includes all the content in your ZenteRio Project";

				dbLinkMap.setupButton("Image-Info1", i => {

					TransparentOverlay.showOverlay((o_ui, o_f, o_target) => {
						o_target.aEx_addChild(f.newTextCaption(message, Color.white));
					});

				});

				dbLinkMap.setupButton("Button:downloadProjectLayout", b => {
					dbUi.saveAndCloseScreen();
					onDownloadClicked?.Invoke(true);
				});

				string layoutMessage ="This includes only the sheets and location marks on your ZenteRio Project";

				dbLinkMap.setupButton("Image-Info2", i => {

					TransparentOverlay.showOverlay((o_ui, o_f, o_target) => {
						o_target.aEx_addChild(f.newTextCaption(layoutMessage, Color.white));
					});

				});


				// Saves the flag on every toggle, even if the dialog is cancelled afterwards.
				dbLinkMap.setupToggleCheckbox("checkbox", false, newValue => {
					JobWalkSettings.setIsDownloadLayoutOnlyEnabledAlreadyShown(newValue);
					return true;
				} );

				dbLinkMap.setupButton("Button:CANCEL", b => {
					dbUi.cancelAndCloseScreen();
				});
			});
		}

		/// <summary>
		/// Clears every OnChooseFloorplan listener, whatever object it is on, before adding one for
		/// mainListGO, so only one handler stays active. It then starts the sync and destroys the
		/// 360 camera connection. Always returns true.
		/// </summary>
		private static bool onEnableMainList(SimpleUiScreen ui, GameObject mainListGO, Action OnSyncToursWithWebDone) {
			EventBus.RemoveAllEventListenersForEvent("OnChooseFloorplan");
			EventBus.AddEventListener<string>(mainListGO, "OnChooseFloorplan", intentData => onChooseFloorplan(intentData,ui));
			triggerTourSyncAsSoonAsInetIsReady(OnSyncToursWithWebDone);

			GalroLia.Osc.Cam360Connection cam360Connection = GalroLia.Osc.Cam360Manager.getConnection();
			GalroLia.Osc.Cam360Manager.destroyInstance(cam360Connection);

			return true;
		}

		[Obsolete("Please you VelvatroProjectListV3")]
		private static bool triggerTourSyncAsSoonAsInetIsReady(Action OnSyncToursWithWebDone) {
			if(SystemHelper.isExecutingScriptInEditMode()){
				return false;
			}
			InternetConnectionHelper.waitForInternet(() => {
				ZentaFen.Controller.SyncProjectListLogic.syncToursWithWebV2();
				TourSyncHelper.startUploadWhenInternetAvailableV2();
				OnSyncToursWithWebDone?.Invoke();
			}, JobWalkSettings.getUploadSettingsWiFiOnlyEnabled());
			return true;
		}

		private static bool onDisableMainList(GameObject mainListGO, Action OnSyncToursWithWebDone) {
			// Removes only this GameObject's listener. A sync still starts here.
			EventBus.RemoveEventListener(mainListGO, "OnChooseFloorplan");
			triggerTourSyncAsSoonAsInetIsReady(OnSyncToursWithWebDone);
			return true;
		}

		private static void onChooseFloorplan(string intentData, SimpleUiScreen ui){
			// intentData is used as the path of the root directory passed to a new floorplan
			// chooser.
			FileX rootDir = new FileX(intentData);

			ChooseFloorplanUIV2 floorplanUI = new ChooseFloorplanUIV2();
			floorplanUI.chooseFloorplan(rootDir, ui);
		}

		private void registerEvents(CrudListItem project,Text name, Text descr, Image icon){
			// Listeners are keyed on the name Text's GameObject. Removing them first keeps a
			// recycled row from reacting to its previous project.
			removeProjectEventListeners(name.gameObject);
			addedProjectEventListeners(name.gameObject,project as Project, icon, name, descr);
			updatePendingUploadProj(project as Project);
		}

		private void updatePendingUploadProj(Project project) {
			// check if auto upload failed and project needs upload
			if(project.status.Equals(HoloStatus.PENDING_UPLOAD)){
				ProjectStatusManager.setProjToPendingUpload(project);
			}
		}

		private void addedProjectEventListeners(GameObject reusableObj, Project tour,Image image, Text mainText, Text subText) {
			// Both handlers react only when the event's project Equals this row's project. They
			// copy a differing status onto the row's project before updating the row. Only "Update
			// Project" also rewrites the name.
			EventBus.AddEventListener<Project,string>(reusableObj, "Update Project", (eventProj, statusMsg) => {
				if(eventProj.Equals(tour)){
					updateProjStatusIfNeeded(tour, eventProj);
					updateProjectUI(tour,image,mainText,subText,statusMsg);
				}
			});
			EventBus.AddEventListener<Project,string>(reusableObj, "Update project status", (eventProj, statusMsg) => {
				if(eventProj.Equals(tour)){
					updateProjStatusIfNeeded(tour, eventProj);
					changeSubText(tour,subText, statusMsg);
					image.sprite = ProjectStatusManager.getStatusImage(tour.status);
				}
			});
		}

		private static void updateProjStatusIfNeeded(Project tour, Project eventProj) {
			// Logs as an error whenever the row's project and the event's project disagree on
			// status.
			if(tour.status!=eventProj.status){
				Log.e("tour.status != eventProj status, will change tour.status with eventProj.status, proj: "+tour);
				tour.status=eventProj.status;
			}
		}

		private void updateProjectUI(Project tour, Image image, Text mainText, Text subText, string statusMsg){
			image.sprite = ProjectStatusManager.getStatusImage(tour.status);
			mainText.text= tour.name;
			changeSubText(tour, subText, statusMsg);
		}

		private static void changeSubText(Project tour,Text subText, string statusMsg = null){
			// Uses the project's own subtext when the message is null or empty.
			subText.text = statusMsg.isNullOrEmpty() ? tour.getSubtext() : statusMsg;
		}

		private static void removeProjectEventListeners(GameObject reusableObj){
			EventBus.RemoveEventListener(reusableObj,"Update Project");
			EventBus.RemoveEventListener(reusableObj,"Update project status");
		}
		
		//
		// ListUI Events
		//
		public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<Project,bool>> l){
			// Adding is declined. Remove and multi-select below also return false.
			return false;
		}
		public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<Project,bool>> l, IEnumerable<Pair<Project,bool>> itemsToRemove){
			return false;
		}
		public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<Project,bool>> selectedItems){
			return false;
		}
		/// <summary>
		/// Opens the details screen, or sends a debug code while debug mode is on. Always returns
		/// true.
		/// </summary>
		public bool onSingleItemClicked(SimpleUiScreen ui, Pair<Project,bool> clickedItem){
			Project project = clickedItem.first;
			if (debugMode) {
				ProjectDetails.sendDebugCode(ui, project);
			}else{
				ui.show(new HoloDetailsScreenV2(project));
			}
			return true;
		}

		/// <summary>
		/// Runs once for each item on every filter pass. It re-registers pending uploads and resets
		/// debugMode before matching. Matching is a lowercase substring test, and a null or empty
		/// search shows every allowed project. The exact text "debug mode" turns debug mode on and
		/// shows all allowed projects. For example, "site" keeps an allowed "Site A" and hides
		/// "Office".
		/// </summary>
		public bool onSearchFilterRequest(Pair<Project,bool> elem, string searchString){
			if((elem.first).isStatusPendingUpload()){
				updatePendingUploadProj(elem.first);
			}
			if(this.debugMode){ this.debugMode = false; }
			bool nameContainsFilter = searchString.isNullOrEmpty() || elem.first.name.ToLower().Contains(searchString.ToLower());
			bool projectIsNotYetCompleted = ProjectStatusManager.isAllowedInTheMainList(elem.first);
			if(searchString!=null){
				if(searchString.ToLower() == "Debug Mode".ToLower()){
					this.debugMode = true;
					return projectIsNotYetCompleted;
				}
				return projectIsNotYetCompleted && nameContainsFilter;
			}
			return projectIsNotYetCompleted;
		}
		public bool onItemToggleRequest(SimpleUiScreen ui, Pair<Project,bool> toggeledItem, bool newToggleState){
			// Toggle requests are always accepted.
			return true;
		}
	}
}
