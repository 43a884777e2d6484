/*
 * Checks each frame for released keys: the left and right arrows only log, and Home quits the
 * application only when VRHelper.IsHmd() returns true.
 */
using UnityEngine;
using RenraVo.SimpleUi.Util;

namespace UcHoloplayer.Controller
{
    class KeyboardInputControl : MonoBehaviour
    {

        private SceneController zenterio;

        public void OnEnable()
        {
            // Looks up the SceneController on the same game object each time the component is
            // enabled.
            zenterio = GetComponent<SceneController>();
        }

        public void Update()
        {
            if (Input.GetKeyUp(KeyCode.LeftArrow))
            {
                Log.e("FIXME");
            }

            if (Input.GetKeyUp(KeyCode.RightArrow))
            {
                Log.e("FIXME");
            }

            if (Input.GetKeyUp(KeyCode.Home))
            {
                /* disabled in ar */
                if (VRHelper.IsHmd())
                {
                    Application.Quit();
                }
            }
        }
    }
}
