/*
 * Marks the container of the flying radial menu; the menu is active while this component is enabled.
 */
using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    public class FlyingMenuController : MonoBehaviour {
    }
}
