/*
 * Calls the given actions from OnEnable, OnDisable and OnDestroy of its GameObject.
 */
using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    public class LifecycleListener : MonoBehaviour {
        public Action taskOnEnable;
        public Action taskOnDisable;
        public Action taskOnDestroy;

        public void setup(Action onEnable, Action onDisable = null, Action onDestroy = null) {
            taskOnEnable = onEnable;
            taskOnDisable = onDisable;
            taskOnDestroy = onDestroy;
            // OnEnable already ran when the component was added: called on the next frame, once the screen that sets it up is built
            if (isActiveAndEnabled) this.execOnNextFrame(() => { if (isActiveAndEnabled) taskOnEnable.InvokeIfNotNull(); });
        }

        void OnEnable() { taskOnEnable.InvokeIfNotNull(); }
        void OnDisable() { taskOnDisable.InvokeIfNotNull(); }
        void OnDestroy() { taskOnDestroy.InvokeIfNotNull(); }
    }
}
