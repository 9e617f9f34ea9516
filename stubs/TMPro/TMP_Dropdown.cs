// Stand-in for TextMesh Pro: the dropdown, behaving as the engine's Dropdown does: options and
// value read back, setting value fires onValueChanged (SetValueWithoutNotify does not), the
// caption shows the chosen option, Show builds the option list (a toggle per option) and picking
// one sets the value and hides it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }

        [Serializable]
        public class OptionDataList
        {
            [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
            public List<OptionData> options { get => m_Options; set => m_Options = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private RectTransform m_Template;
        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private Image m_CaptionImage;
        [SerializeField] private int m_Value;
        [SerializeField] private OptionDataList m_Options = new OptionDataList();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        private GameObject m_Dropdown;
        private readonly List<Toggle> m_Items = new List<Toggle>();
        private static readonly OptionData s_NoOptionData = new OptionData();

        public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public List<OptionData> options { get => m_Options.options; set { m_Options.options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value { get => m_Value; set => SetValue(value); }
        public void SetValueWithoutNotify(int input) => SetValue(input, false);
        public bool IsExpanded => m_Dropdown != null;

        private void SetValue(int value, bool sendCallback = true)
        {
            if (value == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(value, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_CaptionImage) m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            if (m_Template) m_Template.gameObject.SetActive(false);
        }

        protected override void Start() { base.Start(); RefreshShownValue(); }
        protected override void OnDisable() { DestroyList(); base.OnDisable(); }

        public void RefreshShownValue()
        {
            OptionData data = s_NoOptionData;
            if (options.Count > 0) data = options[Mathf.Clamp(m_Value, 0, options.Count - 1)];
            if (m_CaptionText) m_CaptionText.text = data.text ?? "";
            if (m_CaptionImage) { m_CaptionImage.sprite = data.image; m_CaptionImage.enabled = m_CaptionImage.sprite != null; }
        }

        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (string s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        public virtual void OnCancel(BaseEventData eventData) => Hide();

        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null) return;
            // Builds a bare list of new objects under the dropdown instead of cloning m_Template
            // as TextMesh Pro does, and adds no blocker, so a click outside the list does not
            // close it.
            m_Dropdown = new GameObject("Dropdown List", typeof(RectTransform));
            m_Dropdown.transform.SetParent(transform, false);
            m_Items.Clear();
            for (int i = 0; i < options.Count; ++i)
            {
                OptionData data = options[i];
                var go = new GameObject("Item " + i + (data.text != null ? ": " + data.text : ""), typeof(RectTransform));
                go.transform.SetParent(m_Dropdown.transform, false);
                var toggle = go.AddComponent<Toggle>();
                var labelGo = new GameObject("Item Label", typeof(RectTransform));
                labelGo.transform.SetParent(go.transform, false);
                labelGo.AddComponent<TextMeshProUGUI>().text = data.text ?? "";
                toggle.SetIsOnWithoutNotify(value == i);
                toggle.onValueChanged.AddListener(x => OnSelectItem(toggle));
                m_Items.Add(toggle);
            }
        }

        public void Hide()
        {
            // Destroys the list at once, where TextMesh Pro fades it out and destroys it after a
            // delay.
            DestroyList();
            Select();
        }

        void DestroyList()
        {
            m_Items.Clear();
            if (m_Dropdown != null) Destroy(m_Dropdown);
            m_Dropdown = null;
        }

        private void OnSelectItem(Toggle toggle)
        {
            if (!toggle.isOn) toggle.SetIsOnWithoutNotify(true);
            int selectedIndex = m_Items.IndexOf(toggle);
            if (selectedIndex < 0) return;
            value = selectedIndex;
            Hide();
        }
    }
}
