/*
 * Builds Unity uGUI elements in code: panels, buttons, text, images, dropdowns, input fields,
 * checkboxes, lists, dialogs, canvases and world-space icons, and returns the root GameObject of
 * each so callers can nest them. All builders read shared state on this component: the palette in
 * usedColors, defaultFont, and the default sizes and counts declared below. initFactory must have
 * filled that state before any builder runs; OnEnable calls it. Higher-level builders are made
 * from a few primitives: newHorizontalPanel and newVerticalPanel for layout, applyLayoutElem for
 * relative widths, setupAsText and setupAsImage for content, setOnClick for clicks and addShadows
 * for depth. Steps that depend on finished layout are deferred to the next update through
 * MonoCommandFactory.execOnNextUpdate, and editable elements attach an OnSaveListener whose
 * delegate calls the caller's callback when the screen saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MaterialUI;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Controls.Tooltips;
using RenraVo.SimpleUi.EventSystems;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Animations;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.UI.Tooltips;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VJUI;

namespace RenraVo.SimpleUi {
    /// <summary>
    /// ExecuteInEditMode makes OnEnable, and so initFactory, run in the editor as well as in play
    /// mode; loadUsedColorsFromSavedCollectionFile checks which of the two it is in.
    /// DisallowMultipleComponent keeps a single factory per GameObject.
    /// </summary>
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    [AllowMultipleInstances]
    public class SimpleUiFactory : MonoBehaviour {
        public const float GOLDEN_ANGLE_IN_DEGREE = 137.5f;

        /// <summary>
        /// The two golden-cut parts add up to 1. Used as the relative widths of two siblings in one
        /// horizontal panel, as newKeyValuePair and newCancelOkButtons do, they split the free
        /// width about 38 to 62.
        /// </summary>
        public const float GOLDEN_CUT_SHORT_PART = 0.382f;

        public const float GOLDEN_CUT_LONG_PART = 0.618f;

        /// <summary>
        /// Lower bound for best-fit text resizing in setupAsText; the upper bound is the requested
        /// font size.
        /// </summary>
        public const int MIN_TEXT_SIZE = 12;

        private static readonly bool DEBUG_OUTPUT = false;

        /// <summary>
        /// Static, so one value is shared by every factory and every canvas. setCanvasScale reads
        /// it when it initialises a canvas scaler, and rescaleUI both uses the old value and
        /// replaces it.
        /// </summary>
        public static float uiScaleFactor = 1f;

        [Header("Material Colors")] private const string DEFAULT_COLORS_DARK = "ZenteRioColorsDark";
        /// <summary>
        /// Asset name of the palette that loadDefaultUsedColorsIfNeeded loads when no palette is
        /// assigned, and the default argument of loadUsedColorsFromSavedCollectionFile.
        /// </summary>
        private const string DEFAULT_COLORS_LIGHT = "ZenteRioColorsLight";

        /// <summary>
        /// Palette read by many builders for backgrounds, text, accents and shadows. It has to be
        /// set, by initFactory or in the inspector, before those builders run; otherwise their
        /// first color lookup dereferences null.
        /// </summary>
        public UiColorCollection usedColors;

        /// <summary>
        /// Assigned to every Text configured by setupAsText; initFactory fills it with the bundled
        /// regular font when it is left empty.
        /// </summary>
        [Header("Other")] public Font defaultFont;

        /// <summary>
        /// Body text size. setupAsText uses it whenever it receives a negative size.
        /// </summary>
        [Header("Font Sizes")]
        public int defaultFontSize = 11;

        /// <summary>
        /// Caption size used by newTextCaption when no size is given and by the captions of
        /// collapse panels.
        /// </summary>
        public int defaultCaptionFontSize = 16; //"Headline"

        /// <summary>
        /// Size of the caption text laid over an image by the captioned newImage overload.
        /// </summary>
        public int defaultSubcaptionFontSize = 14; //"Subhead"

        /// <summary>
        /// defaultPadding is the padding of default horizontal panels, layout pairs, tooltip
        /// containers and image captions. Like defaultSpacing it is 8 by default.
        /// </summary>
        [Header("Paddings & Margings")]
        public int defaultPadding = 8;

        /// <summary>
        /// Spacing between children of default horizontal panels and between grid cells.
        /// </summary>
        public int defaultSpacing = 8;
        /// <summary>
        /// Fallback spacing for newVerticalPanel and for list items in createListUi whenever a
        /// negative spacing is passed.
        /// </summary>
        public float verticalPanelSpacing = 8;
        /// <summary>
        /// Preferred height of buttons, dropdown entries and input fields. setupAsImage and
        /// setupAsRAWImage also fall back to it when a rect has not been laid out yet.
        /// </summary>
        public float defaultElementHeight = 32;

        /// <summary>
        /// Resource path of the sliced sprite that setBackground loads for buttons and outlined
        /// input rows. setBackground returns null when this can't be loaded, and the button
        /// builders use that result right away, so it must name an existing sprite.
        /// </summary>
        public string defaultButtonBg = "RenraVo/MaterialUi/Images/square_100%";

        /// <summary>
        /// Flexible-width weight given to icons; the text next to an icon gets 1 minus this value.
        /// With the default that is 0.12 for the icon and 0.88 for the text, as in newTextWithImage
        /// and newActionbar.
        /// </summary>
        public float defaultRelativeIconWidth = 0.12f;

        /// <summary>
        /// Number of Shadow components stacked by addShadows on large surfaces: dialog content,
        /// cards, dropdown lists and action bars.
        /// </summary>
        public int shadowCount = 3;
        /// <summary>
        /// Number of stacked shadows for single elements such as buttons, icons, image icons and
        /// shadowed separator lines.
        /// </summary>
        public int elemShadowCount = 3;

        /// <summary>
        /// Copied into scrollSensitivity of every scroll rect this factory creates, including the
        /// dropdown list.
        /// </summary>
        public float scrollWheelSpeed = 30;

        /// <summary>
        /// Width in pixels of the vertical scrollbar that addScrollbar adds on desktop platforms.
        /// </summary>
        public int defaultDesktopScrollbarWidth = 4;

        /// <summary>
        /// Width in pixels of the vertical scrollbar on all other platforms; both widths default to
        /// 4.
        /// </summary>
        public int defaultMobileScrollbarWidth = 4;

        //--------------------------------------------------
        //-------------- initialisation stuff --------------
        //--------------------------------------------------

        public void OnEnable() {
            // Runs on every enable, in edit mode too. The font and palette steps only fill fields
            // that are still empty, so values assigned in the inspector survive repeated enables.
            initFactory();
        }

        /// <summary>
        /// Prepares the shared state the builders depend on: a font, a palette and an event system.
        /// A factory that was created in code and hasn't been enabled yet must call this before
        /// building UI.
        /// </summary>
        public void initFactory() {
            if (defaultFont == null) {
                defaultFont = loadOpenSans();
            }

            loadDefaultUsedColorsIfNeeded();

            InputHelper.getOrAddEventSystem(); //init event system -> allows for pushing physical back button via Input.GetKeyDown(KeyCode.Escape) to navigate back
        }

        /// <summary>
        /// Only an unassigned palette is replaced, so a palette set in the inspector or loaded
        /// earlier always wins.
        /// </summary>
        private void loadDefaultUsedColorsIfNeeded() {
            if (usedColors == null) {
                loadUsedColorsFromSavedCollectionFile(DEFAULT_COLORS_LIGHT);
            }
        }

        public void loadUsedColorsFromSavedCollectionFile(string colorCollectionName = DEFAULT_COLORS_LIGHT) {
            // At runtime the palette asset is cloned with Instantiate, so color changes made while
            // playing only touch the clone and never the saved asset. In edit mode the asset
            // itself is assigned, so editor changes go to the asset.
            bool createCopyInsteadOfUsingReference = !SystemHelper.isExecutingScriptInEditMode();
            var sourcePalette = IO.loadAsset<UiColorCollection>(colorCollectionName);
            if (createCopyInsteadOfUsingReference) {
                usedColors = Instantiate(sourcePalette);
            }
            else {
                this.usedColors = sourcePalette;
            }
        }

        /// <summary>
        /// Instantiates the named prefab as a child of parent and returns the link map that
        /// createUiInjectionLinkMap builds from the new instance.
        /// </summary>
        public UiInjectionLinkMap loadUiFromPrefab(GameObject parent, string prefabNameToLoad) {
            var uiPrefabToLoad = IO.loadPrefab(prefabNameToLoad);
            GameObject newUi = parent.aEx_addChild(uiPrefabToLoad);
            return newUi.createUiInjectionLinkMap();
        }

        //--------------------------------------------------
        //----------------- styling ------------------------
        //--------------------------------------------------

        private static Font loadOpenSans() {
            // Used only by initFactory, as the fallback when defaultFont is left empty.
            return IO.loadAsset<Font>("RenraVo/SimpleUi/Fonts/OpenSans-Regular");
        }

        private static Font loadFontArial() {
            return Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
        }

        //--------------------------------------------------
        //--------- predefined complex ui elements ---------
        //--------------------------------------------------

        public GameObject newPlaceholder(float relativeWidth = 1) {
            // Uses defaultElementHeight, so a placeholder is as tall as a default button and fills
            // a gap in a row of buttons.
            return newPlaceholder(relativeWidth, defaultElementHeight);
        }

        /// <summary>
        /// An empty GameObject that only reserves space in a layout group: relativeWidth of the
        /// free width and height as its preferred height.
        /// </summary>
        public GameObject newPlaceholder(float relativeWidth, float height) {
            GameObject target = new GameObject("Placeholder");
            applyLayoutElem(target, relativeWidth, height);
            return target;
        }

        public GameObject newRadialPanel(float relativeWidth, float height) {
            GameObject target = new GameObject("RadialPanel");
            applyLayoutElem(target, relativeWidth, height);
            // Pivot at the center and anchors from (0,0) to (1,1), so the panel stretches over its
            // whole parent; its children are arranged by the RadialLayoutGroup.
            target.aEx_GetOrAddComponent<RectTransform>().aEx_init(0.5f, 0.5f, 0, 0, 1, 1);
            target.aEx_GetOrAddComponent<RadialLayoutGroup>();

            return target;
        }

        /// <summary>
        /// The string overload only wraps the path in a FileX and forwards.
        /// </summary>
        public GameObject createIconIn3dSpace(string imagePath, UnityAction<GameObject> onClick, float worldSize = 1) {
            return createIconIn3dSpace(new FileX(imagePath), onClick, worldSize);
        }

        /// <summary>
        /// Builds a canvas holding one bordered image and moves it into world space. The order
        /// matters: the icon is added to the canvas before placeScreenInWorldSpace runs, because
        /// that method measures the canvas content through calcBestSizeFor to choose the world
        /// size.
        /// </summary>
        public GameObject createIconIn3dSpace(FileX imagePath, UnityAction<GameObject> onClick, float worldSize = 1) {
            GameObject canvas = new GameObject("Canvas");
            setupAsCanvas(canvas); //this makes sure that the target always covers the whole screen

            // setupAsCanvas has just switched interaction off; it is switched on again only when
            // an onClick handler exists.
            canvas.aEx_allowUiInteraction(onClick != null);
            
            //create image
            var iconContainer = newImageWithBorder(imagePath, 1, onClick);
            HorizontalLayoutGroup horiLayout = iconContainer.GetComponent<HorizontalLayoutGroup>();
            // iconContainer is the outer border object. Stretching it makes it fill the canvas,
            // and the two force-expand flags let the inner border take all of that space.
            initTransformStretchStretch(iconContainer);
            setDefaultLayoutGroupParams(horiLayout);
            horiLayout.childForceExpandHeight = true; //make sure we get maxExtend and can center the ussual small size of the pivot
            horiLayout.childForceExpandWidth = true;
            
            //attach image to canvas
            canvas.aEx_addChild(iconContainer);
            // worldSize is the width in world units: placeScreenInWorldSpace scales the canvas so
            // that its pixel width maps to this value.
            placeScreenInWorldSpace(canvas, worldSize); //put canvas into 3d space

            return canvas;
        }

        /// <summary>
        /// Uses the default border style defined in the private overload below: a circular sprite
        /// as the border shape, a fixed dark color and an 8-pixel ring.
        /// </summary>
        public GameObject newImageWithBorder(FileX imagePath, float relativeWidth, UnityAction<GameObject> onClick) {
            return newImageWithBorder(imagePath, relativeWidth, defaultElementHeight, onClick);
        }

        private GameObject newImageWithBorder(FileX imagePath, float relativeWidth, float maxHeight, UnityAction<GameObject> onClick) {
            var sprite = IO.loadAsset<Sprite>("RenraVo/MaterialUi/Images/Circle/56px/circle_56px_400%");
            var color = new Color(0.14722222f, 0.15833333f, 0.17777778f, 1);
            var borderSize = 8;

            return newImageWithBorder(imagePath, relativeWidth, maxHeight, sprite, color, borderSize, onClick);
        }

        /// <summary>
        /// Builds three nested objects. The outer one carries an Image with borderSprite tinted
        /// borderColor, which is the visible ring. The inner one is a Mask using the same sprite
        /// shape, and the image itself sits inside it. borderSize is the outer horizontal layout's
        /// padding on every side, so the ring is borderSize pixels wide; the inner mask clips the
        /// image to the sprite's outline.
        /// </summary>
        private GameObject newImageWithBorder(FileX imagePath, float relativeWidth, float maxHeight, Sprite borderSprite, Color borderColor, int borderSize, UnityAction<GameObject> onClick) {
            GameObject image = newImage(imagePath, relativeWidth, onClick);

            // The image gets its own Mask, so children it receives later are clipped to it as
            // well.
            Mask imageMask = image.aEx_GetOrAddComponent<Mask>();
            imageMask.enabled = true;

            GameObject outerBorder = new GameObject("OuterBorder" + image.name);
            initAsHorizontalLayoutGroup(outerBorder, borderSize, 0);
            var outerBorderLayElement = applyLayoutElem(outerBorder, relativeWidth, maxHeight);
            // flexibleHeight 0 keeps the border at its preferred height maxHeight instead of
            // letting it take spare vertical space in a layout.
            outerBorderLayElement.flexibleHeight = 0; //not flexible height
            Image outerBorderImage = outerBorder.aEx_GetOrAddComponent<Image>();
            outerBorderImage.color = borderColor;
            outerBorderImage.sprite = borderSprite;
            outerBorderImage.preserveAspect = true;

            GameObject innerBorder = new GameObject("InnerBorder" + image.name);
            Mask innerBorderMask = innerBorder.aEx_GetOrAddComponent<Mask>();
            // showMaskGraphic keeps the inner sprite drawn behind the image, in the Image default
            // color white, while it also acts as the clipping shape.
            innerBorderMask.showMaskGraphic = true;
            Image innerBorderImage = innerBorder.aEx_GetOrAddComponent<Image>();
            innerBorderImage.sprite = borderSprite;
            innerBorderImage.type = Image.Type.Simple;
            innerBorderImage.preserveAspect = true;

            innerBorder.aEx_addChild(image);
            outerBorder.aEx_addChild(innerBorder);

            return outerBorder;
        }

        /// <summary>
        /// Watch the argument order in the delegation: Color.white goes to colorNotGivenStar and
        /// Color.gray to colorGivenStar.
        /// </summary>
        public GameObject newRatingBar(int currentRating, int maxRating, bool editable, Func<int, bool> onSave) {
            return newRatingBar(currentRating, maxRating, editable, "RenraVo/SimpleUi/Icons/white/toolbar/25182", "RenraVo/SimpleUi/Icons/white/toolbar/25182_full", Color.white, Color.gray, onSave);
        }

        public GameObject newRatingBar(int currentRating, int maxRating, bool editable, string iconNotGivenStar, string iconGivenStar, Func<int, bool> onSave) {
            return newRatingBar(currentRating, maxRating, editable, iconNotGivenStar, iconGivenStar, Color.white, Color.gray, onSave);
        }

        /// <summary>
        /// The bar is a horizontal panel of icons. The OnSaveListener placed on that panel reports
        /// the selected rating through onSave when the screen saves.
        /// </summary>
        public GameObject newRatingBar(int currentRating, int maxRating, bool editable, string iconNotGivenStar, string iconGivenStar, Color colorNotGivenStar, Color colorGivenStar, Func<int, bool> onSave) {
            GameObject h = newHorizontalPanel();
            generateBarForCurrentRating(h, currentRating, maxRating, editable, iconNotGivenStar, iconGivenStar, colorNotGivenStar, colorGivenStar, onSave);

            return h;
        }

        /// <summary>
        /// Rebuilds the bar from scratch. All icons are destroyed, then one filled icon is added
        /// for each rating from 1 to currentRating and one empty icon for each rating up to
        /// maxRating. Example: currentRating 3 and maxRating 5 give three filled and two empty
        /// icons, whose handlers carry the ratings 1 to 5. A currentRating above maxRating creates
        /// currentRating filled icons and no empty ones; 0 or less creates only empty ones.
        /// </summary>
        private void generateBarForCurrentRating(GameObject h, int currentRating, int maxRating, bool editable, string iconNotGivenStar, string iconGivenStar, Color colorNotGivenStar, Color colorGivenStar, Func<int, bool> onSave) {
            h.aEx_destroyAllChildren();
            int i = 1;
            for (; i <= currentRating; i++) {
                GameObject icon = h.aEx_addChild(newIcon(iconGivenStar));
                icon.GetComponent<Image>().color = colorGivenStar;
                // i is handed by value to newRatingBarOnClickListener, so each handler keeps its
                // own rating. A lambda capturing i directly would see the final loop value,
                // because i is declared outside the loop.
                setOnClick(icon, newRatingBarOnClickListener(h, i, maxRating, editable, iconNotGivenStar, iconGivenStar, colorNotGivenStar, colorGivenStar, onSave));
            }

            for (int j = currentRating + 1; j <= maxRating; j++) {
                GameObject icon = h.aEx_addChild(newIcon(iconNotGivenStar));
                icon.GetComponent<Image>().color = colorNotGivenStar;
                setOnClick(icon, newRatingBarOnClickListener(h, j, maxRating, editable, iconNotGivenStar, iconGivenStar, colorNotGivenStar, colorGivenStar, onSave));
            }

            // Each rebuild replaces this delegate, so a later save reports the rating of the most
            // recent rebuild. The result of onSave becomes the result of the save.
            var onSaveListener = h.aEx_GetOrAddComponent<OnSaveListener>();
            onSaveListener.onSave = () => onSave(currentRating);
        }

        /// <summary>
        /// Click handler for the icon that stands for newSelectedRating. When editable is true it
        /// rebuilds the whole bar around that rating, destroying the clicked icon and its handler.
        /// When editable is false clicks do nothing.
        /// </summary>
        private UnityAction<GameObject> newRatingBarOnClickListener(GameObject h, int newSelectedRating, int maxRating, bool editable, string iconNotGivenStar, string iconGivenStar, Color colorNotGivenStar, Color colorGivenStar, Func<int, bool> onSave) {
            return delegate {
                if (editable) {
                    generateBarForCurrentRating(h, newSelectedRating, maxRating, editable, iconNotGivenStar, iconGivenStar, colorNotGivenStar, colorGivenStar, onSave);
                }
            };
        }

        /// <summary>
        /// Configures a RawImage for a texture and gives the object a layout element whose
        /// preferred height is fixed and not flexible. A negative maxHeight derives the height from
        /// the current rect, as described below.
        /// </summary>
        public RawImage setupAsRAWImage(GameObject image, Texture texture, float relativeWidth, float maxHeight = -1) {
            float width = 1;
            float height = 1;
            RawImage rawImage = image.aEx_GetOrAddComponent<RawImage>();
            if (texture != null) {
                width = texture.width;
                height = texture.height;
            }
            rawImage.texture = texture;
            rawImage.material.mainTexture = texture;

            float newMaxHeight = maxHeight;
            RectTransform tm = image.transform as RectTransform;
            // A webcam texture reports how far its picture is rotated, and the rect is turned the
            // opposite way about the z axis. Example: a videoRotationAngle of 90 gives a local z
            // rotation of -90 degrees.
            if (texture is WebCamTexture) {
                WebCamTexture wct = texture as WebCamTexture;
                tm.localRotation = Quaternion.Euler(Vector3.forward * -1f * wct.videoRotationAngle);
            }

            // A new RectTransform starts at 100 x 100, and that size is read as "not laid out
            // yet". Example: a fresh object gets defaultElementHeight, 32 by default, while an
            // object already sized 200 x 48 keeps 48.
            if (maxHeight < 0) { //if no manual height is given, we need to calculate one
                if (tm.GetHeight() == 100 && tm.GetWidth() == 100) { //if not even the default 100 x 100 size is set, the ui element is still in creation and can't deliver a good size ...
                    newMaxHeight = defaultElementHeight; //... so we use a fallback height
                } else { //otherwise take the size of the given transform
                    newMaxHeight = tm.GetHeight();
                }
            }

            // A centered pivot makes the webcam rotation above and later size changes happen
            // around the middle of the rect.
            tm.pivot = new Vector2(0.5f, 0.5f);

            // The relative width becomes the flexible width; flexibleHeight 0 keeps the height at
            // the computed preferred height.
            applyLayoutElem(image, relativeWidth, newMaxHeight).flexibleHeight = 0; //not flexible height

            return rawImage;
        }

        /// <summary>
        /// Configures an Image, sizes it through a layout element and, for a non-null sprite, fits
        /// its rect to the parent right away and once more on the next update. With a null sprite
        /// only the layout element is set and no fitting happens. preferredWidth is forwarded to
        /// applyLayoutElem, where the default 0 sets a preferred width of 0 and -1 leaves an
        /// existing one alone.
        /// </summary>
        public Image setupAsImage(GameObject image, Sprite sprite = null, float relativeWidth = 1, float maxHeight = -1, int preferredWidth = 0) {
            Image iImage = image.aEx_GetOrAddComponent<Image>();
            if (sprite != null) {
                // Simple type with preserveAspect shows the sprite without distortion; a null
                // sprite leaves type and aspect setting as they were.
                iImage.type = Image.Type.Simple; //use simple as default type
                iImage.preserveAspect = true;
            }
            iImage.sprite = sprite;


            float newMaxHeight = maxHeight;
            RectTransform tm = image.transform as RectTransform;
            // Same fallback as in setupAsRAWImage: a rect still at 100 x 100 counts as not laid
            // out and gets defaultElementHeight.
            if (maxHeight < 0) { //if no manual height is given, we need to calculate one
                if (tm.GetHeight() == 100 && tm.GetWidth() == 100) { //if not even the default 100 x 100 size is set, the ui element is still in creation and can't deliver a good size ...
                    newMaxHeight = defaultElementHeight; //... so we use a fallback height
                } else { //otherwise take the size of the given transform
                    newMaxHeight = tm.GetHeight();
                }
            }

            tm.pivot = new Vector2(0.5f, 0.5f);

            //newMaxHeight should always contains the correct new height ...
            var height = applyLayoutElem(image, relativeWidth, newMaxHeight, preferredWidth);
            height.flexibleHeight = 0; //not flexible height

            if (sprite != null) {
                // The original maxHeight is passed, not newMaxHeight, so with maxHeight -1 the
                // fitting is limited only by the parent's rect and not by the fallback height.
                resizeImgToFillParent(image, maxHeight);

                // When the image has no parent yet, as in the builders that call this before
                // adding the image anywhere, the first fit returns false. Only the deferred fit,
                // which runs after the caller has placed the image, can then size it, and it is
                // scheduled only in play mode.
                if (!SystemHelper.isExecutingScriptInEditMode()) {
                    //reevaluate fittingness because parent-size could have been changed after image creation ...
                    MonoCommandFactory.execOnNextUpdate(image, () => resizeImgToFillParent(image, maxHeight));
                }
            }

            return iImage;
        }

        /**
     * params: image object, max height in pixel
     */
        public static bool resizeImgToFillParent(GameObject imgGo, float maxHeight = -1, float marginFactor = 1.1f, bool rawImg = false) {
            // Sizes the rect of an Image or RawImage from its parent's rect and its texture's
            // aspect ratio. It returns false without changing anything when the object, its
            // parent, the graphic component or its texture is missing. marginFactor enlarges the
            // fit, 1.1 making it 10 percent larger, and a positive maxHeight caps the height at
            // the end. The parent's layout is rebuilt first so its rect holds current values.
            if (imgGo == null) {
                return false;
            }

            GameObject parentGo = imgGo.aEx_GetParent();
            if (parentGo == null) {
                return false;
            }

            RectTransform parentRt = parentGo.GetComponent<RectTransform>();
            forceCalculationOfSizeFor(parentRt);

            Rect diab = parentRt.rect;
            float availableWidth = diab.width;
            float availableHeight = diab.height;

            //calculate margin above and below image at current max size
            Texture texture;
            if (rawImg) {
                var rawImage = imgGo.GetComponent<RawImage>();
                if (rawImage == null || rawImage.texture == null) {
                    return false;
                }
                texture = rawImage.texture;
            } else {
                var sprite = imgGo.GetComponent<Image>();
                if (sprite == null || sprite.sprite == null) {
                    return false;
                }
                texture = sprite.sprite.texture;
            }

            // Ratio of the longer texture side to the shorter, so it is always 1 or more. A 400 x
            // 200 texture and a 200 x 400 texture both give 2, and the resulting rect is therefore
            // never taller than wide.
            float imgAsp = texture.width > texture.height ? (float)texture.width / (float)texture.height : (float)texture.height / (float)texture.width;

            // Example: parent 200 x 100, ratio 2, marginFactor 1.1 gives width min(200, 100 * 2) *
            // 1.1 = 220 and height 220 / 2 = 110. Neither correction below applies, because 110 is
            // not below 100 and 220 is not below 200.
            float newWidth = Mathf.Min(availableWidth, availableHeight * imgAsp) * marginFactor;
            float newHeight = newWidth / imgAsp;

            //resolve issues with rounding
            if (newHeight < availableHeight) {
                //newWidth is too wide so the height here is too big
                newHeight = availableHeight * marginFactor;
                // Example of this correction: parent 100 x 100 with ratio 2 first gives width
                // min(100, 200) * 1.1 = 110 and height 55. Since 55 is below 100, the height
                // becomes 100 * 1.1 = 110 and the width 110 * 2 = 220.
                newWidth = newHeight * imgAsp;
            }

            // Same correction for the width: if it is still narrower than the parent, it becomes
            // the parent width times marginFactor and the height is derived from it again.
            if (newWidth < availableWidth) {
                //newWidth is too wide so the height here is too big
                newWidth = availableWidth * marginFactor;
                newHeight = newWidth / imgAsp;
            }

            //resolve height issues
            if (maxHeight > 0 && newHeight > maxHeight) {
                // The cap comes last, so it overrides both corrections. In the 200 x 100 example a
                // maxHeight of 50 turns 220 x 110 into 100 x 50.
                newHeight = maxHeight;
                newWidth = newHeight * imgAsp;
            }

            RectTransform child = imgGo.GetComponent<RectTransform>();
            child.SetWidth(newWidth);
            child.SetHeight(newHeight);

            return true;
        }

        /// <summary>
        /// Uses the palette's contrast color both for the closed label and for the entries of the
        /// open list.
        /// </summary>
        public GameObject newDropdown(List<Pair<Dropdown.OptionData, Action>> dropDownItems, int entryNrToSelect = 0, DropdownExt.RemoteContr dropdownContr = null, float relativeWidth = 1, int prefHeight = -1) {
            return newDropdown(dropDownItems, entryNrToSelect, usedColors.colorContrastToBackground, usedColors.colorContrastToBackground, dropdownContr, relativeWidth, prefHeight);
        }

        /// <summary>
        /// Builds a complete uGUI dropdown in code with the usual template structure: a Template
        /// holding a scroll rect, a Viewport with a mask, a Content with one Item carrying a
        /// Toggle, and Item Background, Item Checkmark and Item Label below it. Option n is the
        /// first value of dropDownItems[n], and a user choice of option n runs its second value. At
        /// most six entries are visible at once; more can be scrolled.
        /// </summary>
        public GameObject newDropdown(List<Pair<Dropdown.OptionData, Action>> dropDownItems, int entryNrToSelect, Color labelTextColor, Color contentTextColor, DropdownExt.RemoteContr dropdownContr = null, float relativeWidth = 1, int prefHeight = -1) {
            Sprite arrowImg = IO.loadAsset<Sprite>("RenraVo/SimpleUi/Icons/white/toolbar/menu57");
            Sprite selectedCheckmarkFromAndroid = IO.loadAsset<Sprite>("RenraVo/SimpleUi/Icons/white/toolbar/25643");
            int maxItemsThatShouldBeShownAtTheSameTime = 6;
            // Example: 10 items at the default entry height of 32 show 6 at once, so the list is 6
            // * 32 = 192 high; 3 items give 96 and an empty list gives 0.
            int effectiveShownItems = Math.Min(maxItemsThatShouldBeShownAtTheSameTime, dropDownItems.Count);

            // Only a negative prefHeight selects defaultElementHeight; a prefHeight of 0 makes
            // entries 0 high.
            float entryHeight = prefHeight < 0 ? defaultElementHeight : prefHeight;
            float fullhHeight = entryHeight * effectiveShownItems;

            GameObject drop = new GameObject("DropDown");

            //------- selected Entry -------
            GameObject bottomLine = drop.aEx_addChild(new GameObject("BlackLine"));
            bottomLine.aEx_GetOrAddComponent<Image>().color = ColorUtil.HexToColor("#676767FF");
            var blRectTrans = initTransformStretchBottom(bottomLine);
            // A 1-pixel gray line along the bottom of the closed dropdown, set 5 pixels in from
            // the left and right.
            blRectTrans.SetHeight(1).aEx_setLeftRightTopBottom(5, 5, 0, -1);

            applyLayoutElem(drop, relativeWidth, entryHeight);

            DropdownExt dropScript = drop.aEx_GetOrAddComponent<DropdownExt>();
            dropScript.transition = Selectable.Transition.ColorTint; //ColorTint

            GameObject selectedWrapper = drop.aEx_GetOrAddChild("Selected");

            GameObject itemLabel = selectedWrapper.aEx_GetOrAddChild("Label");
            // fontSize -1 is turned into defaultFontSize inside setupAsText; the label is assigned
            // to captionText so the dropdown writes the selected option's text into it.
            var captionText = setupAsText(itemLabel, null, labelTextColor, fontSize: -1, alignment: TextAnchor.MiddleLeft);
            captionText.verticalOverflow = VerticalWrapMode.Overflow; // Don't crop any letter from label -> looks otherwise spacey
            dropScript.captionText = captionText;

            GameObject arrow = selectedWrapper.aEx_GetOrAddChild("Arrow");
            // Label and arrow share the selected row in an 11 to 1 width ratio, so the arrow gets
            // a twelfth of the free width.
            initAsHorizontalLayoutPair(selectedWrapper, itemLabel, 11, arrow, 1);
            var arrowImage = arrow.aEx_GetOrAddComponent<Image>();
            arrowImage.sprite = arrowImg;
            arrowImage.preserveAspect = true;
            arrowImage.color = labelTextColor;

            //------ dropdown elements -------
            GameObject templ = drop.aEx_GetOrAddChild("Template");
            // The Template is what the Dropdown clones when the list opens; everything below it
            // describes one entry of the list.
            addShadows(templ, shadowCount);
            templ.aEx_GetOrAddComponent<Image>().color = usedColors.colorBg;
            // The ScrollRectV2 on the template lets the list scroll vertically only, clamped at
            // both ends, with the factory's wheel speed.
            ScrollRectV2 s = templ.aEx_GetOrAddComponent<ScrollRectV2>(); //for supportint scoll events on elemets; each entry itself has no sets (at the moment)
            s.movementType = ScrollRect.MovementType.Clamped;
            s.horizontal = false;
            s.vertical = true;
            s.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;
            s.scrollSensitivity = scrollWheelSpeed;
            RectTransform templateTransform = initTransformStretchBottom(templ);
            templateTransform.SetHeight(fullhHeight);

            // For a bottom-stretched rect the y position is measured from the parent's bottom
            // edge. With 6 entries of 32 it is -(192 + 32) = -224.
            templateTransform.aEx_setPosXPosY(0, -fullhHeight - entryHeight); //from apis RectTransform doc: < In the case of a bottom... anchored rectangle, it defines the height of the referenced rectangle (and distance from the parent )
            dropScript.template = templateTransform;

            GameObject vPort = templ.aEx_GetOrAddChild("Viewport");
            RectTransform vPortScrollRectTransform = initTransformStretchStretch(vPort); //stretch fit width && height
            // The viewport is stretched over the template and masks the content without drawing
            // the mask image itself.
            s.viewport = vPortScrollRectTransform;
            vPort.aEx_GetOrAddComponent<Image>().color = usedColors.colorBg;
            vPort.aEx_GetOrAddComponent<Mask>().showMaskGraphic = false;

            GameObject content = vPort.aEx_GetOrAddChild("Content");
            // Content is anchored to the top and one entry high; the Dropdown grows it when it
            // fills in the options.
            RectTransform contentTransForm = initTransformStretchTop(content);
            contentTransForm.SetHeight(entryHeight);
            s.content = contentTransForm;

            // The single Item is cloned once per option when the list opens. Its Toggle's graphic,
            // the checkmark, shows on the entry that is currently selected.
            GameObject item = content.aEx_GetOrAddChild("Item");
            initTransformStretchStretch(item);

            GameObject itemBg = item.aEx_GetOrAddChild("Item Background");
            Image itemBgImage = itemBg.aEx_GetOrAddComponent<Image>();
            itemBgImage.color = usedColors.colorBg;

            GameObject itemCheckmark = itemBg.aEx_GetOrAddChild("Item Checkmark");
            Image itemCheckmarkImag = itemCheckmark.aEx_GetOrAddComponent<Image>();
            itemCheckmarkImag.sprite = selectedCheckmarkFromAndroid;
            itemCheckmarkImag.color = contentTextColor;
            itemCheckmarkImag.preserveAspect = true;

            GameObject itemLabel2 = itemBg.aEx_GetOrAddChild("Item Label");
            var itemText = setupAsText(itemLabel2, null, contentTextColor, fontSize: -1, alignment: TextAnchor.MiddleLeft);
            dropScript.itemText = itemText;

            // Checkmark and label split the entry row in a 1 to 5 ratio.
            initAsHorizontalLayoutPair(itemBg, itemCheckmark, 1, itemLabel2, 5);

            Toggle cb = item.aEx_GetOrAddComponent<Toggle>();
            cb.isOn = true;
            cb.targetGraphic = itemBgImage;
            cb.graphic = itemCheckmarkImag;

            // A scrollbar is always added; with AutoHideAndExpandViewport set above it only
            // appears when the entries don't fit into the six visible rows.
            addScrollbar(s);

            // The template stays inactive so the list is hidden until the dropdown opens it.
            templ.SetActive(false); //must be inactive to work ...?

            // Options are appended in the order of dropDownItems, so option index n always matches
            // dropDownItems[n]; the value-changed listener below depends on that.
            for (int i = 0; i < dropDownItems.Count; i++) {
                dropScript.options.Add(dropDownItems[i].first);
            }

            // Flag shared by the listener and selectEntry. While selectEntry changes the value in
            // code, the listener sees it raised and skips the item's action, so only a choice made
            // by the user runs an action.
            bool currentlySwitchingViadropdownContr = false;
            dropScript.onValueChanged.AddListener(delegate(int selectedItem) {
                if (!currentlySwitchingViadropdownContr) {
                    dropDownItems[selectedItem].second();
                }
                // The listener lowers the flag after every change, so a change made in code never
                // suppresses the next user choice.
                currentlySwitchingViadropdownContr = false;
            });

            // Shared by the two blocker delegates. When the list opens, the first stores
            // blocksRaycasts of the CanvasGroup above the blocker and forces it on, so the
            // full-screen blocker can receive the click that closes the list; the second restores
            // the stored value. Without a CanvasGroup there, nothing changes.
            bool originalBlocksRaycastsValue = true;
            dropScript.onBlockerCreated = delegate(GameObject blocker) {
                var canvasGroup = blocker.aEx_GetParent().GetComponent<CanvasGroup>();
                if (canvasGroup != null) {
                    originalBlocksRaycastsValue = canvasGroup.blocksRaycasts;
                    canvasGroup.blocksRaycasts = true;
                }
            };

            dropScript.onBlockerDestroyed = delegate(GameObject blocker) {
                var canvasGroup = blocker.aEx_GetParent().GetComponent<CanvasGroup>();
                if (canvasGroup != null) {
                    canvasGroup.blocksRaycasts = originalBlocksRaycastsValue;
                }
            };

            // Selects an entry from code. For an index outside the options, for example any index
            // when there are none, it returns false and changes nothing. Otherwise it sets the
            // value with the flag raised and refreshes the shown caption. The flag is also lowered
            // right after the assignment, because assigning the index that is already selected
            // raises no onValueChanged, and the listener would not clear it.
            Func<int, bool> selectEntry = delegate(int entryNr) {
                bool newSelectionValueExists = dropScript.options.isInRange(entryNr);
                if (!newSelectionValueExists) {
                    return false;
                }

                currentlySwitchingViadropdownContr = true;
                dropScript.value = entryNr; //see https://forum.unity.com/threads/how-to-change-the-value-in-a-dropdown-without-triggering-the-the-onvaluechange-event.296292/
                currentlySwitchingViadropdownContr = false;

                dropScript.RefreshShownValue();
                return true;
            };

            // The remote control receives a getter for the current index and the same select
            // function, so callers can change the selection later without running the entry's
            // action.
            if (dropdownContr != null) {
                dropdownContr.getSelectedEntry = delegate { return dropScript.value; };
                dropdownContr.selectEntry = selectEntry;
            }

            // The initial selection goes through selectEntry, so it never runs the entry's action.
            // An invalid entryNrToSelect leaves the dropdown at its default index.
            selectEntry(entryNrToSelect);

            //hide dropdown list if an UiScreen switch event happens
            EventBus.AddEventListener<SimpleUiScreen, UiScreen, GameObject>(drop, "EventShowScreen", delegate(SimpleUiScreen ui, UiScreen m, GameObject targetGo) {
                // Hides the list whenever any screen is shown, so it doesn't stay open over a
                // different screen.
                dropScript.Hide(); //close dropdown list if view changes
            });

            return drop;
        }

        /// <summary>
        /// Applies the dropdown behavior of newDropdown to an existing dropdown object, for example
        /// one from a prefab, without building its hierarchy. It reuses the "Template" child,
        /// creating it if absent, sizes and positions it for at most six entries, replaces the
        /// option list and wires the same action, selection and blocker handling. Unlike
        /// newDropdown, the entry height is always defaultElementHeight and the template is placed
        /// at -fullhHeight.
        /// </summary>
        public void setDropdownFromUiInjection(GameObject dropdownGO, List<Pair<Dropdown.OptionData, Action>> dropDownItems, int entryNrToSelect, DropdownExt.RemoteContr dropdownContr = null) {
            int maxItemsThatShouldBeShownAtTheSameTime = 6;
            int effectiveShownItems = Math.Min(maxItemsThatShouldBeShownAtTheSameTime, dropDownItems.Count);

            var entryHeight = defaultElementHeight;
            var fullhHeight = entryHeight * effectiveShownItems;

// selected Entry
            LayoutElement layoutElement = dropdownGO.aEx_GetOrAddComponent<LayoutElement>();
            // Only the preferred height is set; the width settings of an existing layout element
            // are kept.
            layoutElement.preferredHeight = entryHeight;

            DropdownExt dropScript = dropdownGO.aEx_GetOrAddComponent<DropdownExt>();
            dropScript.transition = Selectable.Transition.ColorTint; //ColorTint

// dropdown elements
            GameObject templ = dropdownGO.aEx_GetOrAddChild("Template");
            // The template is activated while its rect is set and deactivated again below, so it
            // stays hidden until the list opens.
            templ.SetActive(true);
            RectTransform templateTransform = initTransformStretchBottom(templ);
            templateTransform.SetHeight(fullhHeight);

            templateTransform.aEx_setPosXPosY(0, -fullhHeight); //from apis RectTransform doc: < In the case of a bottom... anchored rectangle, it defines the height of the referenced rectangle (and distance from the parent )
            dropScript.template = templateTransform;
            templ.SetActive(false); //must be inactive to work ...?

// content
            dropScript.options = new List<Dropdown.OptionData>();

            // The option list was replaced just above, so options stored on the object before are
            // dropped and option index n matches dropDownItems[n].
            for (int i = 0; i < dropDownItems.Count; i++) {
                dropScript.options.Add(dropDownItems[i].first);
            }

            // Same flag pattern as in newDropdown: code-driven changes don't run the entry's
            // action.
            bool currentlySwitchingViadropdownContr = false;
            dropScript.onValueChanged.AddListener(delegate(int selectedItem) {
                if (!currentlySwitchingViadropdownContr) {
                    dropDownItems[selectedItem].second();
                }
                currentlySwitchingViadropdownContr = false;
            });

            // Same blocker handling as in newDropdown: blocksRaycasts is forced on while the list
            // is open and restored afterwards.
            bool originalBlocksRaycastsValue = true;
            dropScript.onBlockerCreated = delegate(GameObject blocker) {
                var canvasGroup = blocker.aEx_GetParent().GetComponent<CanvasGroup>();
                if (canvasGroup != null) {
                    originalBlocksRaycastsValue = canvasGroup.blocksRaycasts;
                    canvasGroup.blocksRaycasts = true;
                }
            };

            dropScript.onBlockerDestroyed = delegate(GameObject blocker) {
                var canvasGroup = blocker.aEx_GetParent().GetComponent<CanvasGroup>();
                if (canvasGroup != null) {
                    canvasGroup.blocksRaycasts = originalBlocksRaycastsValue;
                }
            };

            // Same rules as selectEntry in newDropdown: an out-of-range index returns false and
            // changes nothing.
            Func<int, bool> selectEntry = delegate(int entryNr) {
                bool newSelectionValueExists = dropScript.options.isInRange(entryNr);
                if (!newSelectionValueExists) {
                    return false;
                }

                currentlySwitchingViadropdownContr = true;
                dropScript.value = entryNr; //see https://forum.unity.com/threads/how-to-change-the-value-in-a-dropdown-without-triggering-the-the-onvaluechange-event.296292/
                currentlySwitchingViadropdownContr = false;

                dropScript.RefreshShownValue();
                return true;
            };

            if (dropdownContr != null) {
                dropdownContr.getSelectedEntry = delegate { return dropScript.value; };
                dropdownContr.selectEntry = selectEntry;
            }

            // The initial selection never runs an action, because it goes through selectEntry.
            selectEntry(entryNrToSelect);

            //hide dropdown list if an UiScreen switch event happens
            EventBus.AddEventListener<SimpleUiScreen, UiScreen, GameObject>(dropdownGO, "EventShowScreen", delegate(SimpleUiScreen ui, UiScreen m, GameObject targetGo) {
                dropScript.Hide(); //close dropdown list if view changes
            });
        }

        /// <summary>
        /// Picks the bar width for the current platform.
        /// </summary>
        public void addScrollbar(ScrollRect targetScrollRect) {
            if (SystemHelper.isDesktop()) {
                addScrollbar(targetScrollRect, defaultDesktopScrollbarWidth);
            }
            else {
                addScrollbar(targetScrollRect, defaultMobileScrollbarWidth);
            }
        }

        /// <summary>
        /// Adds a vertical scrollbar as a child of the scroll rect and registers it as its
        /// verticalScrollbar. Pooled scroll rects get none.
        /// </summary>
        public void addScrollbar(ScrollRect targetScrollRect, int widthOfBar) {
            if (targetScrollRect is PooledScrollRectV2) {
                //PooledScrollRectV2 don't support and need an scrollbar
                return;
            }

            GameObject vsb = new GameObject("Scrollbar");
            GameObject slidingArea = vsb.aEx_GetOrAddChild("Sliding Area");
            initTransformStretchStretch(slidingArea);
            
            GameObject handle = slidingArea.aEx_GetOrAddChild("Handle");

            // The handle gets a DragStartEndBroadcaster in addition to its Image.
            handle.aEx_GetOrAddComponent<DragStartEndBroadcaster>();
            Image handleImage = handle.aEx_GetOrAddComponent<Image>();
            // The handle is drawn in the palette's accent color; the Scrollbar uses this Image as
            // its target graphic below.
            handleImage.color = usedColors.colorAccent; //needs image

            RectTransform vsbRectTransform = vsb.aEx_GetOrAddComponent<RectTransform>();
            // Pivot (1,1) and anchors from (1,0) to (1,1) pin the bar to the parent's right edge
            // over its full height, widthOfBar pixels wide.
            vsbRectTransform.aEx_init(1, 1, 1, 0, 1, 1);
            vsbRectTransform.SetWidth(widthOfBar);

            Scrollbar scrollbar = vsb.aEx_GetOrAddComponent<Scrollbar>();
            // BottomToTop matches the vertical scroll position of a ScrollRect, where 0 is the
            // bottom and 1 the top.
            scrollbar.direction = Scrollbar.Direction.BottomToTop;
            RectTransform handleRectTransform = handle.aEx_GetOrAddComponent<RectTransform>();
            initTransformStretchStretch(handle);
            
            scrollbar.handleRect = handleRectTransform;
            scrollbar.targetGraphic = handleImage; 
            
            targetScrollRect.verticalScrollbar = scrollbar;
            // The bar becomes a child of the scroll rect's own GameObject, so it sits on top of
            // the scrolled content and is not part of it.
            targetScrollRect.gameObject.aEx_addChild(vsb);
        }

        /**
     * Add the first child at the top left and the second child directly next to it, both children will be expanded and shrinked the same time so that both childs have the same height.
     *
     * Use the weights to specify the relative width; min width is specified by the children inside, max with = parents width
     *
     */
        public void initAsHorizontalLayoutPair(GameObject parent, GameObject firstChild, float firstWeight, GameObject secondChild, float secondWeight, int childrenHeight = -1) {
            // Uses defaultPadding and defaultSpacing, 8 each by default.
            initAsHorizontalLayoutPair(parent, firstChild, firstWeight, secondChild, secondWeight, defaultPadding, defaultSpacing, childrenHeight);
        }

        /// <summary>
        /// Puts both children under parent, reparenting only those that aren't there yet. It makes
        /// parent fill its own parent, turns it into a horizontal layout group and gives each child
        /// a flexible width equal to its weight. Example: weights 11 and 1 give the first child
        /// 11/12 of the free width. childrenHeight -1 or 0 leaves preferred heights untouched.
        /// </summary>
        public void initAsHorizontalLayoutPair(GameObject parent, GameObject firstChild, float firstWeight, GameObject secondChild, float secondWeight, int padding, int spacing, int childrenHeight = -1) {
            if (firstChild.aEx_GetParent() != parent) {
                parent.aEx_addChild(firstChild);
            }

            if (secondChild.aEx_GetParent() != parent) {
                parent.aEx_addChild(secondChild);
            }

            initTransformStretchStretch(parent);
            initAsHorizontalLayoutGroup(parent, padding, spacing);

            applyLayoutElem(firstChild, firstWeight, childrenHeight);
            applyLayoutElem(secondChild, secondWeight, childrenHeight);
        }

        public GameObject newFillParentPanel() {
            return newFillParentPanel(usedColors.colorBg);
        }

        /// <summary>
        /// A stretched panel with a solid background; interaction is enabled automatically once it
        /// is placed directly under a canvas.
        /// </summary>
        public GameObject newFillParentPanel(Color color) {
            GameObject panel = new GameObject("Panel");
            initTransformStretchStretch(panel);
            Image panelImage = panel.aEx_GetOrAddComponent<Image>();
            panelImage.color = color;

            autoEnableUiInteractionForDirectChildrenOfCanvas(panel);
            return panel;
        }

        /// <summary>
        /// Returns the inner vertical panel, not the wrapper. The panel is the scroll content; the
        /// wrapper, which gets the background color, is what gets added to parentCanvas. A negative
        /// spacing means verticalPanelSpacing.
        /// </summary>
        public GameObject newDefaultVerticalContainer(GameObject parentCanvas, float spacing = -1, int padding = 0) {
            GameObject vertPanel = newVerticalPanel(spacing, padding);
            GameObject wrapper = parentCanvas.aEx_addChild(newScrollWrapper(vertPanel));

            Image wrapperImage = wrapper.aEx_GetOrAddComponent<Image>();
            wrapperImage.color = usedColors.colorBg;

            return vertPanel;
        }

        /// <summary>
        /// Screen skeleton: a scrollable column whose first child is the action bar, followed by a
        /// padded vertical panel. The returned panel is where the screen's content goes.
        /// </summary>
        public GameObject newDefaultVerticalScreen(SimpleUiScreen ui, GameObject target, string title) {
            GameObject vertPanel = newDefaultVerticalContainer(target);

            vertPanel.aEx_addChild(newActionbar(ui, title));
            return vertPanel.aEx_addChild(newVerticalPanel(defaultSpacing, defaultPadding));
        }

        /// <summary>
        /// Wraps the plain list in a FilterableList and forwards with animations switched on.
        /// </summary>
        public GameObject createListUi<T, V>(SimpleUiScreen ui, List<T> items, GameObject header = null, GameObject footer = null, float listItemSpacing = -1, bool headerOnTopOfList = false, bool footerOnTopOfList = true) where V : ListUiItem<T> {
            return createListUi<T, V>(ui, new FilterableList<T>(items), header, footer, listItemSpacing, headerOnTopOfList, footerOnTopOfList);
        }

        /// <summary>
        /// Builds a list screen. listUi, stretched and with background, holds a vertical wrapper
        /// whose main child is a pooled scroll rect; ListUiFactoryV2 fills it with one V per item.
        /// A header or footer either becomes part of the wrapper's column at its preferred height,
        /// or lies directly in listUi over the list and fades with scrolling.
        /// </summary>
        public GameObject createListUi<T, V>(SimpleUiScreen ui, FilterableList<T> items, GameObject header = null, GameObject footer = null, float listItemSpacing = -1, bool headerOnTopOfList = false,
                                            bool footerOnTopOfList = true, bool autoAddAnimations = true) where V : ListUiItem<T> {
            // A null list is logged and yields null; callers must check the result before adding
            // it anywhere.
            if (items == null) {
                Log.e("List was null, can't create ListUi for it");
                return null;
            }

            // A negative spacing means verticalPanelSpacing, 8 by default.
            if (listItemSpacing < 0) {
                listItemSpacing = verticalPanelSpacing;
            }

            GameObject listUi = new GameObject("ListUi");
            initTransformStretchStretch(listUi);

            GameObject wrapper = listUi.aEx_addChild(new GameObject("VerticalWrapper"));
            initTransformStretchStretch(wrapper);
            VerticalLayoutGroup wrapperVLG = wrapper.aEx_GetOrAddComponent<VerticalLayoutGroup>();
            wrapperVLG.spacing = 0;
            wrapperVLG.childAlignment = TextAnchor.UpperLeft;
            setDefaultLayoutGroupParams(wrapperVLG);
            wrapperVLG.childForceExpandHeight = false;
            // Unconstrained vertical fit leaves listUi's height to its stretch anchors, so the
            // list fills its parent and does not grow with its content.
            ContentSizeFitter wrapperFitter = listUi.aEx_GetOrAddComponent<ContentSizeFitter>();
            wrapperFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            autoEnableUiInteractionForDirectChildrenOfCanvas(listUi);

            GameObject items2 = newVerticalPanel();
            initTransformStretchStretch(items2);
            VerticalLayoutGroup vlg = items2.GetComponent<VerticalLayoutGroup>();
            vlg.spacing = listItemSpacing;

            // addScrollbar skips pooled scroll rects, so this list has no scrollbar.
            var scrollList = wrapper.aEx_addChild(newScrollWrapper<PooledScrollRectV2>(items2)); //against usual scrollwrapper pattern here a varaint with pooling is used
            // flexibleHeight 1 gives the list all vertical space that the other children of the
            // wrapper leave.
            applyLayoutElem(scrollList, 1, -1).flexibleHeight = 1;
            ListUiFactoryV2.createPooledListUi<T, V>(items, ui, this, scrollList.GetComponent<PooledScrollRectV2>());

            // The RectMask2D clips items that are scrolled outside the list area.
            scrollList.aEx_GetOrAddComponent<RectMask2D>();

            if (header != null) {
                // Added to listUi after the wrapper, so it is drawn over the list instead of
                // taking space in the column.
                if (headerOnTopOfList) {
                    listUi.aEx_addChild(header);

                    if (autoAddAnimations) {
                        setupFadeoutFadeinAnimation(items, header);
                    }
                }
                else { //adjust ui-element to use match_parent and wrap_content
                    // Full width, no fixed height and no flexible height, so the header keeps its
                    // own preferred height and the list gets the rest.
                    applyLayoutElem(header, 1, -1).flexibleHeight = 0;
                    wrapper.aEx_addChild(header, false, true); //header was added to main 
                }
            }

            if (footer != null) {
                applyLayoutElem(footer, 1, -1).flexibleHeight = 0;
                if (footerOnTopOfList) {
                    // A footer laid over the list is anchored along listUi's bottom edge.
                    initTransformStretchBottom(footer);

                    listUi.aEx_addChild(footer);

                    // If a header on top already took the scroll callbacks, this call returns
                    // false and the footer doesn't animate; see setupFadeoutFadeinAnimation.
                    if (autoAddAnimations) {
                        setupFadeoutFadeinAnimation(items, footer);
                    }
                }
                else { //adjust ui-element to use match_parent and wrap_content
                    wrapper.aEx_addChild(footer, false, true); //footer was added
                }
            }

            // The background goes on listUi itself, behind the wrapper and any overlays.
            listUi.aEx_GetOrAddComponent<Image>().color = usedColors.colorBg;

            return listUi;
        }

        /*
     * returns true if animation was added; otherwise returns false
     */
        private static bool setupFadeoutFadeinAnimation<T>(FilterableList<T> items, GameObject uiToFadeOut) {
            // Links the element's visibility to the list's scroll direction: scrolling down fades
            // it out, scrolling up fades it in. The callbacks are only installed when neither is
            // set yet, so existing handlers are never overwritten. In createListUi this means a
            // header on top claims them and an on-top footer then stays static.
            bool cantAnimateExistingListener = items.onNowScrollingDown != null || items.onNowScrollingUp != null;
            if (cantAnimateExistingListener) {
                return false;
            }

            var fAnim = uiToFadeOut.aEx_GetOrAddComponent<UiTranslateAnimation>();
            items.onNowScrollingDown = () => { fAnim.fadeOut(); };
            items.onNowScrollingUp = () => { fAnim.fadeIn(); };
            return true;
        }

        //DONT USE GO'S REFERENCING A WEBCAM OR OTHER PERMANENT UPDATED TEXTURE HERE, WON'T BE VISIBLE AT THE MOMENT

        [Obsolete("Most probably you want to use DialogBoxOverlay.showOverlay(.. instead")]
        public GameObject newDefaultDialogBox(GameObject parentCanvas, int borderSizeInPx = 8, int padding = 16) {
            // The default backdrop is black at 80 percent opacity.
            return newDefaultDialogBox(parentCanvas, new Color(0, 0, 0, .8f), borderSizeInPx, padding);
        }

        /// <summary>
        /// Turns parentCanvas into a modal backdrop: an Image in colorBehindBox and a CanvasGroup
        /// that blocks raycasts. The canvas must already carry a CanvasGroup, because it is fetched
        /// with GetComponent. The returned content panel is centered in a scroll wrapper inset
        /// borderSizeInPx on all sides.
        /// </summary>
        public GameObject newDefaultDialogBox(GameObject parentCanvas, Color colorBehindBox, int borderSizeInPx = 8, int padding = 16) {
            //background
            var rootBg = parentCanvas.aEx_GetOrAddComponent<Image>();
            rootBg.color = colorBehindBox;
            parentCanvas.GetComponent<CanvasGroup>().blocksRaycasts = true;

            //create content
            GameObject verticalPanel = newVerticalPanel(16, padding);
            // Only the bottom padding is removed, so the last child ends flush with the panel's
            // lower edge.
            verticalPanel.GetComponent<LayoutGroup>().padding.bottom = 0;
            addShadows(verticalPanel, shadowCount);

            Image vertImg = verticalPanel.aEx_GetOrAddComponent<Image>();
            vertImg.color = usedColors.colorBg;

            //wrap as scroll rect and add to parent
            var wrapper = parentCanvas.aEx_addChild(newScrollWrapper(verticalPanel));
            // The panel is anchored to the middle of the wrapper first, so a short dialog appears
            // vertically centered.
            initTransformStretchMiddle(verticalPanel);

            wrapper.aEx_GetOrAddComponent<RectTransform>().aEx_setLeftRightTopBottom(borderSizeInPx);

            // Sizes are only known after a layout pass, so this runs one update later. A panel
            // shorter than the screen gets scrolling turned off; a taller one is re-anchored to
            // the top, so scrolling starts at its first child.
            MonoCommandFactory.execOnNextUpdate(wrapper, () => {
                if (verticalPanel.GetComponent<RectTransform>().GetHeight() < Screen.height) {
                    wrapper.GetComponent<ScrollRectV2>().vertical = false; //if dialog box is smaller than screen, it shouldn't be scrollable
                }
                else {
                    initTransformStretchTop(verticalPanel);
                }
            });

            return verticalPanel;
        }

        private static void addGraphicRaycaster(GameObject target) {
            // Adds or reuses a GraphicRaycaster. ignoreReversedGraphics skips graphics facing away
            // from the camera, and ThreeD blocking lets 3D colliders in front of the UI stop its
            // hits.
            var graphic = target.aEx_GetOrAddComponent<GraphicRaycaster>();
            graphic.ignoreReversedGraphics = true;
            graphic.blockingObjects = GraphicRaycaster.BlockingObjects.ThreeD; //force raycaster
        }

        /// <summary>
        /// Default scroll wrapper: a ScrollRectV2 that scrolls vertically.
        /// </summary>
        public GameObject newScrollWrapper(GameObject child, bool verticalScroll = true) {
            return newScrollWrapper<ScrollRectV2>(child, verticalScroll);
        }

        /// <summary>
        /// Creates a stretched scroll rect of type T with child as its content and scrolls on
        /// exactly one axis. The scrollbar added by addScrollbar is always vertical, also when
        /// verticalScroll is false, and pooled rect types get none.
        /// </summary>
        public GameObject newScrollWrapper<T>(GameObject child, bool verticalScroll = true) where T : ScrollRect {
            GameObject src = new GameObject("ScrollWrapper");
            initTransformStretchStretch(src);

            T scroll = src.aEx_GetOrAddComponent<T>();
            scroll.vertical = verticalScroll;
            scroll.horizontal = !verticalScroll;
            scroll.scrollSensitivity = scrollWheelSpeed;
            scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            // Scroll content is the child's RectTransform, so the child must already be a UI
            // object with a RectTransform.
            scroll.content = child.GetComponent<RectTransform>();
            src.aEx_addChild(child);

            addScrollbar(scroll);

            autoEnableUiInteractionForDirectChildrenOfCanvas(src);

            return src;
        }

        /// <summary>
        /// Thin line in the palette's weak contrast color, without shadow.
        /// </summary>
        public GameObject newSeperatorLine(float heightInPixels = 2) {
            return newSeperatorLine(usedColors.colorWeakContrastToBackground, heightInPixels, false);
        }

        /// <summary>
        /// The line is a colored Image with heightInPixels as its preferred height, inside a
        /// horizontal panel that gives it the full width.
        /// </summary>
        public GameObject newSeperatorLine(Color lineColor, float heightInPixels = 2, bool addShaddow = false) {
            var linePanel = newHorizontalPanel();
            var line = linePanel.aEx_addChild(newImage(lineColor, heightInPixels));
            if (addShaddow) {
                addShadows(line, elemShadowCount);
            }
            return linePanel;
        }

        /**
     * @param target element to place in 3d space, should be the topmost Canvas gameobject
     * @param scale a meter is mapped to this value, for a scale factor of 1 a full screen canvas would be one meter wide; size is taken from targets recttransform
     * @param fixedPixelSize if bother x and y are set to 0 or negative, the scale is taken from targets bounds; set to a value otherwise
     */
        public void placeScreenInWorldSpace(GameObject target, float scale = 1f, bool resetPosAndRot = true, Vector2 fixedPixelSize = default(Vector2)) {
            // Until the final scale is set at the end, the target has zero scale.
            target.transform.localScale = new Vector3(0, 0, 0);

            //set object to World Space Canvas
            Canvas targetCanvas = target.GetComponent<Canvas>();
            // target or its parent must carry a Canvas, otherwise targetCanvas is null on the next
            // line. The canvas is switched to world space and uses the main camera for events.
            if (targetCanvas == null) { //a screen's createUi passes its wrapper, the canvas is its parent
                targetCanvas = target.aEx_GetParent().GetComponent<Canvas>();
            }
            targetCanvas.worldCamera = Camera.main;
            targetCanvas.renderMode = RenderMode.WorldSpace;

            //calculate new size
            RectTransform targetRt = target.aEx_GetOrAddComponent<RectTransform>();

            Vector2 newSize = fixedPixelSize;
            // The measurement is skipped only when both parts of fixedPixelSize are positive; one
            // positive part alone is ignored.
            if (fixedPixelSize.x <= 0 || fixedPixelSize.y <= 0) {
                newSize = calcBestSizeFor(target, target.GetComponent<RectTransform>());
            }

            // The aspect ratio is normalised to 1 or more, so 100 x 1200 and 1200 x 100 both count
            // as 12. Anything beyond 10 is treated as a failed measurement and replaced by 440 x
            // 440.
            float aspectRatio = newSize.x / newSize.y;
            if (aspectRatio < 1) {
                aspectRatio = 1 / aspectRatio;
            }

            if (aspectRatio > 10) {
                Vector2 fallbackSize = new Vector2(440, 440);
                Log.e($"calcBestSizeFor calculated abnormal worldsize={newSize}, will instead use fallback={fallbackSize}");
                newSize = fallbackSize;
            }

            // A negative height is replaced by the width, giving a square.
            if (newSize.y < 0) {
                newSize.y = newSize.x;
            }

            targetRt.SetWidth(newSize.x);
            targetRt.SetHeight(newSize.y);

            if (resetPosAndRot) {
                targetRt.localPosition = new Vector3(0, 0, 0);
                targetRt.localRotation = new Quaternion();
            }

            //set visible bounds of one meter with (scale = 1) to be same size as canvas width ...
            float calculatedSize = newSize.x;
            // newScale = scale / width. Example: a width of 440 and scale 1 give a local scale of
            // 1 / 440, about 0.0023, so the canvas is one world unit wide.
            float newScale = scale / calculatedSize;

            // Values above 100 or at or below 0 are only logged; they are still applied below.
            if (newScale > 100 || newScale <= 0) {
                Log.e($"newScale={newScale}, passed scale={scale}, calculatedSize={newSize}");
            }

            //... and apply scale to target
            target.transform.localScale = new Vector3(newScale, newScale, newScale);
        }

        /// <summary>
        /// Walks down chains of single children and measures the first object that has zero or
        /// several children, after forcing its layout. The width comes out as the outer width and
        /// the height as the element height plus the same width difference. Example: an element of
        /// 200 x 100 inside an outer rect of 400 x 300 gives a difference of 200 and a size of 400
        /// x 300.
        /// </summary>
        public static Vector2 calcBestSizeFor(GameObject ui, RectTransform mostOuterTransform) {
            int childCount = ui.aEx_GetChildCount();
            if (childCount == 1) {
                return calcBestSizeFor(ui.aEx_GetChild(0), mostOuterTransform); //ignores possible gap between first child and its parent for now
            }

            RectTransform eleRt = ui.GetComponent<RectTransform>();
            forceCalculationOfSizeFor(eleRt);
            Vector2 eleSize = eleRt.rect.size;
            Vector2 outerActualSize = mostOuterTransform.rect.size;

            float newGlobalScale;
            newGlobalScale = outerActualSize.x - eleSize.x; //newGlobalScale is here a fixed size 

            Vector2 newSvgSize = new Vector2();
            newSvgSize.x = eleSize.x + newGlobalScale;
            // If a dimension exceeds the outer size by less than a tenth of itself, it is reduced
            // to the outer size. Example: an outer width of 400 and a result of 420 give 400,
            // since 20 is less than 42.
            if (newSvgSize.x > outerActualSize.x && newSvgSize.x - outerActualSize.x < newSvgSize.x * 0.1f) { //allow newSize be at least 10% higher than outer actual size, then reduce it to outer actual size
                newSvgSize.x = outerActualSize.x;
            }

            newSvgSize.y = eleSize.y + newGlobalScale;
            if (newSvgSize.y > outerActualSize.y && newSvgSize.y - outerActualSize.y < newSvgSize.y * 0.1f) { //allow newSize be at least 10% higher than outer actual size, then reduce it to outer actual size
                newSvgSize.y = outerActualSize.y;
            }
            return newSvgSize;
        }

        //DONT USE GO'S REFERENCING A WEBCAM OR OTHER PERMANENT UPDATED TEXTURE HERE, WON'T BE VISIBLE AT THE MOMENT
        // https://stackoverflow.com/questions/33331665/forcing-canvas-to-update-its-size-in-unity3d-4-6/37394623#37394623

        private static void forceCalculationOfSizeFor(RectTransform r) {
            // Rebuilds the layout of r and everything below it right away, so rect sizes are
            // current within the same frame. A null rect is logged and ignored.
            if (r == null) {
                Log.e("Passed rect transform was null");
                return;
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(r);
        }

        //DONT USE GO'S REFERENCING A WEBCAM OR OTHER PERMANENT UPDATED TEXTURE HERE, WON'T BE VISIBLE AT THE MOMENT

        [Obsolete("Dont call manually, is called by SimpleUiScreen automatically!")]
        public void setupAsCanvas(GameObject o) {
            // Makes o a full-screen overlay canvas: stretched rect and screen-space overlay render
            // mode. Position and rotation are reset at the end.
            o.aEx_GetOrAddComponent<RectTransform>().aEx_initStretchStretch();

            Canvas vCanvas = o.aEx_GetOrAddComponent<Canvas>();
            vCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            vCanvas.worldCamera = Camera.main;
            vCanvas.pixelPerfect = false;
            // Sorting order 1 draws this canvas over overlay canvases at the default order 0.
            vCanvas.sortingOrder = 1; //want higher values in foreground
            // Interaction starts switched off; autoEnableUiInteractionForDirectChildrenOfCanvas
            // turns it on for elements placed directly under the canvas.
            o.aEx_allowUiInteraction(false);
            setCanvasScale(o);
            addGraphicRaycaster(o);

            // The RectMask2D clips everything to the canvas rect.
            o.aEx_GetOrAddComponent<RectMask2D>();
            o.aEx_GetOrAddComponent<RectTransform>().aEx_setPosXPosY(0, 0);
            o.transform.localRotation = Quaternion.Euler(new Vector3());
        }

        /**
     * @param target additional canvas to use as nested canvas
     */

        [Obsolete("In most cases not neccessary in unity 5.2 and above")]
        public void addNestedCanvas(GameObject target) {
            // A nested canvas needs its own raycaster to receive clicks.
            target.aEx_GetOrAddComponent<Canvas>();
            addGraphicRaycaster(target);
        }

        /// <summary>
        /// Forwards to the Canvas overload, so canvasGo must carry a Canvas.
        /// </summary>
        [Obsolete("Pass the canvas object instead")]
        public static bool setCanvasScale(GameObject canvasGo) {
            return setCanvasScale(canvasGo.GetComponent<Canvas>());
        }
        
        /// <summary>
        /// Initialises the canvas scaler from screen size, DPI and uiScaleFactor. On success it
        /// re-registers a window-resize listener that repeats the initialisation; removing before
        /// adding keeps one listener per canvas however often this is called. On failure it returns
        /// false and registers nothing.
        /// </summary>
        public static bool setCanvasScale(Canvas canvas) {
            bool canvasScalerSuccessfullyInitiated = canvas.initCanvasScalerBasedOnScreenSizeAndDpi(uiScaleFactor);
            if (canvasScalerSuccessfullyInitiated) {
                EventBus.RemoveEventListener(canvas, "EventWindowResize");
                EventBus.AddEventListener(canvas, "EventWindowResize", delegate { canvas.initCanvasScalerBasedOnScreenSizeAndDpi(uiScaleFactor); });
                return true;
            }
            return false;
        }

        public static void rescaleUI(float newUiScaleFactor) {
            // FindObjectsOfTypeAll also finds scalers on inactive objects, so hidden screens are
            // rescaled as well.
            var canvasScalers = Resources.FindObjectsOfTypeAll<CanvasScaler>();
            foreach (var canvasScaler in canvasScalers) {
                var format = canvasScaler.referenceResolution;
                // The reference resolution is scaled by old factor / new factor. Example: going
                // from 1 to 2 turns 800 x 600 into 400 x 300, which doubles the UI size under a
                // scale-with-screen-size scaler.
                float newX = format.x * uiScaleFactor / newUiScaleFactor;
                float newY = format.y * uiScaleFactor / newUiScaleFactor;
                canvasScaler.referenceResolution = new Vector2(newX, newY);
            }
            // Stored only after the loop, because the loop needs the old value. Canvases set up
            // later pick up the new one through setCanvasScale.
            uiScaleFactor = newUiScaleFactor;
        }

        /// <summary>
        /// Obsolete with error set, so any call fails to compile. It maps the longer screen side in
        /// dp linearly from the clamped range 80 to 1600 onto 300 to 1200; for example 840 dp gives
        /// a factor of 0.5 and a result of 750.
        /// </summary>
        [Obsolete("Not used anymore to have correct UI size on development desktop", true)]
        private static int calcResolutionFactor() {
            float min = 80; //Google says minimum tablet breadth is 320 dp; numbers less than 320 are nonsensical; but we are working with PC screens so min must be lower
            float max = 1600; //Google says largest supported screen is currently the 10.5-inch tablet, which is 720dp
            int resFactorMin = 300; //some random number largen than 240
            int resFactorMax = 1200; //some random number largen than 240

            float size = Mathf.Max(Screen.width, Screen.height);
            size = DisplayMetricsExtensions.PixelToDp(size);
            if (size < min) {
                size = min;
            }
            if (size > max) {
                size = max;
            }
            float factor = (size - min) / (max - min);
            int resFactor = (int)(resFactorMin + factor * (resFactorMax - resFactorMin));
            return resFactor;
        }

        /// <summary>
        /// Non-interactive progress bar: a Slider without transition or keyboard navigation, whose
        /// child Fill is its fill rect in barColor.
        /// </summary>
        public GameObject newProgressBar(int percent, Color barColor, float relativeWidth = 1f, float height = 5f) {
            GameObject slider = new GameObject("ProgressBar");
            Slider sliderComp = slider.aEx_GetOrAddComponent<Slider>();
            // The range is 0 to 100 with the Slider's default minimum of 0; the Slider clamps
            // percent into it, so 150 shows a full bar.
            sliderComp.maxValue = 100;
            sliderComp.transition = Selectable.Transition.None;
            var sliderNav = sliderComp.navigation;
            sliderNav.mode = Navigation.Mode.None;
            sliderComp.navigation = sliderNav;

            GameObject fil = new GameObject("Fill");
            GameObject bar = slider.aEx_addChild(fil);
            Image barImg = bar.aEx_GetOrAddComponent<Image>();

            barImg.color = barColor;

            applyLayoutElem(slider, relativeWidth, height);
            var tTrans = initTransformStretchTop(fil);
            sliderComp.fillRect = tTrans;
            sliderComp.value = percent;

            return slider;
        }

        //returns an Image with the given color ...
        public GameObject newImage(Color color, float height, float relativeWidth = 1f) {
            // A plain colored rectangle with height as its preferred height and relativeWidth as
            // its flexible width.
            GameObject image = new GameObject("Image_ColorBg");
            Image i = image.aEx_GetOrAddComponent<Image>();
            i.color = color;
            applyLayoutElem(image, relativeWidth, height);
            return image;
        }

        /// <summary>
        /// Default switch height is defaultElementHeight.
        /// </summary>
        public GameObject newImageSwitch(string imagePath, bool isActivated, Func<bool, bool> command) {
            return newImageSwitch(imagePath, isActivated, defaultElementHeight, command);
        }

        /// <summary>
        /// Default tints: white when active, gray when inactive; full relative width and no remote
        /// control.
        /// </summary>
        public GameObject newImageSwitch(string imagePath, bool isActivated, float height, Func<bool, bool> command) {
            return newImageSwitch(imagePath, isActivated, Color.white, Color.gray, 1, height, command, null);
        }

        /// <summary>
        /// Icon that works as an on/off switch, showing its state through its tint.
        /// </summary>
        public GameObject newImageSwitch(string imagePath, bool isActivated, Color activeTint, Color inactiveTint, float relativeWidth, float height, Func<bool, bool> command, Action<Action<bool>> onRemoteContrReady = null) {
            GameObject image = new GameObject("ImgBtn:" + Path.GetFileNameWithoutExtension(imagePath));
            // The image object is named after the file name without extension, which helps when
            // reading the hierarchy.
            var iImage = setupAsImage(image, imagePath, relativeWidth, height);
            var currentState = isActivated;
            iImage.aEx_setColor(currentState ? activeTint : inactiveTint);

            // A click passes the negated state to command and takes the returned value as the new
            // state, so command can refuse the switch by returning the old value.
            setOnClick(image, delegate {
                var newSwitchValue = command(!currentState);
                currentState = newSwitchValue;
                iImage.aEx_setColor(currentState ? activeTint : inactiveTint);
            });

            // When onRemoteContrReady is given, it receives an action that sets state and tint
            // from outside without calling command.
            if (onRemoteContrReady != null) {
                Action<bool> remoteContr = newSwitchValue => {
                    currentState = newSwitchValue;
                    iImage.aEx_setColor(currentState ? activeTint : inactiveTint);
                };
                onRemoteContrReady(remoteContr);
            }

            return image;
        }

        public GameObject newIconButtonWithText(string iconPath, string iconCaption, UnityAction<GameObject> onClick = null, float scalingFactor = 1, float fadeInDuration = 0.5f) {
            // Default colors: the palette's contrast color for the caption and its button
            // background for the square.
            return newIconButtonWithText(iconPath, iconCaption, usedColors.colorContrastToBackground, usedColors.colorButtonBg, onClick, scalingFactor, fadeInDuration);
        }

        public GameObject newIconButtonWithText(string iconPath, string iconCaption, Color textColor, Color squareColor, UnityAction<GameObject> onClick, float scalingFactor = 1, float fadeInDuration = 0.5f) {
            // Spacing grows with scalingFactor squared, padding linearly. Example: a factor of 2
            // gives spacing 8 * 2 * 2 = 32 and padding 16.
            GameObject wrapper = newVerticalPanel(defaultSpacing * scalingFactor * scalingFactor, (int) (defaultPadding * scalingFactor));
            wrapper.aEx_RemoveComponent<ContentSizeFitter>(); //stop height sharing with other widgets
            // A fully transparent squareColor adds no background Image at all.
            if (squareColor.a > 0) {
                wrapper.aEx_GetOrAddComponent<Image>().color = squareColor;
            }
            // The click handler is on the whole tile, not only on the icon.
            setOnClick(wrapper, onClick);

            GameObject icon = newImage(iconPath, defaultRelativeIconWidth);
            // Any factor other than 1 also scales the icon's preferred height; the caption's font
            // size is scaled below.
            if (scalingFactor != 1) {
                icon.GetComponent<LayoutElement>().preferredHeight = icon.GetComponent<LayoutElement>().preferredHeight * scalingFactor;
            }
            addShadows(icon, elemShadowCount);
            wrapper.aEx_addChild(icon); //add image

            // The delay function is called later by the animation, so it sees the wrapper's
            // sibling index at that time: half a duration per preceding sibling, capped at 3.
            // Example: duration 0.5 and index 4 give 1.0; index 20 would give 5 and is capped to
            // 3.
            Func<float> getVerticalOrder = () => {
                int vOrder = wrapper.transform.GetSiblingIndex();
                float newDelay = vOrder * fadeInDuration / 2;
                if (newDelay > 3f) {
                    newDelay = 3f;
                }
                return newDelay;
            };

            icon.aEx_GetOrAddComponent<FadeInViaScaleAnimation>().duration = fadeInDuration;
            icon.aEx_GetOrAddComponent<FadeInViaScaleAnimation>().getDelayInMs = getVerticalOrder;

            // The caption font size is the scaled default font size, truncated to an int.
            var captionWrapper = wrapper.aEx_addChild(newTextCaption(iconCaption, textColor, (int) (defaultFontSize * scalingFactor))); //add text
            captionWrapper.aEx_GetOrAddComponent<FadeInViaScaleAnimation>().duration = fadeInDuration;
            captionWrapper.aEx_GetOrAddComponent<FadeInViaScaleAnimation>().getDelayInMs = getVerticalOrder;

            return wrapper;
        }
        
        /// <summary>
        /// Icons use defaultRelativeIconWidth as their flexible width and get elemShadowCount
        /// shadows unless applyShaddow is false.
        /// </summary>
        public GameObject newIcon(string imagePath, UnityAction<GameObject> command = null, bool applyShaddow = true) {
            GameObject icon = newImage(imagePath, defaultRelativeIconWidth, command);
            if (applyShaddow) {
                addShadows(icon, elemShadowCount);
            }
            return icon;
        }

        /// <summary>
        /// Adds a line in the palette's accent color as a child of the icon.
        /// </summary>
        public void addYellowLineToIcon(GameObject newIcon) {
            GameObject line = newIcon.aEx_addChild(new GameObject("YellowLine"));
            line.aEx_GetOrAddComponent<Image>().color = usedColors.colorAccent;
            RectTransform trans = initTransformStretchBottom(line);
            // Anchored to the icon's bottom edge across its full width, 3 pixels high.
            trans.aEx_setLeftRightTopBottom(0, 0, 0, -1).SetHeight(3);
        }
        
        /// <summary>
        /// Image loaded from a resource path; a click handler is added only when command is given.
        /// </summary>
        public GameObject newImage(string imagePath, float relativeWidth = 1, UnityAction<GameObject> command = null, float maxHeight = -1) {
            GameObject image = new GameObject("Image");
            setupAsImage(image, imagePath, relativeWidth, maxHeight);

            if (command != null) {
                setOnClick(image, command);
            }

            return image;
        }

        /// <summary>
        /// Same as the string overload, but with the path already wrapped in a FileX.
        /// </summary>
        public GameObject newImage(FileX imagePath, float relativeWidth, UnityAction<GameObject> command = null, float maxHeight = -1) {
            GameObject image = new GameObject("Image");
            setupAsImage(image, imagePath, relativeWidth, maxHeight);

            if (command != null) {
                setOnClick(image, command);
            }

            return image;
        }

        /// <summary>
        /// Same as newImage, but also forwards a preferred width to applyLayoutElem.
        /// </summary>
        public GameObject newImageWithPrefferedWidth(string imagePath, float relativeWidth, int preferredWidth, UnityAction<GameObject> command = null, float maxHeight = -1) {
            GameObject image = new GameObject("Image");
            setupAsImage(image, imagePath, relativeWidth, maxHeight, preferredWidth);

            if (command != null) {
                setOnClick(image, command);
            }

            return image;
        }

        /// <summary>
        /// Uses an already loaded sprite instead of a path.
        /// </summary>
        public GameObject newImage(Sprite sprite, float relativeWidth = 1, UnityAction<GameObject> command = null, float maxHeight = -1) {
            GameObject image = new GameObject("Image");
            setupAsImage(image, sprite, relativeWidth, maxHeight);

            if (command != null) {
                setOnClick(image, command);
            }

            return image;
        }

        /// <summary>
        /// RawImage variant: the texture is shown as is, with no fitting to the parent.
        /// </summary>
        public GameObject newRawImage(Texture texture, float relativeWidth = 1, UnityAction<GameObject> command = null, float maxHeight = -1) {
            GameObject image = new GameObject("RAWImage");
            setupAsRAWImage(image, texture, relativeWidth, maxHeight);

            if (command != null) {
                setOnClick(image, command);
            }

            return image;
        }

        [Obsolete("Pass a FileX object as the image path instead!")]
        private Image setupAsImage(GameObject image, string imagePath, float relativeWidth, float maxHeight = -1, int prefferedWidth = 0) {
            // Converts the path to a FileX and forwards.
            return setupAsImage(image, new FileX(imagePath), relativeWidth, maxHeight, prefferedWidth);
        }

        //is 'maxHeight = -1' -> uses automati height calculation
        private Image setupAsImage(GameObject image, FileX imagePath, float relativeWidth, float maxHeight = -1, int prefferedWidth = 0) {
            // maxHeight -1 selects the automatic height described in setupAsImage.
            Sprite sprite = IO.loadAsset<Sprite>(imagePath);
            return setupAsImage(image, sprite, relativeWidth, maxHeight, prefferedWidth);
        }

        // lifecycle stuff

        public GameObject newCloseButton(SimpleUiScreen ui, string closeText = "Close", Action onCloseCallback = null) {
            // The callback runs only when the screen agrees to save and close; a failed save
            // leaves the screen open and skips the callback.
            GameObject hor = newHorizontalPanel();
            hor.aEx_addChild(newButton(closeText, delegate {
                if (ui.saveAndCloseScreen()) {
                    if (onCloseCallback != null) {
                        onCloseCallback();
                    }
                }
            }));
            return hor;
        }

        /// <summary>
        /// Uses defaultPadding as the placer's distance to its target.
        /// </summary>
        public GameObject newTooltipContainer(int height, int width) {
            return newTooltipContainer(height, width, defaultPadding);
        }

        /// <summary>
        /// Creates an empty rect of the given size. Its TooltipPlacer is added one update later,
        /// after the caller has had a chance to put the container into the hierarchy.
        /// </summary>
        public GameObject newTooltipContainer(int height, int width, int targetPadding) {
            var tooltipContainer = new GameObject("TooltipContainer");
            var containerRect = tooltipContainer.aEx_GetOrAddComponent<RectTransform>();
            containerRect.SetHeight(height);
            containerRect.SetWidth(width);

            MonoCommandFactory.execOnNextUpdate(tooltipContainer, () => {
                var placer = tooltipContainer.aEx_GetOrAddComponent<TooltipPlacer>();
                placer.targetPadding = targetPadding;
            });

            return tooltipContainer;
        }

        /// <summary>
        /// Two equally wide buttons, cancel and primary action. Each callback runs only after its
        /// close call succeeds.
        /// </summary>
        public GameObject newCancelOkButtonsV2(SimpleUiScreen ui, string primaryActionText, Action onPrimaryActionCallback = null, string cancelText = "Cancel", Action onCancelCallback = null) {
            GameObject hor = newHorizontalPanel();

            var cancel = hor.aEx_addChild(newButton(cancelText, 1, delegate {
                if (ui.cancelAndCloseScreen()) {
                    onCancelCallback.InvokeIfNotNull();
                }
            }));
            // newButton's Image is its sliced background, so switching off fillCenter leaves only
            // the outline; the accent text then marks it as the secondary action.
            cancel.GetComponent<Image>().fillCenter = false;
            cancel.GetComponentInChildren<Text>().color = usedColors.colorAccent;

            // The primary button is filled with the accent color.
            var ok = hor.aEx_addChild(newButton(primaryActionText, 1, usedColors.colorAccent, delegate {
                if (ui.saveAndCloseScreen()) {
                    onPrimaryActionCallback.InvokeIfNotNull();
                }
            }));

            var textColor = ok.GetComponentInChildren<Text>().color;
            textColor = usedColors.colorButtonText;
            if (!ColorUtil.hasGoodContrastTo(textColor, usedColors.colorAccent)) {
                textColor = ColorUtil.getContrastVersionForColor(textColor);
            }

            return hor;
        }

        /// <summary>
        /// Borderless text buttons split the width 0.382 to 0.618 between cancel and ok.
        /// </summary>
        [Obsolete("Use newCancelOkButtonsV2 instead")]
        public GameObject newCancelOkButtons(SimpleUiScreen ui, string cancelText = "Cancel", string okText = "Ok", Action onOkCallback = null, Action onCancelCallback = null) {
            GameObject hor = newHorizontalPanel();

            hor.aEx_addChild(newBorderlessButton(cancelText, GOLDEN_CUT_SHORT_PART, usedColors.colorButtonText, delegate {
                if (ui.cancelAndCloseScreen()) {
                    if (onCancelCallback != null) {
                        onCancelCallback();
                    }
                }
            }));
            hor.aEx_addChild(newBorderlessButton(okText, GOLDEN_CUT_LONG_PART, delegate {
                if (ui.saveAndCloseScreen()) {
                    if (onOkCallback != null) {
                        onOkCallback();
                    }
                }
            }));

            return hor;
        }

        /// <summary>
        /// A two-column row of plain texts, split about 38 to 62 by default.
        /// </summary>
        public GameObject newKeyValuePair(string key, string value, float wKey = GOLDEN_CUT_SHORT_PART, float wValue = GOLDEN_CUT_LONG_PART) {
            GameObject row = newHorizontalPanel();

            row.aEx_addChild(newText(key, wKey));
            row.aEx_addChild(newText(value, wValue));

            return row;
        }

        /// <summary>
        /// An image of fixed height with an optional caption laid over its lower left corner. A
        /// RectMask2D on the container clips an image that is larger than it.
        /// </summary>
        public GameObject newImage(FileX imagePath, string imageCaption, float imageHeightInPx, UnityAction<GameObject> onClick = null, float relativeWidth = 1) {
            GameObject imageContainer = new GameObject("ImageContainer");
            applyLayoutElem(imageContainer, relativeWidth, imageHeightInPx);

            imageContainer.aEx_GetOrAddComponent<RectMask2D>();

            GameObject image = new GameObject("Image");
            initTransformStretchStretchV2(image);
            // setupAsImage runs before the image is added to the container, so its first fit finds
            // no parent and the fit one update later sizes it inside the container.
            setupAsImage(image, imagePath, relativeWidth);

            imageContainer.aEx_addChild(image);

            if (onClick != null) {
                // The click handler sits on the container, so both the image and the caption
                // react.
                setOnClick(imageContainer, onClick);
            }

            if (!imageCaption.isNullOrEmpty()) {
                GameObject imageCation = new GameObject("ImageCaption");
                imageContainer.aEx_addChild(imageCation);
                initTransformStretchStretchV2(imageCation);

                // offsetMin moves the caption's lower left corner in by defaultPadding on both
                // axes.
                imageCation.aEx_GetOrAddComponent<RectTransform>().offsetMin = new Vector2(defaultPadding, defaultPadding); //padding from borders

                setupAsText(imageCation, imageCaption, usedColors.colorContrastToBackground, defaultSubcaptionFontSize, TextAnchor.LowerLeft, true);

                // A Shadow keeps the caption readable on bright images.
                imageCation.aEx_GetOrAddComponent<Shadow>().effectColor = usedColors.colorShadows; //little shadow
            }

            return imageContainer;
        }

        /// <summary>
        /// Uses the palette's primary color as the bar color.
        /// </summary>
        public GameObject newActionbar(SimpleUiScreen ui, string title, TextAnchor titlePos = TextAnchor.MiddleLeft) {
            return newActionbar(ui, title, usedColors.colorPrimary, titlePos);
        }

        public GameObject newActionbar(SimpleUiScreen ui, string title, Color actionbarBgColor, TextAnchor titlePos = TextAnchor.MiddleLeft) {
            return newActionbar(title, actionbarBgColor, ui, true, titlePos);
        }

        /// <summary>
        /// Passes enforceBackButton through, so the back button can be shown even on the first
        /// screen.
        /// </summary>
        public GameObject newActionbar(SimpleUiScreen ui, string title, bool enforceBackButton) {
            return newActionbar(title, usedColors.colorPrimary, ui, true, TextAnchor.MiddleLeft, enforceBackButton);
        }

        /// <summary>
        /// Horizontal bar with an optional back button, the title and a colored background with
        /// shadows pointing along shadowDirectionX and shadowDirectionY.
        /// </summary>
        public GameObject newActionbar(string title, Color actionbarColor, SimpleUiScreen ui, bool showBackButton = true, TextAnchor titlePos = TextAnchor.MiddleLeft, bool enforceBackButton = false,
                                       float shadowDirectionX = 0, float shadowDirectionY = 1) {
            GameObject horizontalPanel = newHorizontalPanel();

            if (showBackButton || enforceBackButton) {
                if (ui != null) {
                    // Shown when enforced or when the screen already knows a previous screen.
                    if (enforceBackButton || ui.hasPreviousScreen()) {
                        horizontalPanel.aEx_addChild(newDefaultBackButton(ui, enforceBackButton), false, true);
                    }
                    else {
                        // The deferred call goes through newDefaultBackButton again, which returns
                        // null if there is still no previous screen and no enforcement.
                        MonoCommandFactory.execOnNextUpdate(horizontalPanel, () => { horizontalPanel.aEx_addChild(newDefaultBackButton(ui, enforceBackButton), false, true); }); //ui don't knows yet  if it has a previous screen; so after one frame we can check again
                    }
                }
            }

            var titleColor = usedColors.colorContrastToPrimary;
            // The title takes 1 - defaultRelativeIconWidth, 0.88 by default, and is as tall as a
            // default element.
            horizontalPanel.aEx_addChild(newTextCaption(title, titleColor, alignment: titlePos, relativeWidth: 1 - defaultRelativeIconWidth, preferredHeight: defaultElementHeight));

            Image actionBarBg = horizontalPanel.aEx_GetOrAddComponent<Image>();
            addShadows(horizontalPanel, shadowCount, shadowDirectionX, shadowDirectionY);
            actionBarBg.color = actionbarColor;

            return horizontalPanel;
        }

        [Obsolete("Dont use this method, instead create a OnCancelListener and add it to the UI, otherwise cancel events like the physical back-button of the device will behave different to the virtual Back Button!")]
        public GameObject newDefaultBackButton(SimpleUiScreen ui, bool enforceBackButton = false) {
            // Returns null when there is no previous screen and the button isn't enforced; callers
            // must handle that. A click cancels and closes the screen.
            if (!enforceBackButton && !ui.hasPreviousScreen()) {
                return null;
            }

            return newDefaultBackButton(delegate {
                ui.cancelAndCloseScreen();
            });
        }
        
        [Obsolete("Dont use this method, instead create a OnCancelListener and add it to the UI, otherwise cancel events like the physical back-button of the device will behave different to the virtual Back Button!")]
        public GameObject newDefaultBackButton(UnityAction<GameObject> onBackClicked) {
            // A back icon with shadow that runs onBackClicked.
            return newIcon("RenraVo/SimpleUi/Icons/white/toolbar/backWithoutRing", onBackClicked);
        }
        
        /// <summary>
        /// Forwards with shadowCount.
        /// </summary>
        [Obsolete("use the addShadows-method instead and specify the nr of shaddows")]
        public GameObject addShadow(GameObject target, float shadowDirectionX = 1f, float shadowDirectionY = 1f) {
            return addShadows(target, shadowCount, shadowDirectionX, shadowDirectionY);
        }

        /// <summary>
        /// Stacks count Shadow components with growing offsets in the palette's shadow color. It
        /// does nothing when the target already has any Shadow, so repeated calls never add more.
        /// </summary>
        public GameObject addShadows(GameObject target, int count, float shadowDirectionX = 1f, float shadowDirectionY = 1f) {
            if (target.GetComponent<Shadow>() != null) {
                return target;
            }

            for (int i = 0; i < count; i++) {
                var shadow = (Shadow) target.AddComponent(typeof(Shadow));
                // Shadow i gets an x offset of dirX times 0.9 * i with alternating sign, and a y
                // offset of dirY times (-1 - 0.5 * i). Example: count 3 with both directions 1
                // gives (0, -1), (-0.9, -1.5) and (1.8, -2).
                float randIndicator = (1 + ((i % 2) * -2)) * 0.9f * i;
                float shadowSizeDecrease = -1.0f - (0.5f * i);
                shadow.effectDistance = new Vector2(shadowDirectionX * randIndicator, shadowDirectionY * shadowSizeDecrease);
                shadow.effectColor = usedColors.colorShadows;
            }

            return target;
        }

        /// <summary>
        /// Both V2 helpers offset the shadow right and down by size; they differ only in their
        /// defaults for outline and alpha.
        /// </summary>
        public UIEffect addShaddowV2Outline(GameObject target, int size = 10, bool outline = true, float alpha = 0.25f) {
            return addShaddowV2(target, new Vector2(size, -size), outline, alpha);
        }

        public UIEffect addShaddowV2LeftBottom(GameObject target, int size = 10, bool outline = false, float alpha = 0.5f) {
            return addShaddowV2(target, new Vector2(size, -size), outline, alpha);
        }

        /// <summary>
        /// Puts a blurred black shadow with the given alpha on the first Image found in target or
        /// its children. Without such an Image the lookup gives null and the call throws.
        /// </summary>
        public UIEffect addShaddowV2(GameObject target, Vector2 size, bool outline, float alpha) {
            var uiEffect = ((Component) target.GetComponentInChildren<Image>()).gameObject.aEx_GetOrAddComponent<UIEffect>();
            uiEffect.shadowMode = outline ? UIEffect.ShadowMode.Outline : UIEffect.ShadowMode.Shadow;
            var c = Color.black;
            c.a = alpha;
            uiEffect.shadowColor = c;
            uiEffect.blurMode = UIEffect.BlurMode.Medium;
            uiEffect.shadowBlur = 2.6f;
            uiEffect.effectDistance = size;

            return uiEffect;
        }

        /// <summary>
        /// Left-aligned body text with best fit; it has full relative weight and its height comes
        /// from its content.
        /// </summary>
        public GameObject newText(string textString, float relativeWidth = 1) {
            // The object name holds at most 13 characters of the text; see getFirstCharsOf.
            GameObject target = new GameObject("Text '" + getFirstCharsOf(textString) + "'");

            setupAsText(target, textString, -1, TextAnchor.MiddleLeft);
            applyLayoutElem(target, relativeWidth, -1);

            return target;
        }

        /// <summary>
        /// Uses the palette's contrast color.
        /// </summary>
        public GameObject newTextCaption(string textString, int fontSize = -1, TextAnchor alignment = TextAnchor.MiddleCenter, float relativeWidth = 1f) {
            return newTextCaption(textString, fontSize, alignment, usedColors.colorContrastToBackground, relativeWidth);
        }

        /// <summary>
        /// The public overload with a color always removes the top and bottom padding.
        /// </summary>
        public GameObject newTextCaption(string textString, Color textColor, int fontSize = -1, TextAnchor alignment = TextAnchor.MiddleCenter, float relativeWidth = 1f,
                                         float preferredHeight = -1) {
            return newTextCaption(textString, fontSize, alignment, textColor, relativeWidth, true, preferredHeight);
        }

        /// <summary>
        /// Wraps the caption Text in a vertical panel so it gets the panel's content-sized height.
        /// A negative fontSize selects defaultCaptionFontSize, 16 by default; preferredHeight -1
        /// leaves the height to the content.
        /// </summary>
        private GameObject newTextCaption(string textString, int fontSize, TextAnchor alignment, Color captionColor, float relativeWidth = 1f, bool removeTopBottomPadding = true, float preferredHeight = -1) {
            if (fontSize < 0) {
                fontSize = defaultCaptionFontSize;
            }

            //just wrap inside vert panel
            GameObject vertPanel = newVerticalPanel();

            GameObject caption = vertPanel.aEx_addChild(new GameObject("Caption"));

            var text = setupAsText(caption, textString, captionColor, fontSize, alignment);

            applyLayoutElem(vertPanel, relativeWidth, preferredHeight);

            if (removeTopBottomPadding) {
                RectOffset rectOffset = vertPanel.GetComponent<LayoutGroup>().padding;
                rectOffset.top = 0;
                rectOffset.bottom = 0;
            }
            return vertPanel;
        }

        /// <summary>
        /// Shortens the text to nrOfChars and appends ".." only when something was cut off.
        /// Example: "ABCDEFGHIJKLMNOP" gives "ABCDEFGHIJKLM.."; a text of 13 characters or fewer
        /// comes back unchanged, and null or empty is returned as is.
        /// </summary>
        private string getFirstCharsOf(string textString, int nrOfChars = 13) {
            if (textString.isNullOrEmpty()) {
                return textString;
            }

            if (textString.Length < nrOfChars) {
                nrOfChars = textString.Length;
            }

            string newString = textString.Substring(0, nrOfChars);
            if (textString.Length > nrOfChars) {
                newString += "..";
            }

            return newString;
        }

        //Warning caption gets captionColor
        public GameObject newWarningText(string text, float iconWeight = -1.0f, TextAnchor alignment = TextAnchor.MiddleCenter) {
            // Uses the palette's warning text color.
            return newWarningText(text, usedColors.colorWarningText, iconWeight, alignment);
        }

        //Warning caption gets captionColor
        public GameObject newWarningText(string text, Color warningColor, float iconWeight = -1.0f, TextAnchor alignment = TextAnchor.MiddleCenter) {
            // The row starts with the warning icon and its text, laid out by newTextWithImage.
            var warningTextWithBg = newTextWithImage("RenraVo/SimpleUi/Icons/white/ic_warning", text, iconWeight, alignment);

            // Tints every graphic in the row, the icon and the text alike, with warningColor.
            Graphic[] allGraphics = warningTextWithBg.GetComponentsInChildren<Graphic>();
            foreach (var graphic in allGraphics) {
                graphic.color = warningColor;
            }

            // The background Image is added after the tint loop; added earlier, it would be found
            // by GetComponentsInChildren and tinted too.
            Image bg = warningTextWithBg.aEx_GetOrAddComponent<Image>();
            bg.color = usedColors.colorWarningBackground;

            return warningTextWithBg;
        }

        /// <summary>
        /// Horizontal row of an icon and a text. The icon gets iconWeight, by default
        /// defaultRelativeIconWidth, with defaultElementHeight as its maximum height and shadows;
        /// the text gets 1 - iconWeight.
        /// </summary>
        public GameObject newTextWithImage(string iconPath, string text, float iconWeight = -1.0f, TextAnchor alignment = TextAnchor.MiddleCenter, int padding = 8, int spacing = 8) {
            if (iconWeight < 0) {
                iconWeight = defaultRelativeIconWidth;
            }

            //just wrap inside vert panel
            GameObject hor = newHorizontalPanel(padding, spacing, alignment);

            var img = hor.aEx_addChild(newImage(iconPath, iconWeight, null, defaultElementHeight));
            addShadows(img, elemShadowCount);

            hor.aEx_addChild(newText(text, 1 - iconWeight));

            return hor;
        }

        //iconWeight defines backgroundimage width (relative to *current* width, e.g. width should be dependent to height), 1 default is 1.0 - 0.618 = 0.382
        // <= 0 == wrap_content
        public GameObject newButtonWithImage(string iconPath, string text, UnityAction<GameObject> clickAction, float iconWeight = -1, float relativeWidth = 1, bool useShadowOnImage = true) {
            // The third out value is the text object, colored in the palette's button text color.
            iconWeight = setupButtonWithImage(iconPath, text, clickAction, iconWeight, relativeWidth, useShadowOnImage, out GameObject wrapper, out GameObject button, out GameObject text2);
            
            text2.GetComponent<Text>().color = usedColors.colorButtonText;

            return wrapper;
        }

        public GameObject newButtonWithImage(string iconPath, string text, UnityAction<GameObject> clickAction, Color foregroundColor, float iconWeight = -1, float relativeWidth = 1, bool useShadowOnImage = true) {
            // The second out value is the icon; both icon and text are tinted foregroundColor.
            iconWeight = setupButtonWithImage(iconPath, text, clickAction, iconWeight, relativeWidth, useShadowOnImage, out GameObject wrapper, out GameObject button, out GameObject text2);
            
            button.GetComponent<Image>().color = foregroundColor;
            text2.GetComponent<Text>().color = foregroundColor;

            return wrapper;
        }

        /// <summary>
        /// Shared builder behind newButtonWithImage. The out values are the wrapper, the icon and
        /// the text object, and the effective icon weight is returned.
        /// </summary>
        private float setupButtonWithImage(string iconPath, string text, UnityAction<GameObject> clickAction, float iconWeight, float relativeWidth, bool useShadowOnImage, out GameObject wrapper, out GameObject i, out GameObject b) {
            if (iconWeight < 0) {
                iconWeight = defaultRelativeIconWidth;
            }

            float preferredHeight = defaultElementHeight;
            wrapper = new GameObject("Button " + text);
            applyLayoutElem(wrapper, relativeWidth, preferredHeight);

            // A transparent button background keeps its Image but disables it, so the button stays
            // clickable without drawing a background.
            bool hasColor = usedColors.colorButtonBg.a > 0;
            Image bg = setBackground(wrapper, defaultButtonBg, usedColors.colorButtonBg);
            if (!hasColor) {
                bg.enabled = false;
            }
            setOnClick(wrapper, clickAction);

            addShadows(wrapper, elemShadowCount);

            GameObject hor = wrapper.aEx_addChild(newHorizontalPanel());
            // childForceExpandHeight lets icon and text take the row's full height.
            hor.GetComponent<HorizontalLayoutGroup>().childForceExpandHeight = true;
            applyLayoutElem(hor, 1, preferredHeight);

            // The icon's height is capped at the button's preferred height.
            i = hor.aEx_addChild(newImage(iconPath, iconWeight, null, preferredHeight));
            if (useShadowOnImage) {
                addShadows(i, elemShadowCount);
            }

            // The text takes the weight the icon leaves, 1 - iconWeight.
            b = hor.aEx_addChild(newText(text, 1 - iconWeight));
            return iconWeight;
        }
        
        /// <summary>
        /// Colors the text with the palette's contrast color.
        /// </summary>
        private Text setupAsText(GameObject target, string text, int fontSize = -1, TextAnchor alignment = TextAnchor.MiddleLeft, bool resizeTextForBestFit = true) {
            return setupAsText(target, text, usedColors.colorContrastToBackground, fontSize, alignment, resizeTextForBestFit);
        }

        //for fontsize 0 == no autoResize
        private Text setupAsText(GameObject target, string text, Color color, int fontSize = -1, TextAnchor alignment = TextAnchor.MiddleLeft, bool resizeTextForBestFit = true) {
            // Configures a Text with defaultFont and the given color and alignment. A negative
            // size selects defaultFontSize.
            Text textCom = target.aEx_GetOrAddComponent<Text>();
            textCom.text = text;
            textCom.font = defaultFont;
            textCom.alignment = alignment;
            textCom.color = color;
            if (fontSize < 0) {
                fontSize = defaultFontSize;
            }
            textCom.fontSize = fontSize;

            // Best fit ranges from MIN_TEXT_SIZE up to the font size; for example 16 gives 12 to
            // 16. Size 0 or resizeTextForBestFit false leaves the best-fit setting untouched.
            if (fontSize != 0 && resizeTextForBestFit) {
                textCom.resizeTextForBestFit = true;
                textCom.resizeTextMaxSize = fontSize;
                textCom.resizeTextMinSize = MIN_TEXT_SIZE;
            }
            return textCom;
        }
        
        /// <summary>
        /// Checkbox sprites: a filled check shown when on and a thin frame as background.
        /// </summary>
        public GameObject newCheckbox(string textString, bool currentValue, Func<bool, bool> callback, Func<bool, bool> onValueChanged = null) {
            return newCheckbox(textString, currentValue, callback, "RenraVo/MaterialUi/Images/Checkbox/checkbox_200%", "RenraVo/MaterialUi/Images/Checkbox/checkboxframe_thin_200%", onValueChanged);
        }

        /// <summary>
        /// Same builder with a dot and a ring; grouping radio buttons is done separately by
        /// setupAsToggleRadioGroup.
        /// </summary>
        public GameObject newRadioButton(string textString, bool currentValue, Func<bool, bool> callback, Func<bool, bool> onValueChanged = null) {
            return newCheckbox(textString, currentValue, callback, "RenraVo/MaterialUi/Images/Radio/radio_dot_200%", "RenraVo/MaterialUi/Images/Radio/radio_ring_200%", onValueChanged);
        }

        //min width is image size, max width is whole width
        //returns horizontal panel with toggle plus text
        public GameObject newCheckbox(string textString, bool currentValue, Func<bool, bool> callback, string ic_checkedState, string ic_uncheckedState, Func<bool, bool> onValueChanged = null) {
            // Returns a horizontal row carrying the Toggle itself, so clicks anywhere on the row
            // toggle it.
            GameObject hor = newHorizontalPanel();

            Toggle myToggle = hor.aEx_GetOrAddComponent<Toggle>();
            setupToggle(myToggle, currentValue, callback, onValueChanged);
            myToggle.setTransitionColors(usedColors.colorButtonBg, usedColors.colorAccent);

            // The text is added only when it is non-null.
            if (textString != null) {
                hor.aEx_addChild(newText(textString));
            }

            GameObject bg = hor.aEx_GetOrAddChild("ToggleBackground");
            var bgTrans = bg.aEx_GetOrAddComponent<RectTransform>();
            bgTrans.aEx_setScale(1);
            initAsHorizontalLayoutGroup(bg, 0, 0);

            // The unchecked frame is the toggle's target graphic, at weight 0.11.
            myToggle.targetGraphic = setupAsImage(bg, ic_uncheckedState, 0.11f);

            GameObject checkmark = bg.aEx_GetOrAddChild("Checkmark");
            var checkmarkImage = setupAsImage(checkmark, ic_checkedState, 0.1f);
            var checkmarkTrans = checkmark.aEx_GetOrAddComponent<RectTransform>();
            // The checkmark is a child of the frame, at weight 0.1 and scaled to 90 percent of it;
            // as the toggle's graphic it is only visible while the toggle is on.
            checkmarkTrans.aEx_setScale(0.90f);

            checkmarkImage.color = usedColors.colorButtonBg;
            myToggle.graphic = checkmarkImage;

            return hor;
        }

        //use this method to customize the status handling of your checkbox if you can't use a foreign callback-api, if there is a foreign callback api use it!
        public static void setupToggle(Toggle toggle, bool currentValue, Func<bool, bool> callback, Func<bool, bool> onValueChanged = null) {
            // Sets the initial state, installs save handling and hands onValueChanged to
            // setOnValueChangedAction.
            if (toggle.isOn != currentValue) {
                toggle.isOn = currentValue;
            }

            if (callback != null) {
                //save handling
                var onSaveListener = toggle.gameObject.aEx_GetOrAddComponent<OnSaveListener>();
                // Saving reports success without calling callback when the state equals
                // currentValue from setup time; otherwise it returns callback's result. Example:
                // set up with true, then unchecked: the save calls callback(false). Checked again
                // before saving: no call.
                onSaveListener.onSave = delegate {
                    return currentValue == toggle.isOn ? true : callback(toggle.isOn);
                };
            }

            toggle.setOnValueChangedAction(onValueChanged);
        }

        ///
        /// V2 Versions of UiElems
        ///

        public GameObject newCheckboxV2(string textString, bool currentValue, Func<bool, bool> callback, Func<bool, bool> onValueChanged = null) {
            // Loads the checkbox prefab; without text the prefab itself is returned, already wired
            // through setupToggle.
            GameObject checkBox = IO.loadPrefab("RenraVo/SimpleUi/UiPrefabs/DefaultCheckBoxV2");
            Toggle toggle = checkBox.GetComponent<Toggle>();
            setupToggle(toggle, currentValue, callback, onValueChanged);
            if (textString == null) {
                return checkBox;
            }
            // With text, a row holds the text and the checkbox; the OnSaveListener stays on the
            // checkbox object.
            GameObject horPanel = newHorizontalPanel();
            horPanel.aEx_addChild(newText(textString));
            horPanel.aEx_addChild(checkBox);
            // The row gets a Toggle created by CopyCloneInto, with a
            // NonDrawingRaycastTargetGraphic as its target graphic.
            Toggle toggle2 = toggle.CopyCloneInto<Toggle>(horPanel);
            toggle2.targetGraphic = horPanel.aEx_GetOrAddComponent<NonDrawingRaycastTargetGraphic>();

            return horPanel;
        }


        //min width is image size, max width is whole width
        //returns horizontal panel with text plus input input
        [Obsolete("Use v2 instead!")]
        public GameObject newInputField(string name, float relativeWidth, string currentValue, Func<string, bool> onSaveCallback, UnityAction<string> onValueChanged = null) {
            // A fixed-height wrapper holding the field built by setupAsInputFieldMaterialUi.
            GameObject wrapper = new GameObject("InputField");
            setupAsInputFieldMaterialUi(wrapper, name, currentValue, onSaveCallback, onValueChanged);
            applyLayoutElem(wrapper, relativeWidth, defaultElementHeight);

            return wrapper;
        }


        [Obsolete("Use v2 instead!")]
        public GameObject newInputFieldV1_5(string name, float relativeWidth, string currentValue, Func<string, bool> onSaveCallback, UnityAction<string> onValueChanged = null,
                                            InputField.ContentType contentType = InputField.ContentType.Autocorrected) {
            // A label above an outlined row that holds the editable text.
            var verticalPanel = newVerticalPanel();
            verticalPanel.aEx_addChild(newText(name, relativeWidth));

            var inner = verticalPanel.aEx_addChild(newHorizontalPanel(4, defaultSpacing, TextAnchor.MiddleCenter));
            RectOffset horizontalPadding = inner.GetComponent<HorizontalLayoutGroup>().padding;
            horizontalPadding.left = 16;
            horizontalPadding.right = 16;

            GameObject input = inner.aEx_addChild(newText(currentValue, relativeWidth));
            // The row gets the sliced default button background without its center, drawn in the
            // contrast color.
            setBackgroundToNonFilledDefaultButtonBg(inner, usedColors.colorContrastToBackground);

            // The InputField sits on the Text object itself, and that Text is its textComponent.
            InputField inField = input.aEx_GetOrAddComponent<InputField>();
            inField.textComponent = input.GetComponentInChildren<Text>(); //assign text as input text, because for InputField it is empty by default
            inField.transition = Selectable.Transition.None; //otherwise might cause problems with highlightening
            inField.contentType = contentType;
            inField.shouldHideMobileInput = false;
            if (!currentValue.isNullOrEmpty()) {
                inField.text = currentValue;
            }
            if (onValueChanged != null) {
                inField.onValueChanged.AddListener(onValueChanged);
            }
            setupSaveListenerForInputField(inField, currentValue, onSaveCallback);

            applyLayoutElem(input, relativeWidth, defaultElementHeight);

            return verticalPanel;
        }
        
        public GameObject newInputFieldV2(string name, float relativeWidth, string currentValue, Func<string, bool> onSaveCallback, UnityAction<string> onValueChanged = null, InputField.ContentType contentType = InputField.ContentType.Autocorrected) {
            // Loads the input field prefab; the prefab must contain an InputField whose
            // placeholder is a Text, since it is cast below.
            GameObject panel = IO.loadPrefab("RenraVo/SimpleUi/UiPrefabs/DefaultInputField");
            LayoutElement layoutElement = panel.aEx_GetOrAddComponent<LayoutElement>();
            layoutElement.flexibleWidth = relativeWidth;
            layoutElement.preferredHeight = defaultElementHeight;
            
            InputField inField = panel.GetComponentInChildren<InputField>();
            // The name is shown as placeholder text, not as a separate label.
            Text placeholderText = (Text) inField.placeholder;
            placeholderText.text = name;
            if (!currentValue.isNullOrEmpty()) {
                inField.text = currentValue;
            }
            inField.contentType = contentType;
            if (onValueChanged != null) {
                inField.onValueChanged.AddListener(onValueChanged);
            }
            
            setupSaveListenerForInputField(inField, currentValue, onSaveCallback);
            return panel;
        }

        /// <summary>
        /// Attaches save handling only when a callback exists.
        /// </summary>
        public static void setupSaveListenerForInputField(InputField inputField, string oldValue, Func<string, bool> onSaveCallback) {
            if (onSaveCallback != null) {
                var onSaveListener = inputField.gameObject.aEx_GetOrAddComponent<OnSaveListener>();
                onSaveListener.onSave = delegate {
                    //if content doesnt have changed, save was successfull
                    if (!inputField.text.isNullOrEmpty() && oldValue == inputField.text) {
                        // Unchanged non-empty text reports success without the callback. Empty
                        // text always goes to the callback, even when oldValue was empty too, so
                        // the callback decides about empty input.
                        return true;
                    }
                    return onSaveCallback(inputField.text);
                };
            }
        }

        /// <summary>
        /// Outlined background: the default button sprite without its center.
        /// </summary>
        public void setBackgroundToNonFilledDefaultButtonBg(GameObject horizontalPanel, Color backgroundColor) {
            Image horImage = setBackground(horizontalPanel, defaultButtonBg, backgroundColor);
            horImage.fillCenter = false; //for non-filled variants use a more low Border
        }

        /// <summary>
        /// Builds the older underlined input field inside outerWrapper, inset by 8 on all sides. It
        /// consists of a label, the input text filling the field and a display text with a black
        /// underline and an active line.
        /// </summary>
        private void setupAsInputFieldMaterialUi(GameObject outerWrapper, string name, string currentValue, Func<string, bool> onSaveCallback, UnityAction<string> onValueChanged = null) {
            GameObject src = outerWrapper.aEx_addChild(new GameObject("MaterialInputField"));
            var rect = src.aEx_GetOrAddComponent<RectTransform>()
                           .aEx_init(0.5f, 0.5f, 0, 0, 1, 1)
                           .aEx_setLeftRightTopBottom(8);

            GameObject label = src.aEx_addChild(new GameObject("Placeholder"));

            // The label row is 20 high and all texts use 80 percent of that, 16 points, without
            // best fit.
            int preferredHeight = 20;
            int fontSize = (int) (preferredHeight * 0.8f);
            float lableScale = 1;
            // The label is anchored to the top edge across the full width and extends 20 pixels
            // down.
            var labelRect = label.aEx_GetOrAddComponent<RectTransform>()
                                 .aEx_init(0, 1, 0, 1, 1, 1)
                                 .aEx_setLeftRightTopBottom(0, 0, 0, -preferredHeight);
            var labelText = setupAsText(label, name, fontSize, TextAnchor.UpperLeft, false);

            GameObject textField = src.aEx_addChild(new GameObject("InputText (do not modify)"));
            initTransformStretchStretch(textField);
            // The Text that the InputField writes into; rich text is off so typed markup is shown
            // literally.
            Text textFieldText = setupAsText(textField, string.Empty, fontSize: 0, alignment: TextAnchor.UpperLeft,
                                             resizeTextForBestFit: false);
            textFieldText.supportRichText = false;

            GameObject display = src.aEx_addChild(new GameObject("DisplayText"));
            var displayRect = display.aEx_GetOrAddComponent<RectTransform>()
                                     .aEx_init(0.5f, 1, 0, 0, 1, 1);
            var displayText = setupAsText(display, string.Empty, fontSize, TextAnchor.UpperLeft, false);

            GameObject line = display.aEx_addChild(new GameObject("Line"));
            var lineRect = line.aEx_GetOrAddComponent<RectTransform>().aEx_init(0.5f, 0, 0, 0, 1, 0);
            // The underline is 1 pixel high, placed at 20 * lableScale.
            lineRect.aEx_setHeightPosYWidthPosX(1, preferredHeight * lableScale, 0, 0);
            Image lineImage = line.aEx_GetOrAddComponent<Image>();
            lineImage.color = Color.black;

            GameObject activeLine = line.aEx_addChild(new GameObject("ActiveLine"));
            // The active line starts with an x scale of 0, which collapses it to zero width.
            var activeLineRect = activeLine.aEx_GetOrAddComponent<RectTransform>().aEx_init(0.5f, 0.5f, 0.5f, 0, 0.5f, 0)
                                           .aEx_setHeightPosYWidthPosX(3, 1, 0, 0)
                                           .aEx_setScale(0, 1, 1);
            Image activeLineImage = activeLine.aEx_GetOrAddComponent<Image>();
            activeLineImage.color = Color.white;

            var input = src.aEx_GetOrAddComponent<InputField>();
            src.aEx_GetOrAddComponent<InputFieldConfig>();
            input.transition = Selectable.Transition.None;
            input.textComponent = textFieldText;
            input.shouldHideMobileInput = false;
            if (currentValue != null) {
                input.text = currentValue;
            }

            if (onValueChanged != null) {
                input.onValueChanged.AddListener(onValueChanged);
            }

            if (onSaveCallback != null) {
                src.aEx_GetOrAddComponent<OnSaveListener>().onSave = delegate {
                    // This compares with currentValue as passed: an initial null and an empty
                    // field count as a change, so the callback runs.
                    if (currentValue == input.text) { //no reason do save anything
                        return true;
                    }

                    return onSaveCallback(input.text);
                };
            }
        }

        /// <summary>
        /// Multi-line field: the Text and the InputField sit on the same object, with a placeholder
        /// child in the weak contrast color and a 1-pixel black line along the bottom.
        /// </summary>
        public GameObject newInputFieldMultiLine(string name, float relativeWidth, string currentValue, Func<string, bool> onSaveCallback, UnityAction<string> onValueChanged = null) {
            GameObject src = new GameObject("InputField");
            applyLayoutElem(src, relativeWidth, -1);

            var rt = setupAsText(src, string.Empty, fontSize: defaultFontSize, alignment: TextAnchor.UpperLeft, resizeTextForBestFit: false);
            rt.supportRichText = false;

            InputField input = src.aEx_GetOrAddComponent<InputField>();

            GameObject label = src.aEx_addChild(new GameObject("PlaceHolder Text: " + name));
            initTransformStretchStretch(label);
            Text labelText = setupAsText(label, name, alignment: TextAnchor.UpperLeft, resizeTextForBestFit: false);
            labelText.color = usedColors.colorWeakContrastToBackground;

            GameObject line = src.aEx_addChild(new GameObject("Line"));
            RectTransform lineRect = line.aEx_GetOrAddComponent<RectTransform>().aEx_initStretchBottom();
            lineRect.sizeDelta = new Vector2(lineRect.sizeDelta.x, 1);
            Image lineImage = line.aEx_GetOrAddComponent<Image>();
            lineImage.color = Color.black;

            // The placeholder shows name until text is entered; MultiLineNewline makes Enter
            // insert line breaks.
            input.placeholder = labelText;
            input.textComponent = rt;
            input.lineType = InputField.LineType.MultiLineNewline;
            if (currentValue != null) {
                input.text = currentValue;
            }

            input.onValueChanged.AddListener(delegate(string newValue) {
                // The InputField names its caret object after itself plus " Input Caret" and
                // places it next to itself, so this lookup depends on src keeping the name
                // "InputField".
                src.aEx_GetParent().aEx_GetChild("InputField Input Caret").aEx_destroy(); //hack to force text update :( 
                if (onValueChanged != null) {
                    onValueChanged(newValue);
                }
            });

            // Same rule as in setupAsInputFieldMaterialUi: only text that differs from
            // currentValue reaches the callback.
            if (onSaveCallback != null) {
                src.aEx_GetOrAddComponent<OnSaveListener>().onSave = delegate {
                    if (currentValue == input.text) { //no reason do save anything
                        return true;
                    }

                    return onSaveCallback(input.text);
                };
            }

            return src;
        }

        /// <summary>
        /// Places a 3D object in a UI cell: scales it so its largest bounds extent equals
        /// preferredHeight and then centers it. Example: bounds of 2 x 4 x 1 and a height of 32
        /// give a scale of 8.
        /// </summary>
        public GameObject newUiWrapperFor3dObject(GameObject objWith3dShape, float relativeWidth, float preferredHeight) {
            var uiWrapper = new GameObject();
            applyLayoutElem(uiWrapper, relativeWidth, preferredHeight);
            //put template in ui, as child of wrapper
            uiWrapper.aEx_addChild(objWith3dShape);

            //scale down
            Bounds bounds = objWith3dShape.aEx_getBounds(false);
            float biggestSize = bounds.size.x;
            if (bounds.size.y > biggestSize) {
                biggestSize = bounds.size.y;
            }
            if (bounds.size.z > biggestSize) {
                biggestSize = bounds.size.z;
            }
            var transform = objWith3dShape.aEx_GetOrAddComponent<RectTransform>();
            // Zero-size bounds make this a division by zero, so the object needs visible extent.
            transform.aEx_setScale(preferredHeight / biggestSize);
            //center it
            bounds = objWith3dShape.aEx_getBounds(false);
            // The bounds are measured again after scaling, and the object is moved by their
            // negated center so it sits on the wrapper's origin.
            transform.localPosition = -bounds.center;
            return uiWrapper;
        }

        /// <summary>
        /// Full relative width, accent-colored text.
        /// </summary>
        public GameObject newBorderlessButton(string textOnButton, UnityAction<GameObject> command) {
            return newBorderlessButton(textOnButton, 1, command);
        }

        public GameObject newBorderlessButton(string textOnButton, float relativeWidth, UnityAction<GameObject> command) {
            return newBorderlessButton(textOnButton, relativeWidth, usedColors.colorAccent, command);
        }

        /// <summary>
        /// A normal button whose background Image is disabled, leaving only colored text that is
        /// still clickable.
        /// </summary>
        public GameObject newBorderlessButton(string textOnButton, float relativeWidth, Color textColor, UnityAction<GameObject> command) {
            var button = newButton(textOnButton, relativeWidth, command);
            button.GetComponent<Image>().enabled = false;
            button.GetComponentInChildren<Text>().color = textColor;
            return button;
        }

        public GameObject newButton(string textOnButton, UnityAction<GameObject> command) {
            return newButton(textOnButton, 1, command);
        }

        public GameObject newButton(string textOnButton, float relativeWidth, UnityAction<GameObject> command) {
            return newButton(textOnButton, relativeWidth, usedColors.colorButtonBg, command);
        }

        /// <summary>
        /// Button with background, centered text and click handler, elemShadowCount shadows and
        /// defaultElementHeight as its preferred height.
        /// </summary>
        public GameObject newButton(string textOnButton, float relativeWidth, Color buttonBgColor, UnityAction<GameObject> command) {
            GameObject girlfriend = new GameObject("Button:" + textOnButton);
            setupAsButton(girlfriend, textOnButton, buttonBgColor, command);
            addShadows(girlfriend, elemShadowCount);
            applyLayoutElem(girlfriend, relativeWidth, defaultElementHeight);
            return girlfriend;
        }

        private void setupAsButton(GameObject target, string textOnButton, Color buttonBgColor, UnityAction<GameObject> command) {
            // A fully transparent color keeps the background Image but disables it, so raycasts
            // and layout behave like a visible button.
            bool hasColor = buttonBgColor.a > 0;

            Image bg = setBackground(target, defaultButtonBg, buttonBgColor);
            if (!hasColor) {
                bg.enabled = false;
            }

            var textWrapper = target.aEx_addChild(new GameObject("ButtonText"));
            initTransformStretchStretchV2(textWrapper);
            // The palette's button text color is used unless it lacks contrast to the background,
            // in which case ColorUtil supplies a contrasting version.
            Color textColor = usedColors.colorButtonText;
            if (!ColorUtil.hasGoodContrastTo(textColor, buttonBgColor)) {
                textColor = ColorUtil.getContrastVersionForColor(textColor);
            }
            setupAsText(textWrapper, textOnButton, textColor, alignment: TextAnchor.MiddleCenter, resizeTextForBestFit: true);

            setOnClick(target, command);
        }

        /// <summary>
        /// Loads the sprite and applies it as a sliced background in backgroundColor. When the
        /// sprite can't be loaded it returns null and leaves target untouched.
        /// </summary>
        private Image setBackground(GameObject target, string backgroundImage, Color backgroundColor) {
            Sprite shape = IO.loadAsset<Sprite>(backgroundImage);
            if (shape != null) {
                Image image = target.aEx_GetOrAddComponent<Image>();
                image.sprite = shape;
                image.type = Image.Type.Sliced;
                image.color = backgroundColor;

                return image;
            }

            return null;
        }

        /**
     * @param target gameobject that should react to on clicks
     * @param showMaterialUiRipples true= let target handle clicks, false = create new object for handling clicks; set it to false for iteams in scrolllists or on slide; in most cases also needed for buttons inside of scroll lists or inside sliding containers ...
     */

        public Button setOnClick(GameObject target, UnityAction<GameObject> command, bool showMaterialUiRipples = true) {
            // Only one handler is kept: earlier listeners are removed, so calling this again
            // replaces the command.
            Button button = target.aEx_GetOrAddComponent<Button>();
            button.onClick.RemoveAllListeners();
            // The handler receives the button's GameObject; a null command yields a button that
            // does nothing.
            button.onClick.AddListener(delegate { command?.Invoke(button.gameObject); });
            if (showMaterialUiRipples) {
                // Ripples need a graphic, so an invisible Image is added when the target has none.
                if (target.GetComponent<Image>() == null) {
                    target.aEx_GetOrAddComponent<Image>().aEx_setColorAlpha(0); //set it to invisible and add default material ui ripples ...
                }

                // RectMask2D keeps the ripple inside the target's rect.
                target.aEx_GetOrAddComponent<RectMask2D>();
                RippleConfig rippleConfig = target.aEx_GetOrAddComponent<RippleConfig>(); //... if using a null materializeColorBackgroundProperty for this, otherwise animation goes behind other elements
                rippleConfig.toggleMask = false;
            }
            else {
                //IGNORE MATERIALIZE STEP AND JUST KEEP ANIMATIONS AS DEFINED BY PROPERTIES -> better for the main parts of a screen
            }

            return button;
        }

        public static LayoutElement applyLayoutElem(GameObject target, float relativeWidth, float preferredHeight, int preferredWidth = 0) {
            // relativeWidth becomes flexibleWidth, the object's share of free width among its
            // siblings.
            LayoutElement le = target.aEx_GetOrAddComponent<LayoutElement>();
            // The default 0 sets a preferred width of 0; pass -1 to keep an existing one.
            if (preferredWidth > -1) {
                le.preferredWidth = preferredWidth;
            }
            le.flexibleWidth = relativeWidth;
            // Only a positive height is applied, so -1 or 0 leaves the height to the content.
            // Example: applyLayoutElem(x, 1, -1) gives full weight and content-driven height.
            if (preferredHeight > 0) {
                le.preferredHeight = preferredHeight;
            }
            return le;
        }
        
        public GameObject newVerticalCard(GameObject parent) {
            return newVerticalCard(parent, usedColors.colorBg);
        }

        /// <summary>
        /// The outer padded panel is added to parent and provides the margin around the card. The
        /// inner panel gets the color and shadows and is returned for content.
        /// </summary>
        public GameObject newVerticalCard(GameObject parent, Color cardColor) {
            var outerWrapper = parent.aEx_addChild(newVerticalPanel(defaultSpacing, defaultPadding));
            var innerWrapper = outerWrapper.aEx_addChild(newVerticalPanel(defaultSpacing, defaultPadding));

            Image bg = innerWrapper.aEx_GetOrAddComponent<Image>();
            bg.color = cardColor;

            addShadows(innerWrapper, shadowCount); //shadow on element

            return innerWrapper;
        }

        [Obsolete("Use padding parameter in newVerticalPanel()")]
        public GameObject newDefaultVerticalPanelWithPadding(int padding = -1) {
            // A negative padding selects defaultPadding; only left and right are set.
            if (padding < 0) {
                padding = defaultPadding;
            }

            GameObject vertPanel = newVerticalPanel();
            var rectOffset = vertPanel.GetComponent<VerticalLayoutGroup>().padding;
            rectOffset.left = padding;
            rectOffset.right = padding;
            
            return vertPanel;
        }

        /// <summary>
        /// Column anchored to the top whose height follows its content. Children's width and height
        /// are driven by the layout group without forced vertical expansion.
        /// </summary>
        public GameObject newVerticalPanel(float spacing = -1, int padding = 0) {
            GameObject vertPanel = new GameObject("VerticalPanel");
            initTransformStretchTop(vertPanel);

            VerticalLayoutGroup vLay = vertPanel.aEx_GetOrAddComponent<VerticalLayoutGroup>();
            // A negative spacing selects verticalPanelSpacing.
            if (spacing < 0) {
                spacing = verticalPanelSpacing;
            }
            vLay.spacing = spacing;
            // Only a positive padding is applied; 0 keeps the layout group's default padding.
            if (padding > 0) {
                vLay.setPadding(padding);
            }
            vLay.childAlignment = TextAnchor.MiddleLeft;
            setDefaultLayoutGroupParams(vLay);
            vLay.childForceExpandHeight = false; //should be false, otherwise all hor panels will stretch to vertical form when getting resized, 

            ContentSizeFitter fitter = vertPanel.aEx_GetOrAddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize; //actual height of Text children etc pp should be known ...

            // Interaction is enabled once the panel is placed directly under a canvas.
            autoEnableUiInteractionForDirectChildrenOfCanvas(vertPanel);

            return vertPanel;
        }

        /// <summary>
        /// The layout group sets the children's width and height from their layout elements instead
        /// of leaving their rects as they are.
        /// </summary>
        private static void setDefaultLayoutGroupParams(HorizontalOrVerticalLayoutGroup l) {
            l.childControlHeight = true;
            l.childControlWidth = true;
        }

        public GameObject newVerticalCollapsePanel(string captionText, float spacing = -1, int padding = 0, float iconWeight = -1.0f, string captionIconPath = null, bool iconRotationEnabled = true, Action onCaptionClicked = null) {
            // A null or empty path selects the menu icon.
            if (captionIconPath.isNullOrEmpty()) {
                return newVerticalCollapsePanel(captionText, "RenraVo/SimpleUi/Icons/white/toolbar/menu57", spacing, padding, iconWeight, iconRotationEnabled, onCaptionClicked);
            }
            return newVerticalCollapsePanel(captionText, captionIconPath, spacing, padding, iconWeight, iconRotationEnabled, onCaptionClicked);
        }

        /// <summary>
        /// Collapsible section: the first child is the caption row and every later child is
        /// content. Content starts visible.
        /// </summary>
        private GameObject newVerticalCollapsePanel(string captionText, string captionIconPath, float spacing, int padding, float iconWeight, bool iconRotationEnabled, Action onCaptionClicked) {
            GameObject vert = newVerticalPanel(spacing, padding);

            //add collapse height because setSiblingIndex doesnt does refresh layout ...
            LayoutElement vertLe = vert.aEx_GetOrAddComponent<LayoutElement>();

            //create collapse caption
            GameObject captionWithArrowIcon = vert.aEx_addChild(newTextWithImage(captionIconPath, captionText, iconWeight));
            var captionText2 = captionWithArrowIcon.GetComponentInChildren<Text>();
            // The caption uses the caption font size, and best fit may not exceed it.
            captionText2.fontSize = defaultCaptionFontSize;
            captionText2.resizeTextMaxSize = captionText2.fontSize;
            // Clicking the caption text only runs onCaptionClicked and shows no ripple; collapsing
            // is handled by the icon.
            setOnClick(captionText2.gameObject, _ => onCaptionClicked.InvokeIfNotNull(), false);

            //make arrow icon rotatet
            var captionIcon = captionWithArrowIcon.GetComponentInChildren<Image>();
            // Clicking the icon collapses when child 1 exists and is active: all content is hidden
            // and the icon turns +90 degrees. Otherwise all content is shown and the icon turns
            // -90 degrees. With no content children every click takes the expand branch and only
            // turns the icon.
            setOnClick(captionIcon.gameObject, delegate {
                if (vert.aEx_GetChildCount() > 1 && vert.aEx_GetChild(1).active) {
                    if (iconRotationEnabled) {
                        captionIcon.transform.Rotate(0, 0, 90);
                    }
                    for (int i = 1; i < vert.aEx_GetChildCount(); i++) {
                        GameObject child = vert.aEx_GetChild(i);
                        child.aEx_SetActive(false);
                        //setting visible false wont work because it unchecks its parent layout group and vertLe wouldnt be unchecked anymore ...
                    }
                }
                else {
                    if (iconRotationEnabled) {
                        captionIcon.transform.Rotate(0, 0, -90);
                    }
                    for (int i = 1; i < vert.aEx_GetChildCount(); i++) {
                        GameObject child = vert.aEx_GetChild(i);
                        child.aEx_SetActive(true);
                        //setting visible false wont work because it unchecks its parent layout group and vertLe wouldnt be unchecked anymore ...
                    }
                }
            });

            return vert;
        }

        /// <summary>
        /// Uses defaultPadding and defaultSpacing.
        /// </summary>
        public GameObject newHorizontalPanel(TextAnchor alignment = TextAnchor.MiddleCenter) {
            return newHorizontalPanel(defaultPadding, defaultSpacing, alignment);
        }

        /// <summary>
        /// Row anchored to the top whose height follows its content. Padding applies to all sides;
        /// children are neither stretched nor force-expanded.
        /// </summary>
        public GameObject newHorizontalPanel(int padding, int spacing, TextAnchor alignment = TextAnchor.MiddleCenter) {
            GameObject hor = new GameObject("HorizontalPanel");
            initAsHorizontalLayoutGroup(hor, padding, spacing, alignment);
            initTransformStretchTop(hor);

            ContentSizeFitter fitter = hor.aEx_GetOrAddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize; //actual height of Text children etc pp should be known ...
            autoEnableUiInteractionForDirectChildrenOfCanvas(hor);

            return hor;
        }

        /// <summary>
        /// Grid of square cells. With a negative elemSize the size first comes from the screen, is
        /// recomputed from the parent one update later and again whenever the parent's rect
        /// changes. The grid must have a parent by then. A positive elemSize stays fixed.
        /// </summary>
        public GameObject newSquareGridContainer(float elemSize = -1, int landscapeCount = 4, int portraitCount = 2) {
            GameObject grid = new GameObject("Grid");

            if (elemSize < 0) {
                elemSize = calcGridElemSize(Screen.width, Screen.height, landscapeCount, portraitCount);
                MonoCommandFactory.execOnNextUpdate(grid, delegate {
                    updateGridElemSize(grid, landscapeCount, portraitCount);
                    RectTransform rectTransform = grid.aEx_GetParent().GetComponent<RectTransform>();
                    rectTransform.setOnRectTransformDimensionsChangeListener(delegate {
                        updateGridElemSize(grid, landscapeCount, portraitCount);
                    });
                });
            }

            GridLayoutGroup gl = grid.aEx_GetOrAddComponent<GridLayoutGroup>();
            gl.cellSize = new Vector2(elemSize, elemSize);
            gl.spacing = new Vector2(defaultSpacing, defaultSpacing);
            gl.childAlignment = TextAnchor.UpperCenter;

            return grid;
        }

        /// <summary>
        /// Recomputes the cell size from the parent's width and, when the grid is inside a
        /// ScrollRectV2, from that scroll rect's height instead of the parent's.
        /// </summary>
        private static void updateGridElemSize(GameObject grid, int landscapeCount, int portraitCount) {
            GridLayoutGroup gl = grid.aEx_GetOrAddComponent<GridLayoutGroup>();

            RectTransform parent = grid.aEx_GetParent().GetComponent<RectTransform>();
            forceCalculationOfSizeFor(parent);
            float h = parent.GetHeight();
            ScrollRectV2 scrollRect = grid.GetComponentInParent<ScrollRectV2>();
            if (scrollRect != null) {
                h = ((RectTransform) scrollRect.transform).GetHeight();
            }

            float elemSize = calcGridElemSize(parent.GetWidth(), h, landscapeCount, portraitCount);
            // Example: a parent 800 wide and 1200 high is portrait, so with 2 cells the size is
            // 400 - 8 = 392 at the default spacing.
            elemSize -= gl.spacing.x; //atm we have a problem with the width becoming jumping back and forth; subtract this value to never use the full available height, this fixes it so far; its one item spacing, see https://forum.unity.com/threads/parent-width-is-too-small-via-getcomponent-rawimage-getpixeladjustedrect-width-based-on-if-layout-element.435746/#post-2824166

            gl.cellSize = new Vector2(elemSize, elemSize);
        }

        /// <summary>
        /// Portrait only when w &lt; h; a square counts as landscape. Example: 1920 x 1080 with 4
        /// landscape cells gives 480.
        /// </summary>
        private static float calcGridElemSize(float w, float h, int landscapeCount, int portraitCount) {
            float cellSizes = w < h ? portraitCount : landscapeCount;
            return w / cellSizes;
        }

        /// <summary>
        /// Padding on all sides, children's sizes controlled by the group, neither axis
        /// force-expanded.
        /// </summary>
        private static HorizontalLayoutGroup initAsHorizontalLayoutGroup(GameObject target, int padding, int spacing, TextAnchor alignment = TextAnchor.MiddleCenter) {
            HorizontalLayoutGroup horizontalLayoutGroup = target.aEx_GetOrAddComponent<HorizontalLayoutGroup>();
            horizontalLayoutGroup.setPadding(padding);
            horizontalLayoutGroup.spacing = spacing;
            horizontalLayoutGroup.childAlignment = alignment;
            setDefaultLayoutGroupParams(horizontalLayoutGroup);
            horizontalLayoutGroup.childForceExpandHeight = false; //should be false, otherwise all hor panels will stretch to vertical form when getting resized,
            horizontalLayoutGroup.childForceExpandWidth = false;
            return horizontalLayoutGroup;
        }

        
        /// <summary>
        /// Watches the element's parent changes. The first time the new parent carries a Canvas, UI
        /// interaction is enabled and a TabInputFieldUtil is added, then the listener component
        /// removes itself; earlier parents without a Canvas are ignored.
        /// </summary>
        public static void autoEnableUiInteractionForDirectChildrenOfCanvas(GameObject uiElement) {
            uiElement.aEx_GetOrAddComponent<OnParentChangeListener>().onParentChange = newParent => {
                if (newParent.GetComponent<Canvas>() != null) { //parent is canvas -> enable ui interaction for uiElement
                    uiElement.aEx_allowUiInteraction();
                    uiElement.aEx_GetOrAddComponent<TabInputFieldUtil>(); //if we change into a canvas just lazy add the tab helper
                    uiElement.GetComponent<OnParentChangeListener>().aEx_RemoveFromParent(false); //this is a very edge case and has been added to much overhead to use, so we unsubscribe from this event
                }
            };
        }

        /// <summary>
        /// These helpers add or reuse a RectTransform, apply one anchor preset and return the rect
        /// for chaining.
        /// </summary>
        public RectTransform initTransformStretchStretch(GameObject uiElem) {
            return uiElem.aEx_GetOrAddComponent<RectTransform>().aEx_initStretchStretch();
        }
        
        public RectTransform initTransformStretchStretchV2(GameObject uiElem) {
            return uiElem.aEx_GetOrAddComponent<RectTransform>().aEx_initStretchStretchV2();
        }
        public RectTransform initTransformStretchTop(GameObject uiElem) {
            return uiElem.aEx_GetOrAddComponent<RectTransform>().aEx_initStretchTop();
        }

        public RectTransform initTransformStretchMiddle(GameObject uiElem) {
            return uiElem.aEx_GetOrAddComponent<RectTransform>().aEx_initStretchMiddle();
        }

        public RectTransform initTransformStretchBottom(GameObject uiElem) {
            return uiElem.aEx_GetOrAddComponent<RectTransform>().aEx_initStretchBottom();
        }

        [Obsolete("use rectTransform.aEx_init instead")]
        //apply position and anchor to keep it inside of its parents rectangle. To keep full inside of parent use width 1 and height 1 for a and b ...
        public static RectTransform initRectTransform(GameObject obj, float aMinX, float aMinY) {
            return obj.aEx_GetOrAddComponent<RectTransform>().aEx_init(aMinX, aMinY);
        }

        /// <summary>
        /// Forwards to aEx_init with pivot and anchor values in that order.
        /// </summary>
        [Obsolete("use rectTransform.aEx_init instead")]
        /**
     * Apply position and anchor to keep it inside of its parents rectangle. To keep full inside of parent use width 1 and height 1 for a and b ...
     * its simple maths: ( delta distance ^ 2 ) * ( delta distance ^ 2 ) = A
     * -> with delta distance = normalized distance between min and max anchor, A = area between both anchor points, we need 'A' to always be equal to 'width * height'
     * -> for no stretch width and height is width = 0 and height = 0, which leads to the minimum allowed area of 0 * 0 = 0 for 'A'
     * -> with width = 1/3 and height = 1/3 we get (1/3)^2 * (1/3)^2 = ~0,012
     * -> with max width and max height, width = 1 and height = 1, we get A = 1^2 * 1^2 = 1 (max A can be is 1
     * -> like this you can calculate the size you want to use
     */
        public static RectTransform initRectTransform(RectTransform rectTransform, float pivotX, float pivotY, float aMinX, float aMinY, float aMaxX = 1, float aMaxY = 1) {
            return rectTransform.aEx_init(pivotX, pivotY, aMinX, aMinY, aMaxX, aMaxY);
        }

        /// <summary>
        /// Horizontal container whose AspectRatioFitter keeps width / height at aspFrame inside the
        /// parent, for example 16 / 9, about 1.78.
        /// </summary>
        public GameObject newRawImagePanel(float aspFrame) {
            GameObject panel = new GameObject("RAW Image Container");
            initAsHorizontalLayoutGroup(panel, 0, 0);
            AspectRatioFitter fitter = panel.AddComponent(typeof(AspectRatioFitter)) as AspectRatioFitter;
            fitter.aspectRatio = aspFrame;
            fitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;

            return panel;
        }

        [Obsolete("Use the Assert class instead")]
        public static void assertTrue(bool shouldBeTrue, string errorToShow) {
        }

        /// <summary>
        /// Radio group: a ToggleGroup on o.
        /// </summary>
        public void setupAsToggleRadioGroup(GameObject o) {
            var group = o.aEx_GetOrAddComponent<ToggleGroup>();
            // One update later every Toggle then found below o joins the group; toggles added
            // after that don't.
            MonoCommandFactory.execOnNextUpdate(o, delegate {
                //if radiobuttons are set via unity uiinjection scripts, the refs needed for this script to be executed, are available first after the first update iteration
                Toggle[] allToggles = o.GetComponentsInChildren<Toggle>();
                foreach (Toggle toggle in allToggles) {
                    toggle.group = group;
                }
            });

            var onSaveComp = o.aEx_GetOrAddComponent<OnSaveListener>();
            // Saving succeeds only while one of the toggles is on.
            onSaveComp.onSave = delegate { return group.AnyTogglesOn(); };
        }

        /// <summary>
        /// Rotary knob with a layout element; a negative height selects defaultElementHeight.
        /// </summary>
        public GameObject newKnobSlider(float relativeWidth, float currentValue, Func<float, bool> onSaveCallback, UnityEvent<float> onValueChanged = null, float height = -1) {
            if (height < 0) {
                height = defaultElementHeight;
            }
            
            GameObject knobSlider = new GameObject("Knob");
            applyLayoutElem(knobSlider, relativeWidth, height);

            Knob knob = knobSlider.AddComponent<Knob>();
            knob.value = currentValue;
            if (onValueChanged != null) {
                knob.onValueChanged = onValueChanged;
            }
            // Same save rule as the toggles: an unchanged value reports success without calling
            // onSaveCallback.
            if (onSaveCallback != null) {
                //save handling
                var saveComponent = knobSlider.aEx_GetOrAddComponent<OnSaveListener>();
                saveComponent.onSave = delegate {
                    return currentValue == knob.value ? true : onSaveCallback(knob.value);
                };
            }
            
            // The knob's Image is both its target graphic and its value graphic, drawn with a knob
            // material and sprite loaded from the plugin folder.
            Image i = knobSlider.AddComponent<Image>();

            i.preserveAspect = true;

            string contentPath = "Plugins/RenraVo/Calvovex/VJUI";

            i.material = IO.loadAsset<Material>(contentPath + "/Shader/Knob.mat");
            i.sprite = IO.loadAsset<Sprite>(contentPath + "/Texture/Knob.png");

            knob.targetGraphic = i;
            knob.graphic = i;
            // The material's highlight color is set to the palette's accent color.
            i.material.SetColor("Highlight", usedColors.colorAccent);

            // Normal, highlighted and pressed share one dark gray; disabled is darker and half
            // transparent, and the short fade makes state changes nearly instant.
            var colorBlock = knob.colors;
            colorBlock.normalColor = new Color32(72, 72, 72, 255);
            colorBlock.highlightedColor = new Color32(72, 72, 72, 255);
            colorBlock.pressedColor = new Color32(72, 72, 72, 255);
            colorBlock.disabledColor = new Color32(20, 20, 20, 128);
            colorBlock.fadeDuration = 0.03f;
            knob.colors = colorBlock;
            
            return knobSlider;
        }
    }
}
