/*
 * Shows one escort agency's orders, manpower, money and its permanent character roster, and lets
 * the player buy or release manpower, dispatch characters to orders and edit the roster. Init
 * wires the buttons and takes two pooled dictionaries that live until UnInit. Show takes a pooled
 * order list, looks up the agency by the ID in args[0], fills every view and subscribes to model
 * events; Hide undoes all of that. Both item lists reuse row transforms, so each row's instance ID
 * keys the data it currently shows, and click handlers read that data at click time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PanelEscortAgency : PanelBase
{
    /// <summary>
    /// Rows are filled on demand by InitOrderItem, with the row index matching an index into
    /// OrderList.
    /// </summary>
    public ItemList OrderItemList;
    public ItemList CharacterItemList;
    public TMPro.TextMeshProUGUI MaintenanceCostText;
    public TMPro.TextMeshProUGUI TotalManPowerText;
    public TMPro.TextMeshProUGUI FreeManPowerText;
    public TMPro.TextMeshProUGUI TotalMoneyText;

    private EscortAgencyData CurEscortData;
    /// <summary>
    /// Maps an order row's transform instance ID to the order that row last displayed; taken from a
    /// pool in Init and returned in UnInit.
    /// </summary>
    private Dictionary<int,OrderData> OrderUIDataMap;
    /// <summary>
    /// Maps a character row's transform instance ID to its UIChrItem, so each row's click and
    /// remove handlers are attached only once.
    /// </summary>
    private Dictionary<int,UIChrItem> ChrUIDataMap;
    /// <summary>
    /// Started orders followed by selectable orders, rebuilt by UpdateOrderList; only valid between
    /// Show and Hide.
    /// </summary>
    private List<OrderData> OrderList;

    /// <summary>
    /// Paired index by index with ContentRootTransNames and passed together to
    /// PanelBuildingRoot.Init.
    /// </summary>
    private string[] ContentRootNames = new string[] { "介绍", "走镖" };
    private string[] ContentRootTransNames = new string[] { "SummaryRoot", "SelectableOrderRoot" };

    public override void Init(params object[] args)
    {
        OrderItemList.Init(InitOrderItem);
        // No row callback here: UpdateCharacterList fills these rows itself through GetCurrItem.
        CharacterItemList.Init(null);

        mContainer["PurchaseBtn"].SetButtonOnClick(OnPurchaseBtn);
        mContainer["FireBtn"].SetButtonOnClick(OnFireBtn);
        mContainer["AddEscortChrBtn"].SetButtonOnClick(OnAddChrBtn);
        // Only the On toggle has a handler; its bool is written straight into the saved auto-start
        // flag.
        mContainer["OnToggle"].SetToggleOnValueChanged(delegate (bool isOn)
        {
            SingletonMonoBehaviour<EscortAgencyModel>.Instance.mUserData.AutoStartOrder = isOn;
        });

        OrderUIDataMap = DictionaryPool<int, OrderData>.Get();
        ChrUIDataMap = DictionaryPool<int, UIChrItem>.Get();
    }

    public override void UnInit()
    {
        DictionaryPool<int, OrderData>.Recycle(OrderUIDataMap);
        DictionaryPool<int, UIChrItem>.Recycle(ChrUIDataMap);
    }

    public override void Show(params object[] args)
    {
        // Must be fetched before ShowContent, because UpdateOrderList clears and refills it.
        OrderList = ListPool<OrderData>.Get();

        // args[0] must be a boxed int; a missing or non-int argument throws here.
        int escortID = (int)args[0];
        CurEscortData = SingletonMonoBehaviour<EscortAgencyModel>.Instance.GetEscortAgencyData(escortID);

        PanelBuildingRoot panelBuildingRoot = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
        panelBuildingRoot.Init(this, escortID, ContentRootNames, ContentRootTransNames);

        ShowContent();

        // Hide removes these same four event names with the same handlers.
        EventDispatcher.AddListener<int>("EscortAgency.UpdateSpentTime", UpdateSpentTime);
        EventDispatcher.AddListener<bool>("EscortAgency.UpdateOrderList", UpdateOrderList);
        EventDispatcher.AddListener("EscortAgency.UpdateFreeManPower", UpdateFreeManPower);
        EventDispatcher.AddListener("EscortAgency.UpdateTotalMoneyr", UpdateTotalMoney);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // Rows are emptied first; OrderList goes back to the pool only at the end of Hide.
        OrderItemList.SetDynamicTotalCount(0, false);

        EventDispatcher.RemoveListener<int>("EscortAgency.UpdateSpentTime", UpdateSpentTime);
        EventDispatcher.RemoveListener<bool>("EscortAgency.UpdateOrderList", UpdateOrderList);
        EventDispatcher.RemoveListener("EscortAgency.UpdateFreeManPower", UpdateFreeManPower);
        EventDispatcher.RemoveListener("EscortAgency.UpdateTotalMoneyr", UpdateTotalMoney);

        mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();

        ListPool<OrderData>.Recycle(OrderList);
    }

    public void ShowContent()
    {
        UpdateOrderList(true);

        UpdateTotalManPower();
        UpdateFreeManPower();
        UpdateTotalMoney();
        UpdateMaintenanceCost();
        UpdateCharacterList();

        // SetIsOnWithoutNotify restores the saved choice without firing the On handler, which
        // would otherwise write the flag back.
        if (SingletonMonoBehaviour<EscortAgencyModel>.Instance.mUserData.AutoStartOrder)
        {
            mContainer["OnToggle"].Toggle.SetIsOnWithoutNotify(true);
        }
        else
        {
            mContainer["OffToggle"].Toggle.SetIsOnWithoutNotify(true);
        }
    }

    private void UpdateFreeManPower()
    {
        FreeManPowerText.SetText("{0}", CurEscortData.FreeManPower);
    }

    private void UpdateTotalManPower()
    {
        TotalManPowerText.SetText("{0}", CurEscortData.TotalManPower);
    }

    private void UpdateTotalMoney()
    {
        Singleton<LocalizationManager>.Instance.FormatNumberWithChineseUnit(TotalMoneyText, CurEscortData.TotalMoney);
    }

    private void UpdateMaintenanceCost()
    {
        MaintenanceCostText.text = SingletonMonoBehaviour<ItemModel>.Instance.GetMoneyText(CurEscortData.GetMaintenanceCost());
    }

    private void OnDispatchBtn(OrderData orderData)
    {
        // Candidates are the dispatchable characters whose rank meets the order level's
        // RequiredRank. With none left, a float text is shown and no picker opens.
        using (ListPool<int>.Block(out List<int> chrIDList))
        {
            OrderInfo orderInfo = SingletonMonoBehaviour<EscortAgencyModel>.Instance.GetOrderInfo(orderData.Level);
            SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchableChrList(-1, chrIDList, true);

            // Walks backwards so RemoveAt does not shift entries that are still to be checked.
            for (int i = chrIDList.Count - 1; i >= 0; i--)
            {
                Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrIDList[i]);

                if (chr.GetRank() < orderInfo.RequiredRank)
                {
                    chrIDList.RemoveAt(i);
                }
            }

            if (chrIDList.Count == 0)
            {
                string text = Singleton<LocalizationManager>.Instance.GetText("1923");

                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);

                return;
            }

            // MaxCount is 1, so selectedList[0] is the only pick; it is scheduled on this order.
            Action<List<int>> onSelectedDone = delegate (List<int> selectedList)
            {
                SingletonMonoBehaviour<EscortAgencyModel>.Instance.AddChrSchedule(orderData.ID, selectedList[0]);
            };

            SelectCharacterArgs selectCharacterArgs = new SelectCharacterArgs
            {
                SortComparison = SingletonMonoBehaviour<CharacterModel>.Instance.ComparisonRank,
                Callback = onSelectedDone,
                CanCancel = true,
                MaxCount = 1,
                ChrIDList = chrIDList
            };

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, selectCharacterArgs);
        }
    }

    private void UpdateOrderList(bool restPos)
    {
        OrderList.Clear();

        // Started orders come first, so they sit above selectable ones; restPos is passed straight
        // to SetDynamicTotalCount.
        foreach (KeyValuePair<int, OrderData> keyValue in CurEscortData.StartedOrderMap)
        {
            OrderList.Add(keyValue.Value);
        }

        foreach (KeyValuePair<int, OrderData> keyValue in CurEscortData.SelectableOrderMap)
        {
            OrderList.Add(keyValue.Value);
        }

        OrderItemList.SetDynamicTotalCount(OrderList.Count, restPos);
    }

    /// <summary>
    /// Fills one order row. ChrID -1 marks an order with no character yet, which gets a dispatch
    /// button; any other value shows the assigned character, progress time and a hidden button.
    /// </summary>
    private void InitOrderItem(Transform itemTransform, int index)
    {
        OrderData orderData = OrderList[index];
        TransformContainer container = mContainer[itemTransform];
        int itemKey = itemTransform.GetInstanceID();

        if (orderData.ChrID != -1)
        {
            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(orderData.ChrID);
            string locationName = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(orderData.LocationID).GetName();
            // Days = ObjectDistance / Speed / 1440, rounded to one decimal. For example, 5000 / 1
            // / 1440 = 3.47, shown as "3.5".
            string spentDay = ((float)Math.Round(orderData.ObjectDistance / orderData.Speed / 1440f, 1, MidpointRounding.AwayFromZero)).ToString();
            float rewardRatio = SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("escort_rewardratio");
            // Reward = Value * ratio + ObjectDistance * UnitDistanceCost, truncated to int. For
            // example, 1000 * 1.2 + 500 * 2 = 2200.
            int rewardValue = (int)(orderData.Value * rewardRatio + orderData.ObjectDistance * SingletonMonoBehaviour<EscortAgencyModel>.Instance.mGameData.UnitDistanceCost);
            string rewardText = SingletonMonoBehaviour<ItemModel>.Instance.GetMoneyText(rewardValue);

            // A missing character falls back to the localized unknown text instead of its name and
            // rank.
            string chrDesc = chr != null ? Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", chr.GetName(), SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillRankName(chr.GetRank())) : Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown);

            container["Desc"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.EscortStartedDetail, chrDesc, orderData.ManPower.ToString(), locationName, spentDay, rewardText);
            // Progress uses CurrentDistance with the same divisor, unrounded; the localized
            // pattern does the formatting.
            container["Time"].TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.EscortSpentTime), orderData.CurrentDistance / orderData.Speed / 1440f);
            container["Time"].Active = true;
            container["DispatchBtn"].Active = false;
        }
        else
        {
            OrderInfo orderInfo = SingletonMonoBehaviour<EscortAgencyModel>.Instance.GetOrderInfo(orderData.Level);
            EscortEvent eventData = SingletonMonoBehaviour<EscortAgencyModel>.Instance.GetEscortEvent(orderData.EventIndex);
            string locationName = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(orderData.LocationID).GetName();
            float spentDay = (float)Math.Round(orderData.ObjectDistance / orderData.Speed / 1440f, 1, MidpointRounding.AwayFromZero);
            float rewardRatio = SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("escort_rewardratio");
            int rewardValue = (int)(orderData.Value * rewardRatio + orderData.ObjectDistance * SingletonMonoBehaviour<EscortAgencyModel>.Instance.mGameData.UnitDistanceCost);

            container["Desc"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.EscortOrderDesc, locationName, SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillRankName(orderInfo.RequiredRank), orderData.ManPower.ToString(), spentDay.ToString(), (SingletonMonoBehaviour<ItemModel>.Instance.GetMoneyText(rewardValue)));
            container["Time"].Active = false;
            container["DispatchBtn"].Active = true;
        }

        // The listener is attached only the first time a row transform is seen. It looks up the
        // order by key when clicked, so a reused row dispatches whatever order it shows now.
        if (!OrderUIDataMap.ContainsKey(itemKey))
        {
            container["DispatchBtn"].SetButtonOnClick(delegate ()
            {
                if (OrderUIDataMap.TryGetValue(itemKey, out OrderData clickedData))
                {
                    OnDispatchBtn(clickedData);
                }
            });
        }

        OrderUIDataMap[itemKey] = orderData;
    }

    /// <summary>
    /// Rebuilds the roster rows in order, reusing rows by index. Entries whose character no longer
    /// exists are gathered and removed only after the loop, because removing from a Dictionary
    /// while enumerating it throws.
    /// </summary>
    private void UpdateCharacterList()
    {
        using (ListPool<int>.Block(out List<int> removedList))
        {
            int index = 0;

            foreach (KeyValuePair<int, bool> keyValue in SingletonMonoBehaviour<EscortAgencyModel>.Instance.mUserData.PermanentCharacterMap)
            {
                Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(keyValue.Key);

                if (chr == null)
                {
                    removedList.Add(keyValue.Key);

                    continue;
                }

                TransformContainer container = GetCurrItem(index++);

                container["Name"].TextMeshProUGUI.text = chr.GetName();

                UIChrItem chrItem;
                int itemKey = container.transform.GetInstanceID();

                if (!ChrUIDataMap.TryGetValue(itemKey, out chrItem))
                {
                    chrItem = container["Button"].GetComponent<UIChrItem>();
                    ChrUIDataMap[itemKey] = chrItem;
                    chrItem.Init(PanelEnum.DiscipleToolTip);
                    // The handlers are set once per row. RemoveBtn reads chrItem.ChrID when
                    // clicked, so it removes the character the row currently shows, then rebuilds
                    // the list.
                    chrItem.onClick = delegate (int id)
                    {
                        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, null, id, UIAccess.Normal);
                    };
                    container["RemoveBtn"].SetButtonOnClick(delegate ()
                    {
                        SingletonMonoBehaviour<EscortAgencyModel>.Instance.mUserData.PermanentCharacterMap.Remove(chrItem.ChrID);

                        UpdateCharacterList();
                    });
                }

                chrItem.ChrID = chr.ID;
            }

            // Rows past the last filled index are trimmed, and NoneText shows when the roster is
            // empty.
            CharacterItemList.TrimItem(index);

            mContainer["NoneText"].Active = index == 0;

            foreach (int id in removedList)
            {
                SingletonMonoBehaviour<EscortAgencyModel>.Instance.mUserData.PermanentCharacterMap.Remove(id);
            }
        }
    }

    /// <summary>
    /// Updates the progress time of just the visible row showing orderID and stops at the first
    /// match. Orders not on screen get nothing, and they are drawn fresh when they scroll in.
    /// </summary>
    public void UpdateSpentTime(int orderID)
    {
        for (int i = 0; i < OrderItemList.Count; i++)
        {
            Transform itemTrans = OrderItemList.GetItemInList(i);
            int itemKey = itemTrans.GetInstanceID();

            if (OrderUIDataMap.TryGetValue(itemKey, out OrderData orderData) && orderData.ID == orderID)
            {
                TransformContainer container = mContainer[itemTrans];

                container["Time"].TextMeshProUGUI.SetText(Singleton<LocalizationManager>.Instance.GetText(ConstText.EscortSpentTime), orderData.CurrentDistance / orderData.Speed / 1440f);

                return;
            }
        }
    }

    private void OnPurchaseBtn()
    {
        // The cap is the lower of how many the money buys (integer division) and the room left
        // under 100. For example, money 950, price 100 and total 95 gives min(9, 5) = 5.
        int maxCount = Mathf.Min(SingletonMonoBehaviour<ItemModel>.Instance.GetMoney() / SingletonMonoBehaviour<EscortAgencyModel>.Instance.mGameData.BaseManPowerPrice, 100 - CurEscortData.TotalManPower);

        // At the cap, maxCount is already at most 0, so this check goes first to show the cap
        // message instead of the money one.
        if (CurEscortData.TotalManPower >= 100)
        {
            string text = Singleton<LocalizationManager>.Instance.GetText("1925");

            SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);

            return;
        }

        if (maxCount <= 0)
        {
            string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.TheatreNoMoneyPurchaseManPower);

            SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);

            return;
        }

        Action<int> onConfirm = delegate (int value)
        {
            // Money is checked again on confirm, since it can change while the amount panel is
            // open.
            int price = value * SingletonMonoBehaviour<EscortAgencyModel>.Instance.mGameData.BaseManPowerPrice;

            if (SingletonMonoBehaviour<ItemModel>.Instance.GetMoney() < price)
            {
                string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.TheatreNoMoneyPurchaseManPower);

                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);

                return;
            }

            SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-price, MsgShowType.All);

            CurEscortData.FreeManPower += value;

            UpdateMaintenanceCost();
            UpdateTotalManPower();
        };

        PanelEditAmount.UIArgs editUIArgs = PanelEditAmount.GetArgs();
        editUIArgs.CurValue = 1;
        editUIArgs.MinValue = 1;
        editUIArgs.MaxValue = maxCount;
        editUIArgs.Title = Singleton<LocalizationManager>.Instance.GetText("1539");
        editUIArgs.CostLabel = Singleton<LocalizationManager>.Instance.GetText("1781");
        editUIArgs.Cost = SingletonMonoBehaviour<EscortAgencyModel>.Instance.mGameData.BaseManPowerPrice;
        editUIArgs.Callback = onConfirm;
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditAmount);
    }

    private void OnFireBtn()
    {
        // Only free manpower can be released, so the amount panel's maximum is FreeManPower.
        if (CurEscortData.FreeManPower <= 0)
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("1924"));

            return;
        }

        Action<int> onConfirm = delegate (int value)
        {
            CurEscortData.FreeManPower -= value;

            UpdateMaintenanceCost();
            UpdateTotalManPower();
        };

        PanelEditAmount.UIArgs editUIArgs = PanelEditAmount.GetArgs();
        editUIArgs.CurValue = 1;
        editUIArgs.MinValue = 1;
        editUIArgs.MaxValue = CurEscortData.FreeManPower;
        editUIArgs.Title = Singleton<LocalizationManager>.Instance.GetText("1782");
        editUIArgs.Callback = onConfirm;
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditAmount);
    }

    private void OnAddChrBtn()
    {
        // The roster holds at most 10 characters.
        if (SingletonMonoBehaviour<EscortAgencyModel>.Instance.mUserData.PermanentCharacterMap.Count >= 10)
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("1928"));

            return;
        }

        using (ListPool<int>.Block(out List<int> availableChrIDList))
        {
            // Offers player characters that exist, are not the leader and are not already on the
            // roster.
            foreach (int chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
            {
                Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);

                if (chr == null || chr.ID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
                {
                    continue;
                }

                if (!SingletonMonoBehaviour<EscortAgencyModel>.Instance.mUserData.PermanentCharacterMap.ContainsKey(chrID))
                {
                    availableChrIDList.Add(chrID);
                }
            }

            if (availableChrIDList.Count == 0)
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("1927"));

                return;
            }

            Action<List<int>> onSelectedDone = delegate (List<int> selectedList)
            {
                foreach (int id in selectedList)
                {
                    SingletonMonoBehaviour<EscortAgencyModel>.Instance.mUserData.PermanentCharacterMap[id] = true;
                }

                UpdateCharacterList();
            };

            SelectCharacterArgs selectCharacterArgs = new SelectCharacterArgs
            {
                SortComparison = SingletonMonoBehaviour<CharacterModel>.Instance.ComparisonRank,
                Callback = onSelectedDone,
                CanCancel = true,
                MaxCount = 10 - SingletonMonoBehaviour<EscortAgencyModel>.Instance.mUserData.PermanentCharacterMap.Count,
                ChrIDList = availableChrIDList
            };

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacter, selectCharacterArgs);
        }
    }

    /// <summary>
    /// Returns the row at index if one exists, otherwise instantiates a new one; callers pass
    /// consecutive indexes starting at 0.
    /// </summary>
    private TransformContainer GetCurrItem(int index)
    {
        if (index < CharacterItemList.Count)
        {
            return mContainer[CharacterItemList.GetItem(index)];
        }

        return mContainer[CharacterItemList.InstantiateItem(-1, true)];
    }
}
