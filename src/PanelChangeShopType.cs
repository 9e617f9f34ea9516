/*
 * Pop-up with four shop type buttons placed beside a target rect. Clicking one reports its index
 * to the caller's callback and closes the panel. The buttons are built once in Init, while Show
 * sets the callback and position.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelChangeShopType : PanelBase
{
    public ItemList mItemList;


    private System.Action<int> Callback;
    public override void Init( params object[] args )
    {
        mItemList.Init();
        ShowList();

        LayoutRebuilder.ForceRebuildLayoutImmediate( mContainer["root"].rectTransform );
        mContainer["CloseBtn"].SetButtonOnClick( OnCancel );
    }

    public override void Show( params object[] args )
    {
        RectTransform target = args[0] as RectTransform;
        // args[0] is the anchor rect and args[1] an Action<int>; every click invokes it, so it
        // must be non-null.
        Callback = args[1] as System.Action<int>;

        // Corner index 2 is the top-right corner; the null camera converts it as for a
        // screen-space overlay canvas.
        target.GetWorldCorners(GlobalManager.Corners);

        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(null, GlobalManager.Corners[2]);

        SetRootPositionAccordingToPosition(screenPos, 1, 1);
    }

    public override void Refresh( params object[] args )
    {
       
    }

    public override void Hide()
    {

    }

    public override void UnInit()
    {
    
    }

    private void ShowList()
    {
        for (int i = 0; i < 4; i++)
        {
            // Copied because the for-loop variable is shared by all the lambdas; without the copy
            // every button would report 4.
            int type = i;
            TransformContainer container = mContainer[mItemList.InstantiateItem()];
            container["Text"].TextMeshProUGUI.text =LocalizationManager.Instance.GetText( SchoolShopModel.Instance.mGameData.ShopTypeNameMap[i]);
            container.SetButtonOnClick(() =>
            {
                Callback( type );
                UIManager.Instance.Close(this);
            });
        }

    }



}
