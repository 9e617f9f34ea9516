/*
 * Panel wrapper that forwards the panel lifecycle and scroll events to its ItemDetailUI.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelItemDetail : PanelBase
{
    [SerializeField] private ItemDetailUI m_DetailUI;

    public override void Init(params object[] args)
    {
        m_DetailUI.Init();
    }
    public override void Show(params object[] args)
    {
        // args[0] is expected to be an ItemDetailUIArgs, whose ownership passes to the detail UI.
        m_DetailUI.Show(args[0] as ItemDetailUIArgs);
    }

    public override void UnInit()
    {
        m_DetailUI.UnInit();
    }

    public override void Refresh(params object[] args)
    {
        // Refreshing means showing again with the new args, which recycles the old ones.
        Show(args);
    }

    public override void Hide()
    {
        m_DetailUI.Hide();
    }

    

    public override bool TryScroll(PointerEventData eventData)
    {
        return m_DetailUI.TryScroll(eventData);
    }
}
