/*
 * Edits a working copy of one attack effect and hands it to the caller only when OK is pressed.
 * Show takes three arguments: a parent panel number, the effect or null, and a callback.
 * ShowContent then fills every control from CurrentEffect, replacing its null fields so the
 * handlers can use them without checks. Each control's handler writes straight into CurrentEffect,
 * and the sub-editors it opens (string, formula, trigger and modifier) write back through
 * callbacks. Most rules come from the AttackEffectConfig that MartialSkillModel returns for the
 * current EffectType: which sections show, value ranges and allowed trigger types. OK clears the
 * fields that config does not offer, calls the callback and closes; Hide then drops both the copy
 * and the callback.
 */
using System;
using System.Collections.Generic;
using Custom.Distribution;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Editor of one attack effect of an item, martial skill, modifier, martial special or random
/// property; it edits a clone and hands it back through the callback on OK.
/// </summary>
public class PanelEditorAttackEffect : PanelBase
{
    /// <summary>
    /// The type listener casts the value it receives straight to AttackEffectType, so each option
    /// is built in Init with the enum's int value as its id.
    /// </summary>
    public SearchableDropdown TypeDropdown;
    public TMP_Dropdown StackDropdown;
    public TMP_Dropdown CooldownDropdown;
    public TMP_Dropdown ConditionDropdown;
    public TMP_Dropdown ValueDropdown;

    public TMP_InputField ChokeInput;  // 气息
    public TMP_InputField LevelInput;
    public TMP_InputField NameInput;
    public TMP_InputField StackInput;
    public TMP_InputField ValueInput;
    public TMP_InputField CooldownInput;
    public TMP_InputField ProbabilityInput;

    // 描述
    public TextMeshProUGUI DescText;
    // 条件
    public TextMeshProUGUI ConditionText;
    // 叠加公式
    public TextMeshProUGUI StackText;
    // 值
    public TextMeshProUGUI ValueText;
    // 附加Modifier
    public TextMeshProUGUI ModifierNameText;

    public TabGroup ValueEditTabGroup;
    public TabGroup StackEditTabGroup;
    public TabGroup ConditionTabGroup;
    public InfoButtonUI ActionTriggerButton;

    // 气息范围
    public TextMeshProUGUI[] ChokeTexts;
    // 施放文本
    public ItemList CastTextList;
    // 要求结果
    public ItemList RequireResultList;

    public ItemList TriggerTypeList;

    /// <summary>
    /// Set from args[0] in Show and compared against fixed numbers. ShowContent uses it to unlock
    /// the choke and level fields, and the modifier button uses it to pick which modifier panel to
    /// open.
    /// </summary>
    private int ParentPanel;
    /// <summary>
    /// Working copy that every handler changes in place. It is non-null only between Show and Hide,
    /// and paste swaps in a fresh clone.
    /// </summary>
    private AttackEffect CurrentEffect;
    private Action<AttackEffect> mCallback;

    /// <summary>
    /// Wires each control once. The listeners read CurrentEffect when they run, so they act on
    /// whichever effect Show or paste installed last.
    /// </summary>
    public override void Init(params object[] args)
    {
        // ShowContent sets this toggle without notify, so loading an effect does not pass through
        // here.
        mContainer["BoolRoot"]["Toggle"].SetToggleOnValueChanged((bool isOn) =>
        {
            CurrentEffect.IsIndependentMultiplier = isOn;
        });

        TypeDropdown.Init();
        // Options follow the order of SortedAttackEffectTypes; the label is ToChinese and the id
        // is the enum value.
        foreach (var effect in SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.SortedAttackEffectTypes)
        {
            TypeDropdown.options.Add(new SearchableDropdown.OptionData((int)effect, effect.ToChinese()));
        }

        TypeDropdown.onValueChanged.AddListener(OnTypeDropdownValueChanged);

        ValueDropdown.onValueChanged.AddListener(OnValueDropdownValueChanged);
        StackDropdown.onValueChanged.AddListener(OnStackDropdownValueChanged);
        ConditionDropdown.onValueChanged.AddListener(OnConditionDropdown);

        ProbabilityInput.onEndEdit.AddListener(OnProbabilityInputEndEdit);
        ValueInput.onEndEdit.AddListener(OnEndEditValue);
        StackInput.onEndEdit.AddListener(OnEndEditStack);
        NameInput.onEndEdit.AddListener((value) =>
        {
            if (CurrentEffect == null) { return; }
            CurrentEffect.Name = value;
        });

        // Edits RequiredLevel. Text that is not a number, or is negative, such as "-3", is stored
        // as 0 and the box is reset to "0".
        ChokeInput.onEndEdit.AddListener((value) =>
        {
            if (CurrentEffect == null) { return; }
            int temp;
            // 不能小于0
            if (!int.TryParse(value, out temp) || temp < 0) 
            {
                temp = 0;
                ChokeInput.SetTextWithoutNotify("0");
            }

            CurrentEffect.RequiredLevel = temp;
        });

        // Same rule as the choke box, but it edits Flag.
        LevelInput.onEndEdit.AddListener((value) =>
        {
            if (CurrentEffect == null) { return; }
            int temp;
            // 不能小于0
            if (!int.TryParse(value, out temp) || temp < 0)
            {
                temp = 0;
                LevelInput.SetTextWithoutNotify("0");
            }

            CurrentEffect.Flag = temp;
        });

        RequireResultList.Init(null);
        TriggerTypeList.Init(null);
        CastTextList.Init(null);

        // Opens one shared multi-line string editor with Usage "Battle". Its callback stores the
        // text as Desc and shows it.
        mContainer["DescBtn"].SetButtonOnClick(() => 
        {
            if (CurrentEffect == null) { return; }

            Action<string> callback = (value) =>
            {
                CurrentEffect.Desc = value;
                DescText.text = CurrentEffect.Desc;
            };

            EditorStringArgs args = new EditorStringArgs(CurrentEffect.Desc, callback, TMP_InputField.LineType.MultiLineNewline);
            args.Usage = "Battle";
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, args);
        });

        // The formula picker opens on the current id; its callback stores the chosen id and shows
        // the formula's name, or nothing when GetFormula finds none.
        mContainer["ValueRoot"]["FormularID"].SetButtonOnClick(() => 
        {
            if (CurrentEffect == null) { return; }

            Action<string> callback = (formularID) =>
            {
                CurrentEffect.EffectValue.value = formularID;
                ValueText.text = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(formularID)?.Name;
            };

            SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorFormularList, CurrentEffect.EffectValue.value, callback);
        });

        mContainer["ModifierStackRoot"]["FormularID"].SetButtonOnClick(() =>
        {
            if (CurrentEffect == null) { return; }

            Action<string> callback = (formularID) =>
            {
                CurrentEffect.ModifierStack.value = formularID;
                StackText.text = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(formularID)?.Name;
            };

            SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorFormularList, CurrentEffect.ModifierStack.value, callback);
        });

        mContainer["ConditionTriggerBtn"].SetButtonOnClick(OnConditionBtn);

        // Opens the trigger editor for the current mod on the current action trigger id; clearing
        // sets the id to null and refreshes the label.
        ActionTriggerButton.SetOnEditBtn(() =>
        {
            if (CurrentEffect == null) { return; }

            Action<string> callback = (selectedTriggerID) =>
            {
                CurrentEffect.ActionTrigger = selectedTriggerID;
                UpdateActionText();
            };

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurModID, CurrentEffect.ActionTrigger, callback);
        });

        ActionTriggerButton.SetOnClearBtn(() =>
        {
            if (CurrentEffect == null) { return; }

            CurrentEffect.ActionTrigger = null;
            UpdateActionText();
        });

        mContainer["EditModifierBtn"].SetButtonOnClick(() =>
        {
            if (CurrentEffect == null) { return; }

            Action<string> callback = (modifierID) =>
            {
                CurrentEffect.ModifierID = modifierID;
                UpdateModifierText();
            };

            // The callback and the current id are passed in the same order to both panels; only
            // the panel chosen depends on ParentPanel.
            if (ParentPanel == 56)
                SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.SelectModifier, callback, CurrentEffect.ModifierID);
            else
                SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorModifier, callback, CurrentEffect.ModifierID);
        });

        // Before handing the effect out, fields the effect type does not use are cleared. No
        // ValueDesc makes EffectValue null; a ValueDesc with a null EffectValue gets an empty one;
        // no EditModifier clears ModifierID; no EditStack clears ModifierStack. The callback runs
        // before Close because Hide nulls both CurrentEffect and mCallback.
        mContainer["OKBtn"].SetButtonOnClick(() =>
        {
            if (CurrentEffect == null) { return; }

            AttackEffectConfig config = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetEffectConfig(CurrentEffect.EffectType);

            if (string.IsNullOrEmpty(config.ValueDesc))
            {
                CurrentEffect.EffectValue = null;
            }
            else if (CurrentEffect.EffectValue == null)
            {
                CurrentEffect.EffectValue = new VariableValue() { value = string.Empty };
            }

            if (!config.EditModifier)
            {
                CurrentEffect.ModifierID = null;
            }

            if (!config.EditStack)
            {
                CurrentEffect.ModifierStack = null;
            }

            // mCallback is not null-checked; Show must be given an Action<AttackEffect> as
            // args[2].
            mCallback(CurrentEffect);

            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        });

        // Closing without OK calls no callback, so the changes made to the clone are dropped.
        mContainer["CloseBtn"].SetButtonOnClick(new UnityAction(() => 
        {
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        }));

        // The message list is created on the first add; each new text is appended and the rows are
        // rebuilt.
        mContainer["AddCastDescBtn"].SetButtonOnClick(() => 
        {
            if (CurrentEffect == null) { return; }

            Action<string> callback = (value) =>
            {
                if (CurrentEffect.EffectMsgList == null)
                {
                    CurrentEffect.EffectMsgList = new List<string>();
                }

                CurrentEffect.EffectMsgList.Add(value);

                UpdateCastTextList();
            };

            EditorStringArgs arg = new EditorStringArgs(string.Empty, callback, TMP_InputField.LineType.MultiLineNewline);
            arg.Usage = "Battle";
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, arg);
        });

        mContainer["ChokeTextBtn1"].SetButtonOnClick(OnChoke1TextBtn);
        mContainer["ChokeTextBtn2"].SetButtonOnClick(OnChoke2TextBtn);

        // Copy and paste go through one GlobalManager slot, and a clone is taken both when storing
        // and when loading.
        mContainer["CopyBtn"].SetButtonOnClick(OnCopyBtn);
        mContainer["PasteBtn"].SetButtonOnClick(OnPasteBtn);

        CooldownDropdown.onValueChanged.AddListener(OnCooldownDropdown);
        CooldownInput.onEndEdit.AddListener(OnCooldownInputEndEdit);

        // Builds one toggle per BattleActionResult value, in enum order, once.
        // UpdateRequireResultList later finds these rows by position, so both loops must walk the
        // same order. Switching a toggle on ORs its flag into OptionalResult, and switching it off
        // masks the flag out with &= ~result.
        var array = Enum.GetValues(typeof(BattleActionResult));
        foreach (BattleActionResult item in array)
        {
            BattleActionResult result = item;
            var container = mContainer[RequireResultList.InstantiateItem(-1, true)];
            container["Text"].TextMeshProUGUI.text = result.ToChinese();
            container.Toggle.onValueChanged.AddListener((isOn)=> 
            {
                if (isOn)
                {
                    CurrentEffect.OptionalResult |= result;
                }
                else
                {
                    CurrentEffect.OptionalResult &= ~result;
                }
            });
        }
    }

    public override void UnInit()
    {
    }

    /// <summary>
    /// args[0] is unboxed to int, so it must be a boxed int. A null args[1] starts from
    /// AttackEffect.Get(); otherwise a clone is edited, and the caller's object stays as it was
    /// unless the callback replaces it.
    /// </summary>
    public override void Show(params object[] args)
    {
        ParentPanel = (int)args[0];
        if (args[1] == null)
        {
            CurrentEffect = AttackEffect.Get();
        }
        else
        {
            CurrentEffect = (args[1] as AttackEffect).CloneObject(false);
        }

        mCallback = args[2] as Action<AttackEffect>;

        ShowContent();
    }

    public override void Refresh(params object[] args)
    {
    }

    /// <summary>
    /// Clearing both fields ends the session; any handler that fires after this returns at its null
    /// check.
    /// </summary>
    public override void Hide()
    {
        CurrentEffect = null;
        mCallback = null;
    }

    /// <summary>
    /// Rebuilds the trigger list and shows or hides the value, modifier, stack and
    /// damage-multiplier sections from the new type's config. Factor values use a decimal box with
    /// a tooltip and the others an integer box. A plain value already stored is clamped again to
    /// the new type's range.
    /// </summary>
    void OnTypeDropdownValueChanged(int value)
    {
        if (CurrentEffect == null) { return; }

        CurrentEffect.EffectType = (AttackEffectType)value;

        UpdateTriggerTypeList();

        AttackEffectConfig config = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetEffectConfig(CurrentEffect.EffectType);
        if (!string.IsNullOrEmpty(config.ValueDesc))
        {
            mContainer["ValueRoot"].Active = true;
            mContainer["ValueRoot"]["Label"].TextMeshProUGUI.text = config.ValueDesc;
        }
        else
        {
            mContainer["ValueRoot"].Active = false;
        }

        mContainer["ModifierRoot"].Active = config.EditModifier;

        mContainer["ModifierStackRoot"].Active = config.EditStack;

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

        if (CurrentEffect.EffectValue != null && CurrentEffect.EffectValue.Type == VariableValueType.Value)
        {
            ValidValue();
        }

        mContainer["Comment"].TextMeshProUGUI.text = config.Comment;

        mContainer["BoolRoot"].Active = config.EditDamageMultiplier;
    }

    /// <summary>
    /// A failed parse leaves 0, which is then clamped. For example, with MinInt 1 and MaxInt 10,
    /// "abc" becomes 0 and then 1. The box's text is written back into EffectValue, so the stored
    /// string is always the clamped one.
    /// </summary>
    void OnEndEditValue(string value)
    {
        if (CurrentEffect == null) { return; }

        AttackEffectConfig config = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetEffectConfig(CurrentEffect.EffectType);
        if (config.IsFactorValue)
        {
            float temp;
            float.TryParse(value, out temp);

            temp = Mathf.Clamp(temp, config.MinFloat, config.MaxFloat);
            ValueInput.SetTextWithoutNotify(temp.ToString());
        }
        else
        {
            int temp;
            int.TryParse(value, out temp);

            temp = Mathf.Clamp(temp, config.MinInt, config.MaxInt);
            ValueInput.SetTextWithoutNotify(temp.ToString());
        }

        CurrentEffect.EffectValue.value = ValueInput.text;
    }

    /// <summary>
    /// Applies the same clamp as OnEndEditValue, but reads the stored string instead of the typed
    /// text.
    /// </summary>
    private void ValidValue()
    {
        AttackEffectConfig config = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetEffectConfig(CurrentEffect.EffectType);
        if (config.IsFactorValue)
        {
            float value;
            float.TryParse(CurrentEffect.EffectValue.value, out value);

            value = Mathf.Clamp(value, config.MinFloat, config.MaxFloat);
            ValueInput.SetTextWithoutNotify(value.ToString());
        }
        else
        {
            int value;
            int.TryParse(CurrentEffect.EffectValue.value, out value);

            value = Mathf.Clamp(value, config.MinInt, config.MaxInt);
            ValueInput.SetTextWithoutNotify(value.ToString());
        }

        CurrentEffect.EffectValue.value = ValueInput.text;
    }

    /// <summary>
    /// Empty text, text that is not a number, or a number below 1, such as "0", becomes "1". Valid
    /// text is stored exactly as typed.
    /// </summary>
    void OnEndEditStack(string value)
    {
        if (CurrentEffect == null) { return; }
        int stack;
        if (string.IsNullOrEmpty(value) || !int.TryParse(value, out stack) || stack < 1)
        {
            StackInput.SetTextWithoutNotify("1");
        }

        CurrentEffect.ModifierStack.value = StackInput.text;
    }

    /// <summary>
    /// Order matters. The parent rules run first and clear fields that are not allowed. The null
    /// ModifierID, EffectValue and ModifierStack are replaced next, because the dropdown handlers
    /// further down use them without checks.
    /// </summary>
    private void ShowContent()
    {
        // For any other ParentPanel the choke controls are dimmed to half alpha and locked, and
        // RequiredLevel and ChokeTexts are cleared on the copy, so OK returns them empty.
        if (ParentPanel == 26 || ParentPanel == 345)
        {
            mContainer["ChokeRoot"]["Label"].TextMeshProUGUI.alpha = 1f;
            mContainer["ChokeTextRoot1"]["Label"].TextMeshProUGUI.alpha = 1f;
            mContainer["ChokeTextRoot2"]["Label"].TextMeshProUGUI.alpha = 1f;
            ChokeInput.interactable = mContainer["ChokeTextBtn1"].Button.interactable = mContainer["ChokeTextBtn2"].Button.interactable = true;
        }
        else
        {
            mContainer["ChokeRoot"]["Label"].TextMeshProUGUI.alpha = 0.5f;
            mContainer["ChokeTextRoot1"]["Label"].TextMeshProUGUI.alpha = 0.5f;
            mContainer["ChokeTextRoot2"]["Label"].TextMeshProUGUI.alpha = 0.5f;
            ChokeInput.interactable = mContainer["ChokeTextBtn1"].Button.interactable = mContainer["ChokeTextBtn2"].Button.interactable = false;
            CurrentEffect.RequiredLevel = 0;
            CurrentEffect.ChokeTexts = null;
        }

        // The level box is editable only when ParentPanel is 16; otherwise Flag is reset to 0.
        if (ParentPanel == 16)
        {
            mContainer["LevelRoot"]["Label"].TextMeshProUGUI.alpha = 1f;
            LevelInput.interactable = true;
        }
        else
        {
            mContainer["LevelRoot"]["Label"].TextMeshProUGUI.alpha = 0.5f;
            LevelInput.interactable = false;
            CurrentEffect.Flag = 0;
        }

        if (CurrentEffect.ModifierID == null)
        {
            // A null ModifierID is stored as the literal string "null", and UpdateModifierText
            // then looks that string up.
            CurrentEffect.ModifierID = "null";
        }

        if (CurrentEffect.EffectValue == null)
        {
            CurrentEffect.EffectValue = new VariableValue() { value = string.Empty };
        }

        if (CurrentEffect.ModifierStack == null)
        {
            CurrentEffect.ModifierStack = new VariableValue() { value = string.Empty };
        }

        mContainer["BoolRoot"]["Toggle"].Toggle.SetIsOnWithoutNotify(CurrentEffect.IsIndependentMultiplier);

        CooldownDropdown.SetValueWithoutNotify((int)CurrentEffect.CooldownType);
        UpdateCooldownRoot();

        NameInput.SetTextWithoutNotify(CurrentEffect.Name);
        DescText.text = CurrentEffect.Desc;
        ChokeTexts[0].text = CurrentEffect.GetChokeText(1);
        ChokeTexts[1].text = CurrentEffect.GetChokeText(2);

        AttackEffectConfig config = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetEffectConfig(CurrentEffect.EffectType);
        TypeDropdown.SetValue(config.SortID, true);

        // The values are set without notify and the handlers are called directly, so each
        // dropdown's tab and text follow the loaded effect.
        ValueDropdown.SetValueWithoutNotify((int)CurrentEffect.EffectValue.Type);
        OnValueDropdownValueChanged(ValueDropdown.value);

        StackDropdown.SetValueWithoutNotify((int)CurrentEffect.ModifierStack.Type);
        OnStackDropdownValueChanged(StackDropdown.value);

        UpdateModifierText();
        ChokeInput.SetTextWithoutNotify(CurrentEffect.RequiredLevel.ToString());
        LevelInput.SetTextWithoutNotify(CurrentEffect.Flag.ToString());
        CooldownInput.SetTextWithoutNotify(CurrentEffect.Cooldown.ToString());
        UpdateCastTextList();
        UpdateConditionRoot();
        UpdateActionText();
        UpdateRequireResultList();
    }

    /// <summary>
    /// Rebuilds one row per message. Each row captures its own index to edit or delete that entry.
    /// Deleting the last entry sets EffectMsgList to null rather than leaving an empty list. The
    /// rows are rebuilt after every change, so the captured indices stay in step with the list.
    /// </summary>
    private void UpdateCastTextList()
    {
        CastTextList.Clear(true);
        if (CurrentEffect.EffectMsgList != null)
        {
            for (int i = 0; i < CurrentEffect.EffectMsgList.Count; i++)
            {
                int index = i;
                TransformContainer container = mContainer[CastTextList.InstantiateItem(-1, true)];
                container["Text"].TextMeshProUGUI.text = CurrentEffect.EffectMsgList[i];
                container.SetButtonOnClick(() => 
                {
                    Action<string> callback = (value) =>
                    {
                        CurrentEffect.EffectMsgList[index] = value;
                        UpdateCastTextList();
                    };

                    EditorStringArgs arg = new EditorStringArgs(CurrentEffect.EffectMsgList[index], callback, TMP_InputField.LineType.MultiLineNewline);
                    arg.Usage = "Battle";
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, arg);
                });

                container.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, CurrentEffect.EffectMsgList[index]);

                container["DeleteBtn"].SetButtonOnClick(() => 
                {
                    CurrentEffect.EffectMsgList.RemoveAt(index);
                    if (CurrentEffect.EffectMsgList.Count == 0)
                    {
                        CurrentEffect.EffectMsgList = null;
                    }
                    UpdateCastTextList();
                });
            }
        }
    }

    /// <summary>
    /// Works in two passes: the first decides whether the current trigger type may stay, and the
    /// second builds a row for each allowed type. flagMap is indexed by the trigger type's enum
    /// value.
    /// </summary>
    private void UpdateTriggerTypeList()
    {
        AttackEffectConfig config = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetEffectConfig(CurrentEffect.EffectType);

        // A trigger type is offered only when every bit of its flag is allowed by the effect
        // type; if the current one is not allowed, the first allowed one is picked.
        var flagMap = SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.AttackEffectTriggerTypeFlagMap;
        TriggerTypeList.Clear(true);
        AttackEffectTriggerType? firstAllowed = null;
        bool currentAllowed = false;
        var array = Enum.GetValues(typeof(AttackEffectTriggerType));
        foreach (AttackEffectTriggerType item in array)
        {
            AttackEffectTriggerTypeFlag flag = (AttackEffectTriggerTypeFlag)flagMap[(int)item];
            // For example, if the config requires A|B, a type whose flag is A passes, but one
            // whose flag is A|C fails. If no type passes, TriggerType is left unchanged and the
            // list stays empty.
            if ((config.RequireAttackTriggerType & flag) == flag)
            {
                firstAllowed ??= item;
                currentAllowed |= CurrentEffect.TriggerType == item;
            }
        }
        if (!currentAllowed && firstAllowed.HasValue)
        {
            CurrentEffect.TriggerType = firstAllowed.Value;
        }

        foreach (AttackEffectTriggerType item in array)
        {
            AttackEffectTriggerTypeFlag flag = (AttackEffectTriggerTypeFlag)flagMap[(int)item];
            if ((config.RequireAttackTriggerType & flag) == flag)
            {
                // Each row is created inactive, its toggle is set without notify, and only then is
                // it shown.
                var container = mContainer[TriggerTypeList.InstantiateItem(-1, false)];
                container["Text"].TextMeshProUGUI.text = item.ToChinese();
                container.Toggle.SetIsOnWithoutNotify(CurrentEffect.TriggerType == item);
                container.SetToggleOnValueChanged((isOn) =>
                {
                    // Only the toggle being switched on sets TriggerType.
                    if (isOn)
                    {
                        CurrentEffect.TriggerType = item;
                    }
                });
                container.Active = true;
            }
        }
    }

    /// <summary>
    /// Confirming runs the same handler as the OK button.
    /// </summary>
    public override void OnConfirm()
    {
        mContainer["OKBtn"].Button.onClick.Invoke();
    }

    /// <summary>
    /// The first edit creates ChokeTexts as two empty strings. Slot 0 maps to GetChokeText(1) and
    /// slot 1 to GetChokeText(2).
    /// </summary>
    public void OnChoke1TextBtn()
    {
        if (CurrentEffect == null) { return; }

        Action<string> callback = (value) =>
        {
            if (CurrentEffect.ChokeTexts == null)
            {
                CurrentEffect.ChokeTexts = new List<string>() { string.Empty, string.Empty };
            }

            CurrentEffect.ChokeTexts[0] = value;
            ChokeTexts[0].text = value;
        };

        EditorStringArgs arg = new EditorStringArgs(CurrentEffect.GetChokeText(1), callback, TMP_InputField.LineType.MultiLineNewline);
        arg.Usage = "Battle";
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, arg);
    }

    public void OnChoke2TextBtn()
    {
        if (CurrentEffect == null) { return; }

        Action<string> callback = (value) =>
        {
            if (CurrentEffect.ChokeTexts == null)
            {
                CurrentEffect.ChokeTexts = new List<string>() { string.Empty, string.Empty };
            }

            CurrentEffect.ChokeTexts[1] = value;
            ChokeTexts[1].text = value;
        };

        EditorStringArgs arg = new EditorStringArgs(CurrentEffect.GetChokeText(2), callback, TMP_InputField.LineType.MultiLineNewline);
        arg.Usage = "Battle";
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, arg);
    }

    private void OnCopyBtn()
    {
        SingletonMonoBehaviour<GlobalManager>.Instance.CopiedAttackEffect = CurrentEffect.CloneObject(false);
    }

    /// <summary>
    /// Does nothing when no effect has been copied. ShowContent applies the ParentPanel rules
    /// again, so a pasted RequiredLevel, ChokeTexts or Flag may be cleared.
    /// </summary>
    private void OnPasteBtn()
    {
        if (SingletonMonoBehaviour<GlobalManager>.Instance.CopiedAttackEffect != null)
        {
            CurrentEffect = SingletonMonoBehaviour<GlobalManager>.Instance.CopiedAttackEffect.CloneObject(false);
            ShowContent();
        }
    }

    void OnCooldownDropdown(int type)
    {
        if (CurrentEffect == null) { return; }

        CurrentEffect.CooldownType = (EffectCooldownType)type;
        UpdateCooldownRoot();
    }

    /// <summary>
    /// The box is editable only for Round cooldowns. For any other type it shows "0", but Cooldown
    /// itself is not changed here.
    /// </summary>
    private void UpdateCooldownRoot()
    {
        CooldownInput.interactable = CurrentEffect.CooldownType == EffectCooldownType.Round;
        if (CooldownInput.interactable)
        {
            CooldownInput.SetTextWithoutNotify(CurrentEffect.Cooldown.ToString());
        }
        else
        {
            CooldownInput.SetTextWithoutNotify("0");
        }
    }

    void OnCooldownInputEndEdit(string value)
    {
        if (CurrentEffect == null) { return; }
        int temp;
        // 不能小于0
        if (!int.TryParse(value, out temp) || temp < 0)
        {
            temp = 0;
            CooldownInput.SetTextWithoutNotify("0");
        }

        CurrentEffect.Cooldown = temp;
    }

    /// <summary>
    /// Choice 0 means no condition trigger: the stored trigger id is dropped and the probability
    /// box shows Probability. Any other choice shows the chosen trigger's name.
    /// </summary>
    void OnConditionDropdown(int type)
    {
        if (CurrentEffect == null) { return; }

        ConditionTabGroup.Switch(type);

        if (type == 0)
        {
            CurrentEffect.ConditionTrigger = null;

            ProbabilityInput.SetTextWithoutNotify(CurrentEffect.Probability.ToString());
        }
        else
        {
            UpdateConditionText();
        }
    }

    /// <summary>
    /// A failed parse gives 0, and the result is clamped to the range 0 to 1. For example, "1.5" is
    /// stored and shown as 1.
    /// </summary>
    void OnProbabilityInputEndEdit(string value)
    {
        if (CurrentEffect == null) { return; }
        float result;
        float.TryParse(value, out result);

        result = Mathf.Clamp(result, 0f, 1f);
        ProbabilityInput.SetTextWithoutNotify(result.ToString());

        CurrentEffect.Probability = result;
    }

    void UpdateConditionText()
    {
        Trigger trigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(CurrentEffect.ConditionTrigger);
        ConditionText.text = trigger?.TriggerName;
    }

    /// <summary>
    /// Picks choice 1 only when the stored trigger id resolves to a trigger. It then invokes the
    /// listener by hand so the tab switch and text update run.
    /// </summary>
    void UpdateConditionRoot()
    {
        Trigger trigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(CurrentEffect.ConditionTrigger);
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

    void OnConditionBtn()
    {
        if (CurrentEffect == null) { return; }

        Action<string> callback = (selectedTriggerID) =>
        {
            CurrentEffect.ConditionTrigger = selectedTriggerID;
            UpdateConditionText();
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.TriggerEditor, ModManager.CurModID, CurrentEffect.ConditionTrigger, callback);
    }

    /// <summary>
    /// Sets the stack type and switches its tab. For Value, the box shows the stored string if it
    /// parses to 1 or more, and "1" otherwise; the stored string is only rewritten at end of edit.
    /// For Formular, a null id becomes empty and the formula's name is shown.
    /// </summary>
    void OnStackDropdownValueChanged(int value)
    {
        if (CurrentEffect == null) { return; }

        CurrentEffect.ModifierStack.Type = (VariableValueType)value;
        StackEditTabGroup.Switch(value);

        switch ((VariableValueType)value)
        {
            case VariableValueType.Value:
                int num;
                if (string.IsNullOrEmpty(CurrentEffect.ModifierStack.value) || !int.TryParse(CurrentEffect.ModifierStack.value, out num) || num < 1)
                {
                    StackInput.SetTextWithoutNotify("1");
                }
                else
                {
                    StackInput.SetTextWithoutNotify(CurrentEffect.ModifierStack.value);
                }
                break;
            case VariableValueType.Formular:
                if (CurrentEffect.ModifierStack.value == null)
                {
                    CurrentEffect.ModifierStack.value = string.Empty;
                }

                StackText.text = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(CurrentEffect.ModifierStack.value)?.Name;
                break;
        }
    }

    /// <summary>
    /// For Value, the stored string is passed through OnEndEditValue, which clamps it, shows it and
    /// stores it again. For Formular, a null id becomes empty and the formula's name is shown.
    /// </summary>
    void OnValueDropdownValueChanged(int value)
    {
        if (CurrentEffect == null) { return; }

        CurrentEffect.EffectValue.Type = (VariableValueType)value;
        ValueEditTabGroup.Switch(value);

        switch ((VariableValueType)value)
        {
            case VariableValueType.Value:
                OnEndEditValue(CurrentEffect.EffectValue.value);
                break;
            case VariableValueType.Formular:
                if(CurrentEffect.EffectValue.value == null)
                {
                    CurrentEffect.EffectValue.value = string.Empty;
                }

                ValueText.text = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(CurrentEffect.EffectValue.value)?.Name;
                break;
        }
    }

    /// <summary>
    /// Shows "Name(ID)" for a known modifier and nothing when the lookup fails.
    /// </summary>
    private void UpdateModifierText()
    {
        ModifierInfo info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(CurrentEffect.ModifierID);
        if (info != null)
        {
            ModifierNameText.text = Singleton<LocalizationManager>.Instance.Format("{0}({1})", info.GetText("Name"), info.ID);
        }
        else
        {
            ModifierNameText.text = string.Empty;
        }
    }

    private void UpdateActionText()
    {
        Trigger trigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(CurrentEffect.ActionTrigger);
        ActionTriggerButton.SetText(trigger?.TriggerName);
    }

    /// <summary>
    /// Matches rows to flags by position, relying on the enum order used in Init, and sets each
    /// toggle without notify so the flags are not written again.
    /// </summary>
    private void UpdateRequireResultList()
    {
        int index = 0;
        var array = Enum.GetValues(typeof(BattleActionResult));
        foreach (BattleActionResult item in array)
        {
            var container = mContainer[RequireResultList.GetItem(index++)];
            container.Toggle.SetIsOnWithoutNotify(CurrentEffect.OptionalResult.CheckFlag(item));
        }
    }
}
