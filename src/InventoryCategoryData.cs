/*
 * Keeps one inventory's item IDs split into lists by item type and answers queries over them.
 * Convert and Export read and write the inventory type and the per-type lists as JSON, with list
 * contents handled by InventoryList. After loading, UpdateDataAfterLoaded drops IDs whose item or
 * info cannot be found and moves items filed under the wrong type. GetInventoryList creates an
 * empty list on first access, so typed queries never meet a missing list, while AddItem,
 * RemoveItem, RemoveItemAt and IsContainsItem act only on lists that already exist. An itemType of
 * -1 in the copy methods means every list.
 */
using Custom;
using LitJson;
using System.Collections;
using System.Collections.Generic;

public class InventoryCategoryData : IEnumerable<KeyValuePair<int, InventoryList>>
{
	/// <summary>
	/// Passed with UI change notifications so listeners know which inventory changed.
	/// </summary>
	private InventoryType Type;

    /// <summary>
    /// 按物品类型存储背包内容 类型:列表{ID:NewID}
    /// </summary>
    private Dictionary<int, InventoryList> ItemsByType;

    public InventoryCategoryData()
    {
        // Type keeps its default here; Convert fills it from JSON.
        ItemsByType = new Dictionary<int, InventoryList>();
    }

    public InventoryCategoryData(InventoryType inventoryType)
    {
        Type = inventoryType;
        ItemsByType = new Dictionary<int, InventoryList>(); 
    }

	public IEnumerator<KeyValuePair<int, InventoryList>> GetEnumerator()
	{
		return ItemsByType.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return ItemsByType.GetEnumerator();
	}

    /// <summary>
    /// Fills the passed instance rather than creating one; lists whose type key appears are
    /// overwritten and other existing lists are kept.
    /// </summary>
    public static InventoryCategoryData Convert(IJsonWrapper input, InventoryCategoryData inventoryCategoryData)
    {
		if (input.TryGetData("Type", out var data))
        {
            inventoryCategoryData.Type = (InventoryType)data.GetInt();
        }
        if (input.TryGetData("ItemsByType", out data))
        {
            foreach (DictionaryEntry pair in (IDictionary)data) 
			{
				// JSON object keys are strings, so item types are parsed back to int; a
				// non-numeric key makes int.Parse throw.
				int type = int.Parse(pair.Key as string);
                InventoryList inventoryList = InventoryList.Convert(pair.Value as IJsonWrapper);
                inventoryCategoryData.ItemsByType[type] = inventoryList;
            }
        }
        return inventoryCategoryData;
    }

    public static void Export(InventoryCategoryData inventoryCategoryData, JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        writer.WritePropertyName("Type");
        writer.Write((int)inventoryCategoryData.Type);

        writer.WritePropertyName("ItemsByType");
        writer.WriteObjectStart();
        foreach(var pair in inventoryCategoryData.ItemsByType)
        {
            writer.WritePropertyName(pair.Key.ToString());
            InventoryList.Export(pair.Value, writer);
        }
        writer.WriteObjectEnd(inventoryCategoryData.ItemsByType.Count > 0);

        writer.WriteObjectEnd(true);
    }

    public void UpdateDataAfterLoaded()
    {
        foreach (var pair in new List<KeyValuePair<int, InventoryList>>(ItemsByType))
        {                                  
            // Walking each list from its end lets index i be removed without shifting entries
            // still to be checked.
            for(int i = pair.Value.Count - 1; i >= 0; i--)
            {
                int id = pair.Value[i];
                ItemData item = ItemModel.Instance.GetItemDataByID(id);
                // A missing item gives a null InfoID, which fails the lookup, so its ID is
                // removed.
                if (!ItemModel.Instance.TryGetItemInfo(item?.InfoID, out ItemInfo info))
                {
                    pair.Value.RemoveWithoutGroupAt(i);
                    continue;
                }

                // Example: an ID filed under type 2 whose info now says type 5 leaves list 2 and
                // is appended to list 5.
                if (info.Type != pair.Key)
                {
                    pair.Value.RemoveWithoutGroupAt(i);
                    // Writes into another list of the dictionary; a snapshot is enumerated, so the
                    // target list is created here when missing.
                    GetInventoryList(info.Type).AddWithoutGroup(id);
                }       
            }
            // Called once per list after its edits, because the removals and additions above use
            // the WithoutGroup variants.
            pair.Value.UpdateItemIdsByInfoId(); 
        }
    }

	public void RemoveNullItems()
	{
        foreach (var pair in ItemsByType)
        {		
            pair.Value.RemoveNullItems();
        }
	}

    public void RemoveMarkedItems()
    {
        foreach (var pair in ItemsByType)
        {
            pair.Value.RemoveMarkedItems();
        }
    }

    /// <summary>
    /// 新游戏初始化背包
    /// </summary>
    /// <param name="map"></param>
    public void InitItems(Dictionary<int, List<int>> map)
    {
        foreach(var pair in map)
        {
            // Missing lists are created, and IDs are appended after whatever a list already holds.
            if(!ItemsByType.TryGetValue(pair.Key, out InventoryList list))
            {
                list = new InventoryList(pair.Key);
                ItemsByType[pair.Key] = list;
            }
            foreach(var id in pair.Value)
            {
                list.AddWithoutGroup(id);
            }
        }
    }

    /// <summary>
    /// 获取物品总重量
    /// </summary>
    /// <returns></returns>
    public int GetItemLoad()
    {
        // Summed in a long and capped at int.MaxValue; for example weight 3 times amount 10 adds
        // 30.
        long retValue = 0;
        foreach(var pair in ItemsByType)
        {
            foreach(int id in pair.Value)
            {
                ItemData data = ItemModel.Instance.GetItemDataByID(id);
                if (data != null)
                {
                    retValue += data.GetProperty(ItemProperty.Weight) * data.Amount;
                }
            }
        }
        return retValue > int.MaxValue ? int.MaxValue : (int)retValue;
    }

    /// <summary>
    /// 获取该类型物品数量
    /// </summary>
    /// <param name="infoId"></param>
    /// <param name="exceptPoisonedItem"></param>
    /// <returns></returns>
    public int GetItemAmount(string infoId, bool exceptPoisonedItem = false)
    {
        // Unknown info IDs count as zero; otherwise only the list for the info's type is searched.
        if (!ItemModel.Instance.TryGetItemInfo(infoId, out var itemInfo))
        {
            return 0;
        }
        InventoryList list = GetInventoryList(itemInfo.Type);
        return list.GetItemAmount(infoId, exceptPoisonedItem);
    }

    /// <summary>
    /// 比较背包中物品是否满足数量
    /// </summary>
    public bool CompareItemAmount(string infoId, bool exceptPoisonedItem, int targetCount, CompareType compareType)
    {
        if (!ItemModel.Instance.TryGetItemInfo(infoId, out var itemInfo))
        {
            // An unknown item is compared as if none were held.
            return Util.Compare(0, targetCount, (int)compareType);
        }
        InventoryList list = GetInventoryList(itemInfo.Type);
        return list.CompareItemAmount(infoId, exceptPoisonedItem, targetCount, compareType);
    }

    public void CopyAllItemsTo(List<int> result)
    {
        foreach(var pair in ItemsByType)
        {
            pair.Value.CopyItemsTo(result);
        }
    }

    /// <summary>
    /// 获取指定查询类型物品ID列表
    /// </summary>
    /// <param name="list"></param>
    public void CopyValidItemsByTypeTo(int itemType, List<int> list)
    {
        // -1 copies from every list; any other type creates its list when absent, which then
        // contributes nothing.
        if (itemType == -1)
        {
            foreach(var pair in ItemsByType)
            {
                pair.Value.CopyValidItemsTo(list);
            }
        }
        else
        {
            InventoryList items = GetInventoryList(itemType);
            items.CopyValidItemsTo(list);
        }
    }

    /// <summary>
    /// 获取指定查询类型物品列表
    /// </summary>
    /// <param name="list"></param>
    /// <param name="itemType">-1代表所有类型</param>
    public void CopyValidItemsByTypeTo(int itemType, List<ItemData> list)
    {
        if (itemType == -1)
        {
            foreach (var pair in ItemsByType)
            {
                pair.Value.CopyValidItemsTo(list);
            }
        }
        else
        {
            InventoryList items = GetInventoryList(itemType);
            items.CopyValidItemsTo(list);
        }
    }

    public void CopySortedValidItemsByTypeTo(int itemType, List<ItemSortOption> options, bool forceSort, List<ItemData> list)
    {
        if (itemType == -1) //查询所有类型
        {
            foreach (var pair in ItemsByType)
            {
                // Each list is sorted in place, so the order persists for later reads, and with -1
                // the result is sorted within each list, not across lists.
                pair.Value.Sort(options, forceSort);
                pair.Value.CopyValidItemsTo(list);
            }
        }
        else                //查询指定类型
        {
            InventoryList items = GetInventoryList(itemType);
            items.Sort(options, forceSort);
            items.CopyValidItemsTo(list);
        }
    }

    /// <summary>
    /// 获取指定查询子类型物品ID列表 itemType:物品类型 subType:子类型
    /// </summary>
    /// <param name="itemType"></param>
    /// <param name="subType"></param>
    /// <param name="list"></param>
    public void CopyValidItemsBySubTypeTo(int itemType, int subType, List<int> list)
    {
        if (itemType == -1)//查询所有类型
        {
            foreach(var pair in ItemsByType)
            {
                pair.Value.CopyValidItemsBySubTypeTo(subType, list);
            }
        }
        else //查询指定类型
        {
            InventoryList items = GetInventoryList(itemType);
            items.CopyValidItemsBySubTypeTo(subType, list);
        }
    }

    /// <summary>
    /// 获取指定查询子类型物品列表 itemType:物品类型 subType:子类型
    /// </summary>
    /// <param name="itemType"></param>
    /// <param name="subType"></param>
    /// <param name="list"></param>
    public void CopyValidItemsBySubTypeTo(int itemType, int subType, List<ItemData> list)
    {
        if (itemType == -1)//查询所有类型
        {
            foreach (var pair in ItemsByType)
            {
                pair.Value.CopyValidItemsBySubTypeTo(subType, list);
            }
        }
        else //查询指定类型
        {
            InventoryList items = GetInventoryList(itemType);
            items.CopyValidItemsBySubTypeTo(subType, list);
        }
    }

    /// <summary>
    /// 筛选过滤物品列表
    /// </summary>
    /// <param name="itemType"></param>
    /// <param name="filterFunc"></param>
    /// <param name="list"></param>
    public void CopyFilteredItemsByTypeTo(int itemType, System.Func<ItemData, bool> filterFunc, List<ItemData> list)
	{
        if (itemType == -1)//查询所有类型
        {
            foreach (var pair in ItemsByType)
            {
                pair.Value.CopyItemsByFilterTo(filterFunc, list);
            }
        }
        else //查询指定类型
        {
            InventoryList items = GetInventoryList(itemType);
            items.CopyItemsByFilterTo(filterFunc, list);
        }
	}

    /// <summary>
    /// 获取道具
    /// </summary>
    /// <param name="itemInfo"></param>
    /// <param name="list"></param>
    public void CopyItemsByInfoTo(ItemInfo itemInfo, List<ItemData> list)
    {
        // Only the list for the info's type is searched, and it is created if absent.
        InventoryList items = GetInventoryList(itemInfo.Type);
        items.CopyItemsByInfoIdTo(itemInfo.ID, list);
    }

    public void AddItem(int itemType, ItemData itemData, bool notifyChanges)
    {
        // Nothing is added when no list exists for itemType; unlike GetInventoryList, no list is
        // created here.
        if (ItemsByType.TryGetValue(itemType, out InventoryList items))
        {
            items.Add(itemData);

            ItemModel.Instance.NotifyUIInventoyChanged(Type, itemType);
        }
    }

    public void RemoveItem(int itemType, ItemData itemData, bool notifyChanges = true)
    {
        if (ItemsByType.TryGetValue(itemType, out InventoryList items))
        {
            // Notifies only when the item was actually removed and notifyChanges is true.
            if(items.Remove(itemData) && notifyChanges)
            {
                ItemModel.Instance.NotifyUIInventoyChanged(Type, itemType);
            }
        }
    }

	public void RemoveItemAt(int itemType, int index)
	{
        if (ItemsByType.TryGetValue(itemType, out InventoryList items))
        {
            // index is a position in the list, not an item ID, and no UI notification is sent.
            items.RemoveWithoutGroupAt(index);
        }
	}

    public bool IsContainsItem(int itemType, int itemID)
    {
        if (ItemsByType.TryGetValue(itemType, out InventoryList items))
        {
            return items.Contains(itemID);
        }
        return false;
    }

    public InventoryList GetInventoryList(int itemType)
    {
        // Missing lists are created and stored, so even read-only queries can add entries to
        // ItemsByType.
        if (!ItemsByType.TryGetValue(itemType, out InventoryList result))
        {
            result = new InventoryList(itemType);
            ItemsByType[itemType] = result;
        }
        return result;
    }

    public InventoryList GetSortedInventoryList(int itemType, List<ItemSortOption> options, bool forceSort)
	{
        InventoryList list = GetInventoryList(itemType);
        // Sorts the stored list itself and returns that same list.
        list.Sort(options, forceSort);
        return list;
	}
}
