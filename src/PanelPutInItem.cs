/*
 * Moves items in both directions between the player's backpack and the backpack of MapModel's
 * interacting entity. Init builds matching type-filter toggles for both sides and wires the
 * buttons and the two virtualised item lists. Show takes pooled ID lists, switches on each side's
 * first ("All") toggle by invoking its handler, which fills the lists, and subscribes to update
 * events. Hide empties the lists, returns the pools, resets the toggles and unsubscribes, so Show
 * and Hide must be called in pairs. Item rows are reused views: UIItemIDMap records which item
 * each row currently shows, so handlers attached once per row act on the current item.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System;

public class PanelPutInItem : PanelBase
{
    public ItemList EntityBackpackItemList;
    public ItemList BackpackItemList;
    public ItemList BackpackTypeList;
    public ItemList EntityBackpackTypeList;
    public TextMeshProUGUI EntityName;
    public TextMeshProUGUI MoneyText;

    /// <summary>
    /// -1 means "all types" and corresponds to the first toggle on each side.
    /// </summary>
    private int SelectedBackpackType = 0;
    private int SelectedEntityBackpackType = 0;
    private List<int> EntityBackpackList;
    private List<int> BackpackList;
    /// <summary>
    /// Maps a row transform's instance ID to the item data ID it currently displays. It is taken
    /// from the pool in Init and recycled in UnInit, so it lives for the panel's whole lifetime.
    /// </summary>
    private Dictionary<int, int> UIItemIDMap;
    private ItemData SelectedItem;
    /// <summary>
    /// Sets the direction of the pending move: true puts a player item into the entity, false picks
    /// an item from the entity. A row click sets it before MoveItem or the amount dialog's callback
    /// runs.
    /// </summary>
    private bool isPuttingItem;
    /// <summary>
    /// Assigned once in Init, so every amount dialog receives the same delegate instance.
    /// </summary>
    private System.Action<int> MoveItemAction;

    public override void Init(params object[] args)
    {
        UIItemIDMap = DictionaryPool<int, int>.Get();
        BackpackTypeList.Init();
        EntityBackpackTypeList.Init();
        EntityBackpackItemList.Init(InitEntityBackpackItem);
        BackpackItemList.Init(InitBackpackItem);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["PutMoneyBtn"].SetButtonOnClick(OnPutMoneyBtn);
        mContainer["PickAllBtn"].SetButtonOnClick(() => { OnPickAllBtn(false); });
        mContainer["PutInAllBtn"].SetButtonOnClick(OnPutInAllBtn);
        MoveItemAction = MoveItem;
        InitToggles();
    }

    public override void Show(params object[] args)
    {
        BackpackList = ListPool<int>.Get();
        EntityBackpackList = ListPool<int>.Get();
        EntityName.text = MapModel.Instance.InteractingEntity.GetName();
        UpdateResource(1);
        // Setting the toggle silently and then invoking the handler makes the list build run even
        // when the toggle was already on. It must come after the pooled lists are taken, because
        // the handler clears and fills them.
        mContainer[BackpackTypeList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        mContainer[BackpackTypeList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        mContainer[EntityBackpackTypeList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        mContainer[EntityBackpackTypeList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        // Both listeners are removed in Hide; a missing Hide would leave them subscribed.
        EventDispatcher.AddListener(Events.EventType.PutInItem_UpdateList, UpdateItemList);
        EventDispatcher.AddListener<int>("Main.UpdateResource", UpdateResource);
        GuideModel.Instance.TryGuide(22);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // Shrinks both views to zero rows before their backing ID lists are returned to the pool.
        BackpackItemList.SetDynamicTotalCount(0, true);
        EntityBackpackItemList.SetDynamicTotalCount(0, true);
        ListPool<int>.Recycle(BackpackList);
        ListPool<int>.Recycle(EntityBackpackList);
        ResetPropToggles();
        EventDispatcher.RemoveListener(Events.EventType.PutInItem_UpdateList, UpdateItemList);
        EventDispatcher.RemoveListener<int>("Main.UpdateResource", UpdateResource);
    }

    public override void UnInit()
    {
        DictionaryPool<int, int>.Recycle(UIItemIDMap);
        MoveItemAction = null;
    }

    private void UpdateEntityBackpackList(bool reset)
    {
        EntityBackpackList.Clear();
        var bagItems = MapModel.Instance.InteractingEntity.GetBackpackList(true);
        if (bagItems != null)
        {
            // Walks backwards so that RemoveAt on entries with no item data or info does not shift
            // unvisited indices. The collected IDs are then reversed to restore bag order. Note
            // that the list returned by GetBackpackList(true) is pruned in place.
            for (int i = bagItems.Count - 1; i >= 0; --i)
            {
                var itemData = ItemModel.Instance.GetItemDataByID(bagItems[i]);
                if (ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo))
                {
                    if (SelectedEntityBackpackType == -1 || itemInfo.Type == SelectedEntityBackpackType)
                    {
                        EntityBackpackList.Add(itemData.ID);
                    }
                }
                else
                {
                    bagItems.RemoveAt(i);
                }
            }
            EntityBackpackList.Reverse();
        }
        // The reset flag is passed through: toggle changes pass true, and refreshes after a move
        // pass false.
        EntityBackpackItemList.SetDynamicTotalCount(EntityBackpackList.Count, reset);
    }

    private void InitToggles()
    {
        // Starting at -1 creates an extra leading "All" toggle, so toggle index 0 is "All" and the
        // type toggles follow SortedItemTypeList order. Both sides always get identical toggle
        // sets.
        for (int i = -1; i < ItemModel.Instance.mGameData.SortedItemTypeList.Count; ++i)
        {
            // typeID is a per-iteration local, so each toggle's closure keeps its own type.
            int typeID = i >= 0 ? ItemModel.Instance.mGameData.SortedItemTypeList[i] : -1;
            TransformContainer backpackTypeContainer = mContainer[BackpackTypeList.InstantiateItem()];
            TransformContainer enityBackpackTypeContainer = mContainer[EntityBackpackTypeList.InstantiateItem()];
            if (i == -1)
            {
                backpackTypeContainer["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText);
                enityBackpackTypeContainer["Name"].TextMeshProUGUI.text = backpackTypeContainer["Name"].TextMeshProUGUI.text;
            }
            else
            {
                ItemTypeInfo itemTypeInfo = ItemModel.Instance.mGameData.ItemTypeInfoList[typeID];
                backpackTypeContainer["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(itemTypeInfo.NameID);
                enityBackpackTypeContainer["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(itemTypeInfo.NameID);
            }
            // The off event is ignored; only the toggle being switched on changes the filter and
            // rebuilds its side's list.
            backpackTypeContainer.SetToggleOnValueChanged((bool isOn) =>
            {
                if (isOn)
                {
                    SelectedBackpackType = typeID;
                    UpdateBackpackList(true);
                }
            });
            enityBackpackTypeContainer.SetToggleOnValueChanged((bool isOn) =>
            {
                if (isOn)
                {
                    SelectedEntityBackpackType = typeID;
                    UpdateEntityBackpackList(true);
                }
            });
        }
    }

    /// <summary>
    /// Silently selects "All" and sets both filters to -1 without rebuilding the lists, because
    /// Hide has already emptied them; the next Show triggers the rebuild.
    /// </summary>
    private void ResetPropToggles()
    {
        if (BackpackTypeList.Count > 0)
        {
            mContainer[BackpackTypeList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
            SelectedBackpackType = -1;
        }
        if (EntityBackpackTypeList.Count > 0)
        {
            mContainer[EntityBackpackTypeList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
            SelectedEntityBackpackType = -1;
        }
    }

    private void UpdateBackpackList(bool reset)
    {
        BackpackList.Clear();
        ItemModel.Instance.Inventory[InventoryType.Backpack].CopyValidItemsByTypeTo(SelectedBackpackType, BackpackList);
        BackpackItemList.SetDynamicTotalCount(BackpackList.Count, reset);
    }

    private void InitEntityBackpackItem(Transform trans, int index)
    {
        // Row bind callbacks do nothing while the panel is closed.
        if (!isOpen)
            return;
        TransformContainer container = mContainer[trans];
        ItemData itemData = ItemModel.Instance.GetItemDataByID(EntityBackpackList[index]);
        container["Name"].TextMeshProUGUI.text = itemData.GetName();
        itemData.SetAmountText(container["Amount"].TextMeshProUGUI);
        // The quality icon is shown only for item types 2 and 7; other rows hide it.
        if (ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo) && (itemInfo.Type == 2 || itemInfo.Type == 7))
        {
            container["Quality"].Active = true;
            ItemModel.Instance.SetItemIcon(itemInfo, itemData, container["Quality"].Image);
        }
        else
        {
            container["Quality"].Active = false;
        }
        // Click and tooltip handlers are attached only the first time a row transform is seen.
        // When the row is reused later, only its map entry below is updated.
        int instanceID = container.transform.GetInstanceID();
        if (!UIItemIDMap.ContainsKey(instanceID))
        {
            container["button"].SetButtonOnClick(() =>
            {
                if (UIItemIDMap.TryGetValue(instanceID, out var dataID))
                {
                    SelectedItem = ItemModel.Instance.GetItemDataByID(dataID);
                    isPuttingItem = false;
                    // Without Left Alt held, a single item moves directly and a stack opens an
                    // amount dialog ranging from 1 to Amount, with MoveItem as the callback. With
                    // Left Alt held, the whole stack moves at once.
                    if (!Input.GetKey(KeyCode.LeftAlt))
                    {
                        if (SelectedItem.Amount == 1)
                        {
                            MoveItem(1);
                        }
                        else
                        {
                            PanelEditAmount.UIArgs args = PanelEditAmount.GetArgs();
                            args.CurValue = 1;
                            args.MinValue = 1;
                            args.MaxValue = SelectedItem.Amount;
                            args.Title = Singleton<LocalizationManager>.Instance.GetText("1793");
                            args.AmountLabel = SelectedItem.GetName();
                            args.Callback = MoveItemAction;
                            UIManager.Instance.OpenUnique(PanelEnum.EditAmount);
                        }
                    }
                    else
                    {
                        MoveItem(SelectedItem.Amount);
                    }
                }
            });
            // The tooltip looks up the row's current item when it opens, and returns no panel if
            // the row has no mapping.
            container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, () =>
            {
                if (UIItemIDMap.TryGetValue(instanceID, out var dataID))
                {
                    var args = ItemDetailUIArgs.Get();
                    args.Item = ItemModel.Instance.GetItemDataByID(dataID);
                    args.EnableAltKey = true;
                    args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1795"));
                    args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1796"));
                    PanelBase panel = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                    return panel;
                }
                return null;
            });
        }
        // Rewritten on every bind, so a reused row always points at the item it now displays.
        UIItemIDMap[instanceID] = itemData.ID;
        container.ToolTip.Refresh();
    }

    private void InitBackpackItem(Transform trans, int index)
    {
        if (!isOpen)
            return;
        TransformContainer container = mContainer[trans];
        ItemData itemData = ItemModel.Instance.GetItemDataByID(BackpackList[index]);
        container["Name"].TextMeshProUGUI.text = itemData.GetName();
        itemData.SetAmountText(container["Amount"].TextMeshProUGUI);
        if (ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo) && (itemInfo.Type == 2 || itemInfo.Type == 7))
        {
            container["Quality"].Active = true;
            ItemModel.Instance.SetItemIcon(itemInfo, itemData, container["Quality"].Image);
        }
        else
        {
            container["Quality"].Active = false;
        }
        int instanceID = container.transform.GetInstanceID();
        if (!UIItemIDMap.ContainsKey(instanceID))
        {
            container["button"].SetButtonOnClick(() =>
            {
                if (UIItemIDMap.TryGetValue(instanceID, out var dataID))
                {
                    SelectedItem = ItemModel.Instance.GetItemDataByID(dataID);
                    // The player-side rows set the put direction, so MoveItem sends the selection
                    // into the entity.
                    isPuttingItem = true;
                    if (!Input.GetKey(KeyCode.LeftAlt))
                    {
                        if (SelectedItem.Amount == 1)
                        {
                            MoveItem(1);
                        }
                        else
                        {
                            PanelEditAmount.UIArgs args = PanelEditAmount.GetArgs();
                            args.CurValue = 1;
                            args.MinValue = 1;
                            args.MaxValue = SelectedItem.Amount;
                            args.Title = Singleton<LocalizationManager>.Instance.GetText("1787");
                            args.AmountLabel = SelectedItem.GetName();
                            args.Callback = MoveItemAction;
                            UIManager.Instance.OpenUnique(PanelEnum.EditAmount);
                        }
                    }
                    else
                    {
                        MoveItem(SelectedItem.Amount);
                    }
                }
            });
            container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, () =>
            {
                if (UIItemIDMap.TryGetValue(instanceID, out var dataID))
                {
                    var args = ItemDetailUIArgs.Get();
                    args.Item = ItemModel.Instance.GetItemDataByID(dataID);
                    args.EnableAltKey = true;
                    args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1794"));
                    args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1792"));
                    PanelBase panel = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                    return panel;
                }
                return null;
            });
        }
        UIItemIDMap[instanceID] = itemData.ID;
        container.ToolTip.Refresh();
    }

    /// <summary>
    /// Putting is delegated to MapInteractionModel. Picking is capped by remaining load divided by
    /// item weight using integer division: with max load 100, current load 70 and weight 8, 30 / 8
    /// = 3, so a request for 5 moves 3. Zero-weight items are not capped. If nothing fits, a
    /// floating overload message names the item instead.
    /// </summary>
    private void MoveItem(int amount)
    {
        if (isPuttingItem)
        {
            // 显示消息含物品信息，不需要再显示一次
            MapInteractionModel.Instance.OnPutInItem(SelectedItem.ID, amount, false);
        }
        else
        {
            // itemInfo is only read by the overload message branch below.
            ItemModel.Instance.TryGetItemInfo(SelectedItem.InfoID, out var itemInfo);
            int itemWeight = SelectedItem.GetProperty(ItemProperty.Weight);
            int actualAmount;
            if (itemWeight > 0)
            {
                actualAmount = Mathf.Min((ItemModel.Instance.MaxBackpackLoad - ItemModel.Instance.CurrentBackpackLoad) / itemWeight, amount);
            }
            else
            {
                actualAmount = amount;
            }
            if (actualAmount > 0)
            {
                // The entity list fetched with false is passed as the source for the move into the
                // player's backpack.
                var entityBackpackList = MapModel.Instance.InteractingEntity.GetBackpackList(false);
                ItemModel.Instance.Inventory.MoveItemToInventory(SelectedItem, actualAmount, entityBackpackList, InventoryType.Backpack);
                UpdateItemList();
            }
            else
            {
                string str = Singleton<LocalizationManager>.Instance.GetText(ConstText.FailedPickingForOverload);
                str = str.ReplaceParam("ITEM", itemInfo.GetText("Name"));
                EventDispatcher.Broadcast<string>("Record.AddFloatText", str);
            }
        }
    }

    private void OnPutMoneyBtn()
    {
        // Money goes through the same OnPutInItem call, using ID -1 and a true flag, with the
        // amount chosen in the dialog.
        System.Action<int> callback = (int amount) =>
        {
            MapInteractionModel.Instance.OnPutInItem(-1, amount, true);
        };
        int curMoneyAmount = ItemModel.Instance.GetMoney();
        // With no money, only a floating text is shown. Otherwise the input dialog ranges from 1
        // to the current amount.
        if (curMoneyAmount == 0)
        {
            EventDispatcher.Broadcast<string>("Record.AddFloatText", Singleton<LocalizationManager>.Instance.GetText("1786"));
        }
        else
        {
            PanelInputAmount.UIArgs args = PanelInputAmount.GetArgs();
            args.CurValue = 1;
            args.MinValue = 1;
            args.MaxValue = curMoneyAmount;
            args.Title = Singleton<LocalizationManager>.Instance.GetText("1785");
            args.Callback = callback;
            UIManager.Instance.OpenUnique(PanelEnum.InputAmount);
        }
    }

    /// <summary>
    /// Only the items in the current filtered entity list are picked, last row first. Entries with
    /// missing data or info are skipped. The first item that cannot fit even one unit records an
    /// overload message and stops the loop, leaving the remaining items in place. The lists are
    /// refreshed only if something moved.
    /// </summary>
    private void OnPickAllBtn(bool showMsg)
    {
        bool anyPicked = false;
        for (int i = EntityBackpackList.Count - 1; i >= 0; --i)
        {
            ItemData itemData = ItemModel.Instance.GetItemDataByID(EntityBackpackList[i]);
            if (itemData != null && ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo))
            {
                int itemWeight = itemData.GetProperty(ItemProperty.Weight);
                int actualAmount;
                if (itemWeight > 0)
                {
                    actualAmount = Mathf.Min((ItemModel.Instance.MaxBackpackLoad - ItemModel.Instance.CurrentBackpackLoad) / itemWeight, itemData.Amount);
                }
                else
                {
                    actualAmount = itemData.Amount;
                }
                if (actualAmount > 0)
                {
                    // The ID is removed from the entity bag only when the whole stack is taken;
                    // after a partial pick, the ID stays in the bag.
                    if (actualAmount == itemData.Amount)
                    {
                        MapModel.Instance.InteractingEntity.GetBackpackList(true)?.Remove(itemData.ID);
                    }
                    // The button passes false, so no messages appear; OnConfirm passes true to
                    // show them.
                    ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack, itemData, actualAmount, showMsg ? MsgShowType.Normal : MsgShowType.NoMsg);
                    anyPicked = true;
                }
                else
                {
                    string str = Singleton<LocalizationManager>.Instance.GetText(ConstText.FailedPickingForOverload);
                    str = str.ReplaceParam("ITEM", itemInfo.GetText("Name"));
                    RecordModel.Instance.AddRecord(CustomColor.Normal, str);
                    break;
                }
            }
        }
        if (anyPicked)
        {
            UpdateItemList();
        }
    }

    private void OnPutInAllBtn()
    {
        // Uses the currently filtered player list, so "put in all" respects the selected type
        // toggle.
        MapInteractionModel.Instance.OnPutItems(BackpackList);
    }

    private void UpdateResource(int resourceType)
    {
        // Only resource type 1 updates MoneyText; other resource events are ignored.
        if (resourceType == 1)
        {
            MoneyText.text = Singleton<LocalizationManager>.Instance.Format("{0:N0}", ItemModel.Instance.GetMoney());
        }
    }

    private void UpdateItemList()
    {
        // Passes false for reset, unlike the toggle handlers, which pass true.
        UpdateBackpackList(false);
        UpdateEntityBackpackList(false);
    }

    /// <summary>
    /// Confirm picks up everything that fits, with messages, and then closes the panel.
    /// </summary>
    public override void OnConfirm()
    {
        OnPickAllBtn(true);
        UIManager.Instance.Close(this);
    }
}
