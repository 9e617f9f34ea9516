/*
 * Recolours every vertex of a UI graphic's mesh with a two-part gradient along x or y. ModifyMesh
 * reads the vertex stream, and ApplyGradient finds the extent along the chosen axis and maps each
 * vertex position to a colour. The mesh is then rebuilt from the recoloured triangle list, with
 * the midpoint colour placed at gradientRatio instead of halfway.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("UI/Jaldalia/CustomGradient")]
public class CustomGradient : BaseMeshEffect
{
    public enum GradientDirection
    {
        /// <summary>
        /// 从底部到顶部
        /// </summary>
        BottomToTop,
        /// <summary>
        /// 从左到右
        /// </summary>
        LeftToRight,
    }
    [SerializeField()]
    public GradientDirection direction = GradientDirection.BottomToTop;
    [SerializeField()]
    public Color startColor = Color.white;
    [SerializeField()]
    public Color endColor = Color.black;
    /// <summary>
    /// In the inspector gradientRatio stays within 0.05 to 0.95, which keeps both divisions, by
    /// gradientRatio and by 1 - gradientRatio, away from zero.
    /// </summary>
    [Range(0.05f, 0.95f)]
    public float gradientRatio = 0.5f;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
        {
            return;
        }
        List<UIVertex> vertexList = new List<UIVertex>();
        vh.GetUIVertexStream(vertexList);
        ApplyGradient(vertexList, 0, vertexList.Count);
        // GetUIVertexStream yields a flat triangle list, so the mesh is cleared and rebuilt with
        // AddUIVertexTriangleStream rather than edited in place.
        vh.Clear();
        vh.AddUIVertexTriangleStream(vertexList);
    }

    private void ApplyGradient(List<UIVertex> vertexList, int start, int end)
    {
        if (vertexList.Count <= 0)
        {
            return;
        }
        if (direction == GradientDirection.LeftToRight)
        {
            // min and max start at the first vertex and the scan widens them, so factor runs from
            // 0 at the left-most vertex to 1 at the right-most.
            float min = vertexList[0].position.x;
            float max = vertexList[0].position.x;
            for (int i = start; i < end; i++)
            {
                float x = vertexList[i].position.x;
                if (x > max)
                {
                    max = x;
                }
                else if (x < min)
                {
                    min = x;
                }
            }
            float distance = max - min;
            // middleColor is always the even blend of the two colours, and gradientRatio only
            // moves where it lands. With a ratio of 0.3, a factor of 0.15 gives halfway from start
            // to middle, and a factor of 0.65 gives (0.65 - 0.3) / 0.7 = 0.5, halfway from middle
            // to end.
            Color middleColor = Color.Lerp(startColor, endColor, 0.5f);
            for (int i = start; i < end; i++)
            {
                UIVertex uiVertex = vertexList[i];
                float factor = (uiVertex.position.x - min) / distance;
                if (factor < gradientRatio)
                {
                    uiVertex.color = Color.Lerp(startColor, middleColor, factor / gradientRatio);
                }
                else
                {
                    uiVertex.color = Color.Lerp(middleColor, endColor, (factor - gradientRatio) / (1 - gradientRatio));
                }
                vertexList[i] = uiVertex;
            }
        }
        else
        {
            float min = vertexList[0].position.y;
            float max = vertexList[0].position.y;
            for (int i = start; i < end; i++)
            {
                float y = vertexList[i].position.y;
                if (y > max)
                {
                    max = y;
                }
                else if (y < min)
                {
                    min = y;
                }
            }
            float distance = max - min;
            Color middleColor = Color.Lerp(startColor, endColor, 0.5f);
            for (int i = start; i < end; i++)
            {
                UIVertex uiVertex = vertexList[i];
                float factor = (uiVertex.position.y - min) / distance;
                // Unlike the horizontal branch, a factor exactly equal to gradientRatio takes this
                // first branch; both branches yield middleColor there.
                if (factor <= gradientRatio)
                {
                    uiVertex.color = Color.Lerp(startColor, middleColor, factor / gradientRatio);
                }
                else
                {
                    uiVertex.color = Color.Lerp(middleColor, endColor, (factor - gradientRatio) / (1 - gradientRatio));
                }
                vertexList[i] = uiVertex;
            }
        }
    }
}
