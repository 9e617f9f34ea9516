/*
 * An Image that, when nested under stencil masks, draws only outside the masked area by testing
 * the stencil with NotEqual instead of writing to it.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class RevertMask : Image
{
    public override Material GetModifiedMaterial(Material baseMaterial)
    {
        var result = baseMaterial;
        if (m_ShouldRecalculateStencil)
        {
            var rootCanvas = MaskUtilities.FindRootSortOverrideCanvas(transform);
            m_StencilValue = maskable ? MaskUtilities.GetStencilDepth(transform, rootCanvas) : 0;
            m_ShouldRecalculateStencil = false;
        }

        if (m_StencilValue > 0 && GetComponent<Mask>() == null)
        {
            // The reference and read mask are (1 << depth) - 1, so depth 2 gives 3; Keep with
            // write mask 0 leaves the stencil untouched.
            var maskMat = StencilMaterial.Add(result, (1 << m_StencilValue) - 1, StencilOp.Keep, CompareFunction.NotEqual, ColorWriteMask.All, (1 << m_StencilValue) - 1, 0);
            StencilMaterial.Remove(m_MaskMaterial);
            m_MaskMaterial = maskMat;
            result = m_MaskMaterial;
        }

        return result;
    }
}
