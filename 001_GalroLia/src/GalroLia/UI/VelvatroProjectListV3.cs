/*
 * Shows two project lists with search, multi-selection and bulk actions: local projects read from
 * ProjectStatusManager, and online projects loaded for the logged-in user. createUi loads the
 * prefab, wires buttons and event listeners, and ends by calling onUserLoggedIn, which clears the
 * previous user's online list and starts loading and syncing. Each list entry is a Pair of a
 * project and a selection flag. Bulk actions read these flags, and only one list keeps selections
 * at a time. After most state changes, updateListUiFilters reapplies the search filter to both
 * lists, and refreshSearchUI then sets the empty-state and no-match panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZentaFen;
using ZentaFen.Controller;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using GalroLia.Algorithms;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using static HoloModelExtensions;
using static UcHoloplayer.RestV2ProjectsRoute;

namespace GalroLia.UI
{
    class VelvatroProjectListV3 : UiScreen
    {
        private const string velvatroProjectPrefabName = "VelvatroProjectListV3";
        private SimpleUiScreen ui;
        private UiInjectionLinkMap uiLinks;
        HoloUser currentUser;
        /// <summary>
        /// The bool in each pair is the multi-select flag. The list starts empty, is filled only
        /// through onNewOnlineProjectArrived, and is cleared when the user changes.
        /// </summary>
        private readonly FilterableList<Pair<Project, bool>> onlineProjects = new FilterableList<Pair<Project, bool>>(new List<Pair<Project, bool>>());

        /// <summary>
        /// Starts true until the connection listener reports otherwise. It gates every online load
        /// and chooses between the NotLoggedIn, NoOnlineProjectsLeft and NoInternetAvailable
        /// panels.
        /// </summary>
        bool isInternetAvailable = true;

        /// <summary>
        /// Pager for recent projects. Setting it to null makes the next loadNextRecentProjectsPage
        /// create a fresh pager, so refresh and user change restart paging.
        /// </summary>
        RecentProjectsList recentProjectsRequest;
        /// <summary>
        /// Stays null until the update checker reports an update. refreshAppUpdateUiVisibility
        /// shows the NewVersionReadyToDownload panel only when it is set.
        /// </summary>
        private AppUpdateInfo.Details appShouldBeUpdatedDetails;

        /// <summary>
        /// Evaluated on every access, so filters, counts and flag changes all go through whatever
        /// ProjectStatusManager.getTours() returns at that moment.
        /// </summary>
        private FilterableList<Pair<Project, bool>> localProjects => ProjectStatusManager.getTours();
        private GameObject noLocalProjectsMatch;
        private GameObject noOnlineProjectsMatch;

        private InputField getSearchInputField()
        {
            // Returns null before createUi has built uiLinks, so currentSearchString falls back to
            // an empty string and filters then match every allowed project.
            return uiLinks.isNullOrEmpty() ? null : uiLinks.getTargetComp<InputField>("SearchInput");
        }

        string currentSearchString => getSearchInputField() != null ? getSearchInputField().text : string.Empty;

        bool isSearching;

        /// <summary>
        /// Typing "debug mode" in any letter case makes onSearchFilterRequest skip name matching,
        /// so every project allowed in the main list is shown.
        /// </summary>
        bool debugCodeMode => currentSearchString != null && "debug mode" == currentSearchString.ToLower();

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            this.ui = ui;

            // uiLinks must be built here first, because every later step, including
            // updateListUiFilters and the refresh methods, looks up prefab elements through it.
            GameObject projectListWindow = target.aEx_addChild(IO.loadPrefab(velvatroProjectPrefabName), false);
            uiLinks = projectListWindow.createUiInjectionLinkMap();
            uiLinks.setupButton("SidebarButton", a => MenuOverlayV2.show<VelvatroSideBar>(new VelvatroSideBar(ui, false), "MenuOverlayV2"));

            // Filters are set before the list UIs are created on the next lines.
            updateListUiFilters();

            NonPooledFilterableListUi.createNonPooledListUi<Pair<Project, bool>, LocalProjItemVelvatro>(localProjects, ui, f, uiLinks.getGameObject("LocalProjects"));

            // Registered after the local list UI exists, because the listener captures the
            // LocalProjects GameObject to tell whether the screen is still alive.
            registerRefreshListenerWhenListContentChanges();

            NonPooledFilterableListUi.createNonPooledListUi<Pair<Project, bool>, OnlineProjItemVelvatro>(onlineProjects, ui, f, uiLinks.getGameObject("OnlineProjects"));

            // Every keystroke reapplies both filters and updates the search panels.
            getSearchInputField().onValueChanged.AddListener(a =>
            {
                updateListUiFilters();
            });

            GameObject searchPanel = uiLinks.getGameObject("SearchPanel");
            // Declared before assignment so the click handler below can reach its own button and
            // hide the button's parent.
            Button searchCloseButton = null;

            searchCloseButton = uiLinks.setupButton("SearchCloseButton", a =>
            {
                getSearchInputField().text = string.Empty;
                getSearchInputField().Select();
                getSearchInputField().ActivateInputField();
                searchCloseButton.gameObject.aEx_GetParent().aEx_SetActive(false);
                searchPanel.aEx_SetActive(true);
            });

            uiLinks.setupButton("DownloadButton", a =>
            {
                // Only logs when details are missing and still goes on to read updateUrl.
                if (appShouldBeUpdatedDetails == null) Log.e("AppUpdateDownloadButton visible but update details not available!");
                ShareHelper.openUrl(appShouldBeUpdatedDetails.updateUrl, false);
            });
            refreshAppUpdateUiVisibility();

            uiLinks.setupButton("LoginButton", a =>
            {
                loginUserIfNeeded();
            });

            uiLinks.getTargetComp<RefreshProjectListListener>("RefreshListListener").onRefreshRequest.AddListener(onRefreshRequest);

            // These locals are looked up but not used later in this method.
            // activateMultiSelectComponent and onLeftIconClicked look the footers up again by
            // name.
            GameObject localProjectsTour1 = uiLinks.getTargetComp<GameObject>("LocalProjectsWrapper1");
            GameObject localProjectsTour2 = uiLinks.getTargetComp<GameObject>("LocalProjectsWrapper2");
            GameObject onlineProjectsTour1 = uiLinks.getTargetComp<GameObject>("OnlineProjectsWrapper1");
            GameObject onlineProjectsTour2 = uiLinks.getTargetComp<GameObject>("OnlineProjectsWrapper2");
            GameObject noLoggedInUser = uiLinks.getTargetComp<GameObject>("NotLoggedIn");
            GameObject noOnlineProjectsLeft = uiLinks.getTargetComp<GameObject>("NoOnlineProjectsLeft");

            noLocalProjectsMatch = uiLinks.getTargetComp<GameObject>("NoLocalProjectsMatch");
            noOnlineProjectsMatch = uiLinks.getTargetComp<GameObject>("NoOnlineProjectsMatch");
            GameObject multiSelectedText = uiLinks.getTargetComp<GameObject>("multi-selected-text");
            GameObject multiSelectedOnlineFooter = uiLinks.getTargetComp<GameObject>("MultiSelectOnlineFooter");

            // DownloadFullProj and DownloadLayoutProj differ only in the flag passed to
            // enableDownloadLayoutOnly. Each clears every selected online item's flag before
            // starting its download, then hides the multi-select controls.
            uiLinks.setupButton("DownloadFullProj", a =>
            {
                MultiSelectHelper.instance(false)._isMultiSelectActive = false;
                JobWalkSettings.enableDownloadLayoutOnly(false);
                onlineProjects.ForEach(p => {
                    if (p.second)
                    {
                        p.setSecond(false);
                        PopupOnlineProjListVelvatro.downloadProject(p.first);
                    }
                });
                activateMultiSelectComponent(false);
            });
            uiLinks.setupButton("DownloadLayoutProj", a =>
            {
                MultiSelectHelper.instance(false)._isMultiSelectActive = false;
                JobWalkSettings.enableDownloadLayoutOnly(true);
                onlineProjects.ForEach(p => {
                    if (p.second)
                    {
                        p.setSecond(false);
                        PopupOnlineProjListVelvatro.downloadProject(p.first);
                    }
                });
                activateMultiSelectComponent(false);
            });

            GameObject multiSelectedLocalFooter = uiLinks.getTargetComp<GameObject>("MultiSelectLocalFooter");
            // Same pattern for the local list: selected projects are deselected, then either their
            // unneeded local files are removed or the project is deleted from the device.
            uiLinks.setupButton("ReduceLocalData", a =>
            {
                MultiSelectHelper.instance(false)._isMultiSelectActive = false;
                localProjects.ForEach(p => {
                    if (p.second)
                    {
                        p.setSecond(false);
                        AlgoCollectAllNotNeededFiles.deleteLocalDataFromProject(p.first, () => { });
                    }
                });
                activateMultiSelectComponent(false);
            });
            uiLinks.setupButton("RemoveFromDeviceButton", a =>
            {
                MultiSelectHelper.instance(false)._isMultiSelectActive = false;
                localProjects.ForEach(p => {
                    if (p.second)
                    {
                        p.setSecond(false);
                        ProjectStatusManager.deleteHoloFromDevice(p.first);
                    }
                });
                activateMultiSelectComponent(false);
            });



            uiLinks.setupButton("button-back", a => resetMultiSelectionMode());

            setupLoadMoreProjectsWhenEndOfOnlineProjectsListReached();

            uiLinks.setupButton("NewProjectButton", a => {
                MemoryWarningUI.showMemoryWarningIfNeeded();
                JobWalkStart.getMainScreen().show(new UploadProjectUIV2(
                    null, (proj, slideContainer) =>
                    {
                        ui.show(new ChooseFloorplanUIV2(proj, slideContainer));
                    }
                ));
            });

            // Ties onEnable and onDisable to the target's Unity lifecycle, so the update check and
            // user re-read happen each time the screen becomes active.
            target.aEx_GetOrAddComponent<LifecycleListener>().setup(onEnable, onDisable, null);

            EventBus.AddEventListener(target, ProjectStatusManager.EVENT_PROJECT_ADDED, () =>
            {
                refreshOnlineProjectListUi();
            }
            );
            EventBus.AddEventListener<HoloUser>(target, UserManager.EVENT_USER_CHANGED, (HoloUser user) =>
            {
                onUserLoggedIn(user);
            }
            );
            // Clears local selections unless online selection mode is already active, so the two
            // lists never hold selections together. Example: one local project selected, first
            // online icon clicked: the local flag is reset, one online item is selected, both
            // helper flags become true and the online footer shows a count of 1.
            EventBus.AddEventListener<Pair<Project, bool>>(target, ListUiItemForProject.EVENT_LEFT_ICON_CLICKED_ONLINE, (Pair<Project, bool> item) =>
            {
                if (MultiSelectHelper.instance(true)._onlineMultiSelectActivated == false)
                {
                    resetLocalProjectSelected();
                }
                List<Pair<Project, bool>> selected = onlineProjects.Where(x => x.second == true).ToList();
                MultiSelectHelper.instance(true)._onlineMultiSelectActivated = selected.isNullOrEmpty() ? false : true;
                MultiSelectHelper.instance(true)._isMultiSelectActive = selected.isNullOrEmpty() ? false : true;
                EventBus.Broadcast(ListUiItemForProject.EVENT_MULTI_SELECT_ACTIVE_ONLINE, onlineProjects);
                onLeftIconClicked(selected, true);
            }
            );
            // Mirrors the online handler. The &= leaves _onlineMultiSelectActivated true only
            // while no local item is selected, so any local selection ends online mode.
            EventBus.AddEventListener<Pair<Project, bool>>(target, ListUiItemForProject.EVENT_LEFT_ICON_CLICKED_LOCAL, (Pair<Project, bool> item) =>
            {
                if (MultiSelectHelper.instance(true)._onlineMultiSelectActivated == true)
                {
                    resetOnlineProjectSelected();
                }
                List<Pair<Project, bool>> selected = localProjects.Where(x => x.second == true).ToList();
                MultiSelectHelper.instance(true)._onlineMultiSelectActivated &= selected.isNullOrEmpty();
                MultiSelectHelper.instance(true)._isMultiSelectActive = selected.isNullOrEmpty() ? false : true;
                EventBus.Broadcast(ListUiItemForProject.EVENT_MULTI_SELECT_ACTIVE_LOCAL, localProjects);
                onLeftIconClicked(selected, false);
            }
            );

            // When the connection comes back and the screen is active, a full refresh runs. Going
            // offline only stores the state, and the panels change at the next refresh.
            InternetConnectionHelper.setupInternetAvailableListener(new object(), (newState) =>
            {
                isInternetAvailable = newState;
                if (isInternetAvailable && target.aEx_isActiveInHierarchy())
                {
                    onRefreshRequest();
                }
            }
            );

            // Applies the user who is already logged in, so the lists fill without waiting for
            // EVENT_USER_CHANGED.
            onUserLoggedIn(UserManager.InstanceV2(this).loggedInUser);
        }

        /// <summary>
        /// While searching, the no-match panels appear for empty lists and the regular empty-state
        /// panels are hidden. Otherwise both list refresh methods set the regular panels again.
        /// </summary>
        private void refreshSearchUI(bool searching)
        {
            isSearching = searching;

            if (noLocalProjectsMatch != null) noLocalProjectsMatch.aEx_SetActive(searching && localProjects.isNullOrEmpty());
            if (noOnlineProjectsMatch != null) noOnlineProjectsMatch.aEx_SetActive(searching && onlineProjects.isNullOrEmpty());

            if (searching)
            {
                if (!uiLinks.isNullOrEmpty())
                {
                    uiLinks?.getGameObject("NoLocalProjects").aEx_SetActive(false);
                    uiLinks?.getGameObject("NoOnlineProjectsLeft").aEx_SetActive(false);
                    uiLinks?.getGameObject("NoInternetAvailable").aEx_SetActive(false);
                }
            }
            else
            {
                refreshLocalProjectListUi();
                refreshOnlineProjectListUi();
            }
        }

        /// <summary>
        /// Used by the back button to leave multi-selection fully: both lists are deselected and
        /// the sidebar returns in place of the back button.
        /// </summary>
        void resetMultiSelectionMode()
        {
            resetOnlineProjectSelected();
            resetLocalProjectSelected();
            activateMultiSelectComponent(false);
        }

        private void activateMultiSelectComponent(bool activate)
        {
            uiLinks.getTargetComp<Button>("SidebarButton").gameObject.aEx_SetActive(!activate);
            uiLinks.getTargetComp<Button>("button-back").gameObject.aEx_SetActive(activate);
            uiLinks.getTargetComp<GameObject>("multi-selected-text").aEx_SetActive(activate);
            uiLinks.getTargetComp<GameObject>("MultiSelectOnlineFooter").aEx_SetActive(activate);
            uiLinks.getTargetComp<GameObject>("MultiSelectLocalFooter").aEx_SetActive(activate);
        }

        private void resetLocalProjectSelected()
        {
            // Broadcasts even when nothing was selected, so item views can leave selection mode.
            // The list is refreshed only if at least one flag was actually cleared.
            bool atLeastOneReset = false;
            localProjects.ForEach(x =>
            {
                if (x.second == true)
                {
                    x.setSecond(false);
                    atLeastOneReset = true;
                }
            });
            EventBus.Broadcast(ListUiItemForProject.EVENT_MULTI_SELECT_ACTIVE_LOCAL, localProjects);
            if (atLeastOneReset) localProjects.refreshList();
        }

        private void resetOnlineProjectSelected()
        {
            bool atLeastOneReset = false;
            onlineProjects.ForEach(x =>
            {
                if (x.second == true)
                {
                    x.setSecond(false);
                    atLeastOneReset = true;
                }
            });
            EventBus.Broadcast(ListUiItemForProject.EVENT_MULTI_SELECT_ACTIVE_ONLINE, onlineProjects);
            if (atLeastOneReset) onlineProjects.refreshList();
        }

        /// <summary>
        /// Shows only the footer of the list being selected from. Example: three local items
        /// selected gives the local footer, the back button and the text "3", with the sidebar
        /// hidden. An empty selection restores the sidebar.
        /// </summary>
        private void onLeftIconClicked(List<Pair<Project, bool>> selected, bool isOnlineProject)
        {
            if (isOnlineProject)
            {
                uiLinks.getTargetComp<GameObject>("MultiSelectOnlineFooter").aEx_SetActive(!selected.isNullOrEmpty());
                uiLinks.getTargetComp<GameObject>("MultiSelectLocalFooter").aEx_SetActive(false);
            }
            else
            {
                uiLinks.getTargetComp<GameObject>("MultiSelectOnlineFooter").aEx_SetActive(false);
                uiLinks.getTargetComp<GameObject>("MultiSelectLocalFooter").aEx_SetActive(!selected.isNullOrEmpty());
            }
            uiLinks.getTargetComp<Button>("button-back").gameObject.aEx_SetActive(!selected.isNullOrEmpty());
            uiLinks.getTargetComp<GameObject>("multi-selected-text").GetComponent<Text>().text = selected.Count().ToString();
            uiLinks.getTargetComp<GameObject>("multi-selected-text").aEx_SetActive(!selected.isNullOrEmpty());
            uiLinks.getTargetComp<Button>("SidebarButton").gameObject.aEx_SetActive(selected.isNullOrEmpty());
        }

        /// <summary>
        /// Dropping the pager makes the reload start again at the first page of recent projects.
        /// Entries already in onlineProjects stay, and duplicates are skipped when they arrive.
        /// </summary>
        private void onRefreshRequest()
        {
            Toast.show("Refreshing..", 16, 1.5f);
            recentProjectsRequest = null;
            asyncLoadOnlineProjectsForUser(currentUser);
            updateListUiFilters();
            startProjectSync();
        }

        private void startProjectSync()
        {
            // Syncing and pending uploads start only when at least one local project exists.
            if (!localProjects.isNullOrEmpty())
            {
                SyncProjectListLogic.syncToursWithWebV2();
                TourSyncHelper.startUploadWhenInternetAvailableV2(null);
            }
        }

        private void onEnable()
        {
            AppUpdateChecker.setupDefaultUpdateChecker("https://updates.example/downloads/jobWalkVersions.txt", onAppShouldBeUpdated, null);
            // Re-reads the logged-in user, so a login or logout made while the screen was hidden
            // is picked up when it returns.
            onUserLoggedIn(UserManager.InstanceV2(this).loggedInUser);
        }

        private void onAppShouldBeUpdated(AppUpdateInfo.Details appShouldBeUpdatedDetails)
        {
            this.appShouldBeUpdatedDetails = appShouldBeUpdatedDetails;
            refreshAppUpdateUiVisibility();
        }

        private void refreshAppUpdateUiVisibility()
        {
            uiLinks.getGameObject("NewVersionReadyToDownload").aEx_SetActive(appShouldBeUpdatedDetails != null);
        }

        private void loginUserIfNeeded()
        {
            UserManager.InstanceV2(this).getLoggedInUser(ui, onUserLoggedIn);
        }

        private void onDisable()
        {
        }

        /// <summary>
        /// A null user hides the online content through the refresh methods. Calling again with the
        /// same user only reapplies the filters.
        /// </summary>
        private void onUserLoggedIn(HoloUser user)
        {
            // Compares by reference, so any different HoloUser instance clears the online list and
            // reloads it.
            if (user != currentUser)
            {
                clearStateOfOldUser();
                currentUser = user;
                if (currentUser != null)
                {
                    asyncLoadOnlineProjectsForUser(currentUser);
                    startProjectSync();
                }
            }
            updateListUiFilters();
        }

        private void clearStateOfOldUser()
        {
            recentProjectsRequest = null;
            onlineProjects.Clear();
        }

        /// <summary>
        /// Online entries also need to be absent from the local list, so a project on the device
        /// appears only once.
        /// </summary>
        bool onSearchOnlineFilterRequest(Project first, string currentSearchString)
        {
            bool allowedInOnlineList = onSearchFilterRequest(first, currentSearchString);
            allowedInOnlineList &= !localProjects.ContainsProjectV2(first); // not in local list
            return allowedInOnlineList;
        }

        /// <summary>
        /// Both filters are always applied. The result is true only when both setFilter calls
        /// returned true.
        /// </summary>
        private bool updateListUiFilters()
        {
            bool refreshedFilteredLocalList = localProjects.setFilter(e => e != null ? onSearchFilterRequest(e.first, currentSearchString) : false);
            bool refreshedFilteredOnlineList = onlineProjects.setFilter(e => e != null ? onSearchOnlineFilterRequest(e.first, currentSearchString) : false);

            refreshSearchUI(!currentSearchString.isNullOrEmpty());

            return refreshedFilteredLocalList && refreshedFilteredOnlineList;
        }

        /// <summary>
        /// Also refreshes the local list contents. The refresh can fire the listener from
        /// registerRefreshListenerWhenListContentChanges, which acts only when the count has
        /// changed.
        /// </summary>
        private bool refreshLocalProjectListUi()
        {
            if (!uiLinks.isNullOrEmpty())
            {
                uiLinks.getGameObject("NotLoggedInNotification").aEx_SetActive(currentUser == null);
                uiLinks.getGameObject("NoLocalProjects").aEx_SetActive(localProjects.isNullOrEmpty());
                uiLinks.getGameObject("LocalProjects").aEx_SetActive(!localProjects.isNullOrEmpty());
            }
            return localProjects.refreshList();
        }

        /// <summary>
        /// Example: logged in, offline, no online projects shows NoInternetAvailable, while
        /// NotLoggedIn and NoOnlineProjectsLeft stay hidden because both need isInternetAvailable.
        /// </summary>
        private bool refreshOnlineProjectListUi()
        {
            if (!uiLinks.isNullOrEmpty())
            {
                uiLinks.getGameObject("NotLoggedIn").aEx_SetActive(currentUser == null && isInternetAvailable);
                uiLinks.getGameObject("OnlineProjects").aEx_SetActive(currentUser != null && onlineProjects.Count > 0);
                uiLinks.getGameObject("NoOnlineProjectsLeft").aEx_SetActive(currentUser != null && isInternetAvailable && onlineProjects.Count == 0);
                uiLinks.getGameObject("NoInternetAvailable").aEx_SetActive(!isInternetAvailable && onlineProjects.Count == 0);
            }

            return onlineProjects.refreshList();
        }

        private void registerRefreshListenerWhenListContentChanges()
        {
            // The count is captured once here and updated inside the listener, so refreshes caused
            // only by selection changes do not re-filter.
            int oldCount = localProjects.Count;
            GameObject localProjectsUi = uiLinks.getGameObject("LocalProjects"); // the shared list outlives this screen
            localProjects.addRefreshRequestListener((a, b, c) =>
            {
                // Unity's overloaded null check makes a destroyed GameObject compare equal to
                // null, so the listener stops acting after this screen is gone. oldCount is
                // updated before updateListUiFilters, and the refresh that call triggers finds the
                // count unchanged and does not loop.
                if (localProjectsUi != null && oldCount != localProjects.Count)
                {
                    //e.g. new projects added/deleted..
                    oldCount = localProjects.Count;
                    updateListUiFilters();
                }
            });
        }

        public bool onSearchFilterRequest(Project elem, string searchString)
        {
            bool allowedInTheMainList = ProjectStatusManager.isAllowedInTheMainList(elem);
            // A null search string skips name matching. An empty string matches every name.
            if (searchString == null) return allowedInTheMainList;

            if (debugCodeMode) { return allowedInTheMainList; /* show all projects */ }

            // Case-insensitive substring match. Example: "Roof" matches a project named "Big
            // roofing job".
            bool matchesSearchString = searchString.isNullOrEmpty() || elem.name.ToLower().Contains(searchString.ToLower());
            return allowedInTheMainList && matchesSearchString;
        }

        bool asyncLoadOnlineProjectsForUser(HoloUser user)
        {
            // Both loads are started even if the first one returns false. Both read currentUser
            // and isInternetAvailable.
            bool recentProjectsLoaded = loadNextRecentProjectsPage();
            bool sharedProjectsLoaded = loadAllSharedProjects();
            return recentProjectsLoaded && sharedProjectsLoaded;
        }

        private bool loadNextRecentProjectsPage()
        {
            // Needs both a user and a connection. Otherwise nothing is requested and the pager is
            // left unchanged.
            if (currentUser == null) return false;
            if (!isInternetAvailable) return false;

            if (recentProjectsRequest == null)
            {
                recentProjectsRequest = new RecentProjectsList();
            }
            // Each call asks the same pager for its next page. Results go through
            // onNewOnlineProjectArrived one project at a time.
            recentProjectsRequest.loadNextPage(onNewOnlineProjectArrived, onConnectionError);
            return true;
        }

        private void setupLoadMoreProjectsWhenEndOfOnlineProjectsListReached()
        {
            GameObject endOfOnlineProjectsList = uiLinks.getGameObject("EndOfOnlineProjects");
            // The marker is activated so the visibility listener on it runs. Each time the marker
            // is reported visible on screen, another page is requested.
            endOfOnlineProjectsList.aEx_SetActive(true);

            endOfOnlineProjectsList.aEx_GetOrAddComponent<IsVisibleOnScreenListener>().onVisibilityChecked = onEndOfOnlineProjectsListUiReached;
        }

        private void onEndOfOnlineProjectsListUiReached(bool isVisibleOnScreen, bool changedStateFromShownToNotShown)
        {
            if (isVisibleOnScreen)
            {
                loadNextRecentProjectsPage();
            }
        }

        bool loadAllSharedProjects()
        {
            if (currentUser == null) return false;
            if (!isInternetAvailable) return false;

            // Shared projects go through the same per-project handler as recent pages, so
            // permission checks, duplicate skipping and sorting apply to them too.
            RestV2ProjectsRoute.loadSharedProjects(sharedProjects =>
            {
                foreach (Project sharedProject in sharedProjects)
                {
                    onNewOnlineProjectArrived(sharedProject);
                }
            }, onConnectionError, null, 5);
            return true;
        }

        void onConnectionError(Exception error, string errorCode)
        {
            // An authentication error starts the login flow with an empty callback, so this method
            // does not reload anything itself. Other errors are logged and shown as a toast.
            if (errorCode == "authentication_error")
            {
                // Login user when auth token is too old
                UserManager.InstanceV2(this).getLoggedInUser(ui, user => { });
            }
            else
            {
                Log.e(error);
                Toast.show("Loading projects error. Please try again...", 16, 1.5f);
            }
        }

        private void onNewOnlineProjectArrived(Project p)
        {
            // Projects the current user cannot write are never listed.
            if (!p.hasWritePermission(currentUser)) return;
            // Skips a project whose id is already present, checked with AnyIncludingFilterObject,
            // so recent and shared results that overlap add only one entry.
            if (onlineProjects.AnyIncludingFilterObject(e => e.first.id.Equals(p.id))) return;
            onlineProjects.Add(new Pair<Project, bool>(p, false));
            // The list is sorted again after each insert with compareByDateTimeV2 and swapped
            // arguments, which reverses that comparer's order.
            onlineProjects.Sort((a, b) => TourManager.compareByDateTimeV2(b.first, a.first));
            refreshOnlineProjectListUi();
            // Passes the current search state so the no-match panels match the new list contents.
            refreshSearchUI(isSearching);
        }
    }
}
