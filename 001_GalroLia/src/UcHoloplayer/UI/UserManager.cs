/*
 * Keeps track of the logged-in user, saves it as JSON in a "user" folder under persistent data,
 * and runs login and logout. On a headset, login shows the QR login screen. On a handheld, a
 * browser page or native login screen opens while clipboard and intent listeners wait for a
 * session code. Successful paths end in setLoggedInUser, which writes or deletes the user file,
 * makes sure user settings exist, and broadcasts the change on a later frame. The session itself
 * is the JSESSIONID cookie in the shared cookie jar, and isUserLoggedIn needs both a cached user
 * and that cookie. OnEnable restores the cached user from disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleUi.UI;
using UcGoogleAnalytics;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.Util.Unity;
using UnityEngine;
using UnityEngine.Networking;

namespace UcHoloplayer.UI
{
    public class UserManager : MonoBehaviour
    {
        [Obsolete("Use InstanceV2 instead to use injection logic")]
        public static UserManager Instance =>
            Singleton.instance<UserManager>();


        /// <summary>
        /// Resolves the component through IoC.injectComp with the given caller, where the obsolete
        /// Instance goes through Singleton.
        /// </summary>
        public static UserManager InstanceV2(object caller) =>
            IoC.injectComp<UserManager>(caller);

        /// <summary>
        /// Cookie name used by isUserLoggedIn and getJsessionFromCookie. addJsessionCookie writes
        /// the same name as a literal.
        /// </summary>
        internal const string JSESSIONID     = "JSESSIONID";
        public const   string LOGIN_USER     = "userLogin";
        /// <summary>
        /// The same progress id opens and closes the project-loading progress in getUserProjects.
        /// </summary>
        internal const string projectLoadProcessId = "getUserProjects";

        /// <summary>
        /// Listeners get the current loggedInUser as payload, which is null after a logout.
        /// </summary>
        public static string EVENT_USER_CHANGED   = "event_user_changed";

        HoloUser _loggedInUser;
        /// <summary>
        /// Every assignment, including restores from disk, is pushed to analytics. A null user
        /// sends nothing, so the last user's analytics values are not cleared.
        /// </summary>
        public HoloUser loggedInUser
        {
            get => _loggedInUser;
            set
            {
                _loggedInUser = value;
                updateUserInAnalytics(_loggedInUser);
            }
        }

        //configs
        public string redirectUrlSchemeAfterLogin = "holo";

        /// <summary>
        /// Order matters. The field is updated and the file written or deleted first, and the event
        /// goes out on a scheduled frame, so listeners see the stored state.
        /// </summary>
        internal void setLoggedInUser(HoloUser user)
        {
            loggedInUser = user;
            if (user != null)
            {
                IO.saveToJsonFile(user, getUserDetailsJsonFile());
                saveUserSettings();
            }
            else
            {
                getUserDetailsJsonFile().aEx_delete();
            }

            this.execOnNextFrame(delegate
            {
                EventBus.Broadcast(EVENT_USER_CHANGED, loggedInUser);
            }, 1, 1f, 0f);
        }

        /// <summary>
        /// Creates and saves a settings record only when none exists for this user id. Existing
        /// settings are left untouched.
        /// </summary>
        internal void saveUserSettings()
        {
            if (loggedInUser == null)
                return;

            var usm = UserSettingsManager.instance();
            UserSettings settings = usm.getUserSettings(loggedInUser.userId);

            if (settings == null) {
                settings = new UserSettings();
                settings.userId = loggedInUser.userId;
                usm.saveUserSettings(settings);
            }
        }

        /// <summary>
        /// Goes through getUserFolder, so the folder is recreated whenever this path is requested.
        /// </summary>
        FileX getUserDetailsJsonFile()
        {
            return getUserFolder().getChild("userDetails.txt");
        }

        void updateUserInAnalytics(HoloUser u)
        {
            if (u != null) {
                AnalyticsHelper.setLoggedInUser(u.userId, u.mailAddress, u.name);
                // Custom dimension slot 1 gets the user id, and slot 2 the joined role list.
                AnalyticsHelper.addAnalyticsCustomDimensions(1, u.userId);
                if (!u.activeRoles.isNullOrEmpty()) {
                    // The lambda joins roles with commas, so roles "a" and "b" become "a,b".
                    var activeRoles = u.activeRoles.ReduceFold((a, b) => a + "," + b);
                    AnalyticsHelper.addAnalyticsCustomDimensions(2, activeRoles);
                }
            }
        }

        // Use this for initialization
        public void OnEnable()
        {
            MainThread.getInstance(); //forces instance-creation
            try
            {
                // If the file is unreadable, the error is logged and loggedInUser keeps its
                // current value.
                if (getUserDetailsJsonFile().isNotNullAndExists())
                {
                    loggedInUser = getUserDetailsJsonFile().loadJsonFile<HoloUser>();
                }
            }
            catch (Exception e)
            {
                Log.e(e);
            }
        }

        /// <summary>
        /// Reports false without any request when there is no valid local session, meaning no
        /// cached user or no JSESSIONID cookie.
        /// </summary>
        internal void logoutV2(Action<bool> OnLoggedOut)
        {
            if (!isUserLoggedIn())
            {
                OnLoggedOut?.Invoke(false);
                return;
            }

            // On a response the cached user and the whole user folder are deleted and true is
            // reported. In the Editor only, a follow-up lookup logs a user the server still knows.
            // On error, local state is kept and false is reported.
            new Rest(61000).get<HoloUserResponse>("https://app.sitecapture.example/v1/users/logout", resp =>
            {
                setLoggedInUser(null);
                getUserFolder().delete(false);
                OnLoggedOut.InvokeIfNotNull(true);
                if (SystemHelper.isRunningInUnityEditor())
                {
                    HoloRestHelper.getLoggedInUser(onUserResult: (isStillLoggedIn, u) => {
                        if (u != null)
                            Log.e("User still logged in: " + u);
                    });
                }
            }).setOnError(e => {
                Log.e(e);
                OnLoggedOut?.Invoke(false);
            });
        }


        /// <summary>
        /// A cached user without the cookie counts as logged out, but the cached user is not
        /// cleared here.
        /// </summary>
        internal bool isUserLoggedIn()
        {
            bool isUserLoggedIn = loggedInUser != null;

            //also check for jsession cookie - java might decide to revoke it because
            //it got invalid (e.g. the password in holo-web DB was changed)
            if (isUserLoggedIn 
                && !HTTP.CookieJar.Instance.HasCookie(JSESSIONID))
            {
                Log.e("user was still logged in locally but JSESSIONID not found anymore (probably expired)");
                return false;
            }
            return isUserLoggedIn;
        }

        public static string generateAllQueryParamsForLoginPageUrl(string redirectProtocoll)
        {
            string queryParams = "?s=" +
                                 RestHelper.escapeString(Application.platform + ":" + Application.productName);

            if (SystemHelper.is_iOS())
            {
                queryParams += "&hideRegistration=true";
            }

            if (!redirectProtocoll.isNullOrEmpty())
            {
                queryParams += "&redirectUrl=" + redirectProtocoll + "://"; //this _also_ works on android
            }

            try
            {
                // On Android a version like "2.3.1 (45)" becomes "2.3.1". If parsing throws, the v
                // and os parameters are left out, because they are appended only at the end.
                if (SystemHelper.isAndroid())
                {
                    string appVersion = Application.version;
                    if (appVersion.Contains("("))
                        appVersion = appVersion.Split('(').First().ToString().Trim();
                    else if (appVersion.CountContains(".") > 2)
                        appVersion = appVersion.Substring(0, ".", false);

                    string r = "&v=" + appVersion;
                    r += "&os=andr";
                    queryParams += r;
                }
                else if (SystemHelper.is_iOS())
                {
                    string r = "&v=" + Application.version;
                    r += "&os=ios";
                    queryParams += r;
                }
            }
            catch (Exception e)
            {
                Log.e("failed parsing appVersion" + e);
            }

            return queryParams;
        }

        [Obsolete("Use generateLoginUiV2 instead")]
        public void generateLoginUi(SimpleUiScreen ui, Action<HoloUser> onUserLoggedIn, string loginPageUrl = null)
        {
            // The progress opened here is closed after either branch of the connectivity answer.
            // The check times out after 1.5 seconds.
            ProgressScreen.showProgress("generateLoginUi - hasInternet", 0);
            InternetConnectionHelper.hasInternet(inetAvailable =>
            {
                if (inetAvailable)
                {
                    // Runs only for the headset screen. A true result closes the current screen,
                    // stores the user and forwards it.
                    Action<bool, HoloUser> callback = delegate (bool resultLogin, HoloUser newUser)
                    {
                        if (resultLogin)
                        {
                            if (ui != null)
                                ui.cancelAndCloseScreen();

                            setLoggedInUser(newUser);
                            onUserLoggedIn(newUser);
                        }
                    };

                        //HMD -> userstory - part II
                        if (VRHelper.IsHmd() && ui != null)
                    {
                        ui.show(new LoginUi(callback));
                    }
                    //Handheld - trigger default login method via browser-deeplink
                    else
                    {
                        if (loginPageUrl.isNullOrEmpty())
                            loginPageUrl = "https://app.sitecapture.example/user-module/#login";

                        // The query string is appended to whatever URL was passed in, followed by
                        // "&code=true".
                        loginPageUrl += generateAllQueryParamsForLoginPageUrl(redirectUrlSchemeAfterLogin);

                        loginPageUrl += "&code=true";
                        triggerDefaultLoginProcedureViaBrowser(loginPageUrl, onUserLoggedIn);
                    }
                }
                else
                {
                    //offline - setting user to null definitely not wanted
                    onUserLoggedIn(null);
                }

                ProgressScreen.showProgress("generateLoginUi - hasInternet", 100);
            }, timeoutSeconds: 1.5f);
        }

        public void generateLoginUiV2(SimpleUiScreen ui, Action<HoloUser> onUserLoggedIn, string loginPageUrl = null)
        {
            // The progress is closed as soon as connectivity is known, before any login UI
            // appears.
            ProgressScreen.showProgress("generateLoginUi - hasInternet", 0, true);

            InternetConnectionHelper.hasInternet(inetAvailable =>
            {
                ProgressScreen.showProgress("generateLoginUi - hasInternet", 100, true);

                if (inetAvailable)
                {
                    Action<bool, HoloUser> onLoggedInDoneOnCustomLoginScreen = (resultLogin, newUser) =>
                    {
                        if (resultLogin)
                        {
                            setLoggedInUser(newUser);
                            onUserLoggedIn(newUser);
                        }
                    };

                    //HMD -> userstory - part II
                    if (VRHelper.IsHmd() && ui != null)
                    {
                        ui.show(new LoginUi(onLoggedInDoneOnCustomLoginScreen));
                    }
                    else
                    {
                        // Returns early if a login screen is already current, so a second call
                        // does not stack another screen and another set of listeners.
                        if (ui != null && ui.getCurrentScreenAs<LoginScreenUI>() != null)
                            return;

                        // The native screen and the clipboard/intent listeners run side by side. A
                        // listener result closes the native screen and then goes through the same
                        // success callback.
                        NativeLogin nativeLogin = new NativeLogin();
                        var loginUI = nativeLogin.showLoginScreen(
                            ui, getTitleFromAppId(), onLoggedInDoneOnCustomLoginScreen);

                        setupClipboardAndIntentListeners(loggedInUser => {
                            ui?.cancelAndCloseScreenV2(loginUI);
                            onLoggedInDoneOnCustomLoginScreen(true, loggedInUser);
                        });
                    }
                }
                else
                {
                    //offline - setting user to null definitely not wanted
                    onUserLoggedIn(null);
                }
            }, timeoutSeconds: 1.5f);
        }

        /// <summary>
        /// Unknown app identifiers fall back to the default title.
        /// </summary>
        string getTitleFromAppId()
        {
            switch (Application.identifier)
            {
                case "com.zenterio.jobwalk":
                case "com.zenterio.jobwalkapp":
                    return "JobWalk";
                case "eu.torvanor.jobwalkapp":
                    return "JobWalk.EU";
                case "com.zenterio.holorevitplugin":
                    return "Zenterio Uploader";
                case "com.zenterio.holoviewer":
                    return "HoloViewer";
                default:
                    return "Zenterio Login";
            }
        }

        /// <summary>
        /// Same base page and query string as the browser login, but without "&amp;code=true".
        /// </summary>
        public static string getLoginPageUrl(string redirectUrlSchemeAfterLogin)
        {
            return "https://app.sitecapture.example/user-module/#login" + generateAllQueryParamsForLoginPageUrl(redirectUrlSchemeAfterLogin);
        }

        /// <summary>
        /// Returns true only when the browser was opened. It returns false in edit mode, or when a
        /// pending intent already carried a session.
        /// </summary>
        public bool triggerDefaultLoginProcedureViaBrowser(string loginPageUrl, Action<HoloUser> loginSuccessCallback)
        {
            if (SystemHelper.isExecutingScriptInEditMode())
            {
                return false;
            }

            // Listeners are set up before the intents are checked, so an instant result still goes
            // through the wrapper that tears them down.
            var wrappedLoginSuccessCallback = setupClipboardAndIntentListeners(loginSuccessCallback);

            //this one can also cause already-instant login result -> don't show login page then
            if (!checkCurrentIntentsForUsersJSession(wrappedLoginSuccessCallback))
            {
                ShareHelper.openUrl(loginPageUrl);
                return true;
            }
            return false;
        }

        /// <summary>
        /// All listeners live on one named singleton GameObject. The returned wrapper ignores null
        /// users. On the first real user it removes the listeners, destroys the object, stores the
        /// user and then calls the caller's callback.
        /// </summary>
        Action<HoloUser> setupClipboardAndIntentListeners(Action<HoloUser> loginSuccessCallback)
        {
            GameObject tempLoginListenerGO = Singleton.aEx_GetOrAddGOSingleton("TempLoginListenerGO");

            Action<HoloUser> onUserLoggedIn = user =>
            {
                if (user != null)
                {
                    EventBus.RemoveAllEventListeners(tempLoginListenerGO);
                    tempLoginListenerGO.aEx_destroy();

                    setLoggedInUser(user);

                    loginSuccessCallback.InvokeIfNotNull(user);
                }
            };

            addListenersForIntentAndClipboard(tempLoginListenerGO, onUserLoggedIn);

            return onUserLoggedIn;
        }

        void addListenersForIntentAndClipboard(GameObject tempLoginListenerGO, Action<HoloUser> onUserLoggedIn)
        {
            IntentFilter.instance();
            var loginViaClipboardWatcher = new LoginViaClipboardWatcher(onUserLoggedIn);
            loginViaClipboardWatcher.monitorSystemClipboard(tempLoginListenerGO);

            // Removing before adding keeps repeated setups from stacking intent handlers on the
            // same object. Each setup still creates a new clipboard watcher.
            EventBus.RemoveEventListener(tempLoginListenerGO, "OnIntentFilter");
            EventBus.AddEventListener<string>(tempLoginListenerGO, "OnIntentFilter", intent => {
                checkItentForUsersJSession(intent, onUserLoggedIn);
            });
        }

        /// <summary>
        /// Returns false when there are no intents. It stops at the first intent that yields a
        /// non-empty session value.
        /// </summary>
        public static bool checkCurrentIntentsForUsersJSession(Action<HoloUser> onUserLoggedIn)
        {
            var intents = IntentFilter.instance().getCurrentIntents();
            if (intents == null)
                return false;

            foreach (var intent in intents)
            {
                if (checkItentForUsersJSession(intent, onUserLoggedIn))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// <para>Notes: can also return false even if the login worked (async), but will invoke onUserLoggedIn with
        /// the new user.</para>
        /// </summary>
        public static bool checkItentForUsersJSession(string possibleIntent, Action<HoloUser> onUserLoggedIn)
        {
            if (!possibleIntent.isNullOrEmpty() && possibleIntent.Contains("jsession="))
            {
                //parse jsession-intent
                Dictionary<string, string> jsessionParams = new System.Uri(possibleIntent).getQueryParams(false);
                string jsession = jsessionParams["jsession"];

                addJsessionCookie(jsession);

                HoloRestHelper.getLoggedInUser(onUserResult: (resultLogin, newUser) =>
                {
                    onUserLoggedIn(newUser);
                });
                // Returns before the lookup finishes. The callback may later receive null, which
                // the wrappers above ignore.
                return !jsession.isNullOrEmpty();
            }
            return false;
        }

        /// <summary>
        /// Domain is sitecapture.example and app.sitecapture.example
        /// </summary>
        /// <param name="jsessionString"></param>
        public static void addJsessionCookie(string jsessionString)
        {
            // The same value is stored once per domain so requests to either host carry it. The
            // SetCookie results are not acted on.
            bool jsessionSet = HTTP.CookieJar.Instance.SetCookie(
                new HTTP.Cookie("JSESSIONID=" + jsessionString + "; path=/; domain=sitecapture.example"));
            jsessionSet = HTTP.CookieJar.Instance.SetCookie(
                new HTTP.Cookie("JSESSIONID=" + jsessionString + "; path=/; domain=app.sitecapture.example"));
        }

        /// <summary>
        /// Use this to get the projects - call Reload()
        /// </summary>
        [Obsolete("Do not use! Instead use paged recent-projects requests via RestV2ProjectsRoute.RecentProjectsList", error: true)]
        public void getUserProjects(SimpleUiScreen ui, Action<List<Project>> onListLoaded)
        {
            // Marked obsolete with error: true, so calls to it do not compile. Offline, it goes
            // straight to the cached list. Online, it first makes sure a user is logged in, and
            // the user passed back is ignored.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                getUserProjects(onListLoaded);
                return;
            }

            getLoggedInUser(ui, a => getUserProjects(onListLoaded));
        }

        /// <summary>
        /// With a cached user and a connection, the user is refreshed. A server error_v2 clears the
        /// user and shows login. A null response falls back to the cached user. A failed result
        /// with a non-null response that has no error_v2 reaches none of these branches, so the
        /// callback is not called.
        /// </summary>
        public void getLoggedInUser(SimpleUiScreen ui, Action<HoloUser> onUserLoggedIn)
        {
            // get cached user 
            if (loggedInUser != null)
            {
                InternetConnectionHelper.hasInternet(inetAvailable =>
                {
                    if (inetAvailable)
                    {
                        //fetch fresh user data
                        HoloRestHelper.getLoggedInUserV2(((result, response) => {
                            if (result)
                            {
                                try
                                {
                                    setLoggedInUser(response.data);
                                    onUserLoggedIn.Invoke(response.data);
                                }
                                catch (SystemException e)
                                {
                                    Log.e(e.Message);
                                }
                            }
                            else if (response != null && response.error_v2 != null)
                            {
                                //if user can't access server we log the user out
                                try
                                {
                                    setLoggedInUser(null);
                                    generateLoginUiV2(ui, onUserLoggedIn);
                                }
                                catch (SystemException e)
                                {
                                    Log.e(e.Message);
                                }
                            }
                            else if (response == null && loggedInUser != null)
                            {
                                //in this case user has no internet
                                onUserLoggedIn?.InvokeIfNotNull(loggedInUser);
                            }
                        }));
                    }
                    else
                    {
                        // Offline, the cached user is saved again, which rewrites the file and
                        // broadcasts the change event once more.
                        setLoggedInUser(loggedInUser);
                        Toast.show("Please connect to the internet!");
                        onUserLoggedIn?.InvokeIfNotNull(loggedInUser);
                    }
                }, timeoutSeconds: 1.5f);
            }
            else
            {
                // No cached user means going straight to the login UI. The result arrives through
                // the same callback.
                generateLoginUiV2(ui, onUserLoggedIn);
            }
        }

        /// <summary>
        /// Creates the folder if it is missing, on every call.
        /// </summary>
        static FileX getUserFolder()
        {
            var persistentFolder = new FileX(Application.persistentDataPath);
            var userFolder = persistentFolder.getChild("user");
            if (!userFolder.exists)
                userFolder.createDir();

            return userFolder;
        }

        /// <summary>
        /// Do not use! Instead use paged recent-projects requests via RestV2ProjectsRoute.RecentProjectsList
        /// </summary>
        [Obsolete("Do not use! Instead use paged recent-projects requests via RestV2ProjectsRoute.RecentProjectsList", error: true)]
        public void getUserProjects(Action<List<Project>> onListLoaded)
        {
            ProgressScreen.showProgress(projectLoadProcessId, 0);

            //when we are offline - no query to load server-projects
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                var projectJson = getUserFolder().getChild("projectList.txt");
                if (projectJson.exists)
                {
                    onListLoaded(projectJson.loadJsonFile<List<Project>>());
                }
                else
                {
                    Log.e("getUserProjects was called offline and no project list available");
                    onListLoaded(null);
                }
                ProgressScreen.showProgress(projectLoadProcessId, 100);
            }
            else
            {
                // The own and shared lists are fetched one after the other. Shared projects come
                // first in the merged list, which is cached for offline use.
                new Rest(60000).get<HoloProjectList>("https://app.sitecapture.example/v2/projects", projectResponse =>
                {
                    new Rest(60000).get<HoloProjectList>("https://app.sitecapture.example/v2/projects/shared", projectResponseShared =>
                    {
                        List<Project> projects = new List<Project>();
                        // Both lists empty of data is handled as a dead session: the user is
                        // logged out and null is reported.
                        if (projectResponse.data == null && projectResponseShared.data == null)
                        {
                            logoutV2(x => {
                                onListLoaded(null);
                            });
                        }
                        else
                        {
                            if (projectResponseShared.data != null)
                                projects.AddRange(projectResponseShared.data);
                            if (projectResponse.data != null)
                                projects.AddRange(projectResponse.data);

                            IO.saveToJsonFile(projects, getUserFolder().getChild("projectList.txt"));

                            onListLoaded(projects);
                        }

                        ProgressScreen.showProgress(projectLoadProcessId, 100);
                    }).setOnError(e =>
                    {
                        Log.e(e);
                        ProgressScreen.showProgress(projectLoadProcessId, 100);
                        onListLoaded(null);
                    });
                }).setOnError(e =>
                {
                    Log.e(e);
                    onListLoaded(null);
                });
            }

        }

        /// <summary>
        /// Reads the cookie stored for the root domain and path "/".
        /// </summary>
        internal string getJsessionFromCookie()
        {
            return HTTP.CookieJar.Instance.GetCookie(JSESSIONID, new HTTP.CookieAccessInfo("sitecapture.example", "/")).value;
        }

        /// <summary>
        /// Clears the user and the whole user folder locally, without any server call.
        /// </summary>
        internal void deviceOnlyLogout()
        {
            setLoggedInUser(null);
            getUserFolder().aEx_delete();
        }
    }
}
