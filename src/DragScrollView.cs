/*
 * Forwards drag events received on this object to a ScrollRect, so that dragging content inside a
 * scroll view scrolls it. The target is the assigned scrollView or, if none is assigned, the
 * nearest ScrollRect on this object or its parents when Start runs. A hidden serialized
 * draggablePanel value is moved into scrollView on enable. Re-enabling after Start searches again
 * when the target was auto-found or never resolved.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// (Legacy) drag and scrollview.
/// </summary>
public class DragScrollView : EventTriggerListener
{
    /// <summary>
    /// Scroll view.
    /// </summary>
    public ScrollRect scrollView;

    [HideInInspector]
    [SerializeField]
    private ScrollRect draggablePanel;

    bool mAutoFind = false;
    bool mStarted = false;

    Transform mTrans;
    ScrollRect mScroll;

    void OnEnable()
    {
        mTrans = transform;

        // The hidden value is copied once and then cleared, so a later enable does not copy it
        // over an assigned scrollView.
        if (scrollView == null && draggablePanel != null)
        {
            scrollView = draggablePanel;
            draggablePanel = null;
        }

        // The mStarted check leaves the first search to Start.
        if (mStarted && (mAutoFind || mScroll == null))
        {
            FindScrollView();
        }
    }

    void Start()
    {
        mStarted = true;
        FindScrollView();
    }

    /// <summary>
    /// Find the scroll view.
    /// </summary>
    void FindScrollView()
    {
        var sv = mTrans.GetComponentInParent<ScrollRect>();

        if (scrollView == null)
        {
            scrollView = sv;
            // mAutoFind marks the target as coming from the hierarchy, so each re-enable looks it
            // up again, for example after the object has been moved under another parent.
            mAutoFind = true;
        }
        else if (scrollView == sv)
        {
            mAutoFind = true;
        }

        mScroll = scrollView;
    }

    /// <summary>
    /// Drag call.
    /// </summary>
    public override void OnDrag(PointerEventData eventData)
    {
        scrollView.OnDrag(eventData);
    }

    public override void OnInitializePotentialDrag(PointerEventData eventData)
    {
        scrollView.OnInitializePotentialDrag(eventData);
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        scrollView.OnBeginDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        scrollView.OnEndDrag(eventData);
    }
}
