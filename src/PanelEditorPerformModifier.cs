/*
 * Edits one PerformModifierInfo, working on the CloneObject result taken in Show and passing it to
 * the caller's callback only when OK is pressed. Init wires every input, dropdown, toggle and
 * button once and builds the result-flag toggles. ShowContent then pushes the data into the
 * widgets without firing their events, and calls handlers directly where stored values need
 * normalising. In passive mode most sections are hidden and Stack, Duration and TriggerID are
 * cleared. Most handlers return early when CurrentData is null, so after Hide those controls stop
 * writing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Custom.Distribution;

public class PanelEditorPerformModifier : PanelBase
{
    #region  设置招式附加状态时的加减参数选项
    public TMP_InputField ChokeInput;
    public TMP_InputField StackInput;
    public TMP_InputField DurationInput;
    public TMP_InputField ProbabilityInput;

    /// <summary>
    /// Stack and Duration dropdown indices are cast straight to VariableValueType. For
    /// ConditionDropdown, index 0 means probability and any other index means a trigger.
    /// </summary>
    public TMP_Dropdown StackDropdown;
    public TMP_Dropdown ConditionDropdown;
    public TMP_Dropdown DurationDropdown;

    public TextMeshProUGUI ConditionText;
    public TextMeshProUGUI StackText;
    public TextMeshProUGUI DurationText;
    public TextMeshProUGUI ModifierNameText;

    /// <summary>
    /// Each tab group is switched with the same index its dropdown reports, so tab order must match
    /// dropdown option order.
    /// </summary>
    public TabGroup ValueEditTabGroup;
    public TabGroup StackEditTabGroup;
    public TabGroup ConditionTabGroup;
    #endregion

    #region 设置武学激发效果
    public ItemList RequireResultList;
    public ItemList TriggerTypeList;
    #endregion

    #region 数据定义
    /// <summary>
    /// Both lists are borrowed from ListPool in Init and returned in UnInit. Self offers three
    /// trigger timings and Target offers two, since OnMoveOver is self-only.
    /// </summary>
    private List<AttackEffectTriggerType> SelfTypes;
    private List<AttackEffectTriggerType> TargetTypes;
    private bool IsPassive;
    /// <summary>
    /// The working copy every control edits. It is null between Hide and the next Show.
    /// </summary>
    PerformModifierInfo CurrentData;
    #endregion

    #region 回调
    /// <summary>
    /// Receives CurrentData in OnConfirm.
    /// </summary>
    Action<PerformModifierInfo> Callback;
    #endregion

    public override void Init(params object[] args)
    {
        SelfTypes = ListPool<AttackEffectTriggerType>.Get();
        TargetTypes = ListPool<AttackEffectTriggerType>.Get();
        SelfTypes.Add(AttackEffectTriggerType.OnMoveStart);
        SelfTypes.Add(AttackEffectTriggerType.OnMoveCast);
        SelfTypes.Add(AttackEffectTriggerType.OnMoveOver);

        TargetTypes.Add(AttackEffectTriggerType.OnMoveStart);
        TargetTypes.Add(AttackEffectTriggerType.OnMoveCast);

        // On means the effect applies to self, so TargetFlag is its inverse. The trigger list is
        // rebuilt because each side offers a different set of timings.
        mContainer["Self"].SetToggleOnValueChanged(isOn =>
        {
            CurrentData.TargetFlag = !isOn;
            UpdateTriggerTypeList();
        });

        DurationDropdown.onValueChanged.AddListener(OnDurationDropdownValueChanged);
        StackDropdown.onValueChanged.AddListener(OnStackDropdownValueChanged);
        ConditionDropdown.onValueChanged.AddListener(OnConditionDropdown);

        DurationInput.onEndEdit.AddListener(OnEndEditDuration);
        StackInput.onEndEdit.AddListener(OnEndEditStack);
        // Only 0, 1 or 2 is accepted. For example, "3", "-1" or "x" resets both the field and the
        // data to 0.
        ChokeInput.onEndEdit.AddListener(value =>
        {
            if (CurrentData == null)
                return;
            var result = 0;
            if (!int.TryParse(value, out result) || result < 0 || result > 2)
            {
                result = 0;
                ChokeInput.SetTextWithoutNotify("0");
            }
            CurrentData.ChokeRequirement = result;
        });

        // Both lists are initialised before any items are instantiated into them below.
        RequireResultList.Init(null);
        TriggerTypeList.Init(null);

        // Opens the formula picker seeded with the current duration value. The callback stores the
        // chosen ID and shows its name, or no text when the ID has no formula.
        mContainer["RoundRoot"]["FormularID"].SetButtonOnClick(() =>
        {
            if (CurrentData == null)
                return;
            Action<string> callback = (formularID) =>
            {
                CurrentData.Duration.value = formularID;
                DurationText.text = FormularModel.Instance.GetFormula(formularID)?.Name;
            };

            UIManager.Instance.Open(PanelEnum.EditorFormularList, CurrentData.Duration.value, callback);
        });

        ProbabilityInput.onEndEdit.AddListener(OnProbabilityInputEndEdit);

        mContainer["ConditionTriggerBtn"].SetButtonOnClick(OnConditionBtn);

        mContainer["EditModifierBtn"].SetButtonOnClick(() =>
        {
            if (CurrentData == null)
                return;
            Action<string> callback = modifierID =>
            {
                CurrentData.ModifierID = modifierID;
                UpdateModifierText();
            };
            UIManager.Instance.Open(PanelEnum.EditorModifier, callback, CurrentData.ModifierID);
        });

        mContainer["CopyBtn"].SetButtonOnClick(OnCopyBtn);
        mContainer["PasteBtn"].SetButtonOnClick(OnPasteBtn);

        mContainer["OKBtn"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);

        mContainer["ModifierStackRoot"]["FormularID"].SetButtonOnClick(() =>
        {
            if (CurrentData == null)
                return;
            Action<string> callback = (formularID) =>
            {
                CurrentData.Stack.value = formularID;
                StackText.text = FormularModel.Instance.GetFormula(formularID)?.Name;
            };

            UIManager.Instance.Open(PanelEnum.EditorFormularList, CurrentData.Stack.value, callback);
        });

        // Creates one toggle per BattleActionResult value in enumeration order.
        // UpdateRequireResultList later relies on item i matching the i-th enum value.
        var enumType = typeof(BattleActionResult);
        var values = Enum.GetValues(enumType);
        foreach (BattleActionResult value in values)
        {
            // Each toggle's listener captures its own flag value.
            var realValue = value;
            var index = RequireResultList.InstantiateItem(-1, true);
            var tempContainer = mContainer[index];
            tempContainer["Text"].TextMeshProUGUI.text = value.ToChinese();
            tempContainer.Toggle.onValueChanged.AddListener(isOn =>
            {
                // OptionalResult is treated as a bit set: turning a toggle on ORs its flag in, and
                // turning it off masks that flag out, leaving the other flags untouched.
                if (isOn)
                    CurrentData.OptionalResult |= realValue;
                else
                    CurrentData.OptionalResult = CurrentData.OptionalResult & ~realValue;
            });
        }
    }

    public override void UnInit()
    {
        // Hands the pooled lists back, so they must not be used after UnInit.
        ListPool<AttackEffectTriggerType>.Recycle(SelfTypes);
        ListPool<AttackEffectTriggerType>.Recycle(TargetTypes);
    }

    /// <summary>
    /// 参数0：当前数据（PerformModifierInfo）
    /// 参数1：是否为被动（bool）
    /// 参数2：回调函数（Action<PerformModifierInfo>）
    /// </summary>
    public override void Show(params object[] args)
    {
        // Argument order is data, passive flag, callback. Edits go to the CloneObject result, not
        // to args[0] itself.
        CurrentData = (args[0] as PerformModifierInfo).CloneObject(false);
        IsPassive = (bool)args[1];
        Callback = args[2] as Action<PerformModifierInfo>;

        // Passive mode hides every section except the modifier picker and choke input.
        mContainer["TargetRoot"].Active = !IsPassive;
        mContainer["RequireResultRoot"].Active = !IsPassive;
        mContainer["TriggerTimingRoot"].Active = !IsPassive;
        mContainer["ConditionRoot"].Active = !IsPassive;
        mContainer["ModifierStackRoot"].Active = !IsPassive;
        mContainer["RoundRoot"].Active = !IsPassive;

        if (IsPassive)
        {
            mContainer["bg/Title/Text"].TextMeshProUGUI.text = "武学激发效果";
        }
        else
        {
            mContainer["bg/Title/Text"].TextMeshProUGUI.text = "招式附加状态";
        }

        ShowContent();
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        // With CurrentData null, the null-checked handlers become no-ops until the next Show.
        CurrentData = null;
        Callback = null;
    }

    #region 按钮方法
    private void OnStackDropdownValueChanged(int value)
    {
        if (CurrentData == null)
            return;
        // The dropdown index sets both the value type and the visible tab.
        CurrentData.Stack.Type = (VariableValueType)value;
        StackEditTabGroup.Switch(value);

        switch ((VariableValueType)value)
        {
            case VariableValueType.Value:
                int intValue;
                // In Value mode the stack shows at least 1. A null, empty, non-numeric or below-1
                // value displays "1", and the data is set to match.
                if (string.IsNullOrEmpty(CurrentData.Stack.value) || !int.TryParse(CurrentData.Stack.value, out intValue) || intValue < 1)
                {
                    StackInput.SetTextWithoutNotify("1");
                    CurrentData.Stack.value = "1";
                }
                else
                {
                    StackInput.SetTextWithoutNotify(CurrentData.Stack.value);
                }
                break;
            case VariableValueType.Formular:
                // A null value is replaced with empty before the formula lookup, and the stored
                // value stays empty.
                if (CurrentData.Stack.value == null)
                    CurrentData.Stack.value = string.Empty;
                StackText.text = FormularModel.Instance.GetFormula(CurrentData.Stack.value)?.Name;
                break;
        }
    }

    private void OnEndEditStack(string value)
    {
        if (CurrentData == null)
            return;
        int intValue;
        // An empty, non-numeric or below-1 entry becomes "1" in the field. For example, "0"
        // becomes "1", while "3" is kept as typed. The data then copies whatever the field shows.
        if (string.IsNullOrEmpty(value) || !int.TryParse(value, out intValue) || intValue < 1)
        {
            StackInput.SetTextWithoutNotify("1");
        }
        CurrentData.Stack.value = StackInput.text;
    }

    private void UpdateRequireResultRoot()
    {
        var canvasGroup = mContainer["RequireResultRoot"].CanvasGroup;
        // The section is interactable according to GetBoolValue of the current trigger type. When
        // it is disabled, all result flags are cleared so that no hidden requirement survives.
        canvasGroup.interactable = CurrentData.TriggerType.GetBoolValue();
        mContainer["RequireResultRoot"]["Label"].TextMeshProUGUI.alpha = canvasGroup.interactable ? 1 : 0.5f;
        if (!canvasGroup.interactable)
            CurrentData.OptionalResult = 0;
        UpdateRequireResultList();
    }

    private void OnDurationDropdownValueChanged(int value)
    {
        if (CurrentData == null)
            return;
        CurrentData.Duration.Type = (VariableValueType)value;
        ValueEditTabGroup.Switch(value);

        switch ((VariableValueType)value)
        {
            case VariableValueType.Value:
                // Reuses the end-edit logic to normalise the stored string. For example, an empty
                // value becomes "0".
                OnEndEditDuration(CurrentData.Duration.value);
                break;
            case VariableValueType.Formular:
                if (CurrentData.Duration.value == null)
                    CurrentData.Duration.value = string.Empty;
                DurationText.text = FormularModel.Instance.GetFormula(CurrentData.Duration.value)?.Name;
                break;
        }
    }

    private void OnEndEditDuration(string value)
    {
        if (CurrentData == null)
            return;
        int number;
        // A failed parse leaves number at 0. For example, "abc" gives 0, "-5" gives -1 and "12000"
        // gives 9999. The clamped text is written back to both the field and the data.
        int.TryParse(value, out number);
        number = Mathf.Clamp(number, -1, 9999);
        DurationInput.SetTextWithoutNotify(number.ToString());
        CurrentData.Duration.value = DurationInput.text;
    }

    private void ShowContent()
    {
        // A null ModifierID is replaced with the literal text "null".
        if (CurrentData.ModifierID == null)
        {
            CurrentData.ModifierID = "null";
        }
        if (!IsPassive)
        {
            // Both VariableValues must exist before the dropdown handlers below read their Type
            // and value.
            if (CurrentData.Stack == null)
            {
                CurrentData.Stack = new VariableValue { value = string.Empty };
            }
            if (CurrentData.Duration == null)
            {
                CurrentData.Duration = new VariableValue { value = string.Empty };
            }
            mContainer["Self"].Toggle.SetIsOnWithoutNotify(!CurrentData.TargetFlag);
            mContainer["Target"].Toggle.SetIsOnWithoutNotify(CurrentData.TargetFlag);

            // The value is set silently, then the handler is called directly. This way
            // normalisation runs even when the dropdown index did not change.
            DurationDropdown.SetValueWithoutNotify((int)CurrentData.Duration.Type);
            OnDurationDropdownValueChanged(DurationDropdown.value);

            StackDropdown.SetValueWithoutNotify((int)CurrentData.Stack.Type);
            OnStackDropdownValueChanged(StackDropdown.value);

            // UpdateTriggerTypeList runs last because it may change TriggerType when the stored
            // type is not offered for the selected side. It then reruns UpdateRequireResultRoot
            // through the toggle listener.
            UpdateConditionRoot();
            UpdateRequireResultRoot();
            UpdateTriggerTypeList();
        }
        else
        {
            // Passive effects keep no stack, duration or trigger condition.
            CurrentData.Stack = null;
            CurrentData.Duration = null;
            CurrentData.TriggerID = null;
        }
        UpdateModifierText();
        ChokeInput.SetTextWithoutNotify(CurrentData.ChokeRequirement.ToString());
    }

    private void UpdateModifierText()
    {
        var modifier = ModifierModel.Instance.GetModifierInfoByID(CurrentData.ModifierID);
        if (modifier != null)
        {
            // Shows the modifier's "Name" text followed by its ID in parentheses. An ID with no
            // modifier, including the "null" placeholder, leaves the label empty.
            ModifierNameText.text = LocalizationManager.Instance.Format("{0}({1})", modifier.GetText("Name"), modifier.ID);
        }
        else
        {
            ModifierNameText.text = string.Empty;
        }
    }

    private void UpdateRequireResultList()
    {
        var index = 0;
        var enumType = typeof(BattleActionResult);
        var values = Enum.GetValues(enumType);
        foreach (BattleActionResult value in values)
        {
            // Maps the i-th enum value to the i-th item created in Init, and syncs it silently
            // from OptionalResult.
            var tempContainer = mContainer[RequireResultList.GetItem(index++)];
            tempContainer.Toggle.SetIsOnWithoutNotify(CurrentData.OptionalResult.CheckFlag(value));
        }
    }

    public override void OnConfirm()
    {
        if (CurrentData == null)
            return;
        // Passes the working copy out, then closes the panel.
        Callback.Invoke(CurrentData);
        UIManager.Instance.Close(this);
    }

    private void OnCopyBtn()
    {
        // The clipboard stores a separate CloneObject result, so later edits to CurrentData do not
        // change what Paste restores.
        GlobalManager.Instance.CopiedPerformModifierInfo = CurrentData.CloneObject(false);
    }

    private void OnPasteBtn()
    {
        if (GlobalManager.Instance.CopiedPerformModifierInfo != null)
        {
            // Pasting replaces the whole working data and re-renders it. In passive mode,
            // ShowContent clears Stack, Duration and TriggerID again.
            CurrentData = GlobalManager.Instance.CopiedPerformModifierInfo.CloneObject(false);
            ShowContent();
        }
    }

    private void UpdateTriggerTypeList()
    {
        var check = false;
        // Items are recreated on every call, so the toggles and their listeners always reflect the
        // current side.
        TriggerTypeList.Clear(true);
        if (!CurrentData.TargetFlag)
        {
            foreach (var item in SelfTypes)
            {
                var tempContainer = mContainer[TriggerTypeList.InstantiateItem(-1, false)];
                tempContainer["Text"].TextMeshProUGUI.text = item.ToChinese();
                if (CurrentData.TriggerType == item)
                {
                    check = true;
                    tempContainer.Toggle.SetIsOnWithoutNotify(true);
                }
                else
                {
                    tempContainer.Toggle.SetIsOnWithoutNotify(false);
                }
                // Only the toggle turning on updates data. The toggle turning off as another item
                // is selected is ignored.
                tempContainer.SetToggleOnValueChanged(isOn =>
                {
                    if (isOn)
                    {
                        CurrentData.TriggerType = item;
                        UpdateRequireResultRoot();
                    }
                });
                tempContainer.Active = true;
            }
        }
        else
        {
            foreach (var item in TargetTypes)
            {
                var tempContainer = mContainer[TriggerTypeList.InstantiateItem(-1, false)];
                tempContainer["Text"].TextMeshProUGUI.text = item.ToChinese();
                if (CurrentData.TriggerType == item)
                {
                    check = true;
                    tempContainer.Toggle.SetIsOnWithoutNotify(true);
                }
                else
                {
                    tempContainer.Toggle.SetIsOnWithoutNotify(false);
                }
                tempContainer.SetToggleOnValueChanged(isOn =>
                {
                    if (isOn)
                    {
                        CurrentData.TriggerType = item;
                        UpdateRequireResultRoot();
                    }
                });
                tempContainer.Active = true;
            }
        }

        // When the stored type is missing from the rebuilt list, the first item is selected and
        // its listener is invoked. For example, with TriggerType OnMoveOver and Target chosen,
        // TriggerType becomes OnMoveStart and the result section is re-evaluated.
        if (!check)
        {
            mContainer[TriggerTypeList.GetItem(0)].Toggle.SetIsOnWithoutNotify(true);
            mContainer[TriggerTypeList.GetItem(0)].Toggle.onValueChanged.Invoke(true);
        }
    }

    private void OnConditionDropdown(int type)
    {
        if (CurrentData == null)
            return;
        ConditionTabGroup.Switch(type);
        // Probability mode drops any trigger and shows the stored probability.
        if (type == 0)
        {
            CurrentData.TriggerID = null;
            ProbabilityInput.SetTextWithoutNotify(CurrentData.Probability.ToString());
        }
        else
        {
            UpdateConditionText();
        }
    }

    private void UpdateConditionText()
    {
        var trigger = TriggerModel.Instance.GetTrigger(CurrentData.TriggerID);
        ConditionText.text = trigger != null ? trigger.TriggerName : null;
    }

    private void UpdateConditionRoot()
    {
        // Chooses trigger mode only when TriggerID resolves to an existing trigger. The dropdown
        // is set silently and its listener is then invoked, which runs OnConditionDropdown.
        var trigger = TriggerModel.Instance.GetTrigger(CurrentData.TriggerID);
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
        if (CurrentData == null) return;

        Action<string> cb = (selectedTriggerID) =>
        {
            CurrentData.TriggerID = selectedTriggerID;
            UpdateConditionText();
        };

        // Passes the current edit mod's Id, or 0 when no mod is being edited, together with the
        // current TriggerID.
        UIManager.Instance.OpenUnique(PanelEnum.TriggerEditor, (ulong)(ModManager.CurInEditMod != null ? (long)ModManager.CurInEditMod.Id : 0L), CurrentData.TriggerID, cb);
    }

    private void OnProbabilityInputEndEdit(string value)
    {
        if (CurrentData == null)
            return;
        float result;
        // A failed parse gives 0, and the result is clamped to 0–1. For example, "1.5" becomes 1
        // and "abc" becomes 0. The clamped value is written back to the field.
        float.TryParse(value, out result);
        result = Mathf.Clamp(result, 0f, 1f);
        ProbabilityInput.SetTextWithoutNotify(result.ToString());
        CurrentData.Probability = result;
    }
    #endregion
}
