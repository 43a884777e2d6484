/*
 * Serializable slide model of a project. A slide carries its type, marker and 360 image data,
 * camera, GPS, scene nodes and labels, and may hold child slides. Child slides are loaded lazily
 * through SlideNodesLoader under a lock and get their parent container set when assigned. Helpers
 * answer whether slides or node trees have children or animations, switch visible layer groups and
 * make new ids. The smaller classes below are serialized parts of a slide, several with
 * field-by-field equality, some using a float margin or an order-independent list comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Newtonsoft.Json;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using Enumerable = System.Linq.Enumerable;

/// <summary>
/// Equality by slide id alone, for hashed collections; identical references, including two nulls,
/// match without reading sId.
/// </summary>
public class SlideIdEqualityComparer : IEqualityComparer<Slide>
{
  public bool Equals(Slide a, Slide b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }
        return a.sId.Equals(b.sId);
    }

    public int GetHashCode(Slide obj)
    {
        return obj.sId.GetHashCode();
    }
}

	/// <summary>
	/// Slide identity for Equals is sId plus slideName; child slides, parent and the created
	/// GameObject aren't part of it.
	/// </summary>
	[Serializable] public class Slide : IEquatable<Slide> {

	/// <summary>
	/// Values expected in slideType.
	/// </summary>
	public const string SLIDE_TYPE_3D = "ar";
    public const string SLIDE_TYPE_CHECKLIST = "checklist";
	public const string SLIDE_TYPE_HTML = "html";
	public const string SLIDE_TYPE_FLOORPLAN_SLIDE = "floorplan";

	public string slideName;

	public string slideType;
	
	public long sId;

	public string markerType;
	public const string MARKER_SPHERE = "TYPE_SPHERE";
	public const string MARKER_TYPE_CUBE = "TYPE_CUBE";

	public const string MARKER_2D = "TYPE_2D";
	public const string MARKER_3D = "TYPE_3D";
	public const string MARKER_NO_MARKER = "NONE";
    public const string MARKER_SELECTION_CANCELED = "-1";

	public string slideDescription;

	public string createdBy;

	#region cinematic
	public long cinematicDuration;
	#endregion cinematic

	[Obsolete("not used anymore, should be null normally")]
	public FileX localThumbnail;

	[Obsolete("use localThumbnail instead", true)]
    public string thumbnail;
	
	public string thumbnailUrl;

	public Float4 savedCamRot;

	public SlideCam camera;

	[Obsolete("Use getters and setters instead, only public for serialization")]
	public long timeStamp;

	public string marker;
	public string markerUrl;

	public float markerHeight;

	public float markerWidth;

	public string pointcloudName;
	public string pointcloudUuid;
	public string pointcloudUrl;

	public string htmlPath;

	public string origFile;

	public LiveStream livestream;
	
	public MarkerV2 markerV2;
	public MarkerV3 markerV3;

	public GPSData gpsData;

	public SlideMetadata metadata;

    [Obsolete("use V2 instead", true)]
    public List<Slide> slideNodes;
    public string slideNodesUrl;
    public SlideNodesSummary slideNodesSummary;

    public Floorplan floorplanDetails;
    /// <summary>
    /// Guards the lazy load in getSlideNodes and assignment through the slideNodesV2 setter so the
    /// two don't interleave.
    /// </summary>
    object threadLockForslideNodesV2Access = new object();

    internal UnityEngine.Events.UnityAction onHideAction;
    
    public List<Node> nodes = new List<Node>();

    public Labels labels;

    /// <summary>
    /// Not serialized; set by the constructor and by SlideContainer.assignParentToEachSlide.
    /// </summary>
    [NonSerialized] public SlideContainer parent;
    [Obsolete("only used for conversion, do not use!", true)] [NonSerialized]
    internal Float4 parent_floorplan_pos_temp;

    /// <summary>
    /// If set to true only one layer can be active for each slides (recommended)
    /// </summary>
    internal bool allowOnlyOneActiveLayer = true;


    public MeasurementTools measurementTools { get; set; }

    [Obsolete("Only for serialization, use the other constructor", true)]
    public Slide() { }

    /// <summary>
    /// Stamps metadata with the application and device info from SystemHelper at creation time.
    /// </summary>
    public Slide(SlideContainer parent) {
		this.parent = parent;
		metadata = new SlideMetadata();
		metadata.createdWith = SystemHelper.applicationInfo;
		metadata.deviceInformation = SystemHelper.deviceInformation;
	}

    internal FileX markerPathAbsolute;
    
    [NonSerialized] internal GameObject createdSlideObject;

    #region setters the deserializer automatically calls (obsolete if set is called)
    [Obsolete("Only for loading old serialized models, use slideName instead!", true)]
    public string name {
        set { slideName = value; }
    }

    [Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
    public long id {
        set { 
            // A zero id from old data is ignored, so an existing sId is kept.
            if (value != 0) {
                this.sId = value;
            }
        }
    }

	[Obsolete("only for serialization of old tours, Use localPhotosForMarkerV3 now!", true)]
    public List<FileX> relatedPhotos {
		// Old photos are handed one by one to addRelatedPhoto.
		set { foreach (FileX rp in value) { this.addRelatedPhoto(rp); } }
	}

	[Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
	public DateTime timestamp {
		// DateTime.MinValue is treated as no timestamp and left out.
		set { if (!value.Equals(DateTime.MinValue)) { this.setTimeStamp(value); } }
	}
	
	[Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
	public Float4 position {
		set {
			this.setPositionOnFp(value);
		}
	}

    #endregion setters the deserializer automatically calls


    #region slide nodes

	[JsonFx.Json.JsonIgnore] [Newtonsoft.Json.JsonIgnore]
	public List<Slide> slideNodesV2 {
		get {
			return getSlideNodes();
		}
		set {
			lock (threadLockForslideNodesV2Access) {
				setSlideNodes(value);
			}
		}
	}

	[Obsolete("set to obsolete so that the slideNodes field can be used")]
	void setSlideNodes(List<Slide> value) {
#pragma warning disable 612
        slideNodes = value;
        if (slideNodes != null) {
            // Children only get a container when this slide already has one; otherwise their
            // parent stays as it was until the container assigns parents itself.
            if (parent != null) {
                parent.assignParentToEachSlide(slideNodes);
            }
        }
#pragma warning restore 612
    }

	[Obsolete("set to obsolete so that the slideNodes field can be used")]
	List<Slide> getSlideNodes() {
		// The load runs only while the field is null, inside the lock. The field is read after the
		// lock is released, so null comes back if it is still null after the load attempt.
		lock (threadLockForslideNodesV2Access) {
#pragma warning disable 612
			if (slideNodes == null) {
				SlideNodesLoader.ifPossibleLoadSlideNodesInto(this);
			}
#pragma warning restore 612
		}
#pragma warning disable 612
		return slideNodes;
		 	#pragma warning restore 612
    }

    #endregion slide nodes


    /// <summary>
    /// Reference equality first, then sId and slideName; two slides with one id but different names
    /// differ.
    /// </summary>
    public bool Equals(Slide other) {
		if (other == this) { return true; }
		if (other == null) {
			return false;
		}
        return sId == other.sId && slideName == other.slideName;
    }

	/// <summary>
	/// Also counts a non-empty slideNodesSummary, so it can be true before any child slide is
	/// loaded, and it starts no load.
	/// </summary>
	public bool hasSlideNodes() {
        return hasLoadedSlideNodes() || !slideNodesSummary.isNullOrEmpty();
    }

    /// <summary>
    /// Reads the field directly, so unlike slideNodesV2 it never starts a load; isSlidesNodesNull
    /// returns true when the field is set.
    /// </summary>
    public bool hasLoadedSlideNodes() {
        return isSlidesNodesNull();
    }

	[Obsolete("set to obsolete so that the slideNodes field can be used")]
	bool isSlidesNodesNull() {
#pragma warning disable 612
        return slideNodes != null;
		 	#pragma warning restore 612
	}

	internal bool hasAnimations() {
        return containsAnimations(nodes);
    }

    /// <summary>
    /// Depth-first over the node tree. It stops at the first node whose animationKeyFrames is
    /// non-null, even if that collection is empty, and otherwise recurses into each node's child
    /// list.
    /// </summary>
    public static bool containsAnimations(List<Node> nodes) {
        if (nodes == null) {
            return false;
        }
        foreach (Node node in nodes) {
            if (node.animationKeyFrames != null) {
                return true;
            }
            if (node.nodes != null) {
                if (containsAnimations(node.nodes)) {
                    return true;
                }
            }
        }
        return false;
    }

	public override string ToString() {
		// E.g. type "ar", name "Hall" and id 42 give "[ar]Hall (id=42)"; a null name is left out.
		string s = "[" + slideType + "]";
		s += slideName == null ? string.Empty : slideName;
		s += " (id=" + sId + ")";
		return s;
	}

	/// <summary>
	/// Searches only the top-level nodes and returns the first whose groupId matches; gives null
	/// for an empty id or no match.
	/// </summary>
	internal Node getOuterGroupNode(string groupId) {
		if (string.IsNullOrEmpty(groupId)) {
			Debug.LogError("Passed groupId was emtpy");
			return null;
		}

		foreach (Node node in nodes) {
			if (groupId.Equals(node.groupId)) {
				return node;
			}
		}
		return null;
	}


	/// <summary>
	/// Only top-level nodes for which isModelGroupNode holds are collected; nested groups aren't.
	/// </summary>
	internal List<Node> getOuterGroupNodes() {
		List<Node> ret = new List<Node>();

		foreach (Node child in nodes) {
			if (child.isModelGroupNode()) {
				ret.Add(child);
			}
		}
		return ret;
	}

	/// <returns>true if there was a change (layer was disabled or enabled) false if no change happened</returns>
	public bool switchActiveGroupTo(Node targetGroup, bool layerEnabled) {
		targetGroup.setGroupVisibility(layerEnabled);

		if (layerEnabled && allowOnlyOneActiveLayer) {
			List<Node> groups = getOuterGroupNodes();
			foreach (Node other in groups) {
				// Node.Equals decides which group is the target, so any group equal to it is left
				// alone.
				if (other.Equals(targetGroup)) {
					// do nothing already visible
				} else {
					other.setGroupVisibility(false);
				}
			}
		}
		return true;
	}
	
	public static long generateNewSlideId() {
	    // A positive GUID hash is returned as it is; other values are moved up by the int range,
	    // e.g. -2147483000 minus int.MinValue is 648, plus 1 gives 649.
	    int id = Guid.NewGuid().GetHashCode();
		if (id > 0) {
			return id;
		}
		return id - int.MinValue + 1;
	}

	[Obsolete("Not used anymore")]
	internal void setLocalThumbnailFile(FileX localPhotoFile) {
		FileX potentialThumb = new FileX(Path.Combine(localPhotoFile.parentDir.getFullPath(), localPhotoFile.GetFileNameWithoutExtension()) + "_thumbnail.jpg");
		if (potentialThumb.exists) {
			localThumbnail = potentialThumb;
		}
	}
}

	/// <summary>
	/// Lightweight slide record: id, timestamp, name, the labels in use and the ids of child
	/// slides.
	/// </summary>
	[Serializable] public class SlideSummary {

		public long sId;

		public long timeStamp;

		public string slideName;

		public string[] usedLabels;

		public long[] slideNodeSIds;
	}

	[Serializable] public class LiveStream {

		public bool isConfigured;
	}

	[Serializable] public class SlideMetadata {

		public string createdWith;

		public string deviceInformation;
	}


	[Serializable] public class GPSData : IEquatable<GPSData> {

		public float GPSLatitude;
		public float GPSLongitude;
		public float GPSAccuracy;
		public float GPSAltitude;
		public float GPSAltitudeAccuracy;

		public bool Equals(GPSData other) {
			if (other == null) {
				return false;
			}

			// Exact float comparison on all five values, with no margin.
			return GPSLatitude == other.GPSLatitude
				&& GPSLongitude == other.GPSLongitude
				&& GPSAccuracy == other.GPSAccuracy
				&& GPSAltitude == other.GPSAltitude
				&& GPSAltitudeAccuracy == other.GPSAltitudeAccuracy;
		}
	}

	[Serializable] public class SlideCam : IEquatable<SlideCam> {

		public float fov;
		public Float4 position;
		public Float4 rotation;
		public Float4 center;

		public override string ToString() {
			return string.Format("FOV: {0}, Position:{1}, Rotation:{2}, Center:{3}",fov,position,rotation,center);
		}

		public bool Equals(SlideCam other) {
			if (other == null) {
				return false;
			}

			// Uses Equals on fov and on each of the three Float4 fields.
			return fov.Equals(other.fov) && position.Equals(other.position) && rotation.Equals(other.rotation) && center.Equals(other.center);
		}
	}

	[Serializable] public class MarkerV2 : IEquatable<MarkerV2> {

		public const string TYPE_SLICED_SPHERE = "TYPE_SLICED_SPHERE";

		public string name;
		public string type;
		public int dimX;
		public int dimY;
		public string thumbnail;

		public bool onServer;

		public List<string> slices;

		public bool Equals(MarkerV2 other) {
			if (other == null) {
				return false;
			}
			// Slices are compared ignoring order: both lists are sorted ordinally and matched item
			// by item. So ["b","a"] equals ["a","b"], duplicates still count, and two null lists
			// match while a single null doesn't.
			return name == other.name
				&& type == other.type
				&& dimX == other.dimX
				&& dimY == other.dimY
				&& thumbnail == other.thumbnail
				&& onServer == other.onServer
				&& (slices == other.slices || (slices != null && other.slices != null && slices.Count == other.slices.Count
				&& slices.OrderBy(s => s, StringComparer.Ordinal).SequenceEqual(other.slices.OrderBy(s => s, StringComparer.Ordinal))));
		}
	}

	[Serializable] public class MarkerV3 {
		
		public const string TYPE_SLICED_SPHERE_V3 = "TYPE_SLICED_SPHERE_V3";
		public const string TYPE_SLICED_CUBE = "TYPE_SLICED_CUBE";

		public string name;
        
		public string type;

	    public string thumbnail;
		
		public string originImageUrl;

		public OriginalImage originalImage;

		public bool onServer;

		public MarkerRotation rotation;

		public float cmpsDeltaImage; // old

		public float cmpsDeltaSheet; // old

		public bool isDeltaImage;

		public List<SlicePack> slices;

		public List<LocalMarkerV3Photo> local360PhotosToUpload;

		public ExifData exifdata;
	}

	[Serializable] public class ExifData {

		public double GPSLongitude;

		public double GPSLatitude;

		public string DateTime;

		public string Model;

		public int ISOSpeedRatings;

		public int PixelXDimension;

		public int PixelYDimension;

        public string Software;
    }

	[Serializable] public class OriginalImage : IEquatable<OriginalImage> {
		
		public int width;

		public int height;

		public int maxDimX;

		public int maxDimY;

		public bool Equals(OriginalImage other) {
			if (other == null) {
				return false;
			}
			return width == other.width && height == other.height && maxDimX == other.maxDimX && maxDimY == other.maxDimY;
		}
	}

	[Serializable] public class LocalMarkerV3Photo {

		public FileX localPhotoFile;

		[Obsolete("for serialization", true)]
		public LocalMarkerV3Photo() { }

        public LocalMarkerV3Photo(FileX photoFile) {
			this.localPhotoFile = photoFile;
		}

		/// <summary>
		/// Delegates to FileX.getHeadPitchRollFromXMP on the stored photo.
		/// </summary>
		public Vector3 getRawXmpRotation() {
			return localPhotoFile.getHeadPitchRollFromXMP(true);
		}

		public string getFileName() {
			return localPhotoFile.getFileName();
		}
	}

	[Serializable] public class MarkerRotation : IEquatable<MarkerRotation> {

		public float x;
		public float y;
		public float z;
		public string order;

		public bool Equals(MarkerRotation other) {
			if (other == null) {
				return false;
			}
			// Rotation order must match exactly; the three angles only need to match within the
			// Float4 margin.
			return order == other.order && Float4.isWithinMargin(x, other.x) && Float4.isWithinMargin(y, other.y) && Float4.isWithinMargin(z, other.z);
		}
	}
	
	[Serializable] public class SlicePack : IEquatable<SlicePack> {
		
		public int dimX;
		
		public int dimY;
		
		public List<string> sources;
		
		public List<FileX> localSources;

		[NonSerialized] [Obsolete("not needed anymore", true)]
		public HashSet<FileX> uploadedLocalSources;

		public override string ToString() {
			// E.g. "SlicePack(4x2):sources.Count=8".
			return "SlicePack(" + dimX + "x" + dimY + "):sources.Count=" + sources.Count;
		}

		public bool Equals(SlicePack other) {
			if (other == null) {
				return false;
			}
			// Only the sizes and sources take part; localSources doesn't.
			return other.dimX == dimX && other.dimY == dimY && sources.SequenceEqualV2(other.sources);
		}
	}
