using UnityEngine;
using UnityEngine.UI;

public class ColorToggle : Toggle
{
    [SerializeField]
    private Color m_OnColor = Color.white;
    [SerializeField]
    private Color m_OffColor = Color.grey;
    [SerializeField]
    private Graphic m_ColorTarget;

    /// <summary>
    /// Runs each frame after the base effect, so the colour target follows every isOn change; with no target
    /// only the base effect plays.
    /// </summary>
    private void LateUpdate()
    {
        PlayEffect(toggleTransition == ToggleTransition.None);
    }

    private void PlayEffect(bool instant)
    {
        ApplyColor(instant);
    }

    private void ApplyColor(bool instant)
    {
        if (m_ColorTarget == null)
            return;

        m_ColorTarget.color = isOn ? m_OnColor : m_OffColor;
    }
}
