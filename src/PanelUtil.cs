/*
 * Converts rectangles between world, viewport, canvas and parent-local space, and places children
 * by stretching their anchors and setting offsets. Most placement helpers end in
 * SetByRelateToParentRect, where a rectangle is measured from the parent's bottom-left corner. The
 * world-to-screen path runs WorldRectToScreenRect, which yields a 0-to-1 viewport rect, and then
 * ScreenRectToCanvasRect, which scales that rect by the canvas size. GetWorldRect reuses one
 * static corner buffer on every call.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 这个类用以处理UI相关的转换
/// 包括在不同的Panel之间转换区域、在屏幕区域和Panel区域之间的转换等等
/// 提供默认的转换方法
/// </summary>
public static class PanelUtil
{
    static Vector3[] CornerCache = new Vector3[4];

    public static Rect GetWorldRect(RectTransform panel)
    {
        panel.GetWorldCorners(CornerCache);
        // Corners come back as bottom-left, top-left, top-right, bottom-right, so indices 0 and 2
        // give the minimum and maximum. Corners (10,20) and (110,70) give the rect (10,20,100,50).
        Rect rect = new Rect(CornerCache[0].x, CornerCache[0].y, CornerCache[2].x - CornerCache[0].x, CornerCache[2].y - CornerCache[0].y);
        return rect;
    }

    public static void SetByRelateToParentRect(RectTransform parent, RectTransform child, Rect relate)
    {
        child.anchorMin = Vector2.zero;
        child.anchorMax = Vector2.one;
        child.offsetMin = relate.min;
        // With stretched anchors, offsetMax is measured from the parent's top-right corner. A
        // parent of 800x600 and relate (100,50,200,100) give offsetMin (100,50) and offsetMax
        // (-500,-450).
        child.offsetMax = relate.max - parent.rect.size;
    }

    public static void SetByRelateToCanvasRect(RectTransform parent, RectTransform set, Rect relate)
    {
        Rect parentRect = GetWorldRect(parent);
        Rect rect = relate;
        rect.position -= parentRect.position;
        set.anchorMin = Vector2.zero;
        set.anchorMax = Vector2.one;
        set.offsetMin = rect.min;
        set.offsetMax = rect.max - parent.rect.size;
    }
    /// <summary>
    /// UI拉伸
    /// </summary>
    public static void StretchRect(this RectTransform rectTransform)
    {
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
    }

    public static bool GetMouseRelatePos(Vector2 MousePos, RectTransform rt, out Vector2 Pos)
    {
        bool result = RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, MousePos, null, out Pos);
        if (result)
        {
            // This moves the origin from the pivot to the bottom-left corner. For a 200x100 rect
            // with a centred pivot, rect.position is (-100,-50), so local (0,0) becomes (100,50).
            Pos -= rt.rect.position;
        }
        return result;
    }
    /// <summary>
    /// 通过子Panel的位置来计算中心在父Panel中的位置
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="child"></param>
    /// <returns></returns>
    public static Rect GetRectRelateToParent(RectTransform parent, RectTransform child)
    {
        // Parent 400x300, anchorMin (0.5,0.5) and offsetMin (-50,-25) give a bottom-left of
        // (150,125).
        return new Rect(child.offsetMin + parent.rect.size * child.anchorMin, child.rect.size);
    }
    public static void SetParentAndKeepSize(RectTransform parent, RectTransform child)
    {
        Vector3 localPos = child.localPosition;
        Vector3 localScale = child.localScale;
        Quaternion localRotation = child.localRotation;
        Vector2 anchoredPosition = child.anchoredPosition;
        Vector3 anchoredPosition3D = child.anchoredPosition3D;
        Vector2 anchorMax = child.anchorMax;
        Vector2 anchorMin = child.anchorMin;
        Vector2 offsetMax = child.offsetMax;
        Vector2 offsetMin = child.offsetMin;
        Vector2 pivot = child.pivot;
        Vector2 sizeDelta = child.sizeDelta;

        // By default SetParent keeps the world position and so rewrites the local values. The
        // saved values are written back afterwards, with the local transform last, so the child
        // keeps its layout.
        child.SetParent(parent);
        child.SetAsLastSibling();

        child.anchoredPosition = anchoredPosition;
        child.anchoredPosition3D = anchoredPosition3D;
        child.anchorMax = anchorMax;
        child.anchorMin = anchorMin;
        child.offsetMax = offsetMax;
        child.offsetMin = offsetMin;
        child.pivot = pivot;
        child.sizeDelta = sizeDelta;

        child.localPosition = localPos;
        child.localScale = localScale;
        child.localRotation = localRotation;
    }

    public static float CalculateTextSize(int TexLength , float FontSize)
    {
        // Scales the font size by 96/72 for each character: size 12 and 10 characters give 16 × 10
        // = 160.
        return (FontSize / 72 * 96) * TexLength;
    }

    /// <summary>
    /// 将世界空间中的物体转换到屏幕空间，也就是平面上。
    /// </summary>
    /// <param name="PlaneRectSize">世界空间的宽和长</param>
    /// <param name="PlanePos">世界空间下Plane的坐标位置</param>
    /// <param name="ZDeep">Plane的Z轴深度</param>
    /// <param name="camera">相机</param>
    /// <returns></returns>
    public static Rect WorldRectToScreenRect(Vector2 PlaneRectSize, Vector2 PlanePos , float ZDeep , Camera camera)
    {
        Transform cameraTransform = camera.transform;
        //相机此时是透视模式，则计算Z方向投影在平面上的面积大小
        Vector3 cameraPosition = cameraTransform.position;
        float distence = ZDeep - cameraPosition.z;//距离，平面Z-相机Z的距离
        float FOV = camera.fieldOfView;//相机视野高度，就是纵向的视野
        float nearClipPlane = camera.nearClipPlane;//相机视野的裁剪面的Z轴深度
        float nearPlaneHeight = nearClipPlane * Mathf.Tan(FOV * 0.5f * Mathf.Deg2Rad) * 2;//nearPlane面的高度
        // nearPlaneHeight / nearClipPlane equals 2·tan(FOV/2), so the near plane cancels out.
        // planeScale is the visible height at that distance, and planeHeight is that height times
        // the aspect, which is the visible width.
        float planeScale = nearPlaneHeight / nearClipPlane * distence;//投射平面大小和平面距离相机Z轴的距离的关系
        float planeHeight = planeScale * camera.aspect;//宽度
        // Positions are taken from the view centre and normalized to 0..1. FOV 60 and distance 10
        // give a height of ≈11.55 and, at 16:9, a width of ≈20.53. A 2x2 plane at (0,0) then maps
        // to centre (0.5,0.5) and size ≈(0.097,0.173). If the plane's Z equals the camera's Z,
        // these divisions are by zero.
        Vector2 screenPlanePos = new Vector2(PlanePos.x / planeHeight + 0.5f, PlanePos.y / planeScale + 0.5f);
        Vector2 screenPlaneRectsize = new Vector2(PlaneRectSize.x / planeHeight, PlaneRectSize.y / planeScale);

        return new Rect(screenPlanePos - screenPlaneRectsize * 0.5f, screenPlaneRectsize);
    }
    /// <summary>
    /// 获取屏幕空间在CanvasRect中的坐标和大小
    /// </summary>
    /// <param name="ScreenRect"></param>
    /// <param name="CanvasSize"></param>
    /// <returns></returns>
    public static Rect ScreenRectToCanvasRect(Rect ScreenRect , Vector2 CanvasSize)
    {
        Vector2 center = ScreenRect.center, size = ScreenRect.size;
        Vector2 CanvasCenter = new Vector2(center.x * CanvasSize.x, center.y * CanvasSize.y);
        Vector2 CanvasRectsize = new Vector2(size.x * CanvasSize.x, size.y * CanvasSize.y);

        // (0.25,0.25,0.5,0.5) on a 1920x1080 canvas gives a 960x540 rect starting at (480,270).
        return new Rect(CanvasCenter - CanvasRectsize * 0.5f, CanvasRectsize);
    }

    /// <summary>
    /// 按视口坐标设置子Panel在父Panel中的位置
    /// </summary>
    public static void SetByViewPointIoParentRect(RectTransform parent, RectTransform child, Vector2 viewPoint)
    {
        Rect parentRect = parent.rect;
        Rect childRect = child.rect;

        Vector2 childSize = new Vector2(viewPoint.x * parentRect.size.x, viewPoint.y * parentRect.size.y);
        Rect rect = new Rect();
        rect.size = childRect.size;
        // viewPoint (0.5,0.25) in an 800x600 parent puts a 100x40 child's centre at (400,150),
        // which gives relate (350,130,100,40).
        rect.center = childSize;
        SetByRelateToParentRect(parent, child, rect);
    }
}
