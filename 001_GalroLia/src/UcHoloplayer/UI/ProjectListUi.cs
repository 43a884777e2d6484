/*
 * CheckListItem adapts a Project for a CRUD list by giving its name as title, a stored icon path,
 * and its modification time as subtext. ProjectListUi builds a scrolling list of projects. Each
 * row is created or reused by ProjectListItem, which does three things: it fires the project's
 * one-shot list hook, routes clicks to the selection callback, and starts a thumbnail download.
 * The thumbnail is applied only if the row still shows the same project when the download
 * finishes.
 */
using System;
using System.Collections.Generic;
using UcAfterLife;
using ZentaFen.Controller;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcHttp;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CheckListItem : CrudListItem
{
	public string icon;
	public Project project;

	public CheckListItem (Project proj, string icon)
	{
		this.project = proj;
		this.icon = icon;
	}

	public string getTitle ()
	{
		return project.name;
	}

	public string getIconPath ()
	{
		return icon;
	}

	public string getSubtext ()
	{
		// modifiedAt is read as a Unix timestamp and converted to local time before being
		// formatted as year/month/day hour:minute.
		var time = default (DateTime).NewDateTimeFromUnixTimestamp (project.modifiedAt);
		time = time.ToLocalTime ();

		return time.ToString ("yyyy/MM/dd HH:mm");
	}
}

namespace UcHoloplayer.UI
{
    internal class ProjectListUi : UiScreen
    {
        private Action<Project> onProjectSelected;

	private GameObject actionBar;
	/// <summary>
	/// Shared by every row this screen builds, so all thumbnail downloads go through one
	/// Downloader.
	/// </summary>
	private Downloader d;
	private FileX cachedHolosFolder;

        public ProjectListUi (List<Project> projects, GameObject actionBar, Action<Project> onProjectSelected, FileX cachedHolosFolder)
        {
            this.projects = projects;
	    this.actionBar = actionBar;
            this.onProjectSelected = onProjectSelected;
	    this.d = new Downloader ();
	    this.cachedHolosFolder = cachedHolosFolder;
        }

        class ProjectListItem : ListUiItem<Project>{
		const float elemHeight = 150f;
		GameObject imgObj;
		ProjectListUi m;
		Text textComp;
		Project currentProject;

		public GameObject setupUi(GameObject reusableObj, SimpleUiScreen ui, SimpleUiFactory f, Project p){
			// Cleared after the call, so the hook runs once per project even when its row is set
			// up again after scrolling.
			if (p.onItemInListReached != null) {
				p.onItemInListReached ();
				p.onItemInListReached = null;
			}

			if (m == null) {
				m = ui.getCurrentUiModifier<ProjectListUi>();
			}

			// A null reusableObj means a new row, and textComp and imgObj are captured here. On
			// reuse, only the caption text changes, which depends on this same item instance
			// having built the row earlier.
			if (reusableObj == null) {
				reusableObj = f.newImage (null, p.name, elemHeight);
				textComp = reusableObj.aEx_GetChild ("ImageCaption").GetComponent<Text> ();
				textComp.raycastTarget = false;

				imgObj = reusableObj.aEx_GetChild ("Image");
			} else {
				textComp.text = p.name;
			}
			f.setupAsImage (imgObj);

			UnityAction<GameObject> action = delegate(GameObject obj) {
				m.onProjectSelected(p);
			};
			f.setOnClick (imgObj, action, true);
			// Records the project this row now shows, so a thumbnail that arrives after the row
			// was recycled for another project is ignored.
			currentProject = p;

			if (!string.IsNullOrEmpty (p.thumbnailUrl)) {
				HoloRestHelper.downloadThumnailForProject (m.d, p, m.cachedHolosFolder, delegate(FileX thumbFile) {
					if(reusableObj != null && thumbFile != null && currentProject == p){
						var img = reusableObj.aEx_GetChild ("Image");
						f.setupAsImage(img, thumbFile.loadAsset<Sprite>());
						img.aEx_GetOrAddComponent<FadeInViaAlpha>();
					}
				});
			}

			return reusableObj;
		}
	}

	List<Project> projects;

        public void createUi (SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
		GameObject actionBar = null;
		// The actionBar field is passed as the third argument, and the local null variable as the
		// fourth.
		GameObject listView =  f.createListUi<Project, ProjectListItem>(ui, projects, this.actionBar, actionBar);

		target.aEx_addChild (listView);

		listView.aEx_GetOrAddComponent<Image>().color = Constants.darkBlue;
        }
    }
}
