/*
 * Provides a screen with download and fix buttons for three colour groups (gelb, braun, green)
 * under a fixed folder. Download reads <colour>.txt as a JSON list of URLs and fetches each one
 * into the group folder. Fix loads slides.json from each downloaded child and merges every slide
 * into one <colour>_slides.json. Download must finish before Fix is pressed, because Fix reads
 * whatever children exist at that moment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UcHoloplayer.DataModel;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class MainScreenARMOB4927 : MonoBehaviour {
	public static SimpleUiScreen getMainScreen() {
		return SimpleUiScreen.getOrAddScreen("MainScreen");
	}

	void OnEnable() {
		MainThread.getInstance();
		getMainScreen().show(new ARMOB4927());
	}
}

class ARMOB4927 : UiScreen {
	/// <summary>
	/// Every group's input list, downloads and merged output live under this fixed root.
	/// </summary>
	private string folderPath = "D:/holos/ARMOB-4927";

	public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
		GameObject root = f.newDefaultVerticalContainer(target);
		root.addChild(f.newActionbar(ui, "Fixing ARMOB-4927"));
		GameObject c = root.addChild(f.newVerticalPanel());

		FileX parentFolder = new FileX(folderPath);

		c.addChild(f.newButton("Download gelb files", a => {
			FileX gelbTxt = parentFolder.getChild("gelb.txt");
			// The group folder is created before downloading so each file has a parent to be
			// written into.
			parentFolder.getChild("Gelb").createDir();
			FileX parentGelbFolder = parentFolder.getChild("Gelb");

			downloadFiles(gelbTxt, parentGelbFolder);
		}));

		c.addChild(f.newButton("Fix gelb files", a => {
			FileX parentGelbFolder = parentFolder.getChild("Gelb");
			string containerName = "gelb_slides.json";
			saveNewContainer(parentGelbFolder, containerName);
		}));

		c.addChild(f.newButton("Download braun files", a => {
			FileX gelbTxt = parentFolder.getChild("braun.txt");
			parentFolder.getChild("Braun").createDir();
			FileX parentGelbFolder = parentFolder.getChild("Braun");

			downloadFiles(gelbTxt, parentGelbFolder);
		}));

		c.addChild(f.newButton("Fix braun files", a => {
			FileX parentGelbFolder = parentFolder.getChild("Braun");
			string containerName = "braun_slides.json";
			saveNewContainer(parentGelbFolder, containerName);
		}));

		c.addChild(f.newButton("Download green files", a => {
			FileX gelbTxt = parentFolder.getChild("green.txt");
			parentFolder.getChild("Green").createDir();
			FileX parentGelbFolder = parentFolder.getChild("Green");

			downloadFiles(gelbTxt, parentGelbFolder);
		}));

		c.addChild(f.newButton("Fix green files", a => {
			FileX parentGelbFolder = parentFolder.getChild("Green");
			string containerName = "green_slides.json";
			saveNewContainer(parentGelbFolder, containerName);
		}));

		c.addChild(f.newButton("Open FOLDER", a => {
			parentFolder.openInExternalApp();
		}));
	}

	/// <summary>
	/// Each child's slides are appended in the order getChildren returns them. For example, a.holo
	/// with 2 slides and b.holo with 3 give 5 slides.
	/// </summary>
	private static void saveNewContainer(FileX parentGelbFolder, string containerName) {
		SlideContainer result = new SlideContainer();
		result.slides = new List<Slide>();
		for(int i = 0; i < parentGelbFolder.getChildren().Count; i++) {
			// Skipping the output file lets Fix be pressed again without reading its own earlier
			// result back in.
			if(parentGelbFolder.getChildren()[i].ToString().EndsWith(containerName)) { continue; }
			// Each child is opened as a zip where possible, so slides.json is looked up inside the
			// downloaded .holo.
			FileX child = parentGelbFolder.getChildren()[i].getAsZipFileIfPossible();
			Log.e("child=" + child);
			SlideContainer sc = child.getChild("slides.json").loadJsonFile<SlideContainer>();
			result.slides.AddRange(sc.slides);
		}

		// The merged container holds only the slides list, with no other field copied from the
		// sources.
		parentGelbFolder.getChild(containerName).saveToJsonFile(result);
		parentGelbFolder.openInExternalApp();
	}

	private static void downloadFiles(FileX gelbTxt, FileX parentGelbFolder) {
		SimpleText st = gelbTxt.loadJsonFile<SimpleText>();
		st.list.ForEach(x => {
			// Naming each file by the SHA-1 of its URL means a URL listed twice maps to the same
			// file name.
			LoadProjectExtension.downloadFileAsync(parentGelbFolder.getChild(x.GetSHA1Hash() + ".holo"), x, true, downloaded => { }, 60);
		});
	}
}

/// <summary>
/// This class gives the shape of the colour list files, such as {"list":["url1","url2"]}.
/// </summary>
[Serializable]
class SimpleText {
	public List<string> list;
}
