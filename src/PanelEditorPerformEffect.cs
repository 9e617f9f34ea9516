/*
 * Edits a PerformEffectInfo: its type, a literal or formula value, the choke requirement, the
 * trigger type, the required battle results, a probability or trigger condition, and an action
 * trigger. Show works on the object returned by CloneObject, and only OnConfirm passes it on
 * through the callback. Changing the type rebuilds the allowed trigger types and sets up the value
 * field from the type's PerformEffectConfig. The chosen trigger type in turn enables or clears the
 * required results. Most handlers return early while CurrentEffect is null, which Hide sets.
 */
using System;
using Custom.Distribution;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class PanelEditorPerformEffect : PanelBase
{
    public SearchableDropdown TypeDropdown;
    public TMP_InputField ChokeInput;
    public TMP_InputField ValueInput;
    public TMP_InputField ProbabilityInput;
    public TMP_Dropdown ConditionDropdown;
    public TMP_Dropdown ValueDropdown;
    public TextMeshProUGUI ConditionText;
    public TextMeshProUGUI ValueText;

    public TabGroup ValueEditTabGroup;
    public TabGroup ConditionTabGroup;

    public ItemList RequireResultList;
    public ItemList TriggerTypeList;

    public InfoButtonUI ActionTriggerButton;
    /// <summary>
    /// The effect under edit. It is non-null only between Show and Hide.
    /// </summary>
    PerformEffectInfo CurrentEffect;

    private System.Action<PerformEffectInfo> mCallback;

    public override void Init(params object[] args)
    {
        TypeDropdown.Init();

        foreach (PerformEffect effect in MartialSkillModel.Instance.mGameData.SortedPerformEffectTypes)
        {
            PerformEffectConfig config = MartialSkillModel.Instance.GetPerformEffectConfig(effect);
            // Options follow the SortedPerformEffectTypes order, and each stores the effect's enum
            // value alongside its name.
            TypeDropdown.options.Add(new SearchableDropdown.OptionData((int)effect, config.Name));
        }
        TypeDropdown.onValueChanged.AddListener(OnTypeDropdownValueChanged);
        ValueDropdown.onValueChanged.AddListener(OnValueDropdownValueChanged);
        ConditionDropdown.onValueChanged.AddListener(OnConditionDropdown);
        ValueInput.onEndEdit.AddListener(OnEndEditValue);

        ChokeInput.onEndEdit.AddListener((value) =>
        {
            if (CurrentEffect == null)
            {
                return;
            }
            // A choke value that is negative or not a number is reset to 0.
            if (!int.TryParse(value, out int result) || result < 0)
            {
                result = 0;
                ChokeInput.SetTextWithoutNotify("0");
            }

            CurrentEffect.ChokeRequirement = result;
        });

        RequireResultList.Init();
        TriggerTypeList.Init();
        ActionTriggerButton.SetOnEditBtn(() =>
        {
            if (CurrentEffect == null)
            {
                return;
            }
            void onOk(string selectedTriggerID)
            {
                CurrentEffect.ActionTriggerID = selectedTriggerID;
                UpdateActionText();
            }

            // Opens the trigger editor with the edited mod's ID (or 0) and the current action
            // trigger. onOk stores the chosen ID and refreshes the button text.
            UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurInEditMod != null ? ModManager.CurInEditMod.Id : 0, CurrentEffect.ActionTriggerID, (System.Action<string>)onOk);
        });
        ActionTriggerButton.SetOnClearBtn(() =>
        {
            if (CurrentEffect == null)
            {
                return;
            }

            CurrentEffect.ActionTriggerID = null;
            UpdateActionText();
        });

        mContainer["ValueRoot"]["FormularID"].SetButtonOnClick(() =>
        {
            if (CurrentEffect == null)
            {
                return;
            }
            void OnOk(string formularID)
            {
                CurrentEffect.Value.value = formularID;
                ValueText.text = FormularModel.Instance.GetFormula(formularID)?.Name;
            }
            // The chosen formula's ID becomes the value string, and its name is shown.
            UIManager.Instance.Open(PanelEnum.EditorFormularList, CurrentEffect.Value.value, (System.Action<string>)OnOk);
        });
        ProbabilityInput.onEndEdit.AddListener(OnProbabilityInputEndEdit);
        mContainer["ConditionTriggerBtn"].SetButtonOnClick(OnConditionBtn);

        mContainer["OKBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);

        // One toggle per BattleActionResult is created once here. UpdateRequireResultList later
        // finds them by the same enumeration index, so the two loops must share the order.
        Array arr = Enum.GetValues(typeof(BattleActionResult));
        foreach (BattleActionResult result in arr)
        {
            // A per-iteration copy captured by the listener.
            var res = result;
            var cont = mContainer[RequireResultList.InstantiateItem()];
            cont["Text"].TextMeshProUGUI.text = result.ToChinese();
            cont.Toggle.onValueChanged.AddListener((isOn) =>
            {
                if (isOn)
                {
                    // Turning a toggle on ORs its flag in, and turning it off clears it with AND
                    // NOT. For example, with A set, turning on B gives A|B, and turning off A then
                    // leaves B.
                    CurrentEffect.OptionalResult |= res;
                }
                else
                {
                    CurrentEffect.OptionalResult &= ~res;
                }
            });
        }
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        CurrentEffect = (args[0] as PerformEffectInfo).CloneObject(false);
        mCallback = args[1] as Action<PerformEffectInfo>;
        ShowContent();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        CurrentEffect = null;
        mCallback = null;
    }

    void OnTypeDropdownValueChanged(int value)
    {
        if (CurrentEffect == null)
        {
            return;
        }

        // The trigger types are rebuilt right after the type changes, and that rebuild may also
        // reset TriggerType and the required results.
        CurrentEffect.EffectType = (PerformEffect)value;
        UpdateTriggerTypeList();
        PerformEffectConfig config = MartialSkillModel.Instance.GetPerformEffectConfig(CurrentEffect.EffectType);
        // An empty ValueDesc hides the value field, and OnConfirm then drops Value.
        if (!string.IsNullOrEmpty(config.ValueDesc))
        {
            mContainer["ValueRoot"].Active = true;
            mContainer["ValueRoot"]["Label"].TextMeshProUGUI.text = config.ValueDesc;
        }
        else
        {
            mContainer["ValueRoot"].Active = false;
        }

        // Factor values accept decimals, and all others accept integers.
        if (config.IsFactorValue)
        {
            mContainer["ValueRoot"]["tooltip"].Active = true;
            ValueInput.contentType = TMP_InputField.ContentType.DecimalNumber;
        }
        else
        {
            mContainer["ValueRoot"]["tooltip"].Active = false;
            ValueInput.contentType = TMP_InputField.ContentType.IntegerNumber;
        }

        if (CurrentEffect.Value != null)
        {
            // A literal value is re-clamped to the new type's range. A formula value is left
            // unchanged.
            if (CurrentEffect.Value.Type == VariableValueType.Value)
            {
                ValidValue();
            }
        }

        mContainer["Comment"].TextMeshProUGUI.text = config.Desc;
        UpdateRequireResultRoot();
    }

    private void UpdateRequireResultRoot()
    {
        var canvasGroup = mContainer["RequireResultRoot"].CanvasGroup;
        // Required results are editable only when the trigger type's GetBoolValue is true.
        // Otherwise they are cleared to 0 and the label drops to half alpha.
        canvasGroup.interactable = CurrentEffect.TriggerType.GetBoolValue();
        mContainer["RequireResultRoot"]["Label"].TextMeshProUGUI.alpha = canvasGroup.interactable ? 1 : 0.5f;
        if (!canvasGroup.interactable)
        {
            CurrentEffect.OptionalResult = 0;
        }
        UpdateRequireResultList();
    }

    void OnValueDropdownValueChanged(int value)
    {
        if (CurrentEffect == null)
        {
            return;
        }

        // The value type's index doubles as the tab index.
        CurrentEffect.Value.Type = (VariableValueType)value;
        ValueEditTabGroup.Switch(value);

        switch ((VariableValueType)value)
        {
            case VariableValueType.Value:
                {
                    // Switching to a literal value re-validates the stored string. Switching to a
                    // formula turns a null ID into an empty one before the name lookup.
                    OnEndEditValue(CurrentEffect.Value.value);
                    break;
                }
            case VariableValueType.Formular:
                {
                    if (CurrentEffect.Value.value == null)
                    {
                        CurrentEffect.Value.value = string.Empty;
                    }
                    ValueText.text = FormularModel.Instance.GetFormula(CurrentEffect.Value.value)?.Name;
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    void OnEndEditValue(string value)
    {
        if (CurrentEffect == null)
        {
            return;
        }

        PerformEffectConfig config = MartialSkillModel.Instance.GetPerformEffectConfig(CurrentEffect.EffectType);
        if (config.IsFactorValue)
        {
            // A failed parse gives 0, which is then clamped. For example, "abc" with an integer
            // range of 1 to 10 becomes "1", and "2.5" with a factor range of 0 to 1 becomes "1".
            // The stored value is whatever text the input ends up showing.
            float.TryParse(value, out float result);
            result = Mathf.Clamp(result, config.MinFloat, config.MaxFloat);
            ValueInput.SetTextWithoutNotify(result.ToString());
        }
        else
        {
            int.TryParse(value, out int result);
            result = Mathf.Clamp(result, config.MinInt, config.MaxInt);
            ValueInput.SetTextWithoutNotify(result.ToString());
        }

        CurrentEffect.Value.value = ValueInput.text;
    }

    /// <summary>
    /// Same clamping as OnEndEditValue, but it reads the stored value instead of typed text and
    /// does not check CurrentEffect for null.
    /// </summary>
    void ValidValue()
    {
        PerformEffectConfig config = MartialSkillModel.Instance.GetPerformEffectConfig(CurrentEffect.EffectType);
        if (config.IsFactorValue)
        {
            float.TryParse(CurrentEffect.Value.value, out float result);
            result = Mathf.Clamp(result, config.MinFloat, config.MaxFloat);
            ValueInput.SetTextWithoutNotify(result.ToString());
        }
        else
        {
            int.TryParse(CurrentEffect.Value.value, out int result);
            result = Mathf.Clamp(result, config.MinInt, config.MaxInt);
            ValueInput.SetTextWithoutNotify(result.ToString());
        }

        CurrentEffect.Value.value = ValueInput.text;
    }

    void ShowContent()
    {
        // Value is created when missing, because the handlers below dereference it.
        if (CurrentEffect.Value == null)
        {
            CurrentEffect.Value = new VariableValue()
            {
                value = string.Empty
            };
        }

        UpdateActionText();
        PerformEffectConfig config = MartialSkillModel.Instance.GetPerformEffectConfig(CurrentEffect.EffectType);
        // The dropdown position is the config's SortId, while the handler below receives the enum
        // value.
        TypeDropdown.SetValue(config.SortId, sendCallback: false);
        // The dropdown was set without notify, so its handler is called directly; it fills in the
        // trigger types, value root and description for this effect's type.
        OnTypeDropdownValueChanged((int)CurrentEffect.EffectType);
        ValueDropdown.SetValueWithoutNotify((int)CurrentEffect.Value.Type);
        // Set silently and then handled directly, which switches the tab and normalises the stored
        // value.
        OnValueDropdownValueChanged(ValueDropdown.value);

        ChokeInput.SetTextWithoutNotify(CurrentEffect.ChokeRequirement.ToString());
        // Chooses the condition mode from the stored trigger ID.
        UpdateConditionRoot();

        UpdateRequireResultList();
    }

    private void UpdateRequireResultList()
    {
        int idx = 0;
        Array arr = Enum.GetValues(typeof(BattleActionResult));
        foreach (BattleActionResult result in arr)
        {
            var cont = mContainer[RequireResultList.GetItem(idx++)];
            cont.Toggle.SetIsOnWithoutNotify(CurrentEffect.OptionalResult.CheckFlag(result));
        }
    }

    public override void OnConfirm()
    {
        if (CurrentEffect == null)
        {
            return;
        }
        PerformEffectConfig config = MartialSkillModel.Instance.GetPerformEffectConfig(CurrentEffect.EffectType);
        // An effect type without a ValueDesc keeps no value.
        if (string.IsNullOrEmpty(config.ValueDesc))
        {
            CurrentEffect.Value = null;
        }

        mCallback(CurrentEffect);
        UIManager.Instance.Close(this);
    }

    #region 触发方式
    void UpdateTriggerTypeList()
    {
        bool isContainsTriggerType = false;
        PerformEffectConfig config = MartialSkillModel.Instance.GetPerformEffectConfig(CurrentEffect.EffectType);
        TriggerTypeList.Clear();
        Array arr = Enum.GetValues(typeof(AttackEffectTriggerType));
        foreach (AttackEffectTriggerType item in arr)
        {
            // The flag map is indexed by the trigger type's integer value. A type is shown only
            // when all its flag bits are in the config's RequireTriggerType. For example, with a
            // requirement of A|B, flag A is shown and A|C is hidden.
            AttackEffectTriggerTypeFlag flag = (AttackEffectTriggerTypeFlag)MartialSkillModel.Instance.mGameData.AttackEffectTriggerTypeFlagMap[(int)item];
            if ((config.RequireTriggerType & flag) == flag)
            {
                // The row is created inactive, set up silently, and only then activated.
                var cont = mContainer[TriggerTypeList.InstantiateItem(active: false)];
                cont["Text"].TextMeshProUGUI.text = item.ToChinese();
                if (CurrentEffect.TriggerType == item)
                {
                    isContainsTriggerType = true;
                    cont.Toggle.SetIsOnWithoutNotify(true);
                }
                else
                {
                    cont.Toggle.SetIsOnWithoutNotify(false);
                }
                cont.SetToggleOnValueChanged((isOn) =>
                {
                    if (isOn)
                    {
                        CurrentEffect.TriggerType = item;
                        UpdateRequireResultRoot();
                    }
                });
                cont.Active = true;
            }
        }
        // When the current trigger type is not allowed, the first row is turned on and its handler
        // is invoked. TriggerType then becomes that row's type and the required results refresh.
        if (!isContainsTriggerType)
        {
            mContainer[TriggerTypeList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
            mContainer[TriggerTypeList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        }
    }
    #endregion

    #region 触发条件
    private void OnConditionDropdown(int type)
    {
        if (CurrentEffect == null)
        {
            return;
        }

        ConditionTabGroup.Switch(type);

        // Option 0 is the probability condition and clears TriggerID. Any other option shows the
        // trigger's name.
        if (type == 0)
        {
            CurrentEffect.TriggerID = null;
            ProbabilityInput.SetTextWithoutNotify(CurrentEffect.Probability.ToString());
        }
        else
        {
            UpdateConditionText();
        }
    }
    void UpdateConditionText()
    {
        Trigger trigger = TriggerModel.Instance.GetTrigger(CurrentEffect.TriggerID);
        ConditionText.text = trigger?.TriggerName;
    }
    void UpdateConditionRoot()
    {
        Trigger trigger = TriggerModel.Instance.GetTrigger(CurrentEffect.TriggerID);
        // The mode follows whether TriggerID resolves to a trigger. The handler is invoked after
        // the silent set, so the tab and fields update even when the value did not change.
        if (trigger != null)
        {
            ConditionDropdown.SetValueWithoutNotify(1);
            ConditionDropdown.onValueChanged.Invoke(1);
        }
        else
        {
            ConditionDropdown.SetValueWithoutNotify(0);
            ConditionDropdown.onValueChanged.Invoke(0);
        }
    }
    private void OnConditionBtn()
    {
        if (CurrentEffect == null)
        {
            return;
        }

        void onOk(string selectedTriggerID)
        {
            CurrentEffect.TriggerID = selectedTriggerID;
            UpdateConditionText();
        }
        UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurInEditMod != null ? ModManager.CurInEditMod.Id : 0, CurrentEffect.TriggerID, (System.Action<string>)onOk);
    }
    #endregion
    void UpdateActionText()
    {
        Trigger trigger = TriggerModel.Instance.GetTrigger(CurrentEffect.ActionTriggerID);
        ActionTriggerButton.SetText(trigger?.TriggerName);
    }
    private void OnProbabilityInputEndEdit(string value)
    {
        if (CurrentEffect == null)
        {
            return;
        }

        // A failed parse gives 0, and the result is clamped to 0..1. For example, "1.5" becomes 1.
        float.TryParse(value, out float result);
        result = Mathf.Clamp(result, 0, 1);
        ProbabilityInput.SetTextWithoutNotify(result.ToString());
        CurrentEffect.Probability = result;
    }
}
