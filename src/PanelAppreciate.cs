/*
 * Shows a scrolling list of player names taken from the appreciate model's game data, one row per
 * name. Init builds the rows and works out where scrolling stops. Show puts the content back at
 * the start height. Update then moves it upward every frame until it reaches that stop height.
 * Clicking the background closes the panel only once scrolling has finished.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class PanelAppreciate : PanelBase
{
    public override void Init(params object[] args)
    {
        mContent = mContainer["Content"].rectTransform;
        mPlayerItemList = mContainer["PlayerItemList"].ItemList;
        mPlayerItemList.Init();
        foreach (var item in SingletonMonoBehaviour<AppreciateModel>.Instance.mGameData.Players)
        {
            var itemContainer = mContainer[mPlayerItemList.InstantiateItem()];
            itemContainer.TextMeshProUGUI.text = item;
        }
        // The stop height is the content height plus the negative start offset, clamped to zero.
        // For example, a height of 600 gives -400, which becomes 0, while a height of 1500 gives
        // 500.
        mEndY = mContainer["Content"].rectTransform.rect.height + mStartY;
        if(mEndY < 0)
        {
            mEndY = 0;
        }
        mContainer["bg"].SetOnClick((_,_)=>{
            if (mIsEnd)
            {
                SingletonMonoBehaviour<UIManager>.Instance.Close(this);
            }
        });
    }


    public override void Show(params object[] args)
    {
        mIsEnd = false;
        mContent.anchoredPosition = new Vector2(0, mStartY);
    }
    public override void Refresh(params object[] args)
    {
    }
    public override void Hide()
    {
    }
    public override void UnInit()
    {
    }



    private ItemList mPlayerItemList;
    private RectTransform mContent;
    private float mStartY = -1000;
    private float mEndY;
    private float Speed = 50;
    private bool mIsEnd = false;
    /// <summary>
    /// Content moves up 50 units per second, scaled by frame time. Once it reaches mEndY, each
    /// later frame just sets mIsEnd again.
    /// </summary>
    private void Update()
    {
        if (mContent.anchoredPosition.y >= mEndY)
        {
            End();
        }
        else
        {
            var y = Time.deltaTime * Speed + mContent.anchoredPosition.y;
            mContent.anchoredPosition = new Vector2(0, y);
        }
    }
    private void End()
    {
        mIsEnd = true;
    }
}
