/*
 * Lets the player copy one random bonus from a donor equipment piece onto a chosen main piece,
 * replacing one of the main piece's bonuses for a material cost. The main list shows equipment
 * worn by in-school characters first, then vault items and, when the leader is in school, backpack
 * items. Choosing a main piece fills its bonus list, limits the donor type toggles to types with
 * the same equip position, and unlocks the donor list. Picking a main bonus disables donor bonuses
 * whose group matches any other main bonus. Confirm checks the vault's reforge material, asks the
 * player, then rewrites the bonus, flags the main piece, deletes the donor and consumes the
 * material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PanelMixedForge : PanelBase
{
    [SerializeField] private ItemList m_MainEquipTypeToggles;
    [SerializeField] private ItemList m_SecondEquipTypeToggles;
    [SerializeField] private DynamicItemList m_MainEquipList;
    [SerializeField] private DynamicItemList m_SecondEquipList;
    [SerializeField] private ItemList m_MainPropertyList;
    [SerializeField] private ItemList m_SecondPropertyList;
    [SerializeField] private TextMeshProUGUI m_MainEquipName;
    [SerializeField] private TextMeshProUGUI m_SecondEquipName;
    [SerializeField] private TextMeshProUGUI m_ResultName;
    [SerializeField] private TextMeshProUGUI m_CostText;
    [SerializeField] private ToggleGroup m_SecondPropertyGroup;
    [SerializeField] private GameObject m_SecondEquipListBlocker;

    private ItemData m_MainEquip;
    private ItemData m_SecondEquip;
    private ItemData m_ResultEquip;
    /// <summary>
    /// Group IDs of every main bonus except the selected one, rebuilt by OnMainPropertyIdxChanged.
    /// A donor bonus in one of these groups is disabled, so the copied bonus cannot share a group
    /// with a bonus the main piece keeps. The replaced bonus's own group is not listed, so a
    /// same-group bonus may replace it.
    /// </summary>
    private HashSet<string> m_ExcludedGroups;
    /// <summary>
    /// Index into the main piece's RandomPropertyList, not a row position: special bonuses get no
    /// row, so with bonuses [special, A] the only row maps to index 1.
    /// </summary>
    private int m_SelectedMainIdx;
    /// <summary>
    /// Index into the donor's RandomPropertyList, which also equals its row position; -1 means
    /// nothing is selected. SetSecondEquip resets it so the next rebuild picks the first selectable
    /// row.
    /// </summary>
    private int m_SelectedSecondIdx;
    /// <summary>
    /// Number of donor bonus rows left selectable by the last rebuild; ConfirmBtn is enabled only
    /// while this is above zero.
    /// </summary>
    private int m_AvailableCount;

    private int m_SelectedMainType;
    private int m_SelectedSecondType;

    private List<EquipmentTypeInfo> m_EquipmentTypeInfos;
    /// <summary>
    /// Both filter delegates are created once in Init and passed to every inventory copy, so the
    /// lists always use the current m_SelectedMainType and m_SelectedSecondType.
    /// </summary>
    private Func<ItemData, bool> m_MainItemFilterFunc;
    private Func<ItemData, bool> m_SecondItemFilterFunc;

    public override void Init(params object[] args)
    {
        // Both collections come from pools and are handed back in UnInit.
        m_ExcludedGroups = HashSetPool<string>.Get();
        m_EquipmentTypeInfos = ListPool<EquipmentTypeInfo>.Get();
        m_MainItemFilterFunc = IsMainItemMatched;
        m_SecondItemFilterFunc = IsSecondItemMatched;

        // Toggles must exist before Show, which selects the first toggle of each group.
        InitEquipTypeToggles();

        m_MainPropertyList.Init();
        m_SecondPropertyList.Init();

        m_MainEquipList.Init(DynamicItemList.UIDataType.Generic, OnMainEquipItemUpdate);
        m_MainEquipList.onDynamicItemInstantiate += OnMainEquipItemInstantiate;
        m_SecondEquipList.Init(DynamicItemList.UIDataType.Generic, OnSecondEquipItemUpdate);
        m_SecondEquipList.onDynamicItemInstantiate += OnSecondEquipItemInstantiate;

        mContainer["ClearMainEquipBtn"].SetButtonOnClick(OnClearMainEquipBtn);
        mContainer["ConfirmBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);

        // Slot tooltips open the detail panel only while the slot holds a piece; returning null
        // shows nothing for an empty slot. The Alt key is disabled here but enabled for list rows.
        Func<PanelBase> tooltipAction = () =>
        {
            if (m_MainEquip != null)
            {
                ItemDetailUIArgs detailArgs = ItemDetailUIArgs.Get();
                detailArgs.Item = m_MainEquip;
                detailArgs.EnableAltKey = false;
                return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, detailArgs);
            }
            else
                return null;
        };
        mContainer["MainEquipSlot"]["ItemRoot"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, tooltipAction);

        // The variable is reused, but each lambda is passed to its slot before it is reassigned,
        // so each slot keeps its own lambda.
        tooltipAction = () =>
        {
            if (m_SecondEquip != null)
            {
                ItemDetailUIArgs detailArgs = ItemDetailUIArgs.Get();
                detailArgs.Item = m_SecondEquip;
                detailArgs.EnableAltKey = false;
                return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, detailArgs);
            }
            else
                return null;
        };
        mContainer["SecondEquipSlot"]["ItemRoot"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, tooltipAction);

        tooltipAction = () =>
        {
            if (m_ResultEquip != null)
            {
                ItemDetailUIArgs detailArgs = ItemDetailUIArgs.Get();
                detailArgs.Item = m_ResultEquip;
                detailArgs.EnableAltKey = false;
                return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, detailArgs);
            }
            else
                return null;
        };
        mContainer["ResultRoot"]["ItemRoot"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, tooltipAction);
    }

    public override void Show(params object[] args)
    {
        // Clearing both slots first empties names, bonus lists and cost text, and blocks the donor
        // list.
        SetMainEquip(null);
        SetSecondEquip(null);
        UpdateResultInfo();
        // Turning on the first main type without notifying, then invoking the handler by hand,
        // sets m_SelectedMainType and fills the main list with a reset scroll even if the toggle
        // was already on.
        Container[m_MainEquipTypeToggles.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
        Container[m_MainEquipTypeToggles.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        // The donor type is only marked here; its list is filled once a main piece is chosen,
        // through UpdateSecondEquipTypeToggles.
        Container[m_SecondEquipTypeToggles.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
    }

    public override void Refresh(params object[] args)
    { }

    public override void Hide()
    {
        // Dropping the selection here means the next Show starts clean; the displayed texts are
        // reset by Show itself.
        m_MainEquip = null;
        m_SecondEquip = null;
        m_ResultEquip = null;
        m_MainEquipList.ClearList();
        m_SecondEquipList.ClearList();
    }

    public override void UnInit()
    {
        HashSetPool<string>.Recycle(m_ExcludedGroups);
        ListPool<EquipmentTypeInfo>.Recycle(m_EquipmentTypeInfos);
    }

    private void InitEquipTypeToggles()
    {
        m_MainEquipTypeToggles.Init();
        m_SecondEquipTypeToggles.Init();

        var typeInfos = SingletonMonoBehaviour<ItemModel>.Instance.mGameData.equipmentTypeInfos;
        foreach (var typeInfo in typeInfos)
        {
            // Types with these two equip positions are left out of both toggle groups.
            if (typeInfo.equipPos == 4 || typeInfo.equipPos == 1)
                continue;

            m_EquipmentTypeInfos.Add(typeInfo);
        }

        // Both toggle groups are created in this sorted order, so toggle i in either group
        // corresponds to m_EquipmentTypeInfos[i]; UpdateSecondEquipTypeToggles relies on this.
        m_EquipmentTypeInfos.Sort((EquipmentTypeInfo item1, EquipmentTypeInfo item2) =>
        {
            return item1.SortID.CompareTo(item2.SortID);
        });

        for (int i = 0; i < m_EquipmentTypeInfos.Count; i++)
        {
            // Copied into a local so each toggle's lambda captures its own type ID.
            int type = m_EquipmentTypeInfos[i].ID;
            string name = Singleton<LocalizationManager>.Instance.GetText(m_EquipmentTypeInfos[i].nameID);

            var mainToggle = Container[m_MainEquipTypeToggles.InstantiateItem()];
            mainToggle["Name"].TextMeshProUGUI.text = name;
            mainToggle.SetToggleOnValueChanged((bool isOn) =>
            {
                // Handlers act only on turn-on, so the toggle turned off by the same switch does
                // not refresh the list.
                if (isOn)
                {
                    m_SelectedMainType = type;
                    UpdateMainEquipList(true);
                }
            });

            var secondToggle = Container[m_SecondEquipTypeToggles.InstantiateItem()];
            secondToggle["Name"].TextMeshProUGUI.text = name;
            secondToggle.SetToggleOnValueChanged((bool isOn) =>
            {
                if (isOn)
                {
                    m_SelectedSecondType = type;
                    UpdateSecondEquipList(true);
                }
            });
        }
    }

    private void UpdateSecondEquipTypeToggles()
    {
        int interactableIdx = -1;
        int currIdx = 0;
        ItemInfo mainEquipItemInfo;
        // Called only with a main piece set (see UpdateSecondEquipListRoot). The main piece's type
        // is turned into its equip position, and only donor types with that same position stay
        // clickable.
        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(m_MainEquip.InfoID, out mainEquipItemInfo);
        var mainItemType = mainEquipItemInfo.GetEquipType();
        var mainEquipTypeInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetEquipmentTypeInfo(mainItemType);
        for (int i = 0; i < m_EquipmentTypeInfos.Count; i++)
        {
            TransformContainer container = Container[m_SecondEquipTypeToggles.GetItem(i)];
            // Remembers which donor type was on before the change; if none is on, index 0 is used.
            if (container.Toggle.isOn)
                currIdx = i;

            if (m_EquipmentTypeInfos[i].equipPos == mainEquipTypeInfo.equipPos)
            {
                container.Toggle.interactable = true;
                if (interactableIdx == -1)
                    interactableIdx = i;
            }
            else
            {
                container.Toggle.interactable = false;
            }
        }

        var currContainer = mContainer[m_SecondEquipTypeToggles.GetItem(currIdx)];
        // If the current donor type still fits, the list is refreshed without resetting its
        // scroll; otherwise the first fitting type is switched on and its handler refills the list
        // with a reset.
        if (currContainer.Toggle.interactable)
        {
            m_SelectedSecondType = m_EquipmentTypeInfos[currIdx].ID;
            UpdateSecondEquipList(false);
        }
        else
        {
            // interactableIdx is at least the main piece's own type when it is among the listed
            // types.
            Container[m_SecondEquipTypeToggles.GetItem(interactableIdx)].Toggle.SetIsOnWithoutNotify(true);
            Container[m_SecondEquipTypeToggles.GetItem(interactableIdx)].Toggle.onValueChanged.Invoke(true);
        }
    }

    private void UpdateSecondEquipListRoot()
    {
        // Without a main piece the donor list is covered by the blocker and emptied.
        if (m_MainEquip == null)
        {
            m_SecondEquipListBlocker.SetActive(true);
            m_SecondEquipList.ClearList();
        }
        else
        {
            m_SecondEquipListBlocker.SetActive(false);
            UpdateSecondEquipTypeToggles();
        }
    }

    private void UpdateMainEquipList(bool reset)
    {
        var tmpList = ListPool<ItemData>.Get();
        var itemDatas = ListPool<ItemData>.Get();

        // Worn equipment comes first: each piece of a character in school is tagged with that
        // character as wearer so the row can show the equipped marker.
        foreach (var chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
        {
            var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            if (!chr.IsInSchool())
                continue;

            foreach (var kv in chr.EquipMap)
            {
                var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(kv.Value);
                itemData.SetProperty(ItemProperty.WearerID, chrID);

                if (!m_MainItemFilterFunc(itemData))
                    continue;

                tmpList.Add(itemData);
            }
        }

        // Vault items are always added; backpack items only when the leader is in school.
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault]
            .CopyFilteredItemsByTypeTo((int)ItemType.Equipment, m_MainItemFilterFunc, itemDatas);

        var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        if (leader.IsInSchool())
        {
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack]
                .CopyFilteredItemsByTypeTo((int)ItemType.Equipment, m_MainItemFilterFunc, itemDatas);
        }

        // The two groups are sorted separately, so worn pieces stay ahead of stored ones in the
        // final list.
        ItemSorter.Sort(itemDatas);
        ItemSorter.Sort(tmpList);
        tmpList.AddRange(itemDatas);

        // reset is true only when the type changes; refreshes after picking or clearing a piece
        // keep the scroll position.
        m_MainEquipList.SetDataList(tmpList);
        m_MainEquipList.UpdateList(reset);

        ListPool<ItemData>.Recycle(tmpList);
        ListPool<ItemData>.Recycle(itemDatas);
    }

    private void OnMainEquipItemUpdate(Transform trans, int index)
    {
        var container = Container[trans];

        ItemData itemData;
        m_MainEquipList.TryGetData(index, out itemData);
        container["Name"].TextMeshProUGUI.text = itemData.GetName();
        ItemInfo itemInfo;
        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out itemInfo);
        SingletonMonoBehaviour<ItemModel>.Instance.SetItemIcon(itemInfo, itemData, container["Quality"].Image);

        int flag;
        // A positive SpecialForgeFlag marks a piece that already went through this forge
        // (OnConfirm sets it to 1); it picks one of two status texts.
        itemData.TryGetCustomIntValue(ItemIntValueType.SpecialForgeFlag, out flag);
        if (flag > 0)
        {
            container["Amount"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("1932");
        }
        else
        {
            container["Amount"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("1933");
        }

        var wearerID = itemData.GetProperty(ItemProperty.WearerID, true);
        container["Equiped"].Active = wearerID >= 0;

        // A row is clickable only if the piece is unflagged and either no main piece is chosen or
        // this row is the chosen one, so the rest of the list greys out after a pick.
        container["button"].Button.interactable = (flag == 0) && (m_MainEquip == null || m_MainEquip == itemData);
    }

    private void OnMainEquipItemInstantiate(Transform trans)
    {
        var container = Container[trans];

        container["button"].SetButtonOnClick(() =>
        {
            if (m_MainEquipList.TryGetData(trans, out ItemData itemData))
            {
                // A chosen main piece must be cleared with ClearMainEquipBtn before another can be
                // picked.
                if (m_MainEquip != null)
                    return;

                SetMainEquip(itemData);
            }
        });

        Func<PanelBase> tooltipAction = () =>
        {
            if (m_MainEquipList.TryGetData(trans, out ItemData itemData))
            {
                ItemDetailUIArgs args = ItemDetailUIArgs.Get();
                args.Item = itemData;
                args.EnableAltKey = true;
                return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
            }
            else
                return null;
        };
        container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, tooltipAction);
    }

    private void UpdateSecondEquipList(bool reset)
    {
        var itemDatas = ListPool<ItemData>.Get();

        // Donors come only from vault and, with the leader in school, backpack; worn equipment is
        // never offered.
        SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault]
            .CopyFilteredItemsByTypeTo((int)ItemType.Equipment, m_SecondItemFilterFunc, itemDatas);

        var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        if (leader.IsInSchool())
        {
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack]
                .CopyFilteredItemsByTypeTo((int)ItemType.Equipment, m_SecondItemFilterFunc, itemDatas);
        }

        ItemSorter.Sort(itemDatas);

        m_SecondEquipList.SetDataList(itemDatas);
        m_SecondEquipList.UpdateList(reset);

        ListPool<ItemData>.Recycle(itemDatas);
    }

    private void OnSecondEquipItemUpdate(Transform trans, int index)
    {
        var container = Container[trans];

        ItemData itemData;
        m_SecondEquipList.TryGetData(index, out itemData);
        container["Name"].TextMeshProUGUI.text = itemData.GetName();
        ItemInfo itemInfo;
        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out itemInfo);
        SingletonMonoBehaviour<ItemModel>.Instance.SetItemIcon(itemInfo, itemData, container["Quality"].Image);
        // Unlike the main list, donor rows show the item's amount text instead of a forge status.
        itemData.SetAmountText(container["Amount"].TextMeshProUGUI);
    }

    private void OnSecondEquipItemInstantiate(Transform trans)
    {
        var container = Container[trans];

        container["button"].SetButtonOnClick(() =>
        {
            // Picking another donor simply replaces the current one; there is no lock like the
            // main slot's.
            if (m_SecondEquipList.TryGetData(trans, out ItemData itemData))
            {
                SetSecondEquip(itemData);
            }
        });

        Func<PanelBase> tooltipAction = () =>
        {
            if (m_SecondEquipList.TryGetData(trans, out ItemData itemData))
            {
                ItemDetailUIArgs args = ItemDetailUIArgs.Get();
                args.Item = itemData;
                args.EnableAltKey = true;
                return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
            }
            else
                return null;
        };
        container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, tooltipAction);
    }


    private bool IsMainItemMatched(ItemData itemData)
    {
        ItemInfo itemInfo;
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out itemInfo))
            return false;

        // Only pieces of the type toggled on in the main group qualify.
        if (itemInfo.GetEquipType() != m_SelectedMainType)
            return false;

        // A piece with no random bonuses has nothing to replace and is skipped.
        if (itemData.RandomPropertyList == null || itemData.RandomPropertyList.Count == 0)
            return false;

        // A piece whose bonuses are all special is excluded; a piece with other bonuses
        // besides a special one still qualifies.
        bool allSpecial = true;
        for (int i = 0; i < itemData.RandomPropertyList.Count; ++i)
        {
            var randomProperty = itemData.RandomPropertyList[i];
            var baseData = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(randomProperty.ID);
            if (baseData.Type != RandomPropertyType.Special)
                allSpecial = false;
        }
        // 传奇词缀装备不能作为主体
        if (allSpecial)
            return false;

        return true;
    }

    private bool IsSecondItemMatched(ItemData itemData)
    {
        ItemInfo itemInfo;
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out itemInfo))
            return false;

        // Donor type must match the donor toggle, which UpdateSecondEquipTypeToggles limits to the
        // main piece's equip position.
        if (itemInfo.GetEquipType() != m_SelectedSecondType)
            return false;

        if (itemData.RandomPropertyList == null || itemData.RandomPropertyList.Count == 0)
            return false;

        // Only a donor whose sole bonus is special is excluded; a donor with several bonuses stays
        // listed and its special rows are disabled in UpdateSecondPropertyList.
        if (itemData.RandomPropertyList.Count == 1)
        {
            var randomProperty = itemData.RandomPropertyList[0];
            var baseData = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(randomProperty.ID);
            // 传奇词缀装备不能作为提供词缀装备
            if (baseData.Type == RandomPropertyType.Special)
                return false;
        }

        // 主体装备本身不能作为提供词缀装备
        if (itemData == m_MainEquip)
            return false;

        return true;
    }

    private void SetMainEquip(ItemData itemData)
    {
        // The result slot is cleared only when a new main piece is picked, so clearing after a
        // successful forge keeps the result visible.
        m_MainEquip = itemData;

        // 选择主体装备后，重置结果
        if (m_MainEquip != null)
        {
            m_ResultEquip = null;
            UpdateResultInfo();
        }

        if (m_MainEquip != null)
        {
            m_MainEquipName.text = m_MainEquip.GetName();
            mContainer["ClearMainEquipBtn"].Active = true;
        }
        else
        {
            m_MainEquipName.text = string.Empty;
            mContainer["ClearMainEquipBtn"].Active = false;
        }

        // Building the main bonus list selects its first row, which fills m_ExcludedGroups and
        // rebuilds the donor bonus list; the steps after it then refresh the main list buttons,
        // the donor side, cost and confirm state.
        UpdateMainPropertyList();
        UpdateMainEquipList(false);
        UpdateSecondEquipListRoot();
        UpdateCostText();
        UpdateConfirmBtn();
    }

    private void OnClearMainEquipBtn()
    {
        // The donor is cleared before the main piece so its bonus list is empty before the donor
        // list is blocked.
        SetSecondEquip(null);
        SetMainEquip(null);
    }

    private void SetSecondEquip(ItemData itemData)
    {
        m_SecondEquip = itemData;

        if (m_SecondEquip != null)
        {
            m_SecondEquipName.text = m_SecondEquip.GetName();
        }
        else
        {
            m_SecondEquipName.text = string.Empty;
        }

        m_SelectedSecondIdx = -1;

        UpdateSecondPropertyList();

        UpdateConfirmBtn();
    }

    private void UpdateCostText()
    {
        if (m_MainEquip != null)
        {
            // Text 710 or 711 is chosen by whether the vault holds at least the cost of the
            // reforge material; OnConfirm repeats the same check with Less.
            var cost = m_MainEquip.CalcSpecialForgeCost();

            ItemInfo itemInfo;
            SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(SingletonMonoBehaviour<SmithyModel>.Instance.mGameData.ReforgeMaterialID, out itemInfo);
            if (SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault]
                .CompareItemAmount(SingletonMonoBehaviour<SmithyModel>.Instance.mGameData.ReforgeMaterialID, false, cost, CompareType.GreaterOrEqual))
            {
                m_CostText.text = Singleton<LocalizationManager>.Instance.FormatTextID("710", cost.ToString(), itemInfo.GetText("Name"));
            }
            else
            {
                m_CostText.text = Singleton<LocalizationManager>.Instance.FormatTextID("711", cost.ToString(), itemInfo.GetText("Name"));
            }
        }
        else
        {
            m_CostText.text = string.Empty;
        }
    }

    private void UpdateMainPropertyList()
    {
        // Rows are rebuilt from scratch each time; special bonuses get no row.
        m_MainPropertyList.Clear();

        if (m_MainEquip != null)
        {
            var quality = m_MainEquip.GetProperty(ItemProperty.Quality);
            for (int index = 0; index < m_MainEquip.RandomPropertyList.Count; ++index)
            {
                var itemRandomProperty = m_MainEquip.RandomPropertyList[index];
                var baseData = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(itemRandomProperty.ID);

                if (baseData.Type == RandomPropertyType.Special)
                    continue;

                // The captured index is the bonus's position in RandomPropertyList, which can
                // differ from the row position when specials are skipped.
                int currIdx = index;

                var desc = baseData.GetDesc(quality, itemRandomProperty.Value, itemRandomProperty.IsExcellent);
                var container = mContainer[m_MainPropertyList.InstantiateItem()];
                if (!(itemRandomProperty.IsExcellent))
                {
                    desc = Singleton<LocalizationManager>.Instance.Format("·<indent=1em>{0}</indent>", desc);
                }
                else
                {
                    desc = Singleton<LocalizationManager>.Instance.Format("<sprite=\"custom_icon\" index=0 color=#ff8000><indent=1em>{0}</indent>", desc);
                }
                container["Text"].TextMeshProUGUI.text = desc;
                // The handler runs on both turn-on and turn-off; either way it records this bonus
                // and rebuilds the exclusions.
                container.SetToggleOnValueChanged((bool isOn) =>
                {
                    m_SelectedMainIdx = currIdx;
                    OnMainPropertyIdxChanged();
                });

            }

            // Row 0 always exists here because IsMainItemMatched rejects pieces whose bonuses are
            // all special. Invoking its handler sets m_SelectedMainIdx and the excluded groups.
            mContainer[m_MainPropertyList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
            mContainer[m_MainPropertyList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        }
    }

    private void OnMainPropertyIdxChanged()
    {
        m_ExcludedGroups.Clear();
        for (int i = 0; i < m_MainEquip.RandomPropertyList.Count; ++i)
        {
            // The bonus being replaced is skipped, so only bonuses the main piece keeps block
            // donor groups. With main groups [g1, g2, g3] and index 1 selected, the excluded set
            // is {g1, g3}.
            if (i == m_SelectedMainIdx)
                continue;

            var randomProperty = m_MainEquip.RandomPropertyList[i];
            var baseData = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(randomProperty.ID);

            m_ExcludedGroups.Add(baseData.GroupID);
        }

        UpdateSecondPropertyList();
    }

    private void UpdateSecondPropertyList()
    {
        m_AvailableCount = 0;
        // Switch-off is allowed while rows are rebuilt and re-enabled only once a valid row is on,
        // so at most one row stays forced on.
        m_SecondPropertyGroup.allowSwitchOff = true;

        if (m_SecondEquip != null)
        {
            var quality = m_SecondEquip.GetProperty(ItemProperty.Quality);
            for (int index = 0; index < m_SecondEquip.RandomPropertyList.Count; ++index)
            {
                var itemRandomProperty = m_SecondEquip.RandomPropertyList[index];
                var baseData = SingletonMonoBehaviour<ItemModel>.Instance.GetRandomProperty(itemRandomProperty.ID);

                bool isSpecial = baseData.Type == RandomPropertyType.Special;

                int currIdx = index;

                var desc = baseData.GetDesc(quality, itemRandomProperty.Value, itemRandomProperty.IsExcellent);

                TransformContainer container;
                // Rows are reused by index and surplus rows trimmed afterwards, so a row's
                // position always equals its index in the donor's bonus list, including
                // special bonuses, which get a disabled row.
                if (m_SecondPropertyList.Count > index)
                {
                    container = mContainer[m_SecondPropertyList.GetItem(index)];
                }
                else
                {
                    container = mContainer[m_SecondPropertyList.InstantiateItem()];
                }
                if (!(itemRandomProperty.IsExcellent))
                {
                    desc = Singleton<LocalizationManager>.Instance.Format("·<indent=1em>{0}</indent>", desc);
                }
                else
                {
                    desc = Singleton<LocalizationManager>.Instance.Format("<sprite=\"custom_icon\" index=0 color=#ff8000><indent=1em>{0}</indent>", desc);
                }
                container["Text"].TextMeshProUGUI.text = desc;

                container.SetToggleOnValueChanged((bool isOn) =>
                {
                    m_SelectedSecondIdx = currIdx;
                });

                // Example: donor [A in g1, special S, B in g3] with exclusions {g1, g3}: rows 0
                // and 2 are disabled by group, row 1 as special, leaving m_AvailableCount at 0 and
                // ConfirmBtn off.
                if (isSpecial || m_ExcludedGroups.Contains(baseData.GroupID))
                {
                    // A previously selected row that is now locked drops its selection so the
                    // first selectable row is picked below.
                    if (m_SelectedSecondIdx == currIdx)
                        m_SelectedSecondIdx = -1;
                    container.Toggle.interactable = false;
                    container.GetComponent<ColorTransition>().interactable = false;
                }
                else
                {
                    ++m_AvailableCount;
                    container.Toggle.interactable = true;
                    container.GetComponent<ColorTransition>().interactable = true;
                }
            }

            // Rows beyond the donor's bonus count, left from a larger donor, are removed.
            m_SecondPropertyList.TrimItem(m_SecondEquip.RandomPropertyList.Count);
        }
        else
        {
            m_SecondPropertyList.Clear();
        }

        if (m_AvailableCount > 0)
        {
            // Example: donor [special, A, B] with nothing excluded: rows 1 and 2 are selectable
            // and row 1 becomes the selection.
            if (m_SelectedSecondIdx == -1)
            {
                // 当前选中项被锁定后，切换到第一个可选项
                for (int i = 0; i < m_SecondPropertyList.Count; ++i)
                {
                    var container = mContainer[m_SecondPropertyList.GetItem(i)];
                    if (container.Toggle.interactable)
                    {
                        m_SelectedSecondIdx = i;
                        break;
                    }
                }
            }

            // Turned on without notify, so m_SelectedSecondIdx is set directly rather than through
            // the handler.
            mContainer[m_SecondPropertyList.GetItem(m_SelectedSecondIdx)].Toggle.SetIsOnWithoutNotify(true);
            m_SecondPropertyGroup.allowSwitchOff = false;
        }
        else
        {
            m_SelectedSecondIdx = -1;
        }

        UpdateConfirmBtn();
    }

    private void UpdateConfirmBtn()
    {
        // All three conditions must hold; OnConfirm checks this same state before doing anything.
        mContainer["ConfirmBtn"].Button.interactable = ((m_MainEquip != null) && (m_SecondEquip != null) && (m_AvailableCount > 0));
    }

    private void UpdateResultInfo()
    {
        if (m_ResultEquip != null)
        {
            m_ResultName.text = m_ResultEquip.GetName();
        }
        else
        {
            m_ResultName.text = string.Empty;
        }
    }

    public override void OnConfirm()
    {
        if (mContainer["ConfirmBtn"].Button.interactable)
        {
            ItemInfo itemInfo;
            // Cost and material ID are worked out again at confirm time rather than reused from
            // the cost text.
            var cost = m_MainEquip.CalcSpecialForgeCost();

            SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(SingletonMonoBehaviour<SmithyModel>.Instance.mGameData.ReforgeMaterialID, out itemInfo);
            // Too little material only shows a floating message and leaves the selection as it is.
            if (SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault]
                .CompareItemAmount(SingletonMonoBehaviour<SmithyModel>.Instance.mGameData.ReforgeMaterialID, false, cost, CompareType.Less))
            {
                var text = Singleton<LocalizationManager>.Instance.FormatTextID("1976", itemInfo.GetText("Name"));
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
            }
            else
            {
                Action<bool> confirmCallback = (bool confirm) =>
                {
                    if (confirm)
                    {
                        SingletonMonoBehaviour<AudioManager>.Instance.PlayForgeAudio(true);
                        // Indices are read when the player confirms, so the selection showing at
                        // that moment is used. The donor's bonus object replaces the main piece's
                        // bonus at the chosen index.
                        m_MainEquip.RandomPropertyList[m_SelectedMainIdx] = m_SecondEquip.RandomPropertyList[m_SelectedSecondIdx];
                        // The flag greys this piece out in the main list from now on, so it cannot
                        // be forged again here.
                        m_MainEquip.SetCustomIntValue(ItemIntValueType.SpecialForgeFlag, 1);

                        InventoryType inventoryType;
                        // The donor is removed from the equipment list of each inventory type from
                        // Vault up to, but not including, the one with value 2.
                        for (inventoryType = InventoryType.Vault; (int)inventoryType < 2; ++inventoryType)
                        {
                            var itemDatas = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[inventoryType].GetInventoryList((int)ItemType.Equipment);
                            SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(itemDatas, m_SecondEquip);
                        }
                        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Vault, itemInfo.ID, cost, false);

                        // The result is set before the slots are cleared; SetMainEquip(null) does
                        // not reset it, so the forged piece stays shown.
                        m_ResultEquip = m_MainEquip;
                        UpdateResultInfo();

                        SetMainEquip(null);
                        SetSecondEquip(null);
                    }
                };
                var content = Singleton<LocalizationManager>.Instance.GetText("1977");
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
                {
                    Content = content,
                    Callback = confirmCallback,
                    Buttons = PromptButton.OK | PromptButton.Cancel
                });
            }
        }
    }
}
