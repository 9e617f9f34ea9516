/*
 * Edits an effect-over-time record in a modal panel. Show copies the caller's effect field by
 * field into a working Effect that the panel keeps, then sets the widgets without firing their
 * listeners. Init wires listeners that write each widget change straight into that working Effect,
 * sometimes opening a picker panel whose callback fills in a field and its label. The toggle
 * handlers keep Cumulate from being on together with Percent or Stack. UpdateButtons enables the
 * damage-type and injury buttons only for HP effects marked negative. Confirm hands the working
 * Effect to the callback and closes.
 */
using System;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelEditorEffectOverTime : PanelBase
{
    public Toggle HPToggle;
    
    public Toggle MPToggle;
    
    public Toggle PercentToggle;
    
    public Toggle NegativeToggle;
    
    public Toggle CumulateToggle;
    
    public Toggle StackToggle;
    
    public Toggle TurnStartToggle;
    
    public Toggle TurnEndToggle;
    
    public Dropdown TypeDropdown;
    
    public InputField ValueInput;
    
    /// <summary>
    /// Created on the first Show and reused on every later Show, so the callback always receives
    /// this same instance.
    /// </summary>
    private EffectOverTime Effect;

    private Action<EffectOverTime> Callback;

    public override void Init(params object[] args)
    {
        // Only TurnStartToggle has a listener; its off state is read as "effect on turn end", so
        // TurnEndToggle needs no handler of its own.
        TurnStartToggle.onValueChanged.AddListener(delegate(bool isOn) {
            if (isOn)
            {
                Effect.EffectOnTurnEnd = false;
            }
            else
            {
                Effect.EffectOnTurnEnd = true;
            }
        });
        // EffectFlag 0 means HP and 1 means MP; turning HP off is the only path that sets 1, and
        // the button state is recomputed because it depends on the flag.
        HPToggle.onValueChanged.AddListener(delegate(bool isOn) {
            if (isOn)
            {
                Effect.EffectFlag = 0;
            }
            else
            {
                Effect.EffectFlag = 1;
            }
            UpdateButtons();
        });
        // The dropdown index is cast straight to VariableValueType, so the option order must match
        // the enum order.
        TypeDropdown.onValueChanged.AddListener(delegate(int value) {
            Effect.Value.Type = (VariableValueType)value;
            ShowValueRoot();
        });
        // TryParse leaves 0 when parsing fails, so "abc" or "-3" become "1", while "2.5" is kept.
        // The raw text is stored, not the parsed float.
        ValueInput.onEndEdit.AddListener(delegate(string text) {
            float value;
            float.TryParse(text, out value);
            if (value <= 0)
            {
                value = 1f;
                ValueInput.text = text = "1";
            }
            Effect.Value.value = text;
        });
        // The formula picker is opened with the current formula id, and the id it sends back
        // replaces Value.value.
        mContainer["root/Content/Value/ValueRoot/FormularIDBtn"].SetButtonOnClick(delegate() {
            Action<string> callback = delegate(string formularID) {
                Effect.Value.value = formularID;
                ShowValueRoot();
            };
            SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorFormularList, Effect.Value.value, callback);
        });
        mContainer["InjuryBtn"].SetButtonOnClick(delegate() {
            Action<string> callback = delegate(string value) {
                Effect.InjuryID = value;
                // The label uses a null-conditional, so an id with no injury info sets the text to
                // null instead of throwing.
                mContainer["InjuryText"].TextMeshProUGUI.text = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(Effect.InjuryID)?.GetName();
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectInjury, callback);
        });
        mContainer["DamageTypeBtn"].SetButtonOnClick(delegate() {
            Action<int> callback = delegate(int value) {
                Effect.DamageType = (BattleDamageType)value;
                mContainer["DamageType"].TextMeshProUGUI.text = Effect.DamageType.ToChinese();
            };
            // The enum picker returns an int, which is cast back to BattleDamageType before its
            // label is updated.
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(BattleDamageType), callback);
        });
        PercentToggle.onValueChanged.AddListener(OnPercentToggle);
        NegativeToggle.onValueChanged.AddListener(OnNegativeToggle);
        CumulateToggle.onValueChanged.AddListener(OnCumulateToggle);
        StackToggle.onValueChanged.AddListener(OnStackToggle);
        mContainer["OKButton"].SetButtonOnClick(OnConfirm);
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }
    
    public override void Show(params object[] args)
    {
        // Fields are copied instead of keeping sEffect, so edits never touch the caller's object;
        // only OnConfirm hands a result back.
        var sEffect = args[0] as EffectOverTime;
        Callback = args[1] as Action<EffectOverTime>;
        if (Effect == null)
        {
            Effect = new EffectOverTime { Value = new VariableValue() };
        }
        Effect.EffectFlag = sEffect.EffectFlag;
        Effect.Cumulate = sEffect.Cumulate;
        Effect.IsNegative = sEffect.IsNegative;
        Effect.DamageType = sEffect.DamageType;
        Effect.InjuryID = sEffect.InjuryID;
        Effect.IsPercentage = sEffect.IsPercentage;
        Effect.IsStack = sEffect.IsStack;
        Effect.EffectOnTurnEnd = sEffect.EffectOnTurnEnd;
        Effect.Value.Type = sEffect.Value.Type;
        Effect.Value.value = sEffect.Value.value;
        // Only the toggle that should be on is set; turning the other one off is left to the
        // widgets.
        if (Effect.EffectFlag == 0)
        {
            HPToggle.SetIsOnWithoutNotify(true);
        }
        else
        {
            MPToggle.SetIsOnWithoutNotify(true);
        }
        if (Effect.EffectOnTurnEnd)
        {
            TurnEndToggle.SetIsOnWithoutNotify(true);
        }
        else
        {
            TurnStartToggle.SetIsOnWithoutNotify(true);
        }
        // The WithoutNotify setters keep the Init listeners from firing, so they cannot overwrite
        // the freshly copied fields or clear Cumulate.
        PercentToggle.SetIsOnWithoutNotify(Effect.IsPercentage);
        NegativeToggle.SetIsOnWithoutNotify(Effect.IsNegative);
        CumulateToggle.SetIsOnWithoutNotify(Effect.Cumulate);
        StackToggle.SetIsOnWithoutNotify(Effect.IsStack);
        TypeDropdown.SetValueWithoutNotify((int)Effect.Value.Type);
        ShowValueRoot();
        UpdateButtons();
        mContainer["InjuryText"].TextMeshProUGUI.text = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(Effect.InjuryID)?.GetName();
        mContainer["DamageType"].TextMeshProUGUI.text = Effect.DamageType.ToChinese();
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

    public override void OnConfirm()
    {
        Callback(Effect);
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    /// <summary>
    /// Switch uses the dropdown index to show the matching child. A plain value fills the input
    /// field, and any other type shows the formula name for the id in Value.value.
    /// </summary>
    private void ShowValueRoot()
    {
        mContainer["ValueRoot"].Switch(TypeDropdown.value);
        if (Effect.Value.Type == VariableValueType.Value)
        {
            mContainer["root/Content/Value/ValueRoot/InputField"].InputField.text = Effect.Value.value;
        }
        else
        {
            mContainer["root/Content/Value/ValueRoot/FormularIDBtn/FormularIDText"].TextMeshProUGUI.text =
                SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(Effect.Value.value)?.Name;
        }
    }

    /// <summary>
    /// Both buttons share one rule: damage type and injury apply only to an HP effect marked
    /// negative.
    /// </summary>
    private void UpdateButtons()
    {
        mContainer["DamageTypeBtn"].Button.interactable = Effect.EffectFlag == 0 && Effect.IsNegative;
        mContainer["InjuryBtn"].Button.interactable = Effect.EffectFlag == 0 && Effect.IsNegative;
    }

    private void OnPercentToggle(bool isOn)
    {
        Effect.IsPercentage = isOn;
        if (isOn)
        {
            // Percent and Cumulate exclude each other, while Percent and Stack may both be on.
            Effect.Cumulate = false;
            CumulateToggle.SetIsOnWithoutNotify(false);
        }
    }

    private void OnNegativeToggle(bool isOn)
    {
        Effect.IsNegative = isOn;
        UpdateButtons();
    }

    private void OnCumulateToggle(bool isOn)
    {
        Effect.Cumulate = isOn;
        if (isOn)
        {
            // Turning Cumulate on clears both Stack and Percent in the data and in the widgets,
            // without notifying their handlers.
            Effect.IsStack = false;
            Effect.IsPercentage = false;
            StackToggle.SetIsOnWithoutNotify(false);
            PercentToggle.SetIsOnWithoutNotify(false);
        }
    }

    private void OnStackToggle(bool isOn)
    {
        Effect.IsStack = isOn;
        if (isOn)
        {
            // Mirrors OnPercentToggle: Stack also excludes Cumulate.
            Effect.Cumulate = false;
            CumulateToggle.SetIsOnWithoutNotify(false);
        }
    }
}
