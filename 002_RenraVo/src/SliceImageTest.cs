/*
 * Builds a test screen that slices a fixed sample photo with the registered native slicer and
 * shows how long the last run took. Each build registers the Android loader as the singleton
 * behind SliceInterfaceNative, which the slice button then injects. Output goes to a new folder
 * beside the photo, named after the current UTC time.
 */
using System;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

internal class SliceImageTest : UiScreen
{
    string image4x2 = "/storage/emulated/0/ExampleViewer/Neuer Ordner/gear360.jpg";


    public void createUi(SimpleUiScreen ui,SimpleUiFactory f,GameObject target)
    {
        GameObject vcontainer = f.newDefaultVerticalContainer(target,-1f);
        GameObject panel = target.addChild(f.newVerticalPanel());
        
        IoC.registerDefaultSingletonProvider<SliceInterfaceNative>(new AndroidAlgoImageLoader());

        panel.addChild(f.newActionbar(ui, "Android Slice Image Testing", false));      

        FileX sampleImg = new FileX(image4x2, true);
        
        FileX folderPath = sampleImg.parentDir.getChild(System.DateTime.UtcNow.ToString("yyyy-MM-dd_HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture)).createDirIfNeeded();
       
        GameObject text = panel.addChild(f.newText("slicing last: 0s"));
        GameObject openButt = panel.addChild(f.newButton("open folder: " + folderPath, a => {
            folderPath.openInExternalApp();
        }));
        // Stays hidden until a slice run returns a non-null resolution, so the folder link only
        // appears once output was produced.
        openButt.SetActive(false);

        panel.addChild(f.newButton("Slice 4x2", a =>
        { 
            var sw = new StopwatchV2("slicing 4x2");
            var loader = IoC.inject<SliceInterfaceNative>();
            int[] resolution = loader.sliceJpg(sampleImg, folderPath, "test", 90);
            text.GetComponent<Text>().text = "slicing last: " + sw;
            openButt.SetActive(resolution != null);
        }));        
    }    
}
