/*
 * Translates UI texts: looks a text up in the translation table of the system language, loaded from
 * the Resources text asset "Localization/<SystemLanguage>" (JSON object text -> translation); a text
 * without translation is returned unchanged.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace RenraVo.SimpleUi.Localization {
    public class LocalizationManager {
        static LocalizationManager _instance;
        readonly Dictionary<string, string> translations = new Dictionary<string, string>();

        public static LocalizationManager instance() {
            if (_instance == null) _instance = new LocalizationManager();
            return _instance;
        }

        LocalizationManager() {
            var table = Resources.Load<TextAsset>("Localization/" + Application.systemLanguage);
            if (table != null) translations = JsonConvert.DeserializeObject<Dictionary<string, string>>(table.text) ?? translations;
        }

        public void getTranslationFor(string text, Action<string> onTranslation) {
            string translation;
            if (text == null || !translations.TryGetValue(text, out translation)) translation = text;
            onTranslation(translation);
        }
    }
}
