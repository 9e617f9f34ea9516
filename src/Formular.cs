/*
 * Holds one editable arithmetic formula as a sequence of tokens and evaluates it to a float. Add
 * appends a token only when it may follow the previous one, stores it in FormularItemMap under a
 * sequential ID and lists that ID in NifixStack in entry order, while Backspace drops the last
 * token. After each change UpdatePostExpression rebuilds PostStack in postfix order, and Calculate
 * walks that list with a value stack, resolving functions and trigger variables at evaluation
 * time. The remaining methods rewrite IDs held in function arguments and check those functions for
 * validity.
 */
using System.Collections.Generic;
using UnityEngine;

public class Formular: IFormularIDCheck
{
    public string ID;
    public string Catalog;
    public ulong ModID;
    public string Name;
    public string SortID;
    public Dictionary<int, FormularItem> FormularItemMap;
    /// <summary>
    /// Token IDs in entry (infix) order. While tokens only enter through Add and leave through
    /// Backspace, IDs come from NextID and only the last one is removed, so NifixStack[i] equals i
    /// and the count equals NextID.
    /// </summary>
    public List<int> NifixStack;
    /// <summary>
    /// The same IDs in postfix order, rebuilt by UpdatePostExpression. Calculate reads only this
    /// list, so it must be rebuilt after every NifixStack change.
    /// </summary>
    public List<int> PostStack;
    /// <summary>
    /// ID for the next token; under the invariant above it is also the current token count.
    /// </summary>
    public int NextID;

    /// <summary>
    /// Set only by ValidateFunction: true after a function failed Validate, false after a passing
    /// run.
    /// </summary>
    [NonSerializedProperty]
    public bool NeedFix { get; private set; }

    /// <summary>
    /// Resets to an empty formula; the three collections must already be allocated, because Clear
    /// on null throws.
    /// </summary>
    public void Init()
    {
        FormularItemMap.Clear();
        NifixStack.Clear();
        PostStack.Clear();
        NextID = 0;
    }

    public FormularItem GetItem(int id)
    {
        FormularItemMap.TryGetValue(id, out FormularItem ret);
        return ret;
    }

    /// <summary>
    /// Looks a token up by its position in NifixStack and returns null when the index is past the
    /// end.
    /// </summary>
    public FormularItem GetItemByIndex(int index)
    {
        if (NifixStack.Count > index)
        {
            var id = NifixStack[index];
            return GetItem(id);
        }
        return null;
    }

    /// <summary>
    /// Appends one token only if it may follow the previous token; a rejected token is dropped
    /// silently. value must box the matching type: a float for Constant, an int symbol code for
    /// Symbol, and a string ID for either variable kind, while function kinds ignore it. Example:
    /// entering 2, +, +, 3 keeps 2 + 3, because the second + follows a symbol that is not a right
    /// parenthesis.
    /// </summary>
    public void Add(FormularItemType type, object value)
    {
        // First token: an operator (any symbol whose enum value is at or below Divide) or a right
        // parenthesis cannot open the formula; operands and a left parenthesis can.
        if (NextID == 0)
        {
            if (type == FormularItemType.Symbol)
            {
                var symbol = (int)value;
                var symbolType = (FormularSymbolType)symbol;
                if (symbolType <= FormularSymbolType.Divide || symbolType == FormularSymbolType.RightParenthesis)
                {
                    return;
                }
            }
        }
        else
        {
            // The previous token is found at position NextID - 1, which relies on NifixStack
            // holding exactly NextID entries.
            var preItem = GetItemByIndex(NextID - 1);
            switch (type)
            {
                case FormularItemType.Symbol:
                    var symbol = (int)value;
                    switch ((FormularSymbolType)symbol)
                    {
                        case FormularSymbolType.Add:
                        case FormularSymbolType.Subtract:
                        case FormularSymbolType.Multiple:
                        case FormularSymbolType.Divide:
                            // A binary operator must follow an operand or a closing parenthesis.
                            if (preItem.Type == (int)FormularItemType.Symbol)
                            {
                                if (preItem.Symbol != (int)FormularSymbolType.RightParenthesis)
                                {
                                    return;
                                }
                            }
                            break;
                        case FormularSymbolType.LeftParenthesis:
                            // A left parenthesis may only follow a symbol other than ')', such as
                            // an operator or another '('.
                            if (preItem.Type != (int)FormularItemType.Symbol)
                            {
                                return;
                            }
                            if (preItem.Symbol == (int)FormularSymbolType.RightParenthesis)
                            {
                                return;
                            }

                            break;
                        case FormularSymbolType.RightParenthesis:
                            if (preItem.Type == (int)FormularItemType.Symbol)
                            {
                                if (preItem.Symbol != (int)FormularSymbolType.RightParenthesis)
                                {
                                    return;
                                }
                            }
                            // A right parenthesis also needs an unmatched '(' already entered. For
                            // ( 2 + 3 the count is one left and zero right, so ')' is accepted; a
                            // second ')' would make the counts equal and is rejected.
                            var leftParenthesesCount = 0;
                            var rightParenthesesCount = 0;
                            foreach (var itemID in NifixStack)
                            {
                                var item = GetItem(itemID);
                                if (item.Type == (int)FormularItemType.Symbol)
                                {
                                    if (item.Symbol == (int)FormularSymbolType.LeftParenthesis)
                                    {
                                        leftParenthesesCount++;
                                    }
                                    else if (item.Symbol == (int)FormularSymbolType.RightParenthesis)
                                    {
                                        rightParenthesesCount++;
                                    }
                                }
                            }
                            if (leftParenthesesCount <= rightParenthesesCount)
                            {
                                return;
                            }
                            break;
                    }
                    break;
                case FormularItemType.Constant:
                case FormularItemType.Function:
                case FormularItemType.IntFunction:
                case FormularItemType.IntVariable:
                case FormularItemType.FloatVariable:
                    // Operands must follow an operator or '('. Two operands in a row, or an
                    // operand right after ')', are rejected.
                    if (preItem.Type != (int)FormularItemType.Symbol || preItem.Symbol == (int)FormularSymbolType.RightParenthesis)
                    {
                        return;
                    }
                    break;
            }
        }
        
        // The new token takes NextID as its ID, so IDs run 0, 1, 2 and so on in entry order.
        var item1 = new FormularItem
        {
            ID = NextID,
            Type = (int)type,
        };
        switch (type)
        {
            case FormularItemType.Constant:
                item1.Value = (float)value;
                break;
            case FormularItemType.Function:
                // Each function kind gets a fresh CustomFunction whose FuncType depends on the
                // kind, and InitArgs is called on it before use.
                item1.Function = new CustomFunction
                {
                    FuncType = "IntToFloat",
                };
                item1.Function.InitArgs();
                break;
            case FormularItemType.Symbol:
                item1.Symbol = (int)value;
                break;
            case FormularItemType.IntFunction:
                item1.Function = new CustomFunction
                {
                    FuncType = "FloatToInt",
                };
                item1.Function.InitArgs();
                break;
            case FormularItemType.IntVariable:
            case FormularItemType.FloatVariable:
                item1.VariableID = (string)value;
                break;
        }
        NifixStack.Add(item1.ID);
        FormularItemMap[item1.ID] = item1;
        NextID++;

        // Keeps PostStack in step with the changed token list.
        UpdatePostExpression();
    }

    /// <summary>
    /// Removes the newest token. Because IDs equal positions, NextID after the decrement is both
    /// the map key and the list index. Does nothing on an empty formula.
    /// </summary>
    public void Backspace()
    {
        if (NextID > 0)
        {
            NextID--;
            FormularItemMap.Remove(NextID);
            NifixStack.RemoveAt(NextID);
            UpdatePostExpression();
        }
    }

    /// <summary>
    /// Shunting-yard conversion using a pooled operator stack. Operands go straight to output and
    /// '(' is pushed. A ')' pops operators to output until its '(' is reached and discarded. An
    /// operator first pops every stacked operator of equal or higher priority, so equal priorities
    /// run left to right. Example: 2 + 3 * 4 gives 2 3 4 * +, and (2 + 3) * 4 gives 2 3 + 4 *.
    /// </summary>
    public void UpdatePostExpression()
    {
        using (StackPool<FormularItem>.Block(out var symbolStack))
        {
            PostStack.Clear();
            for (var i = 0; i < NifixStack.Count; i++)
            {
                var id = NifixStack[i];
                var item = GetItem(id);
                if (item.Type != (int)FormularItemType.Symbol)
                {
                    PostStack.Add(item.ID);
                    continue;
                }
                if (item.Symbol == (int)FormularSymbolType.LeftParenthesis)
                {
                    symbolStack.Push(item);
                    continue;
                }
                if (item.Symbol == (int)FormularSymbolType.RightParenthesis)
                {
                    while (symbolStack.Count > 0 && symbolStack.Peek().Symbol != (int)FormularSymbolType.LeftParenthesis)
                    {
                        PostStack.Add(symbolStack.Pop().ID);
                    }
                    if (symbolStack.Count > 0)
                    {
                        symbolStack.Pop();
                    }
                    continue;
                }
                // '(' has priority 0, so it stops this loop and stays stacked for its ')'.
                while (symbolStack.Count > 0 && GetSymbolPriority(item.Symbol) <= GetSymbolPriority(symbolStack.Peek().Symbol))
                {
                    PostStack.Add(symbolStack.Pop().ID);
                }
                symbolStack.Push(item);
            }
            // Whatever is still on the symbol stack goes to the end of the postfix list.
            while (symbolStack.Count > 0)
            {
                PostStack.Add(symbolStack.Pop().ID);
            }
        }
    }

    /// <summary>
    /// Add and Subtract rank 1, Multiple and Divide rank 2, '(' ranks 0 and any other value -1.
    /// </summary>
    private static int GetSymbolPriority(int symbol)
    {
        switch (symbol)
        {
            case (int)FormularSymbolType.Add:
            case (int)FormularSymbolType.Subtract:
                return 1;
            case (int)FormularSymbolType.Multiple:
            case (int)FormularSymbolType.Divide:
                return 2;
            case (int)FormularSymbolType.LeftParenthesis:
                return 0;
        }
        return -1;
    }

    /// <summary>
    /// Display text made of each token's ToDesc in entry order, separated by non-breaking spaces.
    /// It is built in a pooled StringBuilder that is handed back after use.
    /// </summary>
    public override string ToString()
    {
        var sb = Custom.Util.GetStringBuilder();
        for (int i = 0; i < NifixStack.Count; i++)
        {
            int id = NifixStack[i];
            var item = GetItem(id);
            sb.Append(item.ToDesc());
            if (i != NifixStack.Count - 1)
            {
                sb.Append("\u00A0");
            }
        }

        var ret = sb.ToString();
        Custom.Util.RecycleStringBuiler(sb);
        return ret;
    }

    /// <summary>
    /// Evaluates PostStack with a float stack: each operand is resolved and pushed, and each
    /// operator pops right then left and pushes its result. Returns the last value pushed, which is
    /// the final one for a complete expression; an empty formula returns 0. Example: postfix 2 3 4
    /// * + pushes 2, 3, 4, then 12, then 14, and returns 14.
    /// </summary>
    public float Calculate(Context context)
    {
        if (context != null)
        {
            // Puts this formula's ModID on the context before any function executes with it.
            context.CurModID = this.ModID;
        }
        Stack<float> stack = StackPool<float>.Get();
        float result = 0f;
        for (int i = 0; i < PostStack.Count; i++)
        {
            FormularItem formularItem = this.FormularItemMap[this.PostStack[i]];
            switch (formularItem.Type)
            {
                case (int)FormularItemType.Symbol:
                {
                    // Stack<float>.Pop throws when the stack is empty, so each operator needs two
                    // values beneath it. Add's ordering rules keep operators between operands.
                    float right = stack.Pop();
                    float left = stack.Pop();
                    switch (formularItem.Symbol)
                    {
                        case (int)FormularSymbolType.Subtract:
                            result = left - right;
                            break;
                        case (int)FormularSymbolType.Multiple:
                            result = right * left;
                            break;
                        case (int)FormularSymbolType.Divide:
                            // Division by zero yields 0 rather than an infinite or NaN value.
                            result = (right == 0f) ? 0f : (left / right);
                            break;
                        // Add, and any other symbol value, is treated as addition.
                        default:
                            result = right + left;
                            break;
                    }
                    break;
                }
                case (int)FormularItemType.Function:
                {
                    // Both function kinds run Execute with the context. Function reads FloatValue
                    // and IntFunction reads IntValue as a float, and the return data is handed
                    // back to FunctionModel after the read.
                    FunctionReturnData functionReturnData = formularItem.Function.Execute(context);
                    result = functionReturnData.FloatValue;
                    SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(functionReturnData);
                    break;
                }
                case (int)FormularItemType.IntFunction:
                {
                    FunctionReturnData calcData = formularItem.Function.Execute(context);
                    result = calcData.IntValue;
                    SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(calcData);
                    break;
                }
                case (int)FormularItemType.IntVariable:
                {
                    // Variables are read from TriggerModel at evaluation time; when none is found,
                    // result is not reassigned in this branch.
                    TriggerVariableData variable = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariable(formularItem.VariableID);
                    if (variable != null)
                    {
                        result = variable.IntValue;
                    }
                    break;
                }
                case (int)FormularItemType.FloatVariable:
                {
                    TriggerVariableData variable2 = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariable(formularItem.VariableID);
                    if (variable2 != null)
                    {
                        result = variable2.FloatValue;
                    }
                    break;
                }
                // Constant and any unlisted type push Value.
                default:
                    result = formularItem.Value;
                    break;
            }
            stack.Push(result);
        }
        // The stack goes back to the pool, and the return value comes from the local result rather
        // than the stack.
        StackPool<float>.Recycle(stack);
        return result;
    }

    /// <summary>
    /// Renames this formula's own ID when it equals oldID, and rewrites Formular-type arguments in
    /// every function token from oldID to newID. Returns true if anything changed, so the caller
    /// knows to save.
    /// </summary>
    public bool UpdateFormualrID(string oldID, string newID)
    {
        var replaced = false;
        if (ID.Equals(oldID))
        {
            replaced = true;
            ID = newID;
        }
        foreach (var item in FormularItemMap.Values)
        {
            if (item.Type == (int)FormularItemType.Function || item.Type == (int)FormularItemType.IntFunction)
            {
                if (item.Function.ReplaceArg(FunctionArgType.Formular, oldID, newID))
                {
                    replaced = true;
                }
            }
        }
        return replaced;
    }

    /// <summary>
    /// The same scan for ModifierInfoID arguments; the formula's own ID is left alone.
    /// </summary>
    public bool UpdateModifierID(string oldID, string newID)
    {
        var replaced = false;
        foreach (var item in FormularItemMap.Values)
        {
            if (item.Type == (int)FormularItemType.Function || item.Type == (int)FormularItemType.IntFunction)
            {
                if (item.Function.ReplaceArg(FunctionArgType.ModifierInfoID, oldID, newID))
                {
                    replaced = true;
                }
            }
        }
        return replaced;
    }

    /// <summary>
    /// Runs Validate on each token's function and stops at the first failure, recording the outcome
    /// in NeedFix. A null map, or a formula without functions, passes.
    /// </summary>
    public bool ValidateFunction()
    {
        if (FormularItemMap != null)
        {
            foreach (var kv in FormularItemMap)
            {
                if (kv.Value.Function != null)
                {
                    if (!kv.Value.Function.Validate())
                    {
                        NeedFix = true;
                        return false;
                    }
                }
            }
        }
        NeedFix = false;
        return true;
    }
}
