/*
 * Drives a gem-socketing panel: it gathers socketable equipment worn by in-school characters or
 * held in the vault into a virtual list, lets the player select one piece, shows up to three
 * socket slots for it, and commits or strips gems. Show resets the filter and selection, then
 * UpdateEnchaseEquipmentList fills ItemDataList and calls UpdateInfo, which rebuilds
 * EnchaseDataList from the selected item before redrawing the slots. Slot buttons only stage a gem
 * item ID in EnchaseDataList; OnEnchaseBtn writes staged gems into the item and consumes them from
 * the vault. OnResetBtn strips every gem after a confirmation prompt and charges reforge material.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class PanelEnchase : PanelBase
{
    /// <summary>
    /// State of one socket slot: InfoID is a gem already set in the item, ItemID is a gem item
    /// staged but not yet committed (-1 when none), and Available says whether the item's quality
    /// opens this slot.
    /// </summary>
    private class EnchaseData
    {
        public int Index;
        public string InfoID;
        public int ItemID;
        public bool Available;
    }

    public ItemList EquipTypeToggleList;

    public ItemList EquipItemList;

    public ItemList HoleItemList;

    public TextMeshProUGUI CostText;

    /// <summary>
    /// -1 means no type filter; any other value is an equipment type ID taken from the toggle list.
    /// </summary>
    private int CurEquipType;

    /// <summary>
    /// -1 means nothing is selected; UpdateEnchaseEquipmentList then picks the first listed item,
    /// if there is one.
    /// </summary>
    private int SelectedItemId;

    /// <summary>
    /// Taken from the pool in Show and returned in Hide, so it exists only while the panel is
    /// shown; its indices are the row indices passed to InitEnchaseItem.
    /// </summary>
    private List<ItemData> ItemDataList;

    /// <summary>
    /// Lives from Init to UnInit and holds one entry per slot, in the same order as the
    /// HoleItemList children, so slot index i maps to entry i.
    /// </summary>
    private List<EnchaseData> EnchaseDataList;

    public override void Init(params object[] args)
    {
        // Must be obtained before InitEnchaseHoles, which appends the slot entries to it.
        EnchaseDataList = ListPool<EnchaseData>.Get();

        EquipItemList.Init(InitEnchaseItem);
        // Int UI data lets each row store the item ID it currently shows, keyed by the row's
        // instance ID, so click handlers find the right item after rows are reused.
        EquipItemList.InitUIData(ItemList.UIDataType.Int);

        InitEnchaseHoles();
        InitEquipTypeToggles();

        mContainer["EnchaseBtn"].SetButtonOnClick(OnEnchaseBtn);
        mContainer["ResetBtn"].SetButtonOnClick(OnResetBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void UnInit()
    {
        ListPool<EnchaseData>.Recycle(EnchaseDataList);
    }

    public override void Show(params object[] args)
    {
        ItemDataList = ListPool<ItemData>.Get();
        CurEquipType = -1;
        SelectedItemId = -1;

        // The first toggle is the -1 entry; setting it without notify avoids running its handler,
        // and the explicit refresh below runs instead with CurEquipType already -1.
        Container[EquipTypeToggleList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        UpdateEnchaseEquipmentList(true);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        // Empties the list view before ItemDataList goes back to the pool.
        EquipItemList.SetDynamicTotalCount(0, false);
        ListPool<ItemData>.Recycle(ItemDataList);
    }

    private void InitEquipTypeToggles()
    {
        EquipTypeToggleList.Init(null);

        // Collects the equipment types that allow socketing, ordered by SortID.
        using (ListPool<EquipmentTypeInfo>.Block(out List<EquipmentTypeInfo> typeInfos))
        {
            foreach (var typeInfo in SingletonMonoBehaviour<ItemModel>.Instance.mGameData.equipmentTypeInfos)
            {
                if (typeInfo.CanEnchase)
                {
                    typeInfos.Add(typeInfo);
                }
            }
            typeInfos.Sort((item1, item2) =>
            { return item1.SortID.CompareTo(item2.SortID); });

            // Starting at -1 adds a leading entry with type -1 that turns filtering off; with
            // types A (SortID 2) and B (SortID 1), toggles are created as -1, B, A.
            for (int i = -1; i < typeInfos.Count; i++)
            {
                // Declared inside the loop so each lambda captures its own type ID; capturing the
                // shared loop variable i would give every toggle its final value.
                var equipType = (i == -1) ? -1 : typeInfos[i].ID;

                var curContainer = Container[EquipTypeToggleList.InstantiateItem()];
                curContainer["Name"].TextMeshProUGUI.text =
                    (i == -1) ? "全部" : Singleton<LocalizationManager>.Instance.GetText(typeInfos[i].nameID);
                // Only the toggle being switched on acts; the selection resets because the
                // previous item may not pass the new filter.
                curContainer.SetToggleOnValueChanged((isOn) =>
                {
                    if (isOn)
                    {
                        CurEquipType = equipType;
                        SelectedItemId = -1;
                        UpdateEnchaseEquipmentList(true);
                    }
                });
            }
        }
    }

    void InitEnchaseHoles()
    {
        HoleItemList.Init(null);
        // Three fixed slots; UpdateInfo and UpdateHolesUI also loop exactly three times, so these
        // counts must change together.
        for (int i = 0; i < 3; i++)
        {
            // Both closures below capture this entry, so a slot's buttons always edit their own
            // slot.
            var enchaseData = new EnchaseData() { Index = i, InfoID = null, ItemID = -1 };
            EnchaseDataList.Add(enchaseData);

            var holeContainer = mContainer[HoleItemList.InstantiateItem()];
            holeContainer["ItemBtn"].SetButtonOnClick(() =>
            {
                // Counts how many of each gem item are already staged across all slots; gem item
                // 42 staged in slots 0 and 2 gives {42: 2}. The counts go to the selector with the
                // callback.
                using (DictionaryPool<int, int>.Block(out var usedGemAmounts))
                {
                    foreach (var data in EnchaseDataList)
                    {
                        if (data.ItemID >= 0)
                        {
                            // TryGetValue leaves amount at 0 when the key is missing, so the first
                            // occurrence stores 1.
                            usedGemAmounts.TryGetValue(data.ItemID, out var amount);
                            usedGemAmounts[data.ItemID] = amount + 1;
                        }
                    }

                    // Only stages the chosen gem and redraws; the equipment itself is unchanged
                    // until OnEnchaseBtn.
                    System.Action<int> onSelectGemFunc = (itemId) =>
                    {
                        enchaseData.ItemID = itemId;
                        UpdateHolesUI();
                    };
                    // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so
                    // index 2 anchors the selector at the button's top-right corner, converted to
                    // screen space with no camera.
                    holeContainer["ItemBtn"].rectTransform.GetWorldCorners(GlobalManager.Corners);
                    var pos = RectTransformUtility.WorldToScreenPoint(null, GlobalManager.Corners[2]);
                    // Arguments are set before the panel is opened so it can read them.
                    PanelSelectGem.SetArgs(pos, usedGemAmounts, onSelectGemFunc);
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectGem);
                }
            });
            // Unstages the slot's gem; UpdateHoleUI shows this button only for staged gems.
            holeContainer["ClearBtn"].SetButtonOnClick(() =>
            {
                enchaseData.InfoID = null;
                enchaseData.ItemID = -1;
                UpdateHolesUI();
            });
        }
    }

    //重置选中精炼品，更新可精炼的装备列表
    void UpdateEnchaseEquipmentList(bool resetPos)
    {
        // Rebuilt from scratch on every show and on every filter change.
        ItemDataList.Clear();

        var playerIdList = SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList;
        foreach (var playerId in playerIdList)
        {
            var character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(playerId);
            // Only characters for which IsInSchool returns true contribute their equipment.
            if (!character.IsInSchool())
                continue;

            foreach (var kv in character.EquipMap)
            {
                var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(kv.Value);
                // Stamps the wearer so the row can show its equipped marker; vault items have this
                // property removed below so a stale wearer is not shown.
                itemData.SetProperty(ItemProperty.WearerID, (int)playerId);

                // Passes when there is no filter or the item info's type equals the filter, and in
                // either case the item must be gem socketable.
                if ((CurEquipType == -1 || (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo)
                    && itemInfo.GetEquipType() == CurEquipType)) && itemData.IsGemSocketable())
                {
                    ItemDataList.Add(itemData);
                }
            }
        }

        var storageItems = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault]
            .GetInventoryList((int)ItemType.Equipment);
        foreach (var dataID in storageItems)
        {
            var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(dataID);
            // Vault IDs with no item data are skipped.
            if (itemData == null)
            {
                continue;
            }
            itemData.RemoveProperty(ItemProperty.WearerID);

            if ((CurEquipType == -1 || (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo)
                    && itemInfo.GetEquipType() == CurEquipType)) && itemData.IsGemSocketable())
            {
                ItemDataList.Add(itemData);
            }
        }

        // The count drives how many rows exist; each row is filled lazily by InitEnchaseItem.
        EquipItemList.SetDynamicTotalCount(ItemDataList.Count, resetPos);
        // An existing selection is kept; otherwise the first entry is chosen. With an empty list
        // the selection stays -1 and UpdateInfo disables every slot.
        if (SelectedItemId == -1 && ItemDataList.Count > 0)
        {
            SelectedItemId = ItemDataList[0].ID;
        }

        UpdateInfo();
    }

    /// <summary>
    /// After sockets change, rewrites the slot-count text of the selected item's row only, stopping
    /// at the first match; if that row is not among the current rows nothing changes until
    /// InitEnchaseItem rebuilds it.
    /// </summary>
    void RefreshSelectedItemUI()
    {
        for (int i = 0; i < EquipItemList.Count; i++)
        {
            var trans = EquipItemList.GetItemInList(i);
            var instanceId = trans.GetInstanceID();

            if (EquipItemList.TryGetIntUIData(instanceId, out int itemId)
                && itemId == SelectedItemId)
            {
                var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(SelectedItemId);

                var qualityLevel = itemData.GetProperty(ItemProperty.Quality);
                var qualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(qualityLevel);
                var holes = qualityInfo.EnchaseHoleCount;
                var enchases = itemData.EnchaseList?.Count ?? 0;

                var amount = Custom.Util.GetStringBuilder();
                // One symbol per hole, the first kind for socketed holes: 3 holes and 1 gem append
                // "1932" once, then "1933" twice.
                for (int j = 0; j < holes; j++)
                {
                    if (j < enchases)
                        amount.Append(Singleton<LocalizationManager>.Instance.GetText("1932"));
                    else
                        amount.Append(Singleton<LocalizationManager>.Instance.GetText("1933"));
                }
                mContainer[trans]["Amount"].TextMeshProUGUI.SetText(amount);
                Custom.Util.RecycleStringBuiler(amount);
                break;
            }
        }
    }

    //可精炼装备信息显示
    void InitEnchaseItem(Transform trans, int index)
    {
        // Reads ItemDataList by row index, so the list must be filled before SetDynamicTotalCount.
        var itemData = ItemDataList[index];
        var container = mContainer[trans];
        int instanceId = trans.GetInstanceID();

        container["Name"].TextMeshProUGUI.text = itemData.GetName();

        //孔数
        var qualityLevel = itemData.GetProperty(ItemProperty.Quality);
        var qualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(qualityLevel);
        var holes = qualityInfo.EnchaseHoleCount;
        var enchases = itemData.EnchaseList?.Count ?? 0;

        var amount = Custom.Util.GetStringBuilder();
        for (int i = 0; i < holes; i++)
        {
            if (i < enchases)
                amount.Append(Singleton<LocalizationManager>.Instance.GetText("1932"));
            else
                amount.Append(Singleton<LocalizationManager>.Instance.GetText("1933"));
        }
        container["Amount"].TextMeshProUGUI.SetText(amount);
        Custom.Util.RecycleStringBuiler(amount);

        var wearerId = itemData.GetProperty(ItemProperty.WearerID);
        // The equipped marker shows when WearerID is zero or more.
        container["Equiped"].Active = wearerId >= 0;

        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo);
        SingletonMonoBehaviour<ItemModel>.Instance.SetItemIcon(itemInfo, itemData, container["Quality"].Image);

        // Recomputed on every bind because a reused row may now show a different item.
        container["Checkmark"].Image.enabled = SelectedItemId == itemData.ID;

        // The click handler is added only the first time this row gets UI data; it reads the item
        // ID at click time, so a reused row selects whatever item it shows now.
        if (!EquipItemList.ContainsUIData(instanceId))
        {
            container["button"].SetButtonOnClick(() =>
            {
                if (EquipItemList.TryGetIntUIData(instanceId, out var itemId))
                {
                    if (SelectedItemId != itemId)
                    {
                        SelectedItemId = itemId;
                        // Clears every row's checkmark, then sets this row's.
                        SetItemTogglesOff();
                        container["Checkmark"].Image.enabled = true;
                        UpdateInfo();
                    }
                }
            });
        }

        // Rebuilt on every bind so the tooltip follows the row's current item.
        System.Func<PanelBase> itemDetailFunc = () =>
        {
            var arg = ItemDetailUIArgs.Get();
            arg.Item = itemData;
            arg.EnableAltKey = true;
            var panel = SingletonMonoBehaviour<UIManager>.Instance
                .OpenUnique(PanelEnum.ItemDetail, arg);
            return panel;
        };
        container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, itemDetailFunc);

        // Must come after the ContainsUIData check: on a row's first bind the check fails, the
        // handler is added, then the mapping is recorded.
        EquipItemList.SetUIData(instanceId, itemData.ID);
    }

    void SetItemTogglesOff()
    {
        for (int i = 0; i < EquipItemList.Count; i++)
        {
            var container = mContainer[EquipItemList.GetItemInList(i)];
            container["Checkmark"].Image.enabled = false;
        }
    }

    /// <summary>
    /// Drops any staged gems and rebuilds all three slot entries from the selected item's quality
    /// and set gems.
    /// </summary>
    void UpdateInfo()
    {
        var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(SelectedItemId);
        if (itemData != null)
        {
            var enchaseLevel = itemData.GetProperty(ItemProperty.Quality);
            var enchaseQualityInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetQualityInfo(enchaseLevel);
            int enchases = 0;

            if (itemData.EnchaseList != null && itemData.EnchaseList.Count > 0)
                enchases = Mathf.Min(itemData.EnchaseList.Count, enchaseQualityInfo.EnchaseHoleCount);

            for (int i = 0; i < 3; i++)
            {
                var enchaseData = EnchaseDataList[i];
                if (i < enchases)// 装备有镶嵌子
                {
                    enchaseData.Available = true;
                    enchaseData.InfoID = itemData.EnchaseList[i];
                    enchaseData.ItemID = -1;
                }
                else if (i < enchaseQualityInfo.EnchaseHoleCount)
                {
                    enchaseData.Available = true;
                    enchaseData.InfoID = null;
                    enchaseData.ItemID = -1;
                }
                else
                {
                    enchaseData.Available = false;
                    enchaseData.InfoID = null;
                    enchaseData.ItemID = -1;
                }

                UpdateHoleUI(i);
            }
        }
        else
        {
            // With no valid selection every slot is unavailable.
            for (int i = 0; i < 3; i++)
            {
                var enchaseData = EnchaseDataList[i];
                enchaseData.Available = false;
                enchaseData.InfoID = null;
                enchaseData.ItemID = -1;

                UpdateHoleUI(i);
            }
        }

        UpdateEnchseButtonUI();
    }

    void UpdateHolesUI()
    {
        for (int i = 0; i < 3; i++)
        {
            UpdateHoleUI(i);
        }

        UpdateEnchseButtonUI();
    }

    /// <summary>
    /// Draws one slot in one of four states: open and empty, staged gem, set gem, or unavailable.
    /// </summary>
    void UpdateHoleUI(int index)
    {
        var enchaseData = EnchaseDataList[index];
        var container = mContainer[HoleItemList.GetItem(index)];
        if (enchaseData.Available)
        {
            // Open and empty: only the select button is shown, with no tooltip.
            if (enchaseData.ItemID == -1 && enchaseData.InfoID == null)
            {
                container["Name"].TextMeshProUGUI.text = "选择精炼材料";
                container["ItemBtn"].Button.interactable = true;
                container["tooltip"].ToolTip.UnInit();

                container["ItemBtn"].Active = true;
                container["ClearBtn"].Active = false;
                container["Empty"].Active = false;
            }
            else if (enchaseData.ItemID != -1)
            {
                var gemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(enchaseData.ItemID);
                container["Name"].TextMeshProUGUI.text = gemData.GetName();
                System.Func<PanelBase> itemDetailFunc = () =>
                {
                    var arg = ItemDetailUIArgs.Get();
                    arg.Item = gemData;
                    var panel = SingletonMonoBehaviour<UIManager>.Instance
                        .OpenUnique(PanelEnum.ItemDetail, arg);
                    return panel;
                };
                container["tooltip"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, itemDetailFunc);

                container["ItemBtn"].Active = true;
                container["ItemBtn"].Button.interactable = true;
                container["ClearBtn"].Active = true;
                container["Empty"].Active = false;
            }
            else //InfoID 不为空，已镶嵌的
            {
                var getGemInfo = SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(enchaseData.InfoID, out var itemInfo);
                if (getGemInfo)
                {
                    container["Name"].TextMeshProUGUI.text = itemInfo.GetText("Name");
                    System.Func<PanelBase> itemDetailFunc = () =>
                    {
                        var arg = ItemDetailUIArgs.Get();
                        arg.Info = itemInfo;
                        var panel = SingletonMonoBehaviour<UIManager>.Instance
                            .OpenUnique(PanelEnum.ItemDetail, arg);
                        return panel;
                    };
                    container["tooltip"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, itemDetailFunc);
                }
                else
                {
                    container["Name"].TextMeshProUGUI.text =
                        Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown);
                    container["tooltip"].ToolTip.UnInit();
                }

                container["ItemBtn"].Active = true;
                container["ItemBtn"].Button.interactable = false;
                container["ClearBtn"].Active = false;
                container["Empty"].Active = false;
            }
        }
        else
        {
            // Unavailable: the select button is hidden and the empty marker shown.
            container["ItemBtn"].Active = false;
            container["Empty"].Active = true;
        }
    }

    void UpdateEnchseButtonUI()
    {
        // Commit needs at least one staged gem; reset needs at least one slot whose InfoID
        // resolves to known item info.
        bool anyHoleHasGem = false;
        bool anyHoleHasEnchase = false;
        foreach (var data in EnchaseDataList)
        {
            if (data.ItemID >= 0)
            {
                anyHoleHasGem = true;
            }
            else if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(data.InfoID, out _))
            {
                anyHoleHasEnchase = true;
            }
        }
        mContainer["EnchaseBtn"].Button.interactable = anyHoleHasGem;
        mContainer["ResetBtn"].Button.interactable = anyHoleHasEnchase;

        if (anyHoleHasEnchase)
        {
            var weapon = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(SelectedItemId);
            // The cost text uses one of two text IDs, depending on whether the vault holds at
            // least cost of the reforge material.
            var cost = weapon.CalcResetCost();

            SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(SingletonMonoBehaviour<SmithyModel>.Instance.mGameData.ReforgeMaterialID,
                    out var materialItem);

            if (SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault]
                .CompareItemAmount(SingletonMonoBehaviour<SmithyModel>.Instance.mGameData.ReforgeMaterialID, false, cost, CompareType.GreaterOrEqual))
            {
                CostText.text = Singleton<LocalizationManager>.Instance
                    .FormatTextID("710", cost.ToString(), materialItem.GetText("Name"));
            }
            else
            {
                CostText.text = Singleton<LocalizationManager>.Instance
                    .FormatTextID("711", cost.ToString(), materialItem.GetText("Name"));
            }
        }
        else
        {
            CostText.text = string.Empty;
        }
    }

    /// <summary>
    /// For each staged slot: records the gem's info in the slot, sockets it into the item, consumes
    /// that gem item from the vault and unstages it, so the slot then draws as set.
    /// </summary>
    void OnEnchaseBtn()
    {
        var selectedWeapon = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(SelectedItemId);
        foreach (var enchaseData in EnchaseDataList)
        {
            if (enchaseData.ItemID >= 0)
            {
                var gemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(enchaseData.ItemID);
                // The info ID is read from the gem data before the gem is consumed below.
                enchaseData.InfoID = gemData.InfoID;
                // 宝石镶嵌到武器
                selectedWeapon.EnchaseItem(gemData.InfoID);
                //从装备库扣除宝石
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(InventoryType.Vault, enchaseData.ItemID, 1, MsgShowType.None);
                enchaseData.ItemID = -1;
            }
        }

        // Redraws only the row count and slots, not UpdateInfo, so the slot entries written above
        // are kept.
        RefreshSelectedItemUI();
        UpdateHolesUI();
    }

    // 镶嵌后点击重置
    void OnResetBtn()
    {
        var weapon = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(SelectedItemId);
        var cost = weapon.CalcResetCost();

        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(SingletonMonoBehaviour<SmithyModel>.Instance.mGameData.ReforgeMaterialID,
                    out var materialItem);

        // Too little material shows a floating message and stops before any prompt is opened.
        if (SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault]
            .CompareItemAmount(SingletonMonoBehaviour<SmithyModel>.Instance.mGameData.ReforgeMaterialID, false, cost, CompareType.Less))
        {
            var content = Singleton<LocalizationManager>.Instance
                .FormatTextID("719", materialItem.GetText("Name"));
            SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(content);
            return;
        }

        // Runs when the prompt closes; only a confirm strips the gems, rebuilds the slots from the
        // now-empty gem list (which also drops staged gems), and then charges the material by info
        // ID.
        System.Action<bool> callback = confirm =>
        {
            if (confirm)
            {
                weapon.ClearEnchase();

                RefreshSelectedItemUI();
                UpdateInfo();

                SingletonMonoBehaviour<ItemModel>.Instance.Inventory
                    .ConsumeItemByInfoID(InventoryType.Vault, materialItem.ID, cost, false, MsgShowType.None);
            }
        };

        // The prompt text names the item being reset.
        var prompt = Singleton<LocalizationManager>.Instance.FormatTextID("720", weapon.GetName());
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt,
            new PromptData()
            {
                Content = prompt,
                Callback = callback,
                Buttons = PromptButton.Confirm | PromptButton.Cancel,
            });
    }
}
