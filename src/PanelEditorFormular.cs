/*
 * Edits a formula through a panel. Show stores the given or newly created formula and works on a
 * clone of it. Each button appends an item through Formular.Add, and each click on an item's link
 * opens a sub-editor whose callback writes back into that item. After every change
 * UpdateFormularInfo rebuilds the displayed text. Hide clears all three references, so the
 * handlers depend on Show having run first.
 */
using System;
using System.Text;
using TMPro;
using UnityEngine.EventSystems;
using Custom;
using Custom.Distribution;

/// <summary>
/// Formula editor: edits a clone of the given formula so Revert and Close discard changes, and only
/// OK hands the clone to the callback.
/// </summary>
public class PanelEditorFormular : PanelBase
{
    /// <summary>
    /// Each item is rendered as an underlined link whose ID is its position in NifixStack, which
    /// OnFormularTextClick parses back.
    /// </summary>
    private readonly string itemFormat = "<link={0}><u>{1}</u></link>";

    /// <summary>
    /// Label that shows the formula as links; Init gives its HandleHyperLink the handler that turns
    /// a clicked link back into an item.
    /// </summary>
    public TextMeshProUGUI mFormularText;

    /// <summary>
    /// The working copy that every edit handler changes; it is null between Hide and the next Show.
    /// </summary>
    public Formular mFormular;

    /// <summary>
    /// The formula passed to Show, or one created there; this panel never modifies it, and Revert
    /// re-clones from it.
    /// </summary>
    public Formular mFormularRef;
    /// <summary>
    /// Receives the working copy on OK; if Show was given a null callback, OK only closes the
    /// panel.
    /// </summary>
    private Action<Formular> mCallback;

    public override void Init(params object[] args)
    {
        mFormularText = mContainer["FormularText"].TextMeshProUGUI;
        // The hyperlink component reports the mouse button and the link ID written by itemFormat.
        mFormularText.transform.GetComponent<HandleHyperLink>().onClick = OnFormularTextClick;

        mContainer["NameInputField"].SetInputFieldOnEndEdit(OnNameInputField);

        mContainer["ClearBtn"].SetButtonOnClick(OnClearBtnClick);
        mContainer["BackspaceBtn"].SetButtonOnClick(OnBackspaceBtnClick);
        mContainer["ConstantBtn"].SetButtonOnClick(OnConstantBtnClick);
        mContainer["FloatFunctionBtn"].SetButtonOnClick(OnFloatFunctionBtnClick);
        mContainer["IntFunctionBtn"].SetButtonOnClick(OnIntFunctionBtnClick);
        mContainer["IntVariableBtn"].SetButtonOnClick(OnIntVariableBtn);
        mContainer["FloatVariableBtn"].SetButtonOnClick(OnFloatVariableBtn);
        mContainer["LeftParenthesisBtn"].SetButtonOnClick(OnLeftParenthesisBtnClick);
        mContainer["RightParenthesisBtn"].SetButtonOnClick(OnRightParenthesisBtnClick);
        mContainer["AddBtn"].SetButtonOnClick(OnAddBtnClick);
        mContainer["SubtractBtn"].SetButtonOnClick(OnSubtractBtnClick);
        mContainer["MultipleBtn"].SetButtonOnClick(OnMultipleBtnClick);
        mContainer["DivideBtn"].SetButtonOnClick(OnDivideBtnClick);
        mContainer["OKBtn"].SetButtonOnClick(OnOKBtnClick);
        mContainer["RevertBtn"].SetButtonOnClick(OnRevertBtnClick);
        mContainer["CloseBtn"].SetButtonOnClick(OnCloseBtnClick);
    }

    public override void UnInit()
    {
    }

    public override void Show(params object[] args)
    {
        // args[0] may be null, in which case a new formula is edited; args[1] must be an
        // Action<Formular>.
        mFormularRef = args[0] as Formular;
        if (mFormularRef == null)
        {
            // With no formula supplied, a fresh one from FormularModel is edited, and OK hands
            // that new formula to the callback.
            mFormularRef = FormularModel.Instance.CreateFormular();
        }

        // Working on a copy keeps mFormularRef unchanged for Revert.
        mFormular = mFormularRef.CloneObject();
        // A non-null args[1] of any other delegate type makes this cast throw before the text is
        // drawn.
        mCallback = (Action<Formular>)args[1];

        UpdateFormularInfo();
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // Clearing these makes the next Show depend only on its own arguments.
        mFormular = null;
        mFormularRef = null;
        mCallback = null;
    }

    private void UpdateFormularInfo() 
    {
        // The pooled builder is recycled below even when mFormular is null, in which case the
        // label keeps its old text.
        StringBuilder sb = Util.GetStringBuilder();
        if (mFormular != null)
        {
            mContainer["NameInputField"].InputField.text = mFormular.Name;
            // Items are shown in NifixStack order, the order the user entered them.
            for (int i = 0; i < mFormular.NifixStack.Count; i++)
            {
                int itemIndex = mFormular.NifixStack[i];
                FormularItem item = mFormular.GetItem(itemIndex);
                // The link ID is the position i, not the item index. For example, with NifixStack
                // [2, 0, 1], the first link has ID 0 and shows item 2. So a click maps back
                // through NifixStack[0].
                string text = LocalizationManager.Instance.Format(itemFormat, i , item.ToDesc());
                sb.Append(text);

                // 加一个空格方便区分
                if (i != mFormular.NifixStack.Count -1)
                {
                    sb.Append(" ");
                }
            }

            // The whole label is replaced, so links from an earlier, longer formula cannot remain.
            mFormularText.text = sb.ToString();
        }
        Util.RecycleStringBuiler(sb);
    }

    public void OnCloseBtnClick()
    {
        UIManager.Instance.Close(this);
    }

    public void OnOKBtnClick() {
        // The clone is passed, never mFormularRef, so the caller decides whether to replace its
        // original.
        mCallback?.Invoke(mFormular);
        UIManager.Instance.Close(this);
    }

    public void OnRevertBtnClick()
    {
        // A new clone is made because the previous working copy may already hold edits.
        mFormular = mFormularRef.CloneObject();
        UpdateFormularInfo();
    }

    private void OnFormularTextClick(PointerEventData.InputButton inputButton, string linkID)
    {
        // The link ID is always an index written by UpdateFormularInfo; the count check guards
        // against a text refresh that shortened the formula.
        int order = int.Parse(linkID);
        if (mFormular.NifixStack.Count > order)
        {
            int itemIndex = mFormular.NifixStack[order];
            FormularItem item = mFormular.GetItem(itemIndex);
            // Only left clicks act on an item; other mouse buttons are ignored.
            if (inputButton == PointerEventData.InputButton.Left)
            {
                if (item.Type == (int)FormularItemType.Symbol)
                {
                    // Symbols 4 and 5 are the parentheses, which cannot be swapped for another
                    // operator; the other symbols can be changed.
                    if (item.Symbol != 4 && item.Symbol != 5)
                    {
                        // The callback captures the item object itself, so assigning Symbol
                        // changes the working copy in place.
                        Action<int> callback = (int newSymbol) =>
                        {
                            item.Symbol = newSymbol;
                            // After any value or operator change the postfix form is rebuilt
                            // before redrawing.
                            mFormular.UpdatePostExpression();
                            UpdateFormularInfo();
                        };
                        // The enum editor lists FormularSymbolType values and returns the chosen
                        // one as an int.
                        UIManager.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(FormularSymbolType), callback);
                    }
                }
                else if (item.Type == (int)FormularItemType.Function || item.Type == (int)FormularItemType.IntFunction)
                {
                    // Both float and int function items look up their configuration by the
                    // function's FuncType.
                    FunctionConfig cfg = FunctionModel.Instance.GetFunctionConfig(item.Function.FuncType);
                    if (cfg != null)
                    {
                        Action<CustomFunction> callback = (CustomFunction newVariable) =>
                        {
                            // A null result from the trigger settings panel leaves the existing
                            // function unchanged.
                            if (newVariable != null)
                            {
                                item.Function = newVariable;
                                mFormular.UpdatePostExpression();
                                UpdateFormularInfo();
                            }
                        };

                        UIManager.Instance.Open(PanelEnum.TriggerSetting, item.Function, callback);
                    }
                    else
                    {
                        // A function item whose type has no config is turned into a constant 0 and
                        // edited as a number.
                        item.Type = (int)FormularItemType.Constant;
                        item.Value = 0;
                        item.Function = null;

                        Action<float> callback = (float newValue) =>
                        {
                            item.Value = newValue;
                            mFormular.UpdatePostExpression();
                            UpdateFormularInfo();
                        };

                        // After the conversion above, the float editor opens with the item's new
                        // value of 0.
                        UIManager.Instance.OpenUnique(PanelEnum.EditorFloat, item.Value, callback);
                    }
                }
                else if (item.Type == (int)FormularItemType.IntVariable)
                {
                    Action<string> cb = (value) =>
                    {
                        // Variable changes only swap the ID, so the postfix form is not rebuilt
                        // here.
                        item.VariableID = value;
                        UpdateFormularInfo();
                    };
                    // The picker preselects the item's current variable and is scoped to the mod
                    // being edited, or to 0 when none is.
                    PanelSelectTriggerVariable.SetArgs(ModManager.CurInEditMod?.Id ?? 0, item.VariableID, cb, null);
                    // Only Int variables are offered, so an IntVariable item keeps its value type.
                    PanelSelectTriggerVariable.AddFilterType((int)TriggerVariableValueType.Int);
                    UIManager.Instance.OpenUnique(PanelEnum.SelectTriggerVariable);
                }
                else if (item.Type == (int)FormularItemType.FloatVariable)
                {
                    Action<string> cb = (value) =>
                    {
                        item.VariableID = value;
                        UpdateFormularInfo();
                    };
                    PanelSelectTriggerVariable.SetArgs(ModManager.CurInEditMod?.Id ?? 0, item.VariableID, cb, null);
                    // Same as the int case, but the picker offers only Float variables.
                    PanelSelectTriggerVariable.AddFilterType((int)TriggerVariableValueType.Float);
                    UIManager.Instance.OpenUnique(PanelEnum.SelectTriggerVariable);
                }
                else
                {
                    // Constants, and any type not matched above, are edited as a float value.
                    Action<float> callback = (float newValue) =>
                    {
                        item.Value = newValue;
                        mFormular.UpdatePostExpression();
                        UpdateFormularInfo();
                    };

                    UIManager.Instance.OpenUnique(PanelEnum.EditorFloat, item.Value, callback);
                }

            }
        }
    }


    private void OnNameInputField(string content)
    {
        // The name is written only to the working copy; Revert restores the original name.
        mFormular.Name = content;
    }

    private void OnClearBtnClick()
    {
        // Clear runs Formular.Init on the working copy only, so Revert can still bring back the
        // original.
        mFormular.Init();
        UpdateFormularInfo();
    }

    private void OnBackspaceBtnClick()
    {
        // Redrawing after Backspace keeps the link indices in step with the shortened NifixStack.
        mFormular.Backspace();
        UpdateFormularInfo();
    }

    private void OnConstantBtnClick()
    {
        // A constant starts at 0; clicking its link opens the float editor to set it.
        mFormular.Add(FormularItemType.Constant, 0f);
        UpdateFormularInfo();
    }

    private void OnFloatFunctionBtnClick()
    {
        // A new function item starts with the value 0. Clicking it opens its function settings, or
        // turns it into a constant if its type has no configuration.
        mFormular.Add(FormularItemType.Function, 0);
        UpdateFormularInfo();
    }

    private void OnIntFunctionBtnClick()
    {
        mFormular.Add(FormularItemType.IntFunction, 0);
        UpdateFormularInfo();
    }

    private void OnIntVariableBtn()
    {
        // Until the picker calls this back, no item is added.
        Action<string> cb = (value) =>
        {
            mFormular.Add(FormularItemType.IntVariable, value);
            UpdateFormularInfo();
        };
        // The variable item is only added once a variable is picked, so cancelling the picker
        // leaves the formula unchanged.
        PanelSelectTriggerVariable.SetArgs(ModManager.CurInEditMod?.Id ?? 0, null, cb, null);
        PanelSelectTriggerVariable.AddFilterType((int)TriggerVariableValueType.Int);
        UIManager.Instance.OpenUnique(PanelEnum.SelectTriggerVariable);
    }

    private void OnFloatVariableBtn()
    {
        Action<string> cb = (value) =>
        {
            mFormular.Add(FormularItemType.FloatVariable, value);
            UpdateFormularInfo();
        };
        // Identical to the int button except for the Float filter.
        PanelSelectTriggerVariable.SetArgs(ModManager.CurInEditMod?.Id ?? 0, null, cb, null);
        PanelSelectTriggerVariable.AddFilterType((int)TriggerVariableValueType.Float);
        UIManager.Instance.OpenUnique(PanelEnum.SelectTriggerVariable);
    }

    private void OnLeftParenthesisBtnClick()
    {
        // Symbol codes: 0 add, 1 subtract, 2 multiply, 3 divide, 4 left and 5 right parenthesis.
        mFormular.Add(FormularItemType.Symbol, 4);
        UpdateFormularInfo();
    }

    private void OnRightParenthesisBtnClick()
    {
        // The right parenthesis uses code 5; it is excluded from the symbol swap on click, just
        // like code 4.
        mFormular.Add(FormularItemType.Symbol, 5);
        UpdateFormularInfo();
    }

    private void OnAddBtnClick()
    {
        // Operator codes are appended as plain symbols; UpdateFormularInfo redraws them as links.
        mFormular.Add(FormularItemType.Symbol, 0);
        UpdateFormularInfo();
    }

    private void OnSubtractBtnClick()
    {
        mFormular.Add(FormularItemType.Symbol, 1);
        UpdateFormularInfo();
    }

    private void OnMultipleBtnClick()
    {
        mFormular.Add(FormularItemType.Symbol, 2);
        UpdateFormularInfo();
    }

    private void OnDivideBtnClick()
    {
        mFormular.Add(FormularItemType.Symbol, 3);
        UpdateFormularInfo();
    }

    /// <summary>
    /// Confirming the panel takes the same path as the OK button: the callback gets the working
    /// copy, and the panel closes.
    /// </summary>
    public override void OnConfirm()
    {
        OnOKBtnClick();
    }

}
