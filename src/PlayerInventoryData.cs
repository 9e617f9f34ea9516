/*
 * Holds the player's items split into one InventoryCategoryData per InventoryType value below
 * Count, plus named lists of sort options, and converts both to and from JSON through LitJson. The
 * add, consume and move methods resolve an item's info through ItemModel.Instance and pick the
 * per-type list with GetInventoryList(itemInfo.Type). They then hand the list changes, deletions
 * and money updates to ItemModel. Items flagged IsMoney never enter a list: they are credited or
 * debited through AddMoney instead. Most mutating methods finish by calling
 * NotifyUIResourceChanged and NotifyUIInventoyChanged after the data has changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class PlayerInventoryData
{
    /// <summary>
    /// Indexed by (int)InventoryType, with length InventoryType.Count. Every index lookup in this
    /// class uses the caller's type directly, so passing Count would be out of range everywhere
    /// except the indexer.
    /// </summary>
    private InventoryCategoryData[] InventoryCategoryDatas;

    /// <summary>
    /// Sort option lists keyed by a caller-chosen string. Entries are created on demand by
    /// GetSortOptions or UpdateSortOptions, and are read and written by Convert and Export.
    /// </summary>
    private Dictionary<string, List<ItemSortOption>> ItemSortOptions;

    public PlayerInventoryData()
    {
        InventoryCategoryDatas = new InventoryCategoryData[(int)InventoryType.Count];
        ItemSortOptions = new Dictionary<string, List<ItemSortOption>>();

        // Fills slots from Vault up to Count, so every slot is filled only when Vault is the
        // enum's zero value.
        for (InventoryType i = InventoryType.Vault; i < InventoryType.Count; i++)
        {
            InventoryCategoryDatas[(int)i] = new InventoryCategoryData(i);
        }
    }

    /// <summary>
    /// Builds a fresh instance whose categories are already constructed, then overlays the JSON
    /// data on it. A key that is absent from input leaves the defaults in place.
    /// </summary>
    public static PlayerInventoryData Convert(IJsonWrapper input)
    {
        var ret = new PlayerInventoryData();

        IJsonWrapper tmpData;
        if (input.TryGetData("InventoryCategoryDatas", out tmpData))
        {
            int index = 0;
            // Entries are matched to existing slots by position, so the JSON array order must
            // follow InventoryType order. Entries beyond Count are ignored, and a shorter array
            // leaves the later categories at their defaults.
            foreach (IJsonWrapper item in tmpData)
            {
                InventoryCategoryData.Convert(item, ret.InventoryCategoryDatas[index++]);
                if (index >= (int)InventoryType.Count)
                    break;
            }
        }

        if (input.TryGetData("ItemSortOptions", out tmpData))
        {
            // Each property name becomes a key, and its array is converted element by element into
            // a new list.
            foreach (DictionaryEntry kv in tmpData as IDictionary)
            {
                string key = kv.Key as string;
                IList list = (IList)kv.Value;
                var value = new List<ItemSortOption>();
                foreach (IJsonWrapper data in list)
                {
                    value.Add(ItemSortOption.Convert(data));
                }
                ret.ItemSortOptions[key] = value;
            }
        }

        return ret;
    }

    /// <summary>
    /// Writes the same shape that Convert reads: an object holding an InventoryCategoryDatas array
    /// in enum order and an ItemSortOptions object that maps each key to an array of options.
    /// </summary>
    public static void Export(PlayerInventoryData playerInventoryData, JsonStreamWriter writer)
    {
        writer.WriteObjectStart();

        writer.WritePropertyName("InventoryCategoryDatas");
        writer.WriteArrayStart();
        var datas = playerInventoryData.InventoryCategoryDatas;
        for (int i = 0; i < datas.Length; i++)
        {
            InventoryCategoryData.Export(datas[i], writer);
        }
        writer.WriteArrayEnd(true);

        writer.WritePropertyName("ItemSortOptions");
        writer.WriteObjectStart();
        foreach (KeyValuePair<string, List<ItemSortOption>> it in playerInventoryData.ItemSortOptions)
        {
            writer.WritePropertyName(it.Key.ToString());
            writer.WriteArrayStart();
            foreach (ItemSortOption item in it.Value)
            {
                ItemSortOption.Export(item, writer);
            }
            writer.WriteArrayEnd(true);
        }
        writer.WriteObjectEnd(true);

        writer.WriteObjectEnd(true);
    }

    public void UpdateDataAfterLoaded()
    {
        // Forwards the post-load hook to each category in index order.
        for (int i = 0; i < (int)InventoryType.Count; i++)
        {
            InventoryCategoryDatas[i].UpdateDataAfterLoaded();
        }
    }

    public InventoryCategoryData this[InventoryType type]
    {
        get
        {
            // The Count sentinel yields null instead of an index error. Any other value is used as
            // an array index unchecked.
            if (type == InventoryType.Count)
                return null;

            return InventoryCategoryDatas[(int)type];
        }
    }

    /// <summary>
    /// Turns a money item into wallet money. The credited amount is clamped to what the item holds:
    /// asking for 50 from an item with Amount 30 credits 30 and leaves 0. When the item is emptied,
    /// its ID is removed from fromList (if one is given) and the item is deleted; otherwise the
    /// remainder stays where it is.
    /// </summary>
    void MoveMoneyToInventory_Internal(ItemData itemData, int amount, IList<int> fromList, MsgShowType msgType)
    {
        amount = UnityEngine.Mathf.Min(amount, itemData.Amount);
        ItemModel.Instance.AddMoney(amount, msgType);
        itemData.Amount -= amount;

        if (itemData.Amount <= 0)
        {
            fromList?.Remove(itemData.ID);
            ItemModel.Instance.DeleteItem(itemData, ItemStorageType.None);
        }
    }

    /// <summary>
    /// Creates a list seeded with the default options on first use and stores it before returning
    /// it. Later calls and Export therefore see the same list instance, and callers receive the
    /// live list rather than a copy.
    /// </summary>
    public List<ItemSortOption> GetSortOptions(string key)
    {
        if (!ItemSortOptions.TryGetValue(key, out var ret))
        {
            ret = new List<ItemSortOption>();
            ItemSortOptions[key] = ret;

            ItemSorter.CopyDefaultOptionTo(ret);
        }

        return ret;
    }

    public void UpdateSortOptions(string key, List<ItemSortOption> newOptions)
    {
        if (!ItemSortOptions.TryGetValue(key, out var options))
        {
            options = new List<ItemSortOption>();
            ItemSortOptions[key] = options;
        }

        // Replaces the contents in place instead of swapping in a new list, so references obtained
        // earlier from GetSortOptions see the new options.
        options.Clear();
        options.AddRange(newOptions);
    }

    /// <summary>
    /// The info is looked up first to learn its Type, because each category keeps a separate list
    /// per item type. When the info ID is unknown, this returns false with itemData left null.
    /// </summary>
    public bool TryGetItemByInfoId(InventoryType inventoryType, string infoId, out ItemData itemData)
    {
        itemData = null;
        if (!ItemModel.Instance.TryGetItemInfo(infoId, out var itemInfo))
            return false;

        var inventoryList = InventoryCategoryDatas[(int)inventoryType].GetInventoryList(itemInfo.Type);
        return inventoryList.TryGetItemByInfoId(infoId, out itemData);
    }

    /// <summary>
    /// Adds by info ID only if the backpack can carry it. For a non-money item, the per-unit Weight
    /// times amount must not exceed MaxBackpackLoad minus CurrentBackpackLoad. Example: Weight 3
    /// and amount 5 give 15, so with 12 load remaining it returns false and adds nothing. Money
    /// skips the weight check.
    /// </summary>
    public bool TryAddBackpackItem(string infoId, int amount, int quality = 0)
    {
        if (amount <= 0)
            return false;

        if (!ItemModel.Instance.TryGetItemInfo(infoId, out var itemInfo))
            return false;

        if (!itemInfo.CheckAttributes(ItemInfoAttributes.IsMoney))
        {
            {
                long totalWeight = itemInfo.GetProperty(ItemProperty.Weight) * amount;
                int remainingLoad = ItemModel.Instance.MaxBackpackLoad - ItemModel.Instance.CurrentBackpackLoad;

                // An exact fit passes: 15 remaining against a weight of 15 does not return here.
                if (remainingLoad < totalWeight)
                {
                    // Bag does not have enough space
                    return false;
                }
            }
        }

        AddItem(InventoryType.Backpack, infoId, amount, quality, MsgShowType.All);
        return true;
    }

    /// <summary>
    /// Same capacity check as the info-ID overload, but for an existing item. The weight is read
    /// from the item instance through GetProperty(Weight, true), and the item must still exist in
    /// ItemModel.
    /// </summary>
    public bool TryAddBackpackItem(ItemData itemData, int amount, MsgShowType showType = MsgShowType.None)
    {
        if (itemData == null || amount <= 0)
            return false;

        if (!ItemModel.Instance.ItemDataExists(itemData.ID))
            return false;

        if (!ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo))
            return false;

        if (!itemInfo.CheckAttributes(ItemInfoAttributes.IsMoney))
        {
            long totalWeight = itemData.GetProperty(ItemProperty.Weight, true) * amount;
            int remainingLoad = ItemModel.Instance.MaxBackpackLoad - ItemModel.Instance.CurrentBackpackLoad;

            if (remainingLoad < totalWeight)
            {
                // Bag does not have enough space
                return false;
            }
        }

        // AddItem returns nothing, so true here means the checks above passed, not that the move
        // itself succeeded.
        AddItem(InventoryType.Backpack, itemData, amount, showType);
        return true;
    }

    /// <summary>
    /// Moves an existing ItemData into the target category with a null source list, so MoveItem is
    /// given no list to remove the item from. Money items are credited to the wallet instead. The
    /// notifications and gain message fire only when MoveItem reports success, and the resource
    /// notification is sent only for Vault.
    /// </summary>
    public void AddItem(InventoryType inventoryType, ItemData itemData, int amount = 1, MsgShowType msgType = MsgShowType.None)
    {
        if (amount <= 0 || itemData == null)
            return;

        if (!ItemModel.Instance.ItemDataExists(itemData.ID))
            return;

        if (!ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo))
            return;

        if (itemInfo.CheckAttributes(ItemInfoAttributes.IsMoney))
        {
            MoveMoneyToInventory_Internal(itemData, amount, null, msgType);
            return;
        }

        var inventorList = InventoryCategoryDatas[(int)inventoryType].GetInventoryList(itemInfo.Type);
        if (ItemModel.Instance.MoveItem(itemData, itemInfo, amount, null, inventorList))
        {
            if (inventoryType == InventoryType.Vault)
                ItemModel.Instance.NotifyUIResourceChanged(itemInfo.GetProperty(ItemProperty.ResourceType));

            ItemModel.Instance.NotifyUIInventoyChanged(inventoryType, itemInfo.Type);

            ItemModel.Instance.ShowItemGainMessage(inventoryType, msgType, itemInfo, itemData, amount);
        }
    }

    /// <summary>
    /// Creates items from an info ID. A stackable item (MaxStack above 1) first tops up the
    /// existing stacks that CanMerge accepts for this info ID and quality. Any remainder is then
    /// generated as new ItemData and appended to the list. Money goes straight to AddMoney without
    /// touching any list.
    /// </summary>
    public void AddItem(InventoryType inventoryType, string itemInfoID, int amount = 1, int quality = 0, MsgShowType msgType = MsgShowType.None)
    {
        if (amount <= 0)
            return;

        if (!ItemModel.Instance.TryGetItemInfo(itemInfoID, out var itemInfo))
            return;

        if (itemInfo.CheckAttributes(ItemInfoAttributes.IsMoney))
        {
            ItemModel.Instance.AddMoney(amount, msgType);
            return;
        }

        {
            int remainingAmount = amount;

            var inventorList = InventoryCategoryDatas[(int)inventoryType].GetInventoryList(itemInfo.Type);
            if (itemInfo.MaxStack > 1)
            {
                foreach (int id in inventorList)
                {
                    if (!ItemModel.Instance.TryGetValidItemData(id, out var itemData))
                        continue;

                    if (!ItemModel.Instance.CanMerge(itemInfoID, quality, itemData))
                        continue;

                    // Room left in this stack. For example, MaxStack 20 holding 17 gives 3, so
                    // adding 10 puts 3 here and carries 7 on to the next stack or to new items.
                    int maximum = itemInfo.MaxStack - itemData.Amount;
                    if (maximum <= 0)
                        continue;

                    int move = UnityEngine.Mathf.Min(maximum, remainingAmount);
                    itemData.Amount += move;
                    remainingAmount -= move;

                    // Stops scanning once the whole amount has been merged, so nothing is
                    // generated below.
                    if (remainingAmount <= 0)
                        break;
                }
            }

            if (remainingAmount > 0)
            {
                using (ListPool<ItemData>.Block(out var generatedItems))
                {
                    // Only the leftover amount is passed on, and the generator decides how it is
                    // split into ItemData entries. Every generated entry is appended to the
                    // category list.
                    ItemModel.Instance.GenerateItemDataFromInfo(itemInfoID, generatedItems, remainingAmount, quality);

                    for (int i = 0; i < generatedItems.Count; ++i)
                    {
                        var itemData = generatedItems[i];
                        inventorList.Add(itemData);
                    }
                }
            }

            // The gain message reports the full requested amount, including units merged into
            // existing stacks. It appears only for Vault or while MapModel.IsTraveling.
            if (inventoryType == InventoryType.Vault || MapModel.IsTraveling)
            {
                // Show notification
                ItemModel.Instance.ShowItemGainMessage(inventoryType, msgType, itemInfo, null, amount);
            }

            // Unlike the ItemData overload, both notifications are sent for every target
            // inventory.
            ItemModel.Instance.NotifyUIResourceChanged(itemInfo.GetProperty(ItemProperty.ResourceType));
            ItemModel.Instance.NotifyUIInventoyChanged(inventoryType, itemInfo.Type);
        }
    }

    /// <summary>
    /// Removes up to amount units of one info ID, walking the list in order. Each stack no larger
    /// than the remainder is deleted whole, and the first larger stack is reduced instead. Example:
    /// stacks of 4 and 10 with amount 6 delete the 4 and leave 8. If fewer units exist than
    /// requested, all matching stacks are consumed. Money is debited through AddMoney with a
    /// negative amount.
    /// </summary>
    public void ConsumeItemByInfoID(InventoryType inventoryType, string itemInfoID, int amount = 1, bool exceptPoisoned = false, MsgShowType msgType = MsgShowType.None)
    {
        if (amount <= 0)
            return;

        if (!ItemModel.Instance.TryGetItemInfo(itemInfoID, out var itemInfo))
            return;

        if (itemInfo.CheckAttributes(ItemInfoAttributes.IsMoney))
        {
            ItemModel.Instance.AddMoney(-amount, msgType);
            return;
        }

        int totalConsumed = 0;

        var inventoryList = InventoryCategoryDatas[(int)inventoryType].GetInventoryList(itemInfo.Type);
        foreach (int itemDataId in inventoryList)
        {
            var itemData = ItemModel.Instance.GetItemDataByID(itemDataId);
            // Skips missing data, other info IDs and, when exceptPoisoned is set, poisoned items.
            // The null-conditional makes a missing item compare unequal, so it is skipped before
            // IsPoisoned runs.
            if (itemData?.InfoID != itemInfoID || (exceptPoisoned && itemData.IsPoisoned()))
                continue;

            int itemDataAmount = itemData.Amount;
            if (amount >= itemDataAmount)
            {
                amount -= itemDataAmount;
                totalConsumed += itemDataAmount;
                ItemModel.Instance.DeleteItem(inventoryList, itemData);
            }
            else
            {
                itemData.Amount -= amount;
                totalConsumed += amount;
                amount = 0;
            }

            if (amount == 0)
                break;
        }

        // The message reports the units actually removed, not the requested amount, and is skipped
        // when nothing matched.
        if (totalConsumed > 0 && (inventoryType == InventoryType.Vault || MapModel.IsTraveling))
        {
            ItemModel.Instance.ShowItemConsumedMessage(inventoryType, msgType, itemInfo, null, totalConsumed);
        }

        ItemModel.Instance.NotifyUIResourceChanged(itemInfo.GetProperty(ItemProperty.ResourceType));
        ItemModel.Instance.NotifyUIInventoyChanged(inventoryType, itemInfo.Type);
    }

    /// <summary>
    /// Consumes from one specific item. The amount is clamped to its stack, so the reported amount
    /// is what was removed, and the item is deleted from its category list only when emptied.
    /// </summary>
    public void ConsumeItemByDataID(InventoryType inventoryType, int itemDataID, int amount, MsgShowType msgType = MsgShowType.None)
    {
        if (amount <= 0)
            return;

        var itemData = ItemModel.Instance.GetItemDataByID(itemDataID);
        if (itemData == null)
            return;

        if (!ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo))
            return;

        amount = UnityEngine.Mathf.Min(amount, itemData.Amount);
        itemData.Amount -= amount;

        if (itemData.Amount <= 0)
        {
            var inventoryList = InventoryCategoryDatas[(int)inventoryType].GetInventoryList(itemInfo.Type);
            ItemModel.Instance.DeleteItem(inventoryList, itemData);
        }

        if (inventoryType == InventoryType.Vault || MapModel.IsTraveling)
        {
            ItemModel.Instance.ShowItemConsumedMessage(inventoryType, msgType, itemInfo, itemData, amount);
        }

        ItemModel.Instance.NotifyUIResourceChanged(itemInfo.GetProperty(ItemProperty.ResourceType));
        ItemModel.Instance.NotifyUIInventoyChanged(inventoryType, itemInfo.Type);
    }

    /// <summary>
    /// Deletes every matching stack regardless of its count. For money it debits the whole current
    /// balance. Only the inventory-changed notification follows, with no resource notification or
    /// message.
    /// </summary>
    public void ConsumeAllItemByInfoID(InventoryType inventoryType, string itemInfoID, bool exceptPoisoned = false)
    {
        if (!ItemModel.Instance.TryGetItemInfo(itemInfoID, out var itemInfo))
            return;

        if (itemInfo.CheckAttributes(ItemInfoAttributes.IsMoney))
        {
            ItemModel.Instance.AddMoney(-ItemModel.Instance.GetMoney(), MsgShowType.None);
            return;
        }

        var inventoryList = InventoryCategoryDatas[(int)inventoryType].GetInventoryList(itemInfo.Type);
        foreach (int itemId in inventoryList)
        {
            var itemData = ItemModel.Instance.GetItemDataByID(itemId);
            if (itemData?.InfoID != itemInfoID || (exceptPoisoned && itemData.IsPoisoned()))
                continue;

            ItemModel.Instance.DeleteItem(inventoryList, itemData);
        }

        ItemModel.Instance.NotifyUIInventoyChanged(inventoryType, itemInfo.Type);
    }

    /// <summary>
    /// Unlocks the item before moving it between two categories. A money item goes to the wallet
    /// and is removed from the source list once emptied. Backpack and Vault are both notified,
    /// whatever the source and target are.
    /// </summary>
    public void MoveInventoryItem(ItemData itemData, int amount, InventoryType srcInventoryType, InventoryType targetInventoryType)
    {
        if (itemData == null || amount <= 0)
            return;

        if (!ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo))
            return;

        ItemModel.Instance.SetItemLocked(itemData.ID, false);

        var srcInventoryList = InventoryCategoryDatas[(int)srcInventoryType].GetInventoryList(itemInfo.Type);

        if (itemInfo.CheckAttributes(ItemInfoAttributes.IsMoney))
        {
            MoveMoneyToInventory_Internal(itemData, amount, srcInventoryList, MsgShowType.None);
        }
        else
        {
            var targetInventoryList = InventoryCategoryDatas[(int)targetInventoryType].GetInventoryList(itemInfo.Type);
            ItemModel.Instance.MoveItem(itemData, itemInfo, amount, srcInventoryList, targetInventoryList);
        }

        ItemModel.Instance.NotifyUIResourceChanged(itemInfo.GetProperty(ItemProperty.ResourceType));
        ItemModel.Instance.NotifyUIInventoyChanged(InventoryType.Backpack, itemInfo.Type);
        ItemModel.Instance.NotifyUIInventoyChanged(InventoryType.Vault, itemInfo.Type);
    }

    /// <summary>
    /// Moves each item's full Amount from one category to another. The distinct item types and
    /// positive resource types are gathered into pooled sets, so each notification fires once per
    /// type rather than once per item. Locked items are skipped unless ignoreLockedItem is true, in
    /// which case they are unlocked and moved.
    /// </summary>
    public void MoveInventoryItems(List<int> items, bool ignoreLockedItem, InventoryType srcInventoryType, InventoryType targetInventoryType)
    {
        var typeNotifySet = HashSetPool<int>.Get();
        var resourceNotifySet = HashSetPool<int>.Get();

        foreach (int itemId in items)
        {
            var itemData = ItemModel.Instance.GetItemDataByID(itemId);
            if (!ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo))
                continue;

            if (ignoreLockedItem)
            {
                ItemModel.Instance.SetItemLocked(itemId, false);
            }
            else if (ItemModel.Instance.IsItemLocked(itemId))
            {
                continue;
            }

            var srcInventoryList = InventoryCategoryDatas[(int)srcInventoryType].GetInventoryList(itemInfo.Type);

            // Money is handled before the sets are filled, so money items add no notifications of
            // their own.
            if (itemInfo.CheckAttributes(ItemInfoAttributes.IsMoney))
            {
                MoveMoneyToInventory_Internal(itemData, itemData.Amount, srcInventoryList, MsgShowType.None);
                continue;
            }

            typeNotifySet.Add(itemInfo.Type);
            int resourceType = itemInfo.GetProperty(ItemProperty.ResourceType);
            if (resourceType > 0)
                resourceNotifySet.Add(resourceType);

            var targetInventoryList = InventoryCategoryDatas[(int)targetInventoryType].GetInventoryList(itemInfo.Type);

            ItemModel.Instance.MoveItem(itemData, itemInfo, itemData.Amount, srcInventoryList, targetInventoryList);
        }

        foreach (int ri in resourceNotifySet)
            ItemModel.Instance.NotifyUIResourceChanged(ri);

        foreach (int ri in typeNotifySet)
        {
            ItemModel.Instance.NotifyUIInventoyChanged(InventoryType.Backpack, ri);
            ItemModel.Instance.NotifyUIInventoyChanged(InventoryType.Vault, ri);
        }

        // The sets came from HashSetPool and go back only after both notification loops are done
        // with them.
        HashSetPool<int>.Recycle(typeNotifySet);
        HashSetPool<int>.Recycle(resourceNotifySet);
    }

    /// <summary>
    /// Moves from a category into a caller-owned ID list, unlocking the item first. The list is
    /// re-sorted with ItemSorter only when MoveItem succeeded, sorting was requested and the list's
    /// count grew. A move that adds no new entry therefore skips the sort.
    /// </summary>
    public void MoveInventoryItemTo(ItemData itemData, int amount, InventoryType srcInventoryType, List<int> toList, bool sortAfterMove = true)
    {
        if (itemData == null || amount <= 0)
            return;

        if (!ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo))
            return;

        ItemModel.Instance.SetItemLocked(itemData.ID, false);

        var srcInventoryList = InventoryCategoryDatas[(int)srcInventoryType].GetInventoryList(itemInfo.Type);

        int oldCount = toList.Count;
        if (ItemModel.Instance.MoveItem(itemData, itemInfo, amount, srcInventoryList, toList) && sortAfterMove)
        {
            if (toList.Count > oldCount)
                ItemSorter.Sort(toList);
        }

        if (srcInventoryType == InventoryType.Vault)
            ItemModel.Instance.NotifyUIResourceChanged(itemInfo.GetProperty(ItemProperty.ResourceType));

        ItemModel.Instance.NotifyUIInventoyChanged(srcInventoryType, itemInfo.Type);
    }

    /// <summary>
    /// Takes an item from any list, or from none when fromList is null, into a category. It returns
    /// true for money, which is credited up to the item's amount, or when MoveItem succeeds. Items
    /// no longer registered in ItemModel are rejected.
    /// </summary>
    public bool MoveItemToInventory(ItemData itemData, int amount, List<int> fromList, InventoryType targetInventoryType)
    {
        if (itemData == null || amount <= 0)
            return false;

        if (!ItemModel.Instance.ItemDataExists(itemData.ID))
            return false;

        if (!ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo))
            return false;

        if (itemInfo.CheckAttributes(ItemInfoAttributes.IsMoney))
        {
            MoveMoneyToInventory_Internal(itemData, amount, fromList, MsgShowType.None);
            return true;
        }

        var inventorList = InventoryCategoryDatas[(int)targetInventoryType].GetInventoryList(itemInfo.Type);
        if (ItemModel.Instance.MoveItem(itemData, itemInfo, amount, fromList, inventorList))
        {
            if (targetInventoryType == InventoryType.Vault)
                ItemModel.Instance.NotifyUIResourceChanged(itemInfo.GetProperty(ItemProperty.ResourceType));

            ItemModel.Instance.NotifyUIInventoyChanged(targetInventoryType, itemInfo.Type);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Bulk move with no source list, moving each item's full Amount. Resource types are collected
    /// only when the target is Vault, and money items are credited in full.
    /// </summary>
    public void MoveItemsToInventory(List<int> items, InventoryType targetInventoryType)
    {
        var typeNotifySet = HashSetPool<int>.Get();
        var resourceNotifySet = HashSetPool<int>.Get();

        foreach (int itemId in items)
        {
            var itemData = ItemModel.Instance.GetItemDataByID(itemId);
            if (!ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo))
                continue;

            if (itemInfo.CheckAttributes(ItemInfoAttributes.IsMoney))
            {
                MoveMoneyToInventory_Internal(itemData, itemData.Amount, null, MsgShowType.None);
                continue;
            }

            typeNotifySet.Add(itemInfo.Type);
            if (targetInventoryType == InventoryType.Vault)
            {
                int resourceType = itemInfo.GetProperty(ItemProperty.ResourceType);
                if (resourceType > 0)
                    resourceNotifySet.Add(resourceType);
            }

            var inventorList = InventoryCategoryDatas[(int)targetInventoryType].GetInventoryList(itemInfo.Type);
            ItemModel.Instance.MoveItem(itemData, itemInfo, itemData.Amount, null, inventorList);
        }

        foreach (int ri in resourceNotifySet)
            ItemModel.Instance.NotifyUIResourceChanged(ri);

        foreach (int ri in typeNotifySet)
            ItemModel.Instance.NotifyUIInventoyChanged(targetInventoryType, ri);

        HashSetPool<int>.Recycle(typeNotifySet);
        HashSetPool<int>.Recycle(resourceNotifySet);
    }
}
