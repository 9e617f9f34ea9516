/*
 * Recolours every vertex of a UI Graphic's mesh with a two-colour gradient. ModifyMesh extracts
 * the mesh as a triangle vertex stream, ApplyGradient finds the vertices' extent along one axis
 * and lerps each colour by its position within it, and the stream is written back as the new mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Effects/Gradient")]
public class Gradient : BaseMeshEffect
{

    [SerializeField] public GradientDirection direction = GradientDirection.TopToBottom;
    [SerializeField] public Color startColor = Color.white;
    [SerializeField] public Color endColor = Color.black;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
            return;

        List<UIVertex> vertexList = new List<UIVertex>();
        // The stream lists three vertices per triangle, so corners shared by two triangles appear
        // twice; both copies get the same colour because they share a position.
        vh.GetUIVertexStream(vertexList);
        ApplyGradient(vertexList, 0, vertexList.Count);
        // Clearing first makes the rebuilt triangles replace the original geometry rather than
        // being appended to it.
        vh.Clear();
        vh.AddUIVertexTriangleStream(vertexList);

    }
    private void ApplyGradient(List<UIVertex> vertexList, int start, int end)
    {
        if (vertexList.Count <= 0)
            return;
        // Every direction other than LeftToRight takes the vertical branch below.
        if (direction == GradientDirection.LeftToRight)
        {
            float minLength = vertexList[0].position.x;
            float maxLength = vertexList[0].position.x;
            for (int index_w = start; index_w < end; index_w++)
            {
                float currentColor = vertexList[index_w].position.x;
                if (currentColor > maxLength)
                    maxLength = currentColor;
                else if (currentColor < minLength)
                    minLength = currentColor;
            }

            float lengthAll = maxLength - minLength;
            for (var index = start; index < end; index++)
            {
                UIVertex uiVertex = vertexList[index];
                // Color.Lerp clamps t to 0..1. For example, with x running from -50 to 50,
                // lengthAll is 100, and a vertex at x 0 gets t 0.5, halfway between startColor and
                // endColor.
                uiVertex.color = Color.Lerp(startColor, endColor, (uiVertex.position.x - minLength) / lengthAll);
                vertexList[index] = uiVertex;
            }
        }
        else
        {
            float minLength = vertexList[0].position.y;
            float maxLength = vertexList[0].position.y;
            for (int index_h = start; index_h < end; index_h++)
            {
                float currentColor = vertexList[index_h].position.y;
                if (currentColor > maxLength)
                    maxLength = currentColor;
                else if (currentColor < minLength)
                    minLength = currentColor;
            }

            float lengthAll = maxLength - minLength;
            for (var index = start; index < end; index++)
            {
                UIVertex uiVertex = vertexList[index];
                // The colours are swapped here, so the lowest y gets endColor and the highest y
                // gets startColor. Because y grows upward, startColor ends up at the top.
                uiVertex.color = Color.Lerp(endColor, startColor, (uiVertex.position.y - minLength) / lengthAll);
                vertexList[index] = uiVertex;
            }
        }
    }
    public enum GradientDirection
    {
        TopToBottom,
        LeftToRight,
    }
}
