/*
 * When enabled, loads base, local and online slide containers from the merge test data folder and
 * wraps each of them in SlideContainerMergeable. A Future then calls merge on the base with the
 * local and online wrappers, in that order, along with a MergeManager. A false result is logged as
 * the case where no merge was needed.
 */
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.Util;
using UnityEngine;
public class MergeSlideContainerTest : MonoBehaviour
{
    void OnEnable()
    {
        MainThread.getInstance();

        startMergeTest();
    }

    public void startMergeTest()
    {
        var tempDir = new FileX(IO.assetsFolderOfUnityProject, true);
        var baseJwSc = tempDir.getChild("/Editor/GalroLiaTests/TestData/MergeDataTest/baseSlideContainer.json", true).loadJsonFile<SlideContainer>();
        var localJwSc = tempDir.getChild("/Editor/GalroLiaTests/TestData/MergeDataTest/localSlideContainer.json", true).loadJsonFile<SlideContainer>();
        var onlineJwSc = tempDir.getChild("/Editor/GalroLiaTests/TestData/MergeDataTest/onlineSlideContainer.json", true).loadJsonFile<SlideContainer>();

        var localProject = new SlideContainerMergeable(localJwSc);
        var baseProject = new SlideContainerMergeable(baseJwSc);
        var onlineProject = new SlideContainerMergeable(onlineJwSc);

        var mManager = new MergeManager();

        Future<bool> f = new Future<bool>();
        f.setTask(delegate()
        {
            bool done = false;

            if (!baseProject.merge(localProject, onlineProject, mManager))
            {
                //already merged
                Log.e("The server reported a merge confl. but the slideContainer merge said that no merge was needed");
                done = true;
            }
            else
            {
                done = true;
            }

            // Both branches above set done to true, so this loop exits without sleeping.
            while (!done)
            {
                System.Threading.Thread.Sleep(10);
            }

            return true;
        });
        f.startTask();
    }
}
