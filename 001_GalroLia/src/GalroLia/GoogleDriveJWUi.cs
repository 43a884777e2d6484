/*
 * Lets the user pick sheet files from Google Drive and turns each downloaded file into a new
 * project or an added sheet. createUi first checks for Wi‑Fi. Without it, the screen shows a
 * waiting notice and a Wi‑Fi settings button, then polls every half second until any connection
 * appears. It then logs in if needed and lists the folder's items sorted by title. The selection
 * callback queues one task per file whose extension passes the floorplan type filter; each task
 * downloads the file to the temp cache, converts it and hands it to TourManager. When the queue
 * finishes, the floorplan editor opens on the last floorplan slide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GoogleDrive;
using UcGoogleAnalytics;
using UcGoogleDrive.UI;
using UcGoogleDrive.Util;
using ZentaFen;
using UcHoloplayer.DataModel;
using UcHoloplayer.Util;

using GalroLia.UI;
using JalmeRia;
using RenraVo.SimpleUi;

using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = System.Object;

using UcMaps;

namespace GalroLia {
	/// <summary>
	/// A UiScreen whose content is built in createUi; project and slideContainer can be replaced
	/// when the first downloaded file creates a new project.
	/// </summary>
	class GoogleDriveJWUi : UiScreen {
		private GameObject pleaseWaitGO;
		private Project project;
		private SlideContainer slideContainer;
		/// <summary>
		/// Handed on unchanged to GoogleDriveCRUDList.
		/// </summary>
		private bool allowMultiSelect;

		// Download Progress
		private const string downloadingTaskName = "gdrive downloading";
		private const string processingTaskName = "gdrive processing";
		private string processingText = "Processing data from GoogleDrive..";
		private string downloadingText = "Downloading..";

		// PDF Conversion
		private string converterTaskName = "pdfConverter";

		public GoogleDriveJWUi(Project project, SlideContainer slideContainer, bool allowMultiSelect) {
			this.project = project;
			this.slideContainer = slideContainer;
			this.allowMultiSelect = allowMultiSelect;
		}

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			// Closes this screen when the cancel event is raised on the target during login.
			EventBus.AddEventListener(target, "GoogleDriveLoginCancel", delegate {
				ui.cancelAndCloseScreen();
			});
			
			GameObject verticalContainer = f.newDefaultVerticalContainer(target, -1f, 0);
			verticalContainer.aEx_addChild(f.newActionbar(ui, "Choose A Sheet", TextAnchor.MiddleLeft));
			verticalContainer.aEx_addChild(f.newPlaceholder(0.2f));
			pleaseWaitGO = f.newTextCaption(JWConstants.GDrive_waitConnectGDrive);
			verticalContainer.aEx_addChild(pleaseWaitGO);

			// Only a Wi‑Fi connection counts here, with a 1.5 s timeout; without one, the wait
			// caption is hidden, replaced by a notice, and polling starts.
			InternetConnectionHelper.hasInternetViaWifi(inetViaWifi => {
				if(!inetViaWifi) {
					pleaseWaitGO.aEx_SetActive(false);
					GameObject waitForInetGO = f.newTextCaption(JWConstants.GDrive_waitInternetInfo, 20);
					UIHelperClass.addRowOnVerticalPanel(f, verticalContainer, waitForInetGO, 0.1f);
					verticalContainer.aEx_addChild(f.newPlaceholder(0.2f));

					GameObject horizontalPanel = verticalContainer.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
					addWifiSettingsButton(f, horizontalPanel);

					waitForInetToLinkToGdrive(ui, f, target);
				} else {
					linkGoogleDrive(ui, f, target);
				}
			}, timeoutInSec: 1.5f);
		}

		/// <summary>
		/// The button and its two padding placeholders are added only where the platform can open
		/// Wi‑Fi settings.
		/// </summary>
		static void addWifiSettingsButton(SimpleUiFactory f, GameObject horizontalPanel) {
			if(ShareHelper.isOpenWifiSettingsSupported()) {
				horizontalPanel.aEx_addChild(f.newPlaceholder(0.1f));
				horizontalPanel.aEx_addChild(f.newButton("OPEN WIFI SETTINGS", 1.0f, f.usedColors.colorAccent, _ => {
					AnalyticsHelper.TrackScreenEvent("GoogleDriveUI", "openWifiSettings");
					ShareHelper.openWifiSettings();
				}));
				horizontalPanel.aEx_addChild(f.newPlaceholder(0.1f));
			}
		}

		/// <summary>
		/// Rechecks every 0.5 s and, unlike the first check, accepts any connection. It stops once
		/// the target has been destroyed (Unity's null check), and otherwise reschedules itself.
		/// </summary>
		void waitForInetToLinkToGdrive(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			MainThread.getInstance().execAfterXSec(0.5f,
			delegate {
				InternetConnectionHelper.hasInternet(inetViaWifi => {
					if(target == null)
						return;
					if(inetViaWifi) {
						linkGoogleDrive(ui, f, target);
					} else {
						waitForInetToLinkToGdrive(ui, f, target);
					}
				}, timeoutInSec: 1.5f);
			});
		}

		/// <summary>
		/// On login failure it logs, shows a toast with the error text and closes the screen; on
		/// success, or when already logged in, it loads the item list.
		/// </summary>
		void linkGoogleDrive(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			GoogleDriveClient gdClient = GoogleDriveClient.instance(true);
			if(!gdClient.isLoggedIn()) {
				gdClient.logInToGoogleDrive(user => {
					onGdFileSelectedV2(ui, f, target);
				}, errMsg => {
					Log.e("failed to connect to GoogleDrive");
					RenraVo.SimpleUi.UI.Toast.show("Can't connect to GoogleDrive: " + errMsg, 16, 1.5f);
					ui.cancelAndCloseScreen();
				});
				return;
			} else {
				onGdFileSelectedV2(ui, f, target);
			}
		}

		private void onGdFileSelectedV2(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			// The root folder is fetched by the literal ID "root"; any other folder goes through
			// getItemsList.
			if(getCurrentFolder().isRoot()) {
				GoogleDriveClient.instance(true).getChildrenListFromID("root", delegate(List<File> allItems) {
					showGoogleDriveItemList(ui, allItems);
				});
				return;
			} else {
				GoogleDriveClient.instance(true).getItemsList(getCurrentFolder(), delegate(List<File> allItems) {
					showGoogleDriveItemList(ui, allItems);
				});
			}
		}

		private void showGoogleDriveItemList(SimpleUiScreen ui, List<File> allItems) {
			// The current screen is saved and closed before the list screen is shown, and the
			// items are sorted by Title, so "b.pdf" follows "a.jpg".
			ui.saveAndCloseScreen();
			allItems = allItems.OrderBy(x => x.Title).ToList();

			ui.show(new GoogleDriveCRUDList(allItems, getCurrentFolder(), allowMultiSelect, onGDriveItemSelected, validFileTypeFilter:JWConstants.jobWalkFloorplanValidType, notSupportedErrMsg:"Supported image file: .jpeg, .jpg, .pdf"));
		}

		/// <summary>
		/// A null selection returns false. Otherwise the method returns true at once, while
		/// downloads run later inside the queue.
		/// </summary>
		private bool onGDriveItemSelected(SimpleUiScreen ui, IEnumerable<Pair<GDriveListItem, bool>> itemsSelected) {
			if(itemsSelected == null)
				return false;
			var itemList = itemsSelected.ToList();

			TaskQueueV3<bool> q = new TaskQueueV3<bool>(1);
			return downloadEachItem(ui, itemList, q);
		}

		/// <summary>
		/// The processing progress is set to 0 now and to 100 when the converter calls back;
		/// onConverted may be null.
		/// </summary>
		void convertFileIfNeeded(SimpleUiScreen ui, FileX targetFile, Action<FileX> onConverted = null) {
			TaskQueueV3<bool> conversionQueue = new TaskQueueV3<bool>(1);
			// Show Processing only
			ProgressScreen.showProgress(processingTaskName, 0, true, processingText);
			RedirectHelper.ConvertDownloadedFile(ui, conversionQueue, targetFile, project, slideContainer, false, convertedFile => {

				ProgressScreen.showProgress(processingTaskName, 100, true, processingText);
				onConverted.InvokeIfNotNull(convertedFile);
			});
		}

		bool downloadEachItem(SimpleUiScreen ui, List<Pair<GDriveListItem, bool>> itemList, TaskQueueV3<bool> conversionQueue) {
			ProgressScreen.showProgress(converterTaskName, 0, true, "Please wait...");

			itemList.ForEach(item => {

				var selectedFile = item.first.model;
				// The cache file takes the file-name part of the Drive title, so "plan.pdf" maps
				// to plan.pdf in the temp folder, and two items with the same title share one
				// path.
				FileX targetFile = LoadProjectExtension.getTempFileCacheFolder().getChild(System.IO.Path.GetFileName(selectedFile.Title), false);

				// Items whose extension fails the filter get no task and are skipped without a
				// message.
				if(JWConstants.jobWalkFloorplanValidType.ContainsUsingToLower(selectedFile.FileExtension)) {
					conversionQueue.addTask(() => {
						bool doneDownload = false;
						// Any cached copy is removed so the download always writes a fresh file.
						if(targetFile.exists)
							System.IO.File.Delete(targetFile.path);
						if(!targetFile.exists) {
							ProgressScreen.showProgress(downloadingTaskName, 0, true, downloadingText);

							GoogleDriveClient.instance(true).downloadFileFromGD(selectedFile, data => {
								ProgressScreen.showProgress(downloadingTaskName, 100, true, downloadingText);
								// Null data ends the task without writing, converting or adding a
								// sheet.
								if(data == null) {
									doneDownload = true;
									return;
								}

								FileX.WriteAllBytes(targetFile.path, data);
								convertFileIfNeeded(ui, targetFile, convertedFile => {
									addNewSheetOrProject(convertedFile);
									doneDownload = true;
								});
							});
						}

						// The task blocks its thread, polling every 100 ms until the download or
						// conversion callback sets doneDownload, so it reports true only after the
						// file was added or its download returned nothing.
						while(!doneDownload) {
							System.Threading.Thread.Sleep(100);
						}
						return true;
					});
				}
			});
			// Assigned after all tasks are queued. If no floorplan slide exists, for example
			// because every download returned null for a new project, no editor opens.
			conversionQueue.OnFinishedLastTask = () => {
				ProgressScreen.showProgress(converterTaskName, 100, true, "Please wait...");
				if(slideContainer == null || !slideContainer.getFloorplanSlides().Any())
					return;
				FloorplanManagerV2 fpMan = FloorplanManagerV2.instance(true);
				fpMan.setMode(FloorplanManagerV2.Mode.edit);
				ui.show(new VelvatroFloorplanHudV3(project, slideContainer, slideContainer.getFloorplanSlides().Last()));
			};
			return true;
		}

		/// <summary>
		/// A missing converted file only shows a toast. With no container yet, newProject fills
		/// both fields through out, so later files in the same batch are added as sheets to that
		/// new project.
		/// </summary>
		void addNewSheetOrProject(FileX convertedFile) {
			if(!convertedFile.isNotNullAndExists()) {
				RenraVo.SimpleUi.UI.Toast.show("Sheet file doesn't exist!", 16, 1.5f);
				return;
			}
			if(slideContainer == null) {
				TourManager.newProject(convertedFile, out project, out slideContainer, convertedFile.getFileName(), null);
			} else {
				TourManager.addAdditionalSheet(convertedFile, project, slideContainer, convertedFile.getFileName(), null);
			}
		}

		/// <summary>
		/// Each call builds a new File around an empty JsonGoogleDataModel.
		/// </summary>
		private File getCurrentFolder() {
			return new File(new JsonGoogleDataModel());
		}

		static void newWarningDialog(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			GameObject warningText = f.newWarningText("Supported image file: .jpeg, .jpg, .pdf");
			target.aEx_addChild(warningText);
		}
	}
}
