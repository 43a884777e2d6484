/*
 * Photo-library style picker: a file browser over imagesRoot showing folders and images
 * (jpg, jpeg, png); a tap on an image hands it to onFilePicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace RenraVo.SimpleUi.UI {
    public class ImagePicker : UiScreen {
        static readonly HashSet<string> imageExtensions = new HashSet<string> { "jpg", "jpeg", "png" };
        readonly FileX imagesRoot;
        readonly Func<FileX, SimpleUiScreen, bool> onFilePicked;

        public ImagePicker(FileX imagesRoot, Func<FileX, SimpleUiScreen, bool> onFilePicked) {
            this.imagesRoot = imagesRoot;
            this.onFilePicked = onFilePicked;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            var browser = new FileBrowserUiV2<FileXitem>(new FileXitem(imagesRoot, false), new CrudListFactory.CrudListConfig(false, false, false), imageExtensions,
                (sui, selected) => onFilePicked((FileX) selected.First().first, sui));
            browser.createUi(ui, f, target);
        }
    }
}
