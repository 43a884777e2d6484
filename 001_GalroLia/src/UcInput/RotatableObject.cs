/*
 * Rotates the object it sits on in answer to a mouse drag, a one-finger touch drag or a two-finger
 * twist. Enabling registers listeners on the shared gesture components, and disabling removes
 * them. Mouse drags run a per-frame coroutine that lasts from button-down to button-up. Touch
 * drags are tracked through lastDragPos and the dragging flag. Horizontal movement turns the
 * object around its local y-axis and vertical movement around its local x-axis.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UcInput
{
    /// <summary>
    /// @brief rotates model according to user's instructions - touch or mouse
    /// currently no rotation around x-axis is possible
    /// </summary>
    public class RotatableObject : MonoBehaviour
    {
        [Range(0, 2)]
        [TooltipAttribute("Mouse button that has to be clicked for rotation.\n0: left mouse button\n1:right mouse button\n2: middle mouse button")]
        public int mouseButtonForMouseRotation;

        /// <summary>
        /// Both gesture references are kept so OnDisable can remove exactly the listeners that
        /// OnEnable added.
        /// </summary>
        private SingleFingerTouchGestures touchgestures = null;
        private TwoFingerRotateGesture twofingerrotate = null;
        /// <summary>
        /// True only between a touch drag start that passed the selection check and the matching
        /// drag end; while it is false, drag events are ignored.
        /// </summary>
        private bool dragging;
        private Vector2 lastDragPos;

        /**
          * Require objects to be touched on, when rotating (for single finger)
        **/
        public bool requireSelection = true;
        /**
         * Mouse rotation
        **/
        public bool allowMouseDragRotation = true;

        /**
         * Single Finger Rotation
        **/
        public bool allowSingleFingerRotation = true;

        /**
         * Two Finger Rotation
        **/
        public bool allowTwoFingerRotation = true;
        [Range(1, 3)]
        [Tooltip("Two finger rotation allows to rotate only around one axis. This is the axis the object will rotate around.\n1: x-axis\n2: y-axis\n3: z-axis")]
        public int rotationAxisForTwoFingerRotation = 2;

        public float horizontalSpeed = 2f;
        public float verticalSpeed = 2f;

        /// <summary>
        /// instance(true) is asked for each gesture component, and a fresh set of listeners is
        /// added on every enable, so OnDisable must remove them or every drag would rotate the
        /// object once per past enable.
        /// </summary>
        private void OnEnable()
        {
            setSingleFingerTouchGestureRef(SingleFingerTouchGestures.instance(true));
            setTwoFingerRotateRef(TwoFingerRotateGesture.instance(true));
        }

        private void OnDisable()
        {
            if (touchgestures != null)
            {
                touchgestures.OnDragStart.RemoveListener(touchDragStart);
                touchgestures.OnDrag.RemoveListener(singleFingerRotate);
                touchgestures.OnDragEnd.RemoveListener(touchDragEnd);
            }
            if (twofingerrotate != null)
            {
                twofingerrotate.OnRotateClockwise.RemoveListener(rotateClockwise);
                twofingerrotate.OnRotateCounterClockwise.RemoveListener(rotateCounterClockwise);
            }
            EventBus.RemoveAllEventListeners(this);
        }

        private void setSingleFingerTouchGestureRef(SingleFingerTouchGestures scriptRef)
        {
            this.touchgestures = scriptRef;
            touchgestures.OnDragStart.AddListener(touchDragStart);
            touchgestures.OnDrag.AddListener(singleFingerRotate);
            touchgestures.OnDragEnd.AddListener(touchDragEnd);
        }

        private void  setTwoFingerRotateRef(TwoFingerRotateGesture scriptRef)
        {
            this.twofingerrotate = scriptRef;
            twofingerrotate.OnRotateClockwise.AddListener(rotateClockwise);
            twofingerrotate.OnRotateCounterClockwise.AddListener(rotateCounterClockwise);
        }




        /// <summary>
        /// Mouse rotation runs only from button-down to button-up. With requireSelection set, the
        /// press must raycast onto this object or one of its children.
        /// </summary>
        void Update()
        {  //Mouse rotation (pseudo multitouch)
            if (allowMouseDragRotation)
            {

                if (Input.GetMouseButtonDown(mouseButtonForMouseRotation))
                {
                    if (requireSelection)
                    {
                        if (hit(Input.mousePosition))
                        {
                            // The coroutine is started by its name so that the StopCoroutine call
                            // with the same name on button-up can end it.
                            StartCoroutine("mouseRotation");
                        }
                    }
                    else
                    {
                        StartCoroutine("mouseRotation");
                    }
                }
                if (Input.GetMouseButtonUp(mouseButtonForMouseRotation))
                {
                    StopCoroutine("mouseRotation");
                }
            }
        }

        /**
         * @brief rotate object
        **/
        private void Rotate(float deltaX, float deltaY)
        {
            float x = horizontalSpeed * deltaX;
            float y = verticalSpeed * deltaY;

            transform.Rotate(y, x, 0);
        }

        //Rotation
        System.Collections.IEnumerator mouseRotation()
        { //while-loop crashes without coroutine since there is no time to render the change
            // Yielding once per loop applies one frame's mouse axis movement each frame until the
            // coroutine is stopped.
            while (true)
            {
                Rotate(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
                yield return null;
            }
        }
        /// <summary>
        /// Casts a ray from the main camera through the screen point, up to 100 units. It is true
        /// only when the first collider hit belongs to this transform or one of its descendants;
        /// IsChildOf also counts the transform itself.
        /// </summary>
        private bool hit(Vector2 pos)
        {
            Ray r = Camera.main.ScreenPointToRay(pos);
            RaycastHit rayhit;
            if (Physics.Raycast(r, out rayhit, 100))
            {
                if (rayhit.transform.IsChildOf(transform))
                { //click inside the object
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// The switch picks the world-aligned axis from rotationAxisForTwoFingerRotation; any value
        /// outside 1 to 3 leaves the object unchanged. rotateCounterClockwise mirrors this with a
        /// negated angle.
        /// </summary>
        private void rotateClockwise(float angle)
        {
            switch (rotationAxisForTwoFingerRotation)
            {
                case 1:
                    transform.Rotate(Vector3.left, angle * horizontalSpeed);
                    break;
                case 2:
                    transform.Rotate(Vector3.up, angle * verticalSpeed);
                    break;
                case 3:
                    transform.Rotate(Vector3.forward, angle * horizontalSpeed);
                    break;
            }
        }

        private void rotateCounterClockwise(float angle)
        {
            switch (rotationAxisForTwoFingerRotation)
            {
                case 1:
                    transform.Rotate(Vector3.left, -angle * horizontalSpeed);
                    break;
                case 2:
                    transform.Rotate(Vector3.up, -angle * verticalSpeed);
                    break;
                case 3:
                    transform.Rotate(Vector3.forward, -angle * horizontalSpeed);
                    break;
            }
        }


        /// <summary>
        /// Records where the drag began so later positions can be turned into deltas. With
        /// requireSelection set, a touch that misses the object never starts a drag.
        /// </summary>
        private void touchDragStart(Vector2 pos)
        {
            if (allowSingleFingerRotation)
            {
                if (requireSelection)
                {
                    if (hit(pos))
                    {
                        lastDragPos = pos;
                        dragging = true;
                    }
                }
                else
                {
                    lastDragPos = pos;
                    dragging = true;
                }
            }
        }

        /// <summary>
        /// Applies the remaining delta since the last drag event before clearing the flag, so the
        /// final finger movement is not lost.
        /// </summary>
        private void touchDragEnd(Vector2 pos)
        {
            if (allowSingleFingerRotation && dragging)
            {
                Rotate(pos.x - lastDragPos.x, pos.y - lastDragPos.y);
                dragging = false;
            }
        }

        #region rotation
        /// <summary>
        /// Each drag event rotates by the difference from the previous position and then moves
        /// lastDragPos forward, so the deltas add up to the whole drag.
        /// </summary>
        private void singleFingerRotate(Vector2 pos)
        {
            if (allowSingleFingerRotation && dragging)
            {
                Rotate((pos.x - lastDragPos.x), (pos.y - lastDragPos.y));
                lastDragPos = pos;
            }
        }
        #endregion

    }
}
