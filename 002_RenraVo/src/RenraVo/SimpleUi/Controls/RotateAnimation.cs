/*
 * Spins its object continuously around the up axis at speed degrees per second.
 */
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    public class RotateAnimation : MonoBehaviour {
        public float speed = 30;

        void Update() {
            transform.Rotate(0, speed * Time.deltaTime, 0);
        }
    }
}
