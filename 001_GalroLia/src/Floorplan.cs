/*
 * Serializable data model for a floor plan sheet. It holds where the sheet's image comes from,
 * hotspot items that place slides by id at x/y positions, the image's pixel size and its GPS
 * corner bounds. It also has helpers that create and check the prefixed local names of such
 * sheets.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using UnityEngine;

[Serializable] public class Floorplan {

	public string url;

	public string blobKey;

	public string md5hash;

	public List<FloorplanItem> hotspotsV2;

	public FileX localPathToFloorplanImg;

	public FloorplanSize size;

	public FloorplanGPSCoords gpsCoords;

	/// <summary>
	/// Runtime-only list, left out of serialization.
	/// </summary>
	[NonSerialized]
	public List<Vector2> northDirections;

	const string FP_PREFIX = "fp_";

	/// <summary>
	/// Builds "fp_" + Unix seconds + "_" + the first 8 hex digits of a new GUID, e.g.
	/// fp_&lt;seconds&gt;_3f2a9c1b, so the result always passes fpHasCorrectPrefix.
	/// </summary>
	internal static string generateNewUniqueName() {
		// the seconds alone repeat when several sheets are added at once
		return FP_PREFIX + DateTimeExtention.toUnixTimestamp(ServerDate.getLocalDateTime()) + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
	}

	public static bool fpHasCorrectPrefix(string fpLocalName) {
		// Null or empty names are rejected before the prefix test.
		if (CoreStringExtensions.isNullOrEmpty(fpLocalName)) {
			return false;
		}
		return fpLocalName.StartsWith(FP_PREFIX);
	}
}

[Serializable] public class FloorplanSize {

	public int x;
	public int y;
}

[Serializable] public class FloorplanItem : IQuadTreeObject, IEquatable<FloorplanItem> {

	public long sId;
	public float x;
	public float y;

	public bool Equals(FloorplanItem other) {
		if (other == null) {
			return false;
		}
		// Two items match when they have the same slide id and coordinates within the Float4
		// margin.
		return sId.Equals(other.sId) && Float4.isWithinMargin(x, other.x) && Float4.isWithinMargin(y, other.y);
	}

	public Vector2 GetPosition() {
		return new Vector2(x, y);
	}

	public override string ToString() {
		return "(" + x + ", " + y + ")";
	}
}

[Serializable] public class FloorplanGPSCoords {

	public float topLeftLon;
	public float topLeftLat;
	public float bottomRightLon;
	public float bottomRightLat;
}
