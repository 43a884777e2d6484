/*
 * Reads a JSON list of project ids from a fixed path and shows a screen with Login and START
 * buttons. If a user is logged in, START queues one task per id. Each task fetches that project's
 * history and saves it as <id>/history.json in the folder holding the id file, and that folder
 * opens when the last task finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ionic.Zip;
using UnityEngine;
using UcHoloplayer;
using UcHoloplayer.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;

namespace GalroLiaTestScripts {
	[RequireComponent(typeof(SimpleUiScreen))]
	public class DownloadHistories : MonoBehaviour {
		/// <summary>
		/// The file must deserialize as projectIds, for example {"ids":[1,2]}. Its parent folder
		/// receives the per-project output.
		/// </summary>
		public string path = "D:/holos/projectFixes/projectIds.json";

		void OnEnable() {
			getMainScreen().show(new DownloadHistoriesFromFile(path));
		}

		public static SimpleUiScreen getMainScreen() {
			return "MainScreen".newGOSingleton().getOrAddComponent<SimpleUiScreen>();
		}
	}

	class DownloadHistoriesFromFile : UiScreen {

		private FileX rootFolder;
		private List<long> ids = new List<long>();

		public DownloadHistoriesFromFile(string path) {
			rootFolder = new FileX(path).parentDir;
			// This replaces the empty default list. The ids are read once, when the screen object
			// is built.
			ids = new FileX(path).loadJsonFile<projectIds>().ids;
		}

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			var root = f.newDefaultVerticalContainer(target);
			root.addChild(f.newActionbar(ui, "Download Histories"));
			GameObject c = root.addChild(f.newVerticalPanel(3f, 24));

			c.addChild(f.newButton("Login", (_) => {
				UserManager.InstanceV2(this).getLoggedInUser(ui, (user) => { });
			}));

			// One queue is shared by every START press on this UI, so pressing START again queues
			// all ids a second time.
			var queue = new TaskQueueV3<bool>(TaskQueueV3<bool>.newDefaultScheduler(3));
			c.addChild(f.newButton("START", (_) => {
				if (UserManager.InstanceV2(this).loggedInUser == null) {
					Log.e("Please Log in first!");
					return;
				}

				ids.ForEach((id) => {
					queue.addTask(() => {
						bool done = false;
						var projFolder = rootFolder.getChild(id.ToString());
						// Each project gets its own folder named by the id, for example 42 gives
						// <root>/42/history.json.
						projFolder.createDir();
						HoloRestHelper.downloadProjectHistory(id.ToString(), (resp) => {
							projFolder.getChild("history.json").saveToJsonFile(resp);
							done = true;
						});

						// The task blocks, checking every 10 ms, until the history callback has
						// saved the file, so the queue's finish event follows the actual writes.
						while (done == false) {
							Thread.Sleep(10);
						}

						return true;
					});
				});

				queue.OnFinishedLastTask = () => {
					Log.e("Done downloading all histories!");
					rootFolder.openInExternalApp();
				};
			}));
		}
	}

	[Serializable]
	public class projectIds {
		public List<long> ids;
	}
}
