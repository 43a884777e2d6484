/*
 * Watches the machine's logical drives and, when a new drive appears, looks on it for a known
 * camera photo folder, raising thetaDetected with that folder's full path. The snapshot taken in
 * OnEnable is the baseline, so drives already present then are never reported. checkDrives
 * compares each poll with the snapshot every updateRateInS seconds and stops at the first new
 * drive that has a matching folder.
 */
using System.IO;
using UC;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine.Events;
using UnityEngine;

public class DetectTheta : MonoBehaviour {
	public static DetectTheta instance(bool createIfNull) {
		return Singleton.instance<DetectTheta>(createIfNull);
	}
	public UnityAction<string> thetaDetected;
	public float updateRateInS = 1f;

	private List<string> thetaPhotoFolders = new List<string>() {
		"DCIM/100RICOH"
	};

	private string[] availableDrives;
	private Coroutine checkDrivesRoutine;

	void OnEnable() {
		availableDrives = Directory.GetLogicalDrives();
		checkDrivesRoutine = StartCoroutine(checkDrives());
	}

	void OnDisable() {
		if (checkDrivesRoutine != null) StopCoroutine(checkDrivesRoutine);
	}

	IEnumerator checkDrives() {
		while (true) {
			var drives = Directory.GetLogicalDrives();
			// Only the count is compared: a removal and an insertion between two polls leave it
			// equal, so neither branch runs and the new drive is not examined.
			if (drives.Length > availableDrives.Length) { //an drive was inserted - loop over and find relevant folder for Theta
				foreach (var drive in drives) {
					if (!availableDrives.Contains(drive)) {
						if (checkThetaPhotoFolders(drive)) {
							break; //no need to search for other drives
						}
					}
				}
				availableDrives = drives;
			} else if (drives.Length < availableDrives.Length) { //a drive was removed
				availableDrives = drives;
			}
			yield return new WaitForSeconds(updateRateInS);
		}
	}

	bool checkThetaPhotoFolders(string dir) {
		for (int i = 0; i < thetaPhotoFolders.Count; i++) {
			var path = Path.Combine(dir, thetaPhotoFolders[i]);
			if (Directory.Exists(path)) {
				if (thetaDetected != null) {
					thetaDetected(Path.Combine(dir, thetaPhotoFolders[i]));
				}
				return true;
			}
		}
		return false;
	}
}
