/*
 * Replaces the text of a UI Text with its translation from the LocalizationManager. It does this
 * on enable and again each time the text's layout is marked dirty, so labels changed later are
 * translated too. A Text that sits on an InputField is handed to the nearest
 * TranslationTextSearcher's ignore list, and this monitor turns itself off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.Localization
{
    [RequireComponent(typeof (Text))]
    public class TranslationMonitor : MonoBehaviour
    {
        private LocalizationManager lm;
        private Text myText;
        private string currentText;
        private string translatedText;
        private TranslationTextSearcher textSearcher;

        private TranslationTextSearcher getTextCompSearcher() {
            if (textSearcher == null)
                textSearcher = GetComponent<TranslationTextSearcher>();
            if (textSearcher == null)
                textSearcher = GetComponentInParent<TranslationTextSearcher>();
            return textSearcher;
        }

        private void OnEnable()
        {
            lm = LocalizationManager.instance();
            myText = GetComponent<Text>();
            updateTextState();
            myText.RegisterDirtyLayoutCallback(onTextChange);
        }

        private void OnDisable()
        {
            if (myText != null)
                myText.UnregisterDirtyLayoutCallback(onTextChange);
        }

        private void onTextChange()
        {
            Debug.LogError("onTextChange to "+myText.text);
            updateTextState();
        }

        private bool updateTextState()
        {
            // Text equal to the last translation is the monitor's own write coming back through
            // the dirty-layout callback. Returning here stops a translate-and-write loop.
            if (translatedText == myText.text)
                return false;

            if (GetComponent<InputField>() != null)
            {
                // Needs a TranslationTextSearcher on this object or a parent; with neither,
                // getTextCompSearcher returns null.
                getTextCompSearcher().addToListOfIgnoredTextObjs(myText);
                enabled = false;
                return false;
            }


            currentText = myText.text;
            // Set before the request so that the untranslated text also counts as handled until
            // the translation arrives.
            translatedText = currentText;
            lm.getTranslationFor(currentText, translation =>
            {
                translatedText = translation;
                myText.text = translatedText;
            });
            return true;
        }
    }
}
