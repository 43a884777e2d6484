/*
 * Walks a slide container looking for a nesting pattern in time-travel slides. For each floor plan
 * slide with loaded child slides, every child is treated as a time-travel parent whose own
 * children must not hold further children. The data model is not changed. A detected nesting
 * throws the exception built by Log.e, so the bool results only ever come back false.
 */
using System;
using System.Collections.Generic;
using UcHoloplayer.DataModel;

internal static class SearchForTimetravelNestedChildrenBug {

    /// <summary>
    /// ARMOB-1566 things will break otherwise
    /// </summary>
    [Obsolete("ARMOB-1615 fixed Jan.2017 - Will only do logging and not change the datamodel anymore")]
    internal static bool searchForTimetravelNestedChildrenBug(this SlideContainer slideContainer) {
        bool madeChanges = false;
        // A container without slides reports no changes.
        if (slideContainer.slides.isNullOrEmpty()) {
            return madeChanges;
        }
        foreach (Slide slide in slideContainer.slides) {
            madeChanges |= searchSheetForNestedChildrenBug(slide);
        }
        return madeChanges;
    }

    [Obsolete("ARMOB-1615 fixed Jan.2017 - Will only do logging and not change the datamodel")]
    internal static bool searchSheetForNestedChildrenBug(this Slide floorplanSlide) {
        bool madeChanges = false;
        if (floorplanSlide.isFloorplanSlide() && floorplanSlide.hasLoadedSlideNodes()) {
            foreach (Slide timeTravelParentSlide in floorplanSlide.slideNodesV2) {
                madeChanges |= searchTTParentForNestedChildrenBug(timeTravelParentSlide);
            }
        }
        return madeChanges;
    }


    [Obsolete("ARMOB-1615 fixed Jan.2017 - Will only do logging and not change the datamodel", true)]
    private static bool searchTTParentForNestedChildrenBug(Slide timeTravelParent) {
        // Parents whose children aren't loaded are skipped; on each child, reading slideNodesV2
        // may still try to load that child's nodes.
        if (!timeTravelParent.hasLoadedSlideNodes()) {
            return false;
        }
        bool foundNestedChildrenBug = false;
        HashSet<Slide> allLoadedChildren = new HashSet<Slide>();
        foreach (Slide ttSlide in timeTravelParent.slideNodesV2) {
            ttSlide.collectAllLoadedChildren(allLoadedChildren);
            foundNestedChildrenBug |= !ttSlide.slideNodesV2.isNullOrEmpty();
        }
        if (foundNestedChildrenBug) {
            throw Log.e("ARMOB-1615 searchForTimetravelNestedChildrenBug still executed for this project");
        }
        return foundNestedChildrenBug;
    }
}
