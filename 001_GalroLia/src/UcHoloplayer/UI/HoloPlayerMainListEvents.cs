/*
 * Supplies the main project list's event hooks for the holo player. Tapping a project opens a
 * HoloDetailsScreenV2, enabling or disabling the list runs the sync callback, and the footer gets
 * a User Information button. Most of the other hooks return fixed values or pass their input
 * through, and the download hook does nothing. The User Information screen shows a logout button
 * when a user is logged in and otherwise opens the login UI at once. The class is marked obsolete
 * with error set, so referencing it fails to compile.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using AsImpL;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Controls;
using UcHoloplayer.Controller;
using ZentaFen.Controller;
using JalmeRia;

using RenraVo.SimpleUi.Util;
using Console = System.Console;
using UcGoogleAnalytics;
using UcHoloplayer.Util;

namespace UcHoloplayer.UI
{
    /// <summary>
    /// configure behavior of main list ui.
    /// this must be registered within ScreenManager.localScreenManagerSetup
    /// using "mainMenuEventsHandler".
    /// </summary>
	[System.ObsoleteAttribute("Use VELVATROProjectDetailScreen instead", true)]
    public class HoloPlayerMainListEvents: ProjectMainListEvents
	{
		
		public bool forceDownloadAllAssets() {
			return true;
		}

		public bool NextScreenToShowOnItemClicked(SimpleUiScreen ui, UcHoloplayer.DataModel.Project project) {
            ui.show(new HoloDetailsScreenV2(project), false);
            return true;
        }

		public bool OnDisableMainList(GameObject mainListGO, Action OnSyncToursWithWeb) {
			// A null sync callback is skipped rather than invoked.
			OnSyncToursWithWeb.InvokeIfNotNull();
			return true;
		}
		public bool OnEnableMainList(SimpleUiScreen ui, GameObject mainListGO, Action OnSyncToursWithWeb) {
			OnSyncToursWithWeb.InvokeIfNotNull();
			return true;
		}
		public bool OnProjectListEmpty(SimpleUiScreen ui) {
			return false; // display default message
		}

       

		public bool ConfigureHeader(SimpleUiScreen ui, SimpleUiFactory f, GameObject headerActionBar, bool listIsEmpty) {
			return false;
		}

		/// <summary>
		/// Passes the online projects through unchanged, with no filtering.
		/// </summary>
		public System.Collections.Generic.List<Pair<DataModel.Project, bool>> filterAccessToOnlineProjects(System.Collections.Generic.List<Pair<DataModel.Project, bool>> onlineProjects) {
			return onlineProjects;
		}
			
		/// <summary>
		/// Called when download project button is pressed.
		/// </summary>
		/// <param name="ui">User Interface.</param>
		/// <param name="selectedItems">Selected items.</param>
		/// <param name="onSelected">On selected to be called after download.</param>
		public void OnDownloadProjectClicked(
			SimpleUiScreen ui, IEnumerable<Pair<CheckListItem, bool>> selectedItems, 
			Action<System.Collections.Generic.List<UcHoloplayer.DataModel.Project>, bool> onSelected) {
		}

        /// <summary>
        /// Builds the user information screen.
        /// </summary>
        /// <param name="sui">User Interface.</param>
        /// <param name="f">F.</param>
        /// <param name="starget">Target (so called ui.target).</param>
        public static void newUserInfoScreen(SimpleUiScreen sui, SimpleUiFactory f, GameObject starget)
        {
            var dv = f.newDefaultVerticalContainer(starget);

            var titleBar = dv.aEx_addChild(f.newActionbar(sui, "User Information", true));
            // A logged-in user gets a logout button. Otherwise the login UI opens straight away,
            // and a successful login saves and closes this screen.
            if (UserManager.Instance.isUserLoggedIn())
            {
                dv.aEx_addChild(newLogoutButton(sui, f));
            }
            else
            {
                
                // on success: we close the ui on success..
                UserManager.Instance.generateLoginUi(sui, (loggedinUser) =>
                                     {
                                         sui.saveAndCloseScreen();
                                     });
            }
            
            // The Login button starts hidden and is only revealed through the LifecycleListener
            // below.
            var loginToZenterioButt = dv.aEx_addChild(f.newBorderlessButton("Login to ZenteRio", 1, _ =>
            {
                UserManager.Instance.generateLoginUi(sui, (loggedinUser) => {
                    sui.saveAndCloseScreen();
                }
                                     );
            }));
            GameObjectExtensions.aEx_SetActive(loginToZenterioButt, false);


            // The first callback reveals the Login button only while no user is logged in, and the
            // second hides it again.
            starget.AddComponent<LifecycleListener>().setup(() => {
                if (UserManager.Instance.isUserLoggedIn() == false)
                {
                    loginToZenterioButt.aEx_SetActive(true);

                }
            }, () => {
                loginToZenterioButt.aEx_SetActive(false);    
            }, null);
        }


        private static GameObject newLogoutButton(SimpleUiScreen ui, SimpleUiFactory f)
        {
            // The label shows the logged-in user's mail address on a second line, read when the
            // button is built.
            return f.newBorderlessButton("Logout from ZenteRio \n("+UserManager.Instance.loggedInUser.mailAddress+")", 1, (_) =>
            {
                // The same key is used when starting and ending, so the 0 and 100 progress calls
                // refer to one indicator.
                var keyLogoutInProgress = "logoutInProgress";
                ProgressScreen.showProgress(keyLogoutInProgress, 0);
                // Logout runs only when the availability check reports true; otherwise progress
                // ends at 100 and a toast asks the user to check the connection.
                InternetConnectionHelper.isInternetAvailable(true, (inetViaWifi) =>
                {
                    if (inetViaWifi)
                    {
                        UserManager.Instance.logoutV2((logoutWorked) =>
                        {
                            // Progress ends and the screen closes whatever logoutWorked reports.
                            ProgressScreen.showProgress(keyLogoutInProgress, 100);
                            ui.saveAndCloseScreen();
                        }
                        );
                    }
                    else
                    {
                        ProgressScreen.showProgress(keyLogoutInProgress, 100);
                        global::SimpleUi.UI.Toast.show("Can't logout. Check the internet connection!", 16, 1.5f);

                    }
                });
                
            });
        }
        
		/// <summary>
		/// Adds a footer button that opens the screen built by newUserInfoScreen under the name
		/// UserInfoScreen.
		/// </summary>
		public bool fillFooterUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject footer, CrudListFactory.CrudListConfig config) {
			footer.aEx_addChild(config.newIconButtonWithText(f,
				icon: "UcSimpleUi/SimpleUi/Icons/white/toolbar/user168",
				text: "User Information",
				onClick: _ => ui.show("UserInfoScreen", newUserInfoScreen)));
			return true;
		}

        
	}
}
