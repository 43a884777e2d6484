using UnityEngine;

namespace UcHoloplayer.UI
{
    /// <summary>
    /// Wraps 3D UI elements for the SphereUi: the wrapper is placed on the sphere, the element floats gently in it
    /// </summary>
    public static class SpherePlacingLogic
    {
        /// <param name="free">float with a larger amplitude</param>
        /// <param name="pPositionOffset">phase offset, so that neighbours do not move in step</param>
        /// <returns>the wrapper</returns>
        public static GameObject wrapWithAnimation(this GameObject go, bool free = false, int pPositionOffset = 0)
        {
            GameObject wrapper = new GameObject("Wrapper " + go.name);
            go.transform.SetParent(wrapper.transform, false);
            FloatingAnimation floating = go.AddComponent<FloatingAnimation>();
            floating.amplitude = free ? 0.1f : 0.03f;
            floating.phase = pPositionOffset;
            return wrapper;
        }

        class FloatingAnimation : MonoBehaviour
        {
            public float amplitude;
            public float phase;

            void Update()
            {
                transform.localPosition = Vector3.up * (Mathf.Sin(Time.time + phase) * amplitude);
            }
        }
    }
}
