/*
 * On each frame where the timer from TimerCountdown.newTimeCounter(1) returns true, moves the
 * transform's world position to worldPosToStayAt, which starts at zero.
 */
using System;
using UnityEngine;

namespace GalroLia.UI
{
    public class StayAtWorldPosZeroMono : MonoBehaviour
    {
        public Vector3 worldPosToStayAt = Vector3.zero;

        private Func<bool> timer = TimerCountdown.newTimeCounter(1);
        void Update()
        {
            if (!timer())
            {
                return;
            }

            transform.position = worldPosToStayAt;
        }
    }
}
