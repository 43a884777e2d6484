/*
 * On Start, writes a Windows registry open command for an executable in the folder above the data
 * path and links the .holoproj extension to it. It then logs the first command-line argument if
 * there is one.
 */
using UnityEngine;
using RenraVo.SimpleUi.Util;
using System;
using JalmeRia;
using Microsoft.Win32;

public class OpenFileTests : MonoBehaviour {

	public OpenFileTests() { }

	// Use this for initialization
	void Start () {
		MainThread.getInstance();

		FileX file = new FileX(Application.dataPath, true);
		string path = file.parentDir + "/holoviewer.exe";
		string executablePath = path.Replace("/", @"\");
		Microsoft.Win32.RegistryKey key;
        key = Registry.ClassesRoot.CreateSubKey("holoviewer.exe" + @"\shell\Open\Command");
        // Quoting the path and %1 keeps paths with spaces as single arguments.
        key.SetValue("", "\"" + executablePath + "\" \"%1\"");
        key.Close();

		using (Microsoft.Win32.RegistryKey progidsKey = Registry.ClassesRoot.CreateSubKey(".holoproj" + @"\OpenWithProgids")) {
			progidsKey.SetValue("holoviewer.exe", string.Empty);
		}

		string filePath;
        string[] cmdParams;
        cmdParams = Environment.GetCommandLineArgs();
		if (cmdParams.Length >= 2) {
            filePath = cmdParams[1];
            Log.e("DONE: " + filePath);
        }
	}

	
}
