/*
 * A screen of a SimpleUiScreen: builds its UI below target when shown. Its name comes from the
 * getScreenName() extension (SimpleUiExtensions).
 */
using RenraVo.SimpleUi;
using UnityEngine;

public interface UiScreen {
    void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target);
}
