/*
 * When enabled, shows a test screen under a singleton GameObject named by targetUiName, with one
 * button that shows a long Toast. OnEnable also adds a LifecycleListener to the singletons master
 * GameObject to log when it is disabled. OnDisable destroys that listener again, so repeated
 * enable and disable cycles do not stack listeners. The screen's target gets its own listener that
 * logs enable and disable events.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;

public class ToastOnEnable : MonoBehaviour
{
    public string targetUiName = "AAA";
    private LifecycleListener singletonsListener;

    void OnEnable()
    {
        //aEx_wasDisabled alternative
        singletonsListener = Singleton.getSingletonsMasterGo().AddComponent<LifecycleListener>();
        // Only the middle callback is supplied; it logs that the singletons container was
        // disabled.
        singletonsListener.setup(null, () =>
          {
              Log.e("singletonsContainer was DISABLED!");
          }, null);

        showToastUi();
    }

    public void showToastUi()
    {
        Singleton
            .aEx_GetOrAddGOSingleton(targetUiName)
            .aEx_GetOrAddComponent<SimpleUiScreen>()
            .show(new TestToastUI());
    }
    public void OnDisable()
    {
        Log.e("Toast OnDisable");
        // Removes the listener component this instance added. The field is nulled so a second
        // OnDisable does nothing.
        if (singletonsListener != null) { Destroy(singletonsListener); }
        singletonsListener = null;
    }
    private class TestToastUI : UiScreen
    {
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var cc = f.newDefaultVerticalContainer(target);
            cc.aEx_addChild(f.newButton("start toast!", go =>
            {
                RenraVo.SimpleUi.UI.Toast.show("blub blub smldkgfmfkmv smdlkmsklm sdmsd opsdkfspdf, " +
                    "sdfsp,ps,f sodfkdspkfoskpfok oskfopskdfpka " +
                    "afdkapdfkafpa akdfafpa,fapfd,pa");
            }));

            // A listener is added each time createUi runs on target. Logging both activeSelf and
            // activeInHierarchy shows whether the target itself or one of its parents was
            // deactivated.
            target.AddComponent<LifecycleListener>().setup(() =>
            {
                Log.e("OnEnable " + target.aEx_getPathInScene() + ", target.activeSelf=" + target.activeSelf + ", target.activeInHierarchy=" + target.activeInHierarchy);
            }, () =>
            {
                Log.e("OnDisable " + target.aEx_getPathInScene() + ", target.activeSelf=" + target.activeSelf + ", target.activeInHierarchy=" + target.activeInHierarchy);
            });
        }

    }
}
