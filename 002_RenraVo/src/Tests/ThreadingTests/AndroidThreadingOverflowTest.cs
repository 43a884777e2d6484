/*
 * Screen and component that puts thousands of tasks on a FutureQueue. Each task computes a
 * percentage and broadcasts a status string through EventBus from the main thread, and the
 * screen's text label shows the latest one. OnEnable starts the plain version;
 * startQueueWithBlocking adds a check so that only rising progress is reported.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using System;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;

namespace Tests.ThreadingTests {
	[Obsolete("Uses the old FutureQueue which is not used anymore")]
	public class AndroidThreadingOverflowTest : MonoBehaviour, UiScreen {
        private const string EVENT_UPDATE_STATUS = "EVENT_UPDATE_STATUS";

		public int downloadTasksCount = 6000;


		void OnEnable() {
			MainThread.getInstance();
			startQueue();
		}

		private void startQueueWithBlocking() {
			FutureQueue<bool> queue = new FutureQueue<bool>(1, call_finishTaskCallback_onMainThread: false);

			// The loop steps by 2, so the default of 6000 queues 3000 tasks, numbered 0, 2, ...
			// 5998.
			for(int i = 0; i < downloadTasksCount; i += 2) {
				int currentTaskNr = i;
				Pair<int, int> oldProgress = new Pair<int, int>(0, 0);
				queue.addTask(() => {
					// Integer percent: task 5998 of 6000 gives 599800 / 6000 = 99, so 100 is never
					// shown.
					int progress = 100 * currentTaskNr / downloadTasksCount;
					if(progress > oldProgress.second) {
						oldProgress.setSecond(progress);
						Debug.LogError("progress: " + progress);
						// Sends the broadcast to the main thread, where the listener from createUi
						// sets the Text component.
						MainThread.InvokeAsync(() => {
                            EventBus.Broadcast(EVENT_UPDATE_STATUS, "Downloading.. " + progress + "%");
                        });
					} else {
						Debug.LogError("skipping progress: " + progress);
					}
					return true;
				});
			}

			queue.start();
		}

		private void startQueue() {
			FutureQueue<bool> queue = new FutureQueue<bool>(1, call_finishTaskCallback_onMainThread: false);

			for(int i = 0; i < downloadTasksCount; i += 2) {
				int currentTaskNr = i;
				Pair<int, int> oldProgress = new Pair<int, int>(0, 0);
				queue.addTask(() => {
					int progress = 100 * currentTaskNr / downloadTasksCount;
					Debug.LogError("progress: " + progress);
					MainThread.InvokeAsync(() => {
                        EventBus.Broadcast(EVENT_UPDATE_STATUS, "Downloading.. " + progress + "%");
                    });
					return true;
				});
			}

			queue.start();
		}

		public void createUi(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject target) {
			GameObject text = target.aEx_addChild(f.newText("progress...", 1f));

			EventBus.AddEventListener<string>(target, EVENT_UPDATE_STATUS, (progress)=> {
				text.GetComponent<Text>().text = progress;
			});
		}

	}
}
