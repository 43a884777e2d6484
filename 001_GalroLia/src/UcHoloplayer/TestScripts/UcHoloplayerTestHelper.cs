/*
 * Returns the test data folder stored under the Editor folder of the Unity project's assets.
 */
using System;
using UnityEngine;

using ZentaFen;
using ZentaFen.Controller;
using RenraVo.SimpleUi;
using UC_aEx;
using UC_aEx.UnitTests;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.DataModel;
using UcHoloplayer.TestScripts;
using UcHoloplayer.UI;

namespace UcHoloplayer.TestScripts {
    public static class UcHoloplayerTestHelper {

        /// <summary>
        /// Marked obsolete; the attribute message names the helper to use outside tests that use
        /// only UcHoloplayer.
        /// </summary>
        [Obsolete("this is only for tests using only UcHoloplayer, normally instead you should use UploadTestsHelper.getFolderContainingAllTestAssets")]
        public static FileX getFolderContainingAllTestAssets() {
            // Builds the folder from the project's assets folder plus the Editor test data
            // subpath.
            return new FileX(IO.assetsFolderOfUnityProject).getChild("/Editor/GalroLiaTests/TestData");
        }
    }
}
