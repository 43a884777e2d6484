/*
 * Holds the slide filter state as a singleton component: label/selected pairs, one shared
 * Uncategorized label, and default labels for new slides read from the logged-in user's project
 * settings. init must run first, since it sets the slide container that isSlideFilteredOut and
 * createCategoryLabels read. A typical path is createCategoryLabels building pairs from the
 * container's allowed labels, setFilterLabels storing them, and updateList applying list
 * selections to them. getFilterLabels then yields the selected labels, which isSlideFilteredOut
 * matches against each slide and its children.
 */
using System.Collections.Generic;
using System.Linq;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace UcHoloplayer.Controller {
    public class FilterManager : MonoBehaviour {
        private Project proj;
        private SlideContainer slideContainer;
        /// <summary>
        /// Each pair is a label and whether it is selected. It stays null until setFilterLabels or
        /// resetFilterLabelPairs runs, and updateList needs it non-null.
        /// </summary>
        private List<Pair<Label, bool>> _filterLabels;
        /// <summary>
        /// Created anew by each init; it stands for slides that use no labels.
        /// </summary>
        private Label _uncategorizedLabel;
        /// <summary>
        /// Copies of the user's stored defaults. The list stays empty when no user is logged in or
        /// no settings exist. updateUserSettingsForProject writes it back, and
        /// copyDefaultLabelIfNeeded applies it to slides.
        /// </summary>
        public List<Label> listOfDefaultLabels;
        
        public static FilterManager instance(bool createIfNull) {
            return global::Singleton.instance<FilterManager>(createIfNull);
        }

        /// <summary>
        /// Stores the project and container, then loads the defaults stored for this project and
        /// user.
        /// </summary>
        public void init(Project proj, SlideContainer sc) {
            this.proj = proj;
            slideContainer = sc;
            setUncategorizedLabel();
            listOfDefaultLabels = new List<Label>();
            if (UserManager.Instance.loggedInUser != null) {
                UserSettings userSettings = UserSettingsManager.instance(true).getUserSettings(UserManager.Instance.loggedInUser.userId);
                if (userSettings != null) {
                    List<Label> defaultLabelsList = getListOfDefaultLabels(proj, userSettings, UserManager.Instance.loggedInUser.userId);
                    listOfDefaultLabels = new List<Label>();
                    // getListOfDefaultLabels returns null when nothing is stored, and the copy is
                    // skipped then.
                    if (!defaultLabelsList.isNullOrEmpty()) {
                       // The copy is made of new Label instances, so later edits to
                       // listOfDefaultLabels don't touch the stored settings objects.
                       FilteringExtensions.deepCopyLabels(listOfDefaultLabels, defaultLabelsList);
                    }
                }
            }
        }

        internal List<Pair<Label, bool>> getFilterLabelList() {
            return _filterLabels;
        }

        /// <summary>
        /// Looks up the entry under the key built from the project and user id. It returns null
        /// when there is no settings dictionary or no entry for that key.
        /// </summary>
        private List<Label> getListOfDefaultLabels(Project proj, UserSettings userSettings, string userId) {
            if (userSettings.projectSettings == null) {
                return null;
            }
            
            string projectSettingsKey = UserSettingsManager.getProjectSettingsKey(proj, userId);
            
            if (userSettings.projectSettings.ContainsKey(projectSettingsKey)) {
                ProjectSettingsForUser projectSettings = userSettings.projectSettings[projectSettingsKey];
                return projectSettings.defaultUsedForNewSlides;
            }
            return null;
        }

        /// <summary>
        /// Writes copies of listOfDefaultLabels into the user's settings for this project, creating
        /// an entry when none exists. The result is stored through setProjectSettingsForUser.
        /// </summary>
        public void updateUserSettingsForProject(Project proj, string userId) {
            UserSettingsManager userSettingsManager = UserSettingsManager.instance(true);
            UserSettings userSettings = userSettingsManager.getUserSettings(userId);
            // Ensures the dictionary exists before the manager reads or writes the project entry.
            if (userSettings != null && userSettings.projectSettings == null) {
                userSettings.projectSettings = new Dictionary<string, ProjectSettingsForUser>();
            }
            ProjectSettingsForUser projectSettings = userSettingsManager.getProjectSettingsForUser(userId, proj);
            if (projectSettings != null) {
                if (projectSettings.defaultUsedForNewSlides == null) {
                    projectSettings.defaultUsedForNewSlides = new List<Label>();
                }
                FilteringExtensions.deepCopyLabels(projectSettings.defaultUsedForNewSlides, listOfDefaultLabels);
            } else {
                projectSettings = new ProjectSettingsForUser {
                    projectId = proj.id
                };
                if (projectSettings.defaultUsedForNewSlides == null) {
                    projectSettings.defaultUsedForNewSlides = new List<Label>();
                }
                FilteringExtensions.deepCopyLabels(projectSettings.defaultUsedForNewSlides, listOfDefaultLabels);
            }
            
            userSettingsManager.setProjectSettingsForUser(userId, proj, projectSettings);
        }

        /// <summary>
        /// Returns a new list of the selected labels only, in pair order. It is empty rather than
        /// null when there are no pairs. Example: (A,true),(B,false),(Uncategorized,true) gives [A,
        /// Uncategorized].
        /// </summary>
        public List<Label> getFilterLabels() {
            List<Label> filters = new List<Label>();
            if (_filterLabels.isNullOrEmpty()) {
                return filters;
            }
            _filterLabels.ForEach(labelPair => {
                if (labelPair.second) {
                    filters.Add(labelPair.first);
                }
            });
            return filters;
        }

        /// <summary>
        /// Keeps the caller's list itself, not a copy, so later updateList changes show up in that
        /// list too.
        /// </summary>
        internal List<Pair<Label, bool>> setFilterLabels(List<Pair<Label, bool>> filterLabels) {
            _filterLabels = filterLabels;
            return _filterLabels;
        }

        /// <summary>
        /// Checks run in order. A container without labels hides nothing. With no label selected,
        /// every slide is hidden. Otherwise a slide is hidden unless it or a descendant uses a
        /// selected label, or it counts as uncategorized.
        /// </summary>
        public bool isSlideFilteredOut(Slide slide) {
           if (slideContainer.labels == null) {
                return false;
            }

           if (getFilterLabels().isNullOrEmpty()) {
               return true;
           }
           
           return !findUsedTagInSlide(slide);
        }

        /// <summary>
        /// A slide with no labels and no children matches only when Uncategorized is selected. A
        /// slide whose own used labels match, or that has no children, also passes if it counts as
        /// uncategorized. Otherwise its children are searched.
        /// </summary>
        private bool findUsedTagInSlide(Slide slide) {
            bool found = false;
            var tags = getFilterLabels();
            
            if (slide.labels == null && slide.slideNodesV2.isNullOrEmpty()) {
                if (tags.Contains(_uncategorizedLabel)) {
                    return true;
                }
                return false;
            }
            
            found |= slide.labels != null && slide.labels.used.containsAtLeastOneEqualItem(tags);

            if (found || slide.slideNodesV2.isNullOrEmpty()) {
                if (slide.isSlideUncategorized(tags, _uncategorizedLabel)) {
                    return true;
                }
                
                return found;
            }
            
            // Reached only when the slide's own labels didn't match and it has children, so a
            // descendant's label can keep the parent visible.
            found |= slide.findUsedTagInChildren(tags);

            return found;
        }

        internal void resetFilterLabelPairs() {
            _filterLabels = new List<Pair<Label, bool>>();
        }

        /// <summary>
        /// Merges selections by label name. An unknown name is appended with its flag, even when
        /// that flag is false. A known name that is selected is set true, and a known name that is
        /// deselected has its pair removed. Example: existing [(A,true)] with incoming
        /// (A,false),(B,true) gives [(B,true)].
        /// </summary>
        internal void updateList(IEnumerable<Pair<TagItem, bool>> selectedItems) {
            selectedItems.ForEach((selectedItem) => {
                if (_filterLabels.Where(label => label.first.name == selectedItem.first.tag.name).ToList().isNullOrEmpty()) {
                   _filterLabels.Add(new Pair<Label, bool>(selectedItem.first.tag, selectedItem.second));
               } else {
                   var index = _filterLabels.FindIndex(x => x.first.name == selectedItem.first.tag.name);
                   if (index >= 0) {
                       if (selectedItem.second) {
                           _filterLabels[index].setSecond(selectedItem.second);
                       } else {
                           _filterLabels.Remove(_filterLabels[index]);
                       }
                   }
               }
            });
        }
        
        internal Label getUncategorizedLabel() {
            return _uncategorizedLabel;
        }

        private void setUncategorizedLabel() {
            _uncategorizedLabel = new Label("Uncategorized");
        }

        /// <summary>
        /// Builds a new list with Uncategorized first, then a copy of each allowed label. A pair is
        /// selected when selectAll is set or the label is already selected. It returns null, not an
        /// empty list, when the container allows no labels. Example: allowed [A,B] with selectAll
        /// gives three pairs, all true.
        /// </summary>
        internal List<Pair<Label,bool>> createCategoryLabels(bool selectAll = false) {
            if (slideContainer.labels == null || slideContainer.labels.allowedToUse.isNullOrEmpty()) {
                return null;
            }
            List<Pair<Label, bool>> categoriesLabels = new List<Pair<Label, bool>>();
            var selectedLabels = getFilterLabels();
            categoriesLabels.Add(new Pair<Label, bool>(_uncategorizedLabel, selectAll || selectedLabels.Contains(_uncategorizedLabel)));
            slideContainer.labels.allowedToUse.ForEach(label => {
                Label newLabel = new Label(string.Empty);
                newLabel.deepCopyFrom(label);
                categoriesLabels.Add(new Pair<Label, bool>(newLabel, selectAll ? selectAll: selectedLabels.Contains(label)));
            });
            return categoriesLabels;
        }
    }
}
