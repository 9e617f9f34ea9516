/*
 * Lets the player choose characters for a journey, compares the carried weight with their combined
 * load, and confirms. Show builds the character rows, ticks the leader and replays the last-used
 * travel group, whose toggle handler rebuilds mSelectedChrList and syncs the row toggles.
 * m_MaxCapacity is the selected characters' MaxLoad plus the technology "maxload" value, and
 * m_TotalWeight is backpack load plus default travel items; CheckCapacity compares the two after
 * each change. Two dynamic lists show backpack items and default travel items, filtered by type
 * toggles and refreshed by dispatcher events while the panel is shown. OK refuses while the
 * backpack alone is over capacity, otherwise carries default items into the remaining room and
 * passes the selection to the callback given to Show.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Custom;

public class PanelTravelPrepare : PanelBase
{
    /// <summary>
    /// Character rows built by ShowChrList; the group toggle handler changes interactability only
    /// from index 1 upward, leaving row 0 as it is.
    /// </summary>
    public ItemList mChrList;
    public ItemList BackpackTypeList;
    /// <summary>
    /// Paired by position with mUserData.TravelGroups in InitGroupToggleList; ShowChrList indexes
    /// this list by LastGroupID, which the handlers set from group.ID.
    /// </summary>
    public List<CustomToggle> GroupToggles;

    #region Seriallized Fields
    [SerializeField] private ItemList m_ItemTypeList;
    [SerializeField] private DynamicItemList m_BackpackList;
    [SerializeField] private DynamicItemList m_DefaultItemList;
    [SerializeField] private GameObject m_BackpackPanel;
    [SerializeField] private GameObject m_DefaultItemPanel;

    [SerializeField] private GameObject m_OverloadGO;
    [SerializeField] private TextMeshProUGUI m_CurrentWeightText;
    [SerializeField] private TextMeshProUGUI m_MaxCapacityText;
    [SerializeField] private Toggle[] m_PanelToggles;
    #endregion

    /// <summary>
    /// -1 stands for the leading "all" toggle; otherwise a type ID from SortedItemTypeList passed
    /// to CopyValidItemsByTypeTo.
    /// </summary>
    private int m_SelectedBackpackType;
    /// <summary>
    /// -1 for "all", otherwise a parent item type ID passed to GetDefaultTravelItemList.
    /// </summary>
    private int m_SelectedItemType;

    /// <summary>
    /// Taken from args[0] in Show, invoked with the selection on OK, cleared in Hide.
    /// </summary>
    private Action<List<int>> mCallback;
    private const int MaxChrCount = 5;
    /// <summary>
    /// Sum of the selected characters' MaxLoad plus the technology bonus, recomputed by
    /// UpdateMaxCapacityText.
    /// </summary>
    private int m_MaxCapacity;
    /// <summary>
    /// Backpack load plus default travel items weight, recomputed by UpdateTotalWeight.
    /// </summary>
    private int m_TotalWeight;
    private int m_BackpackWeight;
    private int m_DefaultItemsWeight;

    /// <summary>
    /// Taken from the pool in Show and recycled in Hide, so it exists only while the panel is open;
    /// holds the leader's ID plus the chosen companions.
    /// </summary>
    private List<int> mSelectedChrList;
    /// <summary>
    /// Keyed by each row transform's instance ID so the group handler can find which character a
    /// row shows; pooled per Show like the selection.
    /// </summary>
    private Dictionary<int, UIChrItem> UIChrItemMap = null;
    #region Base Methods
    /// <summary>
    /// Runs once per panel: wires both dynamic lists, the buttons and the panel toggles, then
    /// builds the type and group toggles. The backpack panel toggle is set silently and its handler
    /// invoked directly, so the backpack panel starts visible and the default item panel hidden.
    /// </summary>
    public override void Init(params object[] args)
    {
        mChrList.Init();
        m_BackpackList.Init(DynamicItemList.UIDataType.Generic, InitBackpackItem);
        m_BackpackList.onDynamicItemInstantiate = OnBackpackItemInstantiate;

        m_DefaultItemList.Init(DynamicItemList.UIDataType.Generic, InitDefaultItem);
        m_DefaultItemList.onDynamicItemInstantiate = OnDefaultItemInstantiate;

        mContainer["CancelBtn"].SetButtonOnClick(OnCancel);
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtn);
        mContainer["SaveGroupBtn"].SetButtonOnClick(OnSaveGroupBtn);
        mContainer["BackpackBtn"].SetButtonOnClick(OnBackpackBtn);
        mContainer["SettingBtn"].SetButtonOnClick(OnItemSettingBtn);

        m_PanelToggles[0].onValueChanged.AddListener(OnBackpackPanelToggle);
        m_PanelToggles[1].onValueChanged.AddListener(OnDefaultItemPanelToggle);
        m_PanelToggles[0].SetIsOnWithoutNotify(true);
        m_PanelToggles[0].onValueChanged.Invoke(true);

        // A backpack-only overload takes precedence, so at most one line shows: capacity 100,
        // backpack 120 gives the "1949" text; backpack 80 with defaults 30 (total 110) gives the
        // "1950" text.
        Func<PanelBase> overloadCallback = () =>
        {
            var sb = Util.GetStringBuilder();
            if (m_BackpackWeight > m_MaxCapacity)
            {
                sb.AppendLine(Singleton<LocalizationManager>.Instance.GetText("1949"));
            }
            else if (m_TotalWeight > m_MaxCapacity)
            {
                sb.AppendLine(Singleton<LocalizationManager>.Instance.GetText("1950"));
            };
            // The builder is recycled only after ToString has copied its contents out.
            var res = sb.ToString();
            Util.RecycleStringBuiler(sb);
            return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ToolTip , res);
        };
        m_OverloadGO.GetComponent<ToolTip>().InitFixedPositionPanel(PanelEnum.ToolTip, overloadCallback);

        InitBackpackToggles();
        InitItemTypeToggles();
        InitGroupToggleList();
    }

    public override void UnInit()
    {

    }

    /// <summary>
    /// Pools must be taken before ShowChrList, which fills UIChrItemMap and fires the group toggle
    /// that writes mSelectedChrList. Turning on the first toggle of each type list silently and
    /// invoking it by hand sets both filters to -1 ("all") and fills both item lists.
    /// </summary>
    public override void Show(params object[] args)
    {
        mSelectedChrList = ListPool<int>.Get();
        UIChrItemMap = DictionaryPool<int, UIChrItem>.Get();
        // Becomes null when args[0] is not an Action<List<int>>.
        mCallback = args[0] as Action<List<int>>;
        mContainer[BackpackTypeList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        mContainer[BackpackTypeList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        mContainer[m_ItemTypeList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        mContainer[m_ItemTypeList.GetItem(0)].Toggle.onValueChanged.Invoke(true);

        ShowChrList();

        // 显示角色对应的负重信息
        UpdateTotalWeight();
        // The group toggle fired inside ShowChrList already ran CheckCapacity, but with a total
        // weight not yet computed for this Show; repeating the capacity update and check after
        // UpdateTotalWeight gives the right overload state.
        UpdateMaxCapacityText();
        CheckCapacity();

        // Added here and removed in Hide, so backpack and default item changes only reach the
        // panel while it is shown.
        EventDispatcher.AddListener(Events.EventType.TravelPrepare_UpdateBackpack, OnBackpackUpdate);
        EventDispatcher.AddListener(Events.EventType.TravelPrepare_UpdateDefaultItems, OnDefaultItemsUpdate);

        SingletonMonoBehaviour<GuideModel>.Instance.TryGuide(6);
    }

    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// Returns the pooled selection and map; nothing may use them again until the next Show takes
    /// new ones.
    /// </summary>
    public override void Hide()
    {
        ListPool<int>.Recycle(mSelectedChrList);
        DictionaryPool<int, UIChrItem>.Recycle(UIChrItemMap);
        mCallback = null;
        m_BackpackList.ClearList();
        m_DefaultItemList.ClearList();

        EventDispatcher.RemoveListener(Events.EventType.TravelPrepare_UpdateBackpack, OnBackpackUpdate);
        EventDispatcher.RemoveListener(Events.EventType.TravelPrepare_UpdateDefaultItems, OnDefaultItemsUpdate);
    }
    #endregion

    /// <summary>
    /// The loop starts at -1 to make a leading "all" toggle, so n sorted types give n+1 toggles;
    /// three types give toggles for -1 and the three IDs in SortedItemTypeList order.
    /// </summary>
    private void InitBackpackToggles()
    {
        BackpackTypeList.Init();
        for (var i = -1; i < SingletonMonoBehaviour<ItemModel>.Instance.mGameData.SortedItemTypeList.Count; ++i)
        {
            // typeID is declared inside the loop, so each toggle's lambda keeps its own value.
            int typeID = i >= 0 ? SingletonMonoBehaviour<ItemModel>.Instance.mGameData.SortedItemTypeList[i] : -1;
            var trans = mContainer[BackpackTypeList.InstantiateItem()];
            if (i == -1)
            {
                trans["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText);
            }
            else
            {
                var typeInfo = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ItemTypeInfoList[typeID];
                trans["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(typeInfo.NameID);
            }

            trans.SetToggleOnValueChanged(isOn =>
            {
                if (isOn)
                {
                    m_SelectedBackpackType = typeID;
                    UpdateBackpackList();
                }
            });
        }
    }

    /// <summary>
    /// A parent type gets one toggle only if at least one of its sub-types is flagged
    /// isOptionalInPreparation; Contains stops a parent appearing twice when several sub-types
    /// share it.
    /// </summary>
    private void InitItemTypeToggles()
    {
        m_ItemTypeList.Init();
        List<int> typeIDList;
        using (ListPool<int>.Block(out typeIDList))
        {
            typeIDList.Add(-1);
            foreach (var pair in SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ItemSubTypeInfoMap)
            {
                var subInfo = pair.Value;
                if (subInfo.isOptionalInPreparation == false)
                    continue;
                if (!typeIDList.Contains(subInfo.ParentType))
                    typeIDList.Add(subInfo.ParentType);
            }

            // The comparer pins -1 first so the "all" toggle is item 0, which Show relies on;
            // other types follow by SortID.
            typeIDList.Sort((x, y) =>
            {
                if (x == -1)
                    return -1;
                if (y == -1)
                    return 1;
                var a = SingletonMonoBehaviour<ItemModel>.Instance.GetItemTypeInfo(x);
                var b = SingletonMonoBehaviour<ItemModel>.Instance.GetItemTypeInfo(y);
                return a.SortID.CompareTo(b.SortID);
            });

            foreach (var typeID in typeIDList)
            {
                var trans = mContainer[m_ItemTypeList.InstantiateItem()];
                if (typeID == -1)
                {
                    trans["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText);
                }
                else
                {
                    var typeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetItemTypeInfo(typeID);
                    trans["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(typeInfo.NameID);
                }

                trans.SetToggleOnValueChanged(isOn =>
                {
                    if (isOn)
                    {
                        m_SelectedItemType = typeID;
                        UpdateDefaultItemInfoList();
                    }
                });
            }
        }
    }

    /// <summary>
    /// The list is rebuilt first, then weight and overload state follow from the new backpack load.
    /// </summary>
    private void OnBackpackUpdate()
    {
        UpdateBackpackList();
        UpdateTotalWeight();
        CheckCapacity();
    }

    private void OnDefaultItemsUpdate()
    {
        UpdateDefaultItemInfoList();
        UpdateTotalWeight();
        CheckCapacity();
    }

    /// <summary>
    /// The selected type, including -1 for all, is passed straight to the backpack inventory to
    /// pick items.
    /// </summary>
    private void UpdateBackpackList()
    {
        List<ItemData> itemList;
        using (ListPool<ItemData>.Block(out itemList))
        {
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].CopyValidItemsByTypeTo(m_SelectedBackpackType, itemList);
            m_BackpackList.SetDataList(itemList);
            m_BackpackList.UpdateList(true);
        }
    }

    private void UpdateDefaultItemInfoList()
    {
        List<ItemInfo> infoList;
        using (ListPool<ItemInfo>.Block(out infoList))
        {
            SingletonMonoBehaviour<ItemModel>.Instance.GetDefaultTravelItemList(m_SelectedItemType, infoList);
            m_DefaultItemList.SetDataList(infoList);
            m_DefaultItemList.UpdateList(true);
        }
    }

    /// <summary>
    /// The i-th toggle gets TravelGroups[i]; group is captured per iteration so each tooltip and
    /// handler reads its own group.
    /// </summary>
    private void InitGroupToggleList()
    {
        var idx = 0;
        foreach (var toggle in GroupToggles)
        {
            var group = SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.TravelGroups[idx++];
            Func<string> tipCallback = () =>
            {
                var sb = Util.GetStringBuilder();
                // group.ID + 1 makes group 0 display as 1; the leader is listed first, then
                // members that still resolve to a character.
                sb.Append(Singleton<LocalizationManager>.Instance.FormatTextID("1367", (group.ID + 1)));
                var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
                sb.AppendFormat("- {0}\n", leader.GetGroupOrName());
                foreach (var chrID in group.ChrIDList)
                {
                    var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                    if (chr != null)
                    {
                        sb.AppendFormat("- {0}\n", chr.GetGroupOrName());
                    }
                }
                var res = sb.ToString();
                Util.RecycleStringBuiler(sb);
                return res;
            };
            toggle.GetComponent<ToolTip>().Init(PanelEnum.ToolTip, tipCallback);
            // Rebuilds the selection from the group: leader first, then members from last to first
            // so RemoveAt of characters that no longer exist or have left the school does not
            // shift entries still to visit. Members whose work data is not dispatchable stay in
            // the group but are not selected.
            toggle.onValueChanged.AddListener(isOn =>
            {
                if (isOn)
                {
                    SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LastGroupID = group.ID;
                    mSelectedChrList.Clear();
                    mSelectedChrList.Add(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
                    for (int i = group.ChrIDList.Count - 1; i >= 0; i--)
                    {
                        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(group.ChrIDList[i]);

                        if (chr == null || chr.IsJoinedSchool() == false)
                        {
                            group.ChrIDList.RemoveAt(i);
                            continue;
                        }

                        var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chr.ID);
                        if(workData.Dispatchable())
                            mSelectedChrList.Add(chr.ID);
                    }
                    // Toggles are set without notify so the per-character handlers do not add or
                    // remove IDs a second time.
                    for (int i = 0; i < mChrList.Count; ++i)
                    {
                        var t = mChrList.GetItem(i);
                        var instanceID = t.GetInstanceID();
                        if (UIChrItemMap.TryGetValue(instanceID, out var uiChrItem))

                        {
                            var container = mContainer[t];
                            container.Toggle.SetIsOnWithoutNotify(mSelectedChrList.Contains(uiChrItem.ChrID));
                        }
                    }
                    // At five or more selected, rows from index 1 that are off are locked and rows
                    // that are on stay usable; below five every row from index 1 is usable again.
                    if (mSelectedChrList.Count >= MaxChrCount)
                    {
                        for (int i = 1; i < mChrList.Count; ++i)
                        {
                            var tog = mContainer[mChrList.GetItem(i)].Toggle;
                            tog.interactable = tog.isOn;
                        }
                    }
                    else
                    {
                        for (int i = 1; i < mChrList.Count; ++i)
                        {
                            var tog = mContainer[mChrList.GetItem(i)].Toggle;
                            tog.interactable = true;
                        }
                    }

                    UpdateMaxCapacityText();
                    CheckCapacity();
                }
            });
        }
    }
    /// <summary>
    /// Rebuilds the rows from dispatchable characters. The leader's row is set with isOn, which
    /// fires its handler and adds the leader, then locked. The last-used group toggle is replayed
    /// at the end, clearing and rebuilding the selection.
    /// </summary>
    private void ShowChrList()
    {
        mChrList.Clear(true);
        List<int> chrIDList = ListPool<int>.Get();
        SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchableChrList(-1, chrIDList);

        foreach (var chrID in chrIDList)
        {
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            var container = mContainer[mChrList.InstantiateItem()];
            container["Name"].TextMeshProUGUI.text = chr.GetName();
            var instanceID = container.transform.GetInstanceID();
            // Init runs only the first time a row instance appears in this Show's map; ChrID is
            // rewritten every time because a row can show a different character.
            if (!UIChrItemMap.TryGetValue(instanceID, out var uiChrItem))
            {
                uiChrItem = container.GetComponent<UIChrItem>();
                UIChrItemMap[instanceID] = uiChrItem;
                uiChrItem.Init(PanelEnum.DiscipleToolTip);
            }
            uiChrItem.ChrID = chrID;
            
            container["Load"].TextMeshProUGUI.SetText("{0}", chr.GetCurrentValue(CharacterPropertyType.MaxLoad));
            container.Toggle.interactable = true;

            container.SetToggleOnValueChanged(isOn =>
            {
                if (isOn)
                {
                    // An ID is added only while four or fewer are selected; reaching MaxChrCount
                    // locks every row that is off, so the leader plus four picks locks the rest.
                    if (mSelectedChrList.Count <= 4)
                        mSelectedChrList.Add(chrID);
                    if (mSelectedChrList.Count >= MaxChrCount)
                    {
                        for (int i = 0; i < mChrList.Count; ++i)
                        {
                            var tog = mContainer[mChrList.GetItem(i)].Toggle;
                            if (!tog.isOn)
                                tog.interactable = false;
                        }
                    }
                }
                else
                {
                    mSelectedChrList.Remove(chrID);
                    // Dropping back to four or fewer unlocks every row that is off.
                    if (mSelectedChrList.Count <= 4)
                    {
                        for (int i = 0; i < mChrList.Count; ++i)
                        {
                            var tog = mContainer[mChrList.GetItem(i)].Toggle;
                            if (!tog.isOn)
                                tog.interactable = true;
                        }
                    }
                }

                UpdateMaxCapacityText();
                CheckCapacity();
            });

            if (chrID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
            {
                container.Toggle.isOn = true;
                container.Toggle.interactable = false;
            }
        }
        ListPool<int>.Recycle(chrIDList);

        var toggle = GroupToggles[SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LastGroupID];
        toggle.SetIsOnWithoutNotify(true);
        toggle.onValueChanged.Invoke(true);
    }

    /// <summary>
    /// Writes the selection, minus the leader, into the group at LastGroupID; the leader is added
    /// separately whenever a group is applied.
    /// </summary>
    private void OnSaveGroupBtn()
    {
        var group = SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.TravelGroups[SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LastGroupID];
        group.ChrIDList.Clear();
        foreach (var chrID in mSelectedChrList)
        {
            if (chrID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
                continue;
            group.ChrIDList.Add(chrID);
        }
    }

    /// <summary>
    /// Only a backpack over capacity blocks confirmation; default items are carried into the room
    /// left, e.g. capacity 100 and backpack 70 passes 30.
    /// </summary>
    private void OnOKBtn()
    {
        if (m_BackpackWeight > m_MaxCapacity)
        {
            var text = Singleton<LocalizationManager>.Instance.GetText(ConstText.BackpackOverload);
            EventDispatcher.Broadcast("Record.AddFloatText", text);
            return;
        }

        SingletonMonoBehaviour<ItemModel>.Instance.CarryDefaultTravelItems(m_MaxCapacity - m_BackpackWeight);
        mCallback(mSelectedChrList);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    private void UpdateTotalWeight()
    {
        m_BackpackWeight = SingletonMonoBehaviour<ItemModel>.Instance.CurrentBackpackLoad;
        m_DefaultItemsWeight = SingletonMonoBehaviour<ItemModel>.Instance.GetDefaultTravelItemsWeight();
        m_TotalWeight = m_BackpackWeight + m_DefaultItemsWeight;
        m_CurrentWeightText.SetText("{0}", m_TotalWeight);
    }

    /// <summary>
    /// Two characters with MaxLoad 40 and 35 plus a technology bonus of 10 give 85.
    /// </summary>
    private void UpdateMaxCapacityText()
    {
        m_MaxCapacity = 0;
        foreach (var chrID in mSelectedChrList)
        {
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            m_MaxCapacity += chr.GetCurrentValue(CharacterPropertyType.MaxLoad);
        }
        // 取上科技 load
        m_MaxCapacity += (int)SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("maxload");
        m_MaxCapacityText.SetText("{0}", m_MaxCapacity);
    }

    /// <summary>
    /// Strictly greater, so weight equal to capacity counts as fine.
    /// </summary>
    private void CheckCapacity()
    {
        if (m_TotalWeight > m_MaxCapacity)
        {
            m_CurrentWeightText.color = Color.red;
            m_OverloadGO.SetActive(true);
        }
        else
        {
            m_CurrentWeightText.color = Color.white;
            m_OverloadGO.SetActive(false);
        }
    }

    /// <summary>
    /// Fills a reused backpack row; if the index has no data the row keeps what it showed before.
    /// </summary>
    private void InitBackpackItem(Transform trans, int index)
    {
        var container = mContainer[trans];
        if (!m_BackpackList.TryGetData<ItemData>(index, out var item))
            return;
        container["Name"].TextMeshProUGUI.text = item.GetName();
        item.SetAmountText(container["Amount"].TextMeshProUGUI);
        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.InfoID, out var itemInfo);
        SingletonMonoBehaviour<ItemModel>.Instance.SetItemIcon(itemInfo, item, container["Quality"].Image);
        container["Lock"].Active = SingletonMonoBehaviour<ItemModel>.Instance.IsItemLocked(item.ID);
    }

    /// <summary>
    /// Runs once per created row. Both handlers look up the row's index and item when fired, so
    /// they follow whatever item the row currently shows.
    /// </summary>
    private void OnBackpackItemInstantiate(Transform transform)
    {
        var container = mContainer[transform];

        Func<PanelBase> callback = () =>
        {
            if (!m_BackpackList.TryGetItemIndex(transform, out var index))
                return null;
            if (!m_BackpackList.TryGetData<ItemData>(index, out var item))
                return null;
            
            var args = ItemDetailUIArgs.Get();
            args.Item = item;
            args.EnableAltKey = true;
            // The tip text differs by lock state.
            if (!SingletonMonoBehaviour<ItemModel>.Instance.IsItemLocked(item.ID))
            {
                args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1934"));
            }
            else
            {
                args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1935"));
            }
            return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
        };
        container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, callback);
        // Flips the lock, updates the lock icon and refreshes the tooltip so its lock tip matches
        // the new state.
        container["button"].SetButtonOnClick(() =>
        {
            if (!m_BackpackList.TryGetItemIndex(transform, out var index))
                return;
            if (!m_BackpackList.TryGetData<ItemData>(index, out var item))
                return;
            SingletonMonoBehaviour<ItemModel>.Instance.SetItemLocked(item.ID,
                !SingletonMonoBehaviour<ItemModel>.Instance.IsItemLocked(item.ID));
            container["Lock"].Active = SingletonMonoBehaviour<ItemModel>.Instance.IsItemLocked(item.ID);
            container.ToolTip.Refresh();
        });
    }

    /// <summary>
    /// cost is the amount the item would carry, count is what the vault holds; with cost 10 and
    /// count 6 the warning shows and its tooltip formats 6 into the "1948" text.
    /// </summary>
    private void InitDefaultItem(Transform trans, int index)
    {
        var container = mContainer[trans];
        if (!m_DefaultItemList.TryGetData<ItemInfo>(index, out var itemInfo))
            return;
        container["Name"].TextMeshProUGUI.text = itemInfo.GetText("Name");
        var cost = SingletonMonoBehaviour<ItemModel>.Instance.GetDefaultTravelItemAmount(itemInfo.ID);
        var count = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].GetItemAmount(itemInfo.ID);
        Singleton<LocalizationManager>.Instance.FormatNumberWithChineseUnit(container["Amount"].TextMeshProUGUI, cost);
        if (count < cost)
        {
            container["warn"].Active = true;
            container["warn"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, Singleton<LocalizationManager>.Instance.FormatTextID("1948", count.ToString()));
        }
        else
        {
            container["warn"].Active = false;
        }
    }

    /// <summary>
    /// Same lookup-at-fire pattern as the backpack rows, showing item info instead of an owned
    /// item.
    /// </summary>
    private void OnDefaultItemInstantiate(Transform transform)
    {
        var container = mContainer[transform];
        Func<PanelBase> callback = () =>
        {
            if (!m_DefaultItemList.TryGetItemIndex(transform, out var index))
                return null;
            if (!m_DefaultItemList.TryGetData<ItemInfo>(index, out var item))
                return null;
            var args = ItemDetailUIArgs.Get();
            args.Info = item;
            args.EnableAltKey = true;
            return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
        };
        container["bg"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, callback);
    }

    private void OnBackpackBtn()
    {
        // The backpack panel receives the current capacity as its argument.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.BackpackPrepare, m_MaxCapacity);
    }

    private void OnItemSettingBtn()
    {
        // The default items panel receives the backpack weight and capacity, from which the room
        // left follows.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.DefaultTravelItems, m_BackpackWeight, m_MaxCapacity);
    }

    /// <summary>
    /// The confirm key follows the same path as the OK button, including the overload check.
    /// </summary>
    public override void OnConfirm()
    {
        OnOKBtn();
    }

    /// <summary>
    /// Only the on event acts, so the other toggle's off event does not hide the panel just shown.
    /// </summary>
    private void OnBackpackPanelToggle(bool isOn)
    {
        if (isOn)
        {
            m_BackpackPanel.SetActive(true);
            m_DefaultItemPanel.SetActive(false);
        }
    }

    private void OnDefaultItemPanelToggle(bool isOn)
    {
        if (isOn)
        {
            m_BackpackPanel.SetActive(false);
            m_DefaultItemPanel.SetActive(true);
        }
    }
}
