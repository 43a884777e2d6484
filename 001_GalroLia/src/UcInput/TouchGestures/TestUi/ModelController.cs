using System.Collections.Generic;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UcInput.TouchGestures.TestUi {

    /// <summary>
    /// Runs the user study of the gestures that move an object forward/back: for each gesture (in the chosen order) a
    /// tutorial, then the object has to be moved onto each target position in turn.
    /// </summary>
    public class ModelController : MonoBehaviour {
        public const int gestureNumber_TwoFingerDragOnZ = 1;
        public const int gestureNumber_MoveOnZViaPinch = 2;
        public const int gestureNumber_LongPressOnFingerSwitcher = 3;
        public const int gestureNumber_OneFingerDragOnZ = 4;
        public const int gestureNumber_OneFingerDragOnXYZ = 5;
        public const int gestureNumber_DirectionalOneFingerDragOnZ = 6;

        // Vorne = towards the user, Hinten = away
        private static readonly string[] taskNames = { "ObenLinksVorne", "UntenRechtsHinten", "ObenRechtsVorne", "UntenLinksHinten" };
        private static readonly Vector3[] taskOffsets = { new Vector3(-1, 1, -1), new Vector3(1, -1, 1), new Vector3(1, 1, -1), new Vector3(-1, -1, 1) };

        public float distanceToCam = 4f;
        public int currentGesture;

        private Queue<int> remainingGestures = new Queue<int>();
        private SimpleUiScreen ui;
        private Text taskText;
        private int currentTask;
        private Vector3 startPos;
        private GameObject model;
        private GameObject target;

        public static ModelController instance(bool createIfNull) {
            return Singleton.instance<ModelController>(createIfNull);
        }

        public void initWithGestures(IEnumerable<int> order, SimpleUiScreen ui) {
            this.ui = ui;
            remainingGestures = new Queue<int>(order);
            showNextGesture();
        }

        public int getCountOfRemainingGestures() {
            return remainingGestures.Count;
        }

        public void setCurrentTaskTextComp(Text t) {
            taskText = t;
            updateTaskText();
        }

        public void resetToCurrentStartPos() {
            if (model != null) {
                model.transform.position = startPos;
            }
        }

        public void lockTransitionToX() { lockTransitionTo(Vector3.right); }

        public void lockTransitionToY() { lockTransitionTo(Vector3.up); }

        public void lockTransitionToZ() { lockTransitionTo(Vector3.forward); }

        private void lockTransitionTo(Vector3 axis) {
            var gesture = model != null ? model.GetComponent<OneFingerDragOnXYZ>() : null;
            if (gesture != null) {
                gesture.axis = axis;
            }
        }

        private void showNextGesture() {
            model.aEx_destroy();
            target.aEx_destroy();
            if (remainingGestures.Count == 0) {
                Toast.show("Geschafft, vielen Dank!", 3f);
                return;
            }
            currentGesture = remainingGestures.Dequeue();
            ui.show(new TourTutorialScreen(startGesture));
        }

        private void startGesture() {
            currentTask = 0;
            ui.show(new TouchGestureTestsHud());
            Camera cam = UcCamera.UserHead.mainCamera.GetComponent<Camera>();
            startPos = cam != null ? cam.transform.position + cam.transform.forward * distanceToCam : new Vector3(0, 0, distanceToCam);

            model = GameObject.CreatePrimitive(PrimitiveType.Cube);
            model.name = "GestureTestModel";
            model.transform.localScale = Vector3.one * 0.3f;
            model.aEx_GetOrAddComponent<MovableObjManager>().setupForGestureMode(currentGesture);

            target = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            target.name = "GestureTestTarget";
            target.transform.localScale = Vector3.one * 0.3f;
            Destroy(target.GetComponent<Collider>()); // must not catch the drags
            target.GetComponent<Renderer>().material.color = new Color(0, 1, 0, 0.5f);

            startTask();
        }

        private void startTask() {
            model.transform.position = startPos;
            Vector3 targetPos = startPos + taskOffsets[currentTask];
            target.transform.position = targetPos;
            updateTaskText();
            model.GetComponent<MovableObjManager>().setNewTargetPos(targetPos, () => {
                currentTask++;
                if (currentTask < taskNames.Length) {
                    startTask();
                } else {
                    showNextGesture();
                }
            });
        }

        private void updateTaskText() {
            if (taskText != null) {
                taskText.text = taskNames[currentTask];
            }
        }
    }
}
