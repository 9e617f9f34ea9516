/*
 * Lets the player choose which vault items, and how many of each, are set as default travel items.
 * Init builds the set of subtypes allowed in preparation, one toggle per parent type for each
 * list, and the filter, sorter and row callbacks. Show takes the backpack weight and maximum
 * capacity, rents two item filters, and selects the first toggle of each list to fill both lists.
 * Clicking a row opens an amount prompt whose callback writes the amount to the item model, then
 * refreshes the affected lists and the weight total, which turns red above capacity. Hide returns
 * the filters, clears the lists and broadcasts an event.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class PanelDefaultTravelItems : PanelBase
{
    /// <summary>
    /// Type toggles for the vault list: one per parent type that has a preparation-optional
    /// subtype, plus an "all" toggle.
    /// </summary>
    [SerializeField] private ItemList m_InventoryToggleList;
    [SerializeField] private ItemList m_DefaultToggleList;
    [SerializeField] private DynamicItemList m_InventoryList;
    [SerializeField] private DynamicItemList m_DefaultList;
    [SerializeField] private UIEnterExitListener m_UIEnterExitListener;
    [SerializeField] private TextMeshProUGUI m_CurrentWeightText;
    [SerializeField] private TextMeshProUGUI m_MaxCapacityText;
    [SerializeField] private ItemFilterUI m_VaultFilterUI;
    [SerializeField] private ItemFilterUI m_BackpackFilterUI;
    [SerializeField] private ItemSorterUI m_VaultSorterUI;

    /// <summary>
    /// Parent type chosen in each list, where -1 means all types. Show resets both to -1 by
    /// invoking the first toggle.
    /// </summary>
    private int m_SelectedInventoryType;
    private int m_SelectedDefaultType;
    /// <summary>
    /// Vault items pass only if their info is found and their SubType is in SubTypeMap. This check
    /// runs before the UI filter is applied.
    /// </summary>
    private Func<ItemData, bool> m_ItemFilterFunc;
    /// <summary>
    /// IDs of subtypes flagged optional in preparation. The set is taken from a pool in Init and
    /// returned in UnInit.
    /// </summary>
    private HashSet<int> SubTypeMap;
    /// <summary>
    /// Rented from the item model in each Show and recycled in Hide, so they are only valid while
    /// the panel is shown.
    /// </summary>
    private ItemFilter m_InventoryFilter;
    private ItemFilter m_DefaultItemFilter;
    private int m_MaxCapacity;
    private int m_BackpackWeight;
    /// <summary>
    /// Read in UpdateWeight and added to m_BackpackWeight from Show.
    /// </summary>
    private int m_DefaultItemsWeight;

    /// <summary>
    /// Key under which the vault sort options are read from and stored in the inventory.
    /// </summary>
    private const string m_VaultSorterKey = "vault_default";

    public override void Init(params object[] args)
    {
        // Must be set before InitToggles, which fills it.
        SubTypeMap = HashSetPool<int>.Get();
        InitToggles();

        // UpdateDefaultItem binds data to a row; OnDefaultItemInstantiate wires that row's events
        // once.
        m_DefaultList.Init(DynamicItemList.UIDataType.Generic, UpdateDefaultItem);
        m_DefaultList.onDynamicItemInstantiate = OnDefaultItemInstantiate;

        m_InventoryList.Init(DynamicItemList.UIDataType.Generic, UpdateInventoryItem);
        m_InventoryList.onDynamicItemInstantiate = OnInventoryItemInstantiate;

        // A change in the filter UI rebuilds the matching list without resetting its scroll
        // position.
        m_VaultFilterUI.Init(() =>
        {
            UpdateInventoryItemInfoList(false);
        });
        m_BackpackFilterUI.Init(() =>
        {
            UpdateDefaultItemInfoList(false);
        });

        m_VaultSorterUI.Init(RuntimeLayer, OnVaultSortOptionsChanged);

        // Captures SubTypeMap, so it follows whatever InitToggles put into the set.
        m_ItemFilterFunc = (item) =>
        {
            if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item?.InfoID, out var info))
            {
                return false;
            }

            return SubTypeMap.Contains(info.SubType);
        };
        // 在 HUD 层级中，鼠标活动区域内禁止鼠标右键穿透
        m_UIEnterExitListener.onPointerEnter = (GameObject go, UnityEngine.EventSystems.PointerEventData eventData) => { GameTempValue.DisableMouse1 = true; };
        // Clears the flag that the enter handler set above.
        m_UIEnterExitListener.onPointerExit = (GameObject go, UnityEngine.EventSystems.PointerEventData eventData) => { GameTempValue.DisableMouse1 = false; };

        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        // Callers must pass the backpack weight and then the maximum capacity as boxed ints, or
        // the casts and indexing throw.
        m_BackpackWeight = (int)args[0];
        m_MaxCapacity = (int)args[1];
        // Each list gets its own filter, so type and UI filter choices on one side leave the other
        // side unchanged.
        m_InventoryFilter = SingletonMonoBehaviour<ItemModel>.Instance.GetItemFilter();
        m_DefaultItemFilter = SingletonMonoBehaviour<ItemModel>.Instance.GetItemFilter();
        m_InventoryFilter.ItemType = m_SelectedInventoryType;
        m_DefaultItemFilter.ItemType = m_SelectedDefaultType;
        m_VaultFilterUI.SetData(m_InventoryFilter, RuntimeLayer);
        m_BackpackFilterUI.SetData(m_DefaultItemFilter, RuntimeLayer);
        m_VaultSorterUI.SetData(m_VaultSorterKey);

        // The toggle is set without notifying and its handler is then invoked by hand, so the list
        // is rebuilt even when this toggle was already on. Index 0 is the "all" toggle because the
        // sort puts -1 first.
        mContainer[m_InventoryToggleList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        mContainer[m_InventoryToggleList.GetItem(0)].Toggle.onValueChanged.Invoke(true);

        mContainer[m_DefaultToggleList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        mContainer[m_DefaultToggleList.GetItem(0)].Toggle.onValueChanged.Invoke(true);

        // Capacity is fixed for the whole Show; only the current weight is updated later.
        m_MaxCapacityText.SetText("{0}", m_MaxCapacity);
        UpdateWeight();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // The fields keep pointing at the recycled filters until the next Show replaces them.
        SingletonMonoBehaviour<ItemModel>.Instance.RecycleItemFilter(m_InventoryFilter);
        SingletonMonoBehaviour<ItemModel>.Instance.RecycleItemFilter(m_DefaultItemFilter);
        m_InventoryList.ClearList();
        m_DefaultList.ClearList();
        // Announces that the default item choice may have changed now that the panel is closing.
        EventDispatcher.Broadcast(Events.EventType.TravelPrepare_UpdateDefaultItems);
    }

    public override void UnInit()
    {
        HashSetPool<int>.Recycle(SubTypeMap);
    }

    private void InitToggles()
    {
        m_DefaultToggleList.Init();
        m_InventoryToggleList.Init();

        // The pooled list is returned when the using block ends.
        using (ListPool<int>.Block(out var allTypeIDs))
        {
            // -1 stands for the "all" toggle and is kept first by the sort below.
            allTypeIDs.Add(-1);
            foreach (var pair in SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ItemSubTypeInfoMap)
            {
                var info = pair.Value;
                // Subtypes without the flag stay out of SubTypeMap, so their vault items never
                // appear.
                if (!info.isOptionalInPreparation)
                {
                    continue;
                }

                SubTypeMap.Add(info.ID);
                // Parent types are deduplicated, so three flagged subtypes under the same parent
                // yield a single toggle.
                if (!allTypeIDs.Contains(info.ParentType))
                {
                    allTypeIDs.Add(info.ParentType);
                }
            }
            // -1 sorts before everything else. All other parent types are ordered by the SortID of
            // their type info.
            allTypeIDs.Sort((x, y) =>
            {
                if (x == -1)
                {
                    return -1;
                }
                if (y == -1)
                {
                    return 1;
                }
                var typeX = SingletonMonoBehaviour<ItemModel>.Instance.GetItemTypeInfo(x);
                var typeY = SingletonMonoBehaviour<ItemModel>.Instance.GetItemTypeInfo(y);
                return typeX.SortID.CompareTo(typeY.SortID);
            });

            foreach (var typeID in allTypeIDs)
            {
                // Both lists receive the same set of toggles, in the same order.
                var defaultToggle = mContainer[m_DefaultToggleList.InstantiateItem(-1, true)];
                var inventoryToggle = mContainer[m_InventoryToggleList.InstantiateItem(-1, true)];
                if (typeID == -1)
                {
                    defaultToggle["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText);
                    inventoryToggle["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText);
                }
                else
                {
                    var typeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetItemTypeInfo(typeID);
                    defaultToggle["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(typeInfo.NameID);
                    inventoryToggle["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(typeInfo.NameID);
                }
                // Only the turn-on event rebuilds the list, so the toggle being switched off in
                // the same change does no extra work. typeID is a fresh variable on each foreach
                // pass, so each handler keeps its own type.
                defaultToggle.SetToggleOnValueChanged((isOn) =>
                {
                    if (isOn)
                    {
                        m_SelectedDefaultType = typeID;
                        m_DefaultItemFilter.ItemType = typeID;
                        UpdateDefaultItemInfoList(true);
                    }
                });
                inventoryToggle.SetToggleOnValueChanged((isOn) =>
                {
                    if (isOn)
                    {
                        m_SelectedInventoryType = typeID;
                        m_InventoryFilter.ItemType = typeID;
                        UpdateInventoryItemInfoList(true);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Copies the vault items of the selected parent type that pass m_ItemFilterFunc, sorts them
    /// with the stored options, then applies the UI filter, which writes ItemInfo entries into
    /// infoList.
    /// </summary>
    private void UpdateInventoryItemInfoList(bool resetPos)
    {
        using (ListPool<ItemData>.Block(out var datalist))
        using (ListPool<ItemInfo>.Block(out var infoList))
        {
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].CopyFilteredItemsByTypeTo(m_SelectedInventoryType, m_ItemFilterFunc, datalist);
            // With no matching items, sorting and filtering are skipped. The empty infoList is
            // still set, so earlier rows disappear.
            if (datalist.Count > 0)
            {
                var sortOptions = SingletonMonoBehaviour<ItemModel>.Instance.Inventory.GetSortOptions(m_VaultSorterKey);
                ItemSorter.Sort(datalist, sortOptions);
                m_InventoryFilter.Apply(datalist, infoList);
            }
            m_InventoryList.SetDataList(infoList);
            m_InventoryList.UpdateList(resetPos);
        }
    }

    /// <summary>
    /// Default items come from the item model for the selected type and pass only the UI filter;
    /// SubTypeMap is not checked here.
    /// </summary>
    private void UpdateDefaultItemInfoList(bool resetPos)
    {
        using (ListPool<ItemInfo>.Block(out var list))
        using (ListPool<ItemInfo>.Block(out var infoList))
        {
            SingletonMonoBehaviour<ItemModel>.Instance.GetDefaultTravelItemList(m_SelectedDefaultType, list);
            m_DefaultItemFilter.Apply(list, infoList);
            m_DefaultList.SetDataList(infoList);
            m_DefaultList.UpdateList(resetPos);
        }
    }

    /// <summary>
    /// Shows the item's vault amount. The mark is shown only while the item is a default travel
    /// item.
    /// </summary>
    private void UpdateInventoryItem(Transform trans, int index)
    {
        var container = mContainer[trans];
        // A row whose index has no data is left as it is.
        if (!m_InventoryList.TryGetData(index, out ItemInfo info))
        {
            return;
        }
        container["Name"].TextMeshProUGUI.text = info.GetText("Name");
        var num = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].GetItemAmount(info.ID, false);
        Singleton<LocalizationManager>.Instance.FormatNumberWithChineseUnit(container["Amount"].TextMeshProUGUI, num);
        container["mark"].Active = SingletonMonoBehaviour<ItemModel>.Instance.IsDefaultTravelItem(info.ID);
    }

    /// <summary>
    /// Runs once for each row instance. Every handler looks up the row's index when the event
    /// fires, not when the row is instantiated, so it acts on the data the row shows at that
    /// moment.
    /// </summary>
    private void OnInventoryItemInstantiate(Transform transform)
    {
        var container = mContainer[transform];

        // Builds the item detail panel on demand and returns null, with no panel, when the row has
        // no data.
        Func<PanelBase> panel = () =>
        {
            if (!m_InventoryList.TryGetItemIndex(transform, out var index))
            {
                return null;
            }

            if (!m_InventoryList.TryGetData(index, out ItemInfo info))
            {
                return null;
            }
            var info2 = ItemDetailUIArgs.Get();
            info2.Info = info;
            info2.EnableAltKey = true;
            info2.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1951"));
            var detailPanel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, info2);
            return detailPanel;
        };
        container["button"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, panel);

        container["button"].SetButtonOnClick(() =>
        {
            if (!m_InventoryList.TryGetItemIndex(transform, out int index))
            {
                return;
            }

            if (!m_InventoryList.TryGetData(index, out ItemInfo info))
            {
                return;
            }

            // index and info are captured at click time. After the amount is saved, this row's
            // mark is redrawn, the default list is rebuilt and the weight is recomputed.
            Action<int> onSelect = (value) =>
            {
                SingletonMonoBehaviour<ItemModel>.Instance.SetDefaultTravelItem(info.ID, value);
                UpdateInventoryItem(transform, index);
                UpdateDefaultItemInfoList(false);
                UpdateWeight();
            };

            var inputArgs = PanelInputAmount.GetArgs();
            // The prompt starts at the current default amount and accepts 0 to 1000.
            inputArgs.CurValue = SingletonMonoBehaviour<ItemModel>.Instance.GetDefaultTravelItemAmount(info.ID);
            inputArgs.MinValue = 0;
            inputArgs.MaxValue = 1000;
            inputArgs.Title = Singleton<LocalizationManager>.Instance.GetText("1953");
            inputArgs.Content = info.GetText("Name");
            inputArgs.Callback = onSelect;
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InputAmount);
        });
    }

    /// <summary>
    /// Shows the default amount. If the vault holds less, for example default 5 and vault 3, a
    /// warning appears whose tooltip text is built from the vault amount 3.
    /// </summary>
    private void UpdateDefaultItem(Transform trans, int index)
    {
        var container = mContainer[trans];
        if (!m_DefaultList.TryGetData(index, out ItemInfo info))
        {
            return;
        }
        container["Name"].TextMeshProUGUI.text = info.GetText("Name");
        var defaultAmount = SingletonMonoBehaviour<ItemModel>.Instance.GetDefaultTravelItemAmount(info.ID);
        var existAmount = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].GetItemAmount(info.ID, false);
        Singleton<LocalizationManager>.Instance.FormatNumberWithChineseUnit(container["Amount"].TextMeshProUGUI, defaultAmount);

        if (existAmount < defaultAmount)
        {
            container["warn"].Active = true;
            container["warn"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.FormatTextID("1948", existAmount.ToString()));
        }
        else
        {
            container["warn"].Active = false;
        }
        // Refreshes the button tooltip after the row's data has been rebound.
        container["button"].ToolTip.Refresh();
    }

    private void OnDefaultItemInstantiate(Transform transform)
    {
        var container = mContainer[transform];

        Func<PanelBase> panel = () =>
        {
            if (!m_DefaultList.TryGetItemIndex(transform, out var index))
            {
                return null;
            }

            if (!m_DefaultList.TryGetData(index, out ItemInfo info))
            {
                return null;
            }
            var info2 = ItemDetailUIArgs.Get();
            info2.Info = info;
            info2.EnableAltKey = true;
            info2.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1954"));
            info2.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1955"));
            var detailPanel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, info2);
            return detailPanel;
        };
        container["button"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, panel);

        container["button"].SetButtonOnClick(() =>
        {
            if (!m_DefaultList.TryGetItemIndex(transform, out int index))
            {
                return;
            }

            if (!m_DefaultList.TryGetData(index, out ItemInfo info))
            {
                return;
            }

            // A zero amount rebuilds both lists, because the inventory mark and the default list's
            // contents can change. Any other amount redraws only this row.
            Action<int> onSelect = (value) =>
            {
                SingletonMonoBehaviour<ItemModel>.Instance.SetDefaultTravelItem(info.ID, value);
                if (value == 0)
                {
                    UpdateInventoryItemInfoList(false);
                    UpdateDefaultItemInfoList(false);
                }
                else
                {
                    UpdateDefaultItem(transform, index);
                }
                UpdateWeight();
            };

            var args = PanelInputAmount.GetArgs();
            args.CurValue = SingletonMonoBehaviour<ItemModel>.Instance.GetDefaultTravelItemAmount(info.ID);
            args.MinValue = 0;
            args.MaxValue = 1000;
            args.Title = Singleton<LocalizationManager>.Instance.GetText("1953");
            args.Content = info.GetText("Name");
            args.Callback = onSelect;
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InputAmount);
        });
        // A right click sets the amount to zero directly, with no prompt, and refreshes the lists
        // the same way as choosing zero.
        container["button"].SetOnRightClick((go, eventData) =>
        {
            if (!m_DefaultList.TryGetItemIndex(transform, out int index))
            {
                return;
            }

            if (!m_DefaultList.TryGetData(index, out ItemInfo info))
            {
                return;
            }

            SingletonMonoBehaviour<ItemModel>.Instance.SetDefaultTravelItem(info.ID, 0);
            UpdateInventoryItemInfoList(false);
            UpdateDefaultItemInfoList(false);
            UpdateWeight();
        });
    }

    /// <summary>
    /// Total weight is the backpack weight from Show plus the model's default item weight. For
    /// example, 40 + 25 = 65 against a capacity of 60 shows red, while a total exactly at capacity
    /// stays white.
    /// </summary>
    private void UpdateWeight()
    {
        m_DefaultItemsWeight = SingletonMonoBehaviour<ItemModel>.Instance.GetDefaultTravelItemsWeight();
        var weight = m_BackpackWeight + m_DefaultItemsWeight;

        m_CurrentWeightText.SetText("{0}", weight);

        if (weight > m_MaxCapacity)
        {
            m_CurrentWeightText.color = Color.red;
        }
        else
        {
            m_CurrentWeightText.color = Color.white;
        }
    }
    /// <summary>
    /// Stores the new options under the vault key first, so the rebuild that follows reads them
    /// back.
    /// </summary>
    private void OnVaultSortOptionsChanged(List<ItemSortOption> newOptions)
    {
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.UpdateSortOptions(m_VaultSorterKey, newOptions);
        UpdateInventoryItemInfoList(false);
    }
}
