/*
 * Shows a file browser rooted at the parent of the user-friendly "temp" folder and lets the user
 * multi-select files of the floorplan type. Each chosen file is added to the project as an extra
 * sheet. createUi adds nothing to target; it opens FileBrowserUiV2 instead. That browser's
 * callback adds the sheets through TourManager, closes the browser and opens
 * FloorplanManagerHudV2.
 */
using UcHoloplayer.DataModel;
using ZentaFen;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalroLia
{
    /// <summary>
    /// Lets the user pick floorplan files in a file browser and adds each selected file
    /// as an additional sheet to the project
    /// </summary>
    [Obsolete("Not used at the moment, the ChooseFloorplanUI.cs allows selecting multiple sheets as well so this one here is not used anymore")]
    public class MultipleSheetsUI : UiScreen
    {
        private Func<SimpleUiScreen, IEnumerable<Pair<IFileItem, bool>>, bool> onItemsSelectedListener;
        Project project;
        SlideContainer slideContainer;

        public MultipleSheetsUI(Project project, SlideContainer slideContainer)
        {
            this.project = project;
            this.slideContainer = slideContainer;
            // A null container is only logged; construction continues and the null is later handed
            // to TourManager.
            if (slideContainer == null)
            {
                Log.e("the passed slideContainer was null");
            }
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {


            var crudListConfig = new CrudListFactory.CrudListConfig(allowCreate: false, allowMultiSelect: true, allowDelete: false);
            // Tints every item's icon with the factory's accent color.
            crudListConfig.onUiForItemUpdated = (i, name, descr, uiIcon) => {
                uiIcon.color = f.usedColors.colorAccent;
            };

            FileX folderToBrowser = RenraVo.SimpleUi.Util.IO.getFolderForUserFriendlyInteraction("temp").parentDir;



            ui.show(
                     new FileBrowserUiV2<FileXitem>(
                    new FileXitem(folderToBrowser),
                    crudListConfig,
                    JWConstants.jobWalkFloorplanValidType,
                    (sui, selectedItems) =>
                    {
                        selectedItems.ForEach(fp =>
                        {
                            // The cast expects each selected item's first value to be a FileX.
                            FileX temp = (FileX)fp.first;
                            // The new sheet is named after the file without its extension.
                            TourManager.addAdditionalSheet(temp, project, slideContainer, temp.GetFileNameWithoutExtension());
                        });
                        // Closes the browser screen (sui), then opens the manager through the
                        // outer ui; show's return value becomes the callback's result.
                        sui.saveAndCloseScreen();
                        return ui.show(new FloorplanManagerHudV2(project, slideContainer));
                    }));
        }


    }
}
