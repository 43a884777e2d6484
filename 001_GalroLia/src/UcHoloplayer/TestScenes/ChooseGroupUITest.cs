/*
 * Shows a start screen that opens the group picker with three generated groups and logs the picked
 * group. On enable, the MonoBehaviour builds the error data and passes it with a callback to a
 * wrapper screen. The wrapper's START button shows the picker, so the picker opens on a click
 * rather than on enable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UC_aEx;

namespace UcHoloplayer.TestScenes
{
    public class ChooseGroupUITest: MonoBehaviour {

        public ChooseGroupUITest() {
        }

        private void OnEnable() {
            ErrorUploadData errorData = new ErrorUploadData();
            errorData.details = new GroupDetails();
            errorData.details.groups = new List<GroupDetail>();
            for (int i = 0; i < 3; i = i + 1)
            {
                GroupDetail detail = new GroupDetail();
                // Strings are concatenated, not added: for i = 1 the name becomes "Group 111" and
                // the id becomes "1111000"; for i = 0 the id is "0001000".
                detail.name = "Group " + i + i + i;
                detail.id = "" + i + i + i + 1000;
                errorData.details.groups.Add(detail);
            }

            Action<GroupDetail> onGroupPicked = (GroupDetail pickedGroup) => {
                    Log.e("### DONE group picked=" + pickedGroup);
                };

            getMainScreen().show(new ChooseGroupUiWrapper(errorData, onGroupPicked), false);
        }

        /// <summary>
        /// Gets or creates the MainScreen object and its SimpleUiScreen, so repeated calls return
        /// the same screen.
        /// </summary>
        public static RenraVo.SimpleUi.SimpleUiScreen getMainScreen() {
            GameObject go = "MainScreen".aEx_GetOrAddGOSingleton();
            return go.aEx_GetOrAddComponent<RenraVo.SimpleUi.SimpleUiScreen>();
        }
    }

    /// <summary>
    /// Holds the error data and callback only to pass them to the picker when START is pressed.
    /// </summary>
    class ChooseGroupUiWrapper: UiScreen {

        private ErrorUploadData errorData;
        private Action<GroupDetail> onGroupPicked;

        public ChooseGroupUiWrapper(ErrorUploadData errorData, Action<GroupDetail> onGroupPicked) {
            this.errorData = errorData;
            this.onGroupPicked = onGroupPicked;
        }

        public void createUi(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject target) {
            GameObject view = f.newDefaultVerticalContainer(target);
            view.aEx_addChild(f.newButton("START", (GameObject go) => {
                    ui.show(new ChooseGroupUi(errorData, onGroupPicked), false);
                }));
        }
    }
}
