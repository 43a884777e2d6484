/*
 * Builds a visitor that looks at floorplans, slice packs and markers for local file references,
 * and runs it over a slide container only inside the Unity editor.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UnityEngine;


namespace UcHoloplayer.Controller
{
	public static class ValidationVisitors
	{
		public static void validateLocalFiles(this SlideContainer self)
		{
			// Outside the editor this returns without visiting anything.
			if (RenraVo.SimpleUi.Util.SystemHelper.isRunningInUnityEditor())
			{
				VisitorSlideContainerWalker.visit(self, newLocalFilesValidator());
			}
		}

		public static Func<object, bool> newLocalFilesValidator()
		{
			var pathes = new HashSet<string>();
			return elem =>
			{
				try
				{
					Floorplan fp = elem as Floorplan;
					if (fp != null && fp.localPathToFloorplanImg != null)
					{
					}
					

					SlicePack sp = elem as SlicePack;
					if (sp != null && !sp.localSources.isNullOrEmpty())
					{

						foreach (var item in sp.localSources)
						{
							if (item != null)
							{
							}	
						}
					}
					
					
					
					MarkerV3 m = elem as MarkerV3;
					if (m != null && !m.local360PhotosToUpload.isNullOrEmpty())
					{
						foreach (var item in m.local360PhotosToUpload)
						{
							var photoFile = item.localPhotoFile;
						}
					}
					
					// Returns true to keep the walk going. Any exception is logged and returns
					// false, which stops the walker.
					return true;
				}
				catch (Exception e)
				{
					Log.e(e);
				}

				return false;
			};
		}
	}
}
