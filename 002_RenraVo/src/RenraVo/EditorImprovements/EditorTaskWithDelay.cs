/*
 * A debounced editor task: startOrRestartCountdown (re)starts a countdown and the task runs once,
 * on the main thread, when it ran out. Outside the Unity editor nothing is scheduled.
 */
using System;
using System.Threading;
using UnityEngine;

namespace RenraVo.EditorImprovements {
    public class EditorTaskWithDelay {
        readonly Action task;
        readonly int delayMs;
        Timer timer;

        public EditorTaskWithDelay(Action task, int delayMs) {
            this.task = task;
            this.delayMs = delayMs;
        }

        /// <summary> Saves the changed ScriptableObjects (e.g. color palettes edited in the inspector) to their asset files. </summary>
        public static EditorTaskWithDelay SaveOpenScriptableObjectChangesToAssetFiles() {
            return new EditorTaskWithDelay(() => {
#if UNITY_EDITOR
                UnityEditor.AssetDatabase.SaveAssets();
#endif
            }, 1000);
        }

        public void startOrRestartCountdown() {
            if (!Application.isEditor) return;
            lock (this) {
                timer?.Dispose();
                timer = new Timer(_ => MainThread.InvokeAsync(task), null, delayMs, Timeout.Infinite);
            }
        }
    }
}
