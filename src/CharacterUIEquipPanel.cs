/*
 * Shows a character's equipped slots, equip weight against equip load, and a filterable, sortable
 * list of equipment the character can put on, and handles equipping and unequipping. Init wires
 * the list callbacks and builds one slot per EquipmentPosition, the equip type toggles, the filter
 * and the sorter. Show takes a pooled ID set and subscribes to equip, inventory, backpack and
 * item-name events; Hide reverses both. Which storage supplies candidates depends on whether the
 * character has joined the school, is in it, is the leader or is dispatched to travel.
 * InventoryItemSet records the vault-sourced candidates so an equip click knows its source. Equip
 * and unequip then fire Equipment and AnyEquipment trigger events through a pooled context.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CharacterUIEquipPanel : CharacterUISubPanel
{
	public TextMeshProUGUI EquipWeightText;
	public TextMeshProUGUI EquipLoadText;
	public List<Sprite> EquipIcons;
	public ItemList EquipTypeToggleList;
	public ItemList EquipmentItemList;
	public DynamicItemList OptionalEquipmentItemList;
	public ItemSorterUI SorterUI;
	/// <summary>
	/// -1 means every equip type; any other value is compared with info.GetEquipType() in
	/// FilterFunc.
	/// </summary>
	private int EquipToggleType = -1;
	/// <summary>
	/// IDs of candidates taken from the vault, rebuilt on every list update; backpack candidates
	/// are never added. It is valid only between Show and Hide.
	/// </summary>
	private HashSet<int> InventoryItemSet;
	private Func<ItemData, bool> FilterFunc;

	/// <summary>
	/// One key both loads the sorter UI state and stores and reads the sort options in the
	/// inventory.
	/// </summary>
	private const string m_SorterKey = "equipui";

	public override void Init(TransformContainer container, PanelBase parentPanel)
	{
		base.Init(container, parentPanel);

		OptionalEquipmentItemList.Init(DynamicItemList.UIDataType.Generic, InitOptionalEquipmentItem);
		OptionalEquipmentItemList.onDynamicItemInstantiate += OnItemInstantiate;

		InitEquipList();
		InitEquipTypeToggles();

		// Rejects items whose info cannot be found and, when a type toggle is chosen, items of any
		// other equip type.
		FilterFunc = (ItemData itemData) =>
		{
			if (!ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out ItemInfo info))
			{
				return false;
			}

			if (EquipToggleType != -1 && info.GetEquipType() != EquipToggleType)
			{
				return false;
			}

			return true;
		};

		SorterUI.Init(parentPanel.RuntimeLayer, OnSortOptionsChanged);
	}

	public override void UnInit()
	{
	}

	public override void Show(UIAccess UIType)
	{
		base.Show(UIType);
		SorterUI.SetData(m_SorterKey);

		InventoryItemSet = HashSetPool<int>.Get();
		// Each listener added here is removed in Hide with the same handler, so the panel reacts
		// to changes only while it is shown.
		EventDispatcher.AddListener<int>("Character.OnEquipChanged", OnEquipChanged);
		EventDispatcher.AddListener<int>("Inventory.OnInventoryChanged", OnInventoryChanged);
		EventDispatcher.AddListener<int>("Inventory.OnBackpackChanged", OnBackpackChanged);
		EventDispatcher.AddListener<int>(Events.EventType.ItemNameChanged, OnItemNameChanged);
	}

	public override void Hide()
	{
		base.Hide();
		OptionalEquipmentItemList.ClearList();
		HashSetPool<int>.Recycle(InventoryItemSet);

		EventDispatcher.RemoveListener<int>("Character.OnEquipChanged", OnEquipChanged);
		EventDispatcher.RemoveListener<int>("Inventory.OnInventoryChanged", OnInventoryChanged);
		EventDispatcher.RemoveListener<int>("Inventory.OnBackpackChanged", OnBackpackChanged);
		EventDispatcher.RemoveListener<int>(Events.EventType.ItemNameChanged, OnItemNameChanged);
	}

	public override void UpdateUI(Character character)
	{
		base.UpdateUI(character);
		UpdateEquipInfoList();
		UpdateOptionalEquipmentList(true);
	}

	public override void UpdatePerSec()
	{
	}

	private void OnEquipChanged(int chrID)
	{
		// Equip changes of other characters are ignored.
		if (Chr.ID == chrID)
		{
			UpdateEquipInfoList();
		}
	}

	private void OnItemNameChanged(int itemID)
	{
		var equipMap = Chr.EquipMap;
		// Slot index i is the equip position key. Only the first slot holding the renamed item is
		// updated, then the loop stops.
		for (int i = 0; i < EquipmentItemList.Count; i++)
		{
			if (equipMap.TryGetValue(i, out var id) && id == itemID)
			{
				var itemTrans = EquipmentItemList.GetItem(i);
				var container = Container[itemTrans];
				var item = ItemModel.Instance.GetItemDataByID(itemID);
				if (item != null)
				{
					container["EquipNameText"].TextMeshProUGUI.text = item.GetName();
					container["bg2"].ToolTip.enabled = true;
					container["bg2"].Button.interactable = true;
				}
				else
				{
					// When the item data is gone, the slot shows the placeholder text and its
					// tooltip and button are disabled, the same as an empty slot.
					container["EquipNameText"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("1491");
					container["bg2"].ToolTip.enabled = false;
					container["bg2"].Button.interactable = false;
				}
				break;
			}
		}

	}

	private void InitEquipList()
	{
		EquipmentItemList.Init();
		for(int i = 0; i < (int)EquipmentPosition.Count; i++)
		{
			// equipPos is captured per slot. The icon comes from EquipIcons[i], so the list needs
			// at least EquipmentPosition.Count sprites.
			var equipPos = i;
			var container = Container[EquipmentItemList.InstantiateItem()];
			container["icon"].Image.sprite = EquipIcons[i];
			Func<PanelBase> openDetailPanel = () =>
			{
				if (Chr.EquipMap.TryGetValue(equipPos, out int id))
				{
					var itemData = ItemModel.Instance.GetItemDataByID(id);
					var args = ItemDetailUIArgs.Get();
					args.Item = itemData;
					args.EnableAltKey = false;
					args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1904"));
					var panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
					return panel;
				}
				return null;
			};
			container["bg2"].ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, openDetailPanel);
			// Clicking a filled slot tries to unequip it; an empty slot does nothing.
			container["bg2"].SetButtonOnClick(() =>
			{
				if (Chr.EquipMap.TryGetValue(equipPos, out int id))
				{
					var itemData = ItemModel.Instance.GetItemDataByID(id);
					OnUnEquipBtnClick(itemData);
				}
			});
		}
	}

	private void UpdateEquipInfoList()
	{
		var equipMap = Chr.EquipMap;
		for (int i = 0; i < EquipmentItemList.Count; i++)
		{
			var itemTrans = EquipmentItemList.GetItem(i);
			var container = Container[itemTrans];
			// There are three cases: equipped with valid data, equipped but the data lookup
			// failed, and nothing equipped; the last two look the same.
			if (equipMap.TryGetValue(i, out var id))
			{
				var item = ItemModel.Instance.GetItemDataByID(id);
				if (item != null)
				{
					container["EquipNameText"].TextMeshProUGUI.text = item.GetName();
					container["bg2"].ToolTip.enabled = true;
					container["bg2"].Button.interactable = true;
				}
				else
				{
					container["EquipNameText"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("1491");
					container["bg2"].ToolTip.enabled = false;
					container["bg2"].Button.interactable = false;
				}
			}
			else
			{
				container["EquipNameText"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText("1491");
				container["bg2"].ToolTip.enabled = false;
				container["bg2"].Button.interactable = false;
			}
			container["bg2"].ToolTip.Refresh();
		}


		// Weight is shown only for a character who has joined the school. It turns red when the
		// load is below the weight: load 40 against weight 45 is red, while 45 against 45 stays
		// white.
		var totalWeight = Chr.GetTotalEquipWeight();
		var curLoad = Chr.GetCurrentValue(CharacterPropertyType.EquipLoad);
		if (Chr.IsJoinedSchool())
		{
			EquipWeightText.text = totalWeight.ToString();
			if (curLoad < totalWeight)
			{
				EquipWeightText.color = Color.red;
			}
			else
			{
				EquipWeightText.color = Color.white;
			}
		}
		else
		{
			EquipWeightText.text = "-";
			EquipWeightText.color = Color.white;
		}
		EquipLoadText.SetText("{0}", curLoad);
	}

	private void OnUnEquipBtnClick(ItemData itemData)
	{
		// Read-only access or a character outside the school blocks unequipping.
		if(!Chr.IsJoinedSchool() || CurUIAccess == UIAccess.ReadOnly)
		{
			return;
		}
		bool success = false;
		// In the school the item goes to the vault. Away on a Travel dispatch it goes to the
		// backpack. Any other dispatch leaves it equipped and fires no events.
		if (Chr.IsInSchool())
		{
			success = true;
			Chr.UnEquipItem(itemData);
			ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, itemData);
		}
		else
		{
			var work = SchoolModel.Instance.GetWorkData(Chr.ID);
			if (work.Dispatch == DispatchType.Travel)
			{
				success = true;
				Chr.UnEquipItem(itemData);
				ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack, itemData);
			}
		}

		if (success)
		{
			// Amount is 1 and ManipulatedItem is the removed item; both unequip events share one
			// context, which is recycled after them.
			var context = ContextModel.Instance.GetContext();
			context.SetIntArg(ContextArgType.ManipulatedItem, itemData.ID);
			context.SetIntArg(ContextArgType.ManipulatedItemAmount, 1);
			context.SetIntArg(ContextArgType.TriggerPlayer, Chr.ID);
			TriggerModel.Instance.TriggerEvent(CustomFunctionType.EquipmentEvent_1, context);
			TriggerModel.Instance.TriggerEvent(CustomFunctionType.AnyEquipmentEvent_1, context);
			ContextModel.Instance.Recycle(context);
		}

	}

	private void InitEquipTypeToggles()
	{
		EquipTypeToggleList.Init();
		var container = Container[EquipTypeToggleList.InstantiateItem()];
		container["Name"].TextMeshProUGUI.text = "全部";
		// The first toggle sets EquipToggleType to -1, so it lists every equip type.
		container.SetToggleOnValueChanged(isOn =>
		{
			if (isOn)
			{
				EquipToggleType = -1;
				UpdateOptionalEquipmentList(true);
			}
		});
		using (ListPool<EquipmentTypeInfo>.Block(out var typeInfoList))
		{
			// Types are copied into a pooled list and ordered by SortID, so the toggle order
			// follows SortID.
			typeInfoList.AddRange(ItemModel.Instance.mGameData.equipmentTypeInfos);
			typeInfoList.Sort((item1, item2) =>
			{
				return item1.SortID.CompareTo(item2.SortID);
			});
			for (int i = 0; i < typeInfoList.Count; i++)
			{
				// type is declared inside the loop, so each toggle's closure keeps its own ID.
				var type = typeInfoList[i].ID;
				container = Container[EquipTypeToggleList.InstantiateItem()];
				container["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(typeInfoList[i].nameID);
				container.SetToggleOnValueChanged(isOn =>
				{
					if (isOn)
					{
						EquipToggleType = type;
						UpdateOptionalEquipmentList(true);
					}
				});
			}
		}
	}

	private void UpdateOptionalEquipmentList(bool reset)
	{
		var list = ListPool<ItemData>.Get();
		InventoryItemSet.Clear();
		// A character who has not joined the school gets an empty list.
		if (!Chr.IsJoinedSchool())
		{
			OptionalEquipmentItemList.ClearList();
			return;
		}

		if (Chr.IsInSchool())
		{
			// Vault items are recorded in InventoryItemSet. For the leader, backpack items are
			// then appended to the same list without being recorded, so they count as backpack
			// items.
			ItemModel.Instance.Inventory[InventoryType.Vault].CopyFilteredItemsByTypeTo((int)ItemType.Equipment, FilterFunc, list);
			foreach (var item in list)
			{
				InventoryItemSet.Add(item.ID);
			}

			if (Chr.ID == CharacterModel.Instance.mUserData.LeaderChrID)
			{
				ItemModel.Instance.Inventory[InventoryType.Backpack].CopyFilteredItemsByTypeTo((int)ItemType.Equipment, FilterFunc, list);
			}
		}
		else
		{
			var work = SchoolModel.Instance.GetWorkData(Chr.ID);
			// Away from the school, only a Travel dispatch lists backpack items; any other
			// dispatch leaves the list empty.
			if (work.Dispatch == DispatchType.Travel)
			{
				ItemModel.Instance.Inventory[InventoryType.Backpack].CopyFilteredItemsByTypeTo((int)ItemType.Equipment, FilterFunc, list);
			}
		}

		// Sorting uses the options stored under m_SorterKey and is skipped for an empty list.
		if(list.Count > 0)
		{
			var sortOptions = ItemModel.Instance.Inventory.GetSortOptions(m_SorterKey);
			ItemSorter.Sort(list, sortOptions);
		}

		OptionalEquipmentItemList.SetDataList(list);
		OptionalEquipmentItemList.UpdateList(reset);

		ListPool<ItemData>.Recycle(list);
	}

	private void InitOptionalEquipmentItem(Transform trans, int index)
	{
		var container = Container[trans];
		OptionalEquipmentItemList.TryGetData(index, out ItemData data);
		container["Name"].TextMeshProUGUI.text = data.GetName();
		data.SetAmountText(container["Amount"].TextMeshProUGUI);
		// The icon is set from both the static info and this item's data.
		ItemModel.Instance.TryGetItemInfo(data.InfoID, out var info);
		ItemModel.Instance.SetItemIcon(info, data, container["Quality"].Image);
		container.ToolTip.Refresh();
	}

	private void OnItemInstantiate(Transform trans)
	{
		var container = Container[trans];
		container["button"].SetButtonOnClick(() =>
		{
			if (OptionalEquipmentItemList.TryGetData(trans, out ItemData data))
			{
				OnEquipmentItemClick(data);
			}
		});
		Func<PanelBase> openDetailPanel = () =>
		{
			// With the same equip position already filled, the compare panel gets the candidate
			// and the equipped item; otherwise it gets the candidate alone.
			if (OptionalEquipmentItemList.TryGetData(trans, out ItemData item))
			{
				var args = ItemDetailUIArgs.Get();
				args.Item = item;
				args.EnableAltKey = true;
				args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1827"));

				ItemDetailUIArgs argsEquipment = null;
				if (ItemModel.Instance.TryGetItemInfo(item.InfoID, out var info))
				{
					var equipmentType = info.GetEquipType();
					var equippedInfo = ItemModel.Instance.GetEquipmentTypeInfo(equipmentType);
					if (Chr.EquipMap.TryGetValue(equippedInfo.equipPos, out var id))
					{
						var equippedItem = ItemModel.Instance.GetItemDataByID(id);
						argsEquipment = ItemDetailUIArgs.Get();
						argsEquipment.Item = equippedItem;
					}
				}

				PanelBase panel;
				if (argsEquipment != null)
				{
					panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemCompare,
						args, argsEquipment);
				}
				else
				{
					panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemCompare, args);
				}
				return panel;
			}
			return null;
		};
		container.ToolTip.InitFixedPositionPanel(PanelEnum.ItemCompare, openDetailPanel);
	}

	private void OnEquipmentItemClick(ItemData itemData)
	{
		// The checks run in order: read-only access, known item info, gender match, then zero
		// durability. The last two show a float text and stop.
		if (CurUIAccess == UIAccess.ReadOnly)
		{
			return;
		}

		if (!ItemModel.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo))
		{
			return;
		}

		if (!Extension.IsMatchGender(itemInfo.GenderFlag, Chr.Gender))
		{
			var text = Singleton<LocalizationManager>.Instance.GetText(ConstText.EquipmentNotMatchGender);
			SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
			return;
		}

		if (itemData.GetProperty(ItemProperty.Durability, true) == 0)
		{
			string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.EquipBroken);
			SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
			return;
		}

		// The source storage is the vault when the item came from the vault list, otherwise the
		// backpack; the item swapped out is kept, and a return above -1 is its ID.
		int unEquipItemID = Chr.EquipItem(itemData, InventoryItemSet.Contains(itemData.ID) ? ItemStorageType.Vault : ItemStorageType.Backpack, true);

		{
			// If an item was swapped out, its unequip events fire first. The same context is then
			// reused for the new item's equip events, with ManipulatedItem overwritten.
			var context = ContextModel.Instance.GetContext();
			context.SetIntArg(ContextArgType.ManipulatedItemAmount, 1);
			context.SetIntArg(ContextArgType.TriggerPlayer, Chr.ID);
			if(unEquipItemID > -1)
			{
				context.SetIntArg(ContextArgType.ManipulatedItem, unEquipItemID);
				TriggerModel.Instance.TriggerEvent(CustomFunctionType.EquipmentEvent_1, context);
				TriggerModel.Instance.TriggerEvent(CustomFunctionType.AnyEquipmentEvent_1, context);
			}

			context.SetIntArg(ContextArgType.ManipulatedItem, itemData.ID);
			TriggerModel.Instance.TriggerEvent(CustomFunctionType.EquipmentEvent_0, context);
			TriggerModel.Instance.TriggerEvent(CustomFunctionType.AnyEquipmentEvent_0, context);
			ContextModel.Instance.Recycle(context);
		}
	}

	private void OnInventoryChanged(int itemType)
	{
		// Only equipment changes rebuild the list, passing false for reset.
		if ((ItemType)itemType == ItemType.Equipment)
		{
			UpdateOptionalEquipmentList(false);
		}
	}

	private void OnBackpackChanged(int itemType)
	{
		if ((ItemType)itemType == ItemType.Equipment)
		{
			UpdateOptionalEquipmentList(false);
		}
	}

	private void OnSortOptionsChanged(List<ItemSortOption> newOptions)
	{
		// The new options are stored under the sorter key before the rebuild, so the sort in
		// UpdateOptionalEquipmentList reads them.
		ItemModel.Instance.Inventory.UpdateSortOptions(m_SorterKey, newOptions);
		UpdateOptionalEquipmentList(false);
	}

}
