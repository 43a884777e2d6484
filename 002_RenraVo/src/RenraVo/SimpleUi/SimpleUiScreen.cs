/*
 * Keeps a stack of UI screens on one GameObject and builds, shows, hides and closes their
 * generated UIs. Showing a screen creates a fresh canvas GameObject, pushes the screen and its UI
 * onto the history, lets the screen fill it through the factory, and hides the previous UI either
 * at once or when a fade-in transition reports it is done. Closing pops the top entry, destroys
 * its UI after an optional fade-out, and reactivates the UI now on top. When no earlier screen
 * remains, the application quits or the component disables itself. Lifecycle methods restore a
 * screen on enable, and Escape triggers cancel-and-close on the topmost canvas.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RenraVo.SimpleUi.Crossplatform;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Transitions;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace RenraVo.SimpleUi {
    [ExecuteInEditMode]
    [RequireComponent(typeof (SubmitAndCancelHandler))]
    [DisallowMultipleComponent]
    public class SimpleUiScreen : MonoBehaviour {

        /// <summary>
        /// Upper bound of 0.1 s (100 ms) for one createUi call; generateUi only logs an error when
        /// it is exceeded and does not abort.
        /// </summary>
        private const float MAX_DURATION_IN_S_ALLOWED_FOR_CREATEUI = 0.1f;
        public const string EVENT_SHOW_SCREEN = "EventShowScreen";
        public const string EVENT_SHOW_MAC_OS_OPTIONS_SCREEN = "EventShowMacOsOptionsScreenRequestedByUser";
        public const string EVENT_CREATE_SCREEN = "EventCreateScreen";
        /// <summary>
        /// Broadcast by closeScreenAndBackToLast before quitting, so a listener can handle the quit
        /// itself.
        /// </summary>
        internal static string EVENT_HANDLE_QUIT_APPLICATION = "EventQuitApplication";

        /// <summary>
        /// Static, so it is shared by every SimpleUiScreen instance and only grows;
        /// setCanvasSortOrderToTop adds it to each new canvas so later screens sort above earlier
        /// ones.
        /// </summary>
        static int screenCount;

        /// <summary>
        /// Created lazily on first use, and initFactory runs only in that call because the field is
        /// then set.
        /// </summary>
        public SimpleUiFactory uiFactory {
            get {
                // A Unity-null check, so a destroyed factory is also rebuilt here.
                if (_uiFactory == null) {
                    SimpleUiFactory
                        templateFactory = Singleton.instance<SimpleUiFactory>(false); //from prefab probably only once available
                    if (templateFactory != null) {
                        // Any factory already on this GameObject is removed first, so only the
                        // clone remains.
                        gameObject.aEx_RemoveComponents<SimpleUiFactory>(false);

                        _uiFactory = cloneUiFactoryInto(templateFactory, gameObject);
                    } else {
                        // With no template factory, a factory on this GameObject is reused or a
                        // default one is added.
                        _uiFactory = gameObject.aEx_GetOrAddComponent<SimpleUiFactory>();
                    }
                    _uiFactory.initFactory();
                }
                return _uiFactory;
            }
            set { _uiFactory = value; }
        }

        /// <summary>
        /// Copies the template factory component onto the target GameObject and also clones its
        /// color collection, so changing colors on one screen leaves the template and other screens
        /// unchanged.
        /// </summary>
        static SimpleUiFactory cloneUiFactoryInto(SimpleUiFactory templateFactory,
            GameObject gameObject) {
            SimpleUiFactory
                simpleUiFactory =
                    CopyCloneHelper.cloneComponent<SimpleUiFactory>(gameObject,
                        templateFactory);

            simpleUiFactory.usedColors =
                CopyCloneHelper.cloneScriptableObject<UiColorCollection>(
                    templateFactory.usedColors);
            return simpleUiFactory;
        }

        SimpleUiFactory _uiFactory;

        /// <summary>
        /// Serialized but hidden, so the last screen set through uiModifier outlives reloads and
        /// serves as the last fallback in initModifierIfAvailable.
        /// </summary>
        [SerializeField, HideInInspector]
        ScriptableObject persistedScriptableObject;

        /// <summary>
        /// When true and the last screen is closed, closeScreenAndBackToLast broadcasts the quit
        /// event and quits if the broadcast returns false.
        /// </summary>
        public bool killAppOnLastScreenClosed;

        /// <summary>
        /// Takes precedence over an IFadeInTransition component. Its arguments are the animation
        /// wrapper, the new screen entry, the previous entry (may be null) and the callback that
        /// hides the previous UI; the transition must call that callback itself.
        /// </summary>
        public UnityAction<GameObject, Pair<UiScreen, GameObject>,
            Pair<UiScreen, GameObject>, Action> screenFadeInTransition;

        /// <summary>
        /// Takes precedence over an IFadeOutTransition component. It receives the popped entry and
        /// the callback that destroys its UI and disables the screen.
        /// </summary>
        public UnityAction<Pair<UiScreen, GameObject>,
            Action> screenFadeOutTransition;

        /// <summary>
        /// These two flags are read only in OnEnable; default transitions are added on the next
        /// update when the flag for the current platform is set.
        /// </summary>
        public bool autoAddTransisitonsOnDesktop;
        public bool autoAddTransisitonsOnMobile;

        /// <summary>
        /// The top of the stack is the current screen; first is the screen logic and second the UI
        /// root GameObject built for it.
        /// </summary>
        Stack<Pair<UiScreen, GameObject>> uiHistory = new Stack<Pair<UiScreen, GameObject>>();

        /// <summary>
        /// Only used when killAppOnLastScreenClosed is false: closing the last screen then pops it
        /// and disables this component.
        /// </summary>
        public bool lastScreenCanBeClosed = true;

        /// <summary>
        /// Looks up or creates a singleton GameObject with this name, so repeated calls with the
        /// same name reuse one screen host.
        /// </summary>
        public static SimpleUiScreen getOrAddScreen(string screenName) {
            return Singleton.aEx_GetOrAddGOSingleton(screenName)
                            .aEx_GetOrAddComponent<SimpleUiScreen>();
        }

        /// <summary>
        /// Reuses or creates the host, stores the quit flag on it, and adds and enables a T
        /// component on the same GameObject.
        /// </summary>
        public static T showUiScreen<T>(string uiScreenName = "MainScreen", bool killAppOnLastScreenClosed = true) where T: MonoBehaviour, UiScreen {
            var screen = getOrAddScreen(uiScreenName);
            screen.killAppOnLastScreenClosed = killAppOnLastScreenClosed;
            var uiScreen = screen.gameObject.aEx_GetOrAddComponent<T>();
            uiScreen.aEx_setEnabled(true);
            return uiScreen;
        }

        public ScriptableObject uiModifier {
            // A value that is not a UiScreen becomes null, which show rejects; only a successful
            // show stores the value for restoring later.
            set {
                bool success = show(value as UiScreen);
                if (success) {
                    persistedScriptableObject = value;
                }
            }
        }

        /// <summary>
        /// A screen that is not a T makes the cast throw, and the catch turns that into default(T),
        /// as with an empty history.
        /// </summary>
        public T getCurrentUiModifier<T>() where T: UiScreen {
            if (getCurrentScreenAndUi() == null) return default(T);
            try {
                return (T) getCurrentScreenAndUi().first;
            }
            catch (Exception e) {
                return default(T);
            }
        }

        public UiScreen getCurrentUiModifier() {
            return getCurrentUiModifier<UiScreen>();
        }

        /// <returns>if the screen could be set or not</returns>
        public bool setCurrentUiModifier(UiScreen newUiModifier) {
            if (newUiModifier == null) {
                return false;
            }
            return show(newUiModifier);
        }

        /// <summary>
        /// In play mode, if the MainThread helper is not ready yet, setup is retried once on the
        /// next update; a second failure is not retried.
        /// </summary>
        public void OnEnable() {
            bool success = initModifierIfAvailable();
            if (!success && !SystemHelper.isExecutingScriptInEditMode()) {
                gameObject.aEx_execOnNextUpdate(() => {
                    initModifierIfAvailable();
                });
            }

            // Desktop and mobile flags are ORed, so either platform match is enough.
            bool autoAddTransitions = autoAddTransisitonsOnDesktop && SystemHelper.isDesktop();
            autoAddTransitions |= autoAddTransisitonsOnMobile && SystemHelper.isMobile();
            if (autoAddTransitions && !SystemHelper.isExecutingScriptInEditMode()) {
                gameObject.aEx_execOnNextUpdate(() => {
                    // A targetFrameRate of -1 means no cap; default transitions are only added
                    // when there is no cap or the cap is above 15 fps, and a transition already
                    // present is never replaced.
                    if (Application.targetFrameRate == -1 ||
                        Application.targetFrameRate > 15) {
                        if (GetComponent<IFadeInTransition>() == null) {
                            gameObject
                                .aEx_GetOrAddComponent<DefaultFadeInTransition>();
                        }

                        if (GetComponent<IFadeOutTransition>() == null) {
                            gameObject
                                .aEx_GetOrAddComponent
                                <DefaultFadeOutTransition>();
                        }
                    }
                });
            }

            // Rebuilds the current screen: its entry is popped and its UI destroyed so show pushes
            // a fresh entry and a new UI in the same stack position.
            EventBus.AddEventListener(this, "EventRecreateUi", () => {
                if (uiHistory.Count > 0) {
                    Pair<UiScreen, GameObject> oldUi = uiHistory.Pop();
                    oldUi.second.aEx_destroy(false);
                    show(oldUi.first);
                }
            });
        }

        /// <summary>
        /// Picks a screen in this order: the current history entry, the first UiScreen component on
        /// this GameObject, then the persisted ScriptableObject. Returns false when none exists or
        /// the MainThread helper is not ready in play mode.
        /// </summary>
        bool initModifierIfAvailable() {
            if (!MainThread.isReady && Application.isPlaying) {
                Log.e("Delaying UI generation until MainThread is ready");
                return false;
            }

            //test if one is already assigned
            var currentScreenAndUi = getCurrentScreenAndUi();
            if (currentScreenAndUi != null) {
                // An existing entry keeps its UI and is just reactivated, or rebuilt if its UI is
                // gone.
                return show(currentScreenAndUi);
            }

            //test if other components in gameObject
            UiScreen modifier = checkOtherComponentsForModifier();
            if (modifier == null) {
                modifier = persistedScriptableObject as UiScreen;
            }
            if (modifier != null) {
                gameObject.aEx_destroyAllChildren(false); //otherwise we could have UIs in gameObject already
                return show(modifier);
            }
            return false;
        }

        /// <summary>
        /// Only deactivates child UIs; the history stays intact so OnEnable can show the top entry
        /// again.
        /// </summary>
        public void OnDisable() {
            if (!GetComponentsInChildren<IFadeOutTransition>().isNullOrEmpty()) {
                Log.e("Disabling all children even though fadeout animation might still need to run..");
            }
            hideAllChildren();
            EventBus.RemoveEventListener(this, "EventRecreateUi");
        }

        void hideAllChildren() {
            foreach (Transform transform in gameObject.transform) {
                transform.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// With several UiScreen components the order of GetComponents decides which one is used.
        /// </summary>
        UiScreen checkOtherComponentsForModifier() {
            var modifier = GetComponents<UiScreen>();
            if (modifier.Length == 0) return null;
            return modifier[0]; //just take the first one
        }

        public void Update() {
            // On Android the hardware back button is reported as Escape, so this handles back
            // navigation there as well.
            if (Input.GetKeyUp(KeyCode.Escape)) {
                onBackButtonPressed();
            }
        }

        void onBackButtonPressed() {
            // Only the screen whose canvas is above all others reacts, so one key press closes one
            // screen instead of every open one.
            if (getCanvas().isOnTopOfAllOtherCanvas()) {
                cancelAndCloseScreen();
            }
        }

        /// <summary>
        /// Marked obsolete with error=true, so any call to it fails to compile.
        /// </summary>
        [Obsolete("Use the show method where you pass the name of the screen as well!", true)]
        public bool show(Action<SimpleUiScreen, SimpleUiFactory, GameObject> generateUiCallback,
            bool removeOldScreenFromHistory = false) {
            return show(new UiModifier(generateUiCallback), removeOldScreenFromHistory);
        }

        /// <summary>
        /// Wraps the callback in a UiModifier with the given name and shows it like any other
        /// screen.
        /// </summary>
        public bool show(string screenName,
            Action<SimpleUiScreen, SimpleUiFactory, GameObject> generateUiCallback,
            bool removeOldScreenFromHistory = false) {
            return show(new UiModifier(generateUiCallback, screenName),
                removeOldScreenFromHistory);
        }

        /// <summary>
        /// With no target check the loop runs until the history is empty or a cancel is refused.
        /// </summary>
        public int clearHistory(bool askCancelLogicBeforeDestroying = false) {
            return clearHistoryUntilScreenFound(askCancelLogicBeforeDestroying, null);
        }

        /// <summary>
        /// Returns how many screens were closed. Example: history A, B, C with C on top and a check
        /// that matches A closes C (1), finds B on top, closes B (2), finds A, shows A and returns
        /// 2.
        /// </summary>
        public int clearHistoryUntilScreenFound(bool askCancelLogicBeforeDestroying,
            Func<UiScreen, bool> checkedScreen) {
            int countClosed = 0;

            while (hasAtLeastOneScreenLeft()) {
                // Goes through cancel listeners and transitions; stops when a listener refuses or
                // the history did not shrink, which happens when closing the last screen quits the
                // app or leaves it open.
                if (askCancelLogicBeforeDestroying) {
                    int countBefore = uiHistory.Count;
                    if (!cancelAndCloseScreen() || uiHistory.Count == countBefore) {
                        break;
                    }
                } else {
                    // Pops and destroys directly, without cancel listeners or fade-out.
                    var oldUi = uiHistory.Pop();
                    oldUi.second.aEx_destroy(false);
                }
                countClosed++;
                // The check runs only after at least one screen is closed, so the screen on top at
                // the start is never tested.
                if (checkedScreen != null &&
                    hasAtLeastOneScreenLeft() &&
                    checkedScreen(uiHistory.Peek().first)) {
                    var show = getCurrentScreenAndUi();
                    this.show(show);
                    break;
                }
            }

            return countClosed;
        }

        /// <summary>
        /// A UI that still exists is only reactivated; if it was destroyed, show(UiScreen) builds a
        /// new one and pushes another entry.
        /// </summary>
        bool show(Pair<UiScreen, GameObject> newCurrentUi) {
            if (newCurrentUi.second != null) {
                newCurrentUi.second.aEx_SetActive(true); //when not destroying last screens ui
                return true;
            }
            return show(newCurrentUi.first);
        }

        /// <summary>
        /// Example: a canvas with sortingOrder 0 while screenCount is 2 ends at 3, and the next
        /// screen shown gets at least 4.
        /// </summary>
        void setCanvasSortOrderToTop(GameObject ui) {
            if (ui == null) {
                Log.e("Passed GameObject was null!");
                return;
            }
            Canvas canvas = ui.GetComponent<Canvas>();
            if (canvas == null) {
                Log.e("No Canvas found in ui " + this, ui);
                return;
            }
            screenCount += 1;
            canvas.sortingOrder += screenCount;
        }

        /// <summary>
        /// No doubles check on screenName, uses default UiGenerator
        /// </summary>
        public bool show(UiScreen screenToShow,
            bool removeOldScreenFromHistory = false) {
            // Null screens are rejected before this component or any GameObject is touched.
            if (screenToShow == null) {
                Log.e("Passed screen was null!");
                return false;
            }

            if (!enabled) {
                enabled = true;
            }

            if (screenToShow is MonoBehaviour) { //not executing onEnable there sometimes
                var screenBehaviour = screenToShow as MonoBehaviour;
                screenBehaviour.enabled = true;
                screenBehaviour.gameObject.aEx_SetActive(true);
            }

            // The thread check only applies once the MainThread helper is ready; before that,
            // calls from any thread pass.
            if (MainThread.isReady && !MainThread.isMainThread) {
                Log.e(
                    ".show() can only be called from the main thread! screen=" +
                    this);
                return false;
            }

            // The name is only used for GameObject names; duplicate names are allowed.
            string screenName = screenToShow.getScreenName();

            GameObject newUi =
                new GameObject(
                    "UI for " + screenName);

            // Read before the push below, so it refers to the screen being replaced.
            Pair<UiScreen, GameObject> oldScreen = getCurrentScreenAndUi();

            // Hides the old UI once the new one is visible; with a transition the transition
            // decides when, otherwise it runs right after the UI is generated. The removed UI is
            // destroyed only when removeOldScreenFromHistory is set.
            Action showNewScreen = () => {
                if (oldScreen != null && oldScreen.second != null) {
                    oldScreen.second.SetActive(false); //hide it
                    if (removeOldScreenFromHistory) {
                        oldScreen.second.aEx_destroy(false);
                    }
                }

                assertActiveChildCountIsOne();
            };

            // The old entry is replaced rather than kept below the new one, so going back skips
            // it.
            if (removeOldScreenFromHistory && hasAtLeastOneScreenLeft()) {
                uiHistory
                    .Pop(); //remove it and assigning again with show, otherwise it has the same order
            }

            Pair<UiScreen, GameObject>
                pair = new Pair<UiScreen, GameObject>(screenToShow, newUi);
            uiHistory.Push(pair);

            UnityAction<GameObject, Pair<UiScreen, GameObject>,
                Pair<UiScreen, GameObject>, Action> showTransition =
                    screenFadeInTransition;
            // The transition field takes precedence over an IFadeInTransition component.
            if (showTransition == null) {
                var fadeINScript = GetComponent<IFadeInTransition>();
                if (fadeINScript != null) {
                    showTransition =
                        fadeINScript.setupFadeInTransition;
                }
            }

            // The canvas must exist before generateUi adds the padding wrapper (see the comment
            // there).
            initUiCanvas(newUi);

            // In edit mode the UI is parented directly and no transition runs.
            if (showTransition == null || SystemHelper.isExecutingScriptInEditMode()) {
                gameObject.aEx_addChild(newUi);
            } else {
                //destroy wrapper when done, with shownew screen as lastUi are known there
                GameObject
                    wrapper = gameObject.aEx_addChild(
                        new GameObject("AnimWrapper for " + screenName));
                // The transition gets the wrapper holding the new UI, both entries and
                // showNewScreen to call when its animation ends.
                wrapper.aEx_addChild(newUi);
                showTransition(wrapper, pair, oldScreen, showNewScreen);
            }

            // Generation and sort order follow the transition setup; the transition callback
            // itself only runs later.
            generateUi(newUi, screenToShow);
            setCanvasSortOrderToTop(newUi);

            // Checked one frame later, so the canvas render mode is known; World Space canvases
            // may be moved, others only log an error.
            if (gameObject.transform.position != Vector3.zero) {
                //will not expect a canvas to be moved, will give problems in charts that are starting top left on 0|0
                this.execOnNextFrame(() => {
                    if (getCanvas().renderMode !=
                        RenderMode.WorldSpace) {
                        Log.e(
                            "The position of " + this + " is " + gameObject.transform.position +
                            "(!=0), UI not shown correctly on screen because of this", gameObject);
                    }
                });
            }

            if (showTransition == null) {
                showNewScreen(); //set new Ui active and destroy all old UIs
            }

            // Broadcast even when createUi threw, because generateUi catches and logs that error.
            EventBus.Broadcast(EVENT_SHOW_SCREEN, this, screenToShow, newUi);
            return true;
        }

        /// <summary>
        /// The first Canvas found under this GameObject, which is not necessarily the current
        /// screen's.
        /// </summary>
        Canvas getCanvas() {
            return gameObject.GetComponentInChildren<Canvas>();
        }

        /// <summary>
        /// Includes the current screen's name when the history is not empty.
        /// </summary>
        public override string ToString() {
            string path = gameObject.aEx_getPathInScene();
            UiScreen modifier = getCurrentUiModifier();
            if (modifier != null) {
                path += "(with " + modifier.getScreenName() + ")";
            }
            return "[" + path + "]";
        }

        /// <summary>
        /// Counts only children active in themselves, so UIs hidden while fading out are skipped.
        /// </summary>
        void assertActiveChildCountIsOne() {
            int activeCount = 0;
            for (int i = 0; i < gameObject.aEx_GetChildCount(); i++) {
                if (gameObject.aEx_GetChild(i).activeSelf) { //so to skip disabled ones (like animating out)
                    activeCount++;
                }
            }
        }


        void initUiCanvas(GameObject targetUiContainer) {
            uiFactory.setupAsCanvas(targetUiContainer);
        }

        /// <summary>
        /// Builds a stretched, masked wrapper inside the canvas, adds iOS insets, lets the screen
        /// fill the wrapper and measures how long that took.
        /// </summary>
        void generateUi(GameObject targetUiContainer, UiScreen screenToShow) {
            try {
                float start = Time.realtimeSinceStartup;

                GameObject wrapper =
                    targetUiContainer.aEx_addChild(new GameObject("WrapperForPadding")); //cant do before init, because then would be always upmost on screen, even if not overlay

                uiFactory.initTransformStretchStretchV2(wrapper);

                wrapper.aEx_allowUiInteraction();
                wrapper.aEx_GetOrAddComponent<RectMask2D>();

                // Example: a display scale of 2 gives a 20-unit top inset; iPhone X models also
                // get 44 units at the bottom.
                if (SystemHelper.is_iOS()) {
                    float statusBarHeight = 10*DisplayMetricsExtensions.GetScale();
                    var bottomOffset = SystemHelper.isIPhoneX() ? 44 : 0;
                    wrapper
                        .GetComponent<RectTransform>() //padding always because its needed to prevent stateS bar from overlaying
                        .aEx_setLeftRightTopBottom(0, 0,
                            statusBarHeight, bottomOffset);

                    // The status bar background is a sibling of the wrapper, stretched along the
                    // top with the inset height and tinted with the factory's primary color.
                    GameObject statusBar =
                        targetUiContainer.aEx_GetOrAddChild("StatusBarBackgroundImage");
                    Image backgroundImage = statusBar.aEx_GetOrAddComponent<Image>();
                    backgroundImage.aEx_setColor(uiFactory.usedColors.colorPrimary);

                    statusBar.GetComponent<RectTransform>().aEx_initStretchTop();
                    statusBar.GetComponent<RectTransform>().SetHeight(statusBarHeight);
                }

                screenToShow.createUi(this, uiFactory, wrapper);

                float duration = Time.realtimeSinceStartup - start;
                if (duration > MAX_DURATION_IN_S_ALLOWED_FOR_CREATEUI) {
                    Log.e("createUi() of modifier " + screenToShow +
                          " takes too long: durationInS=" + duration);
                }
                EventBus.Broadcast(EVENT_CREATE_SCREEN, this, screenToShow, duration);
            } catch (Exception e) {
                Log.e("Error while creating screen " + screenToShow.getScreenName(), e);
            }

            // Applied to the container and all its children, including objects added by createUi.
            targetUiContainer.aEx_setLayerInChildren(
                5); //we might have added objects that needs to be on this layer specifically, like buttons generated normally
        }

        /// <summary>
        /// Always returns true, even when nothing was closed because the last screen must stay
        /// open.
        /// </summary>
        bool closeScreenAndBackToLast() {
            if (!backToLastScreen()) {
                //ui active could be false from hiding this, while showing a new screen with built in transition, because the hiding of the old already happened, the new screen cancels that to prevent flickering which then ends in this result
                if (killAppOnLastScreenClosed) {
                    if (!EventBus.Broadcast(EVENT_HANDLE_QUIT_APPLICATION)) {
                        quitApplication();
                    }
                } else if (lastScreenCanBeClosed) {
                    closeTheLastOpenScreen();
                }
            }
            return true;
        }

        /// <summary>
        /// Application.Quit has no effect inside the Unity editor, so the log line shows where the
        /// app would quit.
        /// </summary>
        static void quitApplication() {
            Application.Quit();
            if (SystemHelper.isRunningInUnityEditor()) {
                Log.e("App would now execute Application.Quit");
            }
        }

        /// <summary>
        /// Compares references, so it only acts when exactly that instance is on top; otherwise it
        /// returns false without running any listener.
        /// </summary>
        public bool cancelAndCloseScreenV2(UiScreen screenToClose) {
            var currentScreenAndUi = getCurrentScreenAndUi();
            if (currentScreenAndUi == null) return false;
            if (currentScreenAndUi.first != screenToClose) return false;
            return cancelAndCloseScreen();
        }

        /**
         * does the old screen when doing this
         * executes the callback and if not returning false closes the screen and in the ui stack there will be the next screen
         * if there is a next screen, this will be returned to, otherwise app might close here
         * @returns if anything to cancel/close
         */
        public bool cancelAndCloseScreen() {
            // With an empty history neither cancel listeners nor closing run.
            if (!hasAtLeastOneScreenLeft()) {
                Log.e("No screen avaiable, cant execute cancel and close logic on " + this);
                return false;
            }
            // If any cancel listener refuses, nothing is closed and false is returned.
            if (cancelScreen()) {
                return closeScreenAndBackToLast();
            }
            return false;
        }

        /**
         * does the current screen when called, does then close and switch to the old screen
         */
        public bool saveAndCloseScreen() {
            // Does not check for an empty history first; with no save listeners saving succeeds
            // and the close still runs.
            if (saveScreen()) {
                return closeScreenAndBackToLast();
            }
            return false;
        }

        internal bool onCancelEventByUser() {
            return cancelAndCloseScreen();
        }

        /// <summary>
        /// Every listener is called even after one refuses, and listeners without an onCancel
        /// callback count as agreeing; any refusal makes the result false.
        /// </summary>
        bool cancelScreen() {
            var returnValue = true;
            var allListeners = GetComponentsInChildren<OnCancelListener>();
            foreach (OnCancelListener cancelListener in allListeners) {
                if (cancelListener.onCancel != null && !cancelListener.onCancel()) {
                    returnValue = false;
                }
            }
            return returnValue;
        }

        internal void onSubmitEventByUser() {
            Log.e("OnSubmit triggered by user, TODO not implemented!");
        }

        /// <summary>
        /// Every save listener runs, because &amp;= always evaluates its right side; the result is
        /// true only if all of them returned true.
        /// </summary>
        public bool saveScreen() {
            var returnValue = true;
            OnSaveListener[] saveListeners = GetComponentsInChildren<OnSaveListener>();
            if (saveListeners.isNullOrEmpty()) return returnValue;
            foreach (OnSaveListener saveListener in saveListeners) {
                returnValue &= saveListener.onSave();
            }
            return returnValue;
        }

        /// <summary>
        /// Needs at least two entries: pops the current one with its fade-out, then reactivates or
        /// rebuilds the entry below it.
        /// </summary>
        bool backToLastScreen() {
            if (!hasPreviousScreen()) return false;
            closeCurrentUiScreen();
            if (hasAtLeastOneScreenLeft()) {
                Pair<UiScreen, GameObject> current = getCurrentScreenAndUi();
                return show(current);
            }
            return false;
        }

        bool hasAtLeastOneScreenLeft() {
            return uiHistory.Count > 0;
        }

        public bool hasPreviousScreen() {
            // More than one entry is needed, because the current screen is itself in the history.
            return uiHistory.Count > 1;
        }

        /// <returns>in case of the lastScreenClosed event it can be, that the history is empty, so null would be there</returns>
        public Pair<UiScreen, GameObject> getCurrentScreenAndUi() {
            // Peek on an empty stack would throw, so null is returned instead.
            if (!hasAtLeastOneScreenLeft()) return null;
            return uiHistory.Peek();
        }

        //null save
        public T getCurrentScreenAs<T>() where T : UiScreen
        {
            // Uses a type test, so a mismatch gives default(T) without an exception.
            var currentScreenAndUi = getCurrentScreenAndUi();
            if (currentScreenAndUi == null) return default(T);
            UiScreen uiScreen = currentScreenAndUi.first;
            if (uiScreen is T) return (T) uiScreen;
            return default(T);
        }

        //null save
        public T findLatestScreenOfType<T>() where T : UiScreen {
            // Stack enumeration starts at the top, so this finds the most recently pushed matching
            // screen, or null when none matches.
            return (T) uiHistory.FirstOrDefault((s) => s.first is T)?.first;
        }

        /// <summary>
        /// Null when the history is empty; may also be a destroyed GameObject if the entry's UI was
        /// removed.
        /// </summary>
        public GameObject getCurrentUi() {
            Pair<UiScreen, GameObject> screenAndUi = getCurrentScreenAndUi();
            if (screenAndUi == null) return null;
            return screenAndUi.second;
        }

        /// <summary>
        /// Disabling the component runs OnDisable, which hides remaining children and stops
        /// listening for UI rebuilds.
        /// </summary>
        void closeTheLastOpenScreen() {
            closeCurrentUiScreen();
            enabled = false;
        }

        void closeCurrentUiScreen() {
            if (uiHistory.Count == 0) {
                Log.e(
                    "Trying to closeCurrentUiScreen and do uiHistory.Pop with " + uiHistory.Count +
                    ", if == 0 wont able to pop, and crash here");
                return;
            }
            // Popped before any fade-out, so the history already shows the next screen while the
            // old UI is still animating.
            Pair<UiScreen, GameObject> currentUi = uiHistory.Pop();

            // Destroying the UI and disabling the screen are deferred until the fade-out reports
            // completion.
            Action onTransitionDone = () => {
                currentUi.second.aEx_destroy(false);
                if (currentUi.first is MonoBehaviour) {
                    (currentUi.first as MonoBehaviour).enabled = false;
                }
            };

            // The field takes precedence over an IFadeOutTransition component, as with fade-in.
            UnityAction<Pair<UiScreen, GameObject>, Action> hideTransition = screenFadeOutTransition;

            if (hideTransition == null) {
                var fadeOutScript = GetComponent<IFadeOutTransition>();
                if (fadeOutScript != null) {
                    hideTransition = fadeOutScript.setupFadeOutTransition;
                }
            }

            if (hideTransition == null) {
                onTransitionDone(); //if animation not done, never do that..
            } else {
                // The transition must call onTransitionDone, otherwise the popped UI is never
                // destroyed and its screen stays enabled.
                hideTransition(currentUi, onTransitionDone); //should destroy the ui when animation done
            }
        }
    }
}
