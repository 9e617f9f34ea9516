/*
 * Lets the player build a character's eating priority list from cooked foods and then reorder,
 * clear or inspect its slots. Init builds the sub-type toggles, the food filter, the row callbacks
 * of the dynamic list and a fixed set of EatingPriorityData.MaxCount slots. Show takes a pooled
 * amount map, fills it from the vault and the backpack, and then lists the matching foods. Hide
 * clears the list and returns the map to its pool. Clicking a food, dragging a slot or pressing a
 * slot's clear button changes the priority data, and each then calls UpdateSettingList to redraw
 * every slot by its child index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterUIDietPanel : CharacterUISubPanel
{
	[SerializeField]
	private ItemList ItemTypeToggleList;
	[SerializeField]
	private DynamicItemList OptionalItemList;
	[SerializeField]
	private ObjectPool SettingPool;

	/// <summary>
	/// Sub-type that FilterFunc requires; -1 lifts the sub-type restriction. It is set by the
	/// toggles.
	/// </summary>
	private int SelectedType;
	/// <summary>
	/// Maps an item info ID to the amount held across the vault and the backpack. It comes from
	/// DictionaryPool in Show and goes back in Hide, so it is only meaningful while the panel is
	/// shown.
	/// </summary>
	private Dictionary<string, int> AmountMap;
	private Func<ItemInfo, bool> FilterFunc;

	public override void Init(TransformContainer container, PanelBase parentPanel)
	{
		base.Init(container, parentPanel);
		InitTypeToggles();

		// Keeps only cooked food that matches the selected sub-type and whose "ResourceType"
		// property equals Food. An item without that property is excluded.
		FilterFunc = item =>
		{
			if (item.Type != (int)ItemType.CookedFood)
			{
				return false;
			}

			if (SelectedType != -1 && item.SubType != SelectedType)
			{
				return false;
			}

			if (!item.Properties.TryGetValue("ResourceType", out int resourceType)
				|| resourceType != (int)ResourceType.Food)
			{
				return false;
			}

			return true;
		};

		OptionalItemList.Init(DynamicItemList.UIDataType.Generic, OnItemShow);
		OptionalItemList.onDynamicItemInstantiate += OnItemInstantiate;

		InitSettingList();
	}

	public override void Show(UIAccess UIType)
	{
		base.Show(UIType);
		// The map must be filled before UpdateItemList, because OnItemShow reads amounts from it
		// while rows are drawn.
		AmountMap = DictionaryPool<string, int>.Get();
		InitFoodMap();
		UpdateItemList(true);
	}

	public override void Hide()
	{
		base.Hide();
		OptionalItemList.ClearList();
		DictionaryPool<string, int>.Recycle(AmountMap);
	}

	public override void UpdateUI(Character character)
	{
		base.UpdateUI(character);
		// Validates existing data only; this path does not create data for a character that has
		// none.
		if (KitchenModel.Instance.TryGetEatingPriorityData(Chr.ID, out EatingPriorityData data))
		{
			data.Validate();
		}
		UpdateSettingList();
	}

	private void InitTypeToggles()
	{
		ItemTypeToggleList.Init();
		using (ListPool<SubItemTypeInfo>.Block(out var typeInfoList))
		{
			// The null entry becomes the first toggle, which shows the "all" text and maps to type
			// -1.
			typeInfoList.Add(null);	// -1
			foreach (var subType in ItemModel.Instance.mGameData.SortedItemSubTypes)
			{
				var subItemTypeInfo = ItemModel.Instance.GetSubItemTypeInfo(subType);
				if (subItemTypeInfo.ParentType == (int)ItemType.CookedFood)
				{
					typeInfoList.Add(subItemTypeInfo);
				}
			}
			for (int i = 0; i < typeInfoList.Count; i++)
			{
				// typeID is declared inside the loop, so each toggle's closure keeps its own
				// value.
				var typeID = typeInfoList[i] != null ? typeInfoList[i].ID : -1;
				var container = Container[ItemTypeToggleList.InstantiateItem()];
				if (typeID == -1)
				{
					container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText);
				}
				else
				{
					container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(typeInfoList[i].NameID);
				}
				container.SetToggleOnValueChanged(isOn =>
				{
					// Only the toggle being turned on reacts, so a switch rebuilds the list once
					// rather than also for the toggle turning off.
					if (isOn)
					{
						SelectedType = typeID;
						UpdateItemList(true);
					}
				});
			}
		}
		SelectedType = -1;
	}

	private void InitFoodMap()
	{
		AmountMap.Clear();
		var inventoryList = ItemModel.Instance.Inventory[InventoryType.Vault].GetInventoryList((int)ItemType.CookedFood);

		foreach (var id in inventoryList)
		{
			if (ItemModel.Instance.TryGetValidItemData(id, out var itemData))
			{
				// TryGetValue leaves amount at 0 for a new key, so the first stack sets the total
				// and later stacks add to it. For example, 3 in the vault plus 2 in the backpack
				// of the same info ID gives 5.
				AmountMap.TryGetValue(itemData.InfoID, out var amount);
				AmountMap[itemData.InfoID] = amount + itemData.Amount;
			}
		}

		inventoryList = ItemModel.Instance.Inventory[InventoryType.Backpack].GetInventoryList((int)ItemType.CookedFood);
		foreach (var id in inventoryList)
		{
			if (ItemModel.Instance.TryGetValidItemData(id, out var itemData))
			{
				AmountMap.TryGetValue(itemData.InfoID, out var amount);
				AmountMap[itemData.InfoID] = amount + itemData.Amount;
			}
		}
	}

	private void UpdateItemList(bool resetPos)
	{
		// The list is borrowed from ListPool and is recycled once the dynamic list has been given
		// it and updated.
		var itemList = ListPool<ItemInfo>.Get();
		ItemModel.Instance.GetItemInfoList(FilterFunc, itemList);
		ItemInfoSorter.Sort(itemList, null);

		OptionalItemList.SetDataList(itemList);
		OptionalItemList.UpdateList(resetPos);

		ListPool<ItemInfo>.Recycle(itemList);
	}

	private void InitSettingList()
	{
		// Every slot's drop target and draggable get this same ParentID, plus their own slot
		// Index.
		int parentID = Container["FoodSettingList"].transform.GetInstanceID();
		for (int i = 0; i < EatingPriorityData.MaxCount; i++)
		{
			var index = i;
			var container = Container[SettingPool.Get()];
			// Slots are parented in creation order, so child i is slot i, which UpdateSettingList
			// relies on with GetChild(i).
			container.transform.SetParent(Container["FoodSettingList"].transform, false);

			var dropTarget = container["DropTarget"].GetComponent<DropTarget>();
			var draggable = container["Draggable"].GetComponent<DraggableItem>();
			dropTarget.ParentID = draggable.ParentID = parentID;
			dropTarget.Index = draggable.Index = i;

			// Labels the drag handle with the name of the food in this slot; if there is no data,
			// no item or no info, the handle is left as is.
			draggable.onDragHandleInit = handle =>
			{
				if(!KitchenModel.Instance.TryGetEatingPriorityData(Chr.ID, out var data)
					|| !data.TryGetItem(index, out var infoID))
				{
					return;
				}
				if (!ItemModel.Instance.TryGetItemInfo(infoID, out var info))
				{
					return;
				}
				var handleContainer = Container[handle.transform];
				handleContainer["Name"].TextMeshProUGUI.text = info.GetText("Name");
			};

			draggable.onEndDrag = targetItem =>
			{
				// Dropping a slot on itself does nothing. Otherwise the entry is removed from its
				// own index and then inserted at the target's index.
				if (targetItem.Index == index)
				{
					return;
				}

				if (!KitchenModel.Instance.TryGetEatingPriorityData(Chr.ID, out var data)
					|| !data.TryGetItem(index, out var stationID))
				{
					return;
				}

				data.RemoveAt(index);
				data.InsertItem(targetItem.Index, stationID);
				UpdateSettingList();
			};

			container["ClearBtn"].SetButtonOnClick(() =>
			{
				// Clearing goes through AddEatingPriorityData, as OnItemClick does, rather than
				// TryGetEatingPriorityData.
				var newData = KitchenModel.Instance.AddEatingPriorityData(Chr.ID);
				newData.RemoveAt(index);
				UpdateSettingList();
			});

			// The tooltip panel opens only for a filled slot whose info ID resolves; an empty slot
			// returns null.
			Func<PanelBase> openDetailPanel = () =>
			{
				if (KitchenModel.Instance.TryGetEatingPriorityData(Chr.ID, out var data) && data.TryGetItem(index, out string id)
					&& ItemModel.Instance.TryGetItemInfo(id, out var info))
				{
					var args = ItemDetailUIArgs.Get();
					args.Info = info;
					args.EnableAltKey = false;
					args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1947"));
					var panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
					return panel;
				}
				return null;
			};
			container["Draggable"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, openDetailPanel);
		}
	}

	private void UpdateSettingList()
	{
		// data stays null when the character has no priority data, and then every slot shows its
		// empty root.
		KitchenModel.Instance.TryGetEatingPriorityData(Chr.ID, out var data);

		for (int i = 0; i < EatingPriorityData.MaxCount; i++)
		{
			var container = Container[Container["FoodSettingList"].transform.GetChild(i)];
			if (data != null && data.TryGetItem(i, out var itemInfoID)
				&& ItemModel.Instance.TryGetItemInfo(itemInfoID, out var itemInfo))
			{
				container["Name"].TextMeshProUGUI.text = itemInfo.GetText("Name");
				container["NormalRoot"].Active = true;
				container["EmptyRoot"].Active = false;
				// The tooltip is refreshed only for filled slots, so it picks up the slot's
				// current food.
				container["Draggable"].ToolTip.Refresh();
			}
			else
			{
				container["NormalRoot"].Active = false;
				container["EmptyRoot"].Active = true;
			}

		}
	}

	private void OnItemShow(Transform trans, int index)
	{
		var container = Container[trans];
		OptionalItemList.TryGetData(index, out ItemInfo itemInfo);
		// A food with no stock has no key, so the amount stays 0 and the food is still listed.
		AmountMap.TryGetValue(itemInfo.ID, out var amount);
		container["Name"].TextMeshProUGUI.text = itemInfo.GetText("Name");
		Singleton<LocalizationManager>.Instance.FormatNumberWithChineseUnit(container["Amount"].TextMeshProUGUI, amount);
	}

	private void OnItemInstantiate(Transform trans)
	{
		var container = Container[trans];
		// The data is looked up from the row's transform when it is clicked, not captured when the
		// row is created.
		container["button"].SetButtonOnClick(() =>
		{
			if (OptionalItemList.TryGetData(trans, out ItemInfo itemInfo))
			{
				OnItemClick(itemInfo);
			}
		});
		Func<PanelBase> openDetailPanel = () =>
		{
			if (OptionalItemList.TryGetData(trans, out ItemInfo itemInfo))
			{
				var args = ItemDetailUIArgs.Get();
				args.Info = itemInfo;
				args.EnableAltKey = true;
				args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1942"));
				var panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
				return panel;
			}
			return null;
		};
		container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, openDetailPanel);
	}

	private void OnItemClick(ItemInfo itemInfo)
	{
		var data = KitchenModel.Instance.AddEatingPriorityData(Chr.ID);
		// Slots are redrawn only when TryAddItem reports that the food was added.
		if (data.TryAddItem(itemInfo.ID))
		{
			UpdateSettingList();
		}
	}
}
