/*
 * Wraps the Toggle on a TransformContainer, copying its state into value and calling onSwitch on
 * every change unless the change comes through SetValueNoCallback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class FilterToggle
{
    public TransformContainer container;
    public Toggle toggle;
    public Action onSwitch;
    public bool value = false;

    private bool callback = true;

    public FilterToggle(TransformContainer c)
    {
        container = c;
        toggle = c.GetComponent<Toggle>();
        toggle.isOn = false;
        callback = true;
        container.SetToggleOnValueChanged(delegate(bool b)
        {
            value = b;
            if (callback)
                if (onSwitch != null)
                    onSwitch();
        });
    }

    public void SetValueNoCallback(bool b)
    {
        // The flag is cleared only around the isOn assignment, so value is still updated but
        // onSwitch is not called.
        callback = false;
        toggle.isOn = b;
        callback = true;
    }

    public void Dispose()
    {
        onSwitch = null;
    }
}
