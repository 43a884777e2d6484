/*
 * Watches this object's rotation every frame and fires OnNoMovementStart when it stays within
 * noMovementMaxDiffAngle of a reference rotation. OnNoMovementEnd fires once the rotation leaves
 * that range, and enable, disable and start are announced on EventBus.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UcInput
{
    public class CameraMovementDetector : MonoBehaviour
    {
        [Tooltip("How much rotation difference is allowed to cound as no movement"), Range(0, 179)]
        public float noMovementMaxDiffAngle = 1;

        public UnityEvent OnNoMovementStart;

        public UnityEvent OnNoMovementEnd;

        private bool noMovementActive;

        private Quaternion lastRot;


        void OnEnable()
        {
            lastRot = transform.rotation;
            noMovementActive = false;
            EventBus.Broadcast("camera movement detector enabled");
        }

        void OnDisable()
        {
            EventBus.Broadcast("camera movement detector disabled");
        }

        void Start()
        {
            if (OnNoMovementStart == null)
            {
                OnNoMovementStart = new UnityEvent();
            }

            if (OnNoMovementEnd == null)
            {
                OnNoMovementEnd = new UnityEvent();
            }

            EventBus.Broadcast("camera movement detector started", this);
        }

        void Update()
        {
            rotationUpdate(transform.rotation);
        }

        /// <summary>
        /// The reference is the rotation at the last detected movement, not the previous frame, so
        /// slow drift adds up: with a 1° limit, turning 0.5° per frame counts as movement on the
        /// third frame. Right after OnEnable the difference is 0, so OnNoMovementStart fires on the
        /// first update.
        /// </summary>
        private void rotationUpdate(Quaternion curRot)
        {
            float diff = Quaternion.Angle(lastRot, curRot);
            if (diff > noMovementMaxDiffAngle)
            {
                if (noMovementActive)
                {
                    noMovementActive = false;
                    OnNoMovementEnd?.Invoke();
                }

                lastRot = curRot;
            }
            else
            {
                if (!noMovementActive)
                {
                    noMovementActive = true;
                    OnNoMovementStart?.Invoke();
                }
            }
        }
    }
}
