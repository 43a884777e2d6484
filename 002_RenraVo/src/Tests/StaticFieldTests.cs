/*
 * Runs in edit mode too; flips a static flag and an instance flag in Awake, and logs Awake and
 * OnEnable.
 */
using UnityEngine;

namespace Tests
{
    [ExecuteInEditMode]
    public class StaticFieldTests : MonoBehaviour {


        private static bool static_a = false;
        bool b = false;
        

        public void Awake() {
            Log.e("Awake");
            static_a = !static_a;
            b = !b;
        }


        public void OnEnable() {
            Log.e("OnEnable");
        }

    }
}
