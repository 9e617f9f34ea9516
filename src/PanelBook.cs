/*
 * Shows a readable item's title and content from args[0] and args[1], and keeps the item and
 * character IDs from args[2] and args[3]. On Hide, those IDs plus an amount of 1 fill a context
 * that fires the item-read trigger event, after which the context is recycled.
 */
using TMPro;
using UnityEngine.UI;
using Custom;

public class PanelBook : PanelBase
{
	public TextMeshProUGUI Title;
    public TextMeshProUGUI Content;
    int m_ItemId;
    int m_ChrId;
    
    public override void Init(params object[] args)
    {
        //点击关闭
        mContainer["CloseBtn"].SetButtonOnClick(() =>
        {
            UIManager.Instance.Close(this);
        });
    }
    
    public override void Show(params object[] args)
    {
        Title.text = args[0] as string;
        Content.text = args[1] as string;
        // args[2] and args[3] must be boxed ints, or these casts throw.
        m_ItemId = (int)args[2];
        m_ChrId = (int)args[3];
    }
    
    public override void Refresh(params object[] args)
    {
    }
    
    public override void Hide()
    {
        Context context = ContextModel.Instance.GetContext();
        context.SetIntArg(ContextArgType.ManipulatedItem, m_ItemId);
        context.SetIntArg(ContextArgType.ManipulatedItemAmount, 1);
        context.SetIntArg(ContextArgType.TriggerPlayer, m_ChrId);
        TriggerModel.Instance.TriggerEvent(CustomFunctionType.ItemReadEvent, context);
        ContextModel.Instance.Recycle(context);
    }
    
    public override void UnInit()
    {
    }
}
