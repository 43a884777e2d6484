/*
 * Test screen that loads the SplitScreenTests prefab and sets up a camera that renders only
 * SplitScreenLayer. That camera is handed to the drag bar and one touch-rotation area, while the
 * other touch area drives Camera.main.
 */
using UcHoloplayer.TestScripts;

using RenraVo.SimpleUi.TestScripts;
using UcInput;
using RenraVo.SimpleUi;
using UnityEngine;

public class SplitScreenTests : MonoBehaviour, UiScreen {



    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {

        var prefab = target.aEx_addChild(RenraVo.SimpleUi.Util.IO.loadPrefab("SplitScreenTests"));

        var uiLinkMap = prefab.createUiInjectionLinkMap();

        var splitScreenCam = Singleton.aEx_GetOrAddGOSingleton("SplitScreenCamera").aEx_GetOrAddComponent<Camera>();
        splitScreenCam.clearAllCullingLayers();
        splitScreenCam.setCullingLayerIsRendered("SplitScreenLayer");

        // Components are found by the object names registered in the prefab's link map. Renaming
        // those objects in the prefab breaks these lookups.
        var sizeDragListener = uiLinkMap.getTargetComp<SplitScreenSizeDragListener>("SplitScreenDragBar");
        sizeDragListener.targetCamera = splitScreenCam;

        var splitscreenCamTouchArea = uiLinkMap.getTargetComp<RotationByTouchV3>("SplitscreenCamTouchArea");
        splitscreenCamTouchArea.targetCamera = splitScreenCam;

        var mainCamTouchListener = uiLinkMap.getTargetComp<RotationByTouchV3>("MainCamTouchArea");
        mainCamTouchListener.targetCamera = Camera.main;
    }
}
