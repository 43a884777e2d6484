using UnityEngine;

namespace UcHoloplayer
{
    /// <summary>
    /// Light for the 3D content (models, markers) of the player
    /// </summary>
    public static class LightSettingsHelper
    {
        public const string LIGHT_NAME = "Directional Light";

        /// <returns>a new "Directional Light" GameObject, meant to be a child of the main camera</returns>
        public static GameObject getLightRenderSettings()
        {
            GameObject lightGo = new GameObject(LIGHT_NAME);
            Light light = lightGo.AddComponent<Light>();
            light.type = LightType.Directional;
            light.color = Color.white;
            light.intensity = 1f;
            lightGo.transform.localRotation = Quaternion.Euler(50f, -30f, 0f);
            return lightGo;
        }
    }
}
