/*
 * Builds the admin tool's start menu as a vertical column of buttons. Two of the buttons open the
 * merge screen and the diff screen on the same SimpleUiScreen that hosts this menu.
 */
using System;



using UcHoloplayer.DataModel;

using GalroLia;

using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.Events;




public class AdminToolScreen : UiScreen {
    private static UnityAction<GameObject> cdd;



    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
        var main = f.newDefaultVerticalContainer(target);

        main.aEx_addChild(f.newButton("Merge Slide Containers", (GameObject a) => {
            ui.show(new MergeProjectHistoryUI());
        }));

        main.aEx_addChild(f.newButton("Slide Container Diff", (GameObject a) => {
            ui.show(new ProjectDiffUI());
        }));

        main.aEx_addChild(f.newButton("Fix Geister Build", (GameObject a) => {
        }));
    }
}
