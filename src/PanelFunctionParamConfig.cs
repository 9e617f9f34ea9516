/*
 * Form for editing one FunctionParamConfig. Show takes the config to edit from args[0], or makes a
 * new one of Value type when that is null, and the callback from args[1]; ShowContent fills the
 * inputs. Each input writes into Config as its edit ends, and OnConfirm passes Config to the
 * callback and closes the panel.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class PanelFunctionParamConfig : PanelBase
{
    public ItemList EnumList;
    public TMP_InputField ArgTypeInput;
    public TMP_InputField NameInput;

    public TMP_InputField TrueTextInput;
    public TMP_InputField FalseTextInput;
    
    private FunctionParamConfig Config;
    private Action<FunctionParamConfig> Callback;
    public override void Init(params object[] args)
    {
        EnumList.Init(null);
        ArgTypeInput.onEndEdit.AddListener(OnArgTypeInputEndEdit);
        NameInput.onEndEdit.AddListener(OnNameInputEndEdit);
        TrueTextInput.onEndEdit.AddListener(OnTrueTextInputEndEdit);
        FalseTextInput.onEndEdit.AddListener(OnFalseTextInputEndEdit);
        mContainer["root/ContentRoot/Multi/Toggle"].Toggle.onValueChanged.AddListener(OnToggleValueChanged);
        mContainer["AddBtn"].SetButtonOnClick(OnAddBtn);
        mContainer["OKBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        // A null config starts a new one with ArgType Value.
        if (args[0] == null)
        {
            Config = new FunctionParamConfig
            {
                ArgType = FunctionArgType.Value.ToString()
            };
        }
        else
            Config = (args[0] as FunctionParamConfig).CloneObject(true);

        Callback = args[1] as Action<FunctionParamConfig>;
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

    private void OnArgTypeInputEndEdit(string value)
    {
        Config.ArgType = value;
        // The type name label is looked up from the arg config; an unknown type leaves it with no
        // name.
        var argConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionArgConfig(value);
        mContainer["root/ContentRoot/ArgType/TypeName"].TextMeshProUGUI.text = argConfig?.Name;
    }
    
    private void OnNameInputEndEdit(string value)
    {
        Config.Name = value;
    }
    
    private void OnTrueTextInputEndEdit(string value)
    {
        // True and false texts are stored as string values under these keys, which ShowContent
        // reads back.
        Config.SetStringValue("TrueText", value);
    }
    
    private void OnFalseTextInputEndEdit(string value)
    {
        Config.SetStringValue("FalseText", value);
    }

    /// <summary>
    /// Sets or clears only the Multi flag; other attribute bits are kept.
    /// </summary>
    private void OnToggleValueChanged(bool isOn)
    {
        if (isOn)
            Config.Attributes |= ParamConfigAttributes.Multi;
        else
            Config.Attributes &= ~ParamConfigAttributes.Multi;
    }
    
    private void OnAddBtn()
    {
    }

    void ShowContent()
    {
        // Inputs are filled from Config; values reach Config again only through the end-edit
        // handlers.
        ArgTypeInput.text = Config.ArgType;
        var argConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionArgConfig(Config.ArgType);
        mContainer["root/ContentRoot/ArgType/TypeName"].TextMeshProUGUI.text = argConfig?.Name;
        NameInput.text = Config.Name;
        Config.TryGetStringValue("TrueText", out var trueText);
        Config.TryGetStringValue("FalseText", out var falseText);
        TrueTextInput.text = trueText;
        FalseTextInput.text = falseText;
        //是否支持List
        mContainer["root/ContentRoot/Multi/Toggle"].Toggle.SetIsOnWithoutNotify(Config.Attributes.Contains(ParamConfigAttributes.Multi));
        UpdateEnumList();
    }
    void UpdateEnumList()
    {
    }

    public override void OnConfirm()
    {
        // Config is handed back as the object edited in the form: for an existing config passed
        // in, a deep copy of it, so a cancel leaves the caller's config unchanged.
        Callback(Config);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }
}
