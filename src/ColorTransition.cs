/*
 * Tints a target Graphic according to pointer state, working like a Selectable's colour transition
 * without being one. Pointer handlers update two flags, and currentSelectionState turns those
 * flags and the interactable flag into one state. DoTransition then cross-fades the target to the
 * matching ColorBlock colour. Enabling applies the state instantly, and disabling clears the flags
 * and resets the tint to white.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;

[ExecuteAlways]
[DisallowMultipleComponent]
public class ColorTransition : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Graphic Target;
    [SerializeField] private bool m_interactable = true;
    [FormerlySerializedAs("colors")]
    [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
    private bool isPointerDown = false;
    private bool isPointerInside = false;

    public bool interactable
    {
        get => m_interactable;
        set
        {
            m_interactable = value;
            DoTransition(false);
        }
    }

    /// <summary>
    /// The m_EnableCalled guard makes a repeated OnEnable without an OnDisable in between do
    /// nothing, and OnDisable likewise only runs after an OnEnable.
    /// </summary>
    protected override void OnEnable()
    {
        if (m_EnableCalled)
            return;

        base.OnEnable();
        isPointerDown = false;
        DoTransition(true);

        m_EnableCalled = true;
    }

    protected override void OnDisable()
    {
        if (!m_EnableCalled)
            return;

        base.OnDisable();
        isPointerDown = false;
        isPointerInside = false;
        StartColorTween(Color.white, true);

        m_EnableCalled = false;
    }

    private bool m_EnableCalled = false;

    enum SelectionState
    {
        Normal,
        Highlighted,
        Pressed,
        Disabled,
    }

    /// <summary>
    /// Checked in priority order: Disabled beats Pressed, which beats Highlighted. For example, a
    /// pointer held down inside the graphic yields Pressed, and if interactable is false the result
    /// is Disabled whatever the flags say.
    /// </summary>
    private SelectionState currentSelectionState
    {
        get
        {
            if (!m_interactable)
                return SelectionState.Disabled;

            if (isPointerDown)
                return SelectionState.Pressed;

            if (isPointerInside)
                return SelectionState.Highlighted;

            return SelectionState.Normal;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        isPointerDown = true;
        EvaluateAndTransitionToSelectionState();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isPointerDown = false;
        EvaluateAndTransitionToSelectionState();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isPointerInside = true;
        EvaluateAndTransitionToSelectionState();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isPointerInside = false;
        EvaluateAndTransitionToSelectionState();
    }

    /// <summary>
    /// Transition the Selectable to the entered state.
    /// </summary>
    private void DoTransition(bool instant)
    {
        if (!gameObject.activeInHierarchy)
            return;

        Color targetColor = currentSelectionState switch
        {
            SelectionState.Normal => m_Colors.normalColor,
            SelectionState.Highlighted => m_Colors.highlightedColor,
            SelectionState.Pressed => m_Colors.pressedColor,
            SelectionState.Disabled => m_Colors.disabledColor,
            _ => Color.black
        };

        // colorMultiplier scales every channel, so a multiplier of 2 turns a normal colour of
        // (0.5, 0.5, 0.5, 1) into (1, 1, 1, 2).
        StartColorTween(targetColor * m_Colors.colorMultiplier, instant);
    }

    private void StartColorTween(Color targetColor, bool instant)
    {
        if (Target == null)
            return;
        Target.CrossFadeColor(targetColor, instant ? 0f : m_Colors.fadeDuration, true, true);
    }

    private void EvaluateAndTransitionToSelectionState()
    {
        // While the component is not interactable, the flags still change but the Disabled colour
        // stays; setting interactable re-runs DoTransition to catch up.
        if (!isActiveAndEnabled || !m_interactable)
            return;

        DoTransition(false);
    }
}
