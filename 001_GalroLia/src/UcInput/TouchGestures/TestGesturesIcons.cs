/*
 * Holds the paths of the tutorial images as string constants. Every path is built under the shared
 * "IconsTester/" folder. The numbered names line up with the gesture order used in the tutorial
 * screens.
 */
using UnityEngine;

namespace UcInput.TouchGestures {
    public class TestGesturesIcons {

        /// <summary>
        /// Prefix shared by every path below, so moving the folder only means changing this value.
        /// </summary>
        private const string iconsFolder = "IconsTester/";
        public const string ersterScreen = iconsFolder + "0_ersterScreen";
        public const string zweiFinger = iconsFolder + "1_zweiFinger";
        public const string Pinch = iconsFolder + "2_Pinch";
        public const string LongPressDrag = iconsFolder + "3_LongPressDrag";
        public const string DragUndEckeHalten = iconsFolder + "4_DragUndEckeHalten";
        public const string DragMitButtons = iconsFolder + "5_DragMitButtons";
        public const string diagonalerDrag = iconsFolder + "6_diagonalerDrag";
        public const string AchsenDiagrammFürDieButtons = iconsFolder + "AchsenDiagrammFürDieButtons";

    }
}
