using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An image that covers its rect except for a set of holes. It draws nothing inside the holes and
/// lets clicks there pass to what lies below, so only the holes stay usable. Holes are rects in
/// fractions of this rect (0 to 1 from the lower left corner).
/// </summary>
public class MutiRect : Image
{
    private readonly List<Rect> mRects = new List<Rect>();
    private static readonly Vector3[] sCorners = new Vector3[4];

    public void Clear()
    {
        mRects.Clear();
        SetVerticesDirty();
    }

    public void AddRect(Rect rect)
    {
        mRects.Add(rect);
        SetVerticesDirty();
    }

    /// <summary>
    /// Leaves the target and the pass-through rect open, measured within the layer's rect, which
    /// this mask is expected to cover.
    /// </summary>
    public void SetRevertMask(RectTransform target, RectTransform passThrough, RectTransform layerRect)
    {
        mRects.Clear();
        if (target != null)
        {
            mRects.Add(ToFraction(target, layerRect));
        }
        if (passThrough != null)
        {
            mRects.Add(ToFraction(passThrough, layerRect));
        }
        SetVerticesDirty();
    }

    private static Rect ToFraction(RectTransform target, RectTransform space)
    {
        target.GetWorldCorners(sCorners);
        Vector3 min = space.InverseTransformPoint(sCorners[0]);
        Vector3 max = space.InverseTransformPoint(sCorners[2]);
        Rect area = space.rect;
        if (area.width <= 0 || area.height <= 0)
        {
            return Rect.zero;
        }
        return Rect.MinMaxRect((min.x - area.xMin) / area.width, (min.y - area.yMin) / area.height,
            (max.x - area.xMin) / area.width, (max.y - area.yMin) / area.height);
    }

    private bool IsInHole(Vector2 fraction)
    {
        foreach (Rect rect in mRects)
        {
            if (rect.Contains(fraction))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The rect is cut along every hole edge into a grid, and each grid cell outside the holes is
    /// drawn as a quad.
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper toFill)
    {
        toFill.Clear();
        Rect area = rectTransform.rect;
        List<float> xs = new List<float> { 0f, 1f };
        List<float> ys = new List<float> { 0f, 1f };
        foreach (Rect rect in mRects)
        {
            xs.Add(Mathf.Clamp01(rect.xMin));
            xs.Add(Mathf.Clamp01(rect.xMax));
            ys.Add(Mathf.Clamp01(rect.yMin));
            ys.Add(Mathf.Clamp01(rect.yMax));
        }
        xs.Sort();
        ys.Sort();

        List<UIVertex> stream = new List<UIVertex>();
        for (int i = 0; i < xs.Count - 1; i++)
        {
            if (xs[i + 1] <= xs[i]) continue;
            for (int j = 0; j < ys.Count - 1; j++)
            {
                if (ys[j + 1] <= ys[j]) continue;
                Vector2 center = new Vector2((xs[i] + xs[i + 1]) * 0.5f, (ys[j] + ys[j + 1]) * 0.5f);
                if (IsInHole(center)) continue;

                Vector2 min = new Vector2(area.xMin + xs[i] * area.width, area.yMin + ys[j] * area.height);
                Vector2 max = new Vector2(area.xMin + xs[i + 1] * area.width, area.yMin + ys[j + 1] * area.height);
                UIVertex bl = MakeVertex(min.x, min.y);
                UIVertex tl = MakeVertex(min.x, max.y);
                UIVertex tr = MakeVertex(max.x, max.y);
                UIVertex br = MakeVertex(max.x, min.y);
                stream.Add(bl);
                stream.Add(tl);
                stream.Add(tr);
                stream.Add(tr);
                stream.Add(br);
                stream.Add(bl);
            }
        }
        toFill.AddUIVertexTriangleStream(stream);
    }

    private UIVertex MakeVertex(float x, float y)
    {
        UIVertex vertex = UIVertex.simpleVert;
        vertex.position = new Vector3(x, y);
        vertex.color = color;
        return vertex;
    }

    /// <summary>
    /// Clicks inside a hole are not taken by the mask.
    /// </summary>
    public override bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        Vector2 local;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, eventCamera, out local))
        {
            return true;
        }
        Rect area = rectTransform.rect;
        if (area.width <= 0 || area.height <= 0)
        {
            return true;
        }
        Vector2 fraction = new Vector2((local.x - area.xMin) / area.width, (local.y - area.yMin) / area.height);
        return !IsInHole(fraction);
    }
}
