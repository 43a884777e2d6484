/*
 * Root of a serialized project: settings, premium, labels, integrations and the top-level slides,
 * plus a legacy floor plan kept for converting old data. Assigning the slides list gives every
 * loaded slide, down through its child slides, this container as parent and applies old floor plan
 * positions. Setters for old JSON keys that belong to the Project become actions on a static
 * queue, which execOpenConversionTasks later runs against a Project in arrival order. Once
 * destroyed is set, reading slides or calling ToString throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.Util;
using UnityEngine;

[Serializable] public class SlideContainer {

	public const string SLIDE_JSON_FILE = "slides.json";

	public const string BASE_JSON_FILE = "slides.baseversion.json";

	public long containerCreationDate;

	public Settings settings;

	public Premium premium;

	public Labels labels;

	[NonSerialized] [Obsolete("ask the osc api directly if the device is currently connected to a 360 cam")]
	public bool usingCam360 = true;

	public Integrations integrations;

	public string containerFileName;

	[Obsolete("not needed, because we broadcast events")]
	public bool hasLocalChanges;
	public LocationMarker locationMarker;

	public const string EVENT_WAS_SAVED_TO_JSON = "SlideContainer saved to json";

	[Obsolete("not yet broadcasted anywhere, use Project.EVENT_UPDATE for now to get notified for changes on either the SlideContainer or the Project", true)]
    public const string EVENT_UPDATE = "Update SlideContainer";

	[Obsolete("Use Project.paid, this is only for old projects", true)]
    public bool paid;

    [Obsolete("do not use, floorplans are from v2.4 on normal slides and this field is only used to convert old projects")]
    public Floorplan floorplan;
    

    List<Slide> _slides;

    /// <summary>
    /// Reads throw after destroy; writes assign parents at once, so slides set here find their
    /// container.
    /// </summary>
    public List<Slide> slides {
        get {
            checkIfDestroyed();
            return _slides;
        }
        set {
            _slides = value;
            assignParentToEachSlide(_slides);
        }
    }

    public override string ToString() {
        checkIfDestroyed();
        return "SlideContainer createdAt=" + containerCreationDate;
	}

	/// <summary>
	/// This also assigns all slides and their subnodes a parent, applies old floorplan position, gets name from path...
	/// </summary>
	internal bool assignParentToEachSlide(List<Slide> slides) {
		if (slides.isNullOrEmpty()) {
			return false;
		}
		foreach (Slide slide in slides) {
			if (slide == null) {
				Debug.LogError("found a null slide in assignParentToEachSlide. this slide will be skip");
				continue;
			}
			slide.parent = this;
            applyValueFromOldModelIfNeeded(slide);
            try {
				if (slide.hasLoadedSlideNodes()) {
                    assignParentToEachSlide(slide.slideNodesV2);
                }
            } catch (Exception e) {
                Log.e(e);
            }
		}
		return true;
	}

    [Obsolete("Only used for parsing old project models")]
    static void applyValueFromOldModelIfNeeded(Slide slide) {
        if (slide.parent_floorplan_pos_temp != null) {
            try {
                bool itemExisted = slide.parent.floorplan != null && slide.parent.floorplan.getFloorplanItemOfSlide(slide.sId) != null;
                if (itemExisted) {
                    FloorplanItem fpItem =  slide.parent.floorplan.getFloorplanItemOfSlide(slide.sId);
                    Debug.LogError("applyValueFromOldModelIfNeeded: slide.parent.floorplan.getFloorplanItemOfSlide(slide.sId=" + slide.sId
                        + ") was not null, fpItem.GetPosition()=" + fpItem.GetPosition());
                }
            } catch (Exception e) {
                Log.e(e);
            }
            slide.setPositionOnFp(slide.parent_floorplan_pos_temp);
        }
    }

    /// <summary>
    /// Any exception, for example from a null slides list, is logged and answered with true.
    /// </summary>
    public bool hasAnimations() {
		try {
			foreach (Slide slide in slides) {
				if (slide.hasAnimations()) {
					return true;
				}
			}
			return false;
		} catch (Exception e) {
            Log.e(e);
            return true;
        }
    }

	/// <summary>
	/// True only when the legacy floor plan exists and has a url.
	/// </summary>
	internal bool hasOnlineFloorplan() {
		return floorplan != null && floorplan.url != null;
	}


	#region setters the deserializer automatically calls (obsolete if set is called)

	/// <summary>
	/// This setter is only used for perfomance, as it saves some CPU not having to parse a date
	/// </summary>
	[Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
	public long startDate {
		// The value is a tick count added to a default DateTime.
		set { this.setContainerCreationDate(new DateTime().AddTicks(value)); }
	}

	/// <summary>
	/// we should use this field instead of id to support tours
	/// </summary>
	[Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
	public string id {
		set { this.setSlideContainerFileName(value); }
	}

	[Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
	public List<Slide> hotspots {
		set { this.setSlides(value); }
	}
	
	[Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
	public FileX pathToFloorplanImg {
		set { this.setPathToFloorplanImg(value); }
	}

	/// <summary>
	/// Drains the queue in FIFO order. The queue is static, so actions collected from any
	/// container's old data run against whichever Project is passed first.
	/// </summary>
	public static void execOpenConversionTasks(Project proj) {
		while (conversionTaskList.Count > 0) {
			Action<Project> conversion = conversionTaskList.Dequeue();
			conversion(proj);
		}
	}


	static Queue<Action<Project>> conversionTaskList = new Queue<Action<Project>>();

	[Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
    public string name {
        set {
            // The Project isn't known while parsing, so the value is captured and applied later.
            conversionTaskList.Enqueue((Project proj) => {
				proj.name = value;
			});
        }
    }

	[Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
    public long uploadedHoloId {
        set {
            conversionTaskList.Enqueue((Project proj) => {
				// Non-positive ids become "-1", e.g. 123 becomes "123" and 0 becomes "-1".
				proj.id = "" + (value <= 0 ? -1 : value);
			});
        }
    }

    [Obsolete("Only for loading old serialized models, use getters and setters now!", true)]
	public HoloStatus status {
		set {
			conversionTaskList.Enqueue((Project proj) => {
				proj.status = value;
			});
		}
	}

	#endregion setters the deserializer automatically calls


	void checkIfDestroyed() {
        if (destroyed) {
            throw Log.e("The slideContainer was destroyed but still used");
        }
	}

	/// <summary>
	/// Not serialized; set to mark the container as no longer usable.
	/// </summary>
	[NonSerialized] public bool destroyed;



	[Obsolete("Only for serialization of old models, use uploadedHoloId now!", true)]
	public Project createdHolo {
		set {
			if (value != null) {
				// Goes through uploadedHoloId, so this too only enqueues a conversion; an id
				// long.Parse can't read throws.
				uploadedHoloId = long.Parse(value.id);
			}
		}
	}
}
