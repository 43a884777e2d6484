/*
 * Named interface colours are static fields of a nested class, each built once from a six-digit
 * hex string through ColorUtil.HexToColor, so callers pick colours by name.
 */
using UnityEngine;


public static class ColorCollections
{
    /// <summary>
    /// Open Color v1.4.0
    /// </summary>
    public static class OpenColor
    {
        /// <summary>
        /// The static initialiser fills every field in declaration order before OpenColor is first
        /// used, and every hex string leaves out the leading '#'.
        /// </summary>
        public static Color darkGray = ColorUtil.HexToColor("495057");

        public static Color gray = ColorUtil.HexToColor("868e96");



        public static Color red = ColorUtil.HexToColor("fa5252");

        public static Color redLila = ColorUtil.HexToColor("e64980");

        public static Color lila = ColorUtil.HexToColor("be4bdb");

        public static Color darkLila = ColorUtil.HexToColor("7950f2");



        public static Color strongBlue = ColorUtil.HexToColor("4c6ef5");

        public static Color blue = ColorUtil.HexToColor("228ae6");

        public static Color cyan = ColorUtil.HexToColor("15aabf");



        public static Color strongGreen = ColorUtil.HexToColor("12b886");

        public static Color green = ColorUtil.HexToColor("40c057");

        public static Color lightGreen = ColorUtil.HexToColor("82c91e");



        public static Color yellow = ColorUtil.HexToColor("fab005");

        public static Color orange = ColorUtil.HexToColor("fd7e14");
    }
}
