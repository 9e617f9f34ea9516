/*
 * A shop panel that lists one alliance's goods and lets the player buy them with that alliance's
 * favor. Show takes the alliance ID and a flag that is passed on to every purchase, builds the
 * goods rows, fills in the favor and relation values, and subscribes to favor changes. Hide
 * removes that subscription, so each Show is paired with one Hide. UpdateGoodList reuses rows by
 * index and trims any rows left over. Each row's click handler checks the relation requirement and
 * the favor before opening the amount editor.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PanelAllianceShop : PanelBase
{
    public TextMeshProUGUI FavorText;
    public TextMeshProUGUI RelationText;

    private ItemList mGoodItemList;

    private string mCurAllianceID;
    
    /// <summary>
    /// Taken from args[1] and passed unchanged to every BuyGoods call made from this panel.
    /// </summary>
    bool m_OpenFromMainHall;

    public override void Init(params object[] args)
    {
        mGoodItemList = mContainer["GoodItemList"].ItemList;
        mGoodItemList.Init();
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);

    }

    public override void Show(params object[] args)
    {
        mCurAllianceID = args[0] as string;
        // args[1] must be a bool, because the cast would throw on null or on any other type.
        m_OpenFromMainHall = (bool)args[1];

        UpdateGoodList();
        AllianceData allianceData = AllianceModel.Instance.GetAllianceData(mCurAllianceID);
        FavorText.SetText("{0}", allianceData.OwnFavor);

        SchoolModel.Instance.TryGetAllianceRelation(mCurAllianceID, out AllianceRelationForSchool relationForSchool);
        RelationText.SetText("{0}", relationForSchool.GetActualValue());

        // Only the favor label follows this event; the relation label stays as it was set during
        // Show.
        EventDispatcher.AddListener(Events.EventType.AllianceFavorChanged, UpdateFavorValue);
    }

    
    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        EventDispatcher.RemoveListener(Events.EventType.AllianceFavorChanged,UpdateFavorValue);//移除更新好感度的监听
    }
    
    public override void UnInit()
    {

    }

    
    /// <summary>
    /// 获取列表项，已有的则复用
    /// </summary>
    /// <returns></returns>
    private TransformContainer GetItem(int index)
    {
        // Row slots are filled in order from index 0, so an index is either an existing row or
        // exactly the next one to create.
        if (mGoodItemList.Count > index)
        {
            return mContainer[mGoodItemList.GetItem(index)];
        }
        else { return mContainer[mGoodItemList.InstantiateItem()]; };
    }


    public void UpdateGoodList()
    {
        // 把物品滚动列表回归初始位置
        mContainer["root/ItemRoot/TargetRoot/ScrollView"].GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        List<AllianceGoodsInfo> infolist = AllianceModel.Instance.GetGoodsList(mCurAllianceID);
        if (infolist == null)
        {
            // With no goods list for the alliance, every row is removed.
            mGoodItemList.TrimItem(0);
            return;
        }
        int itemCount = 0;
        AllianceInfo allianceInfo = AllianceModel.Instance.GetAllianceInfo(mCurAllianceID);
        AllianceData allianceData = AllianceModel.Instance.GetAllianceData(mCurAllianceID);
        for (int i = 0; i < infolist.Count; ++i)
        {
            AllianceGoodsInfo goodInfo = infolist[i];
            // Goods whose item info cannot be found are skipped and use no row, so the rows stay
            // packed with no gaps.
            if (ItemModel.Instance.TryGetItemInfo(goodInfo.ItemInfoID, out ItemInfo itemInfo))
            {
                // The row counter only advances for goods that are shown, and the trim at the end
                // removes the rows past it.
                TransformContainer item = GetItem(itemCount++);
                item["Name"].TextMeshProUGUI.text = itemInfo.GetText("Name");
                item["Price"].TextMeshProUGUI.SetText("{0}", goodInfo.Price);
                item["Relation"].TextMeshProUGUI.SetText("{0}", goodInfo.RelationValue);
                // The mark shows only for collectable items that have already been collected.
                item["Mark"].Active = itemInfo.CheckAttributes(ItemInfoAttributes.Collectable) && itemInfo.CheckCollected();
                // The tooltip opens the item detail panel for this row's info, with the Alt key
                // option turned on.
                System.Func<PanelBase> tipFunc = () => {
                    ItemDetailUIArgs args = ItemDetailUIArgs.Get();
                    args.Info = itemInfo;
                    args.EnableAltKey = true;
                    var panel =UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                    return panel;
                };
                item.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, tipFunc);
                item.SetButtonOnClick(() =>
                {
                    // The relation is read again on each click, so a change since the list was
                    // built is taken into account.
                    SchoolModel.Instance.TryGetAllianceRelation(mCurAllianceID, out AllianceRelationForSchool relationForSchool);
                    if (relationForSchool.GetActualValue() < goodInfo.RelationValue)
                    {
                        string text = Singleton<LocalizationManager>.Instance.GetText("808");
                        EventDispatcher.Broadcast<string>("Record.AddFloatText", text);
                        return;
                    }
                    // Favor is checked against the alliance data captured when the list was built.
                    if (allianceData.OwnFavor < goodInfo.Price)
                    {
                        string text = Singleton<LocalizationManager>.Instance.FormatTextID("792", allianceInfo.GetName());
                        EventDispatcher.Broadcast<string>("Record.AddFloatText", text);
                        return;
                    }

                    System.Action<int> callback = (int amount) =>
                    {
                        AllianceModel.Instance.BuyGoods(mCurAllianceID, goodInfo, amount, m_OpenFromMainHall);
                    };
                    // The amount is the favor divided by the price, cut down to whole units, and
                    // then capped at 100 for equipment or 1000 for other items; with 250 favor and
                    // a price of 30 the cap is 8.
                    int maxValue = Mathf.Min((int)(allianceData.OwnFavor / goodInfo.Price), itemInfo.Type == (int)ItemType.Equipment ? 100 : 1000);
                    PanelEditAmount.UIArgs uiArgs = PanelEditAmount.GetArgs();
                    uiArgs.CurValue = 1;
                    uiArgs.MinValue = 1;
                    uiArgs.MaxValue = maxValue;
                    uiArgs.Title = Singleton<LocalizationManager>.Instance.GetText("1779");
                    uiArgs.AmountLabel = itemInfo.GetText("Name");
                    uiArgs.Cost = goodInfo.Price;
                    uiArgs.CostLabel = Singleton<LocalizationManager>.Instance.GetText("1780");
                    uiArgs.Callback = callback;
                    UIManager.Instance.OpenUnique(PanelEnum.EditAmount);
                }
                );
            }
        }
        // Removes the rows left over from an earlier, longer list and keeps the first itemCount
        // rows.
        mGoodItemList.TrimItem(itemCount);
    }
    /// <summary>
    /// 关闭按钮实现方法
    /// </summary>
    private void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }

    /// <summary>
    /// 侦听器-UI ： 更新好感度
    /// </summary>
    private void UpdateFavorValue()
    {
        AllianceData allianceData = AllianceModel.Instance.GetAllianceData(mCurAllianceID);
        FavorText.SetText("{0}", allianceData.OwnFavor);
    }
}
