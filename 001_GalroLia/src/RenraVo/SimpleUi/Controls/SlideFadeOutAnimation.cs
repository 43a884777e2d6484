/*
 * Fades out every mesh under the attached object over a fixed time and, outside a headset, slides
 * the object toward the camera while it fades. OnEnable starts a countdown and collects each child
 * material that has a color, switching it to transparent and recording its starting alpha. Update
 * then scales those alphas by the remaining time on each frame. When the countdown reaches zero,
 * the component disables itself and fires the completion callback once with its GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace RenraVo.SimpleUi.Controls
{
    internal class SlideFadeOutAnimation : MonoBehaviour
    {
        public float duration = 3;
        public float speed = 10f;
        public float alphaDelay = 1;
        /// <summary>
        /// Invoked once with this GameObject when the fade ends, then cleared.
        /// </summary>
        internal System.Action<UnityEngine.GameObject> onFadeOutComplete;

        private Func<float> countdown;
        /// <summary>
        /// Overwritten in OnEnable from the headset check, so a value set in the inspector does not
        /// last.
        /// </summary>
        public bool isVrMode = false;

        /// <summary>
        /// materialsWithColors and startAlphas are parallel arrays: index i in one belongs to index
        /// i in the other.
        /// </summary>
        private Material[] materialsWithColors;
        private float[] startAlphas;



        public void OnEnable()
        {
            countdown = TimerCountdown.newTimeCounter2(duration);
            isVrMode = VRHelper.IsHmd();

            List<Material> l;
            List<float> startAlphasList;
            getAllChildrenMaterialsWhichHaveColors(gameObject, out l, out startAlphasList);
            materialsWithColors = l.ToArray();
            startAlphas = startAlphasList.ToArray();
        }

        private static void getAllChildrenMaterialsWhichHaveColors(GameObject go, out List<Material> l, out List<float> startAlphas)
        {
            MeshRenderer[] renderers = go.GetComponentsInChildren<MeshRenderer>();
            l = new List<Material>();
            startAlphas = new List<float>();

            foreach (var r in renderers)
            {
                // Renderers whose material lacks a _Color property are logged and left out, so
                // they keep their look while the rest fades.
                if (r.material.HasProperty("_Color"))
                {
                    r.material.setRenderingMode(RenderingMode.Transparent);
                    l.Add(r.material);
                    startAlphas.Add(r.material.color.a);
                }
                else
                {
                    Debug.LogError("'" + r.gameObject + "' does not have a color");
                }
            }
        }

        private void Update()
        {
            if (!isVrMode)
            {
                // Subtracting the camera's forward vector moves the object back toward the camera
                // at speed units per second.
                transform.position -= Camera.main.transform.forward * Time.deltaTime * speed * 1;
            }
            var remainingSeconds = countdown();

            for (int i = 0; i < materialsWithColors.Count(); i++)
            {
                Material m = materialsWithColors[i];
                var col = m.color;
                // Example with alphaDelay 1 and a start alpha of 0.8: 3 s left gives 2.4, clamped
                // to 1; 1 s gives 0.8; 0.5 s gives 0.4. The clamp keeps alpha from exceeding 1
                // early in the fade.
                col.a = Mathf.Min(1, alphaDelay * remainingSeconds * startAlphas[i]);
                m.color = col;
            }

            // Completion needs the countdown to return exactly 0; disabling the component stops
            // further Update calls.
            if (remainingSeconds == 0)
            {
                this.enabled = false;
                if (onFadeOutComplete != null)
                {
                    onFadeOutComplete(gameObject);
                    onFadeOutComplete = null;
                }
            }
        }
    }
}
