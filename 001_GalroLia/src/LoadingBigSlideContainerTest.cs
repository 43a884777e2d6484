/*
 * When enabled, downloads a zipped slide container into a tempZip folder under the test asset
 * folder if it is needed, then unzips it into that same folder. The unzip callback reads
 * slides.json once on its own thread, then starts a Future that reads the file a second time. Only
 * after that second read does the Future delete the whole folder, so the zip and the extracted
 * files are gone once it finishes.
 */
using System;
using System.Diagnostics;
using UcHttp;
using RenraVo.SimpleUi.Util;
using GalroLia.TestScripts.Util;
using UnityEngine;
using UcHoloplayer.DataModel;
using Debug = UnityEngine.Debug;

public class LoadingBigSlideContainerTest : MonoBehaviour
{
    void OnEnable()
    {
        MainThread.getInstance();

        FileX parentDir = UploadTestsHelper.getFolderContainingAllTestAssets().getChild("tempZip", true);
        parentDir.createDir();
        // The zip lands inside parentDir, so unzipping into its parent directory puts slides.json
        // directly in parentDir.
        FileX zipFile = parentDir.getChild("tempSC.zip", false);

        Downloader d = new Downloader();

        string url = "https://files.sample-host.example/uploads/sample-slide-container";

        d.downloadToFileIfNeededAsync(url, zipFile, holoZip =>
        {
            var startUnzip = DateTime.UtcNow;
            ZipHelper.unzipAsync(holoZip, holoZip.parentDir, unzipFuture =>
            {
                // when done unzipping, read it!!
                var slidesJson = parentDir.getChild("slides.json", true);

                var startRead = DateTime.UtcNow;
                var sc = slidesJson.loadJsonFile<SlideContainer>();

                Future<bool> f = new Future<bool>();
                f.setTask(delegate()
                 {
                     var startRead2 = DateTime.UtcNow;
                     var sc2 = slidesJson.loadJsonFile<SlideContainer>();

                     parentDir.delete(true);

                     return true;
                 });
                f.startTask();
            });
        }, 10, 60);
    }
}
