/*
 * Screen-space gizmo handles for moving, rotating and scaling a 2D object seen through one shared
 * scene camera. Each tool wraps a UI container over a parent panel. LoadFromTrans reads a
 * Transform's position, z angle and x/y scale and passes them to SetTRS, which places the
 * container at the object's projected screen point. Drag handlers turn pointer positions into
 * world points, compare them with LastDragPos captured in OnBeginDrag, and report through
 * OnDragTool. The move tool reports an accumulated absolute position, the rotate tool an angle,
 * and the scale tool a per-event delta in the object's local axes.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EditableAnimTool
{
    /// <summary>
    /// Shared by every tool instance; MousePosToWorldPos and all SetTRS overrides project through
    /// it, so it must be assigned before any tool is used.
    /// </summary>
    public static Camera SceneCamera;
    public TransformContainer Parent;
    public TransformContainer Container;

    /// <summary>
    /// World point of the previous drag event, set on drag start and advanced on each drag step so
    /// deltas are measured per event.
    /// </summary>
    public Vector2 LastDragPos;
    /// <summary>
    /// World position the move tool adds drag deltas to; it is seeded here, so LoadFromTrans should
    /// run before the move tool is dragged.
    /// </summary>
    public Vector2 LastTransPos;

    public void SetActive(bool b)
    {
        Container.SetActive(b);
    }

    public virtual void LoadFromTrans(Transform trans)
    {
        // Only the z Euler angle and x/y scale are kept, since the tools work in the 2D plane.
        var pos = LastTransPos = trans.position;
        var rot = trans.rotation;
        var scale = trans.localScale;
        SetTRS(new Vector2(pos.x, pos.y), rot.eulerAngles.z, new Vector2(scale.x, scale.y));
    }

    protected virtual void OnBeginDrag(Vector2 mousePos)
    {
        Vector3 worldPos = MousePosToWorldPos(mousePos);
        LastDragPos = new Vector2(worldPos.x, worldPos.y);
    }

    public Vector3 MousePosToWorldPos(Vector2 mousePos)
    {
        // Pixels become viewport coordinates (0..1) before the helper maps them into the scene at
        // depth 0.
        Vector3 pos = SceneCamera.ScreenToViewportPoint(mousePos);
        return CustomCameraUtil3D.ForwardCameraViewPosToScenePos(SceneCamera, pos, 0);
    }

    /// <summary>
    /// Base versions do nothing or return zero; subclasses override SetTRS to place their handles.
    /// </summary>
    public virtual void SetTRS(Vector2 trans, float rot, Vector2 scale) { }
    public virtual Vector2 GetTrans() { return Vector2.zero; }
    public virtual float GetRot() { return 0; }
    public virtual Vector2 GetScale() { return Vector2.zero; }
}

public class EditableAnimMoveTool : EditableAnimTool
{
    public TransformContainer Center;
    public TransformContainer BarX;
    public TransformContainer BarY;

    /// <summary>
    /// Receives the running world position after each drag step.
    /// </summary>
    public Action<Vector2> OnDragTool;

    public EditableAnimMoveTool(TransformContainer parent, TransformContainer root)
    {
        Parent = parent;
        Container = root;

        // Handles are looked up by child name, so the root must contain these names.
        Center = Container["Center"];
        BarX = Container["BarX"];
        BarY = Container["BarY"];

        Center.SetOnBeginDrag(delegate (GameObject o, PointerEventData e) { OnBeginDrag(e.position); });
        Center.SetOnDrag(delegate (GameObject o, PointerEventData e) { OnDragCenter(e.position); });
        BarX.SetOnBeginDrag(delegate (GameObject o, PointerEventData e) { OnBeginDrag(e.position); });
        BarX.SetOnDrag(delegate (GameObject o, PointerEventData e) { OnDragX(e.position); });
        BarY.SetOnBeginDrag(delegate (GameObject o, PointerEventData e) { OnBeginDrag(e.position); });
        BarY.SetOnDrag(delegate (GameObject o, PointerEventData e) { OnDragY(e.position); });
    }

    public override void SetTRS(Vector2 trans, float rot, Vector2 scale)
    {
        Vector2 localPos;
        Vector3 screenPos = SceneCamera.WorldToScreenPoint(new Vector3(trans.x, trans.y));
        // If the point cannot be mapped into the parent rect, the container stays where it was.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(Parent.rectTransform, screenPos, null, out localPos))
        {
            // The local point is relative to the parent's pivot; for a center-pivoted 800x600
            // parent, (0,0) becomes (400,300).
            localPos += Parent.rectTransform.rect.size * 0.5f;
            PanelUtil.SetByRelateToParentRect(Parent.rectTransform, Container.rectTransform, new Rect() { size = Container.rectTransform.rect.size, center = localPos });
        }
    }

    private void OnDragCenter(Vector2 mousePos)
    {
        Vector3 worldPos = MousePosToWorldPos(mousePos);
        Vector2 curPos = new Vector2(worldPos.x, worldPos.y);
        Vector2 diff = curPos - LastDragPos;
        // Example: last drag at (1,1) and pointer now at (1.5,0.8) gives diff (0.5,-0.2), which is
        // added to LastTransPos.
        LastTransPos += diff;
        LastDragPos = curPos;
        OnDragTool?.Invoke(LastTransPos);
    }

    private void OnDragX(Vector2 mousePos)
    {
        Vector3 worldPos = MousePosToWorldPos(mousePos);
        // Keeping y from LastDragPos makes diff.y zero, so only x moves; OnDragY does the same for
        // x.
        Vector2 curPos = new Vector2(worldPos.x, LastDragPos.y);
        Vector2 diff = curPos - LastDragPos;
        LastTransPos += diff;
        LastDragPos = curPos;
        OnDragTool?.Invoke(LastTransPos);
    }

    private void OnDragY(Vector2 mousePos)
    {
        Vector3 worldPos = MousePosToWorldPos(mousePos);
        Vector2 curPos = new Vector2(LastDragPos.x, worldPos.y);
        Vector2 diff = curPos - LastDragPos;
        LastTransPos += diff;
        LastDragPos = curPos;
        OnDragTool?.Invoke(LastTransPos);
    }
}

public class EditableAnimRotateTool : EditableAnimTool
{
    public TransformContainer RotBar;

    public float RotValue;
    /// <summary>
    /// World-space pivot stored by SetTRS; OnDrag measures the pointer direction from it.
    /// </summary>
    public Vector3 CenterPos;

    public Action<float> OnDragTool;

    public EditableAnimRotateTool(TransformContainer parent, TransformContainer root)
    {
        Parent = parent;
        Container = root;

        RotBar = Container["RotBar"];

        RotBar.SetOnBeginDrag(delegate (GameObject o, PointerEventData e) { OnBeginDrag(e.position); });
        RotBar.SetOnDrag(delegate (GameObject o, PointerEventData e) { OnDrag(e.position); });
    }

    public override void SetTRS(Vector2 trans, float rot, Vector2 scale)
    {
        Vector2 localPos;
        CenterPos = new Vector3(trans.x, trans.y);
        Vector3 screenPos = SceneCamera.WorldToScreenPoint(CenterPos);
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(Parent.rectTransform, screenPos, null, out localPos))
        {
            localPos += Parent.rectTransform.rect.size * 0.5f;
            PanelUtil.SetByRelateToParentRect(Parent.rectTransform, Container.rectTransform, new Rect() { size = Container.rectTransform.rect.size, center = localPos });
        }
        Quaternion q = Quaternion.Euler(0, 0, rot);
        RotBar.transform.rotation = q;
    }

    private void OnDrag(Vector2 mousePos)
    {
        Vector3 worldPos = MousePosToWorldPos(mousePos);
        Vector3 v = worldPos - CenterPos;
        LastDragPos = worldPos;
        // A pointer exactly on the pivot gives no direction, so no angle is reported.
        if (v != Vector3.zero)
        {
            // Angle is measured from world up: a pointer directly right of the pivot, v = (1,0,0),
            // gives a z of 270.
            Quaternion q = Quaternion.FromToRotation(Vector3.up, v);
            RotValue = q.eulerAngles.z;
            OnDragTool?.Invoke(RotValue);
        }
    }
}

public class EditableAnimScaleTool : EditableAnimTool
{
    public TransformContainer Center;
    public TransformContainer BarX;
    public TransformContainer BarY;

    public Action<Vector2> OnDragTool;

    /// <summary>
    /// Set by SetTRS only; the drag handlers report deltas instead of changing it.
    /// </summary>
    public Vector2 ScaleValue;

    public Vector2 Rotate;
    public Quaternion Rot;

    public EditableAnimScaleTool(TransformContainer parent, TransformContainer root)
    {
        Parent = parent;
        Container = root;

        Center = Container["Center"];
        // The bars are children of Center rather than Container, so they turn with Center's
        // rotation.
        BarX = Center["BarX"];
        BarY = Center["BarY"];

        Center.SetOnBeginDrag(delegate (GameObject o, PointerEventData e) { OnBeginDrag(e.position); });
        Center.SetOnDrag(delegate (GameObject o, PointerEventData e) { OnDragCenter(e.position); });
        BarX.SetOnBeginDrag(delegate (GameObject o, PointerEventData e) { OnBeginDrag(e.position); });
        BarX.SetOnDrag(delegate (GameObject o, PointerEventData e) { OnDragX(e.position); });
        BarY.SetOnBeginDrag(delegate (GameObject o, PointerEventData e) { OnBeginDrag(e.position); });
        BarY.SetOnDrag(delegate (GameObject o, PointerEventData e) { OnDragY(e.position); });
    }

    public override void SetTRS(Vector2 trans, float rot, Vector2 scale)
    {
        Vector2 localPos;
        Vector3 screenPos = SceneCamera.WorldToScreenPoint(new Vector3(trans.x, trans.y));
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(Parent.rectTransform, screenPos, null, out localPos))
        {
            localPos += Parent.rectTransform.rect.size * 0.5f;
            PanelUtil.SetByRelateToParentRect(Parent.rectTransform, Container.rectTransform, new Rect() { size = Container.rectTransform.rect.size, center = localPos });
        }
        Quaternion q = Quaternion.Euler(0, 0, rot);
        // Rot is kept so drag deltas can be turned back into the object's local axes.
        Center.transform.rotation = Rot = q;
        Rotate = q * Vector3.up;
        ScaleValue = scale;
    }

    private void OnDragCenter(Vector2 mousePos)
    {
        Vector3 worldPos = MousePosToWorldPos(mousePos);
        Vector2 curPos = new Vector2(worldPos.x, worldPos.y);
        Vector2 diff = curPos - LastDragPos;
        // Example: with rot 90, a world drag of (0,1) becomes (1,0), i.e. a push along the
        // object's local x.
        diff = Quaternion.Inverse(Rot) * (Vector3)diff;
        LastDragPos = curPos;
        // Unlike the move tool, this passes a per-event delta, not a running total; the receiver
        // must accumulate it.
        OnDragTool?.Invoke(diff);
    }

    private void OnDragX(Vector2 mousePos)
    {
        Vector3 worldPos = MousePosToWorldPos(mousePos);
        Vector2 curPos = new Vector2(worldPos.x, worldPos.y);
        Vector2 diff = curPos - LastDragPos;
        diff = Quaternion.Inverse(Rot) * (Vector3)diff;
        // Local y is dropped so BarX changes only the local x component.
        diff.y = 0;
        LastDragPos = curPos;
        OnDragTool?.Invoke(diff);
    }

    private void OnDragY(Vector2 mousePos)
    {
        Vector3 worldPos = MousePosToWorldPos(mousePos);
        Vector2 curPos = new Vector2(worldPos.x, worldPos.y);
        Vector2 diff = curPos - LastDragPos;
        diff = Quaternion.Inverse(Rot) * (Vector3)diff;
        diff.x = 0;
        LastDragPos = curPos;
        OnDragTool?.Invoke(diff);
    }
}
