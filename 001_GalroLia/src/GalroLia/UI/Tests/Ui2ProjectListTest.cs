/*
 * A Unity test screen whose buttons open sandbox screens for the project-list UI pieces: the
 * project popup, a plain string list, local and online project list items, and the full project
 * list. Each sandbox builds 19 sample entries and wraps them in a FilterableList. It adds a search
 * field whose callback replaces the list's filter with a case-insensitive substring match. It then
 * has NonPooledFilterableListUi.createNonPooledListUi render the list into a content panel, using
 * the item type named as the second generic argument.
 */
using System;
using System.Collections.Generic;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using GalroLia.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace GalroLia.UI.Tests {
    public class Ui2ProjectListTest : MonoBehaviour, UiScreen {
        /// <summary>
        /// Builds one vertical screen with five buttons. Three of them pass a private method with
        /// createUi's parameter list to a UiModifier, so ui.show runs that method to build the new
        /// screen.
        /// </summary>
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            GameObject view = f.newDefaultVerticalScreen(ui, target, "Ui1SidebarTest MainScreen");

            view.aEx_addChild(f.newButton("Test PopupProjListVelvatro", delegate (GameObject a) {
                // A bare Project with only a name set is enough input to open the popup.
                Project project = new Project();
                project.name = "bluub";
                MenuOverlayV2.show(new PopupProjListVelvatro(ui, project), "MenuOverlayV2");
            }));

            view.aEx_addChild(f.newButton("Test NonPooledFilterableListUi", delegate (GameObject a) {
                ui.show(new UiModifier(testNonPooledFilterableListUi));
            }));

            view.aEx_addChild(f.newButton("Test ListUiItemForLocalProject", delegate (GameObject a) {
                ui.show(new UiModifier(testListUiItemForLocalProject));
            }));

            view.aEx_addChild(f.newButton("Test ListUiItemForOnlineProject", delegate (GameObject a) {
                ui.show(new UiModifier(testListUiItemForOnlineProject));
            }));

            
            view.aEx_addChild(f.newButton("Show project list", delegate (GameObject a) {
                ui.show(new VelvatroProjectListV3());
            }));
        }

        private void testNonPooledFilterableListUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {

            List<String> list = new List<String>();
            // The loop runs for i = 1 to 19, giving "Entry 1" through "Entry 19".
            for (int i = 1; i < 20; i++) {
                list.Add("Entry " + i);
            }
            FilterableList<string> nonPooledlist = new FilterableList<String>(list);

            GameObject view = f.newDefaultVerticalScreen(ui, target, "Test UI for NonPooledFilterableListUi");
            // Each search callback replaces the previous filter rather than combining with it.
            // Both sides are lowercased, so "ENTRY 1" matches "Entry 1" and "Entry 10" to "Entry
            // 19". An empty term matches every entry, because Contains("") is true.
            view.aEx_addChild(f.newInputFieldV2("Search", 1f, string.Empty, null, delegate (string searchTerm) {
                nonPooledlist.setFilter(val => val.ToLower().Contains(searchTerm.ToLower()));
            }, InputField.ContentType.Name));

            // The rows go into a separate panel added after the search field, which keeps the
            // field above the list.
            GameObject contentPanel = view.aEx_addChild(f.newVerticalPanel(-1, 0), false, false);
            NonPooledFilterableListUi.createNonPooledListUi<string, NonPooledTestUiItem>(nonPooledlist, ui, f, contentPanel);
        }


        /// <summary>
        /// List item for the string sandbox. It caches the Text of the object it created itself,
        /// and on reuse only swaps the string. This relies on the same item instance being handed
        /// its own object again.
        /// </summary>
        private class NonPooledTestUiItem : ListUiItem<String> {
            private Text text;

            public GameObject setupUi(GameObject reusableObj, SimpleUiScreen ui, SimpleUiFactory f, String newValue) {
                if (reusableObj == null) {
                    reusableObj = f.newTextCaption(newValue, -1, TextAnchor.MiddleCenter, 1f);
                    text = reusableObj.GetComponentInChildren<UnityEngine.UI.Text>();
                } else {
                    text.text = newValue;
                }

                return reusableObj;
            }
        }


        /// <summary>
        /// Builds 19 projects, all marked Synced and each paired with false, and renders them with
        /// LocalProjItemVelvatro. The filter matches on the pair's project name.
        /// </summary>
        private void testListUiItemForLocalProject(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {

            List<Pair<Project, bool>> list = new List<Pair<Project, bool>>();
            for (int i = 1; i < 20; i++) {
                Project proj = new Project();
                proj.name = "Project " + i;
                proj.status = HoloStatus.Synced;

                list.Add(new Pair<Project,bool>(proj, false));
            }
            FilterableList<Pair<Project, bool>> nonPooledlist = new FilterableList<Pair<Project, bool>>(list);

            GameObject view = f.newDefaultVerticalScreen(ui, target, "Test UI for ListUiItemForLocalProject");
            view.aEx_addChild(f.newInputFieldV2("Search", 1f, string.Empty, null, delegate (string searchTerm) {
                nonPooledlist.setFilter(val => val.first.name.ToLower().Contains(searchTerm.ToLower()));
            }, InputField.ContentType.Name));

            GameObject contentPanel = view.aEx_addChild(f.newVerticalPanel(-1, 0), false, false);
            NonPooledFilterableListUi.createNonPooledListUi<Pair<Project,bool>, LocalProjItemVelvatro>(nonPooledlist, ui, f, contentPanel);
        }


        /// <summary>
        /// Uses the same sample data and filter as the local-project sandbox, but renders the rows
        /// with OnlineProjItemVelvatro.
        /// </summary>
        private void testListUiItemForOnlineProject(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {

            List<Pair<Project, bool>> list = new List<Pair<Project, bool>>();
            for (int i = 1; i < 20; i++) {
                Project proj = new Project();
                proj.name = "Project " + i;
                proj.status = HoloStatus.Synced;

                list.Add(new Pair<Project, bool>(proj, false));
            }
            FilterableList<Pair<Project, bool>> nonPooledlist = new FilterableList<Pair<Project, bool>>(list);

            GameObject view = f.newDefaultVerticalScreen(ui, target, "Test UI for ListUiItemForOnlineProject");
            view.aEx_addChild(f.newInputFieldV2("Search", 1f, string.Empty, null, delegate (string searchTerm) {
                nonPooledlist.setFilter(val => val.first.name.ToLower().Contains(searchTerm.ToLower()));
            }, InputField.ContentType.Name));

            GameObject contentPanel = view.aEx_addChild(f.newVerticalPanel(-1, 0), false, false);
            NonPooledFilterableListUi.createNonPooledListUi<Pair<Project, bool>, OnlineProjItemVelvatro>(nonPooledlist, ui, f, contentPanel);
        }
    }
}
