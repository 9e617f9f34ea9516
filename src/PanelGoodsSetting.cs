/*
 * Moves items between the vault inventory and the goods list of a shop or theatre building. Show
 * chooses that goods list from args[0] (the building id) and args[1] (whether the building is a
 * shop), drops ids that no longer resolve to an item, and fills two virtual lists. Each list is
 * drawn from a filtered "Showing" copy, and InitGoods and InitInventory build each row from its
 * index. A click on a row stores SelectedItem and IsGoods; MoveItem then runs, either directly or
 * as the callback of the amount editor. MoveItem adds or removes through the building's model and
 * rebuilds both lists. UIItemIDMap lives from Init to UnInit, and Hide returns the pooled lists
 * and broadcasts a change event.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PanelGoodsSetting : PanelBase
{
	public ItemList GoodsItemList;
	public ItemList InventoryItemList;
	public ItemFilterUI InventoryFilterUI;
	public ItemFilterUI GoodsFilterUI;
	private ItemFilter InventoryFilter;
	private ItemFilter GoodsFilter;
	private int BuildingID;
	private bool IsShop;
	private int GoodsItemType;
	private List<int> GoodsList;
	private List<int> ShowingGoodsList;
	private List<ItemData> InventoryList;
	private List<ItemData> ShowingInventoryList;
	/// <summary>
	/// Maps a row transform's instance id to the item id that row currently shows. Handlers are
	/// attached once per row and read this map when they run, so a reused row acts on its current
	/// item.
	/// </summary>
	private Dictionary<int, int> UIItemIDMap;
	/// <summary>
	/// SelectedItem and IsGoods are set by a row click just before MoveItem runs. IsGoods true
	/// means the move takes items out of the goods list.
	/// </summary>
	private ItemData SelectedItem;
	private bool IsGoods;
	/// <summary>
	/// Cached delegate handed to the amount editor as its callback; cleared in UnInit.
	/// </summary>
	private Action<int> MoveItemAction;
	private Func<ItemData, bool> FilterFunc;

	public override void Init(params object[] args)
	{
		// Rented once in Init and not cleared by Hide. Row ids registered during an earlier Show
		// keep their handlers and are only remapped on later shows.
		UIItemIDMap = DictionaryPool<int, int>.Get();
		GoodsItemList.Init(InitGoods);
		InventoryItemList.Init(InitInventory);
		mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
		mContainer["root/PropRoot/Image/AddAllGoodsBtn"].SetButtonOnClick(OnAddAllGoodsBtn);
		mContainer["root/GoodsRoot/Image/RemoveAllGoodsBtn"].SetButtonOnClick(OnRemoveAllGoodsBtn);
		InventoryFilterUI.Init(() =>
		{
			UpdateInventoryList(true);
		});
		GoodsFilterUI.Init(() =>
		{
			UpdateGoodsList(true);
		});
		MoveItemAction = MoveItem;
		// Theatre-only predicate. An item passes only if its ItemInfo resolves and its SubType is
		// listed in the theatre's GoodsSubTypeList.
		FilterFunc = (ItemData itemData) =>
		{
			if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out ItemInfo itemInfo))
			{
				return false;
			}
			if (!SingletonMonoBehaviour<SchoolTheatreModel>.Instance.mGameData.GoodsSubTypeList.Contains(itemInfo.SubType))
			{
				return false;
			}
			return true;
		};
	}

	public override void Show(params object[] args)
	{
		// These three lists are rented on every Show and returned to the pool in Hide.
		ShowingGoodsList = ListPool<int>.Get();
		InventoryList = ListPool<ItemData>.Get();
		ShowingInventoryList = ListPool<ItemData>.Get();
		BuildingID = (int)args[0];
		InventoryFilter = SingletonMonoBehaviour<ItemModel>.Instance.GetInventoryItemFilter(BuildingID);
		GoodsFilter = SingletonMonoBehaviour<ItemModel>.Instance.GetGoodsItemFilter(BuildingID);
		IsShop = (bool)args[1];
		// GoodsList is the same List object that is stored on the shop or theatre data, so the
		// pruning and sorting below change that stored list.
		if (IsShop)
		{
			SchoolShopData schoolShopData = SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopData(BuildingID);
			if (schoolShopData.GoodsList == null)
			{
				schoolShopData.GoodsList = new List<int>();
			}
			GoodsList = schoolShopData.GoodsList;
			GoodsItemType = SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopGoodsType(schoolShopData.Type);
		}
		else
		{
			SchoolTheatreData theatreData = SingletonMonoBehaviour<SchoolTheatreModel>.Instance.GetTheatreData(BuildingID);
			if (theatreData.GoodsList == null)
			{
				theatreData.GoodsList = new List<int>();
			}
			GoodsList = theatreData.GoodsList;
			GoodsItemType = SingletonMonoBehaviour<SchoolTheatreModel>.Instance.mGameData.GoodsItemType;
		}
		// Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
		// For example, with ids [a, b, c] where b no longer resolves, the result is [a, c].
		for (int i = GoodsList.Count - 1; i >= 0; i--)
		{
			ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(GoodsList[i]);
			if (itemData == null)
			{
				GoodsList.RemoveAt(i);
			}
		}
		ItemSorter.Sort(GoodsList);
		UpdateGoodsList(true);
		UpdateInventoryList(true);
		InventoryFilter.ItemType = GoodsItemType;
		GoodsFilter.ItemType = GoodsItemType;
		// The filter UIs get the filter objects. When a filter changes, the callbacks set in Init
		// rebuild the matching list with reset set to true.
		InventoryFilterUI.SetData(InventoryFilter, RuntimeLayer);
		GoodsFilterUI.SetData(GoodsFilter, RuntimeLayer);
	}

	public override void Refresh(params object[] args) { }

	public override void Hide()
	{
		// Counts are set to zero before the lists go back to the pool, so the row builders are not
		// asked for indices into recycled lists.
		InventoryItemList.SetDynamicTotalCount(0, true);
		GoodsItemList.SetDynamicTotalCount(0, true);
		ListPool<int>.Recycle(ShowingGoodsList);
		ListPool<ItemData>.Recycle(InventoryList);
		ListPool<ItemData>.Recycle(ShowingInventoryList);
		// Tells listeners that the goods list of BuildingID has changed, using a separate event
		// name for shops and for theatres.
		if (IsShop)
		{
			EventDispatcher.Broadcast("SchoolShop.UpdateGoodsList", BuildingID);
		}
		else
		{
			EventDispatcher.Broadcast("SchoolTheatre.UpdateGoodsList", BuildingID);
		}
	}

	public override void UnInit()
	{
		DictionaryPool<int, int>.Recycle(UIItemIDMap);
		MoveItemAction = null;
	}

	/// <summary>
	/// Rebuilds the visible goods from the full GoodsList through GoodsFilter. Single moves pass
	/// reset as false; filter changes and bulk actions pass true.
	/// </summary>
	private void UpdateGoodsList(bool reset)
	{
		ShowingGoodsList.Clear();
		GoodsFilter.Apply(GoodsList, ShowingGoodsList);
		GoodsItemList.SetDynamicTotalCount(ShowingGoodsList.Count, reset);
	}

	/// <summary>
	/// Shops take the vault items of GoodsItemType through CopyValidItemsByTypeTo. Theatres also
	/// run FilterFunc on the theatre's goods item type. The result is then narrowed by
	/// InventoryFilter.
	/// </summary>
	private void UpdateInventoryList(bool reset)
	{
		ShowingInventoryList.Clear();
		InventoryList.Clear();
		if (IsShop)
		{
			SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].CopyValidItemsByTypeTo(GoodsItemType, InventoryList);
		}
		else
		{
			SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].CopyFilteredItemsByTypeTo(SingletonMonoBehaviour<SchoolTheatreModel>.Instance.mGameData.GoodsItemType, FilterFunc, InventoryList);
		}
		InventoryFilter.Apply(InventoryList, ShowingInventoryList);
		InventoryItemList.SetDynamicTotalCount(ShowingInventoryList.Count, reset);
	}

	/// <summary>
	/// Row builder for GoodsItemList, called with the row's transform and an index into
	/// ShowingGoodsList. It does nothing while the panel is not open.
	/// </summary>
	private void InitGoods(Transform trans, int index)
	{
		if (!isOpen)
		{
			return;
		}
		TransformContainer component = mContainer[trans];
		ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(ShowingGoodsList[index]);
		component["Name"].TextMeshProUGUI.text = itemData.GetName();
		itemData.SetAmountText(component["Amount"].TextMeshProUGUI);
		// The quality image is shown only when the item info resolves and its Type is 2 or 7; for
		// any other item it is hidden.
		if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo) && (itemInfo.Type == 2 || itemInfo.Type == 7))
		{
			component["Quality"].Active = true;
			SingletonMonoBehaviour<ItemModel>.Instance.SetItemIcon(itemInfo, itemData, component["Quality"].Image);
		}
		else
		{
			component["Quality"].Active = false;
		}
		// The first time a row object is seen, its click and tooltip handlers are attached. On
		// later reuse only the map entry below is updated.
		int id = component.transform.GetInstanceID();
		if (!UIItemIDMap.ContainsKey(id))
		{
			component["button"].SetButtonOnClick(() =>
			{
				if (UIItemIDMap.TryGetValue(id, out int value))
				{
					SelectedItem = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(value);
					IsGoods = true;
					// Without LeftAlt, a stack of 1 moves at once. A larger stack opens the amount
					// editor; for a stack of 5 the range is 1 to 5, starting at 1, and
					// MoveItemAction is the callback. With LeftAlt held, the whole stack moves.
					if (!Input.GetKey(KeyCode.LeftAlt))
					{
						if (SelectedItem.Amount == 1)
						{
							MoveItem(1);
						}
						else
						{
							PanelEditAmount.UIArgs args = PanelEditAmount.GetArgs();
							args.CurValue = 1;
							args.MinValue = 1;
							args.MaxValue = SelectedItem.Amount;
							args.Title = Singleton<LocalizationManager>.Instance.GetText("1798");
							args.AmountLabel = SelectedItem.GetName();
							args.Callback = MoveItemAction;
							SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditAmount);
						}
					}
					else
					{
						MoveItem(SelectedItem.Amount);
					}
				}
			});
			// Builds the item-detail tooltip for the row's current item. It returns null if the
			// row has no mapped item.
			Func<PanelBase> overwritePanelFunc = () =>
			{
				if (UIItemIDMap.TryGetValue(id, out int value))
				{
					ItemDetailUIArgs args = ItemDetailUIArgs.Get();
					args.Item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(value);
					args.EnableAltKey = true;
					args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1801"));
					args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1802"));
					PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
					return panel;
				}
				else
				{
					return null;
				}
			};
			component.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, overwritePanelFunc);
		}
		UIItemIDMap[id] = itemData.ID;
		component.ToolTip.Refresh();
	}

	/// <summary>
	/// Works like InitGoods, but the ItemData comes straight from ShowingInventoryList. It has no
	/// isOpen check, a click sets IsGoods to false, and it uses different text ids.
	/// </summary>
	private void InitInventory(Transform trans, int index)
	{
		TransformContainer component = mContainer[trans];
		ItemData itemData = ShowingInventoryList[index];
		component["Name"].TextMeshProUGUI.text = itemData.GetName();
		itemData.SetAmountText(component["Amount"].TextMeshProUGUI);
		if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo) && (itemInfo.Type == 2 || itemInfo.Type == 7))
		{
			component["Quality"].Active = true;
			SingletonMonoBehaviour<ItemModel>.Instance.SetItemIcon(itemInfo, itemData, component["Quality"].Image);
		}
		else
		{
			component["Quality"].Active = false;
		}
		int id = component.transform.GetInstanceID();
		if (!UIItemIDMap.ContainsKey(id))
		{
			component["button"].SetButtonOnClick(() =>
			{
				if (UIItemIDMap.TryGetValue(id, out int value))
				{
					SelectedItem = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(value);
					IsGoods = false;
					if (!Input.GetKey(KeyCode.LeftAlt))
					{
						if (SelectedItem.Amount == 1)
						{
							MoveItem(1);
						}
						else
						{
							PanelEditAmount.UIArgs args = PanelEditAmount.GetArgs();
							args.CurValue = 1;
							args.MinValue = 1;
							args.MaxValue = SelectedItem.Amount;
							args.Title = Singleton<LocalizationManager>.Instance.GetText("1797");
							args.AmountLabel = SelectedItem.GetName();
							args.Callback = MoveItemAction;
							SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditAmount);
						}
					}
					else
					{
						MoveItem(SelectedItem.Amount);
					}
				}
			});
			Func<PanelBase> overwritePanelFunc = () =>
			{
				if (UIItemIDMap.TryGetValue(id, out int value))
				{
					ItemDetailUIArgs args = ItemDetailUIArgs.Get();
					args.Item = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(value);
					args.EnableAltKey = true;
					args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1799"));
					args.Tips.Add(Singleton<LocalizationManager>.Instance.GetText("1800"));
					PanelBase panel = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, args);
					return panel;
				}
				else
				{
					return null;
				}
			};
			component.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, overwritePanelFunc);
		}
		// Each rebuild points this row at its current item, so the handlers attached earlier act
		// on that item.
		UIItemIDMap[id] = itemData.ID;
		component.ToolTip.Refresh();
	}

	/// <summary>
	/// IsGoods chooses between removing from goods and adding to goods. Both lists are then rebuilt
	/// with reset set to false.
	/// </summary>
	private void MoveItem(int amount)
	{
		if (IsShop)
		{
			if (IsGoods)
			{
				SingletonMonoBehaviour<SchoolShopModel>.Instance.RemoveGoodsItem(BuildingID, SelectedItem.ID, amount);
			}
			else
			{
				SingletonMonoBehaviour<SchoolShopModel>.Instance.AddGoodsItem(BuildingID, SelectedItem.ID, amount, true);
			}
		}
		else
		{
			if (IsGoods)
			{
				SingletonMonoBehaviour<SchoolTheatreModel>.Instance.RemoveGoodsItem(BuildingID, SelectedItem.ID, amount, true);
			}
			else
			{
				SingletonMonoBehaviour<SchoolTheatreModel>.Instance.AddGoodsItem(BuildingID, SelectedItem.ID, amount, true);
			}
		}
		UpdateGoodsList(false);
		UpdateInventoryList(false);
	}

	/// <summary>
	/// Adds the full amount of every inventory item that passes the current filter. It passes false
	/// where single moves pass true, sorts GoodsList once afterwards, and rebuilds both lists with
	/// reset.
	/// </summary>
	private void OnAddAllGoodsBtn()
	{
		if (IsShop)
		{
			// ShowingInventoryList changes only in UpdateInventoryList, which runs after this
			// loop, so the loop sees a stable list.
			foreach (var itemData in ShowingInventoryList)
			{
				SingletonMonoBehaviour<SchoolShopModel>.Instance.AddGoodsItem(BuildingID, itemData.ID, itemData.Amount, false);
			}
		}
		else
		{
			foreach (var itemData in ShowingInventoryList)
			{
				SingletonMonoBehaviour<SchoolTheatreModel>.Instance.AddGoodsItem(BuildingID, itemData.ID, itemData.Amount, false);
			}
		}
		ItemSorter.Sort(GoodsList);
		UpdateGoodsList(true);
		UpdateInventoryList(true);
	}

	/// <summary>
	/// Removes the full amount of every goods item that passes the current filter. ShowingGoodsList
	/// is a separate list from GoodsList and is only rebuilt after the loop.
	/// </summary>
	private void OnRemoveAllGoodsBtn()
	{
		if (IsShop)
		{
			foreach (var itemID in ShowingGoodsList)
			{
				var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
				SingletonMonoBehaviour<SchoolShopModel>.Instance.RemoveGoodsItem(BuildingID, itemID, itemData.Amount);
			}
		}
		else
		{
			foreach (var itemID in ShowingGoodsList)
			{
				var itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
				SingletonMonoBehaviour<SchoolTheatreModel>.Instance.RemoveGoodsItem(BuildingID, itemID, itemData.Amount, false);
			}
		}
		UpdateGoodsList(true);
		UpdateInventoryList(true);
	}
}
