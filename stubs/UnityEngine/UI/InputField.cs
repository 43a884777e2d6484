// Stand-in for Unity's uGUI InputField: text with Unity's content-type validation and character limit,
// onValueChanged/onEndEdit, focus state, label and placeholder updates; and TouchScreenKeyboardType. No keyboard or caret drawing.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7, Social = 9, Search = 10 }
}

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        string m_Text = "";
        [NonSerialized] bool m_AllowInput;
        ContentType m_ContentType;
        Text m_TextComponent;
        Graphic m_Placeholder;

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public OnValidateInput onValidateInput { get; set; }
        public bool shouldHideMobileInput { get; set; }
        public int characterLimit { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public InputType inputType { get; set; }
        public LineType lineType { get; set; }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public int caretPosition { get; set; }
        public bool isFocused { get { return m_AllowInput; } }

        // as in Unity, assigning the text component leaves the text it shows until the field's text changes
        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }

        public ContentType contentType {
            get { return m_ContentType; }
            set { m_ContentType = value; EnforceContentType(); }
        }

        public string text {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        void SetText(string value, bool sendCallback) {
            if (m_Text == value) return;
            if (value == null) value = "";
            value = value.Replace("\0", string.Empty);
            if (lineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            if (onValidateInput != null || characterValidation != CharacterValidation.None) {
                var validator = onValidateInput ?? Validate;
                string result = "";
                int n = characterLimit > 0 ? Math.Min(characterLimit, value.Length) : value.Length;
                for (int i = 0; i < n; ++i) {
                    char c = validator(result, result.Length, value[i]);
                    if (c != 0) result += c;
                }
                m_Text = result;
            } else {
                m_Text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
            }
            caretPosition = m_Text.Length;
            if (sendCallback) onValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        void EnforceContentType() {
            switch (m_ContentType) {
                case ContentType.Standard: set(InputType.Standard, TouchScreenKeyboardType.Default, CharacterValidation.None, false); break;
                case ContentType.Autocorrected: set(InputType.AutoCorrect, TouchScreenKeyboardType.Default, CharacterValidation.None, false); break;
                case ContentType.IntegerNumber: set(InputType.Standard, TouchScreenKeyboardType.NumberPad, CharacterValidation.Integer, true); break;
                case ContentType.DecimalNumber: set(InputType.Standard, TouchScreenKeyboardType.NumbersAndPunctuation, CharacterValidation.Decimal, true); break;
                case ContentType.Alphanumeric: set(InputType.Standard, TouchScreenKeyboardType.ASCIICapable, CharacterValidation.Alphanumeric, true); break;
                case ContentType.Name: set(InputType.Standard, TouchScreenKeyboardType.Default, CharacterValidation.Name, true); break;
                case ContentType.EmailAddress: set(InputType.Standard, TouchScreenKeyboardType.EmailAddress, CharacterValidation.EmailAddress, true); break;
                case ContentType.Password: set(InputType.Password, TouchScreenKeyboardType.Default, CharacterValidation.None, true); break;
                case ContentType.Pin: set(InputType.Password, TouchScreenKeyboardType.NumberPad, CharacterValidation.Integer, true); break;
            }
        }

        void set(InputType input, TouchScreenKeyboardType keyboard, CharacterValidation validation, bool singleLine) {
            inputType = input;
            keyboardType = keyboard;
            characterValidation = validation;
            if (singleLine) lineType = LineType.SingleLine;
        }

        // Unity's per-character rules for the built-in validations.
        protected char Validate(string text, int pos, char ch) {
            switch (characterValidation) {
                case CharacterValidation.Integer:
                case CharacterValidation.Decimal:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0) return ch;
                    if ((ch == '.' || ch == ',') && characterValidation == CharacterValidation.Decimal && text.IndexOfAny(new[] { '.', ',' }) < 0) return ch;
                    return '\0';
                case CharacterValidation.Alphanumeric:
                    return (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') ? ch : '\0';
                case CharacterValidation.Name: {
                    char last = text.Length > 0 ? text[Math.Max(0, pos - 1)] : ' ';
                    if (char.IsLetter(ch)) {
                        if (char.IsLower(ch) && last == ' ') return char.ToUpper(ch);
                        if (char.IsUpper(ch) && last != ' ' && last != '\'') return char.ToLower(ch);
                        return ch;
                    }
                    if (ch == '\'' && last != ' ' && last != '\'' && !text.Contains("'")) return ch;
                    if (ch == ' ' && last != ' ' && last != '\'') return ch;
                    return '\0';
                }
                case CharacterValidation.EmailAddress:
                    if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9')) return ch;
                    if (ch == '@' && text.IndexOf('@') == -1) return ch;
                    if ("!#$%&'*+-/=?^_`{|}~".IndexOf(ch) != -1) return ch;
                    if (ch == '.' && (pos == 0 || text[pos - 1] != '.')) return ch;
                    return '\0';
            }
            return ch;
        }

        void UpdateLabel() {
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            if (m_TextComponent != null) m_TextComponent.text = inputType == InputType.Password ? new string('*', m_Text.Length) : m_Text;
        }

        public void ActivateInputField() {
            if (!IsActive() || !IsInteractable() || m_AllowInput) return;
            m_AllowInput = true;
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject != gameObject) es.SetSelectedGameObject(gameObject);
        }

        public void DeactivateInputField() {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            UpdateLabel();
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }

        public virtual void OnPointerClick(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left || !raycastsAllowed()) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData) {
            if (!IsActive() || !IsInteractable()) return;
            ActivateInputField();
        }

        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }
    }
}
