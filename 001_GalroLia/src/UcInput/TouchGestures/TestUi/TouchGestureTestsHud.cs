/*
 * Builds the in-test overlay for the gesture trials. It shows a task caption that the model
 * controller takes over, and an undo icon that resets the object to its start position. When the
 * active gesture is the free XYZ drag, it also adds an axis diagram and X, Y and Z buttons along
 * the bottom.
 */
using UnityEngine;
using UnityEngine.UI;
using UcSimpleUi;

namespace UcInput.TouchGestures.TestUi {
    using SimpleUi = RenraVo.SimpleUi;
    public class TouchGestureTestsHud : UiScreen {
        public void createUi(SimpleUi.SimpleUiScreen ui, SimpleUi.SimpleUiFactory f, GameObject target) {
            // Passing true lets instance create the controller if none exists yet, so the
            // callbacks below always have a target.
            var c = ModelController.instance(true);
            var taskParent = target.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
            var taskText = taskParent.aEx_addChild(f.newTextCaption("ObenLinksVorne"));
            // The controller gets the Text component itself, so it can rewrite the placeholder
            // caption for each new task.
            c.setCurrentTaskTextComp(taskText.GetComponentInChildren<Text>());
            taskParent.aEx_addChild(f.newIcon("UcSimpleUi/SimpleUi/Icons/white/toolbar/ic_undo_white_48dp", arg1 => {
                c.resetToCurrentStartPos();
            }));

            // The axis buttons only make sense for the XYZ drag, where one drag gesture has to be
            // locked to a single axis.
            if (c.currentGesture == ModelController.gestureNumber_OneFingerDragOnXYZ) {
                var bottomButtons = target.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
                f.initTransformStretchBottom(bottomButtons);
                bottomButtons.aEx_addChild(f.newImage("IconsTester/AchsenDiagrammFürDieButtons", 1f));
                bottomButtons.aEx_addChild(f.newButton("X", a => {
                    c.lockTransitionToX();
                }));
                bottomButtons.aEx_addChild(f.newButton("Y", a => {
                    c.lockTransitionToY();
                }));
                bottomButtons.aEx_addChild(f.newButton("Z", a => {
                    c.lockTransitionToZ();
                }));
            }
        }

    }
}
