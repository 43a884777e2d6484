/*
 * Shared constants for floorplan file types, text sizes, the markup color and cloud-drive status
 * messages.
 */
using System.Collections.Generic;

using UnityEngine;



namespace GalroLia {

    public class JWConstants {
        /// <summary>
        /// Extensions are stored lower case and without the dot. The set uses HashSet's default
        /// case-sensitive comparer, so a lookup of ".jpg" or "JPG" finds nothing.
        /// </summary>
        public static HashSet<string> jobWalkFloorplanValidType = new HashSet<string>() {
            "jpg", "jpeg", "pdf"
        };

        public const string jobWalkFloorplanUnsupportedTypeWarningText = "Supported image file: .jpeg, .jpg, .pdf";

        internal const int textCaptionSize = 20;
        internal const int textSubtextSize = 14;
        internal const float imgPreviewSize = 200f;

        public const string markupDefaultColor = "#cb000f";

        internal static string GDrive_waitInternetInfo = "To gain access to your GoogleDrive please connect your smartphone to the internet.\n\nYou will then automatically be redirected to your GoogleDrive.";
        internal static string GDrive_waitConnectGDrive = "Please wait, trying to connect to GoogleDrive...";
        internal static Color errorColor = ColorUtil.HexToColor("#ac0d20");
    }

}
