// Stand-in for Unity's uGUI Dropdown: options, value (clamped, fires onValueChanged), caption refresh, and
// Show/Hide with Unity's blocker object (its Button hides the list). The item list itself is not built.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            public string text { get; set; }
            public Sprite image { get; set; }
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;
        [NonSerialized] GameObject m_Blocker;
        [NonSerialized] bool m_Shown;

        public RectTransform template { get; set; }
        public Text captionText { get; set; }
        public Image captionImage { get; set; }
        public Text itemText { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public List<OptionData> options {
            get { return m_Options; }
            set { m_Options = value; RefreshShownValue(); }
        }

        public int value {
            get { return m_Value; }
            set {
                if (value == m_Value || options.Count == 0) return;
                m_Value = Math.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        protected override void Awake() {
            base.Awake();
            if (captionImage != null) captionImage.enabled = captionImage.sprite != null;
            if (template != null) template.gameObject.SetActive(false);
        }

        protected override void Start() { base.Start(); RefreshShownValue(); }

        public void RefreshShownValue() {
            OptionData data = options.Count > 0 ? options[Math.Clamp(m_Value, 0, options.Count - 1)] : null;
            if (captionText != null) captionText.text = data != null && data.text != null ? data.text : "";
            if (captionImage != null) {
                captionImage.sprite = data != null ? data.image : null;
                captionImage.enabled = captionImage.sprite != null;
            }
        }

        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (var s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (var s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }

        public void Show() {
            if (!IsActive() || !IsInteractable() || m_Shown) return;
            var canvases = GetComponentsInParent<Canvas>();
            if (canvases.Length == 0) return;
            Canvas rootCanvas = canvases[canvases.Length - 1];
            foreach (var c in canvases) if (c.isRootCanvas) { rootCanvas = c; break; }
            m_Shown = true;
            m_Blocker = CreateBlocker(rootCanvas);
        }

        public void Hide() {
            if (!m_Shown) return;
            m_Shown = false;
            if (m_Blocker != null) DestroyBlocker(m_Blocker);
            m_Blocker = null;
            Select();
        }

        protected virtual GameObject CreateBlocker(Canvas rootCanvas) {
            var blocker = new GameObject("Blocker");
            blocker.transform.SetParent(rootCanvas.transform, false);
            var blockerCanvas = blocker.AddComponent<Canvas>();
            blockerCanvas.overrideSorting = true;
            var own = GetComponentInParent<Canvas>();
            blockerCanvas.sortingOrder = (own != null ? own.sortingOrder : 0) - 1;
            blocker.AddComponent<GraphicRaycaster>();
            blocker.AddComponent<Image>().color = Color.clear;
            blocker.AddComponent<Button>().onClick.AddListener(Hide);
            return blocker;
        }

        protected virtual void DestroyBlocker(GameObject blocker) { Destroy(blocker); }

        public virtual void OnPointerClick(PointerEventData eventData) { if (raycastsAllowed()) Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }
    }
}
