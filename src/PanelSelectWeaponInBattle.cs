/*
 * Lets the player change a battle entity's weapon during battle while game time is frozen. Show
 * sets timeScale to 0 and Hide restores it from BattleManager. UpdateOptionalEquipmentList gathers
 * weapons from the vault and/or backpack depending on where the character is, filters them by the
 * category chosen with the type toggles, sorts them and puts the equipped weapon first. Clicking
 * the equipped weapon unequips it; clicking another equips it from the storage recorded for it.
 * Either one closes the panel on success.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelSelectWeaponInBattle : PanelBase
{
    public ItemList EquipTypeToggleList;

    public ItemList OptionalEquipmentItemList;

    public Transform EquipedIcon;

    // Data
    List<ItemData> OptionalEquipList;
    /// <summary>
    /// IDs of the candidates that came from the vault. The equip click uses it to pick the storage
    /// type.
    /// </summary>
    HashSet<int> InventoryItemSet;

    /// <summary>
    /// -1 means all categories; otherwise it holds an equipment type ID.
    /// </summary>
    int EquipToggleType;

    BattleEntity Entity;

    /// <summary>
    /// -1 when the character has no equipped weapon.
    /// </summary>
    int EquipedWeaponID;

    Func<ItemData, bool> FilterFunc;

    #region PanelBase
    public override void Init(params object[] args)
    {
        // Rejects items whose info is unknown, whose durability is 0 or below, that are not
        // weapons, or that are outside the chosen category.
        FilterFunc = (itemData) =>
        {
            if (!ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out var info) || itemData.GetProperty(ItemProperty.Durability) <= 0)
            {
                return false;
            }

            if (!info.IsWeapon())
            {
                return false;
            }

            if (EquipToggleType != -1 && info.GetEquipType() != EquipToggleType)
            {
                return false;
            }

            return true;
        };

        // Click and tooltip handlers are attached once per created row in OnItemInstantiate.
        // InitOptionalEquipmentItem rebinds the data each time a row shows an index.
        OptionalEquipmentItemList.Init(InitOptionalEquipmentItem);
        OptionalEquipmentItemList.onDynamicItemInstantiate += OnItemInstantiate;
        InitEquipTypeToggles();

        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        OptionalEquipList = ListPool<ItemData>.Get();
        InventoryItemSet = HashSetPool<int>.Get();

        Time.timeScale = 0;

        // args[0] is expected to be the BattleEntity whose weapon is being changed.
        Entity = args[0] as BattleEntity;

        // 默认为全部
        EquipToggleType = -1;
        // Checks the "all" toggle, created first in InitEquipTypeToggles, without firing its
        // handler, so the list is built by the direct call below.
        mContainer[EquipTypeToggleList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);

        UpdateOptionalEquipmentList(true);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        OptionalEquipmentItemList.SetDynamicTotalCount(0);

        // Restores 0 if the battle is paused; otherwise it restores the current play speed.
        Time.timeScale = BattleManager.Instance.Paused ? 0 : BattleManager.Instance.PlaySpeed;

        ListPool<ItemData>.Recycle(OptionalEquipList);
        HashSetPool<int>.Recycle(InventoryItemSet);
    }

    public override void UnInit()
    {
        
    }
    #endregion

    /// <summary>
    /// Creates the "all" toggle first, then one toggle for each equipment type with equipPos 0,
    /// ordered by SortID. Each handler reacts only when its toggle turns on.
    /// </summary>
    void InitEquipTypeToggles()
    {
        EquipTypeToggleList.Init();

        // 创建全部选项
        TransformContainer con =  Container[EquipTypeToggleList.InstantiateItem(-1)];
        con["Name"].TextMeshProUGUI.text = "全部";
        con.SetToggleOnValueChanged((isOn) => {
            if (isOn)
            {
                EquipToggleType = -1;
                UpdateOptionalEquipmentList(true);
            }
        });

        using(ListPool<EquipmentTypeInfo>.Block(out var typeList))
        {
            foreach (var kv in ItemModel.Instance.mGameData.equipmentTypeInfos)
            {
                if (kv.equipPos == 0)
                {
                    typeList.Add(kv);
                }
            }

            typeList.Sort((item1, item2) =>
            {
                return item1.SortID.CompareTo(item2.SortID);
            });

            for(int i = 0; i < typeList.Count; ++i)
            {
                // Copied into a local so each handler captures its own type.
                int type = typeList[i].ID;
                con = Container[EquipTypeToggleList.InstantiateItem(-1)];
                con["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(typeList[i].nameID);
                con.SetToggleOnValueChanged((isOn) => {
                    if (isOn)
                    {
                        EquipToggleType = type;
                        UpdateOptionalEquipmentList(true);
                    }
                });
            }
        }
    }

    void UpdateOptionalEquipmentList(bool reset)
    {
        OptionalEquipList.Clear();
        InventoryItemSet.Clear();

        // Hidden here and shown again by the binder when the equipped weapon's row is bound.
        EquipedIcon.gameObject.SetActive(false);

        // In school, vault weapons are offered, plus backpack weapons only for the leader.
        // Otherwise, backpack weapons are offered only while travelling, and no storage is
        // searched at all.
        if (Entity.Chr.IsInSchool())
        {
            ItemModel.Instance.Inventory[InventoryType.Vault].CopyFilteredItemsByTypeTo(2, FilterFunc, OptionalEquipList);
            // Filled before any backpack items are appended, so the set holds vault items only.
            foreach(var item in OptionalEquipList)
            {
                InventoryItemSet.Add(item.ID);
            }

            if (Entity.Chr.ID == CharacterModel.Instance.mUserData.LeaderChrID)
            {
                ItemModel.Instance.Inventory[InventoryType.Backpack].CopyFilteredItemsByTypeTo(2, FilterFunc, OptionalEquipList);
            }
        }
        else
        {
            WorkData workData = SchoolModel.Instance.GetWorkData(Entity.Chr.ID);
            if (workData.Schedule == DispatchType.Travel)
            {
                ItemModel.Instance.Inventory[InventoryType.Backpack].CopyFilteredItemsByTypeTo(2, FilterFunc, OptionalEquipList);
            }
        }

        ItemSorter.Sort(OptionalEquipList);

        // The equipped weapon is added after sorting so it always sits at index 0. It skips
        // FilterFunc and is shown only when it matches the category, but its ID is recorded either
        // way.
        if (Entity.Chr.TryGetEquipItem(0, out var weaponData) && ItemModel.Instance.TryGetItemInfo(weaponData?.InfoID, out var weaponInfo))
        {
            EquipedWeaponID = weaponData.ID;

            if (EquipToggleType == -1 || weaponInfo.GetEquipType() == EquipToggleType)
            {
                OptionalEquipList.Insert(0, weaponData);
            }
        }
        else
        {
            EquipedWeaponID = -1;
        }

        OptionalEquipmentItemList.SetDynamicTotalCount(OptionalEquipList.Count, reset);
    }

    void InitOptionalEquipmentItem(Transform trans, int index)
    {
        TransformContainer con = Container[trans];

        ItemData data = OptionalEquipList[index];

        con["Name"].TextMeshProUGUI.text = data.GetName();

        ItemModel.Instance.TryGetItemInfo(data.InfoID, out var info);
        ItemModel.Instance.SetItemIcon(info, data, con["Quality"].Image);

        data.SetAmountText(con["Amount"].TextMeshProUGUI);

        if (data.ID == EquipedWeaponID)
        {
            // A single icon is moved onto whichever row currently shows the equipped weapon.
            EquipedIcon.SetParent(con.transform, false);
            if (!EquipedIcon.gameObject.activeSelf)
            {
                EquipedIcon.gameObject.SetActive(true);
            }
        }
    }

    void OnItemInstantiate(Transform trans)
    {
        TransformContainer con = Container[trans];
        // The index is looked up from the transform at click time because rows are recycled
        // between indices.
        con["button"].SetButtonOnClick(() =>
        {
            if (OptionalEquipmentItemList.TryGetItemIndex(trans, out int index))
            {
                OnEquipmentItemClick(index);
            }
        });

        // Opens the item detail with a tip chosen by whether the item is equipped. Only
        // non-equipped items also pass the character ID.
        Func<PanelBase> overrideFunc = () =>
        {
            if (OptionalEquipmentItemList.TryGetItemIndex(trans, out int index))
            {
                var args = ItemDetailUIArgs.Get();
                args.Item = OptionalEquipList[index];
                args.EnableAltKey = true;

                if (args.Item.ID != EquipedWeaponID)
                {
                    args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1827"));
                    args.ChrID = Entity.Chr.ID;
                }
                else
                {
                    args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1904"));
                }

                return UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, args);
            }

            return null;
        };
        con.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, overrideFunc);
    }

    /// <summary>
    /// Clicking the equipped weapon unequips it and closes the panel. Any other weapon is equipped
    /// from the vault if it came from there, else from the backpack, and the panel closes only when
    /// the command returns true.
    /// </summary>
    void OnEquipmentItemClick(int index)
    {
        var item = OptionalEquipList[index];

        if (item.ID == EquipedWeaponID)
        {
            // 卸下
            Entity.UnequipWeaponCommand(item);
            UIManager.Instance.Close(this);
        }
        else
        {
            // 穿戴
            if (Entity.EquipWeaponCommand(InventoryItemSet.Contains(item.ID) ? ItemStorageType.Vault : ItemStorageType.Backpack, item))
            {
                UIManager.Instance.Close(this);
            }
        }
    }
}
