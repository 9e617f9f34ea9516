/*
 * Lists damaged equipment the player can repair and carries out repairs, paying either money or a
 * repair material from the backpack depending on the RepairType passed to Show. Show takes a
 * pooled list and map, fills the list through InitNeedRepairEquipList, and hands its count to the
 * recycling ItemList, which calls InitEquipItem for each visible cell. Hide returns both pooled
 * containers, so Show and Hide must alternate. Clicking a cell repairs one item through
 * OnRepairBtn, while OnRepairAllBtn totals every listed cost and asks for confirmation first. Both
 * paths remove repaired entries from NeedRepairEquipList and resize the list view to match.
 */
using System;
using System.Collections.Generic;

public class PanelRepairEquip : PanelBase
{
    /// <summary>
    /// Only Item is handled apart when charging: it pays with the repair material, while
    /// Interaction and Smithy pay money. Only Smithy changes which characters and inventories are
    /// scanned.
    /// </summary>
    public enum RepairType
    {
        Interaction,
        Item,
        Smithy
    }
    public ItemList RepairEquipmentList;

    /// <summary>
    /// Items shown in the list, indexed by cell index in InitEquipItem. It is taken from ListPool
    /// in Show and returned in Hide, so it is valid only while the panel is shown.
    /// </summary>
    private List<ItemData> NeedRepairEquipList; 
    private RepairType m_RepairType;
    /// <summary>
    /// Caches each recycled cell's UIItemData by transform instance ID, so its click handler is
    /// wired once per cell for each Show.
    /// </summary>
    private Dictionary<int, UIItemData> UIItemDataMap;

    public override void Init(params object[] args)
    {
        mContainer["RepairAllBtn"].SetButtonOnClick(OnRepairAllBtn);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtn);
        // InitEquipItem is registered as the per-cell fill callback, and cells are filled later as
        // the total count is set.
        RepairEquipmentList.Init(InitEquipItem);
    }

    public override void Show(params object[] args)
    {
        UIItemDataMap = DictionaryPool<int, UIItemData>.Get();
        NeedRepairEquipList = ListPool<ItemData>.Get();
        // args[0] must be a RepairType. It is read before the list is built because it decides
        // what gets scanned and how costs are shown.
        m_RepairType = (RepairType) args[0];
        InitNeedRepairEquipList();
        RepairEquipmentList.SetDynamicTotalCount(NeedRepairEquipList.Count, false);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        // The view is emptied before the pooled list and map go back to their pools, since its
        // cells read NeedRepairEquipList by index.
        RepairEquipmentList.SetDynamicTotalCount(0);
        ListPool<ItemData>.Recycle(NeedRepairEquipList);
        DictionaryPool<int, UIItemData>.Recycle(UIItemDataMap);
    }

    public override void UnInit()
    {

    }

    /// <summary>
    /// Smithy mode scans every player character who is in school plus the vault, and adds the
    /// backpack only when the leader is also in school. The other modes scan dispatched characters
    /// and always add the backpack. For characters, only the Weapon and Special slots are checked,
    /// and an equipped item is added whenever it is damaged, with no item-type test.
    /// </summary>
    private void InitNeedRepairEquipList()
    {
        NeedRepairEquipList.Clear();
        Character leader = CharacterModel.Instance.GetLeader();
        if (m_RepairType == RepairType.Smithy)
        {
            foreach (int chrID in CharacterModel.Instance.mUserData.PlayerChrIDList)
            {
                Character chr = CharacterModel.Instance.GetChrByID(chrID);
                if (!chr.IsInSchool())
                    continue;
                if (chr.EquipMap.TryGetValue((int) EquipmentPosition.Weapon, out var weaponID))
                {
                    ItemData weaponData = ItemModel.Instance.GetItemDataByID(weaponID);
                    if (weaponData.IsDamaged())
                    {
                        NeedRepairEquipList.Add(weaponData);
                    }
                }

                if (chr.EquipMap.TryGetValue((int) EquipmentPosition.Special, out var outfitID))
                {
                    ItemData outfitData = ItemModel.Instance.GetItemDataByID(outfitID);
                    if (outfitData.IsDamaged())
                    {
                        NeedRepairEquipList.Add(outfitData);
                    }
                }
            }

            // Vault equipment is always included in Smithy mode and filtered by
            // AddItemToNeedRepairEquipList.
            InventoryList vaultInventoryList = ItemModel.Instance.Inventory[InventoryType.Vault].GetInventoryList((int) ItemType.Equipment);
            AddItemToNeedRepairEquipList(vaultInventoryList);

            //如果当前界面不在马车，添加背包物品
            if (leader.IsInSchool())
            {
                InventoryList backpackInventoryList = ItemModel.Instance.Inventory[InventoryType.Backpack].GetInventoryList((int) ItemType.Equipment);
                AddItemToNeedRepairEquipList(backpackInventoryList);
            }
        }
        else
        {
            // Dispatched characters are taken without the school check used in Smithy mode.
            foreach (int chrID in MapModel.Instance.mUserData.DispatchedChrIDList)
            {
                Character chr = CharacterModel.Instance.GetChrByID(chrID);
                if (chr.EquipMap.TryGetValue((int) EquipmentPosition.Weapon, out var weaponID))
                {
                    ItemData weaponData = ItemModel.Instance.GetItemDataByID(weaponID);
                    if (weaponData.IsDamaged())
                    {
                        NeedRepairEquipList.Add(weaponData);
                    }
                }

                if (chr.EquipMap.TryGetValue((int) EquipmentPosition.Special, out var outfitID))
                {
                    ItemData outfitData = ItemModel.Instance.GetItemDataByID(outfitID);
                    if (outfitData.IsDamaged())
                    {
                        NeedRepairEquipList.Add(outfitData);
                    }
                }
            }

            //添加背包物品
            {
                InventoryList backpackInventoryList = ItemModel.Instance.Inventory[InventoryType.Backpack].GetInventoryList((int) ItemType.Equipment);
                AddItemToNeedRepairEquipList(backpackInventoryList);
            }
        }
    }
    
    /// <summary>
    /// Adds an inventory item only when its info is found, it is a weapon or of SpecialEquipment
    /// subtype, and it is damaged. Other equipment in the same list is skipped.
    /// </summary>
    private void AddItemToNeedRepairEquipList(InventoryList inventoryList)
    {
        for (int i = 0; i < inventoryList.Count; i++)
        {
            int itemID = inventoryList[i];
            var itemData = ItemModel.Instance.GetItemDataByID(itemID);
            if (ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo) && (itemInfo.IsWeapon() || itemInfo.SubType == (int)ItemSubType.SpecialEquipment) && itemData.IsDamaged())
            {
                NeedRepairEquipList.Add(itemData);
            }
        }
    }

    private void InitEquipItem(UnityEngine.Transform trans,int index)
    {
        // Cells can be filled after the panel has closed and the list has been recycled; this
        // guard skips them.
        if (!isOpen) return;
        ItemData repairEquipData = NeedRepairEquipList[index];

        var container = mContainer[trans];
        var instanceID = trans.GetInstanceID();
        // A cell seen for the first time gets its component looked up and OnRepairBtn attached.
        // Later fills of the same cell only change its item ID.
        if (!UIItemDataMap.TryGetValue(instanceID, out var uiWeaponIcon))
        {
            uiWeaponIcon = trans.GetComponent<UIItemData>();
            UIItemDataMap[instanceID] = uiWeaponIcon;
            uiWeaponIcon.onClick = OnRepairBtn;
        }
        uiWeaponIcon.SetItemID(repairEquipData.ID);
        uiWeaponIcon.Refresh();

        // Non-Item modes show the money cost as a plain number, while Item mode shows the material
        // count through localized format 1547.
        if (m_RepairType != RepairType.Item)
        {
            int cost = repairEquipData.CalcRepairCost();
            container["Cost"].TextMeshProUGUI.SetText("{0}", cost);
        }
        else
        {
            int repairMaterialCount = repairEquipData.CalcRepairMaterialCount();
            container["Cost"].TextMeshProUGUI.SetText(LocalizationManager.Instance.GetText("1547"), repairMaterialCount);
        }

        // A positive wearer ID shows the wearer's name. Otherwise the field is cleared so a
        // recycled cell does not keep a previous item's name.
        var wearerID = repairEquipData.GetProperty(ItemProperty.WearerID, true);
        if (wearerID > 0)
        {
            var chr = CharacterModel.Instance.GetChrByID(wearerID);
            container["EquipChr"].TextMeshProUGUI.SetText(chr?.GetName());
        }
        else
        {
            container["EquipChr"].TextMeshProUGUI.SetText(string.Empty);
        }
    }

    /// <summary>
    /// Looks the item up again by the clicked ID. Durability is updated before payment is taken,
    /// and both happen only after the cost checks pass.
    /// </summary>
    private void OnRepairBtn(int itemID)
    {
        ItemData repairEquipData = ItemModel.Instance.GetItemDataByID(itemID);
        if (m_RepairType != RepairType.Item)
        {
            int cost = repairEquipData.CalcRepairCost();
            // A zero cost returns without repairing or removing the entry, so it stays in the
            // list.
            if (cost == 0)
            {
                return;
            }
            // Example: a cost of 120 with 100 money shows the failure text and changes nothing.
            if (cost > ItemModel.Instance.GetMoney())
            {
                string content = LocalizationManager.Instance.GetText(ConstText.FailedToRepair);
                RecordModel.Instance.AddFloatText(content);
                return;
            }
            
            repairEquipData.UpdateDurability();
            ItemModel.Instance.AddMoney(-cost, MsgShowType.FloatText);
        }
        else
        {
            int repairMaterialCount = repairEquipData.CalcRepairMaterialCount();
            if (repairMaterialCount == 0)
            {
                return;
            }
            // When CompareItemAmount with CompareType.Less reports true for the repair material
            // and the needed count, the repair is refused with text 1548 and nothing is consumed.
            bool enough = ItemModel.Instance.Inventory[InventoryType.Backpack].CompareItemAmount(ItemModel.Instance.mGameData.RepairMaterialID, false, repairMaterialCount, CompareType.Less);
            if (enough)
            {
                string content = LocalizationManager.Instance.GetText("1548");
                RecordModel.Instance.AddFloatText(content);
                return;
            }
            repairEquipData.UpdateDurability();
            ItemModel.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Backpack, ItemModel.Instance.mGameData.RepairMaterialID, repairMaterialCount, false, MsgShowType.FloatText);
        }
        
        AudioManager.Instance.PlayForgeAudio();
        //从维修列表中移除
        for (int i = NeedRepairEquipList.Count-1; i >= 0; i--)
        {
            // Only the first match from the end is removed, so one entry is dropped per repair.
            if (NeedRepairEquipList[i].ID == itemID)
            {
                NeedRepairEquipList.RemoveAt(i);
                break;
            }
        }

        // Resizing the view refills the remaining cells, so the indexes used in InitEquipItem line
        // up with the shortened list.
        RepairEquipmentList.SetDynamicTotalCount(NeedRepairEquipList.Count, false);
    }

    /// <summary>
    /// Both branches sum the cost of every listed entry, refuse when the sum is zero or cannot be
    /// paid, and otherwise open a Yes/No prompt. Repairs and payment happen only in the prompt
    /// callback.
    /// </summary>
    private void OnRepairAllBtn()
    {
        if (m_RepairType != RepairType.Item)
        {
            // Example: listed costs of 30, 0 and 45 give a total of 75. With 60 money, the failure
            // text is shown and the prompt never opens.
            int totalCost = 0;
            foreach (ItemData repairEquipData in NeedRepairEquipList)
            {
                int cost = repairEquipData.CalcRepairCost();
                totalCost += cost;
            }

            if (totalCost == 0)
            {
                return;
            }
            if (totalCost > ItemModel.Instance.GetMoney())
            {
                string failText = LocalizationManager.Instance.GetText(ConstText.FailedToRepair);
                RecordModel.Instance.AddFloatText(failText);
                return;
            }
            
            // The callback charges the totalCost computed at click time and repairs whatever is in
            // NeedRepairEquipList when it runs. It then clears the list and empties the view.
            Action<bool> callback = confirm =>
            {
                if (confirm)
                {
                    foreach (ItemData repairEquipData in NeedRepairEquipList)
                    {
                        repairEquipData.UpdateDurability();
                    }
                    ItemModel.Instance.AddMoney(-totalCost, MsgShowType.FloatText);
                    NeedRepairEquipList.Clear();
                    RepairEquipmentList.SetDynamicTotalCount(NeedRepairEquipList.Count);
                    AudioManager.Instance.PlayForgeAudio();
                }
            };
            // The money total is formatted with GetMoneyText for the confirmation message.
            string content = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.ConfirmRepair), ItemModel.Instance.GetMoneyText(totalCost));
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = content,
                Callback = callback,
                Buttons = PromptButton.Yes | PromptButton.No
            });
        }
        else
        {
            int totalCost = 0;
            foreach (ItemData repairEquipData in NeedRepairEquipList)
            {
                int cost = repairEquipData.CalcRepairMaterialCount();
                totalCost += cost;
            }

            if (totalCost == 0)
            {
                return;
            }
            
            // This is the same material check as in OnRepairBtn, applied to the summed count.
            var enough = ItemModel.Instance.Inventory[InventoryType.Backpack].CompareItemAmount(ItemModel.Instance.mGameData.RepairMaterialID, false, totalCost, CompareType.Less);
            if (enough)
            {
                string failText = LocalizationManager.Instance.GetText("1548");
                RecordModel.Instance.AddFloatText(failText);
                return;
            }
            
            Action<bool> callback = confirm =>
            {
                if (confirm)
                {
                    foreach (ItemData repairEquipData in NeedRepairEquipList)
                    {
                        repairEquipData.UpdateDurability();
                    }
                    ItemModel.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Backpack, ItemModel.Instance.mGameData.RepairMaterialID, totalCost, false, MsgShowType.FloatText);
                    NeedRepairEquipList.Clear();
                    RepairEquipmentList.SetDynamicTotalCount(NeedRepairEquipList.Count);
                    AudioManager.Instance.PlayForgeAudio();
                }
            };
            // The material prompt formats the plain total with text 1577 rather than with money
            // text.
            string content = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText("1577"), totalCost.ToString());
            UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = content,
                Callback = callback,
                Buttons = PromptButton.Yes | PromptButton.No
            });
        }
    }
    
    private void OnCloseBtn()
    {
        UIManager.Instance.Close(this);
    }
}
