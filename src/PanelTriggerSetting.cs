/*
 * Lets the user change which function a CustomFunction calls and edit its arguments, working on a
 * clone of it. Show clones the function, groups the functions that share its return type by
 * catalog in a dropdown with an entry for all of them, and lists them. Picking a catalog, typing a
 * search or clicking a row swaps the clone's FuncType and reinitializes its arguments. The
 * description holds one link per parameter, opened by a click or keys 1 to 5, which open the
 * argument editor. OK passes the clone to the callback, and Hide passes null unless OK already
 * used the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PanelTriggerSetting : PanelBase
{
    public ToolTip CommentTooltip;
    public ItemList mItemList;
    public InputField SearchInput;

    /// <summary>
    /// Working copy that the panel edits; it leaves the panel only through mCallback or the copy
    /// button.
    /// </summary>
    private CustomFunction mCloneComponent;
    private Action<CustomFunction> mCallback;
    private TextMeshProUGUI mDescText;
    private CustomDropdown CatalogDropdown;
    private FunctionConfig mFunctionConfig;
    /// <summary>
    /// False right after Show; Update uses it to skip the first frame in which the panel is open
    /// and uncovered before it reads number keys.
    /// </summary>
    private bool CheckKey;
    private List<string> CurrentConfigList;
    /// <summary>
    /// Maps a catalog id to its sorted function keys, plus key -1 for all of them; CatalogList
    /// turns a dropdown index into one of these keys.
    /// </summary>
    private SortedDictionary<int, List<string>> CatalogMap;
    private List<int> CatalogList;
    private string KeyWord;
    
    public override void Init(params object[] args)
    {
        mDescText = mContainer["Desc"].TextMeshProUGUI;
        mDescText.transform.GetComponent<HandleHyperLink>().onClick = OnDescClick;
        mItemList.Init(new Action<Transform, int>(InitItem));
        CatalogDropdown = mContainer["CatalogDropdown"].GetComponent<CustomDropdown>();
        SearchInput.onEndEdit.AddListener(new UnityAction<string>(OnSearchInputEndEdit));
        SearchInput.onValueChanged.AddListener(new UnityAction<string>(OnSearchInputValueChanged));
        mContainer["CopyBtn"].SetButtonOnClick(new UnityAction(OnCopyBtn));
        mContainer["OKBtn"].SetButtonOnClick(new UnityAction(OnConfirm));
        mContainer["CancelBtn"].SetButtonOnClick(new UnityAction(OnCancel));
    }

    public override void UnInit()
    {

    }

    public override void Show(params object[] args)
    {
        CatalogList = ListPool<int>.Get();
        CurrentConfigList = ListPool<string>.Get();
        KeyWord = string.Empty;
        SearchInput.SetTextWithoutNotify(string.Empty);
        CheckKey = false;
        // Expects args[0] to be the CustomFunction and args[1] the Action<CustomFunction>; the
        // panel edits a clone of the former.
        CustomFunction customFunction = (CustomFunction)args[0];
        mCallback = (Action<CustomFunction>)args[1];
        mCloneComponent = customFunction.CloneObject(true);
        mFunctionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(mCloneComponent.FuncType);
        // Only functions with the same return type as the edited one are offered, so a swap keeps
        // the slot's type.
        CatalogMap = SingletonMonoBehaviour<FunctionModel>.Instance.GetCatalogMap(mFunctionConfig.ReturnType, false);
        List<string> allActions = new List<string>();
        // The -1 entry goes first. Each catalog list is sorted in place and appended in key order
        // to build it: catalogs 2:[a,b] and 5:[c] give CatalogList [-1,2,5] and the list [a,b,c]
        // under -1.
        CatalogList.Add(-1);
        foreach (var kv in CatalogMap)
        {
            kv.Value.Sort(SingletonMonoBehaviour<FunctionModel>.Instance.SortConfigList);
            allActions.AddRange(kv.Value);
            CatalogList.Add(kv.Key);
        }
        // SortedDictionary places -1 before any non-negative catalog key, so the dropdown options
        // built from it line up with CatalogList index for index.
        CatalogMap.Add(-1, allActions);

        // Listeners are removed before the options change, so rebuilding the options and setting
        // value 0 do not trigger a selection.
        CatalogDropdown.onValueChanged.RemoveAllListeners();
        CatalogDropdown.ClearOptions();
        foreach (var kv in CatalogMap)
        {
            if (kv.Key != -1)
            {
                 CatalogDropdown.options.Add(new Dropdown.OptionData(((FunctionCatalog)kv.Key).ToChinese()));
            }
            else
            {
                CatalogDropdown.options.Add(new Dropdown.OptionData("全部"));
            }
        }
        CatalogDropdown.value = 0;
        //防止第0项option文字格式错误
        CatalogDropdown.RefreshShownValue();
        CatalogDropdown.onValueChanged.AddListener((int value)=>
        {
            OnCatalogSelect(value, true);
        });

        // Passing false keeps the clone's current function and only scrolls to it, instead of
        // replacing it with the first entry.
        OnCatalogSelect(0, false);
        UpdateDesc();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        ListPool<int>.Recycle(CatalogList);
        ListPool<string>.Recycle(CurrentConfigList);
        CatalogMap.Clear();
        // OnConfirm sets mCallback to null, so the null report happens only when the panel closes
        // without confirming.
        mCallback?.Invoke(null);
        mItemList.SetDynamicTotalCount(0, false);
    }

    private void OnSearchInputEndEdit(string text)
    {
        // Filtering happens on every keystroke in OnSearchInputValueChanged; here an edit ended by
        // cancelling only sets GameTempValue.CanCancel to false.
        if (SearchInput.wasCanceled)
        {
            GameTempValue.CanCancel = false;
        }
    }

    private void OnSearchInputValueChanged(string text)
    {
        KeyWord = text;
        // Re-filters with selectFirstItem true, so typing replaces the clone's function with the
        // first match and reinitializes its arguments.
        OnCatalogSelect(CatalogDropdown.value, true);
    }

    private void OnCatalogSelect(int value, bool selectFirstItem)
    {
        CurrentConfigList.Clear();
        List<string> configList = CatalogMap[CatalogList[value]];
        // The keyword test is a case-sensitive substring match on the function name.
        if (string.IsNullOrEmpty(KeyWord))
        {
            CurrentConfigList.AddRange(configList);
        }
        else
        {
            foreach (string type in configList)
            {
                FunctionConfig config = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(type);
                if (config.Name.Contains(KeyWord))
                {
                    CurrentConfigList.Add(type);
                }
            }
        }
        // With no matches the clone keeps its function and the list is emptied.
        if (CurrentConfigList.Count > 0)
        {
            int idx = 0;
            if (selectFirstItem)
            {
                mCloneComponent.FuncType = CurrentConfigList[0];
                mCloneComponent.InitArgs();
                mFunctionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(mCloneComponent.FuncType);
                UpdateDesc();
            }
            else
            {
                idx = CurrentConfigList.IndexOf(mCloneComponent.FuncType);
            }
            // The scroll runs at the end of the frame, after the row count below has been set.
            StartCoroutine(ScrollItemList(idx));
        }
        mItemList.SetDynamicTotalCount(CurrentConfigList.Count, true);
    }

    private IEnumerator ScrollItemList(int index)
    {
        yield return new WaitForEndOfFrame();
        mItemList.LookatByIdx(index);
    }

    private void InitItem(Transform itemTransform, int index)
    {
        if (!isOpen)
        {
            return;
        }
        string funcType = CurrentConfigList[index];
        FunctionConfig functionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(funcType);

        TransformContainer container = mContainer[itemTransform];
        FunctionCatalog catalog;
        Enum.TryParse(functionConfig.Catalog, out catalog);
        // Obsolete functions stay in the list but get a red marker in front of their name.
        if (!functionConfig.Obsolete)
        {
            string name = Singleton<LocalizationManager>.Instance.Format("{0} - {1}", catalog.ToChinese(), functionConfig.Name);
            container["Name"].TextMeshProUGUI.text = name;
        }
        else
        {
            string name = Singleton<LocalizationManager>.Instance.Format("{0} - <color=#ff0000>[已弃用]</color>{1}", catalog.ToChinese(), functionConfig.Name);
            container["Name"].TextMeshProUGUI.text = name;
        }
        // Keeps exactly one row on. Choosing a row switches the clone to that function and calls
        // InitArgs for it. Turning off the selected row sets it on again.
        container.SetToggleOnValueChanged((isOn) =>
        {
            if (isOn)
            {
                mCloneComponent.FuncType = funcType;
                mCloneComponent.InitArgs();
                mFunctionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(mCloneComponent.FuncType);
                UpdateDesc();
                SetAllToggleOff();
                container.Toggle.SetIsOnWithoutNotify(true);
            }
            else
            {
                if (mCloneComponent.FuncType == funcType)
                {
                    container.Toggle.SetIsOnWithoutNotify(true);
                }
            }
        });
        // Rows are reused for different indexes, so the toggle is set from the clone's function
        // without firing the handler.
        container.Toggle.SetIsOnWithoutNotify(mCloneComponent.FuncType == funcType);
    }

    private void SetAllToggleOff()
    {
        for (int i = 0; i < mItemList.Count; i++)
        {
            Transform itemTransform = mItemList.GetItemInList(i);
            mContainer[itemTransform].Toggle.SetIsOnWithoutNotify(false);
        }
    }

    public void UpdateDesc()
    {
        string desc = mCloneComponent.ToDesc(true, false);
        mDescText.text = desc;
        CommentTooltip.InitFixedPositionPanel(PanelEnum.ToolTip, mFunctionConfig.GetTooltip());
        // Copy is offered only for single-condition functions that have no Multi parameter;
        // otherwise the button is hidden.
        bool showCopy = false;
        if (mFunctionConfig.ReturnType == "SingleCondition")
        {
            bool hasMulti = false;
            foreach (var paramConfig in mFunctionConfig.ParamList)
            {
                if (paramConfig.Attributes.Contains(ParamConfigAttributes.Multi))
                {
                    hasMulti = true;
                    break;
                }
            }
            showCopy = !hasMulti;
        }
        mContainer["CopyBtn"].Active = showCopy;
    }

    public void OnDescClick(PointerEventData.InputButton inputButton, string linkID)
    {
        if(inputButton == PointerEventData.InputButton.Left)
        {
            // Link IDs are parameter indexes written as text, and int.Parse throws on any other
            // text. Indexes out of range, Multi parameters and arguments whose dependent argument
            // check fails open nothing.
            int idx = int.Parse(linkID);
            if(idx < mFunctionConfig.ParamList.Count)
            {
                FunctionParamConfig paramConfig = mFunctionConfig.ParamList[idx];
                if(paramConfig.Attributes.Contains(ParamConfigAttributes.Multi))
                {
                    return;
                }
                FunctionArg functionArg = mCloneComponent.GetArg(idx);
                FunctionArgTypeConfig typeConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionArgConfig(paramConfig.ArgType);
                if(typeConfig.HasDependentArg && !functionArg.CheckDependentArg(mCloneComponent))
                {
                    return;
                }
                //对应类型当参数可以选择系统当函数，当前参数换了个函数类型，参数List此时就应该初始化
                if (functionArg.ValueType == (int)FunctionValueType.Function && functionArg.FunctionValue != null)
                {
                    // A function stored in the argument that has no config is replaced by the
                    // first function returning the parameter's type. For TriggerVariableValue that
                    // type comes from the variable named by the clone's first argument.
                    FunctionConfig config = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(functionArg.FunctionValue.FuncType);
                    if (config == null)
                    {
                        if (paramConfig.ArgType != "TriggerVariableValue")
                        {
                            functionArg.FunctionValue.FuncType = SingletonMonoBehaviour<FunctionModel>.Instance.GetFuncListByReturnType(paramConfig.ArgType)[0];
                        }
                        else
                        {
                            TriggerVariableInfo triggerVariableInfo = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableInfo(mCloneComponent.ArgList[0].StringValue);
                            TriggerVariableTypeInfo variableTypeInfo = SingletonMonoBehaviour<TriggerModel>.Instance.mGameData.TriggerVariableTypeInfoMap[triggerVariableInfo.Type];
                            functionArg.FunctionValue.FuncType = SingletonMonoBehaviour<FunctionModel>.Instance.GetFuncListByReturnType(variableTypeInfo.FunctionArgType)[0];
                        }
                        functionArg.FunctionValue.InitArgs();
                    }
                }
                // Passed to the argument editor so the description can be redrawn after an
                // argument is edited.
                Action action = new Action(() => 
                {
                    UpdateDesc();
                });
                SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorFunctionArg, mCloneComponent, action, functionArg, paramConfig.ArgType);
            }
        }
    }

    public override void OnConfirm()
    {
        // Clearing mCallback stops Hide from also invoking it with null.
        mCallback.Invoke(mCloneComponent);
        mCallback = null;
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    private void OnCopyBtn()
    {
        // Stores a fresh clone of the working function as a function-valued argument and marks its
        // type as SingleCondition.
        SingletonMonoBehaviour<GlobalManager>.Instance.CopiedFunctionArgType = "SingleCondition";
        FunctionArg functionArg = new FunctionArg()
        {
            ValueType = (int)FunctionValueType.Function,
            FunctionValue = mCloneComponent.CloneObject(true)
        };
        SingletonMonoBehaviour<GlobalManager>.Instance.CopiedFunctionArg = functionArg;
    }

    private void Update()
    {
        if (!isOpen)
        {
            return;
        }
        // Number keys are ignored while another panel covers this one or while an input field has
        // focus.
        if (SingletonMonoBehaviour<UIManager>.Instance.IsCovered(this, out PanelBase coveredPanel))
        {
            return;
        }
        // The first qualifying frame after Show only arms the check.
        if (!CheckKey)
        {
            CheckKey = true;
            return;
        }
        if (SingletonMonoBehaviour<UIManager>.Instance.IsFocusOnInputField())
        {
            return;
        }
        // Alpha1 to Alpha5 (the loop stops before Alpha6) open parameters 0 to 4 as if their link
        // had been clicked; for example, Alpha3 passes "2". Only the first key found pressed in a
        // frame is handled.
        for (int i = (int)KeyCode.Alpha1; i < (int)KeyCode.Alpha6; i++)
        {
            if (Input.GetKeyDown((KeyCode)i))
            {
                OnDescClick(PointerEventData.InputButton.Left, (i - (int)KeyCode.Alpha1).ToString());
                break;
            }
        }
    }
}
