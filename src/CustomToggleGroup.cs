using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Group that manages a set of Toggles.
/// </summary>
public class CustomToggleGroup : UIBehaviour
{
    /// <summary>
    /// Allow all toggles within the group to be switched off.
    /// </summary>
    public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

    [SerializeField]
    private bool m_AllowSwitchOff = false;

    /// <summary>
    /// Holds only toggles that registered while active, in registration order, which FirstToggleOn
    /// relies on.
    /// </summary>
    private List<CustomToggle> m_Toggles = new List<CustomToggle>();

    protected CustomToggleGroup()
    {}

    /// <summary>
    /// Validate if the given toggle is an element of this group.
    /// </summary>
    /// <param name="toggle">Toggle to validate.</param>
    /// <exception cref="System.ArgumentException">Throws an exception if the toggle is not part of this group.</exception>
    void ValidateToggleIsInGroup(CustomToggle toggle)
    {
        // Throws for null or for a toggle not registered here, such as one whose group is set but
        // that is inactive.
        if (toggle == null || !m_Toggles.Contains(toggle))
            throw new System.ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", new object[] { toggle, this }));
    }

    /// <summary>
    /// Notify the group that the given toggle is enabled.
    /// </summary>
    /// <remarks>
    /// Normally called by the toggle itself. But could be used to force a toggle that belongs to the group to be active.
    /// </remarks>
    /// <param name="toggle">Toggle to check against.</param>
    public void NotifyToggleOn(CustomToggle toggle)
    {
        ValidateToggleIsInGroup(toggle);

        // disable all toggles in the group
        for (var i = 0; i < m_Toggles.Count; i++)
        {
            if (m_Toggles[i] == toggle)
                continue;

            // Each other toggle's Set sees this toggle already on, so none is forced back on.
            m_Toggles[i].isOn = false;
        }
    }

    /// <summary>
    /// Remove the toggle from the group.
    /// </summary>
    /// <param name="toggle">Toggle to remove.</param>
    public void UnregisterToggle(CustomToggle toggle)
    {
        if (m_Toggles.Contains(toggle))
            m_Toggles.Remove(toggle);
    }

    /// <summary>
    /// Add toggle to the group.
    /// </summary>
    /// <param name="toggle">Toggle to add.</param>
    public void RegisterToggle(CustomToggle toggle)
    {
        if (!m_Toggles.Contains(toggle))
            m_Toggles.Add(toggle);
    }

    /// <summary>
    /// Are any of the toggles on?
    /// </summary>
    public bool AnyTogglesOn()
    {
        return m_Toggles.Find(x => x.isOn) != null;
    }

    /// <summary>
    /// Returns the toggles in this group that are active.
    /// </summary>
    /// <returns>The active toggles.</returns>
    public IEnumerable<CustomToggle> ActiveToggles()
    {
        return m_Toggles.Where(x => x.isOn);
    }

    /// <summary>
    /// Switch all toggles off.
    /// </summary>
    /// <remarks>
    /// This method can be used to switch all toggles off, when the allowSwitchOff property is false. It should not be called from OnValueChanged callbacks.
    /// </remarks>
    public void SetAllTogglesOff()
    {
        bool oldAllowSwitchOff = m_AllowSwitchOff;
        // Switch-off is allowed for the loop so the last toggle is not forced back on; the flag is
        // restored afterwards.
        m_AllowSwitchOff = true;

        for (var i = 0; i < m_Toggles.Count; i++)
            m_Toggles[i].isOn = false;

        m_AllowSwitchOff = oldAllowSwitchOff;
    }

    /// <summary>
    /// 无指定的情况默认第一个有效的状态
    /// </summary>
    public void FirstToggleOn()
    {
        if (m_Toggles.Count > 0)
        {
            // The first registered toggle, not the first in the hierarchy; does nothing when the
            // group is empty.
            m_Toggles[0].isOn = true;
        }
    }
}
