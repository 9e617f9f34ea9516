/*
 * Shows and edits the state of one theatre building, chosen by the int building ID passed as the
 * first Show argument. Show builds two portrait items, fills the info texts and the goods list,
 * and subscribes to two events that carry a building ID. Hide undoes all of this, so Show and Hide
 * must be called in pairs. Staff changes go through selection panels whose callbacks call
 * SchoolTheatreModel and then redraw. Manpower changes go through an amount dialog whose callback
 * writes the theatre data directly, and goods rows are filled lazily by the item list through
 * InitGoodsItem.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelSchoolTheatre : PanelBase
{
    #region UI组件
    public ItemList mGoodsItemList;
    public PanelBuildingRecord mBuildingRecord;
    /// <summary>
    /// UpdateInfo writes indices 0 through 14, so the array needs at least 15 entries in that fixed
    /// order.
    /// </summary>
    public TextMeshProUGUI[] InfoTexts;
    public Button DispatchProcuressBtn;
    public Button DispatchCourtesanBtn;
    public Button RecallProcuressBtn;
    public Button RecallCourtesanBtn;
    #endregion

    /// <summary>
    /// Set from args[0] in Show. Every model lookup, event filter and click handler reads this
    /// field at the time it runs.
    /// </summary>
    private int mBuildingID;
    /// <summary>
    /// Passed with ContentRootTransNames to PanelBuildingRoot.Init, and each entry pairs with the
    /// entry at the same index there, so both arrays must keep the same length and order.
    /// </summary>
    private string[] ContentRootNames = new[] { "介绍", "店铺", "记录" };
    private string[] ContentRootTransNames = new[] { "SummaryRoot", "MainRoot", "PanelBuildingRecord" };
    /// <summary>
    /// Built once in Init, so every selection panel receives the same delegate instances.
    /// </summary>
    private Action<List<int>> ScheduleProcuressCallback;
    private Action<List<int>> ScheduleCourtesanCallback;
    private CharacterImageItem ImageItem1;
    private CharacterImageItem ImageItem2;

    /// <summary>
    /// Maps a goods row's transform instance ID to the item ID that row shows now. The list reuses
    /// rows, so the tooltip closure looks the item up here instead of capturing it. Taken from a
    /// pool in Show and returned in Hide.
    /// </summary>
    private Dictionary<int, int> UIItemIDMap;

    public override void Init(params object[] args)
    {
        mBuildingRecord.Init(this);

        mGoodsItemList.Init(InitGoodsItem);

        ScheduleProcuressCallback = OnScheduleProcuressChrCallback;
        ScheduleCourtesanCallback = OnScheduleCourtesanChrCallback;

        // Buttons are bound once in Init, while the event listeners are added on each Show and
        // removed on Hide.
        mContainer["AddManPowerBtn"].SetButtonOnClick(OnAddManPowerBtnClick);

        mContainer["RemoveManPowerBtn"].SetButtonOnClick(OnRemoveManPowerBtnClick);

        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/BottomRoot/SetGoodsBtn"].SetButtonOnClick(OnSetGoodsBtn);

        DispatchProcuressBtn.onClick.AddListener(OnScheduleProcuressChrBtnClick);
        RecallProcuressBtn.onClick.AddListener(OnUnScheduleProcuressChrBtnClick);
        DispatchCourtesanBtn.onClick.AddListener(OnScheduleCourtesanChrBtnClick);
        RecallCourtesanBtn.onClick.AddListener(OnUnScheduleCourtesanChrBtnClick);
    }

    public override void Show(params object[] args)
    {
        Action onClick;
        // The handler reads the theatre data when clicked, not when built. It therefore opens the
        // character that fills the slot at that moment and does nothing when the slot is empty.
        onClick = () =>
        {
            var theatreData = SchoolTheatreModel.Instance.GetTheatreData(mBuildingID);
            var chr = CharacterModel.Instance.GetChrByID(theatreData.ProcuressChrID);
            if (chr != null)
            {
                UIManager.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, null, theatreData.ProcuressChrID, UIAccess.Normal);
            }
        };
        ImageItem1 = CharacterImageItem.Get(mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/Item/content/ImageItem"].transform, 0.32f, onClick);
        onClick = () =>
        {
            var theatreData = SchoolTheatreModel.Instance.GetTheatreData(mBuildingID);
            var chr = CharacterModel.Instance.GetChrByID(theatreData.CourtesanChrID);
            if (chr != null)
            {
                UIManager.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, null, theatreData.CourtesanChrID, UIAccess.Normal);
            }
        };
        ImageItem2 = CharacterImageItem.Get(mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/Item2/content/ImageItem"].transform, 0.32f, onClick);
        // Obtained before UpdateGoodsList runs below, because InitGoodsItem writes into it.
        UIItemIDMap = DictionaryPool<int, int>.Get();

        // The click handlers above read this field at click time, so assigning it after they are
        // built is still seen by them.
        mBuildingID = (int)args[0];
        var root = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
        root.Init(this, mBuildingID, ContentRootNames, ContentRootTransNames);
        mBuildingRecord.Show(mBuildingID);

        UpdateInfo();
        // The true argument resets the list position on a fresh open. Event-driven refreshes pass
        // false.
        UpdateGoodsList(true);

        EventDispatcher.AddListener<int>("SchoolTheatre.UpdateInfo", OnUpdateInfo);
        EventDispatcher.AddListener<int>("SchoolTheatre.UpdateGoodsList", OnUpdateGoodsList);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        // The row count is cleared before the map goes back to the pool, so no row fill runs
        // against a recycled map.
        mGoodsItemList.SetDynamicTotalCount(0);
        DictionaryPool<int, int>.Recycle(UIItemIDMap);
        ImageItem1.Dispose();
        ImageItem2.Dispose();
        mBuildingRecord.Hide();
        mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();

        EventDispatcher.RemoveListener<int>("SchoolTheatre.UpdateInfo", OnUpdateInfo);
        EventDispatcher.RemoveListener<int>("SchoolTheatre.UpdateGoodsList", OnUpdateGoodsList);
    }

    public override void UnInit()
    {
        mBuildingRecord.UnInit();
    }

    #region 画面信息
    /// <summary>
    /// Redraws every label and slot from the current theatre data. Called after each change made
    /// from this panel and on the matching UpdateInfo event.
    /// </summary>
    private void UpdateInfo()
    {
        var theatreData = SchoolTheatreModel.Instance.GetTheatreData(mBuildingID);

        //老鸨信息
        var chr = CharacterModel.Instance.GetChrByID(theatreData.ProcuressChrID);
        // When the slot is empty, the portrait content and the recall button are hidden.
        if (chr != null)
        {
            InfoTexts[0].SetText(chr.GetName());
            mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/Item/content"].Active = true;
            ImageItem1.SetCharacterImageSet(chr, false);
            RecallProcuressBtn.gameObject.SetActive(true);
        }
        else
        {
            mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/Item/content"].Active = false;
            RecallProcuressBtn.gameObject.SetActive(false);
        }
        //头牌信息
        chr = CharacterModel.Instance.GetChrByID(theatreData.CourtesanChrID);
        if (chr != null)
        {
            InfoTexts[1].SetText(chr.GetName());
            mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/Item2/content"].Active = true;
            ImageItem2.SetCharacterImageSet(chr, false);
            RecallCourtesanBtn.gameObject.SetActive(true);
        }
        else
        {
            mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/Item2/content"].Active = false;
            RecallCourtesanBtn.gameObject.SetActive(false);
        }
        //店铺信息
        CommonRegionInfo commonRegionInfo = CommonRegionModel.Instance.GetRegionInfo(theatreData.CommonRegionID);
        MapInfo mapInfo = MapModel.Instance.GetMapInfo(commonRegionInfo.MapID);
        InfoTexts[2].SetText(mapInfo.GetName());
        //总人力
        InfoTexts[3].SetText("{0}", theatreData.TotalManPower);
        // The add button is hidden once the maximum is reached. The remove button stays visible
        // but cannot be clicked at 0.
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/BottomRoot/AddManPowerBtn"].Active = theatreData.TotalManPower < SchoolTheatreModel.Instance.mGameData.MaxManPower;
        mContainer["PanelBuildingRoot/bg/ContentRoot/MainRoot/ShopInfoRoot/BottomRoot/RemoveManPowerBtn"].Button.interactable = theatreData.TotalManPower > 0;
        //人气指数
        InfoTexts[4].SetText("{0}", theatreData.Popularity);
        //访客人数
        InfoTexts[5].SetText("{0}", theatreData.VisitorToday);
        //昨日访客人数
        InfoTexts[6].SetText("{0}", theatreData.VisitorYesterday);
        //商品消费人数
        InfoTexts[7].SetText("{0}", theatreData.ConsumerToday);
        //昨日商品消费人数
        InfoTexts[8].SetText("{0}", theatreData.ConsumerYesterday);
        //消耗经费
        InfoTexts[9].SetText("{0}", theatreData.ExpendToday);
        //昨日消耗经费
        InfoTexts[10].SetText("{0}", theatreData.ExpendYesterday);
        //获得经费
        InfoTexts[11].SetText("{0}", theatreData.IncomeToday);
        //昨日获得经费
        InfoTexts[12].SetText("{0}", theatreData.IncomeYesterday);
        //明日预计经费
        int money = theatreData.IncomeToday - theatreData.ExpendToday;
        InfoTexts[13].SetText("{0}", money);
        //今日预计经费
        money = theatreData.IncomeYesterday - theatreData.ExpendYesterday;
        InfoTexts[14].SetText("{0}", money);
    }

    private void OnUpdateInfo(int buildingID)
    {
        // Events for other buildings are ignored.
        if (mBuildingID != buildingID)
            return;

        UpdateInfo();
    }

    private void OnScheduleProcuressChrBtnClick()
    {
        CharacterModel.Instance.OpenDispatchWorkUI(27, 1, true, true, ScheduleProcuressCallback, true);
    }

    private void OnUnScheduleProcuressChrBtnClick()
    {
        var theatreData = SchoolTheatreModel.Instance.GetTheatreData(mBuildingID);
        // Removes whichever character fills the slot, then redraws at once.
        SchoolTheatreModel.Instance.UnScheduleChr(theatreData.ProcuressChrID);
        UpdateInfo();
    }

    private void OnScheduleProcuressChrCallback(List<int> chrIDList)
    {
        // An empty list changes nothing, and only the first ID is used, which matches the single
        // pick.
        if (chrIDList.Count > 0)
        {
            SchoolTheatreModel.Instance.ScheduleProcuressChr(mBuildingID, chrIDList[0]);
            UpdateInfo();
        }
    }

    private void OnScheduleCourtesanChrBtnClick()
    {
        // Each candidate's extra text shows its Appearance value.
        Func<int, string> extraTextFunc = (int chrID) =>
        {
            var chr = CharacterModel.Instance.GetChrByID(chrID);
            string proName = CharacterModel.Instance.GetPropertyName(CharacterPropertyType.Appearance);
            int value = chr.GetCurrentValue(CharacterPropertyType.Appearance);
            return LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.SelectChrFlag_Skill), proName, value.ToString(), string.Empty);
        };
        // Compares the second character to the first, so higher Appearance sorts first. For
        // example, chr1 at 60 and chr2 at 80 gives 80.CompareTo(60) > 0, which puts chr2 ahead.
        Comparison<int> sortCom = (int chrID1, int chrID2) =>
        {
            var chr1 = CharacterModel.Instance.GetChrByID(chrID1);
            var chr2 = CharacterModel.Instance.GetChrByID(chrID2);
            int value = chr1.GetCurrentValue(CharacterPropertyType.Appearance);
            return chr2.GetCurrentValue(CharacterPropertyType.Appearance).CompareTo(value);
        };
        var args = new SelectCharacterArgs
        {
            SortComparison = sortCom,
            ExtraTextFunc = extraTextFunc,
            Callback = ScheduleCourtesanCallback,
            CanCancel = true,
            MaxCount = 1,
            ForbidLeader = true,
        };
        UIManager.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
    }

    private void OnUnScheduleCourtesanChrBtnClick()
    {
        var theatreData = SchoolTheatreModel.Instance.GetTheatreData(mBuildingID);
        SchoolTheatreModel.Instance.UnScheduleChr(theatreData.CourtesanChrID);
        UpdateInfo();
    }
    private void OnScheduleCourtesanChrCallback(List<int> chrIDList)
    {
        if (chrIDList.Count > 0)
        {
            SchoolTheatreModel.Instance.ScheduleCourtesanChr(mBuildingID, chrIDList[0]);
            UpdateInfo();
        }
    }

    /// <summary>
    /// 增派人力
    /// </summary>
    private void OnAddManPowerBtnClick()
    {
        // The confirm lambda captures this object and writes manpower and expenses into it
        // directly.
        var theatreData = SchoolTheatreModel.Instance.GetTheatreData(mBuildingID);

        // Integer division gives whole units. For example, money 1050, price 100, max 20 and total
        // 15 gives min(10, 5) = 5.
        int maxPurchaseCount = Mathf.Min(ItemModel.Instance.GetMoney() / SchoolTheatreModel.Instance.mGameData.ManPowerPrice,
                                         SchoolTheatreModel.Instance.mGameData.MaxManPower - theatreData.TotalManPower);
        if (theatreData.TotalManPower >= SchoolTheatreModel.Instance.mGameData.MaxManPower)
        {
            string tips = LocalizationManager.Instance.GetText("1925");
            RecordModel.Instance.AddFloatText(tips);
            return;
        }

        // Shown when money does not cover even one unit.
        if (maxPurchaseCount <= 0)
        {
            string tips = LocalizationManager.Instance.GetText(ConstText.TheatreNoMoneyPurchaseManPower);
            RecordModel.Instance.AddFloatText(tips);
            return;
        }

        Action<int> onConfirm = (int value) =>
        {
            int cost = value * SchoolTheatreModel.Instance.mGameData.ManPowerPrice;
            // Money is checked again on confirm, since it may change while the dialog is open.
            if (ItemModel.Instance.GetMoney() < cost)
            {
                string tips = LocalizationManager.Instance.GetText(ConstText.TheatreNoMoneyPurchaseManPower);
                RecordModel.Instance.AddFloatText(tips);
                return;
            }

            ItemModel.Instance.AddMoney(-cost, MsgShowType.All);
            theatreData.TotalManPower += value;
            // The cost is recorded in today's expenses, so it shows up in the expend and net
            // labels.
            theatreData.ExpendToday += cost;
            UpdateInfo();
        };
        // The dialog range runs from 1 up to the affordable and remaining count computed above.
        PanelEditAmount.UIArgs args = PanelEditAmount.GetArgs();
        args.CurValue = 1;
        args.MinValue = 1;
        args.MaxValue = maxPurchaseCount;
        args.Title = LocalizationManager.Instance.GetText("1539");
        args.CostLabel = LocalizationManager.Instance.GetText("1781");
        args.Cost = SchoolTheatreModel.Instance.mGameData.ManPowerPrice;
        args.Callback = onConfirm;
        UIManager.Instance.OpenUnique(PanelEnum.EditAmount);
    }

    /// <summary>
    /// 撤回人力
    /// </summary>
    private void OnRemoveManPowerBtnClick()
    {
        var theatreData = SchoolTheatreModel.Instance.GetTheatreData(mBuildingID);
        if (theatreData.TotalManPower <= 0)
        {
            string tips = LocalizationManager.Instance.GetText("1924");
            RecordModel.Instance.AddFloatText(tips);
            return;
        }

        Action<int> onConfirm = (int value) =>
        {
            // The result is clamped at 0, for example total 3 minus 5 gives 0. No money is
            // returned.
            theatreData.TotalManPower = Mathf.Clamp(theatreData.TotalManPower - value, 0, int.MaxValue);
            UpdateInfo();
        };
        PanelEditAmount.UIArgs args = PanelEditAmount.GetArgs();
        args.CurValue = 1;
        args.MinValue = 1;
        // At most the current total can be removed.
        args.MaxValue = theatreData.TotalManPower;
        args.Title = LocalizationManager.Instance.GetText("1782");
        args.Callback = onConfirm;
        UIManager.Instance.OpenUnique(PanelEnum.EditAmount);
    }
    #endregion

    #region 商品
    private void OnUpdateGoodsList(int buildingID)
    {
        if (buildingID != mBuildingID)
        {
            return;
        }
        UpdateGoodsList(false);
    }

    /// <summary>
    /// Drops IDs that no longer resolve to item data from the model's own list. It walks backward
    /// so RemoveAt does not skip entries. With no theatre data the list is emptied.
    /// </summary>
    private void UpdateGoodsList(bool reset)
    {
        var theatreData = SchoolTheatreModel.Instance.GetTheatreData(mBuildingID);
        if (theatreData != null)
        {
            for (int i = theatreData.GoodsList.Count - 1; i >= 0; i--)
            {
                ItemData itemData = ItemModel.Instance.GetItemDataByID(theatreData.GoodsList[i]);
                if (itemData == null)
                {
                    theatreData.GoodsList.RemoveAt(i);
                }
            }
            mGoodsItemList.SetDynamicTotalCount(theatreData.GoodsList.Count, reset);
        }
        else
        {
            mGoodsItemList.SetDynamicTotalCount(0, reset);
        }
    }

    private void InitGoodsItem(Transform trans, int index)
    {
        // Rows filled after the panel closes are skipped.
        if (!isOpen)
        {
            return;
        }
        TransformContainer container = mContainer[trans];
        var theatreData = SchoolTheatreModel.Instance.GetTheatreData(mBuildingID);
        ItemData itemData = ItemModel.Instance.GetItemDataByID(theatreData.GoodsList[index]);
        container["Name"].TextMeshProUGUI.text = itemData.GetName();
        itemData.SetAmountText(container["Amount"].TextMeshProUGUI);

        // The tooltip is set up once per row transform. Later fills only update the map entry, so
        // a reused row's tooltip shows its current item.
        int instanceID = container.transform.GetInstanceID();
        if (!UIItemIDMap.ContainsKey(instanceID))
        {
            Func<PanelBase> onShowToolTip = () =>
            {
                int itemID;
                if (UIItemIDMap.TryGetValue(instanceID, out itemID))
                {
                    ItemData tipItemData = ItemModel.Instance.GetItemDataByID(itemID);
                    ItemDetailUIArgs args = ItemDetailUIArgs.Get();
                    args.Item = tipItemData;
                    args.EnableAltKey = true;
                    PanelBase panel = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                    return panel;
                }
                // With no entry for the row, no panel is opened and null is returned.
                return default;
            };
            container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, onShowToolTip);
        }
        UIItemIDMap[instanceID] = itemData.ID;
    }

    //商品设置
    private void OnSetGoodsBtn()
    {
        UIManager.Instance.OpenUnique(PanelEnum.GoodsSetting, mBuildingID, false);
    }

    #endregion
}
