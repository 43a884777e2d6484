/*
 * Start screen where the tester enters the order of the six gestures as a comma-separated list.
 * The input field validates the text on save. Next then turns the stored order into integers and
 * hands it to the model controller together with the UI screen.
 */
using UnityEngine;
using UcSimpleUi;
using System.Linq;
using System;

namespace UcInput.TouchGestures.TestUi {
    using SimpleUi = RenraVo.SimpleUi;
    public class TouchGestureTestsStartUi : MonoBehaviour, UiScreen {

        /// <summary>
        /// The default order runs through gestures 1 to 6 in sequence. It changes only when the
        /// validator below accepts new text.
        /// </summary>
        private string orderText = "1,2,3,4,5,6";

        public void createUi(SimpleUi.SimpleUiScreen ui, SimpleUi.SimpleUiFactory f, GameObject target) {
            var verticalParent = f.newDefaultVerticalContainer(target);

            verticalParent.aEx_addChild(f.newTextCaption("Order of the 6 gestures:"));
            verticalParent.aEx_addChild(f.newInputField("Order", 1f, orderText, text => {
                // For example, "1,2,3,4,5,6" splits into six entries that all parse, so it is
                // accepted. "1,2,3" has three entries, and "1,2,x,4,5,6" has one that does not
                // parse, so both show the toast and return false.
                var count = text.Split(",").Count();
                if (count == 6 && text.Split(",").All(s => int.TryParse(s, out _))) {
                    orderText = text;
                    return true;
                } else {
                    SimpleUi.UI.Toast.show("Error: gesture count was not 6 or an entry was not a number");
                    return false;
                }
            }));

            verticalParent.aEx_addChild(f.newButton("Next", a => {
                // The order is only parsed and passed on when saveScreen returns true. int.Parse
                // below relies on orderText already being six integers.
                if (ui.saveScreen()) {
                    var intOrder = orderText.Split(",").Map(int.Parse);
                    ModelController.instance(true).initWithGestures(intOrder, ui);
                }
            }));
        }
    }
}
