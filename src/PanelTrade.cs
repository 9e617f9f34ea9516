/*
 * Runs a two-sided trade screen between the player's backpack or vault and a shop: items are
 * staged in two exchange columns, running sell and buy totals are kept, and only a confirmed trade
 * moves money and hands the staged items over. Show finds the shop from either a ShopData or an
 * entity id. It also derives the contact factor from the best contact level among the relevant
 * characters, then fires the All toggles so the backpack and goods lists fill. Each list row is
 * drawn by an Init*Item callback that binds click and tooltip handlers once per reused row and
 * maps the row to its current item id. A click records SelectedItem and CurrentOperationType, then
 * ExchangeItem runs, either at once or through the amount panel, to move items and adjust Income
 * and Pay. OnConfirmTradeBtn checks load and funds before CloseDeal, while OnCancel and
 * CancelTrade hand staged items back to their owners.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Init and UnInit bracket the panel's lifetime and own the pooled collections, while Show and Hide
/// bracket each trade session with one shop.
/// </summary>
public class PanelTrade : PanelBase
{
    /// <summary>
    /// 人物带来的物品
    /// </summary>
    public ItemList BackpackList;

    /// <summary>
    /// 你给出的物品
    /// </summary>
    public ItemList SelfExchangeList;

    /// <summary>
    /// 商家的物品
    /// </summary>
    public ItemList GoodsList;

    /// <summary>
    /// 你得到的物品
    /// </summary>
    public ItemList TargetExchangeList;

    /// <summary>
    /// 属性小图标
    /// </summary>
    public ItemList mSelfTogglesList;
    /// <summary>
    /// Toggle row for the shop side: entry 0 is the All option, followed by one toggle per sorted
    /// item type, all built in InitToggles.
    /// </summary>
    public ItemList mShopTogglesList;

    /// <summary>
    /// Shows CurrentBackpackLoad; it is written on Show and after each confirmed trade.
    /// </summary>
    public TextMeshProUGUI mLoadText;

    /// <summary>
    /// 财务文本
    /// </summary>
    public TextMeshProUGUI mSelfMoneyText;

    /// <summary>
    /// 交易结算文本
    /// </summary>
    public TextMeshProUGUI ExchangeMoneyText;

    /// <summary>
    /// Shows the shop's CurrentMoney, written on Show and after each confirmed trade.
    /// </summary>
    public TextMeshProUGUI mTargetMoneyText;

    /// <summary>
    /// 卖出物品所得金额
    /// </summary>
    private long Income = 0;

    /// <summary>
    /// 买入物品所需金额
    /// </summary>
    private long Pay = 0;

    /// <summary>
    /// Filter controls for the player side; any change rebuilds the backpack list with reset true
    /// through the delegate given in Init.
    /// </summary>
    public ItemFilterUI InventoryFilterUI;

    /// <summary>
    /// Filter controls for the shop side; any change rebuilds the goods list with reset true.
    /// </summary>
    public ItemFilterUI ShopFilterUI;

    /// <summary>
    /// Sort controls for the player side; new options are stored under m_InventorySorterKey and the
    /// backpack list is redrawn.
    /// </summary>
    public ItemSorterUI InventorySorterUI;

    /// <summary>
    /// Sort controls for the shop side, stored under m_ShopSorterKey.
    /// </summary>
    public ItemSorterUI ShopSorterUI;

    /// <summary>
    /// Tells ExchangeItem which column the selected item was clicked in, and so which move and
    /// which running total apply; Self sells from the player side and Shop buys from the shop.
    /// </summary>
    private enum OperationType
    {
        Self,
        Shop,
        ForSale, //从交易栏取出物品至背包
        ForPurchasing, //从交易栏取出物品至商店
    }

    /// <summary>
    /// Set by a row click just before ExchangeItem runs, either at once or later from the amount
    /// panel callback, so it always describes the row clicked last.
    /// </summary>
    private OperationType CurrentOperationType;

    /// <summary>
    /// Obtained from ItemModel in every Show and handed back in Hide, so it is only valid while the
    /// panel is shown.
    /// </summary>
    private ItemFilter m_InventoryFilter;
    private ItemFilter m_ShopFilter;

    /// <summary>
    /// Both are resolved in Show from its first argument and set to null in Hide; every price and
    /// goods operation reads them.
    /// </summary>
    private ShopInfo ShopInfo;
    private ShopData ShopData;

    /// <summary>
    /// -1 means all types; any other value is an item type id from SortedItemTypeList. The toggles
    /// write it, and it is copied into the matching filter before each rebuild.
    /// </summary>
    private int SelectedSelfType;
    private int SelectedShopType;
    /// <summary>
    /// Keyed by the row Transform's instance id, so a reused row's handlers, bound only once,
    /// resolve to whatever item the row currently shows.
    /// </summary>
    private Dictionary<int, int> UIItemIDMap;//key:引用的物体id;value:itemId
    private List<int> SelfExchangeIDList;//记录我方交易栏内物品
    private List<int> TargetExchangeIDList;//记录敌方交易栏内物品
    /// <summary>
    /// Ids behind the visible backpack rows after type, filter and sort; row n of BackpackList
    /// reads entry n, and the All-sell button walks this list.
    /// </summary>
    private List<int> FilterBackpackList;
    /// <summary>
    /// Ids behind the visible goods rows; row n of GoodsList reads entry n, and the All-buy button
    /// walks this list.
    /// </summary>
    private List<int> FilterGoodsList;

    /// <summary>
    /// 当前交易的物品对象
    /// </summary>
    private ItemData SelectedItem;

    /// <summary>
    /// 存储委托人的交易系数
    /// </summary>
    private float ContactFactor;

    /// <summary>
    /// 当前交易背包模式
    /// </summary>
    private InventoryType m_PlayerInventoryType;
    
    /// <summary>
    /// True only when Show received a ShopData; in that case leaving with empty columns asks for
    /// confirmation first.
    /// </summary>
    private bool QuitConfirm;

    /// <summary>
    /// Cached delegate to ExchangeItem, handed to the amount panel as its callback so the chosen
    /// amount comes back to the same method that direct clicks use.
    /// </summary>
    private Action<int> ExchangeItemAction;

    /// <summary>
    /// Keys under which each side's sort options are stored with UpdateSortOptions and read back
    /// with GetSortOptions.
    /// </summary>
    private const string m_InventorySorterKey = "inventorytrade";
    private const string m_ShopSorterKey = "shoptrade";
    /// <summary>
    /// Nothing here depends on a shop; Show supplies that later. Init takes the pooled collections
    /// that UnInit returns, registers the row callbacks, builds the type toggles once, and wires
    /// the buttons, filters and sorters.
    /// </summary>
    public override void Init(params object[] args)
    {
        // These pooled collections live from Init until UnInit and are only cleared between
        // sessions.
        UIItemIDMap = DictionaryPool<int, int>.Get();
        SelfExchangeIDList = ListPool<int>.Get();
        TargetExchangeIDList = ListPool<int>.Get();
        FilterGoodsList = ListPool<int>.Get();
        FilterBackpackList = ListPool<int>.Get();
        
        // Each ItemList gets the method that draws one row from its index into the matching id
        // list.
        BackpackList.Init(InitBackpackItem);
        GoodsList.Init(InitGoodsItem);
        SelfExchangeList.Init(InitSelfExchangeItem);
        TargetExchangeList.Init(InitTargetExchangeItem);

        InitToggles();

        // Cancel is routed to the OnCancel override, so the button behaves the same as the panel's
        // own cancel action.
        mContainer["ConfirmTradeBtn"].SetButtonOnClick(OnConfirmTradeBtn);
        mContainer["CancelTradeBtn"].SetButtonOnClick(OnCancel);

        mContainer["AllBuyBtn"].SetButtonOnClick(OnAllBuyBtn);
        mContainer["AllSellBtn"].SetButtonOnClick(OnAllSellBtn);

        ExchangeItemAction = ExchangeItem;
        
        // Filter edits rebuild with reset true, whereas sorter changes pass false.
        InventoryFilterUI.Init(delegate
        {
            UpdateBackpackList(true);
        });
        
        ShopFilterUI.Init(delegate
        {
            UpdateGoodsList(true);
        });
        
        InventorySorterUI.Init(RuntimeLayer,OnInventorySortOptionsChanged);
        ShopSorterUI.Init(RuntimeLayer,OnShopSortOptionsChanged);
    }

    /// <summary>
    /// Returns the collections taken in Init to their pools; the panel must not touch them after
    /// this.
    /// </summary>
    public override void UnInit()
    {
        DictionaryPool<int, int>.Recycle(UIItemIDMap);
        ListPool<int>.Recycle(SelfExchangeIDList);
        ListPool<int>.Recycle(TargetExchangeIDList);
        ListPool<int>.Recycle(FilterGoodsList);
        ListPool<int>.Recycle(FilterBackpackList);

        ExchangeItemAction = null;
    }

    /// <summary>
    /// args[0] must be either a ShopData or a string entity id, and args[1] an InventoryType that
    /// picks backpack or vault as the player side.
    /// </summary>
    public override void Show(params object[] args)
    {
        m_PlayerInventoryType = (InventoryType)args[1];

        // Each side gets its own filter object, so narrowing one list leaves the other untouched.
        m_InventoryFilter = ItemModel.Instance.GetItemFilter();
        m_ShopFilter = ItemModel.Instance.GetItemFilter();

        InventoryFilterUI.SetData(m_InventoryFilter,RuntimeLayer);
        ShopFilterUI.SetData(m_ShopFilter,RuntimeLayer);
        
        InventorySorterUI.SetData(m_InventorySorterKey);
        ShopSorterUI.SetData(m_ShopSorterKey);

        // With a ShopData, the title comes from its InfoID and leaving will ask for confirmation.
        // With an id, the entity and its shop data are looked up and leaving is immediate.
        if (args[0] is ShopData data)
        {
            QuitConfirm = true;
            ShopData = data;
            ShopInfo = ShopModel.Instance.GetShopInfo(ShopData.InfoID);

            mContainer["root/bg/ItemRoot/TargetRoot/Title/Name"].TextMeshProUGUI.text =
                MapEntityModel.Instance.GetEntityInfo(data.InfoID).GetName();
        }
        else
        {
            QuitConfirm = false;
            string id = (string)args[0];
            MapEntityData entityData = MapEntityModel.Instance.GetEntityData(id);
            ShopInfo = ShopModel.Instance.GetShopInfo(entityData.InfoID);
            ShopData = ShopModel.Instance.GetShopData(id);

            mContainer["root/bg/ItemRoot/TargetRoot/Title/Name"].TextMeshProUGUI.text = entityData.GetName();
        }
        
        //获取交易系数
        int maxSocial = 0;
        bool backClean = false;
        List<int> characters;
        // Vault trades consider every dispatchable character, gathered into a pooled list that
        // must be returned afterwards. Backpack trades use the dispatched list held in the user
        // data, which must not be recycled, hence backClean.
        if (m_PlayerInventoryType == InventoryType.Vault)
        {
            characters = ListPool<int>.Get();
            backClean = true;
            CharacterModel.Instance.GetDispatchableChrList(-1, characters, false);
        }
        else
        {
            characters = MapModel.Instance.mUserData.DispatchedChrIDList;
        }
        // maxSocial ends as the highest contact level found, or 0 when the list is empty; levels
        // 2, 5 and 3 give 5.
        foreach (var chr in characters)
        {
            Character character = CharacterModel.Instance.GetChrByID(chr);
            var tempValue = character.GetKnowledgeLevel("contact");
            if (tempValue > maxSocial)
            {
                maxSocial = tempValue;
            }
        }
        if (backClean)
        {
            ListPool<int>.Recycle(characters);
        }
        
        // The factor feeds every CalcSellPrice and CalcBuyPrice call on this panel and stays fixed
        // for the whole session.
        ContactFactor = ShopModel.Instance.CalcContactFactor(maxSocial);

        // TextMeshPro's {0:2} prints two decimals, so a factor of 1.05 shows as 105.00.
        mContainer["EloquenceEffect"].TextMeshProUGUI.SetText("{0:2}", ContactFactor * 100);//交易系数显示
        
        //达成交易的物品
        UpdateSelfExchangeList(true);
        UpdateTargetExchangeList(true);

        Income = 0; //清空价格
        Pay = 0;

        // The load row only matters for the backpack, so it is hidden for vault trades; the
        // confirm step also skips its weight check there.
        if (m_PlayerInventoryType == InventoryType.Vault)
        {
            mContainer["LoadRoot"].Active = false;
        }
        else
        {
            mContainer["LoadRoot"].Active = true;
            mContainer["MaxLoad"].TextMeshProUGUI.text = ItemModel.Instance.MaxBackpackLoad.ToString();
        }
        
        UpdateSelfMoneyText();
        UpdateTargetMoneyText();
        UpdateExchangeMoneyText();
        UpdateLoadText();
        // Must run last: it fires the All toggles, whose handlers rebuild both lists using the
        // filters, ShopInfo, ShopData and factor set above.
        InitData();
    }

    public override void Refresh(params object[] args)
    {
        
    }

    /// <summary>
    /// Empties all four lists, drops the shop and the row map, silently resets the toggles to All
    /// and returns both filters; the next Show must set all of these up again.
    /// </summary>
    public override void Hide()
    {
        //清理商店
        BackpackList.SetDynamicTotalCount(0);
        SelfExchangeList.SetDynamicTotalCount(0);
        TargetExchangeList.SetDynamicTotalCount(0);
        GoodsList.SetDynamicTotalCount(0);

        ShopInfo = null;
        UIItemIDMap.Clear();
        ResetPropToggles();
        ShopData = null;
        
        // Pairs with the two GetItemFilter calls in Show.
        ItemModel.Instance.RecycleItemFilter(m_InventoryFilter);
        ItemModel.Instance.RecycleItemFilter(m_ShopFilter);
    }

    #region Toggle

    /// <summary>
    /// Builds each toggle row as an All entry at index 0, followed by one entry per type in
    /// SortedItemTypeList order. Handlers act only when a toggle turns on, so a toggle turning off
    /// triggers no rebuild.
    /// </summary>
    private void InitToggles()
    {
        mSelfTogglesList.Init(null);
        mShopTogglesList.Init(null);

        TransformContainer transform = mContainer[mSelfTogglesList.InstantiateItem()];
        transform["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText);
        transform.SetToggleOnValueChanged(delegate(bool isOn)
        {
            if (isOn)
            {
                SelectedSelfType = -1;
                UpdateBackpackList(true);
            }
        });

        for (int i = 0; i < ItemModel.Instance.mGameData.SortedItemTypeList.Count; i++)
        {
            transform = mContainer[mSelfTogglesList.InstantiateItem()];
            // typeID is declared inside the loop, so each closure keeps its own type id rather
            // than the last one.
            int typeID = ItemModel.Instance.mGameData.SortedItemTypeList[i];
            ItemTypeInfo type = ItemModel.Instance.mGameData.ItemTypeInfoList[typeID];
            transform["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(type.NameID);
            transform.SetToggleOnValueChanged(delegate(bool isOn)
            {
                if (isOn)
                {
                    SelectedSelfType = typeID;
                    UpdateBackpackList(true);
                }
            });
        }

        transform = mContainer[mShopTogglesList.InstantiateItem()];
        transform["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText);
        transform.SetToggleOnValueChanged(delegate(bool isOn)
        {
            if (isOn)
            {
                SelectedShopType = -1;
                UpdateGoodsList(true);
            }
        });

        for (int i = 0; i < ItemModel.Instance.mGameData.SortedItemTypeList.Count; i++)
        {
            transform = mContainer[mShopTogglesList.InstantiateItem()];
            int typeID = ItemModel.Instance.mGameData.SortedItemTypeList[i];
            ItemTypeInfo type = ItemModel.Instance.mGameData.ItemTypeInfoList[typeID];
            transform["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(type.NameID);
            transform.SetToggleOnValueChanged(delegate(bool isOn)
            {
                if (isOn)
                {
                    SelectedShopType = typeID;
                    UpdateGoodsList(true);
                }
            });
        }
    }

    /// <summary>
    /// SetIsOnWithoutNotify switches back to All without firing the handlers, so no list rebuilds
    /// while Hide is tearing down state. The Count checks skip a toggle row that has no entries.
    /// </summary>
    private void ResetPropToggles()
    {
        if (mSelfTogglesList.Count > 0)
        {
            mContainer[mSelfTogglesList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
            SelectedSelfType = -1;
        }

        if (mShopTogglesList.Count > 0)
        {
            mContainer[mShopTogglesList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
            SelectedShopType = -1;
        }
    }

    #endregion

    #region Operations

    /// <summary>
    /// 卖出或选择购买物体
    /// </summary>
    /// <param name="amount"></param>
    private void ExchangeItem(int amount)
    {
        // Reads the SelectedItem and CurrentOperationType set by the last row click. amount is 1,
        // the whole stack with Left Alt held, or the value picked in the amount panel, which lies
        // between 1 and the stack size.
        switch (CurrentOperationType)
        {
            case OperationType.Self:
                SellItem(SelectedItem, amount);
                break;
            case OperationType.Shop:
                BuyItem(SelectedItem, amount);
                break;
            case OperationType.ForSale:
                ReturnSellItem(SelectedItem, amount);
                break;
            case OperationType.ForPurchasing:
                ReturnShopItem(SelectedItem, amount);
                break;
        }
    }

    /// <summary>
    /// 从人物背包里选择物体，物体从任务背包添加到交换栏
    /// </summary>
    /// <param name="itemData"></param>
    /// <param name="amount"></param>
    private void SellItem(ItemData itemData, int amount)
    {
        // Per-unit price times amount is added to Income, so selling 5 units priced 12 adds 60. If
        // the item info lookup fails, nothing moves and the total stays unchanged.
        if (ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out ItemInfo info))
        {
            int price = ShopModel.Instance.CalcSellPrice(ShopInfo, itemData, info.SubType, ContactFactor);
            Income += price * amount; //物品价格增加
            ItemModel.Instance.Inventory.MoveInventoryItemTo(itemData, amount, m_PlayerInventoryType, SelfExchangeIDList,
                                                       true);
            // The player list and the staging column are redrawn without reset, then the net total
            // text is updated.
            UpdateBackpackList(false);
            UpdateSelfExchangeList(false);
            UpdateExchangeMoneyText();
        }
    }

    /// <summary>
    /// 从商店里选择购买物体，物体从店铺添加到交换栏
    /// </summary>
    /// <param name="itemData"></param>
    /// <param name="amount"></param>
    private void BuyItem(ItemData itemData, int amount)
    {
        // Purchases are priced with CalcBuyPrice, which, unlike the sell price, takes no item
        // subtype; per-unit price times amount goes to Pay.
        int price = ShopModel.Instance.CalcBuyPrice(ShopInfo, itemData, ContactFactor);
        Pay += price * amount;
        // Moves the chosen amount from the shop's GoodsList into the shop-side staging column.
        ItemModel.Instance.MoveItem(itemData, amount, ShopData.GoodsList, TargetExchangeIDList, true);
        UpdateGoodsList(false);
        UpdateTargetExchangeList(false);
        UpdateExchangeMoneyText();
    }

    /// <summary>
    /// 从交易栏中选择已经卖出的物体，物体回归任务背包
    /// </summary>
    /// <param name="itemData"></param>
    private void ReturnSellItem(ItemData itemData, int amount)
    {
        if (ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out ItemInfo info))
        {
            // Uses the same price formula as SellItem, so returning what was sold removes exactly
            // what it added, as long as ShopInfo and the factor are unchanged.
            int price = ShopModel.Instance.CalcSellPrice(ShopInfo, itemData, info.SubType, ContactFactor);
            Income -= price * amount; //物品价格减少
            ItemModel.Instance.Inventory.MoveItemToInventory(itemData, amount, SelfExchangeIDList, m_PlayerInventoryType);
                                                       
            UpdateBackpackList(false);
            UpdateSelfExchangeList(false);
            UpdateExchangeMoneyText();
        }
    }

    /// <summary>
    /// 从交易栏选择已经购买的物体，物体退回给商店
    /// </summary>
    /// <param name="itemData"></param>
    private void ReturnShopItem(ItemData itemData, int amount)
    {
        // Mirrors BuyItem, so taking a staged purchase back subtracts the same per-unit price
        // times amount from Pay.
        int price = ShopModel.Instance.CalcBuyPrice(ShopInfo, itemData, ContactFactor);
        Pay -= price * amount;
        ItemModel.Instance.MoveItem(itemData, amount, TargetExchangeIDList, ShopData.GoodsList, true);
        UpdateGoodsList(false);
        UpdateTargetExchangeList(false);
        UpdateExchangeMoneyText();
    }

    /// <summary>
    /// Unity's Toggle only fires onValueChanged when isOn actually changes, so an All toggle that
    /// is already on is invoked by hand; either way each list is built once.
    /// </summary>
    private void InitData()
    {
        //默认显示全部道具，当toggle值发生变化时再调用UpdateBackpackList和UpdateGoodsList   
        Toggle toggle = mContainer[mSelfTogglesList.GetItem(0)].Toggle;//人物加商店中AllText
        if (toggle.isOn)
            toggle.onValueChanged.Invoke(true);
        else
            toggle.isOn = true;

        toggle = mContainer[mShopTogglesList.GetItem(0)].Toggle;
        if (toggle.isOn)
            toggle.onValueChanged.Invoke(true);
        else
            toggle.isOn = true;

        // The cancel label is set to match the current staging columns.
        UpdateCancelButtonText();
    }
    #endregion

    #region 卖方道具列表

    /// <summary>
    /// 道具列表更新显示
    /// </summary>
    public void UpdateBackpackList(bool reset)
    {
        // The filter receives the same type as the toggle, in addition to the type used below to
        // pick the source.
        m_InventoryFilter.ItemType = SelectedSelfType;
        FilterBackpackList.Clear();
        // The pooled source list is returned when the using block ends.
        using (ListPool<int>.Block(out List<int> sourceList))
        {
            // A chosen type reads only that type's inventory list, while All walks every list of
            // the current inventory; in both cases only items with the Salable attribute are
            // collected.
            if (SelectedSelfType != -1)
            {
                InventoryList list = ItemModel.Instance.Inventory[m_PlayerInventoryType].GetInventoryList(SelectedSelfType);
                list.CopyItemsByAttributesTo(ItemInfoAttributes.Salable, sourceList);
            }
            else
            {
                foreach (var kv in ItemModel.Instance.Inventory[m_PlayerInventoryType])
                {
                    kv.Value.CopyItemsByAttributesTo(ItemInfoAttributes.Salable, sourceList);
                }
            }
            
            // Sorting happens before filtering, so FilterBackpackList keeps the sorted order. When
            // nothing was collected, it stays empty from the Clear above.
            if (sourceList.Count > 0)
            {
                // 排序
                var sortOptions = ItemModel.Instance.Inventory.GetSortOptions(m_InventorySorterKey);
                ItemSorter.Sort(sourceList, sortOptions);
                m_InventoryFilter.Apply(sourceList,FilterBackpackList);
            }
            
            // The list receives the new row count and redraws its rows through InitBackpackItem.
            BackpackList.SetDynamicTotalCount(FilterBackpackList.Count, reset);
        }
    }

    /// <summary>
    /// 更新道具界面细节
    /// </summary>
    /// <param name="trans"></param>
    /// <param name="index"></param>
    private void InitBackpackItem(Transform trans, int index)
    {
        // index is the row's position in FilterBackpackList, which must already be rebuilt when
        // the list asks for rows.
        ItemData item = ItemModel.Instance.GetItemDataByID(FilterBackpackList[index]);

        TransformContainer container = mContainer[trans];
        container["Name"].TextMeshProUGUI.text = item.GetName();
        item.SetAmountText(container["Amount"].TextMeshProUGUI);

        // The quality icon is shown only for item types 2 and 7.
        if (ItemModel.Instance.TryGetItemInfo(item.InfoID, out ItemInfo info) 
            && (info.Type == 2 || info.Type == 7))
        {
            container["Quality"].Active = true;
            ItemModel.Instance.SetItemIcon(info, item, container["Quality"].Image);
        }
        else
        {
            container["Quality"].Active = false;
        }

        // No lock icon is shown for vault items; the click handler below checks the lock flag
        // separately.
        if (m_PlayerInventoryType == InventoryType.Vault)
        {
            container["LockIcon"].Active = false;
        }
        else
        {
            container["LockIcon"].Active = ItemModel.Instance.IsItemLocked(item.ID);
        }
        
        // The displayed price is the per-unit sell price, the same figure SellItem adds to Income
        // for each unit.
        int itemPrice = ShopModel.Instance.CalcSellPrice(ShopInfo, item, info.SubType, ContactFactor);
        container["Price"].TextMeshProUGUI.SetText("{0}", itemPrice);

        // Rows are reused, so handlers are bound only once per row transform and look up the
        // current item through UIItemIDMap when they run.
        int uiItemId = trans.GetInstanceID();
        if (!UIItemIDMap.ContainsKey(uiItemId))
        {
            container.SetButtonOnClick(delegate
            {
                // When the shop does not buy player items, the click only shows a notice.
                if (!ShopInfo.PurchasePlayerItem)
                {
                    string tips = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoPurchaseText);
                    EventDispatcher.Broadcast("Record.AddFloatText", tips);
                }
                else
                {
                    if (UIItemIDMap.TryGetValue(uiItemId, out int itemId))
                    {
                        if (ItemModel.Instance.IsItemLocked(itemId))
                        {
                            string tips = Singleton<LocalizationManager>.Instance.GetText("1549");
                            EventDispatcher.Broadcast("Record.AddFloatText", tips);
                        }
                        else
                        {
                            SelectedItem = ItemModel.Instance.GetItemDataByID(itemId);
                            CurrentOperationType = OperationType.Self;
                            // Left Alt moves the whole stack. Otherwise a single unit moves at
                            // once, and a larger stack opens the amount panel with range 1 to
                            // Amount, which then calls ExchangeItemAction with the chosen value.
                            if (!Input.GetKey(KeyCode.LeftAlt))
                            {
                                if (SelectedItem.Amount == 1)
                                {
                                    ExchangeItem(1);
                                }
                                else
                                {
                                    PanelEditAmount.UIArgs uiArgs = PanelEditAmount.GetArgs();
                                    uiArgs.CurValue = 1;
                                    uiArgs.MinValue = 1;
                                    uiArgs.MaxValue = SelectedItem.Amount;
                                    uiArgs.Title = Singleton<LocalizationManager>.Instance.GetText("1814");
                                    uiArgs.AmountLabel = SelectedItem.GetName();
                                    uiArgs.Callback = ExchangeItemAction;

                                    UIManager.Instance.OpenUniqueInLayer(PanelEnum.EditAmount, RuntimeLayer);
                                }
                            }
                            else
                            {
                                ExchangeItem(SelectedItem.Amount);
                            }
                        }
                    }
                }
                
            });
            // The tooltip builder also resolves the item at open time and returns null when the
            // row has no mapped item.
            container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail,
                delegate
                {
                    if (UIItemIDMap.TryGetValue(uiItemId, out int itemId))
                    {
                        ItemData data = ItemModel.Instance.GetItemDataByID(itemId);
                        ItemDetailUIArgs args = ItemDetailUIArgs.Get();
                        args.Item = data;
                        args.EnableAltKey = true;
                        args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1815"));
                        args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1816"));
                        PanelBase baseToolTip = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                        return baseToolTip;
                    }

                    return null;
                });
        }

        // Assigned after binding, so the first draw and every later one point the row at its
        // current item.
        UIItemIDMap[uiItemId] = item.ID;
        container.ToolTip.Refresh();
    }
    #endregion
    
    #region 交易栏我方道具列表处理

    /// <summary>
    /// 自方交易栏的道具显示
    /// </summary>
    private void UpdateSelfExchangeList(bool reset)
    {
        // The cancel label is refreshed whenever a staging column changes, because it depends on
        // both columns being empty.
        SelfExchangeList.SetDynamicTotalCount(SelfExchangeIDList.Count, reset);
        UpdateCancelButtonText();
    }

    /// <summary>
    /// 道具栏具体道具
    /// </summary>
    /// <param name="trans"></param>
    /// <param name="index"></param>
    private void InitSelfExchangeItem(Transform trans, int index)
    {
        // index is a position in SelfExchangeIDList.
        ItemData item = ItemModel.Instance.GetItemDataByID(SelfExchangeIDList[index]);

        TransformContainer container = mContainer[trans];
        container["Name"].TextMeshProUGUI.text = item.GetName();
        item.SetAmountText(container["Amount"].TextMeshProUGUI);

        if (ItemModel.Instance.TryGetItemInfo(item.InfoID, out ItemInfo info) 
            && (info.Type == 2 || info.Type == 7))
        {
            container["Quality"].Active = true;
            ItemModel.Instance.SetItemIcon(info, item, container["Quality"].Image);
        }
        else
        {
            container["Quality"].Active = false;
        }

        int uiItemId = trans.GetInstanceID();
        if (!UIItemIDMap.ContainsKey(uiItemId))
        {
            container.SetButtonOnClick(delegate
            {
                if (UIItemIDMap.TryGetValue(uiItemId, out int itemId))
                {
                    SelectedItem = ItemModel.Instance.GetItemDataByID(itemId);
                    // A click on a staged sale sets ForSale, so ExchangeItem sends the chosen
                    // amount back to the player inventory and lowers Income.
                    CurrentOperationType = OperationType.ForSale;
                    if (!Input.GetKey(KeyCode.LeftAlt))
                    {
                        if (SelectedItem.Amount == 1)
                        {
                            ExchangeItem(1);
                        }
                        else
                        {
                            PanelEditAmount.UIArgs uiArgs = PanelEditAmount.GetArgs();
                            uiArgs.CurValue = 1;
                            uiArgs.MinValue = 1;
                            uiArgs.MaxValue = SelectedItem.Amount;
                            uiArgs.Title = Singleton<LocalizationManager>.Instance.GetText("1811");
                            uiArgs.AmountLabel = SelectedItem.GetName();
                            uiArgs.Callback = ExchangeItemAction;

                            UIManager.Instance.OpenUniqueInLayer(PanelEnum.EditAmount, RuntimeLayer);
                        }
                    }
                    else
                    {
                        ExchangeItem(SelectedItem.Amount);
                    }
                }
            });
            container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail,
                delegate
                {
                    if (UIItemIDMap.TryGetValue(uiItemId, out int itemId))
                    {
                        ItemData data = ItemModel.Instance.GetItemDataByID(itemId);
                        ItemDetailUIArgs args = ItemDetailUIArgs.Get();
                        args.Item = data;
                        args.EnableAltKey = true;
                        args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1815"));
                        args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1816"));
                        PanelBase baseToolTip = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                        return baseToolTip;
                    }

                    return null;
                });
        }

        UIItemIDMap[uiItemId] = item.ID;
        container.ToolTip.Refresh();
    }
    #endregion

    #region 买房道具列表

    /// <summary>
    /// 买方道具列表更新显示
    /// </summary>
    public void UpdateGoodsList(bool reset)
    {
        // Unlike the backpack side, the type is matched here by hand against info.Type, and the
        // filter object is applied after sorting.
        m_ShopFilter.ItemType = SelectedShopType;

        using (ListPool<int>.Block(out List<int> sourceList))
        {
            FilterGoodsList.Clear();
            foreach (var itemId in ShopData.GoodsList)
            {
                ItemData itemData = ItemModel.Instance.GetItemDataByID(itemId);
                // Entries whose item or item info cannot be resolved are left out of the list.
                if (ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out ItemInfo info) &&
                    (info.Type == SelectedShopType || SelectedShopType == -1))
                {
                    sourceList.Add(itemId);
                }
            }

            if (sourceList.Count > 0)
            {
                // 排序
                var sortOptions = ItemModel.Instance.Inventory.GetSortOptions(m_ShopSorterKey);
                ItemSorter.Sort(sourceList, sortOptions);
                m_ShopFilter.Apply(sourceList,FilterGoodsList);
            }

            GoodsList.SetDynamicTotalCount(FilterGoodsList.Count, reset);
        }
    }

    /// <summary>
    /// 道具栏具体道具
    /// </summary>
    /// <param name="trans"></param>
    /// <param name="index"></param>
    private void InitGoodsItem(Transform trans, int index)
    {
        // index is a position in FilterGoodsList.
        ItemData item = ItemModel.Instance.GetItemDataByID(FilterGoodsList[index]);

        TransformContainer container = mContainer[trans];
        container["Name"].TextMeshProUGUI.text = item.GetName();
        item.SetAmountText(container["Amount"].TextMeshProUGUI);

        if (ItemModel.Instance.TryGetItemInfo(item.InfoID, out ItemInfo info) 
            && (info.Type == 2 || info.Type == 7))
        {
            container["Quality"].Active = true;
            ItemModel.Instance.SetItemIcon(info, item, container["Quality"].Image);
        }
        else
        {
            container["Quality"].Active = false;
        }

        //集邮标记
        container["Mark"].Active = item.CheckCollectable() && item.CheckCollected();

        //校园库存
        int amount = ItemModel.Instance.Inventory[InventoryType.Vault].GetItemAmount(item.InfoID);
        // The vault amount is looked up by InfoID in both modes, so it counts that kind of item in
        // the vault regardless of which inventory is trading.
        Singleton<LocalizationManager>.Instance.FormatNumberWithChineseUnit(container["SchoolAmount"].TextMeshProUGUI,
                                                                            amount);

        //物品价格及值
        int itemPrice = ShopModel.Instance.CalcBuyPrice(ShopInfo, item, ContactFactor);
        container["Price"].TextMeshProUGUI.SetText("{0}", itemPrice);

        int uiItemId = trans.GetInstanceID();
        if (!UIItemIDMap.ContainsKey(uiItemId))
        {
            container.SetButtonOnClick(delegate
            {
                if (UIItemIDMap.TryGetValue(uiItemId, out int itemId))
                {
                    SelectedItem = ItemModel.Instance.GetItemDataByID(itemId);
                    // Shop rows set Shop, so ExchangeItem buys into TargetExchangeIDList and
                    // raises Pay; this side has no lock or purchase-permission check.
                    CurrentOperationType = OperationType.Shop;
                    if (!Input.GetKey(KeyCode.LeftAlt))
                    {
                        if (SelectedItem.Amount == 1)
                        {
                            ExchangeItem(1);
                        }
                        else
                        {
                            PanelEditAmount.UIArgs uiArgs = PanelEditAmount.GetArgs();
                            uiArgs.CurValue = 1;
                            uiArgs.MinValue = 1;
                            uiArgs.MaxValue = SelectedItem.Amount;
                            uiArgs.Title = Singleton<LocalizationManager>.Instance.GetText("1808");
                            uiArgs.AmountLabel = SelectedItem.GetName();
                            uiArgs.Callback = ExchangeItemAction;

                            UIManager.Instance.OpenUniqueInLayer(PanelEnum.EditAmount, RuntimeLayer);
                        }
                    }
                    else
                    {
                        ExchangeItem(SelectedItem.Amount);
                    }
                }
            });
            container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail,
                delegate
                {
                    if (UIItemIDMap.TryGetValue(uiItemId, out int itemId))
                    {
                        ItemData data = ItemModel.Instance.GetItemDataByID(itemId);
                        ItemDetailUIArgs args = ItemDetailUIArgs.Get();
                        args.Item = data;
                        args.EnableAltKey = true;
                        args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1809"));
                        args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1810"));
                        PanelBase baseToolTip = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                        return baseToolTip;
                    }

                    return null;
                });
        }

        UIItemIDMap[uiItemId] = item.ID;
        container.ToolTip.Refresh();
    }
    #endregion
    
    #region 一键消费/卖货

    /// <summary>
    /// 全部买入商店道具
    /// </summary>
    private void OnAllBuyBtn()
    {
        // Moves every goods row currently visible after type, filter and sort, whole stacks each.
        // The sum is kept locally and added to Pay once; stacks of 3 at 10 and 1 at 40 add 70.
        int price = 0;
        foreach (int shopItemId in FilterGoodsList)
        {
            ItemData shopItemData = ItemModel.Instance.GetItemDataByID(shopItemId);
            price += ShopModel.Instance.CalcBuyPrice(ShopInfo, shopItemData, ContactFactor) * shopItemData.Amount;
            ItemModel.Instance.MoveItem(shopItemData,
                                  shopItemData.Amount,
                                  ShopData.GoodsList,
                                  TargetExchangeIDList,
                                  true);
        }

        Pay += price; //物品价格增加
        UpdateExchangeMoneyText();
        // Both lists are rebuilt with reset true after the bulk move.
        UpdateGoodsList(true);
        UpdateTargetExchangeList(true);
    }

    /// <summary>
    /// 全部卖出背包道具
    /// </summary>
    private void OnAllSellBtn()
    {
        // Same permission gate as a single sell click, but the notice goes through RecordModel
        // directly.
        if (!ShopInfo.PurchasePlayerItem)
        {
            string tips = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoPurchaseText);
            RecordModel.Instance.AddFloatText(tips);
            return;
        }

        // Walks only the visible backpack rows and skips locked items; each remaining stack moves
        // whole and adds its price times Amount to Income.
        foreach (int backpackItemId in FilterBackpackList)
        {
            if (ItemModel.Instance.IsItemLocked(backpackItemId))
            {
                continue;
            }

            ItemData backpackItemData = ItemModel.Instance.GetItemDataByID(backpackItemId);
            ItemModel.Instance.TryGetItemInfo(backpackItemData.InfoID, out ItemInfo itemInfo);
            int price = ShopModel.Instance.CalcSellPrice(ShopInfo, backpackItemData, itemInfo.SubType, ContactFactor);
            Income += price * backpackItemData.Amount; //物品价格增加

                InventoryList list =ItemModel.Instance.Inventory[m_PlayerInventoryType].GetInventoryList(itemInfo.Type);
                ItemModel.Instance.Inventory.MoveInventoryItemTo(backpackItemData,
                                                        backpackItemData.Amount,
                                                        m_PlayerInventoryType,
                                                        SelfExchangeIDList,
                                                        true);
        }

        UpdateExchangeMoneyText();
        UpdateBackpackList(true);
        UpdateSelfExchangeList(true);
    }
    #endregion
    
    #region 交易栏对方道具列表处理

    /// <summary>
    /// 交易栏内道具更新
    /// </summary>
    private void UpdateTargetExchangeList(bool reset)
    {
        TargetExchangeList.SetDynamicTotalCount(TargetExchangeIDList.Count, reset);
        UpdateCancelButtonText();
    }

    /// <summary>
    /// 道具栏具体道具
    /// </summary>
    /// <param name="trans"></param>
    /// <param name="index"></param>
    private void InitTargetExchangeItem(Transform trans, int index)
    {
        // index is a position in TargetExchangeIDList.
        ItemData item = ItemModel.Instance.GetItemDataByID(TargetExchangeIDList[index]);

        TransformContainer container = mContainer[trans];
        container["Name"].TextMeshProUGUI.text = item.GetName();
        item.SetAmountText(container["Amount"].TextMeshProUGUI);

        if (ItemModel.Instance.TryGetItemInfo(item.InfoID, out ItemInfo info) 
            && (info.Type == 2 || info.Type == 7))
        {
            container["Quality"].Active = true;
            ItemModel.Instance.SetItemIcon(info, item, container["Quality"].Image);
        }
        else
        {
            container["Quality"].Active = false;
        }

        int uiItemId = trans.GetInstanceID();
        if (!UIItemIDMap.ContainsKey(uiItemId))
        {
            container.SetButtonOnClick(delegate
            {
                if (UIItemIDMap.TryGetValue(uiItemId, out int itemId))
                {
                    SelectedItem = ItemModel.Instance.GetItemDataByID(itemId);
                    // Sets ForPurchasing, so the chosen amount goes back to ShopData.GoodsList and
                    // Pay drops to match.
                    CurrentOperationType = OperationType.ForPurchasing;
                    if (!Input.GetKey(KeyCode.LeftAlt))
                    {
                        if (SelectedItem.Amount == 1)
                        {
                            ExchangeItem(1);
                        }
                        else
                        {
                            PanelEditAmount.UIArgs uiArgs = PanelEditAmount.GetArgs();
                            uiArgs.CurValue = 1;
                            uiArgs.MinValue = 1;
                            uiArgs.MaxValue = SelectedItem.Amount;
                            uiArgs.Title = Singleton<LocalizationManager>.Instance.GetText("1805");
                            uiArgs.AmountLabel = SelectedItem.GetName();
                            uiArgs.Callback = ExchangeItemAction;

                            UIManager.Instance.OpenUniqueInLayer(PanelEnum.EditAmount, RuntimeLayer);
                        }
                    }
                    else
                    {
                        ExchangeItem(SelectedItem.Amount);
                    }
                }
            });
            container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail,
                delegate
                {
                    if (UIItemIDMap.TryGetValue(uiItemId, out int itemId))
                    {
                        ItemData data = ItemModel.Instance.GetItemDataByID(itemId);
                        ItemDetailUIArgs args = ItemDetailUIArgs.Get();
                        args.Item = data;
                        args.EnableAltKey = true;
                        args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1806"));
                        args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1807"));
                        PanelBase baseToolTip = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                        return baseToolTip;
                    }

                    return null;
                });
        }

        UIItemIDMap[uiItemId] = item.ID;
        container.ToolTip.Refresh();
    }
    #endregion
    
    #region 财务结算处理
    /// <summary>
    /// 个人财务文本
    /// </summary>
    private void UpdateSelfMoneyText()
    {
        // Shows the player's money through GetMoneyText; written on Show and after each confirmed
        // trade.
        mSelfMoneyText.text = ItemModel.Instance.GetMoneyText(ItemModel.Instance.GetMoney());
    }

    /// <summary>
    /// 商家个人财务
    /// </summary>
    private void UpdateTargetMoneyText()
    {
        mTargetMoneyText.text = ItemModel.Instance.GetMoneyText(ShopData.CurrentMoney); //商家财务     
    }

    /// <summary>
    /// 背包负载文本
    /// </summary>
    private void UpdateLoadText()
    {
        mLoadText.text = ItemModel.Instance.CurrentBackpackLoad.ToString();
    }

    /// <summary>
    /// 双方交易财务文本
    /// </summary>
    private void UpdateExchangeMoneyText()
    {
        // The net of staged sales minus staged purchases picks the line. A positive net shows what
        // the player gains, a negative net shows its negation as spending, and zero clears the
        // text; Income 300 and Pay 500 give -200, shown as spending 200.
        long tradeMoney = Income - Pay;
        if (tradeMoney > 0)
        {
            ExchangeMoneyText.text = Singleton<LocalizationManager>.Instance.Format("<color=#C09966>你将获得</color> {0}", ItemModel.Instance.GetMoneyText(tradeMoney));
        }
        else if (tradeMoney < 0)
        {
            ExchangeMoneyText.text = Singleton<LocalizationManager>.Instance.Format("<color=#C09966>你将支出</color> {0}", ItemModel.Instance.GetMoneyText(-tradeMoney));
        }
        else
        {
            ExchangeMoneyText.text = string.Empty;
        }
    }
    #endregion

    #region 交易事件

    /// <summary>
    /// 点击确认交易按钮
    /// </summary>
    private void OnConfirmTradeBtn()
    {
        // Nothing happens when both staging columns are empty.
        if (SelfExchangeIDList.Count == 0 && TargetExchangeIDList.Count == 0)
        {
        }
        else
        {
            // Load is checked only for backpack trades, and only when something is being received.
            if (m_PlayerInventoryType == InventoryType.Backpack)
            {
                long selfTotalWeight = 0; //校内仓库不影响重量
                long targetTotalWeight = 0;

                foreach (int itemId in SelfExchangeIDList)
                {
                    ItemData itemData = ItemModel.Instance.GetItemDataByID(itemId);
                    selfTotalWeight += itemData.GetProperty(ItemProperty.Weight) * itemData.Amount;
                }

                foreach (int itemId in TargetExchangeIDList)
                {
                    ItemData itemData = ItemModel.Instance.GetItemDataByID(itemId);
                    targetTotalWeight +=
                            itemData.GetProperty(ItemProperty.Weight) * itemData.Amount; //移动过的道具背包负重依旧未变，需目标道具总重量
                }

                if (targetTotalWeight > 0)
                {
                    // The staged sales' weight is subtracted from the current load; load 80,
                    // receiving 30 and giving 15 gives 95, which passes against a maximum of 100.
                    if (ItemModel.Instance.CurrentBackpackLoad + targetTotalWeight - selfTotalWeight >
                        ItemModel.Instance.MaxBackpackLoad)
                    {
                        string tips = Singleton<LocalizationManager>.Instance.GetText(ConstText.FailedBuyingForOverload);
                        RecordModel.Instance.AddFloatText(tips);
                        return;
                    }
                }
            }

            // Only the net difference changes hands, capped at 100000000 before the int cast. When
            // the player comes out ahead, the shop must hold at least that amount; when the player
            // owes, the player must hold it, and the shop's money is clamped to 0..100000000 after
            // adding it. Any failed check returns before items move.
            if (Income > Pay)
            {
                int amount = (int)Math.Min(100000000L, Income - Pay);
                if (ShopData.CurrentMoney < amount)
                {
                    string tips = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoMoneyToSell);
                    RecordModel.Instance.AddFloatText(tips);
                    return;
                }

                ItemModel.Instance.AddMoney(amount, MsgShowType.FloatText);
                ShopData.CurrentMoney -= amount;
            }
            else if (Income < Pay)
            {
                int amount = (int)Math.Min(100000000L, Pay - Income);
                if (ItemModel.Instance.GetMoney() < amount)
                {
                    string tips = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoMoneyToPurchase);
                    RecordModel.Instance.AddFloatText(tips);
                    return;
                }

                ItemModel.Instance.AddMoney(-amount, MsgShowType.FloatText);
                ShopData.CurrentMoney = Mathf.Clamp(ShopData.CurrentMoney + amount,0,100000000);
            }

            // Items change hands only after money is settled; afterwards the totals reset and the
            // money and load texts are redrawn.
            CloseDeal();
            UpdateLoadText();
            Income = 0;
            Pay = 0;
            UpdateSelfMoneyText();
            UpdateTargetMoneyText();
            UpdateExchangeMoneyText();
        }
    }

    #region 关闭交易
    /// <summary>
    /// 达成交易，刷新各种数据值
    /// </summary>
    private void CloseDeal()
    {
        //把我方商品转移给店铺，店铺商品转移给我

        //Step 1 玩家提供的物品转移给店铺
        for (var i = SelfExchangeIDList.Count - 1; i >= 0; i--)
        {
            // Walking from the end keeps the loop valid if MoveItem removes the entry from
            // SelfExchangeIDList; each staged stack moves whole into the shop's GoodsList.
            ItemData item = ItemModel.Instance.GetItemDataByID(SelfExchangeIDList[i]);
            ItemModel.Instance.MoveItem(item,
                                  item.Amount,
                                  SelfExchangeIDList,
                                  ShopData.GoodsList,
                                  false);
        }

        //Step 2 商店提供的物品转移给玩家
        ItemModel.Instance.Inventory.MoveItemsToInventory(TargetExchangeIDList, m_PlayerInventoryType);
        // The shop-side column is emptied explicitly once its items are in the player inventory
        // chosen in Show.
        TargetExchangeIDList.Clear();

        // All four lists are rebuilt with reset true so the rows reflect the new owners.
        UpdateSelfExchangeList(true);
        UpdateTargetExchangeList(true);
        UpdateGoodsList(true);
        UpdateBackpackList(true);
    }

    /// <summary>
    /// 取消交易
    /// </summary>
    private void CancelTrade()
    {
        //我交易的物品归还
        ItemModel.Instance.Inventory.MoveItemsToInventory(SelfExchangeIDList, m_PlayerInventoryType);
        // Reverses the staging without settling: staged sales go back to the player's inventory
        // and staged purchases to the shop, no money moves, and both totals return to zero.
        SelfExchangeIDList.Clear();

        //对方交易的物品归还
        for (var i = TargetExchangeIDList.Count - 1; i >= 0; i--)
        {
            // Same backward walk as in CloseDeal, moving each staged purchase back to
            // ShopData.GoodsList.
            ItemData item = ItemModel.Instance.GetItemDataByID(TargetExchangeIDList[i]);
            ItemModel.Instance.MoveItem(item,
                                  item.Amount,
                                  TargetExchangeIDList,
                                  ShopData.GoodsList,
                                  false);
        }

        UpdateSelfExchangeList(true);
        UpdateTargetExchangeList(true);
        UpdateGoodsList(true);
        UpdateBackpackList(true);

        Income = 0;
        Pay = 0;
        UpdateExchangeMoneyText();
    }

    #endregion
    
    /// <summary>
    /// The cancel button reads as quit when both staging columns are empty and as reset otherwise,
    /// matching what OnCancel does in each case.
    /// </summary>
    private void UpdateCancelButtonText()
    {
        if (SelfExchangeIDList.Count == 0 && TargetExchangeIDList.Count == 0)
        {
            mContainer["root/bg/ItemRoot/ExchangeRoot/buttons/CancelTradeBtn/Text"].TextMeshProUGUI.text = "退出交易";
        }
        else
        {
            mContainer["root/bg/ItemRoot/ExchangeRoot/buttons/CancelTradeBtn/Text"].TextMeshProUGUI.text = "重置交易";
        }
    }

    private void OnInventorySortOptionsChanged(List<ItemSortOption> newOptions)
    {
        // The new options are stored under this side's key, then the list is rebuilt with reset
        // false.
        ItemModel.Instance.Inventory.UpdateSortOptions(m_InventorySorterKey,newOptions);
        UpdateBackpackList(false);
    }
    
    private void OnShopSortOptionsChanged(List<ItemSortOption> newOptions)
    {
        ItemModel.Instance.Inventory.UpdateSortOptions(m_ShopSorterKey,newOptions);
        UpdateGoodsList(false);
    }
    #endregion

    /// <summary>
    /// With empty columns this closes the panel, first asking for confirmation when QuitConfirm is
    /// set. Otherwise it only resets the trade and the panel stays open.
    /// </summary>
    public override void OnCancel()
    {
        if (SelfExchangeIDList.Count == 0 && TargetExchangeIDList.Count == 0)
        {
            if (QuitConfirm)
            {
                Action<bool> action = delegate(bool confirm)
                {
                    if (confirm)
                    {
                        // CancelTrade still runs before closing, so the lists and totals are reset
                        // even though nothing is staged.
                        CancelTrade();
                        UIManager.Instance.Close(this);
                    }
                };
                UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData
                {
                    Buttons = PromptButton.Yes | PromptButton.No,
                    Content = "是否退出交易？",
                    Callback = action
                });
            }
            else
            {
                CancelTrade();
                UIManager.Instance.Close(this);
            }
        }
        else
        {
            CancelTrade();
        }
    }
}
