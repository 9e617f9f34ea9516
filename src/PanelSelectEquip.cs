/*
 * Lets the user pick one piece of equipment, listed by equipment type. Show takes the allowed
 * equip position (-1 for any), an outside filter and a callback. It then builds one toggle per
 * equipment type, enables only the matching ones and selects the first enabled one. Selecting a
 * type rebuilds the list from three sources: gear worn by characters in school, the vault, and the
 * backpack when the leader is in school. Only items that pass both the type check and the outside
 * filter are kept. Clicking an item passes it to the callback and closes the panel, and hovering
 * shows an item detail tooltip.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Custom;

public class PanelSelectEquip : PanelBase
{
    #region UI Variables

    public ItemList EquipTypeToggleList;
    public DynamicItemList OptionalEquipmentItemList;

    /// <summary>
    /// Holds the type ID of the selected toggle; the internal filter reads it, so it is set before
    /// the list is rebuilt.
    /// </summary>
    private int EquipToggleType;

    private Func<ItemData, bool> m_InternalFilterFunc;

    private Func<ItemData, bool> m_ExternalFilterFunc;

    private Action<ItemData> m_Callback;

    #endregion


    #region Panel

    public override void Init(params object[] args)
    {
        // Items without a known info entry, or of another equipment type, are dropped before the
        // outside filter is asked.
        m_InternalFilterFunc = (itemData) =>
        {
            if (!ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo))
            {
                return false;
            }

            if (itemInfo.GetEquipType() != EquipToggleType)
            {
                return false;
            }

            return m_ExternalFilterFunc(itemData);
        };

        OptionalEquipmentItemList.Init(DynamicItemList.UIDataType.Generic, InitOptionalEquipmentItem);
        OptionalEquipmentItemList.onDynamicItemInstantiate += OnItemInstantiate;
        EquipTypeToggleList.Init();
    }

    public override void Show(params object[] args)
    {
        // Show expects args in the order: position (-1 for any), item filter, then selection
        // callback.
        int availablePosType = (int)args[0];
        m_ExternalFilterFunc = args[1] as Func<ItemData, bool>;
        m_Callback = args[2] as Action<ItemData>;

        InitEquipTypeToggles(availablePosType);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        OptionalEquipmentItemList.ClearList();
    }

    public override void UnInit()
    {

    }

    #endregion

    private void InitEquipTypeToggles(int availableEquipPos)
    {
        int initSelectedIndex = -1;

        // Toggles from an earlier Show are removed, so the indices below start from 0 again.
        EquipTypeToggleList.Clear(true);
        using (ListPool<EquipmentTypeInfo>.Block(out List<EquipmentTypeInfo> localList))
        {
            foreach (var equipTypeInfo in ItemModel.Instance.mGameData.equipmentTypeInfos)
            {
                // Capsule and Shoes types never get a toggle here.
                if (equipTypeInfo.equipPos == (int)EquipType.Capsule || equipTypeInfo.equipPos == (int)EquipType.Shoes)
                {
                    continue;
                }
                localList.Add(equipTypeInfo);
            }

            // Toggles follow SortID order, so a toggle's index equals its place in localList.
            localList.Sort((item1, item2) =>
            {
                return item1.SortID.CompareTo(item2.SortID);
            });

            for (int i = 0; i < localList.Count; i++)
            {
                // The type is copied to a local so each toggle's closure keeps its own value.
                int type = localList[i].ID;
                var container = Container[EquipTypeToggleList.InstantiateItem(-1)];
                container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(localList[i].nameID);

                // -1 enables every listed type; otherwise only types whose equipPos matches stay
                // clickable.
                if (availableEquipPos == -1 || availableEquipPos == localList[i].equipPos)
                {
                    container.Toggle.interactable = true;
                    // Only turning a toggle on reacts; toggling another one off does not rebuild
                    // the list.
                    container.SetToggleOnValueChanged((isOn) =>
                    {
                        if (isOn)
                        {
                            EquipToggleType = type;
                            UpdateOptionalEquipmentList(true);
                        }
                    });

                    if (initSelectedIndex == -1)
                    {
                        initSelectedIndex = i;
                    }
                }
                else
                {
                    container.Toggle.interactable = false;
                }
            }
        }

        // 选中第一个可用的装备类型
        Container[EquipTypeToggleList.GetItem(initSelectedIndex)].Toggle.SetIsOnWithoutNotify(true);
        // The toggle is set without notifying and the listener is then invoked by hand, so the
        // list is built once even if the toggle was already on.
        Container[EquipTypeToggleList.GetItem(initSelectedIndex)].Toggle.onValueChanged.Invoke(true);
    }

    private void UpdateOptionalEquipmentList(bool reset)
    {
        // The list is pooled and goes back to the pool after the dynamic list has been given it.
        var itemList = ListPool<ItemData>.Get();


        // 所有已装备
        foreach (var id in CharacterModel.Instance.mUserData.PlayerChrIDList)
        {
            var chr = CharacterModel.Instance.GetChrByID(id);
            if (!chr.IsInSchool())
            {
                continue;
            }

            foreach (var pair in chr.EquipMap)
            {
                var item = ItemModel.Instance.GetItemDataByID(pair.Value);
                // Each worn item is tagged with its wearer's ID before filtering, which is what
                // later shows the equipped marker.
                item.SetProperty(ItemProperty.WearerID, id);
                if (m_InternalFilterFunc(item))
                {
                    itemList.Add(item);
                }
            }
        }

        // 装备仓库
        ItemModel.Instance.Inventory[InventoryType.Vault].CopyFilteredItemsByTypeTo(
            (int)ItemType.Equipment, m_InternalFilterFunc, itemList);

        var leader = CharacterModel.Instance.GetLeader();
        if (leader.IsInSchool())
        {
            // 装备背包
            ItemModel.Instance.Inventory[InventoryType.Backpack].CopyFilteredItemsByTypeTo(
                (int)ItemType.Equipment, m_InternalFilterFunc, itemList);
        }


        // Passing null sort options leaves the order to ItemSorter.
        ItemSorter.Sort(itemList, (List<ItemSortOption>)null);
        OptionalEquipmentItemList.SetDataList(itemList);
        OptionalEquipmentItemList.UpdateList(reset);

        ListPool<ItemData>.Recycle(itemList);
    }

    private void InitOptionalEquipmentItem(Transform trans, int index)
    {
        var container = Container[trans];
        OptionalEquipmentItemList.TryGetData(index, out ItemData itemData);
        container["Name"].TextMeshProUGUI.text = itemData.GetName();

        ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out ItemInfo itemInfo);
        ItemModel.Instance.SetItemIcon(itemInfo, itemData, container["Quality"].Image);

        itemData.SetAmountText(container["Amount"].TextMeshProUGUI);

        // A wearer ID of 0 or more means a character is wearing the item.
        int wearerID = itemData.GetProperty(ItemProperty.WearerID, true);
        container["Equiped"].Active = wearerID >= 0;
    }

    private void OnItemInstantiate(Transform trans)
    {
        var container = Container[trans];

        container["button"].SetButtonOnClick(() =>
        {
            // The item is found from the row's transform when it is clicked, not when the handler
            // is attached.
            if (OptionalEquipmentItemList.TryGetData(trans, out ItemData itemData))
            {
                m_Callback(itemData);
                UIManager.Instance.Close(this);
            }
        });

        // The tooltip opens a single item detail panel with the Alt key option on, and returns
        // null when the row has no data.
        Func<PanelBase> panelGetter = () =>
        {
            if (OptionalEquipmentItemList.TryGetData(trans, out ItemData itemData))
            {
                var args = ItemDetailUIArgs.Get();
                args.Item = itemData;
                args.EnableAltKey = true;
                var panel = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
                return panel;
            }
            return null;
        };

        container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, panelGetter);
    }
}
