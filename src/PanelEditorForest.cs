/*
 * Edits the forest areas and forest objects held by the ForestModel singleton. It shows two lists
 * rebuilt from the model, plus two detail sections bound to whichever row's toggle was last
 * switched on. Rows are kept in maps keyed by ID, so one row can be redrawn after an edit or an ID
 * change without rebuilding its list. Edits are written straight into the model's info objects,
 * and only the save buttons ask the model to persist them. Hide drops both selections and resets
 * the work type index.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static SingletonMonoBehaviour<ForestModel>;

public class PanelEditorForest : PanelBase
{
	/// <summary>
	/// Child names looked up in mContainer and in each row's container; a value changed here must
	/// match the object name in the panel hierarchy.
	/// </summary>
	private static class UIs
	{
		public const string ForestAreaItemList = "ForestAreaItemList";
		public const string Toggle = "Toggle";
		public const string IDText = "IDText";
		public const string NameText = "NameText";
		public const string RemoveBtn = "RemoveBtn";
		public const string AreaIDInputField = "AreaIDInputField";
		public const string AreaIDEditBtn = "AreaIDEditBtn";
		public const string AreaNameInputField = "AreaNameInputField";
		public const string AreaNameEditBtn = "AreaNameEditBtn";
		public const string AreaDescInputField = "AreaDescInputField";
		public const string AreaDescEditBtn = "AreaDescEditBtn";
		public const string ExploreProgressInputField = "ExploreProgressInputField";
		public const string DependencyAreaInputField = "DependencyAreaInputField";

		public const string ObjectWeightItemList = "ObjectWeightItemList";
		public const string ObejctIDText = "ObejctIDText";
		public const string ObejctNameText = "ObejctNameText";
		public const string WeightInputField = "WeightInputField";

		public const string ForestObjectItemList = "ForestObjectItemList";
		public const string ObjectIDInputField = "ObjectIDInputField";
		public const string ObjectIDEditBtn = "ObjectIDEditBtn";
		public const string ObjectNameInputField = "ObjectNameInputField";
		public const string ObjectNameEditBtn = "ObjectNameEditBtn";
		public const string ObjectDescInputField = "ObjectDescInputField";
		public const string ObjectDescEditBtn = "ObjectDescEditBtn";
		public const string WorkTypeDropdown = "WorkTypeDropdown";
		public const string WorkNameDropdown = "WorkNameDropdown";
		public const string ObjectProgessInputField = "ObjectProgessInputField";
		public const string ProductItemList = "ProductItemList";
		public const string ItemBtn = "ItemBtn";
		public const string ItemText = "ItemText";
		public const string ProbabilityInputField = "ProbabilityInputField";
		public const string AmountInputField = "AmountInputField";
		public const string AddProductBtn = "AddProductBtn";

		public const string AddToCurAreaBtn = "AddToCurAreaBtn";

		public const string AddForestAreaBtn = "AddForestAreaBtn";
		public const string AddForestObjectBtn = "AddForestObjectBtn";

		public const string SaveForestAreaBtn = "SaveForestAreaBtn";
		public const string SaveForestObjectBtn = "SaveForestObjectBtn";
		public const string SaveAllBtn = "SaveAllBtn";

		public const string FixBtn = "FixBtn";
		public const string CloseBtn = "CloseBtn";
	}

	/// <summary>
	/// Area ID to the row container built for it; UpdateForestAreaItem finds rows only through this
	/// map, and an ID edit re-keys the entry.
	/// </summary>
	private Dictionary<string, TransformContainer> mAreaUIMap = new Dictionary<string, TransformContainer>();
	private Dictionary<string, TransformContainer> mObjectUIMap = new Dictionary<string, TransformContainer>();
	private ItemList mForestAreaItemList;
	private ItemList mObjectWeightItemList;
	private ItemList WorkTypeList;
	private ItemList mForestObjectItemList;
	private ForestAreaInfo mCurAreaInfo;
	private ForestObjectInfo mCurObjectInfo;
	private Dropdown mWorkTypeDropdown;
	private Dropdown WorkNameDropdown;
	private ItemList mProductItemList;
	/// <summary>
	/// Index into mCurAreaInfo.ObjectMap used by the weight list; -1 means unset, and it becomes 0
	/// on the first area selection after Hide.
	/// </summary>
	private int SelectedWorkType = -1;

	/// <summary>
	/// Caches list and dropdown handles and binds the fixed buttons once; row and selection
	/// handlers are bound later because they capture the data they edit.
	/// </summary>
	public override void Init(params object[] args)
	{
		mForestAreaItemList = mContainer[UIs.ForestAreaItemList].ItemList;
		mObjectWeightItemList = mContainer[UIs.ObjectWeightItemList].ItemList;
		mForestObjectItemList = mContainer[UIs.ForestObjectItemList].ItemList;
		mProductItemList = mContainer[UIs.ProductItemList].ItemList;
		mWorkTypeDropdown = mContainer[UIs.WorkTypeDropdown].Dropdown;
		WorkNameDropdown = mContainer[UIs.WorkNameDropdown].Dropdown;
		// Bound once here because OnWorkNameDropdownValueChanged reads mCurObjectInfo at call
		// time, so it follows whatever object is selected.
		WorkNameDropdown.onValueChanged.AddListener(OnWorkNameDropdownValueChanged);
		mContainer[UIs.AddProductBtn].SetButtonOnClick(OnAddProductBtnClick);
		mContainer[UIs.AddToCurAreaBtn].SetButtonOnClick(OnAddToCurAreaBtnClick);
		mContainer[UIs.AddForestAreaBtn].SetButtonOnClick(OnAddForestAreaBtnClick);
		mContainer[UIs.AddForestObjectBtn].SetButtonOnClick(OnAddForestObjectBtnClick);
		mContainer[UIs.SaveForestAreaBtn].SetButtonOnClick(OnSaveAreaBtnClick);
		mContainer[UIs.SaveForestObjectBtn].SetButtonOnClick(OnSaveObjectBtnClick);
		mContainer[UIs.SaveAllBtn].SetButtonOnClick(OnSaveAllBtnClick);
		mContainer[UIs.FixBtn].SetButtonOnClick(OnFixBtn);
		mContainer[UIs.CloseBtn].SetButtonOnClick(OnCloseBtnClick);
	}

	public override void UnInit()
	{
	}

	public override void Show(params object[] args)
	{
		// Both lists are rebuilt on every show, so rows reflect areas and objects created or
		// removed since the last show.
		UpdateForestAreaList();
		UpdateForestObjectList();
	}

	public override void Refresh(params object[] args)
	{

	}

	public override void Hide()
	{
		// With SelectedWorkType back at -1, the next area selection starts again from work type 0.
		mCurAreaInfo = null;
		mCurObjectInfo = null;
		SelectedWorkType = -1;
	}

	/// <summary>
	/// Rows follow the model map's enumeration order, unlike the object list, which is sorted.
	/// </summary>
	private void UpdateForestAreaList()
	{
		mForestAreaItemList.Clear();
		var areaInfoMap = Instance.GetForestAreaInfoMap();
		foreach (var kvPair in areaInfoMap)
		{
			var item = mForestAreaItemList.InstantiateItem();
			var uis = mContainer[item];
			// Stored before UpdateForestAreaItem runs, because that method finds the row only
			// through GetAreaUI.
			mAreaUIMap[kvPair.Key] = uis;
			UpdateForestAreaItem(kvPair.Key);
		}
	}

	/// <summary>
	/// Returns null for an unknown ID, since TryGetValue leaves the out value at its default, and
	/// callers treat null as no row to draw.
	/// </summary>
	private TransformContainer GetAreaUI(string areaInfoID)
	{
		mAreaUIMap.TryGetValue(areaInfoID, out var areaUI);
		return areaUI;
	}

	private void UpdateForestAreaItem(string areaInfoID)
	{
		var areaUI = GetAreaUI(areaInfoID);
		if (areaUI != null)
		{
			var areaInfo = Instance.GetForestAreaInfo(areaInfoID);
			areaUI[UIs.IDText].Text.text = areaInfo.ID;
			areaUI[UIs.NameText].Text.text = areaInfo.GetName();
			// Only switching a toggle on selects; switching it off leaves mCurAreaInfo as it was.
			// The closure holds the area object, not its ID, so it still selects that object after
			// a rename.
			areaUI[UIs.Toggle].SetToggleOnValueChanged((isOn) =>
			{
				if (isOn)
				{
					mCurAreaInfo = areaInfo;
					UpdateCurAreaInfo();
				}
			});
			// Removal rebuilds the whole list rather than dropping one row.
			areaUI[UIs.RemoveBtn].SetButtonOnClick(() =>
			{
				Instance.RemoveForestAreaInfo(areaInfo.ID);
				UpdateForestAreaList();
			});
		}
	}

	/// <summary>
	/// Redraws every detail field and rebinds the edit buttons from mCurAreaInfo; each edit
	/// callback calls it again to refresh the section.
	/// </summary>
	private void UpdateCurAreaInfo()
	{
		if (mCurAreaInfo != null)
		{
			mContainer[UIs.AreaIDInputField].InputField.text = mCurAreaInfo.ID;
			mContainer[UIs.AreaIDEditBtn].SetButtonOnClick(() =>
			{
				var onConfirm = new System.Action<string>((newID) =>
				{
					// The old ID is read before the rename so the row container can be moved from
					// the old key to the new one.
					var prevID = mCurAreaInfo.ID;
					// When the model rejects the new ID, nothing in the panel changes.
					if (Instance.SetForestAreaInfoID(prevID, newID))
					{
						var areaUI = GetAreaUI(prevID);
						mAreaUIMap.Remove(prevID);
						mAreaUIMap[newID] = areaUI;
						UpdateForestAreaItem(newID);
						UpdateCurAreaInfo();
					}
				});
				UIManager.Instance.OpenUnique(
					PanelEnum.EditorString,
					new EditorStringArgs("ID", mCurAreaInfo.ID, TMP_InputField.LineType.MultiLineSubmit, onConfirm)
				);
			});

			mContainer[UIs.AreaNameInputField].InputField.text = mCurAreaInfo.GetName();
			mContainer[UIs.AreaNameEditBtn].SetButtonOnClick(() =>
			{
				var onConfirm = new System.Action<string>((newValue) =>
				{
					// The name goes into the area's language data under the key Name, then the
					// detail fields are redrawn from it.
					mCurAreaInfo.GetLanguageData().SetText("Name", newValue);
					UpdateCurAreaInfo();
				});
				UIManager.Instance.OpenUnique(
					PanelEnum.EditorString,
					new EditorStringArgs(mCurAreaInfo.GetName(), onConfirm, TMP_InputField.LineType.MultiLineSubmit)
				);
			});
			mContainer[UIs.AreaDescInputField].InputField.text = mCurAreaInfo.GetDesc();
			mContainer[UIs.AreaDescEditBtn].SetButtonOnClick(() =>
			{
				var onConfirm = new System.Action<string>((newValue) =>
				{
					mCurAreaInfo.GetLanguageData().SetText("Desc", newValue);
					UpdateCurAreaInfo();
					// The row is redrawn too, using the current ID.
					UpdateForestAreaItem(mCurAreaInfo.ID);
				});
				UIManager.Instance.OpenUnique(
					PanelEnum.EditorString,
					new EditorStringArgs(mCurAreaInfo.GetDesc(), onConfirm, TMP_InputField.LineType.MultiLineSubmit)
				);
			});
			// ObjectMap is indexed by this value below, so the first selection moves it from -1 to
			// work type 0.
			if (SelectedWorkType == -1)
			{
				SelectedWorkType = 0;
			}
			UpdateObjectWeightList();
		}
	}

	/// <summary>
	/// Builds one row per object ID in the selected work type's map of mCurAreaInfo. The row
	/// handlers write into that same dictionary, so weight edits land in the area info directly.
	/// </summary>
	private void UpdateObjectWeightList()
	{
		mObjectWeightItemList.Clear();
		// With SelectedWorkType 0, this lists ObjectMap[0].
		var weightMap = mCurAreaInfo.ObjectMap[SelectedWorkType];
		foreach (var kvPair in weightMap)
		{
			var objectID = kvPair.Key;
			var weight = kvPair.Value;
			var item = mObjectWeightItemList.InstantiateItem();
			var objectUI = mContainer[item];
			objectUI[UIs.ObejctIDText].Text.text = objectID;
			var objectInfo = Instance.GetForestObjectInfo(objectID);
			objectUI[UIs.ObejctNameText].Text.text = objectInfo.GetName();
			objectUI[UIs.WeightInputField].InputField.text = weight.ToString();
			objectUI[UIs.WeightInputField].SetInputFieldOnEndEdit((value) =>
			{
				// Empty input is first shown as 0 and then parsed, so clearing a weight of 15
				// stores 0.
				if (value.Length == 0)
				{
					objectUI[UIs.WeightInputField].InputField.text = $"0";
				}
				weightMap[objectID] = int.Parse(objectUI[UIs.WeightInputField].InputField.text);
			});
			objectUI[UIs.RemoveBtn].SetButtonOnClick(() =>
			{
				// After the entry is removed, UpdateCurAreaInfo rebuilds this list without it.
				weightMap.Remove(objectID);
				UpdateCurAreaInfo();
			});
		}
	}

	private void UpdateForestObjectList()
	{
		mForestObjectItemList.Clear();
		var objectInfoMap = Instance.GetAllForestObjectInfoMap();
		// The pooled list goes back to the pool when a is disposed at the end of the method.
		using var a = ListPool<ForestObjectInfo>.Block(out var objectInfoList);
		foreach (var info in objectInfoMap)
		{
			objectInfoList.Add(info.Value);
		}
		objectInfoList.Sort(SortList);
		foreach (var info in objectInfoList)
		{
			var item = mForestObjectItemList.InstantiateItem();
			var uis = mContainer[item];
			mObjectUIMap[info.ID] = uis;
			UpdateObjectItem(info.ID);
		}
	}

	/// <summary>
	/// Orders by WorkType, then by ID. A WorkType 1 object with ID z sorts after a WorkType 0
	/// object with ID a, because 1.CompareTo(0) is positive. Two WorkType 0 objects fall back to
	/// comparing their ID strings.
	/// </summary>
	private int SortList(ForestObjectInfo object1, ForestObjectInfo object2)
	{
		if (object1.WorkType == object2.WorkType)
		{
			return object1.ID.CompareTo(object2.ID);
		}
		return object1.WorkType.CompareTo(object2.WorkType);
	}

	private TransformContainer GetObjectUI(string objectID)
	{
		mObjectUIMap.TryGetValue(objectID, out var objectUI);
		return objectUI;
	}

	/// <summary>
	/// Redraws one object row found through mObjectUIMap and rebinds its toggle and remove button;
	/// an unknown ID draws nothing.
	/// </summary>
	private void UpdateObjectItem(string objectID)
	{
		var objectUI = GetObjectUI(objectID);
		if (objectUI != null)
		{
			var objectInfo = Instance.GetForestObjectInfo(objectID);
			objectUI[UIs.IDText].Text.text = objectInfo.ID;
			objectUI[UIs.NameText].Text.text = objectInfo.GetName();
			objectUI[UIs.Toggle].SetToggleOnValueChanged((isOn) =>
			{
				if (isOn)
				{
					mCurObjectInfo = objectInfo;
					UpdateCurObjectInfo();
				}
			});
			objectUI[UIs.RemoveBtn].SetButtonOnClick(() =>
			{
				Instance.RemoveForestObjectInfo(objectInfo.ID);
				UpdateForestObjectList();
			});
		}
	}

	/// <summary>
	/// Redraws the object detail section from mCurObjectInfo: text fields, both dropdowns, progress
	/// and the product rows. Every edit callback calls it again to refresh.
	/// </summary>
	private void UpdateCurObjectInfo()
	{
		if (mCurObjectInfo != null)
		{
			mContainer[UIs.ObjectIDInputField].InputField.text = mCurObjectInfo.ID;
			mContainer[UIs.ObjectIDEditBtn].SetButtonOnClick(() =>
			{
				var onConfirm = new System.Action<string>((newID) =>
				{
					var prevID = mCurObjectInfo.ID;
					// The object is renamed in the model; on success its row container moves to
					// the new key, as in the area ID edit.
					if (Instance.SetForestObjectInfoID(mCurObjectInfo.ID, newID))
					{
						var itemUI = GetObjectUI(prevID);
						mObjectUIMap.Remove(prevID);
						mObjectUIMap[newID] = itemUI;
						UpdateObjectItem(newID);
						UpdateCurObjectInfo();
					}
				});
				UIManager.Instance.OpenUnique(
					PanelEnum.EditorString,
					new EditorStringArgs("ID", mCurObjectInfo.ID, TMP_InputField.LineType.MultiLineSubmit, onConfirm)
				);
			});

			mContainer[UIs.ObjectNameInputField].InputField.text = mCurObjectInfo.GetName();
			mContainer[UIs.ObjectNameEditBtn].SetButtonOnClick(() =>
			{
				var onConfirm = new System.Action<string>((newValue) =>
				{
					mCurObjectInfo.GetLanguageData().SetText("Name", newValue);
					// The row is redrawn first so its name text matches the new language data.
					UpdateObjectItem(mCurObjectInfo.ID);
					UpdateCurObjectInfo();
				});
				UIManager.Instance.OpenUnique(
					PanelEnum.EditorString,
					new EditorStringArgs(mCurObjectInfo.GetName(), onConfirm, TMP_InputField.LineType.MultiLineSubmit)
				);
			});
			mContainer[UIs.ObjectDescInputField].InputField.text = mCurObjectInfo.GetDesc();
			mContainer[UIs.ObjectDescEditBtn].SetButtonOnClick(() =>
			{
				var onConfirm = new System.Action<string>((newValue) =>
				{
					mCurObjectInfo.GetLanguageData().SetText("Desc", newValue);
					UpdateObjectItem(mCurObjectInfo.ID);
					UpdateCurObjectInfo();
				});
				UIManager.Instance.OpenUnique(
					PanelEnum.EditorString,
					new EditorStringArgs(mCurObjectInfo.GetDesc(), onConfirm, TMP_InputField.LineType.MultiLineSubmit)
				);
			});

			// Listeners are cleared so repeated selections leave a single one. The new listener is
			// added after the value is set, so loading the value does not write back through it.
			mWorkTypeDropdown.onValueChanged.RemoveAllListeners();
			mWorkTypeDropdown.value = mCurObjectInfo.WorkType;
			mWorkTypeDropdown.onValueChanged.AddListener((value) =>
			{
				mCurObjectInfo.WorkType = value;
			});

			// IndexOf gives -1 when the object's WorkNameID is not in the list, and the handler
			// ignores negative values.
			var workNameIdx = Instance.mGameData.WorkNameIDs.IndexOf(mCurObjectInfo.WorkNameID);
			// Setting the dropdown to its current value raises no change event, so the handler is
			// invoked directly. This makes the handler run for every selection.
			if (WorkNameDropdown.value == workNameIdx)
			{
				WorkNameDropdown.onValueChanged.Invoke(workNameIdx);
			}
			else
			{
				WorkNameDropdown.value = workNameIdx;
			}
			mContainer[UIs.ObjectProgessInputField].InputField.text = mCurObjectInfo.Progress.ToString();
			mContainer[UIs.ObjectProgessInputField].SetInputFieldOnEndEdit((value) =>
			{
				// A non-numeric entry leaves Progress unchanged, and the redraw puts the stored
				// value back into the field.
				if (int.TryParse(value, out int result))
				{
					mCurObjectInfo.Progress = result;
				}
				else
				{
					UpdateCurObjectInfo();
				}
			});

			mProductItemList.Clear();
			// A null ProductList shows no product rows.
			if (mCurObjectInfo.ProductList != null)
			{
				for (int i = 0; i < mCurObjectInfo.ProductList.Count; i++)
				{
					// The loop variable is shared by every closure, so each row copies its own
					// index for the remove button.
					var idx = i;
					var item = mProductItemList.InstantiateItem();
					var itemUI = mContainer[item];
					var productInfo = mCurObjectInfo.ProductList[i];
					// An unknown item ID leaves itemInfo null, and the label text is then set to
					// null.
					SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(productInfo.ItemInfoID, out var itemInfo);
					itemUI[UIs.ItemText].Text.text = itemInfo?.ColorlessName;
					itemUI[UIs.ItemBtn].SetButtonOnClick(() =>
					{
						var onConfirm = new System.Action<List<string>>((selectedInfoIDs) =>
						{
							// Only the first selected ID replaces this product's item.
							productInfo.ItemInfoID = selectedInfoIDs[0];
							UpdateCurObjectInfo();
						});
						using var a = ListPool<ItemInfo>.Block(out var itemInfoList);
						SingletonMonoBehaviour<ItemModel>.Instance.GetItemInfoListByType(-1, itemInfoList);
						UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, itemInfoList, 1, onConfirm);
					});
					itemUI[UIs.ProbabilityInputField].InputField.text = productInfo.Probability.ToString();
					itemUI[UIs.ProbabilityInputField].SetInputFieldOnEndEdit((value) =>
					{
						// Probability and Amount follow the same rule as progress: only parsable
						// integers are stored, and anything else is reset by the redraw.
						if (int.TryParse(value, out int result))
						{
							productInfo.Probability = result;
						}
						else
						{
							UpdateCurObjectInfo();
						}
					});
					itemUI[UIs.AmountInputField].InputField.text = productInfo.Amount.ToString();
					itemUI[UIs.AmountInputField].SetInputFieldOnEndEdit((value) =>
					{
						if (int.TryParse(value, out int result))
						{
							productInfo.Amount = result;
						}
						else
						{
							UpdateCurObjectInfo();
						}
					});
					itemUI[UIs.RemoveBtn].SetButtonOnClick(() =>
					{
						// After RemoveAt, the redraw rebuilds all rows, so the remaining rows get
						// fresh indices.
						mCurObjectInfo.ProductList.RemoveAt(idx);
						UpdateCurObjectInfo();
					});
				}
			}
		}
	}

	private void OnWorkNameDropdownValueChanged(int value)
	{
		// Guards both against no selection and against the -1 produced when a WorkNameID is not
		// found.
		if (mCurObjectInfo != null && value >= 0)
		{
			mCurObjectInfo.WorkNameID = Instance.mGameData.WorkNameIDs[value];
		}
	}

	private void OnAddProductBtnClick()
	{
		if (mCurObjectInfo != null)
		{
			// Each selected ID becomes a new product with Probability 100 and the other fields
			// left at their defaults.
			var onConfirm = new System.Action<List<string>>((selctedItemInfoIDs) =>
			{
				foreach (var id in selctedItemInfoIDs)
				{
					var info = new ForestObjectProductInfo
					{
						ItemInfoID = id,
						Probability = 100,
					};
					mCurObjectInfo.ProductList.Add(info);
				}
				UpdateCurObjectInfo();
			});
			using var a = ListPool<ItemInfo>.Block(out var itemInfoList);
			SingletonMonoBehaviour<ItemModel>.Instance.GetItemInfoListByType(-1, itemInfoList);
			UIManager.Instance.OpenUnique(PanelEnum.SelectItemList, itemInfoList, int.MaxValue, onConfirm);
		}
	}

	private void OnAddToCurAreaBtnClick()
	{
		// Adds the object to the map of its own work type, with weight 0, only when both an area
		// and an object are selected and the ID is not already there.
		if (mCurObjectInfo != null && mCurAreaInfo != null && !mCurAreaInfo.ObjectMap[mCurObjectInfo.WorkType].ContainsKey(mCurObjectInfo.ID))
		{
			mCurAreaInfo.ObjectMap[mCurObjectInfo.WorkType].Add(mCurObjectInfo.ID, 0);
			// The weight list shows only SelectedWorkType's map, so a redraw is needed only when
			// the two work types match.
			if (mCurObjectInfo.WorkType == SelectedWorkType)
			{
				UpdateCurAreaInfo();
			}
		}
	}

	private void OnAddForestAreaBtnClick()
	{
		// The list is rebuilt so a row exists for the newly created area.
		Instance.CreateForestAreaInfo();
		UpdateForestAreaList();
	}

	private void OnAddForestObjectBtnClick()
	{
		Instance.CreateForestObjectInfo();
		UpdateForestObjectList();
	}

	private void OnSaveAreaBtnClick()
	{
		// Saves only the selected area; the save-all button asks the model to save everything.
		Instance.SaveForestAreaInfo(mCurAreaInfo.ID);
	}

	private void OnSaveObjectBtnClick()
	{
		Instance.SaveForestObjectInfo(mCurObjectInfo.ID);
	}

	private void OnSaveAllBtnClick()
	{
		Instance.SaveByEditor();
	}

	private void OnFixBtn()
	{
		// The panel does not refresh here; lists are rebuilt on the next Show.
		Instance.Fix();
	}

	private void OnCloseBtnClick()
	{
		UIManager.Instance.Close(this);
	}
}
