/*
 * Shows an item's details and, when a second argument is given, a comparison item beside it. The
 * root is 410 wide for one view or 822 for two. Its height restarts at 10 on each Show and grows
 * as either view reports its height. Refresh re-runs Show, and scroll events go to both views.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PanelItemCompare : PanelBase
{
    [SerializeField] 
    private ItemDetailUI m_CurrentUI;

    [SerializeField] 
    private ItemDetailUI m_CompareUI;
    
    public override void Init(params object[] args)
    {
        m_CurrentUI.Init();
        m_CompareUI.Init();

        m_CurrentUI.onHeightUpdate += OnHeightUpdate;
        m_CompareUI.onHeightUpdate += OnHeightUpdate;
    }

    public override void Show(params object[] args)
    {
        m_CurrentUI.Show(args[0] as ItemDetailUIArgs);

        if (args.Length == 2)
        {
            if (!m_CompareUI.gameObject.activeSelf)
            {
                m_CompareUI.gameObject.SetActive(true);
            }
            
            m_CompareUI.Show(args[1] as ItemDetailUIArgs);
            // A height of 10 is only a start; OnHeightUpdate raises it.
            mContainer["root"].rectTransform.sizeDelta = new Vector2(822, 10);
        }
        else
        {
            if (m_CompareUI.gameObject.activeSelf)
            {
                m_CompareUI.gameObject.SetActive(false);
            }
            
            mContainer["root"].rectTransform.sizeDelta = new Vector2(410, 10);
        }
    }

    public override void Refresh(params object[] args)
    {
        Show(args);
    }

    public override void Hide()
    {
        m_CurrentUI.Hide();
        m_CompareUI.Hide();
    }

    public override void UnInit()
    {
        m_CurrentUI.UnInit();
        m_CompareUI.UnInit();
    }

    private void OnHeightUpdate(float height)
    {
        var rectTrans = mContainer["root"].rectTransform;
        // Height only grows, so the root fits the tallest view reported since the last Show.
        if (rectTrans.rect.height < height)
        {
            rectTrans.sizeDelta = new Vector2(rectTrans.rect.width, height);
        }
    }

    public override bool TryScroll(PointerEventData eventData)
    {
        // Both calls run before the OR, so each view gets the event even when the first one
        // scrolls.
        bool scroll = m_CurrentUI.TryScroll(eventData);
        bool scroll2 = m_CompareUI.TryScroll(eventData);

        return scroll || scroll2;
    }
}
