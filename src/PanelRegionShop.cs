/*
 * Lists the shop regions of the map passed to Show that are still for sale, which means they have
 * no region data or belong to the null alliance. Each row shows the map name, price, type and
 * either a detail tooltip or the foot traffic. Clicking a row remembers its region and opens an
 * OK/Cancel prompt; on OK, BuyCallback buys the region, rebuilds the list and refreshes the money
 * text.
 */
using UnityEngine.Events;
using TMPro;

public class PanelRegionShop : PanelBase
{
    private ItemList mGoodItemList;

    /// <summary>
    /// Map whose shop regions are listed; set in Show and reused when the list is rebuilt.
    /// </summary>
    private string mCurMapID;
    /// <summary>
    /// Region chosen by the last row click; BuyCallback reads it, so the prompt always buys the
    /// most recently clicked region.
    /// </summary>
    private string mCurRegionID;

    public override void Init(params object[] args)
    {
        mGoodItemList = mContainer["GoodItemList"].ItemList;
        mGoodItemList.Init();

        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
    }

    public override void Show(params object[] args)
    {
        mCurMapID = (string)args[0];
        UpdateGoodList();

        int money = ItemModel.Instance.GetMoney();
        mContainer["MoneyText"].TextMeshProUGUI.SetText(ItemModel.Instance.GetMoneyText(money));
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

    public void UpdateGoodList()
    {
        var shopRegions = CommonRegionModel.Instance.GetShopRegionList(mCurMapID);

        // Rows are cleared and recreated on every rebuild rather than reused.
        mGoodItemList.Clear();

        for (int i = 0; i < shopRegions.Count; ++i)
        {
            var regionID = shopRegions[i];
            var info = CommonRegionModel.Instance.GetRegionInfo(regionID);
            var regionData = CommonRegionModel.Instance.GetRegionData(regionID);


            // Regions with no data or owned by the null alliance count as unowned and are the only
            // ones listed.
            if (regionData == null || regionData.AllianceID == CommonRegionModel.Instance.mGameData.NullAllianceID)
            {
                var goodItemTrans = mGoodItemList.InstantiateItem();
                var goodItemContainer = mContainer[goodItemTrans];

                // The row's name is the name of the region's map, not of the region itself.
                var mapInfo = MapModel.Instance.GetMapInfo(info.MapID);

                goodItemContainer["Name"].TextMeshProUGUI.text = mapInfo.GetName();
                goodItemContainer["Price"].TextMeshProUGUI.SetText("{0}", info.Price);
                goodItemContainer["Type"].TextMeshProUGUI.SetText(info.Type.ToChinese());
                switch (info.Type)
                {
                    case CommonRegionType.Forest:
                        goodItemContainer["TypeDetail"].Active = true;
                        goodItemContainer["TypeDetail"].ToolTip.InitFixedPositionPanel(PanelEnum.ForestAreaDetail, info.ForestAreaID, false);
                        goodItemContainer["PedestrianVolume"].TextMeshProUGUI.SetText("-");
                        break;
                    case CommonRegionType.Stope:
                        goodItemContainer["TypeDetail"].Active = true;
                        goodItemContainer["TypeDetail"].ToolTip.InitFixedPositionPanel(PanelEnum.StopeAreaDetail, info.StopeAreaID, true);
                        goodItemContainer["PedestrianVolume"].TextMeshProUGUI.SetText("-");
                        break;
                    // The other types have no detail tooltip and show their foot traffic, while
                    // Forest and Stope show "-" for it.
                    default:
                        goodItemContainer["TypeDetail"].Active = false;
                        goodItemContainer["PedestrianVolume"].TextMeshProUGUI.SetText("{0}", info.PedestrianVolume);
                        break;
                }
                // regionID is declared inside the loop, so each row's lambda keeps its own region.
                goodItemContainer.SetButtonOnClick(() =>
                {
                    mCurRegionID = regionID;
                    UIManager.Instance.OpenUnique(PanelEnum.Prompt,
                        new PromptData()
                        {
                            Buttons = PromptButton.Ok | PromptButton.Cancel,
                            Callback = BuyCallback,
                            Content = LocalizationManager.Instance.FormatTextID(ConstText.RegionBuyConfirm, info.Price.ToString(), mapInfo.GetName(), info.Type.ToChinese())
                        });
                });
            }
        }
    }

    private void BuyCallback(bool confirm)
    {
        if (confirm)
        {
            // After the purchase the list is rebuilt from the model and the money text is
            // refreshed.
            CommonRegionModel.Instance.BuyRegion(mCurRegionID);
            UpdateGoodList();

            int money = ItemModel.Instance.GetMoney();
            mContainer["MoneyText"].TextMeshProUGUI.SetText(ItemModel.Instance.GetMoneyText(money));
        }
    }

    private void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }
}
