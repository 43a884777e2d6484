/*
 * Turns a UI object about its Z axis so it faces wherever the pointer is dragged. After each drag
 * step it reports the new Euler angles through OnRotation. Any drag event made while more than one
 * touch is down is ignored.
 */
using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UcInput
{

    public class Rotate2DByTouch : MonoBehaviour, IBeginDragHandler, IDragHandler,IEndDragHandler
    {
        [Tooltip("the rotation sensitivity for mobile devices, 1 = mouse speed, (0.1 = slow, 2 = fast)")]
        public float rotateSensitivityMobile = 0.5f;
        [Tooltip("the rotation sensitivity for desktop platforms, 1 = mouse speed, (0.1 = slow, 2 = fast)")]
        public float rotateSensitivityDesktop = 0.5f;

        public Action<Vector3> OnRotation;
        private float sensity;
        private Quaternion firstRot;

        private void OnEnable()
        {
            this.setupForInputSystemIfNeeded();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (Input.touchCount > 1) return;
            this.sensity = SystemHelper.isDesktop() ? rotateSensitivityDesktop : rotateSensitivityMobile;
            this.firstRot = this.gameObject.transform.localRotation;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (Input.touchCount > 1) return;

            var pos = eventData.position;
            // Unit direction from the object's position to the pointer.
            var v2 = new Vector2(pos.x - this.transform.position.x, pos.y - this.transform.position.y).normalized;            
            // The angle is measured clockwise from up, so turning about -Z gives a matching
            // clockwise turn.
            transform.localRotation = Quaternion.AngleAxis(Angle(v2), -Vector3.forward);
            OnRotation.InvokeIfNotNull(transform.localRotation.eulerAngles);
        }


         public void OnEndDrag(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Returns the clockwise angle of vec from +Y, in degrees, from 0 up to but not including
        /// 360. Atan2(x, y) gives -180 to 180, and results with negative x are shifted up by 360.
        /// For example, (1, 0) gives 90, (-1, 0) gives -90 and then 270, and (0, 1) gives 0.
        /// </summary>
        public static float Angle(Vector2 vec)
        {

            if (vec.x < 0)
            {
                return 360 - (Mathf.Atan2(vec.x, vec.y) * Mathf.Rad2Deg * -1);
            }
            else
            {
                return Mathf.Atan2(vec.x, vec.y) * Mathf.Rad2Deg;
            }
        }
    }
}
