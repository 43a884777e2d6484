/*
 * Compares two slide containers by slide id and shows a summary screen. The screen gives counts of
 * slides found in both containers or in only one. It also has buttons that open lists of each
 * group's slides.
 */
using System.Collections.Generic;
using System.Linq;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.Events;

namespace UcHoloplayer.Controller {
    public static class VersionDiffCalculator {
        public static void calcDifferences(SlideContainer a,
            SlideContainer b,
            string titleA = null,
            string titleB = null) {
            
            // A title left out shows as "A" or "B" in the labels.
            titleA = titleA == null ? "A" : titleA;
            titleB = titleB == null ? "B" : titleB;
            
            Dictionary<long, Slide> sA = collectAllSlidesInDict(a);
            Dictionary<long, Slide> sB = collectAllSlidesInDict(b);

            // Slides are matched by sId only, so a slide changed between versions but kept under
            // its id counts as in both. Entries in both come from container a.
            IEnumerable<KeyValuePair<long, Slide>> slidesInBoth = sA.Filter(s => sB.ContainsKey(s.Key));
            IEnumerable< KeyValuePair<long, Slide>> slidesOnlyInA = sA.Filter(s => !sB.ContainsKey(s.Key));
            IEnumerable< KeyValuePair<long, Slide>> slidesOnlyInB = sB.Filter(s => !sA.ContainsKey(s.Key));
            
            // Counts distinct ids across both containers. Example: ids {1,2,3} and {2,3,4} give
            // both 2, only A 1, only B 1, total 4.
            int totalSlideCount = slidesInBoth.Count()+slidesOnlyInA.Count()+slidesOnlyInB.Count();
            
            SimpleUiScreen.getOrAddScreen("MainScreen").show(new UiModifier((ui, f, target) => {
                GameObject container = f.newDefaultVerticalContainer(target, -1, 0);
                container.aEx_addChild(f.newActionbar(ui, "Version Diff Summary"), false);
                container.aEx_addChild(f.newText($"slidesInBoth = {slidesInBoth.Count()} / {totalSlideCount}"), false);
                container.aEx_addChild(f.newText($"slidesOnlyIn: {titleA} = {slidesOnlyInA.Count()} / {totalSlideCount}"), false);
                container.aEx_addChild(f.newText($"slidesOnlyIn: {titleB} = {slidesOnlyInB.Count()} / {totalSlideCount}"), false);
                container.aEx_addChild(f.newSeperatorLine());
                
                container.aEx_addChild(newButtonToShowListDetails("Slides only in "+titleA, slidesOnlyInA, ui, f), false);
                container.aEx_addChild(newButtonToShowListDetails("Slides only in "+titleB, slidesOnlyInB, ui, f), false);
                container.aEx_addChild(newButtonToShowListDetails("Slides in both", slidesInBoth, ui, f), false);
            }));
        }

        /// <summary>
        /// The button opens a new screen that lists each slide by its string form under the given
        /// title.
        /// </summary>
        private static GameObject newButtonToShowListDetails(string title, IEnumerable<KeyValuePair<long, Slide>> slides, SimpleUiScreen ui, SimpleUiFactory f) {
            return f.newButton(title, a => { ui.show(new UiModifier((ui2, f2, target2) => {
                    GameObject container = f.newDefaultVerticalContainer(target2, -1, 0);
                    container.aEx_addChild(f2.newActionbar(ui, title), false);
                    foreach (KeyValuePair<long,Slide> s in slides) {
                        container.aEx_addChild(f2.newText(string.Empty+s.Value));
                    }
                }));
            });
        }
        

        /// <summary>
        /// Keys every Slide the walker visits by sId. Dictionary.Add throws an ArgumentException if
        /// two slides in one container share an sId.
        /// </summary>
        private static Dictionary<long, Slide> collectAllSlidesInDict(SlideContainer a) {
            Dictionary<long, Slide> allSlides = new Dictionary<long, Slide>();
            VisitorSlideContainerWalker.visit(a, elem => {
                if (elem is Slide) {
                    allSlides.Add(((Slide)elem).sId, (Slide)elem);
                }
                return true;
            }, true);
            return allSlides;
        }
    }
}
