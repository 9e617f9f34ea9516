/*
 * Drives the decoration part of a building panel. One list shows the building's decoration slots
 * with remove buttons and its nonzero properties. Another shows vault items of type 7, sorted and
 * filtered, and a click adds the item to the building. The owning PanelBase calls Init once, then
 * Show and Hide in pairs. Show takes pooled lists and subscribes to decoration and inventory
 * events; Hide unsubscribes and returns the lists, and UnInit returns the ID map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PanelDecoration : MonoBehaviour
{
	public ItemFilterUI FilterUI;

	public ItemSorterUI SorterUI;

	[SerializeField]
	private ItemList m_VaultItemList;

	[SerializeField]
	private ItemList m_DecorationItemList;

	private ItemFilter InventoryFilter;

	private TransformContainer mContainer;

	private int mBuildingID;

	private BuildingData mBuildingData;

	private PanelBase mPanelBase;

	private List<int> VaultList;

	private List<int> ShowingVaultList;

	private ItemList mBuildingPropertyItemList;

	/// <summary>
	/// Maps a vault row's transform instance ID to the item ID it currently shows; rows are reused,
	/// so the click and tooltip handlers read the ID here when they fire.
	/// </summary>
	private Dictionary<int, int> UIItemIDMap;

	private const string m_SorterKey = "decoration";

	public void Init(PanelBase panelBase)
	{
		UIItemIDMap = DictionaryPool<int, int>.Get();
		mContainer = panelBase.Container;
		mPanelBase = panelBase;
		m_DecorationItemList.Init();
		m_VaultItemList.Init(delegate(Transform trans, int index)
		{
			InitVaultItem(trans, index);
		});
		mBuildingPropertyItemList = mContainer["BuildingPropertyItemList"].ItemList;
		mBuildingPropertyItemList.Init();
		FilterUI.Init(delegate
		{
			UpdateVaultList(true);
		});
		SorterUI.Init(mPanelBase.RuntimeLayer, OnSortOptionsChanged);
	}

	public void UnInit()
	{
		DictionaryPool<int, int>.Recycle(UIItemIDMap);
	}

	public void Show(params object[] args)
	{
		VaultList = ListPool<int>.Get();
		ShowingVaultList = ListPool<int>.Get();
		// args[0] must be a boxed int building ID.
		mBuildingID = (int)args[0];
		mBuildingData = BuildingModel.Instance.GetBuildingDataByID(mBuildingID);
		InventoryFilter = ItemModel.Instance.GetInventoryItemFilter(mBuildingID);
		// Limits the filter to item type 7, the same type the vault list copies and OnVaultChanged
		// reacts to.
		InventoryFilter.ItemType = 7;
		FilterUI.SetData(InventoryFilter, mPanelBase.RuntimeLayer);
		SorterUI.SetData("decoration");
		UpdateItemList();
		UpdateVaultList(true);
		EventDispatcher.AddListener("House.OnDecorationChanged", UpdateItemList);
		EventDispatcher.AddListener<int>("Inventory.OnInventoryChanged", OnVaultChanged);
	}

	public void Hide()
	{
		mBuildingData = null;
		EventDispatcher.RemoveListener("House.OnDecorationChanged", UpdateItemList);
		EventDispatcher.RemoveListener<int>("Inventory.OnInventoryChanged", OnVaultChanged);
		// The vault list count drops to zero before its backing lists go back to the pool.
		m_VaultItemList.SetDynamicTotalCount(0, false);
		ListPool<int>.Recycle(VaultList);
		ListPool<int>.Recycle(ShowingVaultList);
	}

	/// <summary>
	/// Reuses the row at index if one exists, else appends a new row; callers walk indexes upward,
	/// so an appended row lands at index.
	/// </summary>
	private TransformContainer GetDecorationContainer(int index)
	{
		if (m_DecorationItemList.Count > index)
		{
			return mContainer[m_DecorationItemList.GetItem(index)];
		}
		return mContainer[m_DecorationItemList.InstantiateItem()];
	}

	private TransformContainer GetPropertyContainer(int index)
	{
		if (mBuildingPropertyItemList.Count > index)
		{
			return mContainer[mBuildingPropertyItemList.GetItem(index)];
		}
		return mContainer[mBuildingPropertyItemList.InstantiateItem()];
	}

	private void UpdateItemList()
	{
		// Slots run up to this maximum: rows are filled from DecorationList, padded with empty
		// placeholders, then extra rows are trimmed.
		int maxItemAmount = BuildingModel.Instance.GetMaxItemAmount(mBuildingData.InfoID);
		if (mBuildingData.DecorationList != null)
		{
			for (int i = 0; i < mBuildingData.DecorationList.Count; i++)
			{
				ItemData itemData = mBuildingData.DecorationList[i];
				TransformContainer decorationContainer = GetDecorationContainer(i);
				ItemInfo info;
				// A null entry or an unknown InfoID shows as an empty slot.
				if (ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out info))
				{
					// Copy of i for the closure; a for loop shares one variable across iterations,
					// so without it every button would see the final value.
					int orderIndex = i;
					decorationContainer["NameText"].TextMeshProUGUI.text = info.GetText("Name");
					decorationContainer["RemoveBtn"].SetButtonOnClick(delegate
					{
						// The remove call passes the slot position, not the item ID.
						BuildingModel.Instance.RemoveDecorationItem(mBuildingID, orderIndex);
						EventDispatcher.Broadcast("Produce.UpdateProductList", mBuildingData.ID);
					});
					decorationContainer["ItemRoot"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, delegate
					{
						ItemDetailUIArgs itemDetailUIArgs = ItemDetailUIArgs.Get();
						itemDetailUIArgs.Item = itemData;
						PanelBase result = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, itemDetailUIArgs);
						return result;
					});
					ItemModel.Instance.SetItemIcon(info, itemData, decorationContainer["Quality"].Image);
					decorationContainer["EmptyRoot"].Active = false;
					decorationContainer["ItemRoot"].Active = true;
				}
				else
				{
					decorationContainer["EmptyRoot"].Active = true;
					decorationContainer["ItemRoot"].Active = false;
				}
			}
		}
		for (int j = (mBuildingData.DecorationList != null) ? mBuildingData.DecorationList.Count : 0; j < maxItemAmount; j++)
		{
			TransformContainer decorationContainer2 = GetDecorationContainer(j);
			decorationContainer2["EmptyRoot"].Active = true;
			decorationContainer2["ItemRoot"].Active = false;
		}
		m_DecorationItemList.TrimItem(maxItemAmount);
		int num = 0;
		// Walks BuildingProperty values 0 to 11 and lists only nonzero ones; num packs the rows so
		// skipped properties leave no gaps, and with none NoneText shows.
		for (int k = 0; k < 12; k++)
		{
			int property = mBuildingData.GetProperty((BuildingProperty)k);
			if (property != 0)
			{
				TransformContainer propertyContainer = GetPropertyContainer(num++);
				propertyContainer["Value"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}：{1}", BuildingModel.Instance.GetPropertyName((BuildingProperty)k), property.ToString());
			}
		}
		mBuildingPropertyItemList.TrimItem(num);
		mContainer["NoneText"].Active = (num == 0);
	}

	private void UpdateVaultList(bool reset)
	{
		VaultList.Clear();
		ShowingVaultList.Clear();
		// Rebuilds from scratch: copy the type 7 vault items, sort them by the saved options, then
		// filter them into ShowingVaultList, which backs the rows.
		ItemModel.Instance.Inventory[InventoryType.Vault].CopyValidItemsByTypeTo(7, VaultList);
		if (VaultList.Count > 0)
		{
			List<ItemSortOption> sortOptions = ItemModel.Instance.Inventory.GetSortOptions("decoration");
			ItemSorter.Sort(VaultList, sortOptions);
			InventoryFilter.Apply(VaultList, ShowingVaultList);
		}
		// reset is true on Show and on filter change, and false on inventory or sort change.
		m_VaultItemList.SetDynamicTotalCount(ShowingVaultList.Count, reset);
	}

	private void InitVaultItem(Transform trans, int index)
	{
		TransformContainer transformContainer = mContainer[trans];
		// index points into ShowingVaultList, not VaultList.
		ItemData itemDataByID = ItemModel.Instance.GetItemDataByID(ShowingVaultList[index]);
		transformContainer["Name"].TextMeshProUGUI.text = itemDataByID.GetName();
		itemDataByID.SetAmountText(transformContainer["Amount"].TextMeshProUGUI);
		ItemInfo info;
		if (ItemModel.Instance.TryGetItemInfo(itemDataByID.InfoID, out info))
		{
			transformContainer["Quality"].Active = true;
			ItemModel.Instance.SetItemIcon(info, itemDataByID, transformContainer["Quality"].Image);
		}
		else
		{
			transformContainer["Quality"].Active = false;
		}
		int instanceID = transformContainer.transform.GetInstanceID();
		// Handlers attach only on a transform's first use; after that, reuse only updates the map
		// entry below.
		if (!UIItemIDMap.ContainsKey(instanceID))
		{
			transformContainer["button"].SetButtonOnClick(delegate
			{
				if (UIItemIDMap.TryGetValue(instanceID, out int itemID))
				{
					OnVaultItemClicked(itemID);
				}
			});
			transformContainer.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, delegate
			{
				if (UIItemIDMap.TryGetValue(instanceID, out int itemID))
				{
					ItemDetailUIArgs itemDetailUIArgs = ItemDetailUIArgs.Get();
					itemDetailUIArgs.Item = ItemModel.Instance.GetItemDataByID(itemID);
					itemDetailUIArgs.EnableAltKey = false;
					itemDetailUIArgs.Tips.Add(LocalizationManager.Instance.GetText(1940.ToString()));
					PanelBase result = UIManager.Instance.OpenUnique(PanelEnum.ItemDetail, itemDetailUIArgs);
					return result;
				}
				// With no map entry, the tooltip opens no panel.
				return null;
			});
		}
		UIItemIDMap[instanceID] = itemDataByID.ID;
		transformContainer.ToolTip.Refresh();
	}

	private void OnVaultItemClicked(int itemID)
	{
		ItemData itemDataByID = ItemModel.Instance.GetItemDataByID(itemID);
		ItemInfo info;
		// If the item no longer resolves, the vault list is rebuilt instead of the item being
		// added.
		if (ItemModel.Instance.TryGetItemInfo(itemDataByID?.InfoID, out info))
		{
			BuildingModel.Instance.AddDecorationItem(mBuildingData.ID, itemID);
			EventDispatcher.Broadcast("Produce.UpdateProductList", mBuildingData.ID);
		}
		else
		{
			UpdateVaultList(true);
		}
	}

	private void OnVaultChanged(int itemType)
	{
		// Inventory changes for other item types leave the vault list alone.
		if (itemType == 7)
		{
			UpdateVaultList(false);
		}
	}

	private void OnSortOptionsChanged(List<ItemSortOption> newOptions)
	{
		// Options are stored under the same "decoration" key that UpdateVaultList reads back.
		ItemModel.Instance.Inventory.UpdateSortOptions("decoration", newOptions);
		UpdateVaultList(false);
	}
}
