/*
 * Lets the user browse trigger functions by catalog and by name search and, when opened with a
 * callback, pick one. Show resets the search and builds the catalog toggles. Choosing a catalog or
 * finishing a search rebuilds CurrentConfigList, which the virtual FunctionItemList reads through
 * InitItem when it draws rows. FuncType holds the selection and is cleared before each rebuild, so
 * the first match becomes selected and UpdateInfo shows it. The confirm button is active only when
 * a callback was passed, and OnConfirm hands FuncType to that callback before closing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Custom;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelTriggerFunctionList : PanelBase
{
    public ItemList CatalogItemList;
    public ItemList FunctionItemList;
    public InputField SearchInput;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI TypeText;
    public TextMeshProUGUI ReturnTypeText;
    public TextMeshProUGUI CommentText;
    public TextMeshProUGUI ArgTypeText;

    /// <summary>
    /// Key of the selected function config, or null when nothing is selected; OnConfirm does
    /// nothing while it is null.
    /// </summary>
    private string FuncType;
    private string KeyWord;
    private string CurCatalog;
    /// <summary>
    /// Pooled list taken in Show and returned in Hide; it holds the keys of the functions that pass
    /// the current filters, in the order the rows show them.
    /// </summary>
    private List<string> CurrentConfigList;
    private Action<string> Callback;

    public override void Init(params object[] args)
    {
        CatalogItemList.Init(null);
        FunctionItemList.Init(new Action<Transform, int>(InitItem));
        SearchInput.onEndEdit.AddListener(new UnityAction<string>(OnSearchInputEndEdit));
        mContainer["CloseBtn"].SetButtonOnClick(new UnityAction(OnCancel));
    }

    public override void Show(params object[] args)
    {
        if (args.Length > 0)
        {
            // The confirm button is shown only when a callback argument is given, and OnConfirm
            // checks that button before calling Callback.
            Callback = args[0] as Action<string>;
            mContainer["bg/InfoRoot/ConfirmBtm"].Active = true;
        }
        else
        {
            mContainer["bg/InfoRoot/ConfirmBtm"].Active = false;
        }
        KeyWord = string.Empty;
        SearchInput.text = string.Empty;
        CurrentConfigList = ListPool<string>.Get();
        UpdateTypeList();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        Callback = null;
        FunctionItemList.SetDynamicTotalCount(0, false);
        ListPool<string>.Recycle(CurrentConfigList);
    }

    public override void UnInit()
    {
    }

    private void OnSearchInputEndEdit(string text)
    {
        // An edit ended by cancelling sets GameTempValue.CanCancel to false before the usual
        // keyword check runs.
        if(SearchInput.wasCanceled)
        {
            GameTempValue.CanCancel = false;
        }
        // Only a changed keyword rebuilds the list, and clearing FuncType makes the first match
        // the new selection.
        if(KeyWord != text)
        {
            KeyWord = text;
            FuncType = null;
            UpdateFunctionList();
        }
    }

    private void UpdateTypeList()
    {
        CatalogItemList.Clear(true);
        Array enumList = Enum.GetValues(typeof(FunctionCatalog));
        // Index -1 adds a first entry for all catalogs ahead of the enum values; enum values
        // flagged HideInPanelTriggerFunctionList get no toggle.
        for (int i = -1; i < enumList.Length; i++)
        {
            if (i != -1 && ((FunctionCatalog)enumList.GetValue(i)).GetCustomFlag() == "HideInPanelTriggerFunctionList")
            {
                continue;
            }
            TransformContainer container = mContainer[CatalogItemList.InstantiateItem(-1, false)];
            string catalog = i == -1 ? "All" : ((FunctionCatalog)enumList.GetValue(i)).ToString();
            container["Toggle"].Toggle.SetIsOnWithoutNotify(false);
            // The handler ignores isOn, so any value change of this toggle sets its catalog and
            // rebuilds the function list with the first entry selected.
            container["Toggle"].SetToggleOnValueChanged((isOn) =>
            {
                CurCatalog = catalog;
                FuncType = null;
                UpdateFunctionList();
            });
            container["Name"].TextMeshProUGUI.text = (i == -1) ? Singleton<LocalizationManager>.Instance.GetText(ConstText.AllText) : ((FunctionCatalog)enumList.GetValue(i)).ToChinese();
            container.Active = true;
        }
        // Entry 0 is the all-catalogs toggle. Every toggle was set off without notifying, so
        // turning this one on fires its handler, which fills the function list for the first time.
        mContainer[CatalogItemList.GetItem(0)]["Toggle"].Toggle.isOn = true;
    }

    private void UpdateFunctionList()
    {
        CurrentConfigList.Clear();
        var allConfigs = SingletonMonoBehaviour<FunctionModel>.Instance.mGameData.FunctionConfigMap;
        foreach (var kv in allConfigs)
        {
            // && binds tighter than ||, so obsolete functions are always skipped and HideInMod
            // ones are skipped only outside the Windows editor.
            if(Application.platform != RuntimePlatform.WindowsEditor && kv.Value.HideInMod || kv.Value.Obsolete)
            {
                continue;
            }
            // The keyword test is a case-sensitive substring match on the name; an empty keyword
            // keeps every entry.
            if (!string.IsNullOrEmpty(KeyWord))
            {
                if (!kv.Value.Name.Contains(KeyWord))
                {
                    continue;
                }
            }
            if (CurCatalog == "All" || kv.Value.Catalog == CurCatalog)
            {
                CurrentConfigList.Add(kv.Key);
            }
        }
        // If no function passes, FuncType stays null and the info texts keep what they showed
        // before.
        if (FuncType == null && CurrentConfigList.Count > 0)
        {
            FuncType = CurrentConfigList[0];
            UpdateInfo();
        }
        FunctionItemList.SetDynamicTotalCount(CurrentConfigList.Count, false);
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
        // If Catalog does not parse, catalog keeps the enum's default value.
        Enum.TryParse(functionConfig.Catalog, out catalog);
        string name = Singleton<LocalizationManager>.Instance.Format("{0} - {1}", catalog.ToChinese(), functionConfig.Name);
        container["Name"].TextMeshProUGUI.text = name;
        // Keeps exactly one row on. Turning a row on selects it, turns every row in the list off
        // and then turns this one back on. Turning the selected row off sets it on again, so the
        // selection cannot be cleared.
        container.SetToggleOnValueChanged((isOn)=> 
        {
            if (isOn)
            {
                FuncType = funcType;
                UpdateInfo();
                SetAllToggleOff();
                container.Toggle.SetIsOnWithoutNotify(true);
            }
            else
            {
                if (FuncType == funcType)
                {
                    container.Toggle.SetIsOnWithoutNotify(true);
                }
            }
        });
        // Rows are reused for different indexes, so each time one is drawn its toggle is set from
        // the current selection without firing the handler.
        container.Toggle.SetIsOnWithoutNotify(FuncType == funcType);
    }

    private void SetAllToggleOff()
    {
        for (int i = 0; i < FunctionItemList.Count; i++)
        {
            Transform itemTransform = FunctionItemList.GetItemInList(i);
            mContainer[itemTransform].Toggle.SetIsOnWithoutNotify(false);
        }
    }

    private void UpdateInfo()
    {
        FunctionConfig functionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(FuncType);
        NameText.text = functionConfig.Name;
        string returnType;
        // Maps the return type to one of four category labels; any type other than the three named
        // ones gets the last label.
        if (functionConfig.ReturnType == "TriggerEvent")
        {
            returnType = "事件";
        }
        else if(functionConfig.ReturnType == "Null")
        {
            returnType = "动作";
        }
        else if(functionConfig.ReturnType == "SingleCondition")
        {
            returnType = "条件";
        }
        else
        {
            returnType = "功能";
        }
        FunctionCatalog catalog;
        Enum.TryParse(functionConfig.Catalog, out catalog);
        TypeText.text = Singleton<LocalizationManager>.Instance.Format("分类：{0} - {1}", returnType, catalog.ToChinese());
        FunctionArgTypeConfig functionArgConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionArgConfig(functionConfig.ReturnType);
        ReturnTypeText.text = Singleton<LocalizationManager>.Instance.Format("返回数据类型：{0}", functionArgConfig.Name);
        CommentText.text = functionConfig.Comment;
        StringBuilder stringBuilder = Util.GetStringBuilder();
        // The prefix format inserts Desc as an argument, so the placeholders inside Desc survive.
        // The loop then swaps the placeholder for each parameter index with that parameter's type
        // name, underlined in red. Multi parameters are skipped, so their placeholder stays as
        // written. Example: with parameter types A and B, the index 0 and index 1 placeholders
        // become A and B.
        if (functionConfig.Desc.Contains("{0}"))
        {
            stringBuilder.AppendFormat("参数类型分布：{0}", functionConfig.Desc);
            for (int i = 0; i < functionConfig.ParamList.Count; i++)
            {
                FunctionParamConfig paramConfig = functionConfig.ParamList[i];
                if (paramConfig.Attributes.Contains(ParamConfigAttributes.Multi))
                {
                    continue;
                }
                string placeholder = Singleton<LocalizationManager>.Instance.GetIndexPlaceholder(i);
                FunctionArgTypeConfig typeConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionArgConfig(paramConfig.ArgType);
                stringBuilder.Replace(placeholder, Singleton<LocalizationManager>.Instance.Format("<color=#ff0000><u>{0}</u></color>", typeConfig.Name));
            }
        }
        // The text is shown only when the builder holds something; when Desc has no {0}, nothing
        // is appended above.
        if(stringBuilder.Length > 0)
        {
            ArgTypeText.text = stringBuilder.ToString();
            ArgTypeText.gameObject.SetActive(true);
        }
        else
        {
            ArgTypeText.gameObject.SetActive(false);
        }
        // The builder goes back to Util's pool only after its text has been copied into
        // ArgTypeText.
        Util.RecycleStringBuiler(stringBuilder);
    }

    public override void OnConfirm()
    {
        if(mContainer["bg/InfoRoot/ConfirmBtm"].Active && FuncType != null)
        {
            Callback(FuncType);
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        }
    }
}
