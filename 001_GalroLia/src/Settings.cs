/*
 * Serializable per-project settings with value equality across all its fields. It also checks that
 * the stored project format version is not newer than the newest one this code handles.
 */
using System;

using UnityEngine;

[Serializable] public class Settings : IEquatable<Settings> {

	public const string v2_3 = "2.3";
	public const string v2_4 = "2.4";
	public const string v2_5 = "2.5";

	public bool showStatistics;

	public string opcuaServerUrl;

	public bool opcuaEnabled;

	public string projectFormatVersion;

	public string jwAppVersion;
	
	public string bundleAppId;
	
	public bool showTimestampWatermark;

	public string unitSystem { get; set; }

	public string waypointColor;

	public bool hideTimetravelDropdown;

	public static string getLatestProjVersion() {
		// Currently "2.5"; raising it lets newer project files pass hasSupportedVersionNumber.
		return v2_5;
	}
	
	public bool hasSupportedVersionNumber() {
	    // Compared as System.Version, so "2.10" counts as newer than "2.5". "2.6" fails, "2.4"
	    // passes, and a null or empty version passes; a string Version can't parse throws.
	    if (!string.IsNullOrEmpty(projectFormatVersion) && new Version(projectFormatVersion) > new Version(getLatestProjVersion())) {
	        return false;
	    }
	    return true;
	}

	public bool Equals(Settings other) {
		if (other == null) {
			return false;
		}
		return unitSystem == other.unitSystem
            && jwAppVersion == other.jwAppVersion
			&& projectFormatVersion == other.projectFormatVersion
            && opcuaEnabled == other.opcuaEnabled
		    && opcuaServerUrl == other.opcuaServerUrl
		    && showStatistics == other.showStatistics
            && showTimestampWatermark == other.showTimestampWatermark
            && waypointColor == other.waypointColor
            && bundleAppId == other.bundleAppId
            && hideTimetravelDropdown == other.hideTimetravelDropdown;
	}
}
