// Stand-in for the MaterialUI asset's RippleConfig and InputFieldConfig components (ripple and input styling); settings only.
using UnityEngine;

namespace MaterialUI
{
    public class RippleConfig : MonoBehaviour
    {
        public bool toggleMask = true;
    }

    public class InputFieldConfig : MonoBehaviour { }
}
