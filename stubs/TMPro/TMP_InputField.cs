// Stand-in for TextMesh Pro: the input field, behaving as the engine's InputField does: text set
// by code reads back and fires onValueChanged (SetTextWithoutNotify does not); while focused
// (ActivateInputField, click or select; it holds the selection) it selects its whole text and takes the frame's typed characters
// (a typed character or Backspace replaces the selected text), Return submits
// (onSubmit, then onEndEdit), Escape cancels (wasCanceled, text restored, onEndEdit).
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType;
        [SerializeField] private InputType m_InputType;
        [SerializeField] private char m_AsteriskChar = '*';
        [SerializeField] private LineType m_LineType;
        [SerializeField] private CharacterValidation m_CharacterValidation;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] private bool m_ShouldActivateOnSelect = true;
        protected int m_CaretPosition, m_CaretSelectPosition;
        private bool m_AllowInput;
        private bool m_WasCanceled;
        private string m_OriginalText = "";

        public string text { get => m_Text; set => SetText(value); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);
        public bool isFocused => m_AllowInput;
        public bool wasCanceled => m_WasCanceled;
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; EnforceContentType(); } }
        public LineType lineType { get => m_LineType; set { m_LineType = value; if (m_ContentType != ContentType.Standard && m_ContentType != ContentType.Autocorrected) m_ContentType = ContentType.Custom; } }
        public int caretPosition { get => m_CaretSelectPosition; set { m_CaretPosition = m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length); } }
        public int selectionAnchorPosition { get => m_CaretPosition; set => m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        public int selectionFocusPosition { get => m_CaretSelectPosition; set => m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length); }

        private void SetText(string value, bool sendCallback = true)
        {
            if (text == value) return;
            if (value == null) value = "";
            value = value.Replace("\0", string.Empty);
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            if (m_CharacterValidation != CharacterValidation.None)
            {
                m_Text = "";
                int n = m_CharacterLimit > 0 ? Math.Min(m_CharacterLimit, value.Length) : value.Length;
                for (int i = 0; i < n; ++i) { char c = Validate(m_Text, m_Text.Length, value[i]); if (c != 0) m_Text += c; }
            }
            else m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
            m_CaretPosition = Math.Min(m_CaretPosition, m_Text.Length); m_CaretSelectPosition = Math.Min(m_CaretSelectPosition, m_Text.Length);
            UpdateLabel();
            if (sendCallback) m_OnValueChanged?.Invoke(m_Text);
        }

        protected void SendOnEndEdit() => m_OnEndEdit?.Invoke(m_Text);
        protected void SendOnSubmit() => m_OnSubmit?.Invoke(m_Text);

        protected void UpdateLabel()
        {
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            if (m_TextComponent == null) return;
            m_TextComponent.text = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
        }

        protected char Validate(string text, int pos, char ch)
        {
            switch (m_CharacterValidation)
            {
                case CharacterValidation.None:
                    return ch;
                case CharacterValidation.Digit:
                    return ch >= '0' && ch <= '9' ? ch : (char)0;
                case CharacterValidation.Integer:
                case CharacterValidation.Decimal:
                {
                    bool dash = text.Length > 0 && text[0] == '-';
                    if (pos == 0 && dash) return (char)0;
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && !dash) return ch;
                    if ((ch == '.' || ch == ',') && m_CharacterValidation == CharacterValidation.Decimal && text.IndexOfAny(new[] { '.', ',' }) == -1) return ch;
                    return (char)0;
                }
                case CharacterValidation.Alphanumeric:
                    return (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') ? ch : (char)0;
                case CharacterValidation.Name:
                    // Accepts any letter, space or apostrophe as typed; TextMesh Pro's Name rule
                    // also capitalises each word and refuses repeated spaces or apostrophes.
                    return char.IsLetter(ch) || ch == ' ' || ch == '\'' ? ch : (char)0;
                case CharacterValidation.EmailAddress:
                    if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9')) return ch;
                    if (ch == '@' && text.IndexOf('@') == -1) return ch;
                    if ("!#$%&'*+-/=?^_`{|}~.".IndexOf(ch) != -1) return ch;
                    return (char)0;
                default:
                    return ch;
            }
        }

        private void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Standard: m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.Autocorrected: m_InputType = InputType.AutoCorrect; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.IntegerNumber: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Integer; break;
                case ContentType.DecimalNumber: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Decimal; break;
                case ContentType.Alphanumeric: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Alphanumeric; break;
                case ContentType.Name: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Name; break;
                case ContentType.EmailAddress: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.EmailAddress; break;
                case ContentType.Password: m_LineType = LineType.SingleLine; m_InputType = InputType.Password; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.Pin: m_LineType = LineType.SingleLine; m_InputType = InputType.Password; m_CharacterValidation = CharacterValidation.Digit; break;
            }
        }

        protected override void OnEnable() { base.OnEnable(); if (m_Text == null) m_Text = string.Empty; UpdateLabel(); }
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }

        public void ActivateInputField()
        {
            if (m_TextComponent == null && m_Placeholder == null && !IsActive()) return;
            if (!IsActive() || !IsInteractable() || m_AllowInput) return;
            // Focus starts at once here, where TextMesh Pro defers it to the field's next update.
            m_AllowInput = true;
            m_WasCanceled = false;
            m_OriginalText = text;
            m_CaretPosition = 0; m_CaretSelectPosition = m_Text.Length; // the engine's onFocusSelectAll (true by default)
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            if (IsInteractable())
            {
                // Always restores the text after Escape; TextMesh Pro does so only while its
                // restore-on-escape option is set.
                if (m_WasCanceled) text = m_OriginalText;
                SendOnEndEdit();
                m_CaretPosition = m_CaretSelectPosition = 0;
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            if (m_ShouldActivateOnSelect) ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Focuses with the whole text selected; TextMesh Pro also puts the caret where the
            // pointer went down.
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!isFocused) ActivateInputField();
        }

        /// <summary>Typing while focused (sent by the EventSystem to the selected field, before the screens' shortcuts): takes this frame's
        /// Input.inputString, Backspace, Return and Escape.</summary>
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (!m_AllowInput || !IsActive() || !IsInteractable()) return;
            if (Input.GetKeyDown(KeyCode.Escape)) { m_WasCanceled = true; DeactivateInputField(); return; }
            if (m_ReadOnly) return;
            // Only Input.inputString, Backspace, Return and Escape are handled: arrow keys, Delete
            // and clipboard shortcuts do nothing, and new text always goes at the end after any
            // selection is cut. TextMesh Pro reads the frame's keyboard events instead and inserts
            // at the caret.
            string s = Input.inputString;
            bool changed = false;
            var sb = new StringBuilder(m_Text);
            bool Cut() { if (m_CaretPosition == m_CaretSelectPosition) return false; sb.Remove(Math.Min(m_CaretPosition, m_CaretSelectPosition), Math.Abs(m_CaretSelectPosition - m_CaretPosition)); m_CaretPosition = m_CaretSelectPosition = sb.Length; return changed = true; }
            if (Input.GetKeyDown(KeyCode.Backspace) && !Cut() && sb.Length > 0) { sb.Length--; changed = true; }
            bool submit = false;
            foreach (char ch in s)
            {
                if (ch == '\b') { if (!Cut() && sb.Length > 0) { sb.Length--; changed = true; } continue; }
                if (ch == '\n' || ch == '\r') { if (m_LineType == LineType.MultiLineNewline) { Cut(); sb.Append('\n'); changed = true; } else { submit = true; break; } continue; }
                char c = Validate(sb.ToString(), sb.Length, ch);
                if (c == 0) continue;
                Cut();
                if (m_CharacterLimit > 0 && sb.Length >= m_CharacterLimit) continue;
                sb.Append(c); changed = true;
            }
            if (!submit && Input.GetKeyDown(KeyCode.Return) && m_LineType != LineType.MultiLineNewline) submit = true;
            if (changed) { m_Text = sb.ToString(); m_CaretPosition = m_CaretSelectPosition = m_Text.Length; UpdateLabel(); m_OnValueChanged?.Invoke(m_Text); }
            if (submit) { SendOnSubmit(); DeactivateInputField(); }
        }
    }
}
