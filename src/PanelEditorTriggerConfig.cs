/*
 * Edits one function's name, display name, description, comment, return type, catalog and
 * parameter list in a panel, then hands the result to a caller-supplied callback. Show takes the
 * function name, an existing FunctionConfig or null, and the callback. Config then holds either a
 * fresh default or what CloneObject(true) returns, and each input's end-edit handler writes
 * straight into Config. Parameters are added and edited through the FunctionParamConfig panel,
 * whose callbacks update Config.ParamList and rebuild the rows. Init must run before Show, because
 * ShowContent relies on the listeners and dropdown options that Init sets up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class PanelEditorTriggerConfig : PanelBase
{
    public ItemList ArgItemList;
    public TMP_InputField FunctionInput;
    public TMP_InputField NameInput;
    public TMP_InputField DescInput;
    public TMP_InputField CommentInput;
    public TMP_InputField ReturnTypeInput;
    public UnityEngine.UI.Dropdown CatalogDropdown;

    /// <summary>
    /// Kept apart from Config and passed separately to the callback, so renaming the function
    /// leaves Config untouched.
    /// </summary>
    private string FunctionName;

    private FunctionConfig Config;
    /// <summary>
    /// Receives the function name and Config when OnConfirm runs.
    /// </summary>
    private Action<string, FunctionConfig> Callback;

    public override void Init(params object[] args)
    {
        ArgItemList.Init();
        FunctionInput.onEndEdit.AddListener(OnFunctionInputEndEdit);
        NameInput.onEndEdit.AddListener(OnNameInputEndEdit);
        DescInput.onEndEdit.AddListener(OnDescInputEndEdit);
        CommentInput.onEndEdit.AddListener(OnCommentInputEndEdit);
        ReturnTypeInput.onEndEdit.AddListener(OnReturnTypeInputEndEdit);
        CatalogDropdown.onValueChanged.AddListener(OnDropdownValueChanged);
        // Options are added in FunctionCatalog's declaration order, so option index i stands for
        // the enum member at position i. ShowContent and OnDropdownValueChanged cast between that
        // index and the enum value.
        InitCatalogDropdown();

        mContainer["AddBtn"].SetButtonOnClick(OnAddBtn);
        mContainer["OKBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        // Argument layout: [0] is the function name, [1] is the FunctionConfig to edit or null for
        // a new one, and [2] is the callback.
        FunctionName = (string)args[0];
        if (args[1] == null)
        {
            // A new function starts with a placeholder name, the Common catalog, no parameters and
            // return type "Null".
            Config = new FunctionConfig()
            {
                Name = "未命名",
                Desc = string.Empty,
                Catalog = FunctionCatalog.Common.ToString(),
                ParamList = new List<FunctionParamConfig>(),
                ReturnType = "Null"
            };
        }
        else
        {
            Config = (args[1] as FunctionConfig).CloneObject(true);
        }

        Callback = args[2] as Action<string, FunctionConfig>;

        ShowContent();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {

    }

    public override void UnInit()
    {
    }

    private void ShowContent()
    {
        FunctionInput.text = FunctionName;
        NameInput.text = Config.Name;
        DescInput.text = Config.Desc;
        CommentInput.text = Config.Comment;
        ReturnTypeInput.text = Config.ReturnType;

        FunctionArgTypeConfig returnTypeConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionArgConfig(Config.ReturnType);
        // When the return type string names no known type, GetFunctionArgConfig gives null and the
        // label's text is set to null.
        mContainer["root/ContentRoot/ReturnType/TypeName"].TextMeshProUGUI.text = (returnTypeConfig != null) ? returnTypeConfig.Name : null;

        FunctionCatalog catalog;
        // If Catalog does not parse, TryParse leaves catalog at its default value 0, so the
        // dropdown shows the first option.
        Enum.TryParse(Config.Catalog, out catalog);
        // SetValueWithoutNotify keeps OnDropdownValueChanged from firing, so displaying the value
        // does not write it back into Config.
        CatalogDropdown.SetValueWithoutNotify((int)catalog);

        UpdateArgList();
    }

    private void InitCatalogDropdown()
    {
        CatalogDropdown.ClearOptions();
        var list = Enum.GetValues(typeof(FunctionCatalog));
        foreach (FunctionCatalog attribute in list)
        {
            CatalogDropdown.options.Add(new UnityEngine.UI.Dropdown.OptionData(Extension.ToChinese(attribute)));
        }
    }

    private void OnFunctionInputEndEdit(string value)
    {
        // Empty text is rejected by putting the last accepted name back into the field;
        // FunctionName changes only on non-empty text.
        if (string.IsNullOrEmpty(value))
        {
            FunctionInput.text = FunctionName;
        }
        else
        {
            FunctionName = value;
        }
    }

    private void OnNameInputEndEdit(string value)
    {
        Config.Name = value;
    }

    private void OnDescInputEndEdit(string value)
    {
        Config.Desc = value;
    }

    private void OnCommentInputEndEdit(string value)
    {
        Config.Comment = value;
    }

    private void OnReturnTypeInputEndEdit(string value)
    {
        // The raw text is stored even if it names no known type; only the label depends on the
        // lookup.
        Config.ReturnType = value;

        FunctionArgTypeConfig returnTypeConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionArgConfig(value);
        mContainer["root/ContentRoot/ReturnType/TypeName"].TextMeshProUGUI.text = (returnTypeConfig != null) ? returnTypeConfig.Name : null;
    }

    private void OnDropdownValueChanged(int value)
    {
        // The index maps back to the enum by integer value, so option 2 becomes
        // (FunctionCatalog)2. This matches the option order only while the enum's values run 0, 1,
        // 2 in declaration order.
        FunctionCatalog cataloge = (FunctionCatalog)value;
        Config.Catalog = cataloge.ToString();
    }

    private void OnAddBtn()
    {
        // Passing null opens the parameter panel for a new entry; the callback appends the result
        // and rebuilds the rows.
        Action<FunctionParamConfig> callback = (newConfig) =>
        {
            Config.ParamList.Add(newConfig);
            UpdateArgList();
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.FunctionParamConfig, null, callback);
    }

    /// <summary>
    /// 根据触发器参数更新显示
    /// </summary>
    private void UpdateArgList()
    {
        // Rows are rebuilt from scratch each time, so every row's button closures capture the
        // param instance that row shows.
        ArgItemList.Clear();

        foreach (var param in Config.ParamList)
        {
            var transID = ArgItemList.InstantiateItem();
            var item = mContainer[transID];
            // A row reads as type and name through the "{0} - {1}" pattern, or as the type alone
            // when the param has no name.
            if (!string.IsNullOrEmpty(param.Name))
            {
                item["Text"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0} - {1}", param.ArgType, param.Name);
            }
            else
            {
                item["Text"].TextMeshProUGUI.text = param.ArgType;
            }

            item["RemoveBtn"].SetButtonOnClick(() =>
            {
                // List.Remove drops the first entry equal to this param, and the rows are then
                // redrawn.
                Config.ParamList.Remove(param);
                UpdateArgList();
            });

            item["EditBtn"].SetButtonOnClick(() =>
            {
                // The sub-panel edits a copy of the param, so on OK the copy takes the param's
                // place in the list and the rows are rebuilt to hold it.
                Action<FunctionParamConfig> callback = (newConfig) =>
                {
                    if (!string.IsNullOrEmpty(newConfig.Name))
                    {
                        item["Text"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0} - {1}", newConfig.ArgType, newConfig.Name);
                    }
                    else
                    {
                        item["Text"].TextMeshProUGUI.text = newConfig.ArgType;
                    }
                    // IndexOf finds the original param, so the edited one takes its slot and the
                    // parameter order is kept.
                    Config.ParamList[Config.ParamList.IndexOf(param)] = newConfig;
                    UpdateArgList();
                };

                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.FunctionParamConfig, param, callback);
            });
        }
    }

    public override void OnConfirm()
    {
        // Config goes to the callback as it stands; nothing is checked here before the panel
        // closes.
        Callback(FunctionName, Config);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}
