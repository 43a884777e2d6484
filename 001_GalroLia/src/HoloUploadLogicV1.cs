/*
 * Checks whether a slide's marker images and thumbnail have server URLs, and queues local slice
 * files and a thumbnail for upload. The checks compare each SlicePack's sources, the server URLs,
 * with its localSources, the files on disk. The upload callbacks from HoloFileUploadQueue fill
 * sources in as each file finishes. Control runs from uploadSlicesAndThumbnail to
 * uploadSlicedImgesV2 for the marker, then for each slice pack, and then down a single-file or
 * multi-file path. Once every pack reports allAssetsUploaded, the thumbnail is created and queued,
 * and setMarkerName runs the caller's completion callback. Progress is reported through
 * ProgressScreen task names, which are set to 0 and later to 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
public static class HoloUploadLogicV1
{
	[Obsolete("use slide.allAssetsUploaded() instead")]
	public static bool hasPendingUploadItems(this Slide s)
	{
		// A slide is pending when it holds local photos but its own thumbnail or marker check
		// fails. Otherwise the answer comes from its child slides, checked recursively, and the
		// first pending child returns true.
		if(s.hasOneOrMoreLocalPhotos() && !s.hasUploadedInformation())
		{
			return true;
		}

		if(s.slideNodesV2 == null)
		{
			return false;
		}

		foreach(var slide in s.slideNodesV2)
		{
			if(slide.hasPendingUploadItems())
			{
				return true;
			}
		}
		return false;
	}

	[Obsolete("use slide.allAssetsUploaded() instead")]
	public static bool hasUploadedInformation(this Slide slide)
	{
		// The slide's own thumbnail and the marker check must both pass. The MarkerV3 overload is
		// called by its full name here.
		return !slide.thumbnail.isNullOrEmpty() && HoloUploadLogicV1.hasUploadedInformation(slide.markerV3);
	}

	
	[Obsolete("use markerV3.allAssetsUploaded() instead")]
	internal static bool hasUploadedInformation(this MarkerV3 markerV3)
	{
		// A marker counts as uploaded only when it has a thumbnail and every slice source is a
		// non-empty string.
		if (!markerV3.thumbnail.isNullOrEmpty() && hasAllSlicesUploaded(markerV3))
		{
			return true;
		}
		return false;
	}

	[Obsolete("Use .allAssetsUploaded() instead")]
	public static bool isUrlAvailable(this MarkerV3 markerV3)
	{
		if (markerV3.slices.isNullOrEmpty())
		{
			return false;
		}
		// Returns true as soon as any one pack has sources. For example, packs [{sources: []},
		// {sources: ["u"]}] give true. The local function treats a null list the same as an empty
		// one.
		if (markerV3.slices.All(isNullOrEmpty))
		{
			return false;
		}
		return true;

		bool isNullOrEmpty(SlicePack sliceFile)
		{
			return sliceFile.sources == null || sliceFile.sources.Count == 0;
		}
	}

	[Obsolete("Use .allAssetsUploaded() instead")]
	public static bool allSlicesUploaded(this Slide slide)
	{
		// Only the counts are compared, not the contents: a pack with 2 local files and 2 URLs
		// counts as uploaded.
		if (slide.markerV3 == null || slide.markerV3.slices.isNullOrEmpty())
		{
			return false;
		}
		for (int i = 0; i < slide.markerV3.slices.Count; i++)
		{
			if (slide.markerV3.slices[i].sources.Count != slide.markerV3.slices[i].localSources.Count)
			{
				return false;
			}
		}
		return true;
	}
	
	[Obsolete("Use .allAssetsUploaded() instead")]
	public static bool hasAllSlicesUploaded(this MarkerV3 markerV3)
	{
		if (markerV3.slices.isNullOrEmpty())
		{
			return false;
		}
		for (int i = 0; i < markerV3.slices.Count; i++)
		{
			// A pack with no sources, or with any empty URL string, makes the whole marker count
			// as not uploaded. An empty slice list also returns false.
			if (markerV3.slices[i].sources.isNullOrEmpty())
			{
				return false;
			}
			for (int j = 0; j < markerV3.slices[i].sources.Count; j++)
			{
				if (string.IsNullOrEmpty(markerV3.slices[i].sources[j]))
				{
					return false;
				}
			}
		}
		return true;
	}

	[Obsolete("Use .allAssetsUploaded() instead")]
	internal static bool hasOnlineFloorplan(this Floorplan floorplan)
	{
		// Only a null url fails this check; an empty string still counts as online.
		return floorplan != null && floorplan.url != null;
	}
	
	[Obsolete]
	public static void uploadSlicesAndThumbnail(this Slide slide, UnityAction onCompleteProcessingDone)
	{
		var taskName = "queueUploadOfSlicedImges";
		RenraVo.SimpleUi.Util.ProgressScreen.showProgress(taskName, 0);
		// The error callback logs the error and closes the progress task at 100, without calling
		// onCompleteProcessingDone.
		uploadSlicedImgesV2(slide.markerV3, onAllSlicePacksUploaded(slide, onCompleteProcessingDone, taskName), (err) =>
		{
			Log.e(err);
			ProgressScreen.showProgress(taskName, 100);
		});
	}

	[Obsolete("use upload logic v3", true)]
	private static UnityAction<ICollection<HoloUpload.ServerAsset>> onAllSlicePacksUploaded(Slide slide, UnityAction onCompleteProcessingDone, string taskName)
	{
		return (respData) =>
		{
			slide.markerV3.slices.ForEach(s =>
			{
			});

			slide.markerV3.slices.ForEach(s =>
			{
			});

			ProgressScreen.showProgress(taskName, 100);

			var taskThumb = "createAndQueueUploadOfThumbnail";
			RenraVo.SimpleUi.Util.ProgressScreen.showProgress(taskThumb, 0);
			// With no thumbnail URL, a thumbnail is made from the latest local 360 photo and
			// written into that photo's directory. The file is then queued for upload, and its URL
			// is stored on both the marker and the slide before setMarkerName runs.
			if (slide.thumbnailUrl.isNullOrEmpty())
			{
				var firstPanoramaPhotoInChain = slide.markerV3.getLatestLocal360Photo().localPhotoFile;

				SphereSlicingUtils.createThumbnail(firstPanoramaPhotoInChain, firstPanoramaPhotoInChain.parentDir, thumbFile =>
				{
					if (thumbFile != null)
					{
						HoloFileUploadQueue.addFileToUploadQueue(thumbFile, (thumbnailUpload, index) =>
						{
							thumbnailUpload.type = "Thumbnail";
							slide.markerV3.thumbnail = thumbnailUpload.uploadUrl;
							slide.thumbnailUrl = slide.markerV3.thumbnail;

							slide.setMarkerName(onCompleteProcessingDone);
						});
					}
					else
					{
						Log.e("thumbnail empty!");
						// When thumbnail creation yields null, the slide takes the first URL of
						// the last slice pack as its thumbnailUrl.
						slide.thumbnailUrl = slide.markerV3.slices.Last().sources.First();
						slide.setMarkerName(onCompleteProcessingDone);
					}
				});
			}
			else
			{
				// In this order, setMarkerName, and with it the completion callback, runs before
				// thumbnailUrl is overwritten with the last pack's first URL.
				slide.setMarkerName(onCompleteProcessingDone);
				slide.thumbnailUrl = slide.markerV3.slices.Last().sources.First();
			}
		};
	}

	internal static void setMarkerName(this Slide slide, UnityAction onProcessingDone)
	{
		var taskThumb = "createAndQueueUploadOfThumbnail";
		// Closes the thumbnail progress task that onAllSlicePacksUploaded opened. The marker name
		// becomes the file name of the latest local 360 photo, and the callback is optional.
		RenraVo.SimpleUi.Util.ProgressScreen.showProgress(taskThumb, 100);
		if (slide.hasOneOrMoreLocalPhotos() && slide.markerV3 != null)
		{
			slide.markerV3.name = slide.markerV3.getLatestLocal360Photo().localPhotoFile.getFileName();
		}

		if (onProcessingDone != null)
		{
			onProcessingDone.Invoke();
		}
	}


	[Obsolete]
	static void uploadSlicedImgesV2(MarkerV3 m, UnityAction<ICollection<HoloUpload.ServerAsset>> onMarkerFullyUploaded, UnityAction<string> callbackErr)
	{
		// All packs add their server responses to one shared set. Each pack's completion re-checks
		// every pack of the marker, so onMarkerFullyUploaded runs once for every completion that
		// finds all packs uploaded.
		ICollection<HoloUpload.ServerAsset> uploadRespData = new HashSet<HoloUpload.ServerAsset>();
		foreach (var item in m.slices)
		{
			uploadSlicedImgesV2(item, uploadRespData, 
				onOneSlicePackUploaded: (e) =>
				{
					var isAllUploaded = true;
					foreach (var item3 in m.slices)
					{
						isAllUploaded &= item3.allAssetsUploaded();
					}

					if (isAllUploaded)
					{
						onMarkerFullyUploaded(uploadRespData);
					}
				},
				callbackErr: callbackErr);
		}
	}

	[Obsolete]
	private static void uploadSlicedImgesV2(SlicePack s, 
		ICollection<HoloUpload.ServerAsset> uploadRespData,
		UnityAction<ICollection<HoloUpload.ServerAsset>> onOneSlicePackUploaded, 
		UnityAction<string> callbackErr)
	{
		if(!s.sources.isNullOrEmpty())Log.e("uploadSlicedImgesV2 s.sources was not empty, this should only happen rarly");
		// Packs with local files get sources cleared, so the upload callbacks rebuild the list
		// from scratch. Packs without local files report done at once.
		if (!s.localSources.isNullOrEmpty())
		{
			s.sources = null;
			uploadSlicesPackV2(s, response =>
			{
				uploadRespData.Add(response);
				try
				{
					// A count mismatch is only logged. The try also catches a null sources list,
					// and the pack still reports done afterwards.
					if (s.sources.Count != s.localSources.Count)
					{
						Log.e("uploadSlicedImgesV2::uploadSlicesPackV2 localSources!=sources");
					}
				}
				catch (Exception e)
				{
					Log.e(e);
				}
				onOneSlicePackUploaded(uploadRespData);
			}, callbackErr);
		}
		else
		{
			onOneSlicePackUploaded(uploadRespData);
		}
	}

	[Obsolete]
	private static void uploadSlicesPackV2(
		SlicePack slicesPack,
		UnityAction<HoloUpload.ServerAsset> onOneSlicePackUploaded,
		UnityAction<string> callbackErr)
	{
		// With dimX of 1, only localSources[0] is uploaded. The callback creates sources and
		// uploadedLocalSources on first use, and the set stops the same file's URL from being
		// added twice.
		if (slicesPack.dimX == 1)
		{
			HoloFileUploadQueue.addFileToUploadQueue(slicesPack.localSources[0],
				(response, index) =>
				{
					if (slicesPack.sources == null)
					{
						slicesPack.sources = new List<string>();
						slicesPack.uploadedLocalSources = new HashSet<FileX>();
					}

					if (!slicesPack.uploadedLocalSources.Contains(slicesPack.localSources[0]))
					{
						slicesPack.uploadedLocalSources.Add(slicesPack.localSources[0]);
						slicesPack.sources.Add(response.uploadUrl);
					}
					else
					{
						Log.e("multiple slices detected at uploadSlicesPackV2");
					}

					if (onOneSlicePackUploaded != null)
					{
						onOneSlicePackUploaded(response);
					}
				}, callbackErr);
		}
		else
		{
			uploadSlicesPackMultiDim(slicesPack, onOneSlicePackUploaded, callbackErr);
		}
	}

	
	[Obsolete]
	static void uploadSlicesPackMultiDim(SlicePack slicesPack, 
		UnityAction<HoloUpload.ServerAsset> onSlicePackFullyUploaded, 
		UnityAction<string> callbackErr)
	{
		// The URLs are held by index in this array, so completions that arrive out of order still
		// end up in file order. For example, 3 files finishing in the order 2, 0, 1 give sources
		// [u0, u1, u2].
		string[] tempUrls = new string[slicesPack.localSources.Count];

		for (int i = 0; i < slicesPack.localSources.Count; i++)
		{
			uploadSlicesPackMultiDimV2(slicesPack, onSlicePackFullyUploaded, callbackErr, tempUrls, i);
		}
	}

	[Obsolete]
	static void uploadSlicesPackMultiDimV2(SlicePack slicesPack,
		UnityAction<HoloUpload.ServerAsset> onSlicePackFullyUploaded,
		UnityAction<string> callbackErr,
		string[] orderedUploadedSliceUrls, int i)
	{
		HoloFileUploadQueue.addFileToUploadQueueWithIndex(slicesPack.localSources[i], i,
			(response, index) =>
			{
				if (slicesPack.sources == null)
				{
					slicesPack.sources = new List<string>();
					slicesPack.uploadedLocalSources = new HashSet<FileX>();
				}

				// The slot comes from the index the queue returns, not from the loop variable.
				orderedUploadedSliceUrls[index] = response.uploadUrl;
				slicesPack.uploadedLocalSources.Add(slicesPack.localSources[index]);

				// Only once every local file is in the set are all the URLs appended together. The
				// completion callback then fires only if allAssetsUploaded agrees.
				if (slicesPack.localSources.Count == slicesPack.uploadedLocalSources.Count)
				{
					for (int i2 = 0; i2 < orderedUploadedSliceUrls.Length; i2++)
					{
						slicesPack.sources.Add(orderedUploadedSliceUrls[i2]);
					}
				}

				if (slicesPack.allAssetsUploaded())
				{
					if (slicesPack.uploadedLocalSources.Count != slicesPack.sources.Count)
					{
						Log.e("slicesPack.source!=slicesPack.uploadedLocalSources.Count");
					}

					if (slicesPack.localSources.Count != slicesPack.sources.Count)
					{
						Log.e("slicesPack.source!=slicesPack.localSource");
					}

					if (onSlicePackFullyUploaded != null)
					{
						onSlicePackFullyUploaded(response);
					}
				}
		}, callbackErr);
	}
	
	[Obsolete("use V2", true)]
	static int uploadSlicesPackMultiDim(SlicePack slicesPack,
		UnityAction<HoloUpload.ServerAsset> onSlicePackFullyUploaded, 
		UnityAction<string> callbackErr, 
		string[] tempUrls, int sliceUploadCounter, int i)
	{
		HoloFileUploadQueue.addFileToUploadQueueWithIndex(slicesPack.localSources[i], i,
		(response, index) =>
		{
			sliceUploadCounter++;
			if (slicesPack.sources == null)
			{
				slicesPack.sources = new List<string>();
				slicesPack.uploadedLocalSources = new HashSet<FileX>();
			}

			// The counter lives in this call's closure. URLs are copied in file order, and files
			// already recorded in uploadedLocalSources are skipped.
			tempUrls[index] = response.uploadUrl;
			if (slicesPack.localSources.Count == sliceUploadCounter)
			{
				for (int i2 = 0; i2 < slicesPack.localSources.Count; i2++)
				{
					if (!slicesPack.uploadedLocalSources.Contains(slicesPack.localSources[i2]))
					{
						slicesPack.uploadedLocalSources.Add(slicesPack.localSources[i2]);
						slicesPack.sources.Add(tempUrls[i2]);
					}
				}

				if (slicesPack.uploadedLocalSources.Count != slicesPack.sources.Count)
				{
					Log.e("slicesPack.source!=slicesPack.uploadedLocalSources.Count");
				}

				if (slicesPack.localSources.Count != slicesPack.sources.Count)
				{
					Log.e("slicesPack.source!=slicesPack.localSource");
				}

				if (onSlicePackFullyUploaded != null)
				{
					onSlicePackFullyUploaded(response);
				}
			}
		}, callbackErr);

		return sliceUploadCounter;
	}
}
