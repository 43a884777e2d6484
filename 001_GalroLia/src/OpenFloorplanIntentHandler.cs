using SimpleUi;

using RenraVo.SimpleUi.Controls;

using SimpleUi.Dialog;

using SimpleUi.UI;

using SimpleUi2;

using SimpleUi.Drawables;

using RenraVo.SimpleUi.Util;


using UcGoogleAnalytics;

using UcHoloplayer.DataModel;

using UcHoloplayer.UI;

using ZentaFen;

using GalroLia;

using GalroLia.UI;


using UcSimpleUi;

using UnityEngine;

using UnityEngine.Events;

using UnityEngine.UI;






using SimpleUi2.UI.DropdownExt;










using RSG;

using System;

using System.IO;



public class OpenFloorplanIntentHandler: MonoBehaviour
{
	public const string EVENT_ON_CHOOSE_FLOORPLAN = "OnChooseFloorplan";
	

		
	public void Awake()
	{
		name = nameof (OpenFloorplanIntentHandler);
		
		
		// The first callback adds the intent listener and the second removes it, so the
		// subscription follows the lifecycle listener rather than Awake alone.
		gameObject.aEx_GetOrAddComponent<LifecycleListener>()
			.setup( () => {
				
				EventBus.AddEventListener<string>(gameObject, "OnIntentFilter", OnIntentFilter);
				
			}, () => {
				
				EventBus.RemoveEventListener(gameObject, "OnIntentFilter");
				
			});
		
	}
	
	
	void OnIntentFilter(string intentData)
	{
		// URIs with other schemes are ignored without any message.
		if(intentData.StartsWith("file://"))
		{
			FileX newPath = IO.uriToFilePath(intentData);

			UseFloorplan(newPath);
			
		}

	}
	

	
	
	
	void UseFloorplan(FileX oldPath)
	{
	// The name is the current local time to the second plus the original extension, so two files
	// arriving within one second get the same name.
	FileX newFile = new FileX(LoadProjectExtension.getHoloProjectsFolder(), DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss.") + oldPath.extension, true);
	
	// A move, not a copy: the file leaves its original location, and File.Move throws if the
	// destination already exists.
	File.Move(oldPath.path, newFile.path);
		
		bool wasHandled = EventBus.Broadcast(EVENT_ON_CHOOSE_FLOORPLAN, newFile.path);
		
		if(!wasHandled)
		{
			if(newFile.extension.Equals("pdf", StringComparison.OrdinalIgnoreCase))
			{

				// The tour is created in the callback once conversion finishes, from the JPG
				// rather than the PDF.
				PdfConverter.convertToJpg(newFile, (jpgImage) => {
					
					SlideContainer proj = TourManager.newProject(jpgImage);
					SimpleUi.UI.Toast.show("new Tour created with given floorplan", 16, 1.5f);
					
				});
				

				
			}
			else
			{
				SlideContainer proj = TourManager.newProject(newFile);
				SimpleUi.UI.Toast.show("new Tour created with given floorplan", 16, 1.5f);
				
			}
		}
	}
}
