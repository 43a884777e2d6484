/*
 * Tears down a project's in-memory slide data by setting references to null throughout its tree.
 * The tree runs from the slide container to its slides and nested slide nodes, then to each marker
 * and its slice packs, each 3D node and its command, and each floorplan with its items.
 * setSlideContainer destroys the previous container before replacing it, and destroyProject clears
 * the container and resets the id. Any object still referenced elsewhere is left with emptied
 * fields, and the container is marked destroyed.
 */
using System;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;

public static class ModelDestroyExtensions
{
	public static void setSlideContainer(this Project project, SlideContainer newSLideContainer)
	{
		// This is a reference comparison, so passing null also destroys the current container.
		if (project._jwSlideContainer != newSLideContainer)//if its the same preserver
		{
			destroyCurrentSlideContainer(project);
		}
		project._jwSlideContainer = newSLideContainer;
	}

	public static bool destroyCurrentSlideContainer(this Project p)
	{
		var sc = p._jwSlideContainer;
		// Returns false when no container is attached.
		if(sc == null)return false;
		
		sc.containerFileName = null;
		sc.settings = null;
		sc.premium = null;
		sc.labels = null;

		if (!sc.slides.isNullOrEmpty())
		{
			sc.slides.ForEach(destroySlide);
		}
		// The list is cleared as well as dropped, so any other holder of the same list sees it
		// empty.
		if (sc.slides != null)
		{
			sc.slides.Clear();
		}
		sc.slides = null;

		sc.destroyed = true;
		p._jwSlideContainer = null;
		return true;
	}

	public static void destroySlide(this Slide slide)
	{
		slide.slideType = null;
		slide.markerType = null;
		slide.markerUrl = null;
		destroyMarker(slide.markerV3);
		slide.markerV3 = null;

		// Child slides are destroyed recursively, but only when they are loaded.
		if (slide.hasLoadedSlideNodes())
		{
			slide.slideNodesV2.ForEach(destroySlide);
		}
		slide.slideNodesV2 = null;
		
		if (!slide.nodes.isNullOrEmpty())
		{
			slide.nodes.ForEach(destroy3dNode);
		}
		slide.nodes = null;

		destroyFloorplan(slide.floorplanDetails);
		slide.floorplanDetails = null;		
	}

	static void destroy3dNode(Node n)
	{
		n.fileUrl = null;
		n.fileName = null;
		n.objFileName = null;
		n.animationKeyFrames = null;
		destroyCommand(n.command);
		n.command = null;
		n.position = null;
		n.rotation = null;
		n.scale = null;
		n.localSrc = null;
	}
	
	static void destroyCommand(HoloCommand c)
	{
		if(c == null)return;
		c.name = null;
		destroyCmdValue(c.value);
		c.value = null;
	}
	static void destroyCmdValue(HoloCommandValue value)
	{
		if(value == null)return;
		value.url = null;
		value.urlToFile = null;
		value.snapshotUrl = null;
		value.urlToAudio = null;
		value.localSrc = null;
	}

	static void destroyFloorplan(Floorplan fp)
	{
		if(fp == null)return;
		if (!fp.hotspotsV2.isNullOrEmpty())
		{
			fp.hotspotsV2.ForEach(destroyFpItem);
		}
		fp.hotspotsV2 = null;
		fp.localPathToFloorplanImg = null;
		fp.url = null;
		fp.blobKey = null;
		fp.md5hash = null;
		fp.northDirections = null;
		fp.size = null;
		fp.gpsCoords = null;
	}
	
	static void destroyFpItem(FloorplanItem i)
	{
		// The coordinates are floats, so they are set to NaN rather than null.
		i.x = float.NaN;
		i.y = float.NaN;
	}

	static void destroyMarker(MarkerV3 markerV3)
	{
		if(markerV3 == null)return;
		markerV3.type = null;

		if (!markerV3.slices.isNullOrEmpty())
		{
			markerV3.slices.ForEach(destroySlice);
		}
		markerV3.slices = null;

		markerV3.originalImage = null;
		markerV3.local360PhotosToUpload = null;
	}

	static void destroySlice(SlicePack s)
	{
		s.localSources = null;
		s.sources = null;
	}
	
	public static bool destroyProject(this Project project)
	{
		// Errors are logged and true is still returned. If the container teardown throws, the id
		// is not reset.
		try
		{
			project.accessLevel = null;
			destroyCurrentSlideContainer(project);
			project.id = "-1";
		}
		catch (Exception e)
		{
			Log.e("Can't reset proj fields: "+e);
		}
		return true;
	}
}
