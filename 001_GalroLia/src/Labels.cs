/*
 * Serializable holders for label lists (those in use versus those allowed), a per-user map of
 * project settings keyed by string, and a viewer flag for the location marker.
 */
using System;
using System.Collections.Generic;

[Serializable] public class LocationMarker {

    public bool displayForViewers;
}

[Serializable] public class Labels {

	public List<Label> used;
	public List<Label> allowedToUse;
}

[Serializable] public class UserSettings {
	public string userId;
	public Dictionary<string, ProjectSettingsForUser> projectSettings;
}


[Serializable] public class ProjectSettingsForUser {
	public string projectId;
	public List<Label> defaultUsedForNewSlides;
}
