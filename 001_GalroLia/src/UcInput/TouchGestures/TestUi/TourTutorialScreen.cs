/*
 * Walks the tester through a short tutorial before each gesture trial, then hands control back
 * through a callback. createUi either shows two introduction pages first or goes straight to the
 * page for one gesture. Each page moves to the next by calling ui.show with a named builder
 * method. The last page shows a progress number, a description and image for the current gesture
 * from the model controller, and a Start button.
 */
using UcSimpleUi;
using UnityEngine;

namespace UcInput.TouchGestures.TestUi {
    using SimpleUi = RenraVo.SimpleUi;
    public class TourTutorialScreen : UiScreen {

        /// <summary>
        /// Height of every tutorial image. It is passed to newImage by both the first page and
        /// addTextAndImg.
        /// </summary>
        private const float imgHeight = 400;

        /// <summary>
        /// Called by the Start button on the last page. The object that created the screen decides
        /// what happens once the tutorial is done.
        /// </summary>
        private System.Action onUserFinishedTutorial;

        public TourTutorialScreen(System.Action onUserFinishedTutorial) {
            this.onUserFinishedTutorial = onUserFinishedTutorial;
        }

        public void createUi(SimpleUi.SimpleUiScreen ui, SimpleUi.SimpleUiFactory f, GameObject target) {
            var mc = ModelController.instance(true);
            // Compares the count of remaining gestures with the constant for the XYZ drag. When
            // they match, the two introduction pages come first. Otherwise the else branch jumps
            // straight to the per-gesture page.
            if (mc.getCountOfRemainingGestures() == ModelController.gestureNumber_OneFingerDragOnXYZ) {
                var vert = f.newDefaultVerticalContainer(target);
                vert.aEx_addChild(f.newText("Du kannst das Objekt immer nach rechts, links, oben und unten ziehen, um es in diese Richtungen zu bewegen."));
                vert.aEx_addChild(f.newImage(TestGesturesIcons.ersterScreen, 1f, null, imgHeight));

                vert.aEx_addChild(f.newButton("Weiter", a => {
                    // Each Weiter button calls ui.show with the builder for the next page, so the
                    // pages always run first, second, third.
                    ui.show("SecondPardOfTutorial", showSecondPardOfTutorial);
                }));
            } else {
                showThirdPartOfTutorialUi(ui, f, target);
            }
        }

        private void showSecondPardOfTutorial(SimpleUi.SimpleUiScreen ui, SimpleUi.SimpleUiFactory f, GameObject target) {
            var vert = f.newDefaultVerticalContainer(target);
            vert.aEx_addChild(f.newText("Für die Bewegung nach vorne und hinten kommen nun nacheinander 6 verschiedene Möglichkeiten."));
            vert.aEx_addChild(f.newButton("Weiter", a => {
                ui.show("ThirdPartOfTutorialUi", showThirdPartOfTutorialUi);
            }));
        }

        private void showThirdPartOfTutorialUi(SimpleUi.SimpleUiScreen ui, SimpleUi.SimpleUiFactory f, GameObject target) {
            var mc = ModelController.instance(true);

            var vert = f.newDefaultVerticalContainer(target);
            // The caption is 6 minus the remaining count. With 4 gestures remaining it reads 2. It
            // is drawn at twice the default caption font size.
            vert.aEx_addChild(f.newTextCaption(""+(6 - mc.getCountOfRemainingGestures()), f.defaultCaptionFontSize * 2));
            // The text and image depend only on the controller's current gesture. A gesture with
            // no case here logs an error, and the page then shows only the caption and the Start
            // button.
            switch (mc.currentGesture) {
                case ModelController.gestureNumber_TwoFingerDragOnZ:
                    addTextAndImg(f, vert, "Bewege das Objekt nach vorne und hinten, indem du zwei Finger anstatt einem benutzt.", TestGesturesIcons.zweiFinger);
                    break;
                case ModelController.gestureNumber_MoveOnZViaPinch:
                    addTextAndImg(f, vert, "Bewege das Objekt nach vorne und hinten, indem du zwei Finger zueinander hin oder voneinander weg bewegst.", TestGesturesIcons.Pinch);
                    break;
                case ModelController.gestureNumber_LongPressOnFingerSwitcher:
                    addTextAndImg(f, vert, "Bewege das Objekt nach vorne und hinten, indem du es kurz gedrückt hältst und dann verschiebst.", TestGesturesIcons.LongPressDrag);
                    break;
                case ModelController.gestureNumber_OneFingerDragOnZ:
                    addTextAndImg(f, vert, "Bewege das Objekt nach vorne und hinten, indem du es mit einem Finger verschiebst und währenddessen einen zweiten Finger gedrückt hältst.", TestGesturesIcons.DragUndEckeHalten);
                    break;
                case ModelController.gestureNumber_OneFingerDragOnXYZ:
                    addTextAndImg(f, vert, "Die Bewegung in alle Richtungen funktioniert durch einfaches Verschieben und unten gibt es drei Buttons, mit denen du die Ache auswählst, auf der du das Objekt verschieben möchtest.", TestGesturesIcons.DragMitButtons);
                    break;
                case ModelController.gestureNumber_DirectionalOneFingerDragOnZ:
                    addTextAndImg(f, vert, "Bewege das Objekt nach vorne und hinten, indem du deinen Finger in eine diagonale Richtung bewegst.", TestGesturesIcons.diagonalerDrag);
                    break;
                default:
                    Debug.LogError("c.currentMode=" + mc.currentGesture);
                    break;
            }
            vert.aEx_addChild(f.newButton("Start", a => {
                onUserFinishedTutorial();
            }));
        }

        /// <summary>
        /// Static helper that adds a text and then an image, both at the shared image height, so
        /// each gesture page has the same layout.
        /// </summary>
        private static void addTextAndImg(SimpleUi.SimpleUiFactory f, GameObject parentGo, string text, string imgPath) {
            parentGo.aEx_addChild(f.newText(text));
            parentGo.aEx_addChild(f.newImage(imgPath, 1f, null, imgHeight));
        }
    }

}
