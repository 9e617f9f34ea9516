/*
 * Runs the panel that moves items between the vault and the backpack before travel, showing each
 * side as a type-filtered, sorted, scrolling list. Init wires buttons, type toggles, filters and
 * sorters once, and Show, which needs the maximum load as its first argument, takes pooled lists
 * and filters and subscribes to inventory events. Each list refresh copies items of the selected
 * type, sorts them, filters them into a showing list, and sets the row count; the item lists then
 * call InitVaultItem or InitBackpackItem per visible row. Clicking a row sets SelectedItem and
 * MoveToBackpack, which MoveItem reads, either at once or later from the amount panel. Hide
 * returns everything Show took and broadcasts a backpack update.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using ExcelDataReader.Log;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelBackpackPrepare : PanelBase
{
    public ItemList BackpackItemList;
    public ItemList VaultItemList;
    public ItemList VaultTypeList;
    public ItemList BackpackTypeList;
    public ItemFilterUI VaultFilterUI; //仓库道具过滤器UI
    public ItemFilterUI BackpackFilterUI; //背包道具过滤器UI
    public ItemSorterUI VaultSorterUI; //仓库道具排序UI
    public ItemSorterUI BackpackSorterUI; //背包道具排序UI

    ItemFilter VaultFilter;
    ItemFilter BackpackFilter;
    List<int> BackpackList;
    List<int> VaultList;
    List<int> ShowingBackpackList;
    List<int> ShowingVaultList;
    int SelectedVaultType;
    int SelectedBackpackType;
    /// <summary>
    /// Maps a row transform's instance ID to the item it shows now, so that handlers added on a
    /// row's first bind still find the right item after the row is reused for another index.
    /// </summary>
    Dictionary<int, int> UIItemIDMap;
    /// <summary>
    /// SelectedItem and MoveToBackpack are set by a row click and read by MoveItem; they must stay
    /// unchanged until the amount panel calls back.
    /// </summary>
    private ItemData SelectedItem;
    private bool MoveToBackpack;
    /// <summary>
    /// One delegate kept for the amount panel's callback, so every amount prompt uses the same
    /// instance.
    /// </summary>
    System.Action<int> MoveItemAction;
    private int m_MaxLoad;
    private const string m_VaultSorterKey = "vault_prepare";
    private const string m_BackpackSorterKey = "backpack_prepare";

    public override void Init(params object[] args)
    {
        // Taken once here and recycled only in UnInit, so the row map outlives Show and Hide
        // cycles.
        UIItemIDMap = DictionaryPool<int, int>.Get();
        BackpackItemList.Init(InitBackpackItem);
        VaultItemList.Init(InitVaultItem);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["root/BackpackRoot/Image/RemoveAllItemBtn"].SetButtonOnClick(OnRemoveAllItemBtn);
        mContainer["PickAllBtn"].SetButtonOnClick(OnPickAllBtn);

        InitToggles();

        MoveItemAction = MoveItem;
        VaultFilterUI.Init(() => { UpdateVaultList(true); });
        BackpackFilterUI.Init(() => { UpdateBackpackList(true); });
        // Raises GameTempValue.DisableMouse1 while the pointer is over the scroll view and clears
        // it on exit.
        Container["ScrollView"].SetOnPointerEnter((go, data) => { GameTempValue.DisableMouse1 = true; });
        Container["ScrollView"].SetOnPointerExit((go, data) => { GameTempValue.DisableMouse1 = false; });
        VaultSorterUI.Init(RuntimeLayer, OnVaultSortOptionsChanged);
        BackpackSorterUI.Init(RuntimeLayer, OnBackpackSortOptionsChanged);
    }

    public override void Show(params object[] args)
    {
        // args[0] must be an int; it is shown as the load limit and compared against the current
        // load in UpdateBackpackList.
        m_MaxLoad = (int)args[0];
        VaultList = ListPool<int>.Get();
        BackpackList = ListPool<int>.Get();
        ShowingBackpackList = ListPool<int>.Get();
        ShowingVaultList = ListPool<int>.Get();
        VaultFilter = SingletonMonoBehaviour<ItemModel>.Instance.GetItemFilter();
        BackpackFilter = SingletonMonoBehaviour<ItemModel>.Instance.GetItemFilter();
        VaultFilter.ItemType = SelectedVaultType;
        BackpackFilter.ItemType = SelectedBackpackType;
        VaultFilterUI.SetData(VaultFilter, RuntimeLayer);
        BackpackFilterUI.SetData(BackpackFilter, RuntimeLayer);
        VaultSorterUI.SetData(m_VaultSorterKey);
        BackpackSorterUI.SetData(m_BackpackSorterKey);
        // SetIsOnWithoutNotify and then a direct Invoke make the "All" callback run even if that
        // toggle was already on, so each side gets type -1 and an initial list fill with reset.
        mContainer[VaultTypeList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        mContainer[VaultTypeList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        mContainer[BackpackTypeList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        mContainer[BackpackTypeList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        mContainer["MaxLoad"].TextMeshProUGUI.SetText("{0}", m_MaxLoad);

        // Both subscriptions are undone in Hide; the int passed in is compared against the
        // selected type by the handlers below.
        EventDispatcher.AddListener<int>("Inventory.OnInventoryChanged", OnVaultChanged);
        EventDispatcher.AddListener<int>("Inventory.OnBackpackChanged", OnBackpackChanged);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        SingletonMonoBehaviour<ItemModel>.Instance.RecycleItemFilter(VaultFilter);
        SingletonMonoBehaviour<ItemModel>.Instance.RecycleItemFilter(BackpackFilter);
        // Puts the "All" toggles back on without firing callbacks and sets both selections to -1,
        // so the next Show starts from all types.
        ResetPropToggles();
        // The row counts drop to zero before the lists below go back to the pool.
        VaultItemList.SetDynamicTotalCount(0, true);
        BackpackItemList.SetDynamicTotalCount(0, true);
        ListPool<int>.Recycle(VaultList);
        ListPool<int>.Recycle(BackpackList);
        ListPool<int>.Recycle(ShowingBackpackList);
        ListPool<int>.Recycle(ShowingVaultList);
        EventDispatcher.RemoveListener<int>("Inventory.OnInventoryChanged", OnVaultChanged);
        EventDispatcher.RemoveListener<int>("Inventory.OnBackpackChanged", OnBackpackChanged);
        EventDispatcher.Broadcast(Events.EventType.TravelPrepare_UpdateBackpack);
    }

    public override void UnInit()
    {
        // Counterpart of the pool Get in Init.
        DictionaryPool<int, int>.Recycle(UIItemIDMap);
        MoveItemAction = null;
    }

    void InitToggles()
    {
        VaultTypeList.Init(null);
        BackpackTypeList.Init(null);
        // Starts at -1 to add one extra leading "All" toggle, so each side gets Count + 1 toggles;
        // for SortedItemTypeList [2, 0, 5] the toggles carry types -1, 2, 0, 5.
        for (int i = -1; i < SingletonMonoBehaviour<ItemModel>.Instance.mGameData.SortedItemTypeList.Count; i++)
        {
            // typeID is declared inside the loop body, so each toggle's callback captures its own
            // value.
            int typeID = i >= 0 ? SingletonMonoBehaviour<ItemModel>.Instance.mGameData.SortedItemTypeList[i] : -1;
            TransformContainer vaultToggle = mContainer[VaultTypeList.InstantiateItem(-1, true)];
            TransformContainer backpackToggle = mContainer[BackpackTypeList.InstantiateItem(-1, true)];
            if (i == -1)
            {
                vaultToggle["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText);
                backpackToggle["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText);
            }
            else
            {
                var info = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ItemTypeInfoList[typeID];
                vaultToggle["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(info.NameID);
                backpackToggle["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(info.NameID);
            }

            // Callbacks act only when a toggle turns on, so a group switch runs the update once,
            // for the newly chosen type.
            vaultToggle.SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    SelectedVaultType = typeID;
                    VaultFilter.ItemType = typeID;
                    UpdateVaultList(true);
                }
            });
            backpackToggle.SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    SelectedBackpackType = typeID;
                    BackpackFilter.ItemType = typeID;
                    UpdateBackpackList(true);
                }
            });
        }
    }

    void ResetPropToggles()
    {
        // Guarded because the toggle lists may be empty if there are no types or if Init has not
        // run.
        if (VaultTypeList.Count > 0)
        {
            mContainer[VaultTypeList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
            SelectedVaultType = -1;
        }

        if (BackpackTypeList.Count > 0)
        {
            mContainer[BackpackTypeList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
            SelectedBackpackType = -1;
        }
    }

    void UpdateBackpackList(bool reset)
    {
        // Both lists are reused between refreshes, so they are cleared before the copy; otherwise
        // old entries would stay.
        ShowingBackpackList.Clear();
        BackpackList.Clear();
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].CopyValidItemsByTypeTo(SelectedBackpackType, BackpackList);
        // Sorting and filtering are skipped when nothing matched, leaving the showing list empty
        // and the row count zero.
        if (BackpackList.Count > 0)
        {
            var sortOptions = SingletonMonoBehaviour<ItemModel>.Instance.Inventory.GetSortOptions(m_BackpackSorterKey);
            ItemSorter.Sort(BackpackList, sortOptions);
            BackpackFilter.Apply(BackpackList, ShowingBackpackList);
        }

        // Rows read ShowingBackpackList by index, so the count set here must match that list.
        BackpackItemList.SetDynamicTotalCount(ShowingBackpackList.Count, reset);
        int backpackLoad = SingletonMonoBehaviour<ItemModel>.Instance.CurrentBackpackLoad;
        mContainer["CurrentLoad"].TextMeshProUGUI.SetText("{0}", backpackLoad);
        // Colors the load red only when it is strictly above the limit: with a limit of 50, a load
        // of 50 stays white and 51 turns red.
        if (backpackLoad > m_MaxLoad)
        {
            mContainer["CurrentLoad"].TextMeshProUGUI.color = Color.red;
        }
        else
        {
            mContainer["CurrentLoad"].TextMeshProUGUI.color = Color.white;
        }
    }

    void UpdateVaultList(bool reset)
    {
        ShowingVaultList.Clear();
        VaultList.Clear();
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].CopyValidItemsByTypeTo(SelectedVaultType, VaultList);
        if (VaultList.Count > 0)
        {
            var sortOptions = SingletonMonoBehaviour<ItemModel>.Instance.Inventory.GetSortOptions(m_VaultSorterKey);
            ItemSorter.Sort(VaultList, sortOptions);
            VaultFilter.Apply(VaultList, ShowingVaultList);
        }

        VaultItemList.SetDynamicTotalCount(ShowingVaultList.Count, reset);
    }

    void InitBackpackItem(Transform trans, int index)
    {
        TransformContainer container = mContainer[trans];
        // The index is a position in ShowingBackpackList, the filtered and sorted list, not in the
        // full backpack list.
        ItemData item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(ShowingBackpackList[index]);
        container["Name"].TextMeshProUGUI.text = item.GetName();
        item.SetAmountText(container["Amount"].TextMeshProUGUI);
        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.InfoID, out ItemInfo itemInfo);
        SingletonMonoBehaviour<ItemModel>.Instance.SetItemIcon(itemInfo, item, container["Quality"].Image);

        container["Lock"].Active = SingletonMonoBehaviour<ItemModel>.Instance.IsItemLocked(item.ID);
        // Rows are keyed by their transform's instance ID; a first bind adds the handlers, and
        // every bind updates the map entry below.
        int instanceID = container.transform.GetInstanceID();
        if (!UIItemIDMap.ContainsKey(instanceID))
        {
            container["button"].SetButtonOnClick(() =>
            {
                if (UIItemIDMap.TryGetValue(instanceID, out int itemID))
                {
                    SelectedItem = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                    MoveToBackpack = false;
                    // Holding Left Alt moves the whole stack; otherwise a stack of one moves at
                    // once and a larger stack opens the amount prompt.
                    if (!Input.GetKey(KeyCode.LeftAlt))
                    {
                        // A backpack click sets MoveToBackpack false, so MoveItem moves from the
                        // backpack to the vault.
                        if (SelectedItem.Amount == 1)
                        {
                            MoveItem(SelectedItem.Amount);
                        }
                        else
                        {
                            // The prompt starts at 1 and allows 1 to the stack size, 1 to 5 for a
                            // stack of 5; its callback is MoveItemAction, which runs MoveItem with
                            // the chosen amount.
                            PanelEditAmount.UIArgs amountArgs = PanelEditAmount.GetArgs();
                            amountArgs.CurValue = 1;
                            amountArgs.MinValue = 1;
                            amountArgs.MaxValue = SelectedItem.Amount;
                            amountArgs.Title = Singleton<LocalizationManager>.Instance.GetText("1787");
                            amountArgs.AmountLabel = SelectedItem.GetName();
                            amountArgs.Callback = MoveItemAction;
                            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditAmount, Array.Empty<object>());
                        }

                    }
                    else
                    {
                        MoveItem(SelectedItem.Amount);
                    }
                }
            });
            // Right-click flips the item's lock state, then redraws the lock icon and tooltip from
            // the model.
            container["button"].SetOnRightClick((go, data) =>
            {
                if (UIItemIDMap.TryGetValue(instanceID, out int itemID))
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.SetItemLocked(itemID, !SingletonMonoBehaviour<ItemModel>.Instance.IsItemLocked(itemID));
                    container["Lock"].Active = SingletonMonoBehaviour<ItemModel>.Instance.IsItemLocked(itemID);
                    container.ToolTip.Refresh();
                }
            });
            // Builds the detail panel from the row's current mapped item; the last tip changes
            // with the lock state, and the function returns null if the row has no mapping.
            Func<PanelBase> itemDetailFunc = () =>
            {
                if (UIItemIDMap.TryGetValue(instanceID, out int itemID))
                {
                    var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                    var args = ItemDetailUIArgs.Get();
                    args.Item = itemData;
                    args.EnableAltKey = true;
                    args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1791"));
                    args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1792"));
                    if (!SingletonMonoBehaviour<ItemModel>.Instance.IsItemLocked(itemID))
                    {
                        args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1936"));
                    }
                    else
                    {
                        args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1937"));
                    }

                    var panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                    return panel;
                }

                return null;
            };
            container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, itemDetailFunc);
        }

        // Runs on every bind, so a reused row's handlers point to the item shown now.
        UIItemIDMap[instanceID] = item.ID;
        container.ToolTip.Refresh();
    }

    void InitVaultItem(Transform trans, int index)
    {
        TransformContainer container = mContainer[trans];
        ItemData item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(ShowingVaultList[index]);
        container["Name"].TextMeshProUGUI.text = item.GetName();
        item.SetAmountText(container["Amount"].TextMeshProUGUI);
        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.InfoID, out ItemInfo itemInfo);
        SingletonMonoBehaviour<ItemModel>.Instance.SetItemIcon(itemInfo, item, container["Quality"].Image);

        int instanceID = container.transform.GetInstanceID();
        if (!UIItemIDMap.ContainsKey(instanceID))
        {
            container["button"].SetButtonOnClick(() =>
            {
                if (UIItemIDMap.TryGetValue(instanceID, out int itemID))
                {
                    SelectedItem = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                    // The vault click mirrors the backpack click but sets MoveToBackpack true, so
                    // items go from the vault to the backpack.
                    MoveToBackpack = true;
                    if (!Input.GetKey(KeyCode.LeftAlt))
                    {
                        if (SelectedItem.Amount == 1)
                        {
                            MoveItem(SelectedItem.Amount);
                        }
                        else
                        {
                            PanelEditAmount.UIArgs amountArgs = PanelEditAmount.GetArgs();
                            amountArgs.CurValue = 1;
                            amountArgs.MinValue = 1;
                            amountArgs.MaxValue = SelectedItem.Amount;
                            amountArgs.Title = Singleton<LocalizationManager>.Instance.GetText("1787");
                            amountArgs.AmountLabel = SelectedItem.GetName();
                            amountArgs.Callback = MoveItemAction;
                            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditAmount, Array.Empty<object>());
                        }
                    }
                    else
                    {
                        MoveItem(SelectedItem.Amount);
                    }
                }
            });

            // Vault rows have no lock toggle, so this tooltip always shows the same two tips.
            Func<PanelBase> itemDetailFunc = () =>
            {
                if (UIItemIDMap.TryGetValue(instanceID, out int itemID))
                {
                    var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                    var args = ItemDetailUIArgs.Get();
                    args.Item = itemData;
                    args.EnableAltKey = true;
                    args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1790"));
                    args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1792"));
                    var panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                    return panel;
                }

                return null;
            };
            container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, itemDetailFunc);
        }

        UIItemIDMap[instanceID] = item.ID;
        container.ToolTip.Refresh();
    }

    /// <summary>
    /// Reads SelectedItem and MoveToBackpack from the last click; the list redraw comes from the
    /// inventory change events, not from here.
    /// </summary>
    void MoveItem(int amount)
    {
        if (!MoveToBackpack)
        {
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.MoveInventoryItem(SelectedItem, amount, InventoryType.Backpack, InventoryType.Vault);
        }
        else
        {
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.MoveInventoryItem(SelectedItem, amount, InventoryType.Vault, InventoryType.Backpack);
        }
    }

    void OnRemoveAllItemBtn()
    {
        // Moves only what is shown now, meaning the backpack items that pass the current type
        // toggle and filter.
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.MoveInventoryItems(ShowingBackpackList, true, InventoryType.Backpack, InventoryType.Vault);
    }

    void OnPickAllBtn()
    {
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.MoveInventoryItems(ShowingVaultList, true, InventoryType.Vault, InventoryType.Backpack);
    }

    private void OnVaultChanged(int itemType)
    {
        // Refreshes when all types are shown or the changed type is the selected one: with type 3
        // selected, an event for type 5 is ignored.
        if (SelectedVaultType == -1 || itemType == SelectedVaultType)
        {
            UpdateVaultList(false);
        }
    }

    private void OnBackpackChanged(int itemType)
    {
        if (SelectedBackpackType == -1 || itemType == SelectedBackpackType)
        {
            UpdateBackpackList(false);
        }
    }

    private void OnVaultSortOptionsChanged(List<ItemSortOption> newOptions)
    {
        // The new sort options are saved under the vault key first, because UpdateVaultList reads
        // them back from the inventory.
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.UpdateSortOptions(m_VaultSorterKey, newOptions);
        UpdateVaultList(false);
    }

    private void OnBackpackSortOptionsChanged(List<ItemSortOption> newOptions)
    {
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.UpdateSortOptions(m_BackpackSorterKey, newOptions);
        UpdateBackpackList(false);
    }
}
