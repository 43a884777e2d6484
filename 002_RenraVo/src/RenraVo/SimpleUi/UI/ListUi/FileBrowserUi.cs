/*
 * Folder picker: lists the subfolders of the current folder (tap = open it, ".." = up) and a button
 * that hands the current folder to onFolderPicked; the screen closes when that returns true.
 */
using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace RenraVo.SimpleUi.UI.ListUi {
    public class FileBrowserUi : UiScreen {
        FileX currentFolder;
        readonly Func<FileX, SimpleUiScreen, bool> onFolderPicked;

        public FileBrowserUi(FileX initialFolder, Func<FileX, SimpleUiScreen, bool> onFolderPicked) {
            this.currentFolder = initialFolder;
            this.onFolderPicked = onFolderPicked;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            GameObject content = f.newDefaultVerticalScreen(ui, target, "Choose a folder");
            fill(ui, f, content);
        }

        void fill(SimpleUiScreen ui, SimpleUiFactory f, GameObject content) {
            content.aEx_destroyAllChildren();
            content.aEx_addChild(f.newTextCaption(currentFolder.path, f.defaultSubcaptionFontSize));
            content.aEx_addChild(f.newButton("Use this folder", _ => {
                if (onFolderPicked(currentFolder, ui)) ui.saveAndCloseScreen();
            }));
            FileX parent = currentFolder.parentDir;
            if (parent != null) content.aEx_addChild(f.newButtonWithImage(ResourceConsts.ic_folder_up, "..", _ => openFolder(ui, f, content, parent)));
            foreach (var child in currentFolder.getChildren() ?? new System.Collections.Generic.List<FileX>()) {
                if (!child.isDirectory()) continue;
                content.aEx_addChild(f.newButtonWithImage(ResourceConsts.ic_folder, child.getFileName(), _ => openFolder(ui, f, content, child)));
            }
        }

        void openFolder(SimpleUiScreen ui, SimpleUiFactory f, GameObject content, FileX folder) {
            currentFolder = folder;
            fill(ui, f, content);
        }
    }
}
