using UnityEngine;

namespace UcHoloplayer
{
    /// <summary>
    /// Lets the user grab a 3D object (of a slide without marker) and turn it by dragging
    /// </summary>
    public class ObjectGrabber : MonoBehaviour
    {
        public float degreesPerMouseUnit = 5f;

        void Update()
        {
            if (!Input.GetMouseButton(0))
            {
                return;
            }
            float dx = Input.GetAxis("Mouse X");
            float dy = Input.GetAxis("Mouse Y");
            transform.RotateAround(transform.position, Vector3.up, -dx * degreesPerMouseUnit);
            transform.RotateAround(transform.position, Vector3.right, dy * degreesPerMouseUnit);
        }
    }
}
