/*
 * Builds a screen that asks a user who belongs to several groups which group a project upload
 * should go to. A dropdown lists every group from errorData, and each option's action stores its
 * group in selectedGroup. The Continue button hands that group to onGroupPicked and closes the
 * screen.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi;
using UnityEngine.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine.Events;


class ChooseGroupUi : UiScreen {
    private ErrorUploadData errorData;
    private System.Action<GroupDetail> onGroupPicked;
    private GroupDetail groupSelected;

    public ChooseGroupUi(ErrorUploadData errorData, System.Action<GroupDetail> onGroupPicked) {
        this.errorData = errorData;
        this.onGroupPicked = onGroupPicked;
    }

    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, UnityEngine.GameObject target) {
        var scroll = f.newDefaultVerticalContainer(target);

        scroll.aEx_addChild(f.newActionbar(ui, "Choose Group"));

        var content = scroll.aEx_addChild(f.newVerticalPanel());

        content.aEx_addChild(f.newText("As you are part of more than one Group please choose the group to which the project should be uploaded."));

        // Defaults to the first group so Continue works without touching the dropdown; an empty
        // groups list makes this index throw.
        selectedGroup = errorData.details.groups[0];
        content.aEx_addChild(f.newDropdown(newGroupOptions(ui, errorData.details.groups)));

        content.aEx_addChild(f.newPlaceholder());
        content.aEx_addChild(f.newButton("CONTINUE",
            a => {
                onGroupPicked.InvokeIfNotNull(selectedGroup);
                ui.cancelAndCloseScreen();
            }));
    }

    GroupDetail selectedGroup;

    private List<Pair<Dropdown.OptionData, Action>> newGroupOptions(SimpleUiScreen ui, List<GroupDetail> groups) {
        var result = new List<Pair<Dropdown.OptionData, Action>>();
        for (int i = 0; i < groups.Count; i++) {
            // Declared inside the loop, so each option's lambda captures its own group rather than
            // the last one.
            var group = groups[i];

            result.Add(
                new Pair<Dropdown.OptionData, Action>(
                    new Dropdown.OptionData(group.name),
                    () => {
                        selectedGroup = group;
                    }
                )
            );
        }
        return result;
    }
}
