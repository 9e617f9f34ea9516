/*
 * Edits one function argument in place, letting the user pick where its value comes from: a
 * literal value, a trigger variable, or a function chosen from a catalog-grouped, searchable list.
 * Show takes the owning function, a completion callback, the argument and its type name, builds
 * the catalog lists, decides which of the three sections are visible, and selects the toggle that
 * matches the argument's current ValueType. Each toggle handler greys out the other two sections
 * and rewrites the argument's ValueType, so switching source changes the argument at once.
 * Clicking a parameter link in the function description opens the EditorFunctionArg panel again
 * for that nested argument. OK, confirm and cancel all run the callback and close; the pooled
 * lists taken in Show are recycled in Hide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ExcelDataReader.Log;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class PanelEditorFunctionArg : PanelBase
{
	public static class UIs
	{
		public const string InfoRoot = "InfoRoot";
		public const string ValueRoot = "ValueRoot";
		public const string ValueToggle = "ValueToggle";
		public const string EditValueBtn = "EditValueBtn";
		public const string FunctionRoot = "FunctionRoot";
		public const string VariableRoot = "VariableRoot";
		public const string FunctionToggle = "FunctionToggle";
		public const string VariableToggle = "VariableToggle";
		public const string ValueContentRoot = "ValueContentRoot";

		public const string OKBtn = "OKBtn";
	}
	
	public CustomDropdown CatalogDropdown;
	public TMPro.TextMeshProUGUI mDescText;
	public TMPro.TextMeshProUGUI VariableTargetText;
	public ToolTip CommentTooltip;
	public ItemList mItemList;
	public InputField SearchInput;
	public Dropdown VariableDropdown;
	public CanvasGroup ValueCanvas;
	public CanvasGroup VariableCanvas;
	public CanvasGroup FunctionCanvas;
	
	
	/// <summary>
	/// Config of the function currently set on mArg.FunctionValue; it is reassigned every time
	/// FuncType changes and is read by UpdateDesc for the tooltip and by OnDescClick for the
	/// parameter list.
	/// </summary>
	private FunctionConfig mFunctionConfig;
	private Action mCallback;
	/// <summary>
	/// The caller's argument object; every handler mutates it directly, so there is no separate
	/// copy to restore on cancel.
	/// </summary>
	private FunctionArg mArg;
	private string mArgType;
	private CustomFunction mFunction;
	private FunctionArgTypeConfig mArgConfig;
	/// <summary>
	/// Skips the first unblocked Update after Show, so a key pressed in the frame the panel opened
	/// (such as the digit that opened it from a parent panel) is not handled a second time here.
	/// </summary>
	private bool CheckKey = false;
	private List<string> CurrentConfigList;
	/// <summary>
	/// Catalog id (a FunctionCatalog cast to int) mapped to function type names; Show adds key -1
	/// holding every entry.
	/// </summary>
	private SortedDictionary<int, List<string>> CatalogMap;
	/// <summary>
	/// Maps a catalog dropdown index to a CatalogMap key, with index 0 always -1 when any catalog
	/// exists.
	/// </summary>
	private List<int> CatalogList;
	/// <summary>
	/// Search text; OnCatalogSelect keeps only functions whose Name contains it.
	/// </summary>
	private string KeyWord;

	public override void Init(params object[] args)
	{
		mDescText.transform.GetComponent<HandleHyperLink>().onClick = OnDescClick;
		
		// The item list calls InitItem for each row it shows, passing an index into
		// CurrentConfigList.
		mItemList.Init(InitItem);

		// 搜索
		SearchInput.onEndEdit.AddListener(OnSearchInputEndEdit);
		SearchInput.onValueChanged.AddListener(OnSearchInputValueChanged);
		
		VariableDropdown.ClearOptions();
		// Options are added in enum order starting at Common, and the handler below casts the
		// option index straight back to VariableFlag, so index and flag stay aligned only while
		// Common is 0.
		for (VariableFlag i = VariableFlag.Common; (int)i < 5; i++)
		{
			VariableDropdown.options.Add(new Dropdown.OptionData()
			{
				text = i.ToChinese()
			});
		}
		VariableDropdown.onValueChanged.AddListener((value) =>
		{
			mArg.Flag = (VariableFlag)value;
			UpdateVariableArg();
		});
		
		// 确认
		mContainer["OKBtn"].SetButtonOnClick(OnOKBtnClick);
		
		
		// 编辑值
		mContainer["EditValueBtn"].SetButtonOnClick(OnEditValueBtnClick);
		
		// 变量
		mContainer["EditVariableBtn"].SetButtonOnClick(OnEditVariableBtn);

		// 复制
		mContainer["CopyBtn"].SetButtonOnClick(OnCopyBtn);

		// 粘贴
		mContainer["PasteBtn"].SetButtonOnClick(OnPasteBtn);

		// 变量额外参数
		mContainer["root/InfoRoot/VariableRoot/VariableContentRoot/EditArgBtn"].SetButtonOnClick(OnEditVariableArgBtn);
		
		// 切换
		mContainer["ValueToggle"].SetToggleOnValueChanged(OnValueToggleValueChanged);
		mContainer["FunctionToggle"].SetToggleOnValueChanged(OnFunctionToggleValueChanged);
		mContainer["VariableToggle"].SetToggleOnValueChanged(OnVariableToggleChanged);

		// Changing catalog replaces the argument's function with the first entry of the new
		// catalog.
		CatalogDropdown.onValueChanged.AddListener((value)=>
		{
			OnCatalogSelect(value, true);
		});

	}

	public override void UnInit()
	{
	}

	public override void Show(params object[] args)
	{
		// Both lists come from pools and go back in Hide.
		CatalogList = ListPool<int>.Get();
		CurrentConfigList = ListPool<string>.Get();
		CheckKey = false;

		// Argument order is owning function, callback, argument, type name; the owning function is
		// null when opened from OnEditVariableArgBtn.
		mFunction = args[0] as CustomFunction;
		mCallback = args[1] as Action;
		mArg = args[2] as FunctionArg;
		mArgType = args[3] as string;
		// For TriggerVariableValue, the arg config comes from the type of the variable named by
		// the owning function's first argument, so that function must be set and the variable must
		// exist, since info is not null-checked.
		if (mArgType != "TriggerVariableValue")
		{
			CatalogMap = SingletonMonoBehaviour<FunctionModel>.Instance.GetCatalogMap(mArgType, true);
			mArgConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionArgConfig(mArgType);
		}
		else
		{
			CatalogMap = SingletonMonoBehaviour<FunctionModel>.Instance.GetCatalogMap(mFunction);
			// 获取变量信息 来决定method类型
			TriggerVariableInfo info =
				SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableInfo(mFunction.ArgList[0].StringValue);
			TriggerVariableTypeInfo typeInfo =
				SingletonMonoBehaviour<TriggerModel>.Instance.mGameData.TriggerVariableTypeInfoMap[info.Type];
			mArgConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionArgConfig(typeInfo.FunctionArgType);
		}

		// Worked example: catalogs 3 and 7 give CatalogList [-1, 3, 7] and a new key -1 holding
		// both sorted lists joined; the SortedDictionary iterates -1 first, so dropdown option 0
		// is the "all" entry and option order matches CatalogList.
		if (CatalogMap.Count > 0)
		{
			List<string> mAll = new List<string>();
			CatalogList.Add(-1);
			foreach (var i in CatalogMap)
			{
				// Each catalog list is sorted in place before being appended, so the combined list
				// runs catalog by catalog.
				i.Value.Sort(SingletonMonoBehaviour<FunctionModel>.Instance.SortConfigList);
				mAll.AddRange(i.Value);
				CatalogList.Add(i.Key);
			}

			CatalogMap.Add(-1, mAll);
			CurrentConfigList.AddRange(mAll);
			
			CatalogDropdown.ClearOptions();
			foreach (var i in CatalogMap)
			{
				if (i.Key != -1)
				{
					CatalogDropdown.options.Add(new Dropdown.OptionData(((FunctionCatalog)i.Key).ToChinese()));
					continue;
				}
				CatalogDropdown.options.Add(new Dropdown.OptionData("全部"));
			}
			CatalogDropdown.SetValueWithoutNotify(0);
			CatalogDropdown.RefreshShownValue();
		}

		// Value section needs an editable non-function type, the function section at least one
		// candidate function, and the variable section a variable type or a List argument.
		mContainer["ValueRoot"].Active = mArgConfig.ValueType != (int)FunctionValueType.Function && mArgConfig.CanEditValue;
		mContainer["FunctionRoot"].Active = CurrentConfigList.Count > 0;
		mContainer["VariableRoot"].Active = mArgConfig.VariableType > -1 || mArgType == "List";
		// The layout is rebuilt after changing Active so sizes are settled before the item list
		// resets its page size.
		LayoutRebuilder.ForceRebuildLayoutImmediate(mContainer["root/InfoRoot"].rectTransform);
		mItemList.ResetPageSize();

		// UpdateToggles reads FunctionRoot.Active, so it must run after the Active flags above are
		// set.
		UpdateToggles();
		UpdateArgInfo();
		// Variable picker callbacks broadcast this event to refresh the shown variable name.
		EventDispatcher.AddListener("UpdateArgInfo", UpdateArgInfo);
	}


	public override void Refresh(params object[] args)
	{
		
	}

	/// <summary>
	/// OnCatalogSelect and InitItem check isOpen before touching the lists recycled here.
	/// </summary>
	public override void Hide()
	{
		SearchInput.DeactivateInputField();
		mCallback = null;
		mArg = null;
		mArgConfig = null;
		ListPool<int>.Recycle(CatalogList);
		ListPool<string>.Recycle(CurrentConfigList);
		CatalogMap.Clear();
		EventDispatcher.RemoveListener("UpdateArgInfo", UpdateArgInfo);
		mItemList.SetDynamicTotalCount(0);
	}
	
	
	
	/// <summary>
	/// linkID is a parameter index taken from a hyperlink in the description; the digit hotkeys in
	/// Update pass 0 to 4 the same way.
	/// </summary>
	public void OnDescClick(PointerEventData.InputButton inputButton, string linkID)
	{
		if (inputButton == PointerEventData.InputButton.Left)
		{
			int i = int.Parse(linkID);
			if (i < mFunctionConfig.ParamList.Count)
			{
				FunctionArg param = mArg.FunctionValue.GetArg(i);
				FunctionParamConfig paramConfig = mFunctionConfig.ParamList[i];
				FunctionArgTypeConfig paramArgConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionArgConfig(paramConfig.ArgType);
				// When the parameter depends on another argument that fails its check, nothing
				// opens.
				if (paramArgConfig.HasDependentArg)
				{
					if (!param.CheckDependentArg(mArg.FunctionValue))
					{
						return;
					}
				}
				
				// 方法型参数 如果之前刷过新依赖参数 需要根据依赖参数再初始化一次
				if (param.ValueType == (int)FunctionValueType.Function && param.FunctionValue != null)
				{
					FunctionConfig config = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(param.FunctionValue.FuncType);
					if (config == null)
					{
						// 初始化一个
						if (paramConfig.ArgType != "TriggerVariableValue")
						{
							// Takes the first function whose return type matches, so the list must
							// not be empty.
							param.FunctionValue.FuncType = SingletonMonoBehaviour<FunctionModel>.Instance.GetFuncListByReturnType(paramConfig.ArgType)[0];
						}
						else
						{
							// The return type comes from the variable named by this function's
							// first argument, as in Show.
							TriggerVariableInfo info =
								SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableInfo(mArg.FunctionValue.ArgList[0].StringValue);
							TriggerVariableTypeInfo typeInfo =
								SingletonMonoBehaviour<TriggerModel>.Instance.mGameData.TriggerVariableTypeInfoMap[info.Type];
							param.FunctionValue.FuncType = SingletonMonoBehaviour<FunctionModel>.Instance.GetFuncListByReturnType(typeInfo.FunctionArgType)[0];
						}
						param.FunctionValue.InitArgs();
					}
				}
				
				// When the nested editor finishes, only this panel's description text is rebuilt.
				Action callback = () =>
				{
					UpdateDesc();
				};
				// Passing mArg.FunctionValue as the owner lets the nested panel resolve
				// TriggerVariableValue and edit values against it.
				SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorFunctionArg, mArg.FunctionValue, callback, param, paramConfig.ArgType);
			}
		}
	}

	public void OnEditVariableArgBtn()
	{
		if (mArg.ExtraArg == null)
		{
			return;
		}

		FunctionConfig functionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(mArg.ExtraArg.FunctionValue.FuncType);
		Action callback = () =>
		{
			UpdateArgInfo();
		};
		// The nested editor gets no owning function and uses the return type of the extra
		// argument's current function as its type; the callback refreshes the target text here.
		SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorFunctionArg, null, callback, mArg.ExtraArg, functionConfig.ReturnType);
	}
	
	/// <summary>
	/// Function-valued arguments are shown through UpdateDesc instead, so this only covers
	/// variables and plain values.
	/// </summary>
	private void UpdateArgInfo()
	{
		// 非函数 重新刷新参数
		if (mArg.ValueType != (int)FunctionValueType.Function)
		{
			if (mArg.ValueType == (int)FunctionValueType.Variable)
			{
				TriggerVariableInfo info =
					SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableInfo(mArg.StringValue);

				if (info != null)
				{
					mContainer["VariableText"].Text.text = Singleton<LocalizationManager>.Instance.Format("({0})", info.Name);
				}
				else
				{
					mContainer["VariableText"].Text.text = string.Empty;
				}

				// Null when the flag is Common, because ExtraArg is cleared then.
				VariableTargetText.text = mArg.ExtraArg?.FunctionValue?.ToDesc(false, false);
				VariableDropdown.SetValueWithoutNotify((int)mArg.Flag);
			}
			else
			{
				mContainer["ValueText"].Text.text = mArg.ToDesc(mFunction);
			}
		}
	}

	/// <summary>
	/// SetIsOnWithoutNotify followed by a manual Invoke runs the handler even when the toggle was
	/// already on. Example: a Value argument whose config cannot edit values goes to Function if
	/// that section is shown, otherwise to Variable.
	/// </summary>
	private void UpdateToggles()
	{
		if (mArg.ValueType == (int)FunctionValueType.Variable)
		{
			mContainer["VariableToggle"].Toggle.SetIsOnWithoutNotify(true);
			mContainer["VariableToggle"].Toggle.onValueChanged.Invoke(true);
		}
		else
		{
			// 值类型参数
			if (mArg.ValueType == (int)FunctionValueType.Function || !mArgConfig.CanEditValue)
			{
				if (mContainer["FunctionRoot"].Active)
				{
					mContainer["FunctionToggle"].Toggle.SetIsOnWithoutNotify(true);
					mContainer["FunctionToggle"].Toggle.onValueChanged.Invoke(true);
				}
				else if(mArgConfig.CanEditValue)  // 没有function参数
				{
					mContainer["ValueToggle"].Toggle.SetIsOnWithoutNotify(true);
					mContainer["ValueToggle"].Toggle.onValueChanged.Invoke(true);
				}
				else	// 没有value参数 
				{
					mContainer["VariableToggle"].Toggle.SetIsOnWithoutNotify(true);
					mContainer["VariableToggle"].Toggle.onValueChanged.Invoke(true);
				}
			}
			else
			{
				mContainer["ValueToggle"].Toggle.SetIsOnWithoutNotify(true);
				mContainer["ValueToggle"].Toggle.onValueChanged.Invoke(true);
			}
		}
	}
	
	private void OnValueToggleValueChanged(bool isOn)
	{
		if (isOn)
		{
			ResetVariableContent();
			ResetFunctionContent();
			ValueCanvas.alpha = 1f;
			ValueCanvas.blocksRaycasts = true;
			// Only ValueType and ExtraArg are reset; FunctionValue is left on the argument, so
			// switching back to Function restores the earlier choice.
			mArg.ValueType = mArgConfig.ValueType;
			// Guarantees a non-null string for the value editor and description.
			mArg.StringValue ??= string.Empty;
			mArg.ExtraArg = null;
			UpdateArgInfo();
		}
	}
	

	private void OnVariableToggleChanged(bool isOn)
	{
		if (isOn)
		{
			ResetValueContent();
			ResetFunctionContent();
			VariableCanvas.alpha = 1f;
			VariableCanvas.blocksRaycasts = true;
			mArg.ValueType = (int)FunctionValueType.Variable;
			mArg.StringValue ??= string.Empty;
			// An existing ExtraArg is kept; only a missing one is built.
			if (mArg.Flag != VariableFlag.Common)
			{
				if (mArg.ExtraArg == null)
				{
					// Character maps to Character, Item to ItemData, and any other non-Common flag
					// to Modifier.
					string returnType = mArg.Flag == VariableFlag.Character ? "Character" : 
						mArg.Flag == VariableFlag.Item ? "ItemData" : "Modifier";

					mArg.ExtraArg = new FunctionArg()
					{
						ValueType = (int)FunctionValueType.Function,
						FunctionValue = new CustomFunction()
					};
					mArg.ExtraArg.FunctionValue.FuncType = SingletonMonoBehaviour<FunctionModel>.Instance.GetFuncListByReturnType(returnType)[0];
					mArg.ExtraArg.FunctionValue.InitArgs();
				}
			}
			UpdateArgInfo();
		}
	}

	/// <summary>
	/// Runs when the flag dropdown changes; unlike the toggle handler it always resets the target
	/// function, since the previous one may return the type for the old flag.
	/// </summary>
	private void UpdateVariableArg()
	{
		if (mArg.Flag != VariableFlag.Common)
		{
			string returnType = mArg.Flag == VariableFlag.Character ? "Character" :
				mArg.Flag == VariableFlag.Item ? "ItemData" : "Modifier";
			if (mArg.ExtraArg == null)
			{
				mArg.ExtraArg = new FunctionArg()
				{
					ValueType = (int)FunctionValueType.Function,
					FunctionValue = new CustomFunction()
				};	
			}
			mArg.ExtraArg.FunctionValue.FuncType = SingletonMonoBehaviour<FunctionModel>.Instance.GetFuncListByReturnType(returnType)[0];
			mArg.ExtraArg.FunctionValue.InitArgs();
		}
		else
		{
			mArg.ExtraArg = null;
		}
		UpdateArgInfo();
	}
	
	private void OnEditValueBtnClick()
	{
		// With an owning function the value editor gets it; otherwise it gets only the type name.
		if(mFunction != null)
		{
			mArg.EditValue(mFunction);	
		}
		else
		{
			mArg.EditValue(mArgType);
		}
	}
	
	/// <summary>
	/// The three branches differ only in which variable types the picker accepts: List allows every
	/// list arg type's variable type, other types their own, and TriggerVariableValue the type of
	/// the variable named by the owner's first argument.
	/// </summary>
	private void OnEditVariableBtn()
	{
		if (mArgType != "TriggerVariableValue")
		{
			if (mArgType == "List")
			{
				Action<string> callback = (value) =>
				{
					mArg.StringValue = value;
					EventDispatcher.Broadcast("UpdateArgInfo");
				};
				// The mod id falls back to 0 when no mod is being edited.
				PanelSelectTriggerVariable.SetArgs((ulong)(Custom.Distribution.ModManager.CurInEditMod != null ? (long)Custom.Distribution.ModManager.CurInEditMod.Id : 0L), mArg.StringValue, callback, null);
				// 该list需要的小类型 全部保留
				foreach (var v in SingletonMonoBehaviour<FunctionModel>.Instance.mArgGameData.FunctionArgTypeConfigMap)
				{
					if(!v.Value.IsList)
						continue;
					if (v.Value.VariableType > -1)
					{
						PanelSelectTriggerVariable.AddFilterType(v.Value.VariableType);
					}	
				}
				
				SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectTriggerVariable);
			}
			else
			{
				Action<string> callback = (value) =>
				{
					mArg.StringValue = value;
					EventDispatcher.Broadcast("UpdateArgInfo");
				};
				PanelSelectTriggerVariable.SetArgs((ulong)(Custom.Distribution.ModManager.CurInEditMod != null ? (long)Custom.Distribution.ModManager.CurInEditMod.Id : 0L), mArg.StringValue, callback, null);
				PanelSelectTriggerVariable.AddFilterType(mArgConfig.VariableType);
				SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectTriggerVariable);
			}
			
		}
		else
		{
			TriggerVariableInfo info =
				SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableInfo(mFunction.ArgList[0].StringValue);
			if (info == null)
			{
				return;
			}
			Action<string> callback = (value) =>
			{
				mArg.StringValue = value;
				EventDispatcher.Broadcast("UpdateArgInfo");
			};
			PanelSelectTriggerVariable.SetArgs((ulong)(Custom.Distribution.ModManager.CurInEditMod != null ? (long)Custom.Distribution.ModManager.CurInEditMod.Id : 0L), mArg.StringValue, callback, null);
			PanelSelectTriggerVariable.AddFilterType(info.Type);
			SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectTriggerVariable);
		}
	}

	#region Function

	private void OnCatalogSelect(int value, bool selectFirstItem)
	{
		// Also returns when no catalogs exist, because CatalogList is then empty and any index is
		// out of range.
		if(!isOpen || CatalogList.Count <= value)
		{
			return;
		}
		CurrentConfigList.Clear();
		List<string> list = CatalogMap[CatalogList[value]];
		if (string.IsNullOrEmpty(KeyWord))
		{
			CurrentConfigList.AddRange(list);
		}
		else
		{
			foreach (var i in list)
			{
				FunctionConfig config = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(i);
				// string.Contains here is an ordinal, case-sensitive substring match.
				if (config.Name.Contains(KeyWord))
				{
					CurrentConfigList.Add(i);
				}
			}
		}
		if (CurrentConfigList.Count > 0)
		{
			int index = 0;
			// With selectFirstItem the argument's function becomes the first match, so typing in
			// the search box or changing catalog changes the argument immediately; without it the
			// current choice is kept and only scrolled to.
			if (selectFirstItem)
			{
				mArg.FunctionValue.FuncType = CurrentConfigList[0];
				mArg.FunctionValue.InitArgs();
				mFunctionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(mArg.FunctionValue.FuncType);
				UpdateDesc();
			}
			else
			{
				index = CurrentConfigList.IndexOf(mArg.FunctionValue.FuncType);
			}
			
			StartCoroutine(ScrollItemList(index));
		}
		// When nothing matches, the list is emptied and the argument keeps its function.
		mItemList.SetDynamicTotalCount(CurrentConfigList.Count);

	}

	private IEnumerator ScrollItemList(int index)
	{
		// StartCoroutine returns at this yield, so SetDynamicTotalCount has rebuilt the rows
		// before the scroll runs.
		yield return new WaitForEndOfFrame();
		mItemList.LookatByIdx(index);
	}
	
	private void InitItem(Transform itemTransform, int index)
	{
		if(!isOpen)
			return;
		string funcType = CurrentConfigList[index];
		FunctionConfig config = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(funcType);
		var container = mContainer[itemTransform];

		// A catalog name that fails to parse leaves the default enum value.
		Enum.TryParse<FunctionCatalog>(config.Catalog, out FunctionCatalog catalog);
		if (!config.Obsolete)
		{
			string text = Singleton<LocalizationManager>.Instance.Format("{0} - {1}", catalog.ToChinese(), config.Name);
			container["Name"].TextMeshProUGUI.text = text;
		}
		else
		{
			string text = Singleton<LocalizationManager>.Instance.Format("{0} - <color=#ff0000>[已弃用]</color>{1}", catalog.ToChinese(), config.Name);
			container["Name"].TextMeshProUGUI.text = text;
		}
		container.SetToggleOnValueChanged((isOn) => {
				if(isOn)
				{
					mArg.FunctionValue.FuncType = funcType;
					mArg.FunctionValue.InitArgs();
					mFunctionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(mArg.FunctionValue.FuncType);
					UpdateDesc();

					// because there is a bug in Unity, when a user clicks on one toggle, another toggle that belongs to the same toggle group will be turned on first and then turned off,
					// in this case it doesn't cause onValueChange executed with isOn being false, 
					// so we have to iterate all activated toggles in its group and manually set their isOn as false.
					SetAllToggleOff();

					container.Toggle.SetIsOnWithoutNotify(true);
				}
				else
				{
					// This function may be called when another toggle is turned on except for the frame that the users reclick on the activated toggle and turn it on.
					// in this case if a user is not clicking on the activated toggle and isOn is false, we need to turn on the toggle manually, or the toggle group will be unreactable.
					if (mArg.FunctionValue.FuncType == funcType)
					{
						container.Toggle.SetIsOnWithoutNotify(true);
					}
				}
			}
		);

		// Sets the initial state without notifying, so binding a row never changes the argument.
		container.Toggle.SetIsOnWithoutNotify(mArg.FunctionValue.FuncType == funcType);
	}

	private void SetAllToggleOff()
	{
		// Covers only the rows the list currently holds; the clicked row is switched back on
		// afterwards.
		for (int i = 0; i < mItemList.Count; i++)
		{
			Transform itemTransform = mItemList.GetItemInList(i);
			// 关闭
			mContainer[itemTransform].Toggle.SetIsOnWithoutNotify(false);
		}
	}
	
	
	private void OnFunctionToggleValueChanged(bool isOn)
	{
		if (isOn)
		{
			ResetValueContent();
			ResetVariableContent();
			FunctionCanvas.alpha = 1f;
			FunctionCanvas.blocksRaycasts = true;
			KeyWord = string.Empty;
			SearchInput.SetTextWithoutNotify(string.Empty);
			mArg.ValueType = (int)FunctionValueType.Function;
			// CatalogMap[-1] exists only when Show found catalogs, which is also the condition for
			// this section to be shown.
			if (mArg.FunctionValue == null)
			{
				mArg.FunctionValue = new CustomFunction()
				{
					FuncType = CatalogMap[-1][0]
				};
				mArg.FunctionValue.InitArgs();
			}

			mArg.ExtraArg = null;
			mFunctionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(mArg.FunctionValue.FuncType);
			// Shows the "all" catalog while keeping the current function and scrolling to it.
			OnCatalogSelect(0, false);
			UpdateDesc();
		}
	}

	private void OnSearchInputEndEdit(string text)
	{
		if (SearchInput.wasCanceled)
		{
			GameTempValue.CanCancel = false;
		}
	}

	private void OnSearchInputValueChanged(string text)
	{
		KeyWord = text;
		// Every keystroke re-filters the current catalog and selects its first match.
		OnCatalogSelect(CatalogDropdown.value, true);
	}
	
	
	public void UpdateDesc()
	{
		string s = mArg.FunctionValue.ToDesc(true, false);
		mDescText.text = s;
		// Reads mFunctionConfig, so callers set it after changing FuncType and before calling
		// this.
		CommentTooltip.InitFixedPositionPanel(PanelEnum.ToolTip, mFunctionConfig.GetTooltip());
	}
	
	public void OnTypeSelect(int value)
	{
		// value indexes CurrentConfigList, and the same three steps as the row toggle follow.
		mArg.FunctionValue.FuncType = CurrentConfigList[value];
		mArg.FunctionValue.InitArgs();
		mFunctionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(mArg.FunctionValue.FuncType);
		UpdateDesc();

	}
	

	#endregion

	private void OnOKBtnClick()
	{
		// The callback runs before Close; cancel takes the same path, so edits already made to the
		// argument are kept.
		mCallback?.Invoke();
		SingletonMonoBehaviour<UIManager>.Instance.Close(this);
	}

	public override void OnConfirm()
	{
		OnOKBtnClick();
	}

	public override void OnCancel()
	{
		OnOKBtnClick();
	}

	private void Update()
	{
		if (!isOpen)
		{
			return;
		}

		if (SingletonMonoBehaviour<UIManager>.Instance.IsCovered(this, out _))
		{
			return;
		}

		if (!CheckKey)
		{
			CheckKey = true;
			return;
		}
		
		if (!SingletonMonoBehaviour<UIManager>.Instance.IsFocusOnInputField())
		{
			// Keys 1 to 5 only (Alpha6 is excluded); pressing 3 gives 3 - 1 = 2 and opens
			// parameter 2.
			for (int i = (int)KeyCode.Alpha1; i < (int)KeyCode.Alpha6; i++)
			{
				if (Input.GetKeyDown((KeyCode)i) && mContainer["FunctionRoot"].Active && mContainer["FunctionToggle"].Toggle.isOn)
				{
					OnDescClick(PointerEventData.InputButton.Left, (i - (int)KeyCode.Alpha1).ToString());
					break;
				}
			}
			// E edits the variable or the value depending on which section is shown and toggled
			// on.
			if (Input.GetKeyDown(KeyCode.E))
			{
				if(mContainer["VariableRoot"].Active && mContainer["VariableToggle"].Toggle.isOn)
				{
					OnEditVariableBtn();
				}
				else if (mContainer["ValueRoot"].Active && mContainer["ValueToggle"].Toggle.isOn)
				{
					OnEditValueBtnClick();
				}
			}
		}
	}

	private void ResetValueContent()
	{
		mContainer["ValueText"].Text.text = string.Empty;
		// Half alpha plus disabled raycasts leaves only the selected section interactive.
		ValueCanvas.alpha = 0.5f;
		ValueCanvas.blocksRaycasts = false;
	}

	private void ResetVariableContent()
	{
		// Resetting the flag dropdown only changes the display; mArg.Flag is left as it was.
		VariableDropdown.SetValueWithoutNotify(0);
		mContainer["VariableText"].Text.text = string.Empty;
		VariableTargetText.text = string.Empty;
		VariableCanvas.alpha = 0.5f;
		VariableCanvas.blocksRaycasts = false;
	}
	
	private void ResetFunctionContent()
	{
		CatalogDropdown.SetValueWithoutNotify(0);
		SearchInput.SetTextWithoutNotify(string.Empty);
		mDescText.text = string.Empty;
		mItemList.SetDynamicTotalCount(0);
		
		FunctionCanvas.alpha = 0.5f;
		FunctionCanvas.blocksRaycasts = false;
	}

	private void OnCopyBtn()
	{
		SingletonMonoBehaviour<GlobalManager>.Instance.CopiedFunctionArgType = mArgType;
		SingletonMonoBehaviour<GlobalManager>.Instance.CopiedFunctionArg = mArg.CloneObject();
		// An argument copied from an Any slot with a function set is labelled with that function's
		// return type, so it pastes only into slots of that type.
		if (mArgType == "Any" && mArg.FunctionValue != null)
		{
			FunctionConfig config = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(mArg.FunctionValue.FuncType);
			SingletonMonoBehaviour<GlobalManager>.Instance.CopiedFunctionArgType = config.ReturnType;
		}
	}
	
	private void OnPasteBtn()
	{
		// The stored type must equal this slot's type exactly.
		if (SingletonMonoBehaviour<GlobalManager>.Instance.CopiedFunctionArgType != mArgType || SingletonMonoBehaviour<GlobalManager>.Instance.CopiedFunctionArg == null)
		{
			return;
		}

		SingletonMonoBehaviour<GlobalManager>.Instance.CopiedFunctionArg.CopyTo(mArg);
		// Toggles are reselected because the pasted argument may use a different value source.
		UpdateToggles();
		UpdateArgInfo();
	}
}
