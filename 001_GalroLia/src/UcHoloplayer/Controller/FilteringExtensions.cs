/*
 * Provides extension methods for slide labels. They search a slide tree for selected tags, test
 * the uncategorized case, and replace label lists with fresh copies. They also apply
 * FilterManager's defaults to a new slide, and apply list selections to a slide's used labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace UcHoloplayer.Controller {
    public static class FilteringExtensions {
        
        /// <summary>
        /// Searches depth-first through slideNodesV2 and returns at the first child whose used
        /// labels share an item with tags, or whose subtree does. A slide without children can
        /// match only through the uncategorized test.
        /// </summary>
        public static bool findUsedTagInChildren(this Slide slide, List<Label> tags) {
            bool found = false;
            if (slide == null) {
                return found;
            }
            
            if (slide.slideNodesV2.isNullOrEmpty()) {
                // A new Label is built here rather than FilterManager's instance, so a match
                // depends on how Label compares in Contains.
                Label uncategorizedLabel = new Label("Uncategorized");
                if (slide.isSlideUncategorized(tags, uncategorizedLabel)) {
                    return true;
                }
                
                return found;
            }
            
            for (int i = 0; i < slide.slideNodesV2.Count; i++) {
                Slide childSlide = slide.slideNodesV2[i];
                // A child without labels is not tested itself, but its own children still are.
                if (childSlide.labels != null) {
                    found |= childSlide.labels.used.containsAtLeastOneEqualItem(tags);
                    if (found)  {
                        return found;
                    }
                }
                
                found |= findUsedTagInChildren(childSlide, tags);
                if (found) {
                    return found;
                }
            }

            return found;
        }

        /// <summary>
        /// True only when Uncategorized is among tags and the slide has no labels object or an
        /// empty used list.
        /// </summary>
        public static bool isSlideUncategorized(this Slide slide, List<Label> tags, Label _uncategorizedLabel) {
            return tags.Contains(_uncategorizedLabel) && (slide.labels == null || slide.labels.used.isNullOrEmpty()); 
        }

        /// <summary>
        /// Marked obsolete as an error, so any call to it fails to compile. Its body copies allowed
        /// labels from the nearest ancestor slide that has some, falling back to slide.parent's
        /// labels.
        /// </summary>
        [Obsolete("allowed to use only for slide container", true)]
        public static void copyAllowedToUseLabelsFromParent(this Slide slide) {
            if (slide.parent.labels == null || slide.labels == null) {
                return;
            }
            
            var parent = slide.getParentSlide();

            if (slide.labels.allowedToUse == null) {
                slide.labels.allowedToUse = new List<Label>();
            }

            if (parent == null) {
                deepCopyLabels(slide.labels.allowedToUse, slide.parent.labels.allowedToUse);

            } else if (slide.copyAllowedToUseLabelsFromParent(parent) == false) {
                deepCopyLabels(slide.labels.allowedToUse, slide.parent.labels.allowedToUse);

            } else {
                deepCopyLabels(slide.labels.allowedToUse, parent.labels.allowedToUse);
            }
        }

        /// <summary>
        /// Climbs getParentSlide until an ancestor has non-empty allowedToUse, copies those labels
        /// and returns true. It returns false when the chain reaches null.
        /// </summary>
        private static bool copyAllowedToUseLabelsFromParent(this Slide slide, Slide parent) {
            bool copied = false;
            
            if (parent == null) {
                return copied;
            }

            if (parent.labels != null && !parent.labels.allowedToUse.isNullOrEmpty()) {
                deepCopyLabels(slide.labels.allowedToUse, parent.labels.allowedToUse);
                copied = true;
            } else {
                return slide.copyAllowedToUseLabelsFromParent(parent.getParentSlide());
            }

            return copied;
        }

        /// <summary>
        /// Clears the target first, so it ends up holding only new copies of the source. A null or
        /// empty source leaves the target empty. Example: target [X] with source [A,B] becomes [A',
        /// B'].
        /// </summary>
        public static void deepCopyLabels(this List<Label> targetLabels, List<Label> srcLabels) {
            targetLabels.Clear();
            if (srcLabels.isNullOrEmpty()) {
                return;
            }
            srcLabels.ForEach(label => {
                Label newLabel = new Label(string.Empty);
                newLabel.deepCopyFrom(label);
                targetLabels.Add(newLabel);
            });
        }
        
        /// <summary>
        /// Uses instance(false), so no manager is created here. Only when the container has an
        /// allowed list and defaults exist are the slide's used labels replaced with copies of the
        /// defaults.
        /// </summary>
        public static void copyDefaultLabelIfNeeded(this SlideContainer slideContainer, Slide currentSlide) {
            if (slideContainer.labels != null 
                && slideContainer.labels.allowedToUse != null
                && FilterManager.instance(false) != null
                && !FilterManager.instance(false).listOfDefaultLabels.isNullOrEmpty()) {
                
                initializeLabelFields(currentSlide);
                deepCopyLabels(currentSlide.labels.used, FilterManager.instance(false).listOfDefaultLabels);
            }
        }

        /// <summary>
        /// Creates the labels object and used list when missing, so callers can write into them.
        /// For "ar" slides it drops allowedToUse.
        /// </summary>
        internal static void initializeLabelFields(this Slide currentSlide) {
            if (currentSlide.labels == null) {
                currentSlide.labels = new Labels();
            }

            if (currentSlide.labels.used == null) {
                currentSlide.labels.used = new List<Label>();
            }

            if (currentSlide.slideType.Equals("ar")) {
                currentSlide.labels.allowedToUse = null;
            }
        }

        /// <summary>
        /// Adds each selected tag that isn't already present, and removes deselected tags by name.
        /// It requires labels.used to exist, for example after initializeLabelFields. Example: used
        /// [A] with (A,false),(B,true) becomes [B].
        /// </summary>
        internal static void onItemsSelectedEventListener(this Slide currentSlide, IEnumerable<Pair<TagItem, bool>> selectedItems) {
            foreach (var tagItem in selectedItems) {
                if (!currentSlide.labels.used.Contains(tagItem.first.tag) && tagItem.second) {
                    currentSlide.labels.used.Add(tagItem.first.tag);
                } else if (!tagItem.second) {
                    var index = currentSlide.labels.used.FindIndex(x => x.name == tagItem.first.tag.name);
                    if (index >= 0) {
                        currentSlide.labels.used.Remove(currentSlide.labels.used[index]);
                    }
                }
            }
        }
    }
}
