/*
 * Turns a createUi lambda into a UiScreen, optionally with a screen name.
 */
using System;
using UnityEngine;

namespace RenraVo.SimpleUi {
    public class UiModifier : UiScreen, IUiModifier {
        readonly Action<SimpleUiScreen, SimpleUiFactory, GameObject> createUiAction;
        public readonly string screenName;

        public UiModifier(Action<SimpleUiScreen, SimpleUiFactory, GameObject> createUi, string screenName = null) {
            createUiAction = createUi;
            this.screenName = screenName;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            createUiAction(ui, f, target);
        }
    }
}
