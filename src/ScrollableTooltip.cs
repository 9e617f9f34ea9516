/*
 * Forwards scroll events. With no target ScrollRect, or with EnableScroll on and Left Alt held, a
 * showing tooltip's interactable panel may take the event through TryScroll.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 带滚动列表的tool tip界面，可以将滚动事件传递到背后的ScrollRect，这样tooltip上的滚动视图能够按照滚动控制（如果tooltip覆盖了该视图）
/// </summary>
public class ScrollableTooltip : ToolTip, IScrollHandler
{
    public ScrollRect TargetScrollRect;

    public bool EnableScroll;

    public void OnScroll(PointerEventData eventData)
    {
        if (TargetScrollRect == null || (EnableScroll && Input.GetKey(KeyCode.LeftAlt)))
        {
            if (IsShowing)
            {
                PanelBase panel = UIManager.Instance.GetPanel(PanelID);
                if (panel != null && panel.Interactable && panel.TryScroll(eventData))
                {
                    return;
                }
            }
        }

        // Otherwise the event goes to the ScrollRect behind, and is dropped if none is set.
        TargetScrollRect?.OnScroll(eventData);
    }
}
