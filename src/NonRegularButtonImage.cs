using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Added to button GameObject that has a RectTransform sized to fit non-regular image.
/// 使用方法：将按钮物体上原有的Image替换成NonRegularButtonImage，就能将Image替换成不规则的图片了，图片只有有效点击区域是实心，其他区域是镂空的。
/// 注意：该Image下不能存在子物体，否则该物体无法被点击到
/// </summary>
public class NonRegularButtonImage : Image
{
    /// <summary>
    /// Looked up lazily and cached. A PolygonCollider2D must be on the same object.
    /// </summary>
    private PolygonCollider2D polygon;
    private PolygonCollider2D Polygon
    {
        get
        {
            if (polygon == null)
                polygon = GetComponent<PolygonCollider2D>();
            return polygon;
        }
    }

    protected NonRegularButtonImage()
    {
        // No geometry is drawn. The image exists only as a raycast target, and its hit shape comes
        // from the polygon.
        useLegacyMeshGeneration = true;
    }

    protected override void OnPopulateMesh(VertexHelper toFill)
    {
        toFill.Clear(); // We want no geometry for the Image.
    }

    public override bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        Vector3 point;
        // The screen point is projected onto the rect's plane in world space before the polygon
        // test.
        RectTransformUtility.ScreenPointToWorldPointInRectangle(rectTransform, screenPoint, eventCamera, out point);
        if (Polygon.OverlapPoint(point))
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
