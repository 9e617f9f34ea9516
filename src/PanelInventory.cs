/*
 * Lists the vault's items in a scrolling list, narrowed by an item-type toggle row and a filter UI
 * and ordered by sort options stored under one key, and offers a batch drop mode with a checkbox
 * per row. Init runs once: it wires the buttons, builds the toggles and takes a pooled row-to-item
 * map and drop set. Show takes two pooled lists and a filter, then fires the all-types toggle,
 * which builds the list. Every refresh goes through UpdateInventoryList, and InitInventory binds
 * each row from its result. Hide returns the per-show objects, and UnInit returns the rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PanelInventory : PanelBase
{
    public ItemList InventoryItemList;
    public ItemList mTogglesList;

    public ItemFilterUI InventoryFilterUI;
    public ItemSorterUI SorterUI;
    
    private ItemFilter InventoryFilter;

    /// <summary>
    /// Per-show pooled lists: InventoryList holds the valid vault items of the selected type after
    /// sorting, and ShowingInventoryList holds the subset that passes the filter; its indexes are
    /// InventoryItemList's row indexes.
    /// </summary>
    private List<int> InventoryList;  // reuse list to avoid garbage
    private List<int> ShowingInventoryList;
    private int SelectedPropType;  // 筛选属性用
    private Dictionary<int, int> UIItemIDMap;  // 界面上的Item和ItemID的关系，用于刷新时保持原始朝向
    
    private ItemData SelectedItem;
    private bool IsBatchMode = false;

    /// <summary>
    /// Item IDs ticked for dropping in batch mode, filled by the row checkboxes; emptied on Hide,
    /// on cancel and after a confirmed drop.
    /// </summary>
    private HashSet<int> DropingSet;

    private const string m_SorterKey = "inventory";


    public override void Init(params object[] args)
    {
        // The map and drop set are taken once here and returned only in UnInit; Hide does not
        // clear the map, so handlers attached to a row earlier keep resolving through it.
        UIItemIDMap = DictionaryPool<int, int>.Get();
        InventoryItemList.Init(InitInventory);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["BackpackBtn"].SetButtonOnClick(OnBackpackBtn);
        mContainer["AllCollectBtn"].SetButtonOnClick(OnCollectBtn);
        mContainer["DropBtn"].SetButtonOnClick(OnDropBtn);
        mContainer["ConfirmDropBtn"].SetButtonOnClick(OnConfirmDropBtn);
        mContainer["CancelBtn"].SetButtonOnClick(OnCancelBtn);
        DropingSet = HashSetPool<int>.Get();
        InitToggles();

        InventoryFilterUI.Init(() => {
            UpdateInventoryList(true);
        });
        SorterUI.Init(RuntimeLayer, OnSortOptionsChanged);
    }

    public override void Show(params object[] args)
    {
        IsBatchMode = false;
        // Fresh pooled lists for each show; Hide recycles them, so UpdateInventoryList relies on
        // running between Show and Hide.
        InventoryList = ListPool<int>.Get();
        ShowingInventoryList = ListPool<int>.Get();

        // The filter is fetched here and returned in Hide; the toggle lambdas from InitToggles
        // write to it, so they only work after this point.
        InventoryFilter = ItemModel.Instance.GetItemFilter();
        InventoryFilter.ItemType = SelectedPropType;
        InventoryFilterUI.SetData(InventoryFilter, RuntimeLayer);

        SorterUI.SetData(m_SorterKey);

        // The all-types toggle is set silently and its handler is then invoked directly. That
        // handler sets type -1 and rebuilds with reset true, which setting the toggle without
        // notify would not run.
        mContainer[mTogglesList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        mContainer[mTogglesList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        UpdateButtons();

        // Paired with the RemoveListener call in Hide.
        EventDispatcher.AddListener<int>("Inventory.OnInventoryChanged", OnInventoryChanged);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        DropingSet.Clear();

        ItemModel.Instance.RecycleItemFilter(InventoryFilter);
        ResetPropToggles();

        // The row count drops to zero before both lists go back to the pool.
        InventoryItemList.SetDynamicTotalCount(0, true);
        ListPool<int>.Recycle(InventoryList);
        ListPool<int>.Recycle(ShowingInventoryList);

        EventDispatcher.RemoveListener<int>("Inventory.OnInventoryChanged", OnInventoryChanged);
    }

    public override void UnInit()
    {
        DictionaryPool<int, int>.Recycle(UIItemIDMap);
        HashSetPool<int>.Recycle(DropingSet);
    }

    #region Toggle
    // 针对物品类型的Toggle
    private void InitToggles()
    {
        mTogglesList.Init();
        //添加所有类型
        TransformContainer go = mContainer[mTogglesList.InstantiateItem()];
        go["Name"].TextMeshProUGUI.text = LocalizationManager.Instance.GetText(ConstText.AllText);
        go.SetToggleOnValueChanged((isOn) =>
        {
            if (isOn)
            {
                // -1 marks the all-types entry; OnInventoryChanged treats -1 as matching any
                // changed type.
                SelectedPropType = -1;
                InventoryFilter.ItemType = -1;
                UpdateInventoryList(true);
            }
        });
        
        for(int i = 0; i < ItemModel.Instance.mGameData.SortedItemTypeList.Count; i++)
        {
            TransformContainer transformContainer = mContainer[mTogglesList.InstantiateItem()];
            // typeID is declared inside the loop body, so each toggle's lambda captures its own
            // type rather than the shared loop counter.
            int typeID = ItemModel.Instance.mGameData.SortedItemTypeList[i];
            ItemTypeInfo itemTypeInfo = ItemModel.Instance.mGameData.ItemTypeInfoList[typeID];
            transformContainer["Name"].TextMeshProUGUI.text = LocalizationManager.Instance.GetText(itemTypeInfo.NameID);
            transformContainer.SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    SelectedPropType = typeID;
                    InventoryFilter.ItemType = typeID;
                    UpdateInventoryList(true);
                }
            });
        }
    }

    private void ResetPropToggles()
    {
        if (mTogglesList.Count > 0)
        {
            // Restored without notify, so no rebuild runs while hiding; the next Show fires this
            // toggle's handler itself.
            mContainer[mTogglesList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
            SelectedPropType = -1;
        }
    }
    #endregion

    #region Inventory
    // 更新背包
    private void UpdateInventoryList(bool reset)
    {
        // Both lists are emptied first, so a type with no valid vault items ends with count 0 and
        // skips sorting and filtering.
        ShowingInventoryList.Clear();
        InventoryList.Clear();
        ItemModel.Instance.Inventory[InventoryType.Vault].CopyValidItemsByTypeTo(SelectedPropType, InventoryList);
        if (InventoryList.Count > 0)
        {
            // Reads the options under the same key OnSortOptionsChanged writes, so a sorter change
            // applies on the very next rebuild.
            var options = ItemModel.Instance.Inventory.GetSortOptions(m_SorterKey);
            ItemSorter.Sort(InventoryList, options);
            InventoryFilter.Apply(InventoryList, ShowingInventoryList);
        }
  
        // reset is true after a type or filter change and false for the in-place refreshes:
        // inventory events, batch mode switches, drops and sorting.
        InventoryItemList.SetDynamicTotalCount(ShowingInventoryList.Count, reset);
    }

    private void InitInventory(Transform trans, int index)
    {
        var transContainer = mContainer[trans];
        // index is a row index into ShowingInventoryList, bounded by the count UpdateInventoryList
        // last set.
        ItemData itemData = ItemModel.Instance.GetItemDataByID(ShowingInventoryList[index]);
        transContainer["Name"].TextMeshProUGUI.text = itemData.GetName();
        itemData.SetAmountText(transContainer["Amount"].TextMeshProUGUI);

        ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out ItemInfo itemInfo);
        ItemModel.Instance.SetItemIcon(itemInfo, itemData, transContainer["Quality"].Image);
        
        if (IsBatchMode)
        {
            transContainer["Toggle"].Active = true;
            // NotDisposable items show a checkbox that cannot be ticked; the tick state comes from
            // DropingSet, so a row bound again shows the same selection.
            transContainer["Toggle"].Toggle.interactable = !itemInfo.CheckAttributes(ItemInfoAttributes.NotDisposable);
            transContainer["Toggle"].Toggle.SetIsOnWithoutNotify(DropingSet.Contains(itemData.ID));
        }
        else
        {
            transContainer["Toggle"].Active = false;
        }

        // Rows are keyed by their transform's instance ID. Handlers are attached only the first
        // time a row is seen, and each looks up the row's current item when it fires. Example: row
        // 1234 first shows item 7 and later item 9; its handlers stay, the map entry becomes 9,
        // and a click then opens item 9.
        int hashID = transContainer.transform.GetInstanceID();
        
        if (!UIItemIDMap.ContainsKey(hashID))
        {
            // update button
            transContainer["button"].SetButtonOnClick(() =>
            {
                if (UIItemIDMap.TryGetValue(hashID, out int itemID))
                {
                    // Stores the clicked item and opens the pop menu anchored to this row within
                    // PropsRoot.
                    SelectedItem = ItemModel.Instance.GetItemDataByID(itemID);
                    PanelItemPopMenu.SetArgs(SelectedItem, null, false);
                    UIManager.Instance.OpenUnique(PanelEnum.ItemPopMenu, transContainer.rectTransform, mContainer["PropsRoot"].rectTransform);
                }
            });
            
            // update toolTips
            Func<PanelBase> action = () => {
                if (UIItemIDMap.TryGetValue(hashID, out int itemID))
                {
                    ItemData itemData = ItemModel.Instance.GetItemDataByID(itemID);
                    // Args come from the ItemDetailUIArgs pool; ChrID stays at -1, and only the
                    // item and the Alt-key flag are set.
                    var args = ItemDetailUIArgs.Get();
                    args.Item = itemData;
                    args.EnableAltKey = true;
                    PanelBase panel = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                    return panel;
                }

                // With no mapped item, null is returned and no detail panel opens.
                return null;
            };

            transContainer.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, action);
            
            // update toggle
            transContainer["Toggle"].SetToggleOnValueChanged((isOn) =>
            {
                if (!UIItemIDMap.TryGetValue(hashID, out int itemID))
                {
                    // A checkbox event for a row that is not yet mapped changes nothing.
                    return;
                }
                
                if (isOn)
                {
                    DropingSet.Add(itemID);
                }
                else
                {
                    DropingSet.Remove(itemID);
                }
            });
        }

        // Runs on every bind, after the first-time handler setup, so the row always maps to the
        // item it now shows.
        UIItemIDMap[hashID] = itemData.ID;
    }
    #endregion

    #region Callbacks
    private void OnBackpackBtn()
    {
        // Looks up the leader character's work data; the dispatch check below ends the handler
        // with a float text instead of opening the panel.
        WorkData workData= SchoolModel.Instance.GetWorkData(CharacterModel.Instance.mUserData.LeaderChrID);
        if (workData.Dispatch == DispatchType.Travel)
        {
            //旅行中不能打开背包
            RecordModel.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("1819"));
            return;
        }
        // The backpack prepare panel receives the maximum backpack load as its argument.
        UIManager.Instance.OpenUnique(PanelEnum.BackpackPrepare,ItemModel.Instance.MaxBackpackLoad);
    }

    private void OnCollectBtn()
    {
        // Books are first copied into a pooled list, so consuming vault items inside the loop does
        // not change the list being walked.
        using (ListPool<ItemData>.Block(out var itemList))
        {
            ItemModel.Instance.Inventory[InventoryType.Vault].CopyValidItemsByTypeTo((int)ItemType.Book, itemList);
        
            foreach (var itemData in itemList)
            {
                // Tries only books that can be collected and are not yet collected; one copy
                // leaves the vault, with no message shown, only when Collect reports success.
                if (itemData.CheckCollectable() && !itemData.CheckCollected())
                {
                    if (itemData.Collect(false))
                    {
                        ItemModel.Instance.Inventory.ConsumeItemByDataID(InventoryType.Vault, itemData.ID, 1, MsgShowType.None);
                        
                    }
                }
            }
        }
    }

    private void UpdateButtons()
    {
        // Batch mode shows only Confirm and Cancel; normal mode shows the other three buttons.
        if (IsBatchMode)
        {
            mContainer["AllCollectBtn"].Active = false;
            mContainer["BackpackBtn"].Active = false;
            mContainer["DropBtn"].Active = false;
            mContainer["ConfirmDropBtn"].Active = true;
            mContainer["CancelBtn"].Active = true;
        }
        else
        {
            mContainer["AllCollectBtn"].Active = true;
            mContainer["BackpackBtn"].Active = true;
            mContainer["DropBtn"].Active = true;
            mContainer["ConfirmDropBtn"].Active = false;
            mContainer["CancelBtn"].Active = false;
        }
    }

    private void OnInventoryChanged(int itemType)
    {
        // In the all-types view any change refreshes; otherwise only a change to the selected type
        // does, without resetting the list.
        if (SelectedPropType == -1 || itemType == SelectedPropType)
        {
            UpdateInventoryList(false);
        }
    }

    public override void OnCancel()
    {
        // In batch mode the close or back action leaves batch mode instead of closing the panel.
        if (IsBatchMode)
        {
            OnCancelBtn();
            return;
        }
        
        base.OnCancel();
    }
    
    private void OnDropBtn()
    {
        IsBatchMode = true;

        // Rebuilds after the flag flips, since InitInventory reads IsBatchMode when binding each
        // row.
        UpdateInventoryList(false);
        UpdateButtons();
    }

    private void OnConfirmDropBtn()
    {
        // With nothing ticked, no prompt opens.
        if (DropingSet.Count == 0)
        {
            return;
        }
        
        Action<bool> callback = (confirm) =>
        {
            if (confirm)
            {
                // Each ticked ID is removed from the vault under the type from its ItemInfo; IDs
                // whose info lookup fails are skipped.
                foreach (var itemID in DropingSet)
                {
                    ItemData itemData = ItemModel.Instance.GetItemDataByID(itemID);
                    if (ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo))
                    {
                        ItemModel.Instance.Inventory[InventoryType.Vault].RemoveItem(itemInfo.Type, itemData);
                    }
                }
                
                // The panel stays in batch mode after a drop; only the set is emptied and the list
                // rebuilt.
                DropingSet.Clear();
                UpdateInventoryList(false);
            }
        };
        
        // Opens an OK/Cancel prompt; the callback receives the player's choice.
        UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
        {
            Buttons = PromptButton.OK | PromptButton.Cancel,
            Content = LocalizationManager.Instance.GetText("814"),
            Callback = callback,
        });
    }

    private void OnCancelBtn()
    {
        IsBatchMode = false;
        // Leaving batch mode discards every tick.
        DropingSet.Clear();
        
        UpdateInventoryList(false);
        UpdateButtons();
    }

    private void OnSortOptionsChanged(List<ItemSortOption> newOptions)
    {
        // Stores the new options under the shared key; the rebuild below reads them back.
        ItemModel.Instance.Inventory.UpdateSortOptions(m_SorterKey, newOptions);
        UpdateInventoryList(false);
    }
    #endregion
}
