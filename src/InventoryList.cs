/*
 * Holds an ordered list of integer item ids with no duplicates, backed by a hash set for fast
 * membership checks, and answers inventory queries by resolving each id through the ItemModel
 * singleton. An optional index from info id to ids stays null until UpdateItemIdsByInfoId builds
 * it. While it is null, lookups by info id scan every id; once built, Add, Remove, RemoveAt and
 * MarkForRemoval keep it in step, and the WithoutGroup variants leave it alone. Removal can be
 * deferred: MarkForRemoval queues ids, and RemoveMarkedItems later drops them in one pass.
 */
using System;
using System.Collections.Generic;
using LitJson;

public class InventoryList : IList<int>
{
	private int ItemType;

	/// <summary>
	/// Set on every successful add, so Sort only reorders after the contents grew; removals keep
	/// the relative order and leave the flag unchanged.
	/// </summary>
	private bool NeedsSorting;

	/// <summary>
	/// Ordered ids; the public indexer, enumeration, Export and Sort all work on this order.
	/// </summary>
	private List<int> ItemIds;

	/// <summary>
	/// Mirrors ItemIds for constant-time Contains and duplicate rejection; the methods that change
	/// ItemIds either update it directly or rebuild it.
	/// </summary>
	private HashSet<int> ItemIdSet;

	/// <summary>
	/// Ids queued by MarkForRemoval; they stay in ItemIds and ItemIdSet, so Contains still reports
	/// them, until RemoveMarkedItems runs.
	/// </summary>
	private HashSet<int> IdsToRemove;

	/// <summary>
	/// Groups ids by their ItemData.InfoID; null means no index exists, and the query methods then
	/// fall back to scanning ItemIds.
	/// </summary>
	private Dictionary<string, List<int>> ItemIdsByInfoId;

	/// <summary>
	/// Created once by InitPredicate in each constructor, so every RemoveMarkedItems call passes
	/// the same delegate to RemoveAll.
	/// </summary>
	private Predicate<int> IsMarkedForRemovalPredicate;

	public int Count => ItemIds.Count;

	public IEnumerator<int> GetEnumerator()
	{
		return ItemIds.GetEnumerator();
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return ItemIds.GetEnumerator();
	}

	/// <summary>
	/// Reads ItemType and the ItemIds array; a repeated id is kept only at its first position
	/// because the set rejects the second add, and the group index is left null.
	/// </summary>
	public static InventoryList Convert(IJsonWrapper input)
	{
		InventoryList itemIds = new InventoryList();
		if (input.TryGetData("ItemType", out var json))
		{
			itemIds.ItemType = json.GetInt();
		}
		if (input.TryGetData("ItemIds", out json))
		{
			foreach (IJsonWrapper item in json)
			{
				int itemId = item.GetInt();
				if (itemIds.ItemIdSet.Add(itemId))
				{
					itemIds.ItemIds.Add(itemId);
				}
			}
		}
		return itemIds;
	}

	public static void Export(InventoryList inventoryList, JsonStreamWriter writer)
	{
		writer.WriteObjectStart();
		writer.WritePropertyName("ItemType");
		writer.Write(inventoryList.ItemType);
		writer.WritePropertyName("ItemIds");
		writer.WriteArrayStart();
		foreach (int itemId in inventoryList.ItemIds)
		{
			writer.Write(itemId);
		}
		writer.WriteArrayEnd(inventoryList.ItemIds.Count > 0);
		writer.WriteObjectEnd(true);
	}

	public InventoryList()
	{
		// Starts true so the first Sort call always reorders.
		NeedsSorting = true;
		ItemIds = new List<int>();
		ItemIdSet = new HashSet<int>();
		IdsToRemove = new HashSet<int>();
		InitPredicate();
	}

	public InventoryList(int itemType)
	{
		NeedsSorting = true;
		ItemType = itemType;
		ItemIds = new List<int>();
		ItemIdSet = new HashSet<int>();
		IdsToRemove = new HashSet<int>();
		InitPredicate();
	}

	bool ICollection<int>.IsReadOnly => false;

	int IList<int>.this[int index]
	{
		get
		{
			return ItemIds[index];
		}
		set
		{
		}
	}

	int IList<int>.IndexOf(int item)
	{
		return ItemIds.IndexOf(item);
	}

	public void Insert(int index, int item)
	{
	}

	public void Clear()
	{
		ItemIds.Clear();
		ItemIdSet.Clear();
		// The index is emptied but stays non-null, so later grouped adds keep filling it.
		ItemIdsByInfoId?.Clear();
	}

	public void CopyTo(int[] array, int arrayIndex)
	{
		ItemIds.CopyTo(array, arrayIndex);
	}

	public int this[int index]
	{
		get
		{
			// Casting to uint turns a negative index into a huge value, so one comparison rejects
			// both ends (for example, -1 becomes 4294967295); an index out of range yields -1
			// instead of throwing.
			if ((uint)index < (uint)ItemIds.Count)
			{
				return ItemIds[index];
			}
			return -1;
		}
	}

	public bool Contains(int itemId)
	{
		return ItemIdSet.Contains(itemId);
	}

	private void InitPredicate()
	{
		IsMarkedForRemovalPredicate =  ((int id) => IdsToRemove.Contains(id));
	}

	/// <summary>
	/// Adds the id without looking up its ItemData, so the group index is not updated even when it
	/// exists.
	/// </summary>
	public void AddWithoutGroup(int itemId)
	{
		if (ItemIdSet.Add(itemId))
		{
			NeedsSorting = true;
			ItemIds.Add(itemId);
		}
	}

	public void Add(int itemId)
	{
		// GetItemDataByID may return null, in which case Add(ItemData) does nothing.
		ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemId);
		Add(itemDataByID);
	}

	public void Add(ItemData itemData)
	{
		if (itemData == null)
		{
			return;
		}
		int iD = itemData.ID;
		// The set decides duplicates; a repeated id changes nothing, not even NeedsSorting.
		if (ItemIdSet.Add(iD))
		{
			NeedsSorting = true;
			ItemIds.Add(iD);
			AddToItemIdsByInfoId(itemData.InfoID, iD);
		}
	}

	/// <summary>
	/// Counterpart of AddWithoutGroup: the id stays in any group list of the index.
	/// </summary>
	public bool RemoveWithoutGroup(int itemId)
	{
		if (ItemIdSet.Remove(itemId))
		{
			ItemIds.Remove(itemId);
			return true;
		}
		return false;
	}

	public bool Remove(int itemId)
	{
		ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemId);
		return Remove(itemDataByID);
	}

	public bool Remove(ItemData itemData)
	{
		if (itemData == null)
		{
			return false;
		}
		int iD = itemData.ID;
		if (ItemIdSet.Remove(iD))
		{
			ItemIds.Remove(iD);
			RemoveFromItemIdsByInfoId(itemData.InfoID, iD);
			return true;
		}
		return false;
	}

	public void RemoveWithoutGroupAt(int index)
	{
		if (index >= 0 && index < ItemIds.Count)
		{
			int id = ItemIds[index];
			ItemIds.RemoveAt(index);
			ItemIdSet.Remove(id);
		}
	}

	public void RemoveAt(int index)
	{
		if (index >= 0 && index < ItemIds.Count)
		{
			int id = ItemIds[index];
			ItemIds.RemoveAt(index);
			ItemIdSet.Remove(id);
			// The InfoID is needed to find the group list, so the id is resolved after removal; if
			// it no longer resolves, its index entry stays.
			ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(id);
			if (itemDataByID != null)
			{
				RemoveFromItemIdsByInfoId(itemDataByID.InfoID, id);
			}
		}
	}

	public void RemoveNullItems()
	{
		// RemoveAll bypasses the set and the index, so both are rebuilt afterwards, and
		// UpdateItemIdsByInfoId creates the index if it was null.
		if (ItemIds.RemoveAll(SingletonMonoBehaviour<ItemModel>.Instance.IsItemInvalid) > 0)
		{
			RebuildItemSet();
			UpdateItemIdsByInfoId();
		}
	}

	public void RemoveMarkedItems()
	{
		if (IdsToRemove.Count <= 0)
		{
			return;
		}
		// The index needs no rebuild here because MarkForRemoval already took each id out of its
		// group list.
		if (ItemIds.RemoveAll(IsMarkedForRemovalPredicate) > 0)
		{
			RebuildItemSet();
		}
		// Cleared even when nothing matched, so queued ids that are not in the list do not linger.
		IdsToRemove.Clear();
	}

	private void RebuildItemSet()
	{
		ItemIdSet.Clear();
		foreach (int itemId in ItemIds)
		{
			ItemIdSet.Add(itemId);
		}
	}

	public void MarkForRemoval(ItemData itemData)
	{
		// itemData is dereferenced without a null check.
		IdsToRemove.Add(itemData.ID);
		RemoveFromItemIdsByInfoId(itemData.InfoID, itemData.ID);
	}

	public void CopyItemsTo(List<int> result)
	{
		result.AddRange(ItemIds);
	}

	public void CopyValidItemsTo(List<int> result)
	{
		foreach (int itemId in ItemIds)
		{
			if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetValidItemData(itemId, out var itemData))
			{
				result.Add(itemId);
			}
		}
	}

	public void CopyValidItemsTo(List<ItemData> result)
	{
		foreach (int itemId in ItemIds)
		{
			if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetValidItemData(itemId, out var itemData))
			{
				result.Add(itemData);
			}
		}
	}

	public void CopyItemsByInfoIdTo(string infoId, List<ItemData> result)
	{
		// Without the index, every id is resolved and compared by InfoID; with it, only the
		// group's ids are resolved, and ones that fail to resolve are skipped.
		if (ItemIdsByInfoId == null)
		{
			foreach (int itemId in ItemIds)
			{
				ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemId);
				if ((itemDataByID?.InfoID) == infoId)
				{
					result.Add(itemDataByID);
				}
			}
			return;
		}
		if (!ItemIdsByInfoId.TryGetValue(infoId, out var value))
		{
			return;
		}
		foreach (int item in value)
		{
			ItemData itemDataByID2 = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(item);
			if (itemDataByID2 != null)
			{
				result.Add(itemDataByID2);
			}
		}
	}

	/// <summary>
	/// Returns the first item that resolves, in list order when scanning or in group order when
	/// indexed.
	/// </summary>
	public bool TryGetItemByInfoId(string infoId, out ItemData itemData)
	{
		if (ItemIdsByInfoId == null)
		{
			foreach (int itemId in ItemIds)
			{
				ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemId);
				if ((itemDataByID?.InfoID) == infoId)
				{
					itemData = itemDataByID;
					return true;
				}
			}
		}
		else if (ItemIdsByInfoId.TryGetValue(infoId, out var value))
		{
			foreach (int item in value)
			{
				ItemData itemDataByID2 = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(item);
				if (itemDataByID2 != null)
				{
					itemData = itemDataByID2;
					return true;
				}
			}
		}
		itemData = null;
		return false;
	}

	public void CopyValidItemsBySubTypeTo(int subType, List<int> result)
	{
		foreach (int itemId in ItemIds)
		{
			ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemId);
			// A null ItemData passes a null InfoID to TryGetItemInfo; only ids whose info resolves
			// and whose SubType matches are added.
			if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemDataByID?.InfoID, out var itemInfo) && itemInfo.SubType == subType)
			{
				result.Add(itemId);
			}
		}
	}

	public void CopyValidItemsBySubTypeTo(int subType, List<ItemData> result)
	{
		foreach (int itemId in ItemIds)
		{
			ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemId);
			if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemDataByID?.InfoID, out var itemInfo) && itemInfo.SubType == subType)
			{
				result.Add(itemDataByID);
			}
		}
	}

	public void CopyItemsByFilterTo(Func<ItemData, bool> filterFunc, List<ItemData> result)
	{
		foreach (int itemId in ItemIds)
		{
			ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemId);
			// filterFunc receives whatever GetItemDataByID returns, including null, and must
			// handle it.
			if (filterFunc(itemDataByID))
			{
				result.Add(itemDataByID);
			}
		}
	}

	public void CopyItemsByAttributesTo(ItemInfoAttributes attributesFilter, List<int> result)
	{
		foreach (int itemId in ItemIds)
		{
			ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemId);
			if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemDataByID?.InfoID, out var itemInfo))
			{
				continue;
			}
			if (itemInfo.CheckAttributes(attributesFilter))
			{
				result.Add(itemId);
			}
		}
	}

	/// <summary>
	/// When targetInfoId is null, every resolved item counts; the public overload passes null when
	/// it hands over an already grouped list.
	/// </summary>
	private int GetItemAmount(List<int> list, string targetInfoId, bool exceptPoisonedItem)
	{
		long num = 0L;
		foreach (int item in list)
		{
			ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(item);
			if (itemDataByID == null)
			{
				continue;
			}
			if (targetInfoId != null)
			{
				string infoID = itemDataByID.InfoID;
				if (infoID != targetInfoId)
				{
					continue;
				}
			}
			if (!exceptPoisonedItem || !itemDataByID.IsPoisoned())
			{
				num += itemDataByID.Amount;
			}
		}
		// Summed in a long and capped at int.MaxValue: amounts of 2000000000 and 1000000000 give
		// 3000000000, which is returned as 2147483647.
		return (int)((num > int.MaxValue) ? 2147483647L : num);
	}

	public int GetItemAmount(string infoId, bool exceptPoisonedItem)
	{
		if (ItemIdsByInfoId == null)
		{
			return GetItemAmount(ItemIds, infoId, exceptPoisonedItem);
		}
		// A missing group means no items with that info id, so the total is 0.
		if (ItemIdsByInfoId.TryGetValue(infoId, out var value))
		{
			return GetItemAmount(value, null, exceptPoisonedItem);
		}
		return 0;
	}

	/// <summary>
	/// Sums like GetItemAmount but can return as soon as the running total settles the comparison,
	/// without reading the remaining items.
	/// </summary>
	private bool CompareItemAmount(List<int> list, string targetInfoId, bool exceptPoisonedItem, int targetCount, CompareType compareType)
	{
		long num = 0L;
		foreach (int item in list)
		{
			ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(item);
			if (itemDataByID == null)
			{
				continue;
			}
			if (targetInfoId != null)
			{
				string infoID = itemDataByID.InfoID;
				if (infoID != targetInfoId)
				{
					continue;
				}
			}
			if (!exceptPoisonedItem || !itemDataByID.IsPoisoned())
			{
				num += itemDataByID.Amount;
				// Less, LessOrEqual and Equal return false once the total exceeds the target (Less
				// also when it reaches it); Greater, GreaterOrEqual and NotEqual return true. For
				// example, with target 5, Equal, and amounts 3 then 4, the total 7 exceeds 5 and
				// false is returned at once.
				switch (compareType)
				{
				case CompareType.Less:
					if (num >= targetCount)
					{
						return false;
					}
					break;
				case CompareType.LessOrEqual:
					if (num > targetCount)
					{
						return false;
					}
					break;
				case CompareType.Greater:
					if (num > targetCount)
					{
						return true;
					}
					break;
				case CompareType.GreaterOrEqual:
					if (num >= targetCount)
					{
						return true;
					}
					break;
				case CompareType.Equal:
					if (num > targetCount)
					{
						return false;
					}
					break;
				case CompareType.NotEqual:
					if (num > targetCount)
					{
						return true;
					}
					break;
				}
			}
		}
		int num2 = (int)((num > int.MaxValue) ? 2147483647L : num);
		// Cases not settled early are decided by Custom.Util.Compare on the capped total, with the
		// enum passed as its int value.
		return Custom.Util.Compare(num2, targetCount, (int)compareType);
	}

	public bool CompareItemAmount(string infoId, bool exceptPoisonedItem, int targetCount, CompareType compareType)
	{
		if (ItemIdsByInfoId == null)
		{
			return CompareItemAmount(ItemIds, infoId, exceptPoisonedItem, targetCount, compareType);
		}
		if (ItemIdsByInfoId.TryGetValue(infoId, out var value))
		{
			return CompareItemAmount(value, null, exceptPoisonedItem, targetCount, compareType);
		}
		// No group means a total of 0, so the comparison is made against 0.
		return Custom.Util.Compare(0, targetCount, (int)compareType);
	}

	public void UpdateItemIdsByInfoId()
	{
		if (ItemIdsByInfoId == null)
		{
			ItemIdsByInfoId = new Dictionary<string, List<int>>();
		}
		else
		{
			// Existing lists are emptied, not removed, so keys for info ids no longer held stay
			// with empty lists, and lookups on them yield 0 or nothing.
			foreach (KeyValuePair<string, List<int>> item in ItemIdsByInfoId)
			{
				item.Value.Clear();
			}
		}
		foreach (int itemId in ItemIds)
		{
			ItemData itemDataByID = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemId);
			// Ids that do not resolve are left out of every group.
			if (itemDataByID != null)
			{
				if (!ItemIdsByInfoId.TryGetValue(itemDataByID.InfoID, out var value))
				{
					value = new List<int>();
					ItemIdsByInfoId[itemDataByID.InfoID] = value;
				}
				value.Add(itemId);
			}
		}
	}

	public void AddToItemIdsByInfoId(string infoId, int id)
	{
		// Does nothing while the index is null; only UpdateItemIdsByInfoId creates it.
		if (ItemIdsByInfoId != null)
		{
			if (!ItemIdsByInfoId.TryGetValue(infoId, out var value))
			{
				value = new List<int>();
				ItemIdsByInfoId[infoId] = value;
			}
			value.Add(id);
		}
	}

	public void RemoveFromItemIdsByInfoId(string infoId, int id)
	{
		if (ItemIdsByInfoId != null && ItemIdsByInfoId.TryGetValue(infoId, out var value))
		{
			value.Remove(id);
		}
	}

	public void Sort(List<ItemSortOption> options, bool forceSort)
	{
		// The flag is cleared before ItemSorter reorders ItemIds in place; forceSort makes the
		// sort run even when no add has happened since the last one.
		if (NeedsSorting || forceSort)
		{
			NeedsSorting = false;
			ItemSorter.Sort(ItemIds, options);
		}
	}
}
