/*
 * Drives a crop editor panel. A catalog tree lists crops, and selecting a crop node loads its
 * CropInfo into mCurCropInfo; every input, toggle and button then edits that shared object in
 * place until Save asks FarmModel to persist the current mod. Most edits are refused when a mod is
 * active (CurModID > 0) and the crop belongs to the base data (ModID 0). Product pools are rebuilt
 * from the model after each change, and their probabilities are rebalanced so each random pool's
 * total trends toward 1.
 */
using Custom.Distribution;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UIWidgets;

public class PanelEditorCrop : PanelBase
{
	[SerializeField]
	public EditorPanel EditorPanel;
	[SerializeField]
	public TreeViewCustom CatalogTree;
	[SerializeField]
	public TreeViewCustomData TreeViewData;

	/// <summary>
	/// The crop being edited. It is set by tree selection and cleared when a catalog node is
	/// selected; most handlers read it directly.
	/// </summary>
	private CropInfo mCurCropInfo;

	[SerializeField]
	public InputField mIDInput;
	[SerializeField]
	public InputField mCatalogInput;
	[SerializeField]
	public InputField mGrowTimeInput;
	[SerializeField]
	public ItemList SeasonList;
	[SerializeField]
	public ItemList ProductList;
	[SerializeField]
	public Text mSeedIDText;
	[SerializeField]
	public Text mSeedNameText;

	#region 窗口属性

	/// <summary>
	/// Registers every handler once. Show and Hide only refill and clear the tree data, so these
	/// listeners persist across openings.
	/// </summary>
	public override void Init(params object[] args)
	{
		EditorPanel.Init(OnCancel);
		EditorPanel.CreateButton("添加", OnAddRecipeBtnClick);
		EditorPanel.CreateButton("复制", OnCopyBtn);
		EditorPanel.CreateButton("保存", OnSaveBtn);
		EditorPanel.CreateButton("删除", OnDeleteRecipeBtn);

		ProductList.Init();

		SeasonList.Init();
		// Creates one toggle per season from Spring to Winter inclusive. UpdateSeasonList later
		// reads the toggles by their position in SeasonList.
		for (Season season = Season.Spring; season <= Season.Winter; season++)
		{
			// Copied into a local so each lambda captures its own season's flag index, not the
			// loop variable.
			int index = (int)season;
			TransformContainer container = mContainer[SeasonList.InstantiateItem(-1)];
			container["Label"].TextMeshProUGUI.text = season.ToChinese();
			container.SetToggleOnValueChanged((bool isOn) =>
			{
				mCurCropInfo.SeasonFlags[index] = isOn;
			});
		}

		mGrowTimeInput.onEndEdit.AddListener(OnEndEditGrowTime);
		mContainer["SeedBtn"].SetButtonOnClick(OnSeedBtn);
		mContainer["AddItemBtn"].SetButtonOnClick(OnAddItemBtnClick);

		//树形菜单
		CatalogTree.NodeToggle.AddListener((TreeNode<ITreeViewCustomItem> node) =>
		{
			// Selects a node when it is toggled and is not expanded.
			if (!node.IsExpanded)
			{
				CatalogTree.SelectNode(node);
			}
		});
		CatalogTree.NodeSelected.AddListener((TreeNode<ITreeViewCustomItem> selectedNode) =>
		{
			// Crop entries are TreeViewCustomItem; any other item is a catalog, so the info area
			// is hidden and there is no current crop.
			if (selectedNode.Item is TreeViewCustomItem item)
			{
				mContainer["InfoRoot"].Active = true;
				CropInfo cropInfo = FarmModel.Instance.GetCropInfo(item.ModID, item.IntID);
				OnCropItemSelect(cropInfo);
			}
			else
			{
				mContainer["InfoRoot"].Active = false;
				mCurCropInfo = null;
			}
		});

		mCatalogInput.onEndEdit.AddListener((value) =>
		{
			// A cancelled edit clears GameTempValue.CanCancel before the value is checked.
			if (mCatalogInput.wasCanceled)
			{
				GameTempValue.CanCancel = false;
			}

			// Renames the catalog only for a crop of the current mod and a non-empty, different
			// name, then moves the selected node under that catalog's node. Otherwise the field is
			// reset to the stored catalog.
			if (mCurCropInfo.ModID == ModManager.CurModID && value.Length > 0 && mCurCropInfo.Catalog != value)
			{
				mCurCropInfo.Catalog = value;
				var catalogNode = CatalogTree.FindCatalogNode(value, mCurCropInfo.ModID != 0);
				CatalogTree.ChangeNodeParent(CatalogTree.SelectedNode, catalogNode);
			}
			else
			{
				mCatalogInput.text = mCurCropInfo.Catalog;
			}
		});
		mContainer["InfoRoot/NameRoot/Button"].SetButtonOnClick(() =>
		{
			if (ModManager.CurModID > 0 && mCurCropInfo.ModID == 0)
			{
				return;
			}
			System.Action<string> callback = (value) =>
			{
				// An empty name is replaced by a placeholder. Both the label and the tree node's
				// name are updated to match.
				if (value.Length == 0) value = "未命名";
				mCurCropInfo.NameID = value;
				mContainer["InfoRoot/NameRoot/Button/Text"].Text.text = mCurCropInfo.GetName();
				var item = CatalogTree.SelectedNode.Item as TreeViewCustomItem;
				item.Name = value;
			};
			UIManager.Instance.OpenUnique(PanelEnum.EditorString, new EditorStringArgs(mCurCropInfo.NameID, callback, TMPro.TMP_InputField.LineType.MultiLineSubmit));
		});
	}

	public override void UnInit()
	{
	}

	public override void Show(params object[] args)
	{
		ShowCropList();
	}

	public override void Refresh(params object[] args)
	{
	}

    public override void Hide()
	{
		TreeViewData.Clear();
	}

	#endregion 窗口属性

	public void ShowCropList()
	{
		// Fills the tree with crop entries; the constructor and flag are passed as they stand.
		TreeViewData.UpdateData(TreeViewCustomItemType.Crop, new CompoundKey(0, 0), true);
	}

	//显示生长设定
	public void OnCropItemSelect(CropInfo cropInfo)
	{
		// Reassigns only when a different crop is chosen, but the fields are redrawn either way.
		if (mCurCropInfo != cropInfo)
		{
			mCurCropInfo = cropInfo;
		}

		ShowCropInfo();
	}

	public void ShowCropInfo()
	{
		if (mCurCropInfo != null)
		{
			if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(mCurCropInfo.SeedID, out var itemInfo))
			{
				mSeedNameText.text = itemInfo.GetText("Name");
			}
			else
			{
				mSeedNameText.text = string.Empty;
			}

			mCatalogInput.text = mCurCropInfo.Catalog;
			mIDInput.text = mCurCropInfo.ID.ToString();
			mContainer["InfoRoot/IDRoot/ModFlag"].Active = (mCurCropInfo.ModID != 0);
			mContainer["InfoRoot/NameRoot/Button/Text"].Text.text = mCurCropInfo.GetName();
			mSeedIDText.text = mCurCropInfo.SeedID;
			mGrowTimeInput.text = mCurCropInfo.GrowTime.ToString();
			UpdateSeasonList();
			UpdateProductList();
		}
	}

	public void UpdateSeasonList()
	{
		for (int i = 0; i < SeasonList.Count; i++)
		{
			var container = mContainer[SeasonList.GetItem(i)];
			// Toggles are editable unless a mod is active and the crop is base data, the inverse
			// of the guard used by the handlers.
			container.Toggle.interactable = ModManager.CurModID == 0 || mCurCropInfo.ModID != 0;
			// SetIsOnWithoutNotify keeps loading from firing the toggle handler and writing the
			// flag back.
			container.Toggle.SetIsOnWithoutNotify(mCurCropInfo.SeasonFlags[i]);
		}
	}

	//更改种子所需
	public void OnEndEditGrowTime(string value)
	{
		if (mCurCropInfo != null)
		{
			// For a locked base crop the typed text is discarded and the stored time is shown
			// again.
			if (ModManager.CurModID > 0 && mCurCropInfo.ModID == 0)
			{
				mGrowTimeInput.text = mCurCropInfo.GrowTime.ToString();
				return;
			}

			// A failed parse leaves 0, which the clamp raises to 1. For example, "abc" or "-5"
			// both become 1.
			int.TryParse(value, out int result);
			result = Mathf.Clamp(result, 1, int.MaxValue - 1);
			mCurCropInfo.GrowTime = result;
			mGrowTimeInput.text = result.ToString();
		}
	}

	public void OnSeedBtn()
	{
		if (mCurCropInfo != null)
		{
			if (ModManager.CurModID > 0 && mCurCropInfo.ModID == 0)
			{
				return;
			}
			// The picker allows one choice, so only the first returned ID is used. itemInfo may be
			// null if the ID is unknown, giving an empty name.
			System.Action<List<string>> callback = (selectedItemInfos) =>
			{
				mCurCropInfo.SeedID = selectedItemInfos[0];
				SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(mCurCropInfo.SeedID, out var itemInfo);
				mSeedIDText.text = mCurCropInfo.SeedID;
				mSeedNameText.text = itemInfo?.GetText("Name");
			};
			using (ListPool<ItemInfo>.Block(out var itemInfos))
			{
				// Offers items of subtype 2 for the current mod.
				SingletonMonoBehaviour<ItemModel>.Instance.GetItemInfoListBySubType(2, itemInfos, ModManager.CurModID);
				UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, itemInfos, 1, callback);
			}
		}
	}

	//添加配方
	public void OnAddRecipeBtnClick()
	{
		var selectedNode = CatalogTree.SelectedNode;
		if (selectedNode == null)
		{
			// With nothing selected, the root catalog marked IsDefault is used instead.
			foreach (var node in CatalogTree.Nodes)
			{
				if ((node.Item as TreeViewCustomCatalog).IsDefault)
				{
					selectedNode = node;
					break;
				}
			}
		}
		var order = SingletonMonoBehaviour<FarmModel>.Instance.AddCropInfo(ModManager.CurModID);
		// A selected crop's parent is its catalog. A node without a parent is taken as the catalog
		// itself.
		var catalogNode = selectedNode.Parent ?? selectedNode;
		// True when the new crop's base-or-mod side differs from the catalog's. For example, a mod
		// crop (ModID ≠ 0) under a base catalog switches to the same-named catalog on the mod
		// side.
		if ((order.ModID == 0) != !catalogNode.Item.IsModCatalog())
		{
			catalogNode = CatalogTree.FindCatalogNode(catalogNode.Item.GetName(), ModManager.CurModID != 0);
		}
		order.Catalog = catalogNode.Item.GetName();
		CatalogTree.CreateNode(TreeViewCustomItemType.Crop, order.ModID, order.ID, order.GetName(), catalogNode);
	}

	//删除配方
	public void OnDeleteRecipeBtn()
	{
		if (mCurCropInfo != null)
		{
			if (ModManager.CurModID > 0 && mCurCropInfo.ModID == 0)
			{
				return;
			}
			System.Action<bool> callback = (confirm) =>
			{
				if (confirm)
				{
					// Removes the crop from the model, then detaches the selected node from its
					// parent catalog.
					SingletonMonoBehaviour<FarmModel>.Instance.RemoveCropInfo(mCurCropInfo);
					var node = CatalogTree.SelectedNode.Parent;
					node.Nodes.Remove(CatalogTree.SelectedNode);
				}
			};
			string message = "删除后将无法恢复，是否确定删除？";
			UIManager.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
			{
				Content = message,
				Callback = callback,
				Buttons = PromptButton.Confirm | PromptButton.Cancel,
			});
		}
	}

	//保存
	public void OnSaveBtn()
	{
		SingletonMonoBehaviour<FarmModel>.Instance.SaveInfo(ModManager.CurModID);
	}

	//复制
	private void OnCopyBtn()
	{
		if (mCurCropInfo != null)
		{
			// Copies into the current mod, then places the copy using the same catalog-side rule
			// as adding.
			var order = SingletonMonoBehaviour<FarmModel>.Instance.CopyCropInfo(mCurCropInfo, ModManager.CurModID);
			// A crop node is selected whenever mCurCropInfo is set, so its parent is the catalog.
			var catalogNode = CatalogTree.SelectedNode.Parent;
			if ((order.ModID == 0) != !catalogNode.Item.IsModCatalog())
			{
				catalogNode = CatalogTree.FindCatalogNode(catalogNode.Item.GetName(), ModManager.CurModID != 0);
			}
			order.Catalog = catalogNode.Item.GetName();
			CatalogTree.CreateNode(TreeViewCustomItemType.Crop, order.ModID, order.ID, order.GetName(), catalogNode);
		}
	}

	public void OnAddItemBtnClick()
	{
		if (mCurCropInfo != null)
		{
			if (ModManager.CurModID > 0 && mCurCropInfo.ModID == 0)
			{
				return;
			}
			// Products may be null, so the list is created before the first empty pool is added.
			if (mCurCropInfo.Products == null)
			{
				mCurCropInfo.Products = new List<ItemPool>();
			}
			mCurCropInfo.Products.Add(new ItemPool() { ItemList = new List<RandomItem>() });
			UpdateProductList();
		}
	}

	private void UpdateProductList()
	{
		// Clears and rebuilds all pool rows. Each row's lambdas capture that row's itemPool and
		// container.
		ProductList.Clear();
		if (mCurCropInfo.Products != null)
		{
			int groupSerialNumber = 0;
			foreach (var itemPool in mCurCropInfo.Products)
			{
				groupSerialNumber++;
				var container = mContainer[ProductList.InstantiateItem(-1)];

				container["ListName"].Text.text = "物品列表" + groupSerialNumber;

				container["Dropdown"].Dropdown.SetValueWithoutNotify(itemPool.PoolType);
				container["Dropdown"].Dropdown.interactable = ModManager.CurModID == 0 || mCurCropInfo.ModID != 0;
				container["Dropdown"].SetDropdownOnValueChanged((value) =>
				{
					itemPool.PoolType = value;
					// A non-zero pool type with several items gives each an equal share; for
					// example, 4 items get 0.25 each. Type 0 sets every item to 1.
					if (value != 0)
					{
						if (itemPool.ItemList.Count > 1)
						{
							float probability = 1f / itemPool.ItemList.Count;
							foreach (var item in itemPool.ItemList)
							{
								item.Probability = probability;
							}
							UpdatePoolItemList(container, itemPool);
						}
					}
					else
					{
						foreach (var item in itemPool.ItemList)
						{
							item.Probability = 1;
						}
						UpdatePoolItemList(container, itemPool);
					}

				});

				container["AddItemBtn"].SetButtonOnClick(() =>
				{
					if (ModManager.CurModID > 0 && mCurCropInfo.ModID == 0)
					{
						return;
					}
					System.Action<List<string>> callback = (itemInfoIDList) =>
					{
						float probability = 1;

						// For type 1, new items share what is left below 1. Existing 0.6 plus two
						// new items gives 0.2 each; a total already at 1 or more gives 0.
						if (itemPool.PoolType == 1)
						{
							float pro = 0;
							foreach (var item in itemPool.ItemList)
							{
								pro += item.Probability;
							}
							if (pro < 1)
							{
								probability = (1 - pro) / itemInfoIDList.Count;
							}
							else
							{
								probability = 0;
							}
						}

						foreach (var itemInfoID in itemInfoIDList)
						{
							RandomItem item = new RandomItem() { InfoID = itemInfoID, MinAmount = 1, MaxAmount = 1, Probability = probability };
							itemPool.ItemList.Add(item);
						}

						UpdatePoolItemList(container, itemPool);
					};
					using (ListPool<ItemInfo>.Block(out var itemInfos))
					{
						SingletonMonoBehaviour<ItemModel>.Instance.GetItemInfoListByType(-1, itemInfos);
						UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, itemInfos, int.MaxValue, callback);
					}
				});
				container["RemoveItemPoolBtn"].SetButtonOnClick(() =>
				{
					if (ModManager.CurModID > 0 && mCurCropInfo.ModID == 0)
					{
						return;
					}
					// An empty list is set to null; otherwise just this pool is removed.
					if (mCurCropInfo.Products.Count == 0)
					{
						mCurCropInfo.Products = null;
					}
					else
					{
						mCurCropInfo.Products.Remove(itemPool);
					}
					UpdateProductList();
				});
				UpdatePoolItemList(container, itemPool);
			}
		}
	}

	private void UpdatePoolItemList(TransformContainer container, ItemPool itemPool)
	{
		var itemList = container["ItemList"].ItemList;
		// Called again after every edit to redraw the pool's rows.
		itemList.Init();
		for (int i = 0; i < itemPool.ItemList.Count; i++)
		{
			// Captured so the remove and edit buttons target this row. Every change rebuilds the
			// rows, so indices stay current.
			int index = i;
			var item = itemPool.ItemList[i];
			var itemObject = container[itemList.InstantiateItem(-1)];

			if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(item.InfoID, out var itemInfo))
			{
				// Shows a percentage rounded up to one decimal. 0.25 gives 250, which is shown as
				// 25.0; 0.3333 gives 333.3, rounded up to 334, shown as 33.4.
				float pro = Mathf.CeilToInt(item.Probability * 1000) / 10.0f;
				itemObject["ItemBtn"]["Text"].Text.text = Singleton<LocalizationManager>.Instance.Format("{0}% - {1} [{2}~{3}]", pro.ToString(), itemInfo.GetText("Name"), item.MinAmount, item.MaxAmount);
			}
			else
			{
				itemObject["ItemBtn"]["Text"].Text.text = string.Empty;
			}

			itemObject["RemoveBtn"].SetButtonOnClick(() =>
			{
				if (ModManager.CurModID > 0 && mCurCropInfo.ModID == 0)
				{
					return;
				}
				itemPool.ItemList.RemoveAt(index);
				UpdatePoolItemList(container, itemPool);
			});
			itemObject["ItemBtn"].SetButtonOnClick(() =>
			{
				if (ModManager.CurModID > 0 && mCurCropInfo.ModID == 0)
				{
					return;
				}
				OnItemBtn(container, itemPool, index);
			});
		}
	}

	private void OnItemBtn(TransformContainer container, ItemPool itemPool, int index)
	{
		// Runs after the random-item editor closes. It rebalances only type 1 pools with more than
		// one item.
		System.Action callback = () =>
		{
			if (itemPool.ItemList.Count > 1)
			{
				if (itemPool.PoolType == 1)
				{
					// An item set to about 1 takes the whole pool, so every other item drops to 0.
					if (Mathf.Approximately(itemPool.ItemList[index].Probability, 1))
					{
						for (int i = 0; i < itemPool.ItemList.Count; i++)
						{
							if (i != index)
							{
								itemPool.ItemList[i].Probability = 0;
							}
						}
					}
					else
					{
						float pro = 0;
						foreach (var item in itemPool.ItemList)
						{
							pro += item.Probability;
						}
						// Only totals above 1 are scaled. The other items are multiplied so they
						// fill 1 − p. With 0.5 and 0.5, editing the first to 0.8 gives sum 1.3,
						// factor 0.2/0.5 = 0.4, so the second becomes 0.2.
						if (pro > 1)
						{
							float otherPro = pro - itemPool.ItemList[index].Probability;
							float targetPro = 1 - itemPool.ItemList[index].Probability;

							float factor = targetPro / otherPro;

							for (int i = 0; i < itemPool.ItemList.Count; i++)
							{
								if (i != index)
								{
									itemPool.ItemList[i].Probability *= factor;
								}
							}
						}
					}
				}
			}
			UpdatePoolItemList(container, itemPool);
		};
		UIManager.Instance.OpenUnique(PanelEnum.EditorRandomItem, itemPool.ItemList[index], callback);
	}
}
