/*
 * Extends Dropdown so that opening the list rebinds each option toggle with its own handler. One
 * option fires the change event even when the current option is picked again. Another lets the
 * mouse wheel step through options while the list is closed. Clicking opens the list through
 * ShowDropdown instead of the base behaviour.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomDropdown : Dropdown, IScrollHandler
{
    /// <summary>
    /// 点击选项都会执行回调
    /// </summary>
    [Tooltip("点击选项总是执行回调")]
    public bool AlwaysCallback = false;

    [Tooltip("允许滚轮改变选项")]
    public bool EnableScroll = false;
    
    public void ShowDropdown()
    {
        base.Show();
        RectTransform dropdutList = transform.Find("Dropdown List/Viewport/Content") as RectTransform;
        Toggle[] toggles = dropdutList.GetComponentsInChildren<Toggle>(false);

        for (int i = 0; i < toggles.Length; i++)
        {
            int index = i;
            Toggle option = toggles[i];
            // Listeners added at runtime are cleared, and isOn is set before the new listener is
            // added, so setting the initial state fires nothing here.
            option.onValueChanged.RemoveAllListeners();
            if (!AlwaysCallback && i == value)
            {
                option.isOn = true;
            }
            else
            {
                option.isOn = false;
            }

            option.onValueChanged.AddListener((isOn) =>
            {
                // In this mode no option starts checked, so clicking any one, the current one
                // included, raises onValueChanged with its index and closes the list without
                // changing value.
                if (AlwaysCallback)
                {
                    onValueChanged.Invoke(index);
                    Hide();
                }
                else
                {
                    if (isOn == true)
                    {
                        OnSelectItemEx(index);
                    }
                }
            });
        }
    }

    /// <summary>
    /// 主动关闭再设置选项才会收到通知
    /// </summary>
    /// <param name="index"></param>
    public void OnSelectItemEx(int index)
    {
        value = index;
        Hide();
    }
    
    public override void OnPointerClick(PointerEventData eventData)
    {
        if (interactable)
        {
            ShowDropdown();
        }
    }

    public void OnScroll(PointerEventData eventData)
    {
        if (interactable && EnableScroll && options.Count > 0)
        {
            RectTransform dropdutList = transform.Find("Dropdown List/Viewport/Content") as RectTransform;
            // The wheel only acts while the list is closed. Scrolling up from index 0 clamps to 0,
            // which matches value, so nothing is raised.
            if (dropdutList == null)
            {
                if (eventData.scrollDelta.y > 0)
                {
                    int previous = Mathf.Clamp(value - 1, 0, options.Count - 1);
                    if (previous != value)
                    {
                        SetValueWithoutNotify(previous);
                        onValueChanged.Invoke(value);
                    }
                }
                else
                {
                    int next = Mathf.Clamp(value + 1, 0, options.Count - 1);
                    if (next != value)
                    {
                        SetValueWithoutNotify(next);
                        onValueChanged.Invoke(value);
                    }
                }
            }
        }
    }
}
