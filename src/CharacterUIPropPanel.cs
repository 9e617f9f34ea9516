/*
 * Lists the items a character can see and act on in the character screen, and supports using,
 * inspecting, locking and dropping them. Characters who have joined the school see either the
 * shared vault or the shared backpack. Other characters see only the item IDs in their own
 * Backpack. Init must run first to take DropingSet from the pool, and Show must run before
 * UpdateUI because UpdateUI writes the type into the InventoryFilter that Show obtains.
 * UpdatePropList gathers, sorts and filters the items into the dynamic list, whose rows read the
 * shared BatchMode and DropingSet state. OnConfirmDropBtn applies the collected drops.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CharacterUIPropPanel : CharacterUISubPanel
{
    public ItemList ItemTypeToggleList;
    public DynamicItemList OptionalPropItemList;
    public Toggle BackpackToggle;
    public Toggle InventoryToggle;
    public ItemFilterUI FilterUI;
    public ItemSorterUI SorterUI;

    private ItemFilter InventoryFilter;
    /// <summary>
    /// The type chosen by the type toggles. -1 means every type, which matches the "All" toggle
    /// that InitItemTypeToggles creates first and selects.
    /// </summary>
    private int ItemToggleType = -1;
    /// <summary>
    /// IDs of the items ticked while in drop batch mode. Nothing is removed until OnConfirmDropBtn
    /// runs after the prompt.
    /// </summary>
    private HashSet<int> DropingSet;
    /// <summary>
    /// MaxLoad and CurrentLoad are cached so that UpdateCurrentLoad can colour the current load red
    /// when it exceeds the maximum.
    /// </summary>
    private int MaxLoad;
    private int CurrentLoad;

    /// <summary>
    /// Key under which sort options are read in UpdatePropList and stored in OnSortOptionsChanged,
    /// and which SorterUI is given in Show.
    /// </summary>
    private const string m_SorterKey = "propui";

    //暂时使用内置的BatchMode，1上锁批量模式，2丢弃批量模式
    private int BatchMode;

    public override void Init(TransformContainer container, PanelBase parentPanel)
    {
        base.Init(container, parentPanel);

        // Taken from the pool here and returned in UnInit, so the set must not be used after
        // UnInit.
        DropingSet = HashSetPool<int>.Get();

        ItemTypeToggleList.Init();
        InitItemTypeToggles();

        // Rows are created by the list itself. InitOptionalPropItem fills a row for a data index
        // on every refresh, while OnPropItemInstantiate wires the handlers once per row transform.
        // For that reason the handlers look up the row's current item with TryGetData(transform)
        // when they fire, instead of capturing an item.
        OptionalPropItemList.Init(DynamicItemList.UIDataType.Generic, InitOptionalPropItem);
        OptionalPropItemList.onDynamicItemInstantiate = OnPropItemInstantiate;

        // Switching between backpack and vault always leaves batch mode, so a lock or drop
        // selection never carries over to the other store. DropingSet is cleared here as well.
        BackpackToggle.onValueChanged.AddListener((isOn) =>
        {
            BatchMode = 0;
            DropingSet.Clear();
            UpdatePropList(true);
            UpdateButtons();
            Container["BackpackLoad"].Active = isOn;
        });

        Container["LockBtn"].SetButtonOnClick(OnLockBtn);
        Container["DropBtn"].SetButtonOnClick(OnDropBtn);
        Container["ConfirmDropBtn"].SetButtonOnClick(OnConfirmDropBtn);
        Container["CancelBtn"].SetButtonOnClick(OnCancelBtn);

        // DisableMouse1 stays set only while the pointer is over the item scroll view, and is
        // cleared when it leaves.
        Container["ScrollView"].SetOnPointerEnter((go, eventData) =>
        {
            GameTempValue.DisableMouse1 = true;
        });
        Container["ScrollView"].SetOnPointerExit((go, eventData) =>
        {
            GameTempValue.DisableMouse1 = false;
        });

        // Any filter change rebuilds the list from scratch with reset set to true.
        FilterUI.Init(() =>
        {
            UpdatePropList(true);
        });
        SorterUI.Init(parentPanel.RuntimeLayer, OnSortOptionsChanged);
    }

    public override void UnInit()
    {
        HashSetPool<int>.Recycle(DropingSet);
    }

    public override void Show(UIAccess UIType)
    {
        base.Show(UIType);
        SorterUI.SetData(m_SorterKey);
        UIManager.Instance.GetUniquePanel(PanelEnum.CharacterDetailWithList);
        // Each listener added here has a matching removal in Hide. Calling Show twice without Hide
        // would register the handlers twice.
        EventDispatcher.AddListener<int>("Inventory.OnInventoryChanged", OnInventoryChanged);
        EventDispatcher.AddListener<int>("Inventory.OnBackpackChanged", OnBackpackChanged);
        EventDispatcher.AddListener<int>("Inventory.UpdateLockState", UpdateLockState);
        EventDispatcher.AddListener<int>(Events.EventType.ItemNameChanged, OnItemNameChanged);
        // A fresh filter is taken on each Show and recycled in Hide, so any type selection must be
        // written into it again, as UpdateUI does.
        InventoryFilter = ItemModel.Instance.GetItemFilter();
        FilterUI.SetData(InventoryFilter, ParentPanel.RuntimeLayer);
    }

    public override void Hide()
    {
        base.Hide();
        OptionalPropItemList.ClearList();
        EventDispatcher.RemoveListener<int>("Inventory.OnInventoryChanged", OnInventoryChanged);
        EventDispatcher.RemoveListener<int>("Inventory.OnBackpackChanged", OnBackpackChanged);
        EventDispatcher.RemoveListener<int>("Inventory.UpdateLockState", UpdateLockState);
        EventDispatcher.RemoveListener<int>(Events.EventType.ItemNameChanged, OnItemNameChanged);
        ItemModel.Instance.RecycleItemFilter(InventoryFilter);
    }

    public override void UpdateUI(Character character)
    {
        //先清空一次
        BatchMode = 0;
        DropingSet.Clear();

        // The previous character is kept to decide below whether the load labels need re-reading.
        var lastChr = Chr;
        base.UpdateUI(character);

        // For school members the vault is always selectable, while the backpack starts as
        // selectable only while traveling. The branches below then narrow this further.
        if (Chr.IsJoinedSchool())
        {
            InventoryToggle.interactable = true;
            BackpackToggle.interactable = MapModel.IsTraveling;

            if (Chr.IsInSchool())
            {
                // Inside the school only the leader may open the backpack. The backpack stays
                // selected only for the leader and only when the backpack button flag is set.
                // Otherwise the view switches to the vault, and a set flag switches it to the
                // backpack. SetIsOnWithoutNotify keeps the backpack listener from running, because
                // UpdatePropList is called explicitly below.
                BackpackToggle.interactable = CharacterModel.Instance.Leader.ID == Chr.ID;

                if (BackpackToggle.isOn)
                {
                    if (CharacterModel.Instance.mUserData.LeaderChrID != Chr.ID ||
                        !GameTempValue.PressBackpackBtn)
                    {
                        InventoryToggle.SetIsOnWithoutNotify(true);
                    }
                }
                else
                {
                    if (GameTempValue.PressBackpackBtn)
                    {
                        BackpackToggle.SetIsOnWithoutNotify(true);
                    }
                }
            }
            else
            {
                // Outside the school the backpack is available only to a character dispatched to
                // travel. Such a character, or a pending backpack button press, opens on the
                // backpack and every other case opens on the vault.
                var workdata = SchoolModel.Instance.GetWorkData(Chr.ID);
                BackpackToggle.interactable = workdata.Dispatch == DispatchType.Travel;

                if (GameTempValue.PressBackpackBtn || workdata.Dispatch == DispatchType.Travel)
                {
                    BackpackToggle.SetIsOnWithoutNotify(true);
                }
                else
                {
                    InventoryToggle.SetIsOnWithoutNotify(true);
                }
            }
        }
        else
        {
            // Characters outside the school have no vault and always show their own backpack.
            InventoryToggle.interactable = false;
            BackpackToggle.interactable = true;
            BackpackToggle.SetIsOnWithoutNotify(true);
        }

        // The backpack button flag is consumed once per UpdateUI, so it affects only this
        // character switch.
        GameTempValue.PressBackpackBtn = false;
        InventoryFilter.ItemType = ItemToggleType;
        UpdatePropList(true);
        Container["BackpackLoad"].Active = BackpackToggle.isOn;

        // Load labels are re-read when there was no previous character, when membership changed,
        // or when the previous character was not a member. Between two members both values come
        // from the shared ItemModel backpack, so they are left as they are.
        bool refreshBackpackLoad = false;
        if (lastChr == null)
        {
            refreshBackpackLoad = true;
        }
        else if (lastChr.IsJoinedSchool() != character.IsJoinedSchool())
        {
            refreshBackpackLoad = true;
        }
        else if (!lastChr.IsJoinedSchool())
        {
            refreshBackpackLoad = true;
        }
        if (refreshBackpackLoad)
        {
            ShowBackpackLoad();
        }

        UpdateButtons();
    }

    private void InitItemTypeToggles()
    {
        //全部
        for (int i = -1; i < ItemModel.Instance.mGameData.SortedItemTypeList.Count; i++)
        {
            int typeID = i > -1 ? ItemModel.Instance.mGameData.SortedItemTypeList[i] : -1;

            var item = ItemTypeToggleList.InstantiateItem();
            var container = Container[item];
            container.SetToggleOnValueChanged((isOn) =>
            {
                // Only the toggle being switched on acts, so the off event of the previously
                // selected toggle does not trigger a second rebuild.
                if (isOn)
                {
                    ItemToggleType = typeID;
                    InventoryFilter.ItemType = typeID;
                    UpdatePropList(true);
                }
            });
            if (typeID != -1)
            {
                ItemTypeInfo infoType = ItemModel.Instance.mGameData.ItemTypeInfoList[typeID];
                container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(infoType.NameID);
            }
            else
            {
                container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText);
            }
        }

        // Selects "All" without firing its handler, matching the initial ItemToggleType of -1. At
        // Init time InventoryFilter has not been obtained yet.
        Container[ItemTypeToggleList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
    }

    private void UpdatePropList(bool reset)
    {
        //首先获取玩家身上的所有道具
        var items = ListPool<ItemData>.Get();
        // Receives the sorted items that pass the filter. Both lists are pooled and returned at
        // the end.
        var tmp = ListPool<ItemData>.Get();
        if (Chr.IsJoinedSchool())
        {
            // Members read the vault when it is selected. They read the backpack only when the
            // character is the leader inside the school or is dispatched to travel (&& binds
            // before ||). Otherwise items stays empty and the list shows nothing.
            if (InventoryToggle.isOn)
            {
                ItemModel.Instance.Inventory[InventoryType.Vault].CopyValidItemsByTypeTo(ItemToggleType, items);
            }
            else if (Chr.IsInSchool() && Chr.ID == CharacterModel.Instance.mUserData.LeaderChrID ||
                    SchoolModel.Instance.IsDispatchTo(Chr.ID, DispatchType.Travel))
            {
                ItemModel.Instance.Inventory[InventoryType.Backpack].CopyValidItemsByTypeTo(ItemToggleType, items);
            }
        }
        else
        {
            // Non-members resolve each backpack ID and apply the type toggle by hand. An item
            // whose info lookup fails is skipped.
            if (Chr.Backpack != null)
            {
                foreach (var itemID in Chr.Backpack)
                {
                    var item = ItemModel.Instance.GetItemDataByID(itemID);
                    ItemInfo info;
                    if (ItemModel.Instance.TryGetItemInfo(item?.InfoID, out info))
                    {
                        if (ItemToggleType != -1 && info.Type != ItemToggleType)
                        {
                            continue;
                        }

                        items.Add(item);
                    }
                }
            }
        }

        // Items are sorted first, then filtered into tmp, so the shown order follows the stored
        // sort options for the "propui" key.
        if (items.Count > 0)
        {
            var sortOptions = ItemModel.Instance.Inventory.GetSortOptions(m_SorterKey);
            ItemSorter.Sort(items, sortOptions);
            InventoryFilter.Apply(items, tmp);
        }

        // Callers pass true when the store, type or filter changes, and false for refreshes of the
        // same view after data or mode changes.
        OptionalPropItemList.SetDataList(tmp);
        OptionalPropItemList.UpdateList(reset);

        ListPool<ItemData>.Recycle(items);
        ListPool<ItemData>.Recycle(tmp);
    }

    private void InitOptionalPropItem(Transform trans, int index)
    {
        var container = Container[trans];

        ItemData item;
        OptionalPropItemList.TryGetData(index, out item);

        container["Name"].TextMeshProUGUI.text = item.GetName();

        item.SetAmountText(container["Amount"].TextMeshProUGUI);

        ItemInfo info;
        ItemModel.Instance.TryGetItemInfo(item.InfoID, out info);
        ItemModel.Instance.SetItemIcon(info, item, container["Quality"].Image);

        // The lock icon is shown only for the shared backpack of a member, the same view in which
        // the lock button is offered.
        if (Chr.IsJoinedSchool() && BackpackToggle.isOn)
        {
            container["Lock"].Active = ItemModel.Instance.IsItemLocked(item.ID);
        }
        else
        {
            container["Lock"].Active = false;
        }

        // The batch toggle appears in either batch mode. In lock mode it mirrors the item's
        // current lock state. In drop mode it is disabled for NotDisposable items and ticked if
        // the item is already in DropingSet. SetIsOnWithoutNotify stops this refresh from locking,
        // unlocking or selecting items.
        if (BatchMode > 0)
        {
            container["Toggle"].Active = true;
            if (BatchMode == 1)
            {
                container["Toggle"].Toggle.SetIsOnWithoutNotify(ItemModel.Instance.IsItemLocked(item.ID));
                container["Toggle"].Toggle.interactable = true;
            }
            else
            {
                container["Toggle"].Toggle.interactable = !info.CheckAttributes(ItemInfoAttributes.NotDisposable);
                container["Toggle"].Toggle.SetIsOnWithoutNotify(DropingSet.Contains(item.ID));
            }
        }
        else
        {
            container["Toggle"].Active = false;
        }

        // Tooltip tips depend on BatchMode and on the lock and drop state, so they are rebuilt
        // together with the row.
        container.ToolTip.Refresh();
    }

    private void OnPropItemInstantiate(Transform transform)
    {
        var container = Container[transform];
        // A left click uses the item. It silently does nothing without row data, for non-members,
        // in read-only access, without item info, or for items that are not Useable. The later
        // checks show a float text message before returning.
        container["button"].SetButtonOnClick(() =>
        {
            if (!OptionalPropItemList.TryGetData(transform, out ItemData clickedItem))
            {
                return;
            }

            if (!Chr.IsJoinedSchool())
            {
                return;
            }

            if (CurUIAccess == UIAccess.ReadOnly)
            {
                return;
            }

            ItemInfo infoItem;
            if (!ItemModel.Instance.TryGetItemInfo(clickedItem.InfoID, out infoItem))
            {
                return;
            }

            if (!infoItem.CheckAttributes(ItemInfoAttributes.Useable))
            {
                return;
            }

            // Characters outside the school cannot use items from the vault.
            if (!Chr.IsInSchool() && InventoryToggle.isOn)
            {
                RecordModel.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.FormatTextID("1217", Chr.GetName()));
                return;
            }

            // During battle preparation only items of type 4 or 3 may be used.
            if (CurUIAccess == UIAccess.BattlePrepare && infoItem.Type != 4 && infoItem.Type != 3)
            {
                RecordModel.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("1774"));
                return;
            }

            if (infoItem.CheckAttributes(ItemInfoAttributes.OnlyLeaderUse) && Chr.ID != CharacterModel.Instance.mUserData.LeaderChrID)
            {
                RecordModel.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("963"));
                return;
            }

            // A single unit is used when only one is held or batch use is not allowed. The last
            // argument is true when the vault, not the backpack, is shown.
            if (clickedItem.Amount == 1 || !infoItem.CheckAttributes(ItemInfoAttributes.BatchUse))
            {
                Chr.UseItem(clickedItem, 1, triggerEvent: true, showMsg: true, CurUIAccess == UIAccess.BattlePrepare, !BackpackToggle.isOn);
            }
            else
            {
                // Caps the amount for batch use at 100 unless UseLimitCount is positive. For
                // example, a limit of 5 with 3 uses gives 2, and 7 uses clamps to 0, which shows
                // the limit message and stops.
                int maxAmount = 100;
                if (infoItem.Properties.TryGetValue("UseLimitCount", out var maxUsedCount) && maxUsedCount > 0)
                {
                    int usedCount = 0;
                    if (Chr.ItemUsedCountMap != null)
                    {
                        Chr.ItemUsedCountMap.TryGetValue(infoItem.ID, out usedCount);
                    }
                    maxAmount = Mathf.Clamp(maxUsedCount - usedCount, 0, maxUsedCount);
                }

                if (maxAmount == 0)
                {
                    //超过可用次数
                    var text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.UseCountUpToLimit, clickedItem.GetName());
                    RecordModel.Instance.AddFloatText(text);
                    return;
                }

                System.Action<int> callback = (value) =>
                {
                    Chr.UseItem(clickedItem, value, triggerEvent: true, showMsg: true, CurUIAccess == UIAccess.BattlePrepare, !BackpackToggle.isOn);
                };
                // The shared args are filled before the EditAmount panel opens. Its maximum is the
                // smaller of the amount held and the cap, so holding 10 with a cap of 2 gives 2.
                // The callback then uses the chosen amount.
                var args = PanelEditAmount.GetArgs();
                args.CurValue = 1;
                args.MinValue = 1;
                args.MaxValue = Mathf.Min(clickedItem.Amount, maxAmount);
                args.Title = Singleton<LocalizationManager>.Instance.GetText("1497");
                args.AmountLabel = clickedItem.GetName();
                args.Callback = callback;
                UIManager.Instance.OpenUnique(PanelEnum.EditAmount);
            }
        });
        // A right click opens the item popup menu, anchored to the row and the scroll view. It has
        // the same guards as a left click but does not require the item to be Useable.
        container["button"].SetOnRightClick((go, eventData) =>
        {
            if (!OptionalPropItemList.TryGetData(transform, out ItemData clickedItem))
            {
                return;
            }

            if (!Chr.IsJoinedSchool())
            {
                return;
            }

            if (CurUIAccess == UIAccess.ReadOnly)
            {
                return;
            }

            ItemInfo infoItem;
            if (!ItemModel.Instance.TryGetItemInfo(clickedItem.InfoID, out infoItem))
            {
                return;
            }

            PanelItemPopMenu.SetArgs(clickedItem, Chr, BackpackToggle.isOn, CurUIAccess);
            UIManager.Instance.OpenUnique(PanelEnum.ItemPopMenu, container.rectTransform, Container["ScrollView"].rectTransform);
        });

        // Runs each time the tooltip opens and builds the detail args from the current row. For
        // members it adds tips that depend on mode: use and action tips when not batching and not
        // read-only, a lock or unlock tip in lock mode, and a select or deselect tip in drop mode,
        // which disposable items never get.
        System.Func<PanelBase> func = () =>
        {
            if (!OptionalPropItemList.TryGetData(transform, out ItemData item))
            {
                return null;
            }

            ItemInfo infoItem;
            ItemModel.Instance.TryGetItemInfo(item.InfoID, out infoItem);
            var args = ItemDetailUIArgs.Get();
            args.Item = item;
            args.ChrID = Chr.ID;
            args.EnableAltKey = true;
            if (Chr.IsJoinedSchool())
            {
                if (BatchMode == 0)
                {
                    if (CurUIAccess != UIAccess.ReadOnly)
                    {
                        if (infoItem.CheckAttributes(ItemInfoAttributes.Useable))
                        {
                            args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1821"));
                        }
                        args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1822"));
                    }
                }
                else if (BatchMode == 1)
                {
                    if (ItemModel.Instance.IsItemLocked(item.ID))
                    {
                        args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1824"));
                    }
                    else
                    {
                        args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1823"));
                    }
                }
                else
                {
                    if (!infoItem.CheckAttributes(ItemInfoAttributes.NotDisposable))
                    {
                        if (DropingSet.Contains(item.ID))
                        {
                            args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1826"));
                        }
                        else
                        {
                            args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1825"));
                        }
                    }
                }
            }

            var panel = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
            return panel;
        };
        container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, func);

        // In lock mode a tick locks or unlocks the item at once and updates its icon. In drop mode
        // it only adds or removes the ID in DropingSet. The tooltip is refreshed in both modes so
        // its tip follows the new state.
        container["Toggle"].SetToggleOnValueChanged((isOn) =>
        {
            if (!OptionalPropItemList.TryGetData(transform, out ItemData item))
            {
                return;
            }
            if (BatchMode == 1)
            {
                if (isOn)
                {
                    ItemModel.Instance.SetItemLocked(item.ID, true);
                    container["Lock"].Active = true;
                }
                else
                {
                    ItemModel.Instance.SetItemLocked(item.ID, false);
                    container["Lock"].Active = false;
                }
                container.ToolTip.Refresh();
            }
            else
            {
                if (isOn)
                {
                    DropingSet.Add(item.ID);
                }
                else
                {
                    DropingSet.Remove(item.ID);
                }
                container.ToolTip.Refresh();
            }
        });
    }

    /// <summary>
    /// Renames only the first instantiated row whose item ID matches. Rows that are not built yet
    /// take the new name when InitOptionalPropItem fills them.
    /// </summary>
    private void OnItemNameChanged(int itemID)
    {
        for (int i = 0; i < OptionalPropItemList.Count; i++)
        {
            var trans = OptionalPropItemList.GetItemInList(i);
            if (OptionalPropItemList.TryGetData(trans, out ItemData item) && item.ID == itemID)
            {
                Container[trans]["Name"].TextMeshProUGUI.text = item.GetName();
                break;
            }
        }
    }

    /// <summary>
    /// Vault changes matter only while the vault is shown, and only when the changed type matches
    /// the toggle or "All" is selected.
    /// </summary>
    private void OnInventoryChanged(int itemType)
    {
        if (!InventoryToggle.isOn)
        {
            return;
        }

        if (ItemToggleType == -1 || itemType == ItemToggleType)
        {
            UpdatePropList(false);
        }
    }

    /// <summary>
    /// Backpack changes rebuild the list only under the same type rule, but the load label is
    /// refreshed for any type because any change can alter the weight.
    /// </summary>
    private void OnBackpackChanged(int itemType)
    {
        if (InventoryToggle.isOn)
        {
            return;
        }

        if (ItemToggleType == -1 || itemType == ItemToggleType)
        {
            UpdatePropList(false);
        }

        UpdateCurrentLoad(Chr.IsJoinedSchool());
    }

    /// <summary>
    /// Updates lock icons on the existing rows in place, without rebuilding the list, and only
    /// while the backpack is shown.
    /// </summary>
    private void UpdateLockState(int itemType)
    {
        if (InventoryToggle.isOn)
        {
            return;
        }

        if (ItemToggleType == -1 || itemType == ItemToggleType)
        {
            for (int i = 0; i < OptionalPropItemList.Count; i++)
            {
                var container = Container[OptionalPropItemList.GetItemInList(i)];
                ItemData item;
                if (OptionalPropItemList.TryGetData(container.transform, out item))
                {
                    container["Lock"].Active = ItemModel.Instance.IsItemLocked(item.ID);
                }
            }
        }
    }

    /// <summary>
    /// MaxLoad is set before UpdateCurrentLoad because the colour check compares against it.
    /// Members use the shared backpack maximum, and other characters use their own MaxLoad
    /// property.
    /// </summary>
    private void ShowBackpackLoad()
    {
        if (Chr.IsJoinedSchool())
        {
            MaxLoad = ItemModel.Instance.MaxBackpackLoad;
            Container["MaxLoad"].TextMeshProUGUI.SetText("{0}", MaxLoad);

            UpdateCurrentLoad(true);
        }
        else
        {
            MaxLoad = Chr.GetCurrentValue(CharacterPropertyType.MaxLoad);
            Container["MaxLoad"].TextMeshProUGUI.SetText("{0}", MaxLoad);

            UpdateCurrentLoad(false);
        }
    }

    /// <summary>
    /// isPlayer selects the shared backpack load over the character's own backpack weight. For
    /// example, a load of 120 against 100 turns red, and a load of exactly 100 stays white.
    /// </summary>
    private void UpdateCurrentLoad(bool isPlayer)
    {
        if (isPlayer)
        {
            CurrentLoad = ItemModel.Instance.CurrentBackpackLoad;
            Container["CurrentLoad"].TextMeshProUGUI.SetText("{0}", CurrentLoad);
        }
        else
        {
            CurrentLoad = Chr.GetBackpackWeight();
            Container["CurrentLoad"].TextMeshProUGUI.SetText("{0}", CurrentLoad);
        }
        if (CurrentLoad > MaxLoad)
        {
            Container["CurrentLoad"].TextMeshProUGUI.color = Color.red;
        }
        else
        {
            Container["CurrentLoad"].TextMeshProUGUI.color = Color.white;
        }
    }

    /// <summary>
    /// While batching, a cancel only leaves batch mode and returns false, so the caller keeps the
    /// panel open. A second cancel returns true.
    /// </summary>
    public override bool TryCancel()
    {
        if (BatchMode != 0)
        {
            OnCancelBtn();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Locking is offered only on the backpack view, while dropping is offered on both views.
    /// Outside batch mode, drop is clickable only with Normal access. Lock mode shows only Cancel,
    /// and drop mode shows Confirm and Cancel. Non-members get no batch buttons.
    /// </summary>
    private void UpdateButtons()
    {
        if (Chr.IsJoinedSchool())
        {
            if (BackpackToggle.isOn)
            {
                Container["LockBtn"].Active = true;
                Container["DropBtn"].Active = true;
            }
            else
            {
                Container["LockBtn"].Active = false;
                Container["DropBtn"].Active = true;
            }

            if (BatchMode == 0)
            {
                Container["LockBtn"].Button.interactable = true;
                Container["DropBtn"].Button.interactable = CurUIAccess == UIAccess.Normal;
                Container["ConfirmDropBtn"].Active = false;
                Container["CancelBtn"].Active = false;
            }
            else if (BatchMode == 1)
            {
                Container["LockBtn"].Button.interactable = false;
                Container["DropBtn"].Button.interactable = false;
                Container["ConfirmDropBtn"].Active = false;
                Container["CancelBtn"].Active = true;
            }
            else
            {
                Container["LockBtn"].Button.interactable = false;
                Container["DropBtn"].Button.interactable = false;
                Container["ConfirmDropBtn"].Active = true;
                Container["CancelBtn"].Active = true;
            }
        }
        else
        {
            Container["LockBtn"].Active = false;
            Container["DropBtn"].Active = false;
            Container["ConfirmDropBtn"].Active = false;
            Container["CancelBtn"].Active = false;
        }
    }

    /// <summary>
    /// The list is refreshed without reset so the existing rows show their batch toggles.
    /// </summary>
    private void OnLockBtn()
    {
        BatchMode = 1;
        UpdatePropList(false);
        UpdateButtons();
    }

    private void OnDropBtn()
    {
        BatchMode = 2;
        UpdatePropList(false);
        UpdateButtons();
    }

    private void OnConfirmDropBtn()
    {
        // With nothing selected no prompt is shown.
        if (DropingSet.Count == 0)
        {
            return;
        }

        var callback = new System.Action<bool>((confirm) =>
        {
            if (confirm)
            {
                // Backpack drops record each item, remove it from the backpack, and then either
                // delete it (DestroyOnDrop) or place it on the map at the current location and
                // region, marking the spawned entities. Vault drops only remove the items.
                if (BackpackToggle.isOn)
                {
                    foreach (var itemID in DropingSet)
                    {
                        var item = ItemModel.Instance.GetItemDataByID(itemID);
                        ItemInfo infoItem;
                        ItemModel.Instance.TryGetItemInfo(item.InfoID, out infoItem);

                        ItemUnitInfo infoItemUnit = ItemModel.Instance.GetItemUnitInfo(infoItem.GetProperty(ItemProperty.ItemUnit));
                        var unitText = Singleton<LocalizationManager>.Instance.GetText(infoItemUnit.NameID);

                        {
                            var str = Singleton<LocalizationManager>.Instance.FormatTextID("1444", item.Amount.ToString(), unitText, item.GetName());
                            RecordModel.Instance.AddRecord(CustomColor.Normal, str);
                        }

                        ItemModel.Instance.Inventory[InventoryType.Backpack].RemoveItem(infoItem.Type, item, false);

                        if (infoItem.CheckAttributes(ItemInfoAttributes.DestroyOnDrop))
                        {
                            ItemModel.Instance.DeleteItem(item);
                        }
                        else
                        {
                            //在地图上制造一个道具格子
                            var entityDatas = ItemModel.Instance.DropItemInMap(item, item.Amount, MapModel.Instance.mUserData.LocationID, MapModel.Instance.mUserData.RegionID);
                            foreach (var entityData in entityDatas)
                            {
                                entityData.SetTemporaryValue(EntityTempValue.DropFromCharacter, 1);
                                // The destruct time is the current TotalQuarters plus 48.
                                entityData.SetTemporaryValue(EntityTempValue.DestructTime, TimeModel.Instance.TotalQuarters + 48);
                            }
                        }
                    }
                    UpdateCurrentLoad(true);
                }
                else
                {
                    foreach (var itemID in DropingSet)
                    {
                        var item = ItemModel.Instance.GetItemDataByID(itemID);
                        ItemInfo infoItem;
                        if (ItemModel.Instance.TryGetItemInfo(item.InfoID, out infoItem))
                        {
                            ItemModel.Instance.Inventory[InventoryType.Vault].RemoveItem(infoItem.Type, item);
                        }
                    }
                }

                // BatchMode is not reset, so the panel stays in drop mode with an empty selection
                // after a confirmed drop.
                DropingSet.Clear();
                UpdatePropList(false);
            }
        });
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
        {
            Buttons = PromptButton.Confirm | PromptButton.Cancel,
            Content = Singleton<LocalizationManager>.Instance.GetText("814"),
            Callback = callback
        });
    }

    /// <summary>
    /// Shared by the Cancel button and TryCancel. It leaves batch mode and discards any drop
    /// selection.
    /// </summary>
    private void OnCancelBtn()
    {
        BatchMode = 0;
        DropingSet.Clear();
        UpdatePropList(false);
        UpdateButtons();
    }

    /// <summary>
    /// The options are stored first, so the UpdatePropList call below reads them back under the
    /// same key.
    /// </summary>
    private void OnSortOptionsChanged(List<ItemSortOption> newOptions)
    {
        ItemModel.Instance.Inventory.UpdateSortOptions(m_SorterKey, newOptions);
        UpdatePropList(false);
    }
}
