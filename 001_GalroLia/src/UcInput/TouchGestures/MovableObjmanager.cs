/*
 * Moves an object toward a goal and fires a one-shot callback when it gets close enough, and fits
 * the object with the drag components for a chosen gesture mode. A caller first passes a target
 * and callback to setNewTargetPos. Update then checks the distance every frame until the callback
 * has fired. setupForGestureMode picks the drag component from the gesture number.
 */
using System;
using UnityEngine;

namespace UcInput.TouchGestures {

    class MovableObjManager : MonoBehaviour {
        /// <summary>
        /// Radius around the target that counts as reached. With the default 0.15, an object 0.1
        /// units from the target fires the callback, and one 0.2 units away does not.
        /// </summary>
        public float minDistance = 0.15f;

        private Vector3 currentTargetPos;

        private Action onPosReached;

        /// <summary>
        /// Replaces any earlier target and callback, so a callback that has not fired yet is
        /// dropped. Passing a null callback stops the checks in Update.
        /// </summary>
        internal void setNewTargetPos(Vector3 currentTargetPos, Action onPosReached) {
            this.currentTargetPos = currentTargetPos;
            this.onPosReached = onPosReached;
        }

        public void Update() {
            if (onPosReached != null) {
                var distance = (currentTargetPos - transform.position).magnitude;
                if (distance < minDistance) {
                    // The field is cleared before the call so the callback fires only once. A
                    // callback that calls setNewTargetPos for the next target keeps that new
                    // callback instead of having it wiped afterwards.
                    var temp = onPosReached;
                    onPosReached = null;
                    temp();
                }
            }
        }

        internal void setupForGestureMode(int currentGesture) {
            // Every mode except 5 also gets the drag component bound to the main camera, including
            // unknown numbers that reach the default case.
            if(currentGesture != 5) {
                gameObject.aEx_GetOrAddComponent<DragableObjectNewEventSystem>().camera = Camera.main;
            }
            switch (currentGesture) {
                case 1:
                    gameObject.aEx_GetOrAddComponent<TwoFingerDragOnZ>();
                    break;
                case 2:
                    gameObject.aEx_GetOrAddComponent<MoveOnZViaPinch>();
                    break;
                case 3:
                    gameObject.aEx_GetOrAddComponent<LongPressOnFingerSwitcher>();
                    break;
                case 4:
                    // Mode 4 uses the one-finger Z drag but requires a second finger to be held
                    // down.
                    gameObject.aEx_GetOrAddComponent<OneFingerDragOnZ>().secondFingerMustBePresent = true;
                    break;
                case 5:
                    gameObject.aEx_GetOrAddComponent<OneFingerDragOnXYZ>();
                    break;
                case 6:
                    gameObject.aEx_GetOrAddComponent<DirectionalOneFingerDragOnZ>();
                    break;
                case 7:
                    gameObject.aEx_GetOrAddComponent<DirectionalTwoFingerDragOnZ>();
                    break;
                default:
                    Debug.LogError("currentGesture=" + currentGesture);
                    break;
            }
        }
    }
}
