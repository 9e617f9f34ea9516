// Stand-in for the Unity engine: Slider, Scrollbar, ScrollRect, InputField and Dropdown. Values set by code
// read back and fire their events as in Unity (the ...WithoutNotify forms do not). ScrollRect works out its
// normalized positions from the content and viewport rects with Unity's formulas; scroll-wheel and drag
// events move the content. InputField edits while focused (ActivateInputField, which selects its whole text): each
// frame it takes Input.inputString, Backspace, Return (submit) and Escape (cancel, wasCanceled); a typed character
// or Backspace replaces the selected text. Dropdown.Show builds a plain list object with one Toggle per option
// (selecting one sets value and hides the list).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace UnityEngine.UI
{
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] private RectTransform m_FillRect;
        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();
        protected Slider() { }
        public Direction direction { get => m_Direction; set => m_Direction = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value); } }
        public virtual float value { get => wholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        protected virtual float ClampValue(float input) { float v = Mathf.Clamp(input, minValue, maxValue); if (wholeNumbers) v = Mathf.Round(v); return v; }
        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            UpdateVisuals();
            if (sendCallback) { UISystemProfilerApi.AddMarker("Slider.value", this); m_OnValueChanged.Invoke(newValue); }
        }
        private void UpdateVisuals()
        {
            int axis = m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
            bool reverse = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            // The fill is always sized by its anchors here. Unity sets fillAmount instead when the
            // fill graphic is an Image of the Filled type.
            if (m_FillRect != null)
            {
                Vector2 amin = Vector2.zero, amax = Vector2.one;
                if (reverse) amin[axis] = 1f - normalizedValue; else amax[axis] = normalizedValue;
                m_FillRect.anchorMin = amin; m_FillRect.anchorMax = amax;
            }
            if (m_HandleRect != null)
            {
                Vector2 amin = Vector2.zero, amax = Vector2.one;
                amin[axis] = amax[axis] = reverse ? 1f - normalizedValue : normalizedValue;
                m_HandleRect.anchorMin = amin; m_HandleRect.anchorMax = amax;
            }
        }
        protected override void OnEnable() { base.OnEnable(); Set(m_Value, false); UpdateVisuals(); }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        private bool MayDrag(PointerEventData e) => IsActive() && IsInteractable() && e.button == PointerEventData.InputButton.Left;
        private void UpdateDrag(PointerEventData eventData, Camera cam)
        {
            var clickRect = (m_HandleRect != null ? m_HandleRect.parent : m_FillRect != null ? m_FillRect.parent : transform) as RectTransform;
            if (clickRect == null || clickRect.rect.size[Axis] <= 0) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(clickRect, eventData.position, cam, out var local)) return;
            local -= clickRect.rect.position;
            float val = Mathf.Clamp01(local[Axis] / clickRect.rect.size[Axis]);
            normalizedValue = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom ? 1f - val : val;
        }
        private int Axis => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
        /// <summary>
        /// Every press here moves the value to the pointer, so the handle snaps under it. When the
        /// press lands on the handle, Unity records the pointer's offset and skips this jump.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData) { if (!MayDrag(eventData)) return; base.OnPointerDown(eventData); UpdateDrag(eventData, eventData.pressEventCamera); }
        public virtual void OnDrag(PointerEventData eventData) { if (!MayDrag(eventData)) return; UpdateDrag(eventData, eventData.pressEventCamera); }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
    }

    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [Range(0f, 1f)] [SerializeField] private float m_Value;
        [Range(0f, 1f)] [SerializeField] private float m_Size = 0.2f;
        [Range(0, 11)] [SerializeField] private int m_NumberOfSteps;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();
        protected Scrollbar() { }
        public Direction direction { get => m_Direction; set => m_Direction = value; }
        public float value
        {
            get { float v = m_Value; if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1); return v; }
            set => Set(value);
        }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        /// <summary>
        /// This stub has no handle rect, so size and value are only stored. Unity also moves and
        /// resizes the handle when either changes.
        /// </summary>
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        private void Set(float input, bool sendCallback = true)
        {
            float current = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (current == value) return;
            if (sendCallback) { UISystemProfilerApi.AddMarker("Scrollbar.value", this); m_OnValueChanged.Invoke(value); }
        }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        /// <summary>
        /// Both drag handlers are empty here, so dragging a scrollbar never changes its value. In
        /// Unity, dragging the handle sets the value from the pointer position.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
    }

    [SelectionBase]
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler, ICanvasElement, ILayoutElement, ILayoutGroup
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        private Vector2 m_PointerStartLocalCursor = Vector2.zero;
        protected Vector2 m_ContentStartPosition = Vector2.zero;
        private Vector2 m_Velocity;
        private bool m_Dragging;
        private Vector2 m_PrevPosition = Vector2.zero;
        private bool m_HasPrev;
        protected ScrollRect() { }

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        /// <summary>
        /// Unlike Unity, assigning a scrollbar adds no listener to it, so changing the bar's value
        /// does not scroll the content. Only LateUpdate pushes the content position to the bar.
        /// </summary>
        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set => m_VerticalScrollbar = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;
        protected Bounds m_ContentBounds, m_ViewBounds;

        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public override bool IsActive() => base.IsActive() && m_Content != null;
        public virtual void StopMovement() { m_Velocity = Vector2.zero; }
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            UpdateBounds();
            var delta = data.scrollDelta;
            delta.y *= -1;
            if (vertical && !horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
            if (horizontal && !vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
            var position = m_Content.anchoredPosition;
            position += delta * m_ScrollSensitivity;
            if (m_MovementType == MovementType.Clamped) position += CalculateOffset(position - m_Content.anchoredPosition);
            SetContentAnchoredPosition(position);
            UpdateBounds();
        }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { if (eventData.button != PointerEventData.InputButton.Left) return; m_Velocity = Vector2.zero; }
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            UpdateBounds();
            m_PointerStartLocalCursor = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }
        public virtual void OnEndDrag(PointerEventData eventData) { if (eventData.button != PointerEventData.InputButton.Left) return; m_Dragging = false; }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out var localCursor)) return;
            UpdateBounds();
            var pointerDelta = localCursor - m_PointerStartLocalCursor;
            var position = m_ContentStartPosition + pointerDelta;
            var offset = CalculateOffset(position - m_Content.anchoredPosition);
            // The full offset is applied in every restricted mode, so an Elastic drag stops at the
            // edge just like Clamped. Unity subtracts a rubber-band amount for Elastic, so the
            // content can be pulled past the edge.
            position += offset;
            SetContentAnchoredPosition(position);
        }
        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            if (position != m_Content.anchoredPosition) { m_Content.anchoredPosition = position; UpdateBounds(); }
        }
        private Vector4 m_LastShape; private Vector4 m_LastView; private bool m_HasShape;
        protected virtual void LateUpdate()
        {
            if (!m_Content) return;
            // nothing moved or resized since the last frame: nothing to clamp or report
            var vr = viewRect;
            var shape = new Vector4(m_Content.anchoredPosition.x, m_Content.anchoredPosition.y, m_Content.rect.width, m_Content.rect.height);
            var view = new Vector4(vr.rect.width, vr.rect.height, m_Content.localPosition.z, m_Content.localScale.x + m_Content.localScale.y);
            if (m_HasShape && !m_Dragging && shape == m_LastShape && view == m_LastView) return;
            UpdateBounds();
            // Elastic content is put back inside the view at once here. Unity eases it back over
            // time with SmoothDamp and keeps it moving by inertia after a drag; nothing in this
            // stub moves content by m_Velocity.
            if (m_MovementType == MovementType.Clamped || (!m_Dragging && m_MovementType == MovementType.Elastic))
            {
                var offset = CalculateOffset(Vector2.zero);
                if (offset != Vector2.zero) SetContentAnchoredPosition(m_Content.anchoredPosition + offset);
            }
            var pos = m_Content.anchoredPosition;
            // Only a change of anchored position fires onValueChanged here. Unity also fires it
            // when the content or view bounds change while the position stays put.
            if (!m_HasPrev || pos != m_PrevPosition)
            {
                bool first = !m_HasPrev;
                m_HasPrev = true; m_PrevPosition = pos;
                UpdateScrollbars();
                if (!first) { UISystemProfilerApi.AddMarker("ScrollRect.value", this); m_OnValueChanged.Invoke(normalizedPosition); }
            }
            m_HasShape = true;
            m_LastShape = new Vector4(m_Content.anchoredPosition.x, m_Content.anchoredPosition.y, m_Content.rect.width, m_Content.rect.height);
            m_LastView = new Vector4(viewRect.rect.width, viewRect.rect.height, m_Content.localPosition.z, m_Content.localScale.x + m_Content.localScale.y);
        }
        private void UpdateScrollbars()
        {
            if (m_HorizontalScrollbar) { m_HorizontalScrollbar.size = m_ContentBounds.size.x > 0 ? Mathf.Clamp01(m_ViewBounds.size.x / m_ContentBounds.size.x) : 1; m_HorizontalScrollbar.SetValueWithoutNotify(horizontalNormalizedPosition); }
            if (m_VerticalScrollbar) { m_VerticalScrollbar.size = m_ContentBounds.size.y > 0 ? Mathf.Clamp01(m_ViewBounds.size.y / m_ContentBounds.size.y) : 1; m_VerticalScrollbar.SetValueWithoutNotify(verticalNormalizedPosition); }
        }
        public Vector2 normalizedPosition { get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); } }
        public float horizontalNormalizedPosition
        {
            get
            {
                UpdateBounds();
                if (m_ContentBounds.size.x <= m_ViewBounds.size.x || Mathf.Approximately(m_ContentBounds.size.x, m_ViewBounds.size.x)) return m_ViewBounds.min.x > m_ContentBounds.min.x ? 1 : 0;
                return (m_ViewBounds.min.x - m_ContentBounds.min.x) / (m_ContentBounds.size.x - m_ViewBounds.size.x);
            }
            set => SetNormalizedPosition(value, 0);
        }
        public float verticalNormalizedPosition
        {
            get
            {
                UpdateBounds();
                if (m_ContentBounds.size.y <= m_ViewBounds.size.y || Mathf.Approximately(m_ContentBounds.size.y, m_ViewBounds.size.y)) return m_ViewBounds.min.y > m_ContentBounds.min.y ? 1 : 0;
                return (m_ViewBounds.min.y - m_ContentBounds.min.y) / (m_ContentBounds.size.y - m_ViewBounds.size.y);
            }
            set => SetNormalizedPosition(value, 1);
        }
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            UpdateBounds();
            float hiddenLength = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
            float contentBoundsMinPosition = m_ViewBounds.min[axis] - value * hiddenLength;
            float newAnchoredPosition = m_Content.anchoredPosition[axis] + contentBoundsMinPosition - m_ContentBounds.min[axis];
            var anchoredPosition = m_Content.anchoredPosition;
            if (Mathf.Abs(anchoredPosition[axis] - newAnchoredPosition) > 0.01f)
            {
                anchoredPosition[axis] = newAnchoredPosition;
                m_Content.anchoredPosition = anchoredPosition;
                m_Velocity[axis] = 0;
                UpdateBounds();
            }
        }
        protected void UpdateBounds()
        {
            var vr = viewRect.rect;
            m_ViewBounds = new Bounds(vr.center, vr.size);
            m_ContentBounds = GetBounds();
            if (m_Content == null) return;
            var contentSize = m_ContentBounds.size; var contentPos = m_ContentBounds.center; var contentPivot = m_Content.pivot;
            var excess = m_ViewBounds.size - contentSize;
            if (excess.x > 0) { contentPos.x -= excess.x * (contentPivot.x - 0.5f); contentSize.x = m_ViewBounds.size.x; }
            if (excess.y > 0) { contentPos.y -= excess.y * (contentPivot.y - 0.5f); contentSize.y = m_ViewBounds.size.y; }
            m_ContentBounds.size = contentSize; m_ContentBounds.center = contentPos;
        }
        private readonly Vector3[] m_Corners = new Vector3[4];
        private Bounds GetBounds()
        {
            if (m_Content == null) return new Bounds();
            m_Content.GetWorldCorners(m_Corners);
            var toLocal = viewRect.worldToLocalMatrix;
            var vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue); var vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            for (int j = 0; j < 4; j++) { var v = toLocal.MultiplyPoint3x4(m_Corners[j]); vMin = Vector3.Min(v, vMin); vMax = Vector3.Max(v, vMax); }
            var b = new Bounds(vMin, Vector3.zero); b.Encapsulate(vMax); return b;
        }
        private Vector2 CalculateOffset(Vector2 delta)
        {
            var offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted) return offset;
            Vector2 min = m_ContentBounds.min, max = m_ContentBounds.max;
            if (m_Horizontal)
            {
                min.x += delta.x; max.x += delta.x;
                float maxOffset = m_ViewBounds.max.x - max.x, minOffset = m_ViewBounds.min.x - min.x;
                if (minOffset < -0.001f) offset.x = minOffset; else if (maxOffset > 0.001f) offset.x = maxOffset;
            }
            if (m_Vertical)
            {
                min.y += delta.y; max.y += delta.y;
                float maxOffset = m_ViewBounds.max.y - max.y, minOffset = m_ViewBounds.min.y - min.y;
                if (maxOffset > 0.001f) offset.y = maxOffset; else if (minOffset < -0.001f) offset.y = minOffset;
            }
            return offset;
        }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => -1;
        public virtual float preferredWidth => -1;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => -1;
        public virtual float preferredHeight => -1;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => -1;
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler, ICanvasElement, ILayoutElement
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class EndEditEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [FormerlySerializedAs("text")] [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType;
        [FormerlySerializedAs("inputType")] [SerializeField] private InputType m_InputType;
        [FormerlySerializedAs("asteriskChar")] [SerializeField] private char m_AsteriskChar = '*';
        [SerializeField] private LineType m_LineType;
        [FormerlySerializedAs("validation")] [SerializeField] private CharacterValidation m_CharacterValidation;
        [FormerlySerializedAs("characterLimit")] [SerializeField] private int m_CharacterLimit;
        [FormerlySerializedAs("onSubmit")] [FormerlySerializedAs("m_OnSubmit")] [FormerlySerializedAs("m_EndEdit")] [SerializeField] private EndEditEvent m_OnEndEdit = new EndEditEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [FormerlySerializedAs("onValueChange")] [FormerlySerializedAs("m_OnValueChange")] [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [FormerlySerializedAs("onValidateInput")] [SerializeField] private OnValidateInput m_OnValidateInput;
        [FormerlySerializedAs("selectionColor")] [SerializeField] private Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        [SerializeField] private Color m_SelectionColor = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        [SerializeField] [Multiline] protected string m_Text = string.Empty;
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] private bool m_ShouldActivateOnSelect = true;
        protected int m_CaretPosition, m_CaretSelectPosition;
        private bool m_AllowInput;
        private bool m_WasCanceled;
        private string m_OriginalText = "";
        protected InputField() { }
        public bool shouldActivateOnSelect { get => m_ShouldActivateOnSelect; set => m_ShouldActivateOnSelect = value; }
        public string text { get => m_Text; set => SetText(value); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);
        public bool isFocused => m_AllowInput;
        public bool wasCanceled => m_WasCanceled;
        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public EndEditEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public OnValidateInput onValidateInput { get => m_OnValidateInput; set => m_OnValidateInput = value; }
        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) text = m_Text.Substring(0, m_CharacterLimit); } }
        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; EnforceContentType(); } }
        public LineType lineType { get => m_LineType; set { m_LineType = value; SetToCustomIfContentTypeIsNot(ContentType.Standard, ContentType.Autocorrected); } }
        public InputType inputType { get => m_InputType; set { m_InputType = value; SetToCustom(); } }
        public CharacterValidation characterValidation { get => m_CharacterValidation; set { m_CharacterValidation = value; SetToCustom(); } }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public char asteriskChar { get => m_AsteriskChar; set { m_AsteriskChar = value; UpdateLabel(); } }
        public int caretPosition { get => m_CaretSelectPosition; set { m_CaretPosition = m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length); } }
        public int selectionAnchorPosition { get => m_CaretPosition; set => m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        public int selectionFocusPosition { get => m_CaretSelectPosition; set => m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length); }

        private void SetText(string value, bool sendCallback = true)
        {
            if (text == value) return;
            if (value == null) value = "";
            value = value.Replace("\0", string.Empty);
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            if (onValidateInput != null || characterValidation != CharacterValidation.None)
            {
                m_Text = "";
                OnValidateInput validator = onValidateInput ?? Validate;
                m_CaretPosition = m_CaretSelectPosition = value.Length;
                int n = characterLimit > 0 ? Math.Min(characterLimit, value.Length) : value.Length;
                for (int i = 0; i < n; ++i) { char c = validator(m_Text, m_Text.Length, value[i]); if (c != 0) m_Text += c; }
            }
            else m_Text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
            m_CaretPosition = Math.Min(m_CaretPosition, m_Text.Length); m_CaretSelectPosition = Math.Min(m_CaretSelectPosition, m_Text.Length);
            UpdateLabel();
            if (sendCallback) SendOnValueChanged();
        }
        private void SendOnValueChanged() { UISystemProfilerApi.AddMarker("InputField.value", this); m_OnValueChanged?.Invoke(text); }
        protected void SendOnEndEdit() { UISystemProfilerApi.AddMarker("InputField.onEndEdit", this); m_OnEndEdit?.Invoke(m_Text); }
        protected void SendOnSubmit() { UISystemProfilerApi.AddMarker("InputField.onSubmit", this); m_OnSubmit?.Invoke(m_Text); }
        protected void UpdateLabel()
        {
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            if (m_TextComponent == null) return;
            m_TextComponent.text = inputType == InputType.Password ? new string(asteriskChar, m_Text.Length) : m_Text;
        }
        protected char Validate(string text, int pos, char ch)
        {
            if (characterValidation == CharacterValidation.None || !enabled) return ch;
            if (characterValidation == CharacterValidation.Integer || characterValidation == CharacterValidation.Decimal)
            {
                bool cursorBeforeDash = pos == 0 && text.Length > 0 && text[0] == '-';
                bool dashInSelection = text.Length > 0 && text[0] == '-';
                if (!cursorBeforeDash)
                {
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && !dashInSelection) return ch;
                    if ((ch == '.' || ch == ',') && characterValidation == CharacterValidation.Decimal && text.IndexOfAny(new[] { '.', ',' }) == -1) return ch;
                }
            }
            else if (characterValidation == CharacterValidation.Alphanumeric)
            {
                if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9')) return ch;
            }
            else if (characterValidation == CharacterValidation.Name)
            {
                if (char.IsLetter(ch))
                {
                    if (char.IsLower(ch) && (pos == 0 || text[pos - 1] == ' ')) return char.ToUpper(ch);
                    if (char.IsUpper(ch) && pos > 0 && text[pos - 1] != ' ' && text[pos - 1] != '\'') return char.ToLower(ch);
                    return ch;
                }
                if (ch == '\'' && !text.Contains("'") && !(pos > 0 && (text[pos - 1] == ' ' || text[pos - 1] == '\''))) return ch;
                if (ch == ' ' && pos != 0 && !(text[pos - 1] == ' ' || text[pos - 1] == '\'')) return ch;
            }
            else if (characterValidation == CharacterValidation.EmailAddress)
            {
                if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9')) return ch;
                if (ch == '@' && text.IndexOf('@') == -1) return ch;
                if ("!#$%&'*+-/=?^_`{|}~".IndexOf(ch) != -1) return ch;
                if (ch == '.') { char last = text.Length > 0 ? text[Mathf.Clamp(pos, 0, text.Length - 1)] : ' '; char next = text.Length > 0 ? text[Mathf.Clamp(pos + 1, 0, text.Length - 1)] : '\n'; if (last != '.' && next != '.') return ch; }
            }
            return (char)0;
        }
        private void EnforceContentType()
        {
            switch (contentType)
            {
                case ContentType.Standard: m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.Autocorrected: m_InputType = InputType.AutoCorrect; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.IntegerNumber: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Integer; break;
                case ContentType.DecimalNumber: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Decimal; break;
                case ContentType.Alphanumeric: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Alphanumeric; break;
                case ContentType.Name: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Name; break;
                case ContentType.EmailAddress: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.EmailAddress; break;
                case ContentType.Password: m_LineType = LineType.SingleLine; m_InputType = InputType.Password; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.Pin: m_LineType = LineType.SingleLine; m_InputType = InputType.Password; m_CharacterValidation = CharacterValidation.Integer; break;
            }
        }
        private void SetToCustomIfContentTypeIsNot(params ContentType[] allowed) { if (contentType == ContentType.Custom) return; foreach (var t in allowed) if (contentType == t) return; contentType = ContentType.Custom; }
        private void SetToCustom() { if (contentType == ContentType.Custom) return; m_ContentType = ContentType.Custom; }

        protected override void OnEnable() { base.OnEnable(); if (m_Text == null) m_Text = string.Empty; UpdateLabel(); }
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }
        public void ActivateInputField()
        {
            if (m_TextComponent == null && m_Placeholder == null && !IsActive()) return;
            if (!IsActive() || !IsInteractable() || m_AllowInput) return;
            // Focus starts at once here. Unity only sets a flag in ActivateInputField and focuses
            // in its next LateUpdate, so there isFocused is still false right after the call.
            // Unity also needs a text component before it will focus; here none is needed.
            m_AllowInput = true; m_WasCanceled = false; m_OriginalText = text;
            m_CaretPosition = 0; m_CaretSelectPosition = m_Text.Length; // the engine's onFocusSelectAll (true by default)
        }
        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            if (IsInteractable())
            {
                if (m_WasCanceled) text = m_OriginalText;
                SendOnEndEdit();
                m_CaretPosition = m_CaretSelectPosition = 0;
            }
        }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); if (shouldActivateOnSelect) ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button != PointerEventData.InputButton.Left) return; ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData) { if (!IsActive() || !IsInteractable()) return; if (!isFocused) ActivateInputField(); }
        /// <summary>
        /// Empty here. Unity reads the queued key events in this handler while the field is
        /// selected, whereas this stub reads input in LateUpdate.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        /// <summary>
        /// The three drag handlers are empty, so dragging over the text selects nothing here. Unity
        /// selects text by dragging.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }

        /// <summary>Typing while focused: takes this frame's Input.inputString, Backspace, Return and Escape.</summary>
        protected virtual void LateUpdate()
        {
            if (!m_AllowInput || !IsActive() || !IsInteractable()) return;
            if (Input.GetKeyDown(KeyCode.Escape)) { m_WasCanceled = true; DeactivateInputField(); return; }
            if (m_ReadOnly) return;
            string s = Input.inputString;
            bool changed = false;
            var sb = new StringBuilder(m_Text);
            bool Cut() { if (m_CaretPosition == m_CaretSelectPosition) return false; sb.Remove(Math.Min(m_CaretPosition, m_CaretSelectPosition), Math.Abs(m_CaretSelectPosition - m_CaretPosition)); m_CaretPosition = m_CaretSelectPosition = sb.Length; return changed = true; }
            // Backspace removes the last character here, wherever the caret is. Unity removes the
            // character before the caret.
            if (Input.GetKeyDown(KeyCode.Backspace) && !Cut() && sb.Length > 0) { sb.Length--; changed = true; }
            bool submit = false;
            foreach (char ch in s)
            {
                if (ch == '\b') { if (!Cut() && sb.Length > 0) { sb.Length--; changed = true; } continue; }
                if (ch == '\n' || ch == '\r') { if (m_LineType == LineType.MultiLineNewline) { Cut(); sb.Append('\n'); changed = true; } else { submit = true; break; } continue; }
                char c = onValidateInput != null ? onValidateInput(sb.ToString(), sb.Length, ch) : Validate(sb.ToString(), sb.Length, ch);
                if (c == 0) continue;
                Cut();
                if (characterLimit > 0 && sb.Length >= characterLimit) continue;
                // Typed characters always go to the end of the text here, and the validator above
                // is given the end as their position. Unity inserts them at the caret.
                sb.Append(c); changed = true;
            }
            if (!submit && Input.GetKeyDown(KeyCode.Return) && m_LineType != LineType.MultiLineNewline) submit = true;
            if (changed) { m_Text = sb.ToString(); m_CaretPosition = m_CaretSelectPosition = m_Text.Length; UpdateLabel(); SendOnValueChanged(); }
            if (submit) { SendOnSubmit(); DeactivateInputField(); }
        }

        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float preferredWidth => textComponent == null ? 0 : textComponent.preferredWidth;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float preferredHeight => textComponent == null ? 0 : textComponent.preferredHeight;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 1;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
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
            public OptionDataList() { }
            public List<OptionData> options { get => m_Options; set => m_Options = value; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        protected internal class DropdownItem : MonoBehaviour, IPointerEnterHandler, ICancelHandler
        {
            [SerializeField] private Text m_Text; [SerializeField] private Image m_Image; [SerializeField] private RectTransform m_RectTransform; [SerializeField] private Toggle m_Toggle;
            public Text text { get => m_Text; set => m_Text = value; }
            public Image image { get => m_Image; set => m_Image = value; }
            public RectTransform rectTransform { get => m_RectTransform; set => m_RectTransform = value; }
            public Toggle toggle { get => m_Toggle; set => m_Toggle = value; }
            public virtual void OnPointerEnter(PointerEventData eventData) { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
            public virtual void OnCancel(BaseEventData eventData) { var dropdown = GetComponentInParent<Dropdown>(); if (dropdown) dropdown.Hide(); }
        }

        [SerializeField] private RectTransform m_Template;
        [SerializeField] private Text m_CaptionText;
        [SerializeField] private Image m_CaptionImage;
        [Space] [SerializeField] private Text m_ItemText;
        [Space] [SerializeField] private int m_Value;
        [Space] [SerializeField] private OptionDataList m_Options = new OptionDataList();
        [Space] [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        private GameObject m_Dropdown;
        private GameObject m_Blocker;
        private readonly List<DropdownItem> m_Items = new List<DropdownItem>();
        private static readonly OptionData s_NoOptionData = new OptionData();
        protected Dropdown() { }

        public RectTransform template { get => m_Template; set { m_Template = value; RefreshShownValue(); } }
        public Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public Text itemText { get => m_ItemText; set { m_ItemText = value; RefreshShownValue(); } }
        public List<OptionData> options { get => m_Options.options; set { m_Options.options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value { get => m_Value; set => Set(value); }
        public void SetValueWithoutNotify(int input) => Set(input, false);
        /// <summary>Stand-in only: whether the option list is shown.</summary>
        public bool IsExpanded => m_Dropdown != null;
        private void Set(int value, bool sendCallback = true)
        {
            if (value == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(value, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) { UISystemProfilerApi.AddMarker("Dropdown.value", this); m_OnValueChanged.Invoke(m_Value); }
        }
        protected override void Awake() { base.Awake(); if (m_CaptionImage) m_CaptionImage.enabled = m_CaptionImage.sprite != null; if (m_Template) m_Template.gameObject.SetActive(false); }
        protected override void Start() { base.Start(); RefreshShownValue(); }
        protected override void OnDisable() { ImmediateDestroyDropdownList(); if (m_Blocker != null) DestroyBlocker(m_Blocker); m_Blocker = null; base.OnDisable(); }
        public void RefreshShownValue()
        {
            var data = s_NoOptionData;
            if (options.Count > 0) data = options[Mathf.Clamp(m_Value, 0, options.Count - 1)];
            if (m_CaptionText) m_CaptionText.text = data.text != null ? data.text : "";
            if (m_CaptionImage) { m_CaptionImage.sprite = data.image; m_CaptionImage.enabled = m_CaptionImage.sprite != null; }
        }
        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (var s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (var s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }
        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        public virtual void OnCancel(BaseEventData eventData) => Hide();
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null) return;
            m_Dropdown = CreateDropdownList(m_Template != null ? m_Template.gameObject : null);
            if (m_Dropdown == null) return;
            m_Dropdown.name = "Dropdown List";
            m_Dropdown.SetActive(true);
            m_Dropdown.transform.SetParent(transform, false);
            m_Items.Clear();
            for (int i = 0; i < options.Count; ++i)
            {
                var data = options[i];
                var item = AddItem(data, value == i, m_Dropdown.transform);
                if (item == null) continue;
                item.toggle.isOn = value == i;
                item.toggle.onValueChanged.AddListener(x => OnSelectItem(item.toggle));
                if (item.toggle.isOn) item.toggle.Select();
                m_Items.Add(item);
            }
            m_Blocker = CreateBlocker(null);
        }
        private DropdownItem AddItem(OptionData data, bool selected, Transform parent)
        {
            // Items are built fresh here with only a Toggle and a Text, so item.image stays null
            // and itemText is not used. Unity clones the template's item along with its own
            // graphics.
            var go = new GameObject("Item " + m_Items.Count + (data.text != null ? ": " + data.text : ""), typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var toggle = go.AddComponent<Toggle>();
            var labelGo = new GameObject("Item Label", typeof(RectTransform)); labelGo.transform.SetParent(go.transform, false);
            var label = labelGo.AddComponent<Text>(); label.text = data.text ?? "";
            var item = go.AddComponent<DropdownItem>();
            item.toggle = toggle; item.text = label; item.rectTransform = (RectTransform)go.transform;
            var created = CreateItem(item);
            if (created != null && created != item) { }
            return item;
        }
        /// <summary>
        /// Returns null here, so no blocker is made and a click outside the list does not close it.
        /// Unity's default builds a full-screen blocker that hides the list when clicked.
        /// </summary>
        protected virtual GameObject CreateBlocker(Canvas rootCanvas) => null;
        protected virtual void DestroyBlocker(GameObject blocker) { if (blocker != null) Destroy(blocker); }
        /// <summary>
        /// The template is ignored here and a bare object is made. Unity's default instantiates a
        /// copy of the template.
        /// </summary>
        protected virtual GameObject CreateDropdownList(GameObject template) => new GameObject("Dropdown List", typeof(RectTransform));
        protected virtual void DestroyDropdownList(GameObject dropdownList) { Destroy(dropdownList); }
        protected virtual DropdownItem CreateItem(DropdownItem itemTemplate) => itemTemplate;
        protected virtual void DestroyItem(DropdownItem item) { }
        public void Hide()
        {
            // The list is destroyed at once here, and DestroyItem is not called for its items.
            // Unity fades the list out and destroys it, items included, after the fade.
            if (m_Dropdown != null) { DestroyDropdownList(m_Dropdown); m_Dropdown = null; m_Items.Clear(); }
            if (m_Blocker != null) DestroyBlocker(m_Blocker);
            m_Blocker = null;
            Select();
        }
        private void ImmediateDestroyDropdownList()
        {
            foreach (var i in m_Items) if (i != null) DestroyItem(i);
            m_Items.Clear();
            if (m_Dropdown != null) DestroyDropdownList(m_Dropdown);
            m_Dropdown = null;
        }
        private void OnSelectItem(Toggle toggle)
        {
            if (!toggle.isOn) toggle.SetIsOnWithoutNotify(true);
            int selectedIndex = -1;
            for (int i = 0; i < m_Items.Count; i++) if (m_Items[i].toggle == toggle) { selectedIndex = i; break; }
            if (selectedIndex < 0) return;
            value = selectedIndex;
            Hide();
        }
    }
}

namespace UnityEngine
{
    public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout, DragUpdated, DragPerform, DragExited, Ignore, Used, ValidateCommand, ExecuteCommand, ContextClick = 16, MouseEnterWindow = 20, MouseLeaveWindow = 21 }
    [Flags] public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }
    public sealed class Event
    {
        /// <summary>
        /// Stays null unless code sets it. Unity sets it to the event being handled while OnGUI
        /// runs.
        /// </summary>
        public static Event current { get; set; }
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public EventModifiers modifiers { get; set; }
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public int clickCount { get; set; }
        public bool control => (modifiers & EventModifiers.Control) != 0;
        public void Use() { type = EventType.Used; }
    }
}
