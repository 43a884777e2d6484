/*
 * The named elements (UiInjectionLinks) of a view, by injection name, with helpers that look up an
 * element's component and wire it like the SimpleUiFactory does. Unknown names are logged and give null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.UI {
    public class UiInjectionLinkMap : Dictionary<string, UiInjectionLink> {

        /// <returns>the link's GameObject if T is GameObject, else the component T on it</returns>
        public T getTargetComp<T>(string name) {
            UiInjectionLink link = this.TryGetValue(name);
            if (link == null) {
                Log.e("No UiInjectionLink found with injectionName=" + name);
                return default(T);
            }
            if (typeof(T) == typeof(GameObject)) return (T) (object) link.gameObject;
            T comp = link.GetComponent<T>();
            if (comp == null) Log.e("UiInjectionLink " + name + " has no " + typeof(T).Name, link.gameObject);
            return comp;
        }

        public GameObject getGameObject(string name) {
            return getTargetComp<GameObject>(name);
        }

        /// <summary> Makes the element a button that calls onClick with the button's GameObject. </summary>
        public Button setupButton(string name, UnityAction<GameObject> onClick) {
            var go = getGameObject(name);
            if (go == null) return null;
            var button = go.aEx_GetOrAddComponent<Button>();
            button.setOnClickAction(onClick);
            return button;
        }

        public Text setupText(string name, string text) {
            var t = getTargetComp<Text>(name);
            if (t != null) t.text = text;
            return t;
        }

        /// <param name="onSave">called on save of the screen with the new text, if it changed</param>
        public InputField setupInputField(string name, string currentValue, Func<string, bool> onSave = null, UnityAction<string> onValueChanged = null) {
            var inputField = getTargetComp<InputField>(name);
            if (inputField == null) return null;
            inputField.text = currentValue;
            if (onValueChanged != null) inputField.onValueChanged.AddListener(onValueChanged);
            SimpleUiFactory.setupSaveListenerForInputField(inputField, currentValue, onSave);
            return inputField;
        }

        public Toggle setupToggleCheckbox(string name, bool currentValue, Func<bool, bool> onSave, Func<bool, bool> onValueChanged = null) {
            var toggle = getTargetComp<Toggle>(name);
            if (toggle == null) return null;
            SimpleUiFactory.setupToggle(toggle, currentValue, onSave, onValueChanged);
            return toggle;
        }
    }
}
