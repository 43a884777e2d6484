/*
 * Turns mouse or touch drags into pitch and yaw values and raises OnRotation with them. If a
 * RotationFuser is present, the values go to it; otherwise the transform is rotated directly. On
 * non-desktop platforms, a release also counts as a tap when it was short or barely moved. A tap
 * is replayed as a click at the press position.
 */
using UnityEngine;
using UnityEngine.Events;
using RenraVo.SimpleUi.Util;

namespace UcInput
{

    /**
     *\brief rotates model according to user's taps
     * no: acceleration and gyro based rotation available
     */

    public class RotationByTouch : MonoBehaviour
    {
        private bool isDesktop;

        private long mouseDownTime;
        private Vector2 mousePosition;

        public event UnityAction<float, float> OnRotation;

        /// <summary>
        /// Axis readings beyond this size in either direction are treated as jumps and set to zero
        /// for that frame.
        /// </summary>
        private const float MAX_DELTA = 10;

        public float rotateSensitivityMobile = 1;
        public float rotateSensitivityDesktop = 8;

        void Awake()
        {
            isDesktop = SystemHelper.isDesktop();
        }

        void Start()
        {
            RotationFuser rotFuser = GetComponent<RotationFuser>();
            if (rotFuser == null)
            {
                // Pitch turns around the object's own x-axis and yaw around the world y-axis.
                OnRotation += (float x, float y) => { transform.Rotate(x, 0, 0, Space.Self); transform.Rotate(0, y, 0, Space.World); };
                Debug.LogWarning("Found NO rotation fusion component, will pass rotation values directly to the cameras transform");
            }
            else
            {
                OnRotation += rotFuser.OnTouchRotationUpdate;
            }
        }

        /// <summary>
        /// Nothing is done until OnRotation has a subscriber, which Start always adds.
        /// </summary>
        void Update()
        {
            if (OnRotation != null)
            {
                float x = Input.GetAxis("Mouse X");
                if (x > MAX_DELTA || x < -MAX_DELTA)
                {
                    x = 0;
                }
                float y = Input.GetAxis("Mouse Y");
                if (y > MAX_DELTA || y < -MAX_DELTA)
                {
                    y = 0;
                }
                if (Input.GetMouseButton(0))
                {
                    if (isDesktop)
                    {
                        // Horizontal movement is negated into yaw, and vertical movement gives
                        // pitch, each scaled by the platform's sensitivity.
                        float yawY = -1 * x * rotateSensitivityDesktop;
                        float pitchX = y * rotateSensitivityDesktop;

                        OnRotation(pitchX, yawY);

                    }
                    else
                    {
                        float yawY = -1 * x * rotateSensitivityMobile;
                        float pitchX = y * rotateSensitivityMobile;

                        OnRotation(pitchX, yawY);

                        // Only the first frame of a hold records the press time in milliseconds
                        // (ticks divided by 10000) and the press position; release resets the time
                        // to 0.
                        if (mouseDownTime == 0)
                        {
                            mouseDownTime = System.DateTime.Now.Ticks / 10000;
                            mousePosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                        }
                    }
                }

                if (!isDesktop) 
                {
                    if (Input.GetMouseButtonUp(0))
                    {
                        long mouseUpTime = System.DateTime.Now.Ticks / 10000;
                        // Presses under 100 ms are taps. Presses under 1000 ms are taps only if
                        // the pointer moved less than a tenth of the larger screen side, for
                        // example 192 pixels on a 1920x1080 screen. The click is simulated where
                        // the press started.
                        float delta = mouseUpTime - mouseDownTime;

                        if (delta < 100)
                        { // tap
                            InputHelper ih = new InputHelper();
                            ih.simulateClick((int)mousePosition.x, (int)mousePosition.y);
                        }
                        else if (delta < 1000)
                        { //there is still time to be processed as click

                            Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                            float mouseDelta = System.Math.Abs(Vector2.Distance(mousePos, mousePosition));
                            float maxDimen = System.Math.Max(Screen.width, Screen.height);

                            if (mouseDelta < 0.1f * maxDimen)
                            { // tap
                                InputHelper ih = new InputHelper();
                                ih.simulateClick((int)mousePosition.x, (int)mousePosition.y);
                            }
                        }

                        mouseDownTime = 0;
                    }
                }
            }

        }
    }
}
