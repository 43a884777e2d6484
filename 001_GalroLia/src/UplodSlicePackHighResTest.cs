/*
 * Repeatedly uploads a pack of eight JPEG slices from a sample folder and checks the uploaded
 * files. Each run collects the slices, orders them by the reversed index list and records their
 * sizes. It then queues the upload tasks, followed by a validation task. The validation gets the
 * run counter and the limit of 10, and its callback starts the next run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.Util.ExternalLibs;

using Newtonsoft.Json;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcHoloplayer;

using ZentaFen;


using GalroLia.TestScripts.Util;

public class UplodSlicePackHighResTest : MonoBehaviour
{
    /// <summary>
    /// Name fragments matched against the slice file names. The list is used reversed, so 4_0-0 is
    /// picked first and 4_3-1 last.
    /// </summary>
    List<string> idx = new List<string>() { 
        "4_3-1", "4_2-1", "4_1-1", "4_0-1", "4_3-0", "4_2-0", "4_1-0", "4_0-0" 
    };

    string gear360SampleFolder = "Gear360Slices";

    int executedRun = 0;
    int maxExecution = 10;

    void Start()
    {
        MainThread.InvokeAsync(() =>
        {
            uploadSlicePack();
        });
    }

    void uploadSlicePack()
    {
        // Incremented at the start of each run, so the first run passes 1 to the validation.
        executedRun++;

        FileX slicesFolder = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), gear360SampleFolder);
        List<FileX> sliceFiles = new List<FileX>();
        slicesFolder.getChildren().ForEach((child) =>
        {
            // Only files whose extension equals "jpg" exactly are kept.
            if (child.extension.Equals("jpg"))
            {
                sliceFiles.Add(child);
            }
        });

        SlicePack slicePackToUpload = new SlicePack();
        // A 4 by 2 grid makes eight slices, one for each index name.
        slicePackToUpload.dimX = 4;
        slicePackToUpload.dimY = 2;
        slicePackToUpload.localSources = new List<FileX>();
        List<string> order = Enumerable.Reverse(idx).ToList();
        for (int i = 0; i < order.Count; i++)
        {
            slicePackToUpload.localSources.Add(
                sliceFiles.Where((sf) =>
                {
                    // A substring match: First throws if no file name holds the fragment, and the
                    // first match wins if several do.
                    return sf.GetFileNameWithoutExtension().Contains(order[i]);
                })
                .First()
            );
        }

        // Sizes are read from the local files before upload and handed to the validation along
        // with the uploaded sources.
        List<long> fileSizes = new List<long>();
        slicePackToUpload.localSources.ForEach((sf) => {
            fileSizes.Add(sf.sizeInBytes);
        });

        ICollection<HoloUpload.ServerAsset> serverAssets = new List<HoloUpload.ServerAsset>();
        TaskQueueV3<bool> processingQueue = new TaskQueueV3<bool>(1);
        HoloUploadLogicV2.addUploadTasksIfNeeded(
                        slicePackToUpload,
                        processingQueue,
                        serverAssets
                    );

        // Queued after the upload tasks; it passes slicePackToUpload.sources to the validation and
        // returns true.
        processingQueue.addTask(() =>
        {
            UploadTestsHelper.downloadAndValidateUrls(fileSizes, slicePackToUpload.sources, executedRun, maxExecution, ()=> {
                //execute Next Test
                uploadSlicePack();
            });
            return true;
        });
    }
}
