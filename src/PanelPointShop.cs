/*
 * Runs a point exchange store: it lists the goods that can be bought with one accumulated point
 * type and handles a purchase when a row is clicked. Show receives the store definition, its
 * runtime data and the point info, then builds GoodsList through UpdateGoodList; the list rows
 * read from it through InitItem. A click goes to OnItemClick, which checks the goods' trigger
 * condition and the point balance, then opens a quantity panel whose callback spends points, adds
 * items, fires an event and rebuilds the list. Init and UnInit own the pooled UIIndexMap, while
 * Show and Hide own the pooled GoodsList and the PointChanged listener.
 */
using Custom;
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelPointShop : PanelBase
{
    public ItemList GoodsItemList;
    public TextMeshProUGUI PointNameText;
    public TextMeshProUGUI PointValueText;
    /// <summary>
    /// Sorted goods currently displayed; a row's index is an index into this list. It is taken from
    /// ListPool in Show and returned in Hide.
    /// </summary>
    private List<ExchangeGoods> GoodsList;
    private PointStoreInfo StoreInfo;
    private PointStoreData StoreData;
    private AccumulatePointInfo PointInfo;
    private System.Comparison<ExchangeGoods> GoodsComparison;
    /// <summary>
    /// Maps a row transform's instance ID to the data index that row currently shows, so a reused
    /// row keeps a single click handler that reads its latest index.
    /// </summary>
    private Dictionary<int, int> UIIndexMap;
    public override void Init(params object[] args)
    {
        UIIndexMap = DictionaryPool<int, int>.Get();
        // Sorts ascending by item Grade, then Type, then SubType, then point price, and breaks
        // remaining ties on item ID with Custom.Util.numericComparer. Example: two goods with
        // equal grade, type and subtype priced 50 and 20 put the 20-point one first.
        GoodsComparison = delegate(ExchangeGoods goods1, ExchangeGoods goods2)
        {
            SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(goods1.ItemInfoID, out var itemInfo4);
            SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(goods2.ItemInfoID, out var itemInfo5);
            return (itemInfo4.Grade != itemInfo5.Grade) ? itemInfo4.Grade.CompareTo(itemInfo5.Grade) : ((itemInfo4.Type != itemInfo5.Type) ? itemInfo4.Type.CompareTo(itemInfo5.Type) : ((itemInfo4.SubType != itemInfo5.SubType) ? itemInfo4.SubType.CompareTo(itemInfo5.SubType) : ((goods1.GetPoint() == goods2.GetPoint()) ? Custom.Util.numericComparer.Compare(itemInfo4.ID, itemInfo5.ID) : goods1.GetPoint().CompareTo(goods2.GetPoint()))));
        };
        GoodsItemList = mContainer["GoodItemList"].ItemList;
        GoodsItemList.Init(InitItem);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }
    public override void Show(params object[] args)
    {
        GoodsList = ListPool<ExchangeGoods>.Get();
        StoreInfo = (args[0] as PointStoreInfo);
        StoreData = (args[1] as PointStoreData);
        PointInfo = (args[2] as AccumulatePointInfo);
        PointNameText.SetText(PointInfo.GetName());
        PointValueText.SetText("{0}", SingletonMonoBehaviour<PointStoreModel>.Instance.GetAccumulatePoint(PointInfo.ID));
        // Passing true resets the scroll position on open; after a purchase the list is rebuilt
        // with false so the position is kept.
        UpdateGoodList(true);
        EventDispatcher.AddListener(Events.EventType.PointChanged, UpdatePointValue);
    }
    public override void Refresh(params object[] args)
    {
    }
    public override void Hide()
    {
        // Empties the displayed list before GoodsList goes back to the pool; Show must run again
        // before the list is used.
        GoodsItemList.SetDynamicTotalCount(0);
        ListPool<ExchangeGoods>.Recycle(GoodsList);
        EventDispatcher.RemoveListener(Events.EventType.PointChanged, UpdatePointValue);
    }
    public override void UnInit()
    {
        DictionaryPool<int, int>.Recycle(UIIndexMap);
    }
    public void UpdateGoodList(bool resetPos)
    {
        // Rebuilds from scratch from the fixed goods in StoreInfo, then from StoreData's custom
        // goods when that list is not null. An entry is kept only if its item info resolves and
        // its stock is not zero, so a stock of -1 passes.
        GoodsList.Clear();
        ItemInfo itemInfo;
        foreach (var item in StoreInfo.ExchangeGoodsList)
        {
            if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.ItemInfoID, out itemInfo) && StoreData.GetStock(item) != 0)
            {
                // Refreshes the cached price first so GetPoint is current for both the sort and
                // the rows.
                item.UpdatePoint();
                GoodsList.Add(item);
            }
        }
        if (StoreData.CustomGoodsList != null)
        {
            foreach (var customGoods in StoreData.CustomGoodsList)
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(customGoods.ItemInfoID, out itemInfo) && StoreData.GetStock(customGoods) != 0)
                {
                    customGoods.UpdatePoint();
                    GoodsList.Add(customGoods);
                }
            }
        }
        GoodsList.Sort(GoodsComparison);
        GoodsItemList.SetDynamicTotalCount(GoodsList.Count, resetPos);
    }
    private void InitItem(Transform itemTransform, int index)
    {
        // GoodsList is only valid between Show and Hide, so nothing is filled while the panel is
        // closed.
        if (!isOpen)
        {
            return;
        }
        var transformContainer = mContainer[itemTransform];
        var goods = GoodsList[index];
        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(goods.ItemInfoID, out var itemInfo);
        transformContainer["Name"].TextMeshProUGUI.text = itemInfo.GetText("Name");
        var stock = StoreData.GetStock(goods);
        // A stock of -1 is shown as a dash instead of a number.
        if (stock == -1)
        {
            transformContainer["Amount"].TextMeshProUGUI.text = "-";
        }
        else
        {
            transformContainer["Amount"].TextMeshProUGUI.SetText("{0}", stock);
        }
        transformContainer["Price"].TextMeshProUGUI.SetText("{0}", goods.GetPoint());
        System.Func<PanelBase> toolTipFunc = () =>
        {
            var uiArgs = ItemDetailUIArgs.Get();
            uiArgs.Info = itemInfo;
            uiArgs.EnableAltKey = true;
            return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, uiArgs);
        };
        transformContainer["Name"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, toolTipFunc);
        transformContainer["Mark"].Active = itemInfo.CheckCollected();
        var hashKey = itemTransform.GetInstanceID();
        // Rows are reused for different indexes, so the click handler is attached only the first
        // time a transform is seen. It looks up UIIndexMap when clicked, and the entry is
        // overwritten on every fill.
        if (!UIIndexMap.ContainsKey(hashKey))
        {
            transformContainer.SetButtonOnClick(() =>
            {
                if (UIIndexMap.TryGetValue(hashKey, out var itemIndex))
                {
                    OnItemClick(itemIndex);
                }
            });
        }
        UIIndexMap[hashKey] = index;
    }
    private void OnItemClick(int index)
    {
        var goods = GoodsList[index];
        // Goods that have a trigger must pass its condition check first. If the check fails, the
        // goods' optional Msg is shown as floating text and nothing is bought.
        var trigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(goods.TriggerID);
        if (trigger != null)
        {
            var triggerContext = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            var valid = SingletonMonoBehaviour<TriggerModel>.Instance.CheckCondition(trigger, false, triggerContext);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(triggerContext);
            if (!valid)
            {
                if (!string.IsNullOrEmpty(goods.Msg))
                {
                    SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(goods.Msg);
                }
                return;
            }
        }
        var currentPoint = SingletonMonoBehaviour<PointStoreModel>.Instance.GetAccumulatePoint(PointInfo.ID);
        // If there are not enough points for even one unit, a localized message naming the point
        // type is shown and the purchase stops.
        if (currentPoint < goods.GetPoint())
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.FormatTextID("1051", PointInfo.GetName()));
            return;
        }
        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(goods.ItemInfoID, out var itemInfo);
        // Receives the chosen amount. Example: amount 3 at 40 points each costs 120; that cost is
        // deducted, reported in the event context and stored as the last used point value, and the
        // amount is added to the exchange count.
        System.Action<int> callback = amount =>
        {
            int costPoint = amount * goods.GetPoint();
            StoreData.AddExchangeCount(goods, amount);
            SingletonMonoBehaviour<PointStoreModel>.Instance.SetAccumulatePoint(StoreInfo.AccumulatePointID, costPoint, ValueAlterMode.Decrease, true);
            // Items of Type 2 are added one at a time so each gets its own random quality.
            // Random.Range on ints excludes its upper bound, which is why MaxQuality + 1 is passed
            // to include MaxQuality.
            if (itemInfo.Type == 2)
            {
                for (int i = 0; i < amount; i++)
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, goods.ItemInfoID, 1, UnityEngine.Random.Range(goods.MinQuality, goods.MaxQuality + 1));
                }
            }
            else
            {
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, goods.ItemInfoID, amount);
            }
            var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            context.SetObjectArg(ContextArgType.PointID, StoreInfo.AccumulatePointID);
            context.SetIntArg(ContextArgType.PointValue, costPoint);
            context.SetObjectArg(ContextArgType.ExchangingItemInfo, goods.ItemInfoID);
            context.SetIntArg(ContextArgType.ExchangingItemAmount, amount);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AccumulatePointEvent, context);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
            SingletonMonoBehaviour<PointStoreModel>.Instance.SetLastUsedPoint(StoreInfo.AccumulatePointID, costPoint);
            UpdateGoodList(false);
        };
        // Sets the upper bound for the quantity dialog: the smaller of the stock and what the
        // points can buy, capped at 1000. A negative stock counts as 1000, and a zero price allows
        // 1000. Example: 240 points, a price of 30 and a stock of 5 give min(8, 5) = 5.
        var stock = StoreData.GetStock(goods);
        if (stock < 0)
        {
            stock = 1000;
        }
        var maxByPoint = goods.GetPoint() > 0 ? currentPoint / goods.GetPoint() : 1000;
        var maxCount = Mathf.Min(maxByPoint, stock);
        if (maxCount > 1000)
        {
            maxCount = 1000;
        }
        // Fills the shared args object before EditAmount opens. The amount starts at 1 and cannot
        // go below 1, and the chosen amount reaches the purchase only through Callback.
        var args = PanelEditAmount.GetArgs();
        args.CurValue = 1;
        args.MinValue = 1;
        args.MaxValue = maxCount;
        args.Title = Singleton<LocalizationManager>.Instance.GetText("1779");
        args.AmountLabel = itemInfo.GetText("Name");
        args.CostLabel = Singleton<LocalizationManager>.Instance.FormatTextID("1543", PointInfo.GetName());
        args.Cost = goods.GetPoint();
        args.Callback = callback;
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditAmount);
    }
    /// <summary>
    /// PointChanged listener, added in Show and removed in Hide, that keeps the balance label
    /// current.
    /// </summary>
    private void UpdatePointValue()
    {
        PointValueText.SetText("{0}", SingletonMonoBehaviour<PointStoreModel>.Instance.GetAccumulatePoint(PointInfo.ID));
    }
}
