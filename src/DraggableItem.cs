/*
 * A UI item that can be dragged onto DropTarget objects sharing its ParentID, and that passes
 * left-button presses and clicks on to a separate ClickableTarget. When a DragHandle is assigned,
 * beginning a drag lets subscribers prepare it through onDragHandleInit, shows it, and then moves
 * it under the pointer on every drag step. Without a handle, the drag cursor is shown instead.
 * Ending the drag restores the system cursor, hides the handle, raycasts under the pointer and
 * reports the first matching DropTarget through onEndDrag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class DraggableItem : Selectable, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerClickHandler
{
    public int ParentID;

    public int Index;

    [SerializeField] private GameObject DragHandle;

    [SerializeField] private GameObject ClickableTarget;

    public UnityAction<DropTarget> onEndDrag;
    
    public UnityAction<GameObject> onDragHandleInit;

    public void OnBeginDrag(PointerEventData eventData)
    {
        // The bool cast uses Unity's object test, so a destroyed handle also counts as missing.
        if (!(bool)DragHandle)
        {
            UIManager.Instance.SetDragCursor();
            return;
        }
        
        // The callback runs before SetActive, so subscribers can fill in the handle before it is
        // shown.
        onDragHandleInit?.Invoke(DragHandle);
        
        DragHandle.SetActive(true);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        UIManager.Instance.SetSystemCursor();
       
        if ((bool)DragHandle)
        {
            DragHandle.SetActive(false);
        }
        
        // onEndDrag is not raised when no DropTarget with this ParentID is under the pointer.
        if (TryFindDropTarget(eventData, out var dropTarget))
        {
            onEndDrag?.Invoke(dropTarget);
        }
    }

    private bool TryFindDropTarget(PointerEventData eventData, out DropTarget dropTarget)
    {
        dropTarget = null;
        // The result list is borrowed from a pool and handed back when the method exits.
        using var pooledRaycastResult = ListPool<RaycastResult>.Block(out List<RaycastResult> result);
        EventSystem.current.RaycastAll(eventData, result);
        // EventSystem.RaycastAll sorts its hits nearest first, so the topmost matching target
        // wins.
        foreach (RaycastResult item in result)
        {
            if (!item.isValid)
            {
                continue;
            }

            dropTarget = item.gameObject.GetComponent<DropTarget>();
            // Targets with another ParentID are skipped: an item with ParentID 2 ignores a
            // DropTarget with ParentID 3 even when that target lies on top. On a false result,
            // dropTarget may still hold the last component checked, so callers go by the return
            // value.
            if ((bool)dropTarget && dropTarget.ParentID == ParentID)
            {
                return true;
            }
        }

        return false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if ((bool)DragHandle)
        {
            Vector2 screenPos = eventData.position;
            Vector2 localPointInRectangle;
            // The handle's parent rect defines the space its localPosition is measured in. A null
            // camera is the conversion Unity uses for screen-space overlay canvases.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(DragHandle.transform.parent as RectTransform, screenPos, null, out localPointInRectangle);
            (DragHandle.transform as RectTransform).localPosition = localPointInRectangle;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only the left button is relayed. Right and middle clicks reach no target.
        if ((bool)ClickableTarget && eventData.button == PointerEventData.InputButton.Left)
        {
            ExecuteEvents.Execute(ClickableTarget, eventData, ExecuteEvents.pointerClickHandler);
        }
    }

    /// <summary>
    /// The base Selectable handler is not called, so this item's own pressed-state transition does
    /// not run here.
    /// </summary>
    public override void OnPointerDown(PointerEventData eventData)
    {
        if ((bool)ClickableTarget && eventData.button == PointerEventData.InputButton.Left)
        {
            ExecuteEvents.Execute(ClickableTarget, eventData, ExecuteEvents.pointerDownHandler);
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        if ((bool)ClickableTarget && eventData.button == PointerEventData.InputButton.Left)
        {
            ExecuteEvents.Execute(ClickableTarget, eventData, ExecuteEvents.pointerUpHandler);
        }
    }
}
