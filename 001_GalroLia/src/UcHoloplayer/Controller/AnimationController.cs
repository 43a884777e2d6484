/*
 * Attaches a keyframe animation to a GameObject from a node, and builds a click action that shows
 * a text box filled from info text tables.
 */
using UcHoloplayer.UI;
using UnityEngine;
using UnityEngine.Events;

namespace UcHoloplayer.Controller {
    public class AnimationController {
        public static void createAnimation(GameObject go, Node n, float durationInSec) {
            if (durationInSec <= 0f) {
                Debug.LogWarning("The durationInSec must be greater than 0!");
            }
            // Nodes without keyframes leave the GameObject untouched, so no HoloAnimation
            // component is added.
            if (n.animationKeyFrames != null) {
                var holoAnimation = go.aEx_GetOrAddComponent<HoloAnimation>();
                holoAnimation.createAnimationFromNode(n, durationInSec);
            }
        }

        public static UnityAction createAnimationForJsonCommand (InfoTextTables tables, GameObject target) {
            // An existing "TextBoxUi" child and TextBox are reused; the content is set here, once,
            // and the returned action only shows the box.
            var textBox = target.aEx_GetOrAddChild("TextBoxUi").aEx_GetOrAddComponent<TextBox>();
            textBox.setContent(tables);
            return () => { TextBox.showTextBox(textBox, target); };        
        }
    }
}
