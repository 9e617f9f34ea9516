using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Toggle built on Selectable with its own group type, delayed, double and right click events, and
/// drags passed on to a scroll rect.
/// </summary>
public class CustomToggle : Selectable, IPointerClickHandler, ISubmitHandler, ICanvasElement, IEndDragHandler, IBeginDragHandler,IDragHandler
{
    /// <summary>
    /// Transition modes that can be performed
    /// </summary>
    public enum ToggleTransition
    {
        /// <summary>
        /// No transition
        /// </summary>
        None,
        /// <summary>
        /// Fade to new color
        /// </summary>
        Fade,
    }

    /// <summary>
    /// Function definition for a callback to be called on pointer events of the toggle.
    /// </summary>
    public class TreeViewTogglePointerEvent : UnityEvent<GameObject, PointerEventData>
    {
    }

    /// <summary>
    /// Function definition for a callback to be called when the toggles value is changed.
    /// </summary>
    [System.Serializable]
    public class ToggleEvent : UnityEvent<bool> {}
    
    /// <summary>
    /// When set, drags starting on the toggle go to this scroll rect instead of onBeginDrag and
    /// onEndDrag, so a list still scrolls when the drag starts on an item.
    /// </summary>
    public ScrollRect mScrollRect;
    /// <summary>
    /// Fires DelayClickTime seconds after a single click that leaves the toggle on. An even-count
    /// click, the end of a drag or switching off cancels it.
    /// </summary>
    public TreeViewTogglePointerEvent onDelayClick = new TreeViewTogglePointerEvent();
    public TreeViewTogglePointerEvent onDoubleClick = new TreeViewTogglePointerEvent();
    public TreeViewTogglePointerEvent onRightClick = new TreeViewTogglePointerEvent();
    public TreeViewTogglePointerEvent onEndDrag = new TreeViewTogglePointerEvent();
    public TreeViewTogglePointerEvent onBeginDrag = new TreeViewTogglePointerEvent();
    
    /// <summary>
    /// The graphic that will be toggled on and off. This is meant to be used for implementing custom transition effects when the toggle state changes.
    /// </summary>
    /// <remarks>
    /// If you are looking for to have a checkmark appear next to the label then use the checkmark graphic.
    /// </remarks>
    public Graphic graphic;

    [SerializeField]
    CustomToggleGroup m_Group;
    /// <summary>
    /// Group the toggle belongs to.
    /// </summary>
    /// <remarks>
    /// Adding a toggle to a group will force isOn to true and force all other active toggles in the group to false.
    /// </remarks>
    public CustomToggleGroup group
    {
        get { return m_Group; }
        set
        {
            // Unregisters from the old group and registers with the new one; if this toggle is on,
            // the new group switches its other toggles off.
            SetToggleGroup(value, true);
            m_Group = value;
            PlayEffect(true);
        }
    }

    [Tooltip("Is the toggle currently on or off?")]
    [SerializeField]
    private bool m_IsOn;

    /// <summary>
    /// Transition mode for the toggle.
    /// </summary>
    public ToggleTransition toggleTransition = ToggleTransition.Fade;

    /// <summary>
    /// Event fires whenever the toggle value is changed.
    /// </summary>
    public ToggleEvent onValueChanged = new ToggleEvent();

    /// <summary>
    /// Texts are tinted only when isOn changes through Set, not on enable or start.
    /// </summary>
    public bool ColorSwitch = false;
    
    public UnityEngine.UI.Graphic[] ColorChangingTexts;
    
    public Color DefaultColor = Color.white;
    
    public Color SelectedColor = Color.black;

    /// <summary>
    /// Read once in Start; later changes do not alter the wait.
    /// </summary>
    public float DelayClickTime = 0.6f;
    
    WaitForSeconds mWaitForDelay;

    protected CustomToggle()
    {}

    /// <summary>
    /// See: LayoutRebuilder.Rebuild, which in turn calls OnLayoutUpdate, OnLayoutComplete and OnGraphicUpdateComplete.
    /// </summary>
    public virtual void Rebuild(UnityEngine.UI.CanvasUpdate executing)
    {}

    /// <summary>
    /// Layout has been completed.
    /// </summary>
    public virtual void LayoutComplete(){}

    /// <summary>
    /// Graphic update has been completed.
    /// </summary>
    public virtual void GraphicUpdateComplete() {}

    protected override void OnEnable()
    {
        base.OnEnable();
        // Passes false so m_Group is kept; this re-registers the toggle that OnDisable removed.
        SetToggleGroup(m_Group, false);
        PlayEffect(true);
    }

    protected override void OnDisable()
    {
        // Unregisters while keeping m_Group for the next enable.
        SetToggleGroup(null, false);
        base.OnDisable();
    }

    protected override void OnDidApplyAnimationProperties()
    {
        // Check if isOn has been changed by the animation.
        // Unfortunately there is no way to check if we don we are playing the
        // inverse animation.
        if (graphic != null)
        {
            // Alpha near zero is read as off, anything else as on.
            bool oldValue = !Mathf.Approximately(graphic.canvasRenderer.GetColor().a, 0);
            if (m_IsOn != oldValue)
            {
                m_IsOn = oldValue;
                Set(!oldValue);
            }
        }

        base.OnDidApplyAnimationProperties();
    }

    // Sets the group without any kind of notification.
    // Designed for use in setting the group in the inspector.
    void SetToggleGroup(CustomToggleGroup newGroup, bool setMemberValue)
    {
        CustomToggleGroup oldGroup = m_Group;

        // Sometimes IsActive returns false in OnDisable so don't check for it.
        // Rather remove the toggle too often than too little.
        if (m_Group != null)
            m_Group.UnregisterToggle(this);

        // At runtime the group variable should be set but not when calling this method from OnEnable or OnDisable.
        // That's why we use the setMemberValue parameter.
        if (setMemberValue)
            m_Group = newGroup;

        // Only register to the new group if this Toggle is active.
        if (newGroup != null && IsActive())
            newGroup.RegisterToggle(this);

        // If we are in a new group, and this toggle is on, notify group.
        // Note: Don't refer to m_Group here as it's not guaranteed to have been set.
        if (newGroup != null && newGroup != oldGroup && isOn && IsActive())
            newGroup.NotifyToggleOn(this);
    }

    /// <summary>
    /// Whether the toggle is currently on or off. When changed this will trigger a group wide notification to ensure only one toggle is on at a time.
    /// </summary>
    public bool isOn { get => m_IsOn; set => Set(value); }

    /// <summary>
    /// Set isOn without invoking onValueChanged callback.
    /// </summary>
    /// <param name="value">New Value for isOn.</param>
    public void SetIsOnWithoutNotify(bool value)
    {
        Set(value, false);
    }

    void Set(bool value, bool sendCallback = true)
    {
        if (m_IsOn == value)
            return;

        // if we are in a group and set to true, do group logic
        m_IsOn = value;
        // Group rules apply only while both the group and this toggle are active and enabled;
        // otherwise the value is stored as given.
        if (m_Group != null && m_Group.isActiveAndEnabled && isActiveAndEnabled)
        {
            // Switching off the only on toggle in a group without allowSwitchOff forces it back
            // on, and the callback below still reports true.
            if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this);
            }
        }

        // With transition None the alpha changes at once; with Fade it takes 0.1 seconds.
        PlayEffect(toggleTransition == ToggleTransition.None);
        if (sendCallback)
        {
            UISystemProfilerApi.AddMarker("Toggle.value", this);
            onValueChanged.Invoke(m_IsOn);
        }

        if (ColorSwitch)
        {
            if (ColorChangingTexts != null)
            {
            
                GraphicsSet(ColorChangingTexts,isOn ? SelectedColor : DefaultColor);
            }
        }
        // Turning off cancels a pending delayed click. Stopping by name works because the
        // coroutine is started by name.
        if(!isOn)
        {
            StopCoroutine("DelayedClick");
        }
    }

    // Whether the toggle is on
    void PlayEffect(bool instant)
    {
        if (graphic == null)
            return;

        // The alpha fade ignores time scale.
        graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true);
    }
    
    protected override void Start()
    {
        PlayEffect(true);
        // One WaitForSeconds is created here and reused by every delayed click.
        mWaitForDelay = new WaitForSeconds(DelayClickTime);
    }

    private void InternalToggle()
    {
        if (!IsActive() || !IsInteractable())
            return;

        isOn = !isOn;
    }

    /// <summary>
    /// React to clicks.
    /// </summary>
    /// <param name="eventData">Current event data.</param>
    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // Even counts cancel a pending delayed click; only a count of exactly 2 raises
            // onDoubleClick. A third click is odd again and may arm a new delay.
            if (eventData.clickCount % 2 == 0)
            {
                if (eventData.clickCount == 2)
                {
                    onDoubleClick.Invoke(gameObject, eventData);
                }

                StopCoroutine("DelayedClick");
            }

            // isOn is checked before the toggle flips. If the flip leaves it off, Set stops the
            // coroutine again, so it survives only when a group keeps this toggle on.
            if (eventData.clickCount % 2 == 1 && isOn)
            {
                StartCoroutine("DelayedClick", eventData);
            }

            // Every left click toggles, so a double click toggles twice.
            InternalToggle();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            onRightClick.Invoke(gameObject, eventData);
        }
    }

    /// <summary>
    /// Handling for when the submit key is pressed.
    /// </summary>
    /// <param name="eventData">Current event data.</param>
    public virtual void OnSubmit(BaseEventData eventData)
    {
        // Submit toggles but raises none of the click events.
        InternalToggle();
    }

    IEnumerator DelayedClick(PointerEventData eventData)
    {
        yield return mWaitForDelay;
        onDelayClick.Invoke(gameObject, eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Ending a drag cancels a pending delayed click.
        StopCoroutine("DelayedClick");
        if (mScrollRect != null)
        {
            mScrollRect.OnEndDrag(eventData);
        }
        else
        {
            onEndDrag.Invoke(gameObject, eventData);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (mScrollRect != null)
        {
            mScrollRect.OnBeginDrag(eventData);
        }
        else
        {
            onBeginDrag.Invoke(gameObject, eventData);
        }
    }

    /// <summary>
    /// Without a scroll rect, dragging raises only the begin and end events.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (mScrollRect != null)
        {
            mScrollRect.OnDrag(eventData);
        }
    }

    private void GraphicsSet(Graphic[] graphics, Color color)
    {
        if (graphics == null)
            return;

        foreach (var graphic in graphics)
        {
            if (graphic != null)
            {
                graphic.color = color;
            }
        }
    }
    
    /// <summary>
    /// Maps ICanvasElement.transform to the component's transform.
    /// </summary>
    Transform ICanvasElement.transform
    {
        get { return transform; }
    }
}
