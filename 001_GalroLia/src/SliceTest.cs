/*
 * Runs the sphere slicing setup once on the main thread. It uses a new OriginalImage and the large
 * placeholder photo, with that photo's parent folder as the third argument.
 */
using UnityEngine;

using RenraVo.SimpleUi.Util;


using Newtonsoft.Json;
using GalroLia.TestScripts.Util;

public class SliceTest : MonoBehaviour
{

    private void Start()
    {
        MainThread.InvokeAsync(() =>
        {
            
            TaskQueueV3<bool> q = null;
            SphereSlicingUtils.getSlicingTasksIfNeeded(new OriginalImage(), ReplaceHelper.getPlaceholderPhotoBigFile(), ReplaceHelper.getPlaceholderPhotoBigFile().parentDir, null, null);
        });
    }
}
