/*
 * Serializable project integration settings: one Autodesk link described by hub, provider, project
 * id and name, with field-by-field value equality.
 */
using System;
using UnityEngine;

[Serializable] public class Integrations : IEquatable<Integrations> {

	public AutodeskIntegration autodesk;

	public bool Equals(Integrations other) {
		if (other == null) {
			return false;
		}
		// Two missing Autodesk links count as equal. If only this side lacks one, the result is
		// false, and AutodeskIntegration.Equals returns false when handed null.
		return autodesk == null && other.autodesk == null || autodesk != null && autodesk.Equals(other.autodesk);
	}

}

[Serializable] public class AutodeskIntegration : IEquatable<AutodeskIntegration> {

	public string hubId;
	public string projectName;
	public string providerId;
	public string projectId;

	public bool Equals(AutodeskIntegration other) {
		if (other == null) {
			return false;
		}
		return hubId == other.hubId && projectName == other.projectName && providerId == other.providerId && projectId == other.projectId;
	}
}
