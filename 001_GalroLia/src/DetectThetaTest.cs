/*
 * Debug overlay that refreshes the drive list every frame and prints it. It also prints the path
 * and file count of the last folder reported by the DetectTheta on the same GameObject, which
 * Start needs to find.
 */
using System.IO;
using UnityEngine;

public class DetectThetaTest : MonoBehaviour {
	string[] drives;
	string detected;

	void Start() {
		drives = Directory.GetLogicalDrives();
		var dt = GetComponent<DetectTheta>();
		dt.thetaDetected += thetaDetected;
	}

	void Update() {
		drives = Directory.GetLogicalDrives();
	}

	void thetaDetected(string pathToPhoto) {
		detected = "path: " + pathToPhoto + ", photo cnt: " + Directory.GetFiles(pathToPhoto).Length;
	}

	void OnGUI() {
		string ss = string.Empty;
		foreach (var s in drives) {
			ss += s + ", ";
		}
		GUI.Label(new Rect(10, 10, 500, 20), ss);
		GUI.Label(new Rect(10, 40, 500, 20), detected);
	}
}
