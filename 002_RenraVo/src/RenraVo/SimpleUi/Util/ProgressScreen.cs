/*
 * Shows the progress (0..100) of named tasks in its own screen (GO "UcSimpleUi.SimpleUi.Util.ProgressScreen",
 * its old full type name, which callers look up). Progress >= 100 removes a task; a task can also
 * remove itself after a time (autoRemoteAfterms / timeout / timeoutTime / lifetimeMS, whichever is
 * given). While any task asks for showBlockingUi, a dark layer blocks the screens below.
 * Callable from any thread.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.Util {
    public static class ProgressScreen {
        public const string SCREEN_NAME = "UcSimpleUi.SimpleUi.Util.ProgressScreen";

        class ProgressTask {
            public float progress;
            public string text;
            public bool blocking;
            public bool allowCancel;
            public string errorCode;
        }

        static readonly Dictionary<string, ProgressTask> tasks = new Dictionary<string, ProgressTask>();

        public static void showProgress(string taskName, float progress = 0, bool showBlockingUi = false, string progressText = null, int autoRemoteAfterms = -1,
                                        bool allowCancel = false, string errorCode = null, int timeout = -1, int timeoutTime = -1, int lifetimeMS = -1, string labelText = null) {
            if (MainThread.isReady && !MainThread.isMainThread) {
                MainThread.InvokeAsync(() => showProgress(taskName, progress, showBlockingUi, progressText, autoRemoteAfterms, allowCancel, errorCode, timeout, timeoutTime, lifetimeMS, labelText));
                return;
            }
            if (progress >= 100) {
                tasks.Remove(taskName);
            } else {
                var task = new ProgressTask {
                    progress = progress, text = progressText ?? labelText ?? taskName,
                    blocking = showBlockingUi, allowCancel = allowCancel, errorCode = errorCode
                };
                tasks[taskName] = task;
                int removeAfterMs = new[] { autoRemoteAfterms, timeout, timeoutTime, lifetimeMS }.FirstOrDefault(ms => ms >= 0, -1);
                if (removeAfterMs >= 0) {
                    MainThread.getInstance().execAfterXSec(removeAfterMs / 1000f, () => removeTask(taskName, task));
                }
            }
            refreshUi();
        }

        static void removeTask(string taskName, ProgressTask task) {
            if (tasks.TryGetValue(taskName, out var current) && current == task) {
                tasks.Remove(taskName);
                refreshUi();
            }
        }

        static void refreshUi() {
            var screen = SimpleUiScreen.getOrAddScreen(SCREEN_NAME);
            screen.killAppOnLastScreenClosed = false;
            if (tasks.Count == 0) {
                screen.clearHistory();
                return;
            }
            var shownTasks = tasks.ToList();
            screen.show(SCREEN_NAME, (ui, f, target) => {
                bool blocking = shownTasks.Any(t => t.Value.blocking);
                target.aEx_GetParent().aEx_allowUiInteraction(blocking);
                target.aEx_GetParent().GetComponent<Canvas>().sortingOrder = ScreenOrderConsts.progressScreenOrder;
                if (blocking) target.aEx_GetOrAddComponent<Image>().color = new Color(0, 0, 0, 0.8f);
                var panel = target.aEx_addChild(f.newVerticalPanel(f.defaultSpacing, f.defaultPadding));
                if (blocking) f.initTransformStretchMiddle(panel); else f.initTransformStretchBottom(panel);
                foreach (var entry in shownTasks) {
                    var task = entry.Value;
                    string text = task.errorCode == null ? task.text : task.text + " (" + task.errorCode + ")";
                    var row = panel.aEx_addChild(f.newHorizontalPanel());
                    row.aEx_addChild(f.newText(text, task.allowCancel ? 0.7f : 1));
                    if (task.allowCancel) {
                        row.aEx_addChild(f.newButton("Cancel", 0.3f, _ => removeTask(entry.Key, task)));
                    }
                    panel.aEx_addChild(f.newProgressBar((int) task.progress, f.usedColors.colorAccent));
                }
            }, true);
        }
    }
}
