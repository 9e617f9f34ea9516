/*
 * Base class for the tabs of the character panel. Init binds the tab's own container and parent.
 * Show and Hide switch visibility and input through the CanvasGroup and record the access level,
 * and UpdateUI stores the current character.
 */
using UnityEngine;

public class CharacterUISubPanel : MonoBehaviour
{
    public CanvasGroup CanvasGroup;

    protected TransformContainer Container;
    protected Character Chr;
    protected UIAccess CurUIAccess;
    protected PanelBase ParentPanel;

    public bool IsShow { get; private set; }

    public virtual void Init(TransformContainer container, PanelBase parentPanel)
    {
        IsShow = false;
        Container = container[transform];
        ParentPanel = parentPanel;
    }

    public virtual void UnInit()
    {
    }

    public virtual void UpdatePerSec()
    {
    }

    public virtual void Show(UIAccess access)
    {
        CurUIAccess = access;
        CanvasGroup.alpha = 1;
        CanvasGroup.blocksRaycasts = true;
        IsShow = true;
    }

    public virtual void Hide()
    {
        CanvasGroup.alpha = 0;
        CanvasGroup.blocksRaycasts = false;
        IsShow = false;
        // Hide clears Chr, so after the next Show, UpdateUI must run before a subclass reads Chr.
        Chr = null;
    }

    public virtual void UpdateUI(Character character)
    {
        Chr = character;
    }

    public virtual bool TryCancel()
    {
        return true;
    }
}
