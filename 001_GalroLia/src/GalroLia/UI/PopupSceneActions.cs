/*
 * A popup of up to seven scene actions, set up fluently: call create() or the constructor, then
 * chain onX setters that each store one Action and return the same popup. setupUiLinks wires each
 * button to save and close the popup and then run its stored action. After that it shows only the
 * buttons whose action is non-null. Visibility is decided once there, so actions must be set
 * before the popup's links are set up; a later setter changes what a click does but does not
 * reveal a hidden button.
 */
using System;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace GalroLia.UI
{
    /// <summary>
    /// Popup for choosing and performing an action on the selected scene.
    /// </summary>
	public class PopupSceneActions : MenuOverlayV2 
    {
        /// <summary>
        /// One callback per button; a button whose callback is left null is hidden.
        /// </summary>
        Action onRetakeImageAction;
        Action onSetCategoriesAction;
        Action onLinkSceneAction;
        Action onAdd2DImageAction;
        Action onAdd2DMarkupAction;
        Action onDeleteSceneAction;
        Action onOpenBrowserAction;

        public PopupSceneActions() : base("PopupSceneActions") { }
        /// <summary>
        /// Same as the constructor, returned so calls can be chained.
        /// </summary>
        public static PopupSceneActions create()
        {
            return new PopupSceneActions();
        }

        /// <summary>
        /// Kept so their visibility can be set once every button is wired.
        /// </summary>
        private Button retakeBtn;
        private Button categoriesBtn;
        private Button linkBtn;
        private Button imageBtn;
        private Button markupBtn;
        private Button deleteBtn;
        private Button openBrowserBtn;

        public override void setupUiLinks(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, UiInjectionLinkMap map)
        {
            //-------------------------------------------------------------------- RETAKE IMAGE            
            retakeBtn = map.setupButton(R.id.retake_image, (a) =>
            {
                // The action fields are read when a button is clicked, not when it is wired. Each
                // handler closes the popup first and then invokes its action.
                ui.saveAndCloseScreen();
                onRetakeImageAction.InvokeIfNotNull();
            });

            //-------------------------------------------------------------------- SET CATEGORIES            
            categoriesBtn = map.setupButton(R.id.set_categories, (a) =>
            {
                ui.saveAndCloseScreen();
                onSetCategoriesAction.InvokeIfNotNull();
            });

            //-------------------------------------------------------------------- LINK SCENE            
            linkBtn = map.setupButton(R.id.link_scene, (a) =>
            {
                ui.saveAndCloseScreen();
                onLinkSceneAction.InvokeIfNotNull();
            });

            //-------------------------------------------------------------------- ADD IMAGE            
            imageBtn = map.setupButton(R.id.add_image, (a) =>
            {
                ui.saveAndCloseScreen();
                onAdd2DImageAction.InvokeIfNotNull();
            });

            //-------------------------------------------------------------------- ADD MARKUP
            markupBtn = map.setupButton(R.id.add_markup, (a) =>
            {
                ui.saveAndCloseScreen();
                onAdd2DMarkupAction.InvokeIfNotNull();
            });

            //-------------------------------------------------------------------- DELETE (MENU)
            deleteBtn = map.setupButton(R.id.delete_scene, (a) =>
            {
                ui.saveAndCloseScreen();
                onDeleteSceneAction.InvokeIfNotNull();
            });

            //-------------------------------------------------------------------- OPEN IN BROWSER (MENU)
            openBrowserBtn = map.setupButton(R.id.open_in_browser, (a) =>
            {
                ui.saveAndCloseScreen();
                onOpenBrowserAction.InvokeIfNotNull();
            });

            // Runs after all buttons are wired; e.g. with only onDeleteScene and onOpenInBrowser
            // set, only the delete and open-in-browser buttons stay active.
            retakeBtn.gameObject.SetActive(onRetakeImageAction != null);
            categoriesBtn.gameObject.SetActive(onSetCategoriesAction != null);
            linkBtn.gameObject.SetActive(onLinkSceneAction != null);
            imageBtn.gameObject.SetActive(onAdd2DImageAction != null);
            markupBtn.gameObject.SetActive(onAdd2DMarkupAction != null);
            deleteBtn.gameObject.SetActive(onDeleteSceneAction != null);
            openBrowserBtn.gameObject.SetActive(onOpenBrowserAction != null);
        }

        /// <summary>
        /// Each setter overwrites any earlier action for its button and returns this, so calls
        /// chain, e.g. create().onDeleteScene(a).onOpenInBrowser(b).
        /// </summary>
        public PopupSceneActions onRetakeImage(Action action) { onRetakeImageAction = action; return this; }
        public PopupSceneActions onSetCategories(Action action) { onSetCategoriesAction = action; return this; }
        public PopupSceneActions onLinkScene(Action action) { onLinkSceneAction = action; return this; }
        public PopupSceneActions onAdd2DImage(Action action) { onAdd2DImageAction = action; return this; }
        public PopupSceneActions onAdd2DMarkup(Action action) { onAdd2DMarkupAction = action; return this; }
        public PopupSceneActions onDeleteScene(Action action) { onDeleteSceneAction = action; return this; }
        public PopupSceneActions onOpenInBrowser(Action action) { onOpenBrowserAction = action; return this; }
    }
}
