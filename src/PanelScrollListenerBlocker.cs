/*
 * Passes each scroll-wheel event over this panel to a callback and runs another callback on hide.
 * Show expects the scroll callback at args[0] and the hide callback at args[1]. The cancel button
 * goes to OnCancel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// 拦截滚轮事件并转发给回调
/// </summary>
public class PanelScrollListenerBlocker : PanelBase, IScrollHandler
{
    [SerializeField]
    private Button m_CancelBtn;
    /// <summary>
    /// 传递滚轮数据
    /// </summary>
    private UnityAction<PointerEventData> m_OnScroll;
    private UnityAction m_OnHide;

    public override void Init(params object[] args)
    {
        m_CancelBtn.onClick.AddListener(OnCancel);
    }

    public override void Show(params object[] args)
    {
        m_OnScroll = args[0] as UnityAction<PointerEventData>;
        m_OnHide = args[1] as UnityAction;
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        // Runs whatever hide callback the last Show stored.
        m_OnHide.Invoke();
    }

    public override void UnInit()
    {

    }

    public void OnScroll(PointerEventData eventData)
    {
        m_OnScroll.Invoke(eventData);
    }
}
