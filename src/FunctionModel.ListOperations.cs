/*
 * Implements trigger functions that work on lists, plus a countdown-flag read, a cached-global
 * read and float arithmetic helpers. Most list functions evaluate argument 0 once and find its
 * element type in one of two ways: from the configured return type of the inner function, or from
 * the registered type of the named trigger variable. They then pass the value to a typed worker
 * for int, float, string or object elements. The loop workers copy the list into a pooled list and
 * bind each element into the context under a key from the argument's type config. They then run
 * the actions or conditions gathered from parameter 1 and restore whatever the key held before.
 * Results come from GetReturnData and go to the caller, while each argument's own return data is
 * passed back through RecycleReturnData once it has been read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
    /// <summary>
    /// Returns one random element of the list given as argument 0. An empty list, a missing list or
    /// a type mismatch leaves the return data at its defaults.
    /// </summary>
    private FunctionReturnData GetRandomMemberFromList(CustomFunction function, Context context)
    {
        // The result object is taken from GetReturnData first and is handed to the caller at the
        // end, while argValue is the temporary that gets recycled; the two must not be confused
        // when editing this method.
        FunctionReturnData returnValueData = GetReturnData();

        FunctionArg argFunction = function.GetArg(0);
        // Argument 0 is evaluated before its kind is inspected, so the evaluation and the later
        // recycle both happen even when the kind is neither Function nor Variable and nothing is
        // picked.
        FunctionReturnData argValue = argFunction.GetValue(context);
        
        // Argument 0 is either a function call whose configured return type says the list's
        // element type, or a trigger variable whose registered type says it.
        switch ((FunctionValueType)argFunction.ValueType)
        {
            case FunctionValueType.Function:
            {
                // The null-conditional sends null to GetFunctionConfig when FunctionValue is
                // missing; a null config skips straight to the recycle and leaves the result at
                // its defaults.
                FunctionConfig argFunctionConfig = GetFunctionConfig(argFunction.FunctionValue?.FuncType);
                if (argFunctionConfig != null)
                {
                    // The inner function's configured return type, not the runtime object, decides
                    // which typed list is expected, so the config and the actual value must agree
                    // for a pick to happen.
                    FunctionArgTypeConfig argConfig = GetFunctionArgConfig(argFunctionConfig.ReturnType);
                    if (argConfig.IsList)
                    {
                        // Each case pairs the configured element type with a runtime "is" test; if
                        // the config says Int but the value is a List<float>, the pattern fails
                        // and the result keeps its defaults instead of throwing.
                        switch (argConfig.ElementType)
                        {
                            case ListElementType.Int:
                            {
                                if (argValue.ObjectValue is List<int> list && 
                                    list.Count > 0)
                                {
                                    // The count check above keeps the random pick away from empty
                                    // lists.
                                    returnValueData.IntValue = list.GetRandomValue();
                                }
                                break;
                            }
                            case ListElementType.Float:
                            {
                                if (argValue.ObjectValue is List<float> list &&
                                    list.Count > 0)
                                {
                                    returnValueData.FloatValue = list.GetRandomValue();
                                }
                                break;
                            }
                            case ListElementType.String:
                            {
                                if (argValue.ObjectValue is List<string> list &&
                                    list.Count > 0)
                                {
                                    // The element is copied into the result before argValue is
                                    // recycled at the end, so it stays readable after the recycle.
                                    returnValueData.ObjectValue = list.GetRandomValue();
                                }
                                break;
                            }
                            // Object elements go to ObjectValue without unboxing, so an int held
                            // in a List<object> reaches the caller as a boxed object, not in
                            // IntValue.
                            case ListElementType.Object:
                            {
                                if (argValue.ObjectValue is List<object> list &&
                                    list.Count > 0)
                                {
                                    returnValueData.ObjectValue = list.GetRandomValue();
                                }
                                break;
                            }
                        }
                    }
                }
                break;
            }
            case FunctionValueType.Variable:
            {
                // The variable is looked up by the name in the argument's StringValue; an unknown
                // name returns null here and skips to the recycle with default results.
                TriggerVariableInfo variableInfo = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableInfo(argFunction.StringValue);
                if (variableInfo != null)
                {
                    // The list kind comes from the variable's type info, not from the runtime
                    // object. The "is" check below must also match, or nothing is set.
                    TriggerVariableValueType variableType = (TriggerVariableValueType)SingletonMonoBehaviour<TriggerModel>.Instance.
                        mGameData.TriggerVariableTypeInfoMap[variableInfo.Type].VariableValueType;
                    
                    // Only the IntList, FloatList and StringList variable kinds are tested here;
                    // any other variable kind leaves the result at its defaults.
                    if (variableType == TriggerVariableValueType.IntList)
                    {
                        if (argValue.ObjectValue is List<int> list && list.Count > 0)
                        {
                            returnValueData.IntValue = list.GetRandomValue();
                        }
                    }
                    else if (variableType == TriggerVariableValueType.FloatList)
                    {
                        if (argValue.ObjectValue is List<float> list && list.Count > 0)
                        {
                            returnValueData.FloatValue = list.GetRandomValue();
                        }
                    }
                    else if (variableType == TriggerVariableValueType.StringList)
                    {
                        if (argValue.ObjectValue is List<string> list && list.Count > 0)
                        {
                            returnValueData.ObjectValue = list.GetRandomValue();
                        }
                    }
                }
                break;
            }
        }
        
        // The argument's data is recycled on every path, including when no element was picked.
        RecycleReturnData(argValue);
        return returnValueData;
    }


    /// <summary>
    /// Returns the element at the index given in argument 1. An index outside 0 to Count-1 leaves
    /// the result at its defaults instead of throwing; for example, index 3 on a 3-element list
    /// returns the default.
    /// </summary>
    private FunctionReturnData GetMemberFromListByIndex(CustomFunction function, Context context)
    {
        // Same ownership split as GetRandomMemberFromList: the result from GetReturnData goes to
        // the caller and argValue is recycled before returning.
        FunctionReturnData returnValueData = GetReturnData();
        
        FunctionArg argFunction = function.GetArg(0);
        FunctionReturnData argValue = argFunction.GetValue(context);

        // The dispatch mirrors GetRandomMemberFromList, with a function argument giving its
        // element type through its config and a variable giving it through its registered type;
        // only the element read differs.
        switch ((FunctionValueType)argFunction.ValueType)
        {
            case FunctionValueType.Function:
            {
                FunctionConfig argFunctionConfig = GetFunctionConfig(argFunction.FunctionValue?.FuncType);
                if (argFunctionConfig != null)
                {
                    FunctionArgTypeConfig argConfig = GetFunctionArgConfig(argFunctionConfig.ReturnType);
                    if (argConfig.IsList)
                    {
                        // The index is read only once the list type is known, so argument 1 is not
                        // evaluated for non-list arguments.
                        int index = GetArgIntValue(function, 1, context);

                        switch (argConfig.ElementType)
                        {
                            case ListElementType.Int:
                            {
                                // Both bounds are tested before indexing: on a 3-element list,
                                // index -1 fails the first test, index 3 fails Count > index, and
                                // 0, 1 or 2 reads an element, so List's indexer never throws here.
                                if (argValue.ObjectValue is List<int> list &&
                                    index >= 0 && list.Count > index)
                                {
                                    returnValueData.IntValue = list[index];
                                }
                                break;
                            }
                            case ListElementType.Float:
                            {
                                if (argValue.ObjectValue is List<float> list &&
                                    index >= 0 && list.Count > index)
                                {
                                    returnValueData.FloatValue = list[index];
                                }
                                break;
                            }
                            case ListElementType.String:
                            {
                                if (argValue.ObjectValue is List<string> list &&
                                    index >= 0 && list.Count > index)
                                {
                                    returnValueData.ObjectValue = list[index];
                                }
                                break;
                            }
                            case ListElementType.Object:
                            {
                                if (argValue.ObjectValue is List<object> list &&
                                    index >= 0 && list.Count > index)
                                {
                                    // As with random picks, object elements are stored as they are
                                    // in ObjectValue, with no unboxing into IntValue or
                                    // FloatValue.
                                    returnValueData.ObjectValue = list[index];
                                }
                                break;
                            }
                        }
                    }
                }
                break;
            }
            case FunctionValueType.Variable:
            {
                TriggerVariableInfo variableInfo = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableInfo(argFunction.StringValue);
                if (variableInfo != null)
                {
                    // The index is read only after the variable is found, so argument 1 is not
                    // evaluated otherwise.
                    int index = GetArgIntValue(function, 1, context);
                    
                    TriggerVariableValueType variableType = (TriggerVariableValueType)SingletonMonoBehaviour<TriggerModel>.Instance.
                        mGameData.TriggerVariableTypeInfoMap[variableInfo.Type].VariableValueType;
                    
                    if (variableType == TriggerVariableValueType.IntList)
                    {
                        // The variable branch uses the same bounds rule as the function branch, so
                        // a negative or too-large index gives defaults rather than an exception.
                        if (argValue.ObjectValue is List<int> list &&
                            index >= 0 && list.Count > index)
                        {
                            returnValueData.IntValue = list[index];
                        }
                    }
                    else if (variableType == TriggerVariableValueType.FloatList)
                    {
                        if (argValue.ObjectValue is List<float> list &&
                            index >= 0 && list.Count > index)
                        {
                            returnValueData.FloatValue = list[index];
                        }
                    }
                    else if (variableType == TriggerVariableValueType.StringList)
                    {
                        if (argValue.ObjectValue is List<string> list &&
                            index >= 0 && list.Count > index)
                        {
                            returnValueData.ObjectValue = list[index];
                        }
                    }
                }
                break;
            }
        }
        
        // The element has already been copied into returnValueData, so recycling argValue here
        // does not affect what the caller reads.
        RecycleReturnData(argValue);
        return returnValueData;
    }
    
    
    /// <summary>
    /// Typed worker for ForListDoAction. argConfig supplies the context key, ElementFilterType,
    /// under which each element is exposed to the actions in parameter 1.
    /// </summary>
    private void ForListDoAction_Int(CustomFunction function, Context context, FunctionReturnData argValue, FunctionArgTypeConfig argConfig)
    {
        // "as" yields null both for a missing value and for a list of another element type, and
        // the check below treats those the same as an empty list.
        List<int> list = argValue.ObjectValue as List<int>;

        if (list == null ||
            list.Count == 0)
        {
            return;
        }

        // The elements are copied into a pooled list first, so actions that add to or remove from
        // the source list during the loop do not break the foreach over it.
        List<int> tempList = ListPool<int>.Get();
        tempList.AddRange(list);
        
        List<FunctionArg> argList = ListPool<FunctionArg>.Get();
        // argList receives the arguments grouped under parameter index 1; these are the actions
        // LoopAction runs once per element.
        function.GetArgListByParamIndex(1, argList);
        
        // Any value already held under this key, for example from an enclosing loop, is saved here
        // and restored after the loop, so nested loops leave the outer element in place.
        bool hasArg = context.TryGetIntArg(argConfig.ElementFilterType, out int index);

        // Because the loop walks the copy, elements that the actions add to the source list are
        // not visited, and elements they remove are still visited, since tempList was fixed before
        // the loop began.
        foreach (int value in tempList)
        {
            context.SetIntArg(argConfig.ElementFilterType, value);
            // The loop stops early when LoopAction returns false. The key is still restored below
            // either way.
            if (!LoopAction(argList, context))
            {
                break;
            }
        }

        // The saved value is put back, or the key is removed if none existed before, so the
        // current element never leaks out of the loop.
        if (hasArg)
        {
            context.SetIntArg(argConfig.ElementFilterType, index);
        }
        else
        {
            context.RemoveIntArg(argConfig.ElementFilterType);
        }
        
        // Both pooled lists are returned on every path past the empty check. The early return
        // above takes nothing from the pools.
        ListPool<int>.Recycle(tempList);
        ListPool<FunctionArg>.Recycle(argList);
    }

    /// <summary>
    /// Float counterpart of ForListDoAction_Int, with the same copy, bind, restore and recycle
    /// steps through the float context accessors; the saved local is named index but holds the
    /// previous float bound to the key.
    /// </summary>
    private void ForListDoAction_Float(CustomFunction function, Context context, FunctionReturnData argValue, FunctionArgTypeConfig argConfig)
    {
        List<float> list = argValue.ObjectValue as List<float>;

        if (list == null ||
            list.Count == 0)
        {
            return;
        }
        
        List<float> tempList = ListPool<float>.Get();
        tempList.AddRange(list);
        
        List<FunctionArg> argList = ListPool<FunctionArg>.Get();
        function.GetArgListByParamIndex(1, argList);
        
        // The previous float under the key is captured before the first SetFloatArg overwrites it,
        // so a loop nested inside another float loop restores the outer element afterwards.
        bool hasArg = context.TryGetFloatArg(argConfig.ElementFilterType, out float index);

        foreach (float value in tempList)
        {
            context.SetFloatArg(argConfig.ElementFilterType, value);
            if (!LoopAction(argList, context))
            {
                break;
            }
        }

        if (hasArg)
        {
            context.SetFloatArg(argConfig.ElementFilterType, index);
        }
        else
        {
            context.RemoveFloatArg(argConfig.ElementFilterType);
        }
        
        ListPool<float>.Recycle(tempList);
        ListPool<FunctionArg>.Recycle(argList);
    }

    /// <summary>
    /// String counterpart of the int worker; strings are stored through the context's object
    /// accessors and read back as string.
    /// </summary>
    private void ForListDoAction_String(CustomFunction function, Context context, FunctionReturnData argValue, FunctionArgTypeConfig argConfig)
    {
        List<string> list = argValue.ObjectValue as List<string>;

        if (list == null ||
            list.Count == 0)
        {
            return;
        }

        List<string> tempList = ListPool<string>.Get();
        tempList.AddRange(list);
        
        List<FunctionArg> argList = ListPool<FunctionArg>.Get();
        function.GetArgListByParamIndex(1, argList);
        
        // The previous object-typed value under the key is saved as a string here, and it is put
        // back with SetObjectArg after the loop.
        bool hasArg = context.TryGetObjectArg(argConfig.ElementFilterType, out string index);

        foreach (string value in tempList)
        {
            context.SetObjectArg(argConfig.ElementFilterType, value);
            if (!LoopAction(argList, context))
            {
                break;
            }
        }
        
        if (hasArg)
        {
            context.SetObjectArg(argConfig.ElementFilterType, index);
        }
        else
        {
            context.RemoveObjectArg(argConfig.ElementFilterType);
        }
        
        ListPool<string>.Recycle(tempList);
        ListPool<FunctionArg>.Recycle(argList);
    }
    
    /// <summary>
    /// Object counterpart of the other workers. Only the function-config path of ForListDoAction
    /// calls it, because the variable path dispatches just int, float and string lists.
    /// </summary>
    private void ForListDoAction_Object(CustomFunction function, Context context, FunctionReturnData argValue, FunctionArgTypeConfig argConfig)
    {
        List<object> list = argValue.ObjectValue as List<object>;
        if (list == null ||
            list.Count == 0)
        {
            return;
        }
        
        List<object> tempList = ListPool<object>.Get();
        tempList.AddRange(list);
        
        List<FunctionArg> argList = ListPool<FunctionArg>.Get();
        function.GetArgListByParamIndex(1, argList);
        
        bool hasArg = context.TryGetObjectArg(argConfig.ElementFilterType, out object index);

        foreach (object value in tempList)
        {
            // Each element replaces the previous one under the key before LoopAction runs, so the
            // actions always see the element of the current pass.
            context.SetObjectArg(argConfig.ElementFilterType, value);
            if (!LoopAction(argList, context))
            {
                break;
            }
        }
        
        if (hasArg)
        {
            context.SetObjectArg(argConfig.ElementFilterType, index);
        }
        else
        {
            context.RemoveObjectArg(argConfig.ElementFilterType);
        }
        
        ListPool<object>.Recycle(tempList);
        ListPool<FunctionArg>.Recycle(argList);
    }
    

    /// <summary>
    /// Runs the actions in parameter 1 once for each element of the list in argument 0, exposing
    /// the element to the context under the element filter key.
    /// </summary>
    private FunctionReturnData ForListDoAction(CustomFunction function, Context context) 
    {
        FunctionArg argFunction = function.GetArg(0);
        // The list is evaluated once and recycled after the worker returns; the workers read it
        // only during their call and iterate their own pooled copy.
        FunctionReturnData argValue = argFunction.GetValue(context);

        // ValueType is compared here as an int against the cast enum values; any value that is
        // neither Function nor Variable runs no actions and falls through to the recycle.
        if (argFunction.ValueType == (int)FunctionValueType.Function)
        {
            FunctionConfig function_config = GetFunctionConfig(argFunction.FunctionValue?.FuncType);
            if (function_config != null)
            {
                FunctionArgTypeConfig argTypeConfig = GetFunctionArgConfig(function_config.ReturnType);
                // A non-list return type, or an element type not named in the switch, runs no
                // actions; argValue is still recycled below.
                if (argTypeConfig.IsList)
                {
                    switch (argTypeConfig.ElementType)
                    {
                        case ListElementType.Int:
                            ForListDoAction_Int(function, context, argValue, argTypeConfig);
                            break;
                        case ListElementType.Float:
                            ForListDoAction_Float(function, context, argValue, argTypeConfig);
                            break;
                        case ListElementType.String:
                            ForListDoAction_String(function, context, argValue, argTypeConfig);
                            break;
                        case ListElementType.Object:
                            ForListDoAction_Object(function, context, argValue, argTypeConfig);
                            break;
                    }
                }
            }
            
        }
        else if (argFunction.ValueType == (int)FunctionValueType.Variable)
        {
            TriggerVariableInfo variableInfo = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableInfo(argFunction.StringValue);
            // An unknown variable name runs no actions; only a found variable reaches the type map
            // lookup.
            if (variableInfo != null)
            {
                // Indexing the map assumes every variable type has an entry. A missing type would
                // throw here.
                TriggerVariableTypeInfo typeInfo = SingletonMonoBehaviour<TriggerModel>.Instance.mGameData.TriggerVariableTypeInfoMap[variableInfo.Type];
                
                TriggerVariableValueType variableType = (TriggerVariableValueType)typeInfo.VariableValueType;

                if (variableType == TriggerVariableValueType.IntList)
                {
                    // For variables, the element key comes from the arg config named by the type
                    // info's FunctionArgType, not from a function return type as in the branch
                    // above.
                    FunctionArgTypeConfig argConfig = GetFunctionArgConfig(typeInfo.FunctionArgType);
                    ForListDoAction_Int(function, context, argValue, argConfig);
                }
                else if (variableType == TriggerVariableValueType.FloatList)
                {
                    FunctionArgTypeConfig argConfig = GetFunctionArgConfig(typeInfo.FunctionArgType);
                    ForListDoAction_Float(function, context, argValue, argConfig);
                }
                else if (variableType == TriggerVariableValueType.StringList)
                {
                    FunctionArgTypeConfig argConfig = GetFunctionArgConfig(typeInfo.FunctionArgType);
                    ForListDoAction_String(function, context, argValue, argConfig);
                }
            }
        }
        
        RecycleReturnData(argValue);
        // No value is returned; this function only runs actions.
        return null;
    }
    
    
    /// <summary>
    /// Typed worker for AllMemberOfListMatchCondition. It returns a plain bool and leaves wrapping
    /// it in return data to the caller.
    /// </summary>
    private bool AllMemberOfListMatchCondition_Int(CustomFunction function, Context context, FunctionReturnData argValue, FunctionArgTypeConfig argConfig)
    {
        List<int> list = argValue.ObjectValue as List<int>;

        if (list == null ||
            list.Count == 0)
        {
            return false;
        }
        
        // An empty or missing list returns false above rather than true, so "all match" is never
        // satisfied by an empty list.
        bool result = true;

        List<int> tempList = ListPool<int>.Get();
        tempList.AddRange(list);
        
        List<FunctionArg> argList = ListPool<FunctionArg>.Get();
        // Parameter 1 holds the conditions that LoopCondition evaluates against each bound
        // element.
        function.GetArgListByParamIndex(1, argList);
        
        // This reads ElementEnumType, not ElementFilterType as the action loops do. The element is
        // exposed to the conditions under that key.
        bool hasArg = context.TryGetIntArg(argConfig.ElementEnumType, out int index);

        // Example: for elements 4, 8, 3 where the conditions require more than 3, elements 4 and 8
        // pass, 3 fails, and the result is false; if 3 came first, 4 and 8 would never be checked.
        foreach (int value in tempList)
        {
            context.SetIntArg(argConfig.ElementEnumType, value);
            // The first element that fails the conditions ends the loop with false.
            if (!LoopCondition(argList, context))
            {
                result = false;   
                break;
            }
        }

        // This restore runs after an early break as well, so a failing element never stays bound
        // under ElementEnumType once the check returns.
        if (hasArg)
        {
            context.SetIntArg(argConfig.ElementEnumType, index);
        }
        else
        {
            context.RemoveIntArg(argConfig.ElementEnumType);
        }
        
        ListPool<int>.Recycle(tempList);
        ListPool<FunctionArg>.Recycle(argList);

        return result;
    }

    /// <summary>
    /// Float counterpart of the int all-match worker: an empty or missing list gives false, and the
    /// first failing element ends the loop with false.
    /// </summary>
    private bool AllMemberOfListMatchCondition_Float(CustomFunction function, Context context, FunctionReturnData argValue, FunctionArgTypeConfig argConfig)
    {
        List<float> list = argValue.ObjectValue as List<float>;

        if (list == null ||
            list.Count == 0)
        {
            return false;
        }
        
        bool result = true;

        List<float> tempList = ListPool<float>.Get();
        tempList.AddRange(list);
        
        List<FunctionArg> argList = ListPool<FunctionArg>.Get();
        function.GetArgListByParamIndex(1, argList);
        
        // The previous float under ElementEnumType is saved before the loop and put back
        // afterwards, so nested checks keep the outer element.
        bool hasArg = context.TryGetFloatArg(argConfig.ElementEnumType, out float index);

        foreach (float value in tempList)
        {
            context.SetFloatArg(argConfig.ElementEnumType, value);
            if (!LoopCondition(argList, context))
            {
                result = false;   
                break;
            }
        }

        if (hasArg)
        {
            context.SetFloatArg(argConfig.ElementEnumType, index);
        }
        else
        {
            context.RemoveFloatArg(argConfig.ElementEnumType);
        }
        
        ListPool<float>.Recycle(tempList);
        ListPool<FunctionArg>.Recycle(argList);

        return result;
    }

    /// <summary>
    /// String counterpart of the all-match worker, binding each element through the object
    /// accessors of the context.
    /// </summary>
    private bool AllMemberOfListMatchCondition_String(CustomFunction function, Context context, FunctionReturnData argValue, FunctionArgTypeConfig argConfig)
    {
        List<string> list = argValue.ObjectValue as List<string>;

        if (list == null ||
            list.Count == 0)
        {
            return false;
        }
        
        bool result = true;

        List<string> tempList = ListPool<string>.Get();
        tempList.AddRange(list);
        
        List<FunctionArg> argList = ListPool<FunctionArg>.Get();
        function.GetArgListByParamIndex(1, argList);
        
        bool hasArg = context.TryGetObjectArg(argConfig.ElementEnumType, out string index);

        foreach (string value in tempList)
        {
            context.SetObjectArg(argConfig.ElementEnumType, value);
            if (!LoopCondition(argList, context))
            {
                result = false;   
                break;
            }
        }

        if (hasArg)
        {
            context.SetObjectArg(argConfig.ElementEnumType, index);
        }
        else
        {
            context.RemoveObjectArg(argConfig.ElementEnumType);
        }
        
        ListPool<string>.Recycle(tempList);
        ListPool<FunctionArg>.Recycle(argList);

        return result;
    }

    /// <summary>
    /// Object counterpart of the all-match worker; only the function-config branch of
    /// AllMemberOfListMatchCondition reaches it.
    /// </summary>
    private bool AllMemberOfListMatchCondition_Object(CustomFunction function, Context context, FunctionReturnData argValue, FunctionArgTypeConfig argConfig)
    {
        List<object> list = argValue.ObjectValue as List<object>;

        if (list == null ||
            list.Count == 0)
        {
            return false;
        }
        
        bool result = true;

        List<object> tempList = ListPool<object>.Get();
        tempList.AddRange(list);
        
        List<FunctionArg> argList = ListPool<FunctionArg>.Get();
        function.GetArgListByParamIndex(1, argList);
        
        bool hasArg = context.TryGetObjectArg(argConfig.ElementEnumType, out object index);

        foreach (object value in tempList)
        {
            context.SetObjectArg(argConfig.ElementEnumType, value);
            if (!LoopCondition(argList, context))
            {
                result = false;   
                break;
            }
        }

        if (hasArg)
        {
            context.SetObjectArg(argConfig.ElementEnumType, index);
        }
        else
        {
            context.RemoveObjectArg(argConfig.ElementEnumType);
        }
        
        ListPool<object>.Recycle(tempList);
        ListPool<FunctionArg>.Recycle(argList);

        return result;
    }
    
    /// <summary>
    /// Returns true only when the list is non-empty and every element satisfies the conditions in
    /// parameter 1.
    /// </summary>
    private FunctionReturnData AllMemberOfListMatchCondition(CustomFunction function, Context context) 
    {
        // BoolValue is set only when a worker runs; on a non-list type or an unknown variable, the
        // result goes back as GetReturnData supplied it.
        FunctionReturnData returnValue = GetReturnData();
        
        FunctionArg argFunction = function.GetArg(0);
        // The list value is evaluated once here and shared with whichever worker runs; it is
        // recycled after the worker has finished iterating its own copy.
        FunctionReturnData argValue = argFunction.GetValue(context);

        if (argFunction.ValueType == (int)FunctionValueType.Function)
        {
            FunctionConfig argFunctionConfig = GetFunctionConfig(argFunction.FunctionValue?.FuncType);
            if (argFunctionConfig != null)
            {
                FunctionArgTypeConfig argConfig = GetFunctionArgConfig(argFunctionConfig.ReturnType);
                // Non-list types skip the workers, so no conditions are evaluated and no context
                // key is touched.
                if (argConfig.IsList)
                {
                    switch (argConfig.ElementType)
                    {
                        case ListElementType.Int:
                            returnValue.BoolValue = AllMemberOfListMatchCondition_Int(function, context, argValue, argConfig);
                            break;
                        case ListElementType.Float:
                            returnValue.BoolValue = AllMemberOfListMatchCondition_Float(function, context, argValue, argConfig);
                            break;
                        case ListElementType.String:
                            returnValue.BoolValue = AllMemberOfListMatchCondition_String(function, context, argValue, argConfig);
                            break;
                        case ListElementType.Object:
                            returnValue.BoolValue = AllMemberOfListMatchCondition_Object(function, context, argValue, argConfig);
                            break;
                    }
                }
            }
            
        }
        else if (argFunction.ValueType == (int)FunctionValueType.Variable)
        {
            TriggerVariableInfo variableInfo = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableInfo(argFunction.StringValue);
            if (variableInfo != null)
            {
                TriggerVariableTypeInfo typeInfo = SingletonMonoBehaviour<TriggerModel>.Instance.mGameData.TriggerVariableTypeInfoMap[variableInfo.Type];
                
                TriggerVariableValueType variableType = (TriggerVariableValueType)typeInfo.VariableValueType;

                if (variableType == TriggerVariableValueType.IntList)
                {
                    // Each variable branch resolves the arg config from the type info's
                    // FunctionArgType; that config supplies the ElementEnumType key the worker
                    // binds.
                    FunctionArgTypeConfig argConfig = GetFunctionArgConfig(typeInfo.FunctionArgType);
                    returnValue.BoolValue = AllMemberOfListMatchCondition_Int(function, context, argValue, argConfig);
                }
                else if (variableType == TriggerVariableValueType.FloatList)
                {
                    FunctionArgTypeConfig argConfig = GetFunctionArgConfig(typeInfo.FunctionArgType);
                    returnValue.BoolValue = AllMemberOfListMatchCondition_Float(function, context, argValue, argConfig);
                }
                else if (variableType == TriggerVariableValueType.StringList)
                {
                    FunctionArgTypeConfig argConfig = GetFunctionArgConfig(typeInfo.FunctionArgType);
                    returnValue.BoolValue = AllMemberOfListMatchCondition_String(function, context, argValue, argConfig);
                }
            }
        }
        
        // The recycle comes after the worker call, because the worker reads argValue.ObjectValue
        // to build its copy.
        RecycleReturnData(argValue);
        return returnValue;
    }
    
    
    /// <summary>
    /// Typed worker for AnyMemberOfListMatchCondition, the all-match worker with the test inverted:
    /// for elements 5, 7, 9 where only 7 passes, 5 is checked, 7 sets true, and 9 is never checked.
    /// </summary>
    private bool AnyMemberOfListMatchCondition_Int(CustomFunction function, Context context, FunctionReturnData argValue, FunctionArgTypeConfig argConfig)
    {
        List<int> list = argValue.ObjectValue as List<int>;

        if (list == null ||
            list.Count == 0)
        {
            return false;
        }
        
        // An empty or missing list yields false. Otherwise the result starts false until one
        // element satisfies the conditions.
        bool result = false;

        List<int> tempList = ListPool<int>.Get();
        tempList.AddRange(list);
        
        List<FunctionArg> argList = ListPool<FunctionArg>.Get();
        function.GetArgListByParamIndex(1, argList);
        
        // This binds the same ElementEnumType key as the all-match workers, so conditions written
        // for one work unchanged in the other.
        bool hasArg = context.TryGetIntArg(argConfig.ElementEnumType, out int index);

        foreach (int value in tempList)
        {
            context.SetIntArg(argConfig.ElementEnumType, value);
            // The first element that satisfies the conditions ends the loop with true.
            if (LoopCondition(argList, context))
            {
                result = true;   
                break;
            }
        }

        // The key is restored whether the loop found a match or ran to the end, so the last tested
        // element does not remain in the context.
        if (hasArg)
        {
            context.SetIntArg(argConfig.ElementEnumType, index);
        }
        else
        {
            context.RemoveIntArg(argConfig.ElementEnumType);
        }
        
        ListPool<int>.Recycle(tempList);
        ListPool<FunctionArg>.Recycle(argList);

        return result;
    }

    /// <summary>
    /// Float counterpart of the any-match worker, with the same empty-list and first-match rules.
    /// </summary>
    private bool AnyMemberOfListMatchCondition_Float(CustomFunction function, Context context, FunctionReturnData argValue, FunctionArgTypeConfig argConfig)
    {
        List<float> list = argValue.ObjectValue as List<float>;

        if (list == null ||
            list.Count == 0)
        {
            return false;
        }
        
        bool result = false;

        List<float> tempList = ListPool<float>.Get();
        tempList.AddRange(list);
        
        List<FunctionArg> argList = ListPool<FunctionArg>.Get();
        function.GetArgListByParamIndex(1, argList);
        
        bool hasArg = context.TryGetFloatArg(argConfig.ElementEnumType, out float index);

        foreach (float value in tempList)
        {
            context.SetFloatArg(argConfig.ElementEnumType, value);
            if (LoopCondition(argList, context))
            {
                result = true;   
                break;
            }
        }

        if (hasArg)
        {
            context.SetFloatArg(argConfig.ElementEnumType, index);
        }
        else
        {
            context.RemoveFloatArg(argConfig.ElementEnumType);
        }
        
        ListPool<float>.Recycle(tempList);
        ListPool<FunctionArg>.Recycle(argList);

        return result;
    }

    /// <summary>
    /// String counterpart of the any-match worker, using the object accessors of the context for
    /// each element.
    /// </summary>
    private bool AnyMemberOfListMatchCondition_String(CustomFunction function, Context context, FunctionReturnData argValue, FunctionArgTypeConfig argConfig)
    {
        List<string> list = argValue.ObjectValue as List<string>;

        if (list == null ||
            list.Count == 0)
        {
            return false;
        }
        
        bool result = false;

        List<string> tempList = ListPool<string>.Get();
        tempList.AddRange(list);
        
        List<FunctionArg> argList = ListPool<FunctionArg>.Get();
        function.GetArgListByParamIndex(1, argList);
        
        bool hasArg = context.TryGetObjectArg(argConfig.ElementEnumType, out string index);

        foreach (string value in tempList)
        {
            context.SetObjectArg(argConfig.ElementEnumType, value);
            if (LoopCondition(argList, context))
            {
                result = true;   
                break;
            }
        }
        
        if (hasArg)
        {
            context.SetObjectArg(argConfig.ElementEnumType, index);
        }
        else
        {
            context.RemoveObjectArg(argConfig.ElementEnumType);
        }
        
        ListPool<string>.Recycle(tempList);
        ListPool<FunctionArg>.Recycle(argList);

        return result;
    }

    /// <summary>
    /// Object counterpart of the any-match worker; only the function-config dispatch in
    /// AnyMemberOfListMatchCondition calls it.
    /// </summary>
    private bool AnyMemberOfListMatchCondition_Object(CustomFunction function, Context context, FunctionReturnData argValue, FunctionArgTypeConfig argConfig)
    {
        List<object> list = argValue.ObjectValue as List<object>;
        if (list == null ||
            list.Count == 0)
        {
            return false;
        }
        
        bool result = false;

        List<object> tempList = ListPool<object>.Get();
        tempList.AddRange(list);
        
        List<FunctionArg> argList = ListPool<FunctionArg>.Get();
        function.GetArgListByParamIndex(1, argList);
        
        bool hasArg = context.TryGetObjectArg(argConfig.ElementEnumType, out object index);

        foreach (object value in tempList)
        {
            context.SetObjectArg(argConfig.ElementEnumType, value);
            if (LoopCondition(argList, context))
            {
                result = true;   
                break;
            }
        }
        
        if (hasArg)
        {
            context.SetObjectArg(argConfig.ElementEnumType, index);
        }
        else
        {
            context.RemoveObjectArg(argConfig.ElementEnumType);
        }
        
        ListPool<object>.Recycle(tempList);
        ListPool<FunctionArg>.Recycle(argList);

        return result;
    }
    
    /// <summary>
    /// Returns true when at least one element satisfies the conditions in parameter 1. An empty
    /// list gives false.
    /// </summary>
    private FunctionReturnData AnyMemberOfListMatchCondition(CustomFunction function, Context context) 
    {
        // The result's BoolValue is written only by a worker; paths that reach no worker return it
        // as GetReturnData supplied it.
        FunctionReturnData returnValue = GetReturnData();
        
        FunctionArg argFunction = function.GetArg(0);
        FunctionReturnData argValue = argFunction.GetValue(context);

        // The dispatch matches AllMemberOfListMatchCondition exactly, differing only in which
        // family of typed workers it calls.
        if (argFunction.ValueType == (int)FunctionValueType.Function)
        {
            FunctionConfig argFunctionConfig = GetFunctionConfig(argFunction.FunctionValue?.FuncType);
            if (argFunctionConfig != null)
            {
                FunctionArgTypeConfig argConfig = GetFunctionArgConfig(argFunctionConfig.ReturnType);
                if (argConfig.IsList)
                {
                    switch (argConfig.ElementType)
                    {
                        case ListElementType.Int:
                            returnValue.BoolValue = AnyMemberOfListMatchCondition_Int(function, context, argValue, argConfig);
                            break;
                        case ListElementType.Float:
                            returnValue.BoolValue = AnyMemberOfListMatchCondition_Float(function, context, argValue, argConfig);
                            break;
                        case ListElementType.String:
                            returnValue.BoolValue = AnyMemberOfListMatchCondition_String(function, context, argValue, argConfig);
                            break;
                        case ListElementType.Object:
                            returnValue.BoolValue = AnyMemberOfListMatchCondition_Object(function, context, argValue, argConfig);
                            break;
                    }
                }
            }
            
        }
        else if (argFunction.ValueType == (int)FunctionValueType.Variable)
        {
            TriggerVariableInfo variableInfo = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableInfo(argFunction.StringValue);
            if (variableInfo != null)
            {
                TriggerVariableTypeInfo typeInfo = SingletonMonoBehaviour<TriggerModel>.Instance.mGameData.TriggerVariableTypeInfoMap[variableInfo.Type];
                
                TriggerVariableValueType variableType = (TriggerVariableValueType)typeInfo.VariableValueType;

                if (variableType == TriggerVariableValueType.IntList)
                {
                    FunctionArgTypeConfig argConfig = GetFunctionArgConfig(typeInfo.FunctionArgType);
                    returnValue.BoolValue = AnyMemberOfListMatchCondition_Int(function, context, argValue, argConfig);
                }
                else if (variableType == TriggerVariableValueType.FloatList)
                {
                    FunctionArgTypeConfig argConfig = GetFunctionArgConfig(typeInfo.FunctionArgType);
                    returnValue.BoolValue = AnyMemberOfListMatchCondition_Float(function, context, argValue, argConfig);
                }
                else if (variableType == TriggerVariableValueType.StringList)
                {
                    FunctionArgTypeConfig argConfig = GetFunctionArgConfig(typeInfo.FunctionArgType);
                    returnValue.BoolValue = AnyMemberOfListMatchCondition_String(function, context, argValue, argConfig);
                }
            }
        }
        
        // argValue is recycled only after the worker returns, because the worker copies from
        // argValue.ObjectValue.
        RecycleReturnData(argValue);
        return returnValue;
    }
    
    
    /// <summary>
    /// Shuffles the list from argument 0 in place and returns nothing. A null or non-list value is
    /// ignored.
    /// </summary>
    private FunctionReturnData RandomSortList(CustomFunction function, Context context)
    {
        // Argument 0 may be any IList, so List<int>, List<float>, List<string> and List<object>
        // all go through the same non-generic code; value-type elements are boxed in temp during
        // each swap.
        FunctionReturnData argListData = function.GetArg(0).GetValue(context);
        // The list reference is taken before the wrapper is recycled, and all later work uses that
        // local reference.
        IList list = argListData.ObjectValue as IList;
        
        RecycleReturnData(argListData);

        if (list != null)
        {
            // Each position swaps with itself or a later one (Random.Range's int overload excludes the
            // upper bound). For a 3-element list, i=0 picks 0, 1 or 2, and i=1 picks 1 or 2.
            for (int i = 0; i < list.Count - 1; i++)
            {
                int randomIndex = UnityEngine.Random.Range(i, list.Count);
                object temp = list[i];
                list[i] = list[randomIndex];
                list[randomIndex] = temp;
            }
        }
        
        // The shuffle changes the list object itself, so any holder of the same list sees the new
        // order; the function yields no value.
        return null;
    }



    /// <summary>
    /// Empties the list in place. Lists that are shared with a variable are cleared for every
    /// reader.
    /// </summary>
    private FunctionReturnData ClearList(CustomFunction function, Context context)
    {
        // Argument 0 is unwrapped as in RandomSortList, keeping a local IList reference so that
        // the wrapper can be recycled before the list is used.
        FunctionReturnData argListData = function.GetArg(0).GetValue(context);
        IList list = argListData.ObjectValue as IList;
        
        RecycleReturnData(argListData);

        // A null or non-list value makes the call do nothing; both paths return null, since
        // clearing yields no value.
        if (list == null)
        {
            return null;
        }

        list.Clear();
        return null;
    }


    /// <summary>
    /// Returns 0 (the default) when argument 0 is not a list.
    /// </summary>
    private FunctionReturnData GetListCount(CustomFunction function, Context context)
    {
        // The result is taken before the argument is evaluated, and the count is read from the
        // local reference after the wrapper has been recycled.
        FunctionReturnData returnValue = GetReturnData();

        FunctionReturnData argListData = function.GetArg(0).GetValue(context);
        IList list = argListData.ObjectValue as IList;
        
        RecycleReturnData(argListData);

        if (list != null)
        {
            // Count is read through IList, so any list type works the same way: a List<string> of
            // 4 names gives 4, and an empty list gives 0.
            returnValue.IntValue = list.Count;
        }
        return returnValue;
    }

    /// <summary>
    /// Reads argument 0 as a flag name, scopes it to the current mod when there is one, and returns
    /// the countdown value that TriggerModel holds for that name in IntValue.
    /// </summary>
    private FunctionReturnData GetCountdownFlagValue(CustomFunction function, Context context)
    {
        string flagType = GetArgObjectValue<string>(function, 0, context);
        
        // Inside a mod, the flag name is prefixed with the mod id, so flags with the same name in
        // different mods stay apart. With mod id 12 and flag "Boss", the pattern gives "12_Boss".
        // A mod id of 0 or an empty name leaves the name as it is.
        if(!string.IsNullOrEmpty(flagType) && 
            context.CurModID != 0)
        {
            flagType = Singleton<LocalizationManager>.Instance.Format("{0}_{1}", context.CurModID.ToString(), flagType);
        }

        // The result is requested after the name is built, and no argument wrapper is held in this
        // method, so nothing needs recycling.
        FunctionReturnData returnValue = GetReturnData();
        // The name reaches GetCountdownValue unchanged when it is null or empty or when no mod is
        // active, so those cases look up the plain name.
        returnValue.IntValue = SingletonMonoBehaviour<TriggerModel>.Instance.GetCountdownValue(flagType);
        
        return returnValue;
    }





    /// <summary>
    /// Returns a cached global by key and copies it into the matching typed field. Int, float and
    /// bool are unboxed, and any other type is passed as an object. A missing value leaves every
    /// field at its default.
    /// </summary>
    private FunctionReturnData GetCacheGlobalObj(CustomFunction function, Context context)
    {
        // The result stays at its defaults unless the cache holds a value for the key.
        FunctionReturnData returnValue = GetReturnData();
        
        FunctionReturnData argKey = function.GetArg(0).GetValue(context);
        // A non-string argument makes key null through "as"; that null key is still passed to
        // GetCacheObj below.
        string key = argKey.ObjectValue as string;
        
        RecycleReturnData(argKey);
        
        // The cached object is fetched by key after the key wrapper is recycled, since only the
        // string reference is needed.
        object obj = SingletonMonoBehaviour<TriggerModel>.Instance.GetCacheObj(key);
        if (obj != null)
        {
            // An exact type comparison is used, so other numeric types such as double or long end
            // up in ObjectValue, not FloatValue.
            Type type = obj.GetType();
            if (type == typeof(int))
            {
                // Each cast follows an exact type match, so it unboxes exactly the type just
                // tested.
                returnValue.IntValue = (int)obj;
            }
            else if (type == typeof(float))
            {
                returnValue.FloatValue = (float)obj;
            }
            else if (type == typeof(bool))
            {
                returnValue.BoolValue = (bool)obj;
            }
            else
            {
                // Strings, lists and any other reference or value type land in ObjectValue as they
                // are, for the caller to cast.
                returnValue.ObjectValue = obj;   
            }
        }
        
        return returnValue;
    }




    /// <summary>
    /// Computes argument 0, operator, argument 2 as floats, with the operator code in argument 1;
    /// for example 7, Division, 2 gives 3.5.
    /// </summary>
    private FunctionReturnData CalculateFloat(CustomFunction function, Context context)
    {
        FunctionReturnData returnValue = GetReturnData();

        // Each argument is read and then recycled at once, so only one argument's data is held at
        // a time.
        FunctionReturnData argReturnData = function.GetArg(0).GetValue(context);
        float argValue0 = argReturnData.FloatValue;
        RecycleReturnData(argReturnData);
        
        argReturnData = function.GetArg(1).GetValue(context);
        // Argument 1 is read from IntValue because it carries an operator code rather than a
        // number to compute with.
        int argValue1 = argReturnData.IntValue;
        RecycleReturnData(argReturnData);
        
        argReturnData = function.GetArg(2).GetValue(context);
        float argValue2 = argReturnData.FloatValue;
        RecycleReturnData(argReturnData);

        // The operator arrives as an int argument and is cast to ArithmeticOperator. Argument 0 is
        // the left operand and argument 2 the right.
        switch ((ArithmeticOperator)argValue1)
        {
            case ArithmeticOperator.Plus:
                // Plus adds in float precision; for example 1.5 and 2.25 give 3.75.
                returnValue.FloatValue = argValue0 + argValue2;
                break;
            // The operand order matters for Minus: 5, Minus, 8 yields -3, not 3.
            case ArithmeticOperator.Minus:
                returnValue.FloatValue = argValue0 - argValue2;
                break;
            case ArithmeticOperator.Times:
                // For example 2.5 times 4 gives 10; no clamping is applied, so large products can
                // reach float infinity.
                returnValue.FloatValue = argValue0 * argValue2;
                break;
            case ArithmeticOperator.Division:
                // A zero divisor skips the float division, so no infinity or NaN is produced from
                // it.
                if (argValue2 == 0)
                {
                    returnValue.IntValue = 0;
                }
                else
                {
                    // The division is plain float division with no rounding; for example 1 divided
                    // by 4 gives 0.25.
                    returnValue.FloatValue = argValue0 / argValue2;   
                }
                break;
            // Operator codes that are not listed yield 0 rather than an error.
            default:
                returnValue.FloatValue = 0;
                break;
        }

        return returnValue;
    }

    /// <summary>
    /// Mathf.Floor rounds toward negative infinity, so 2.7 gives 2 and -2.3 gives -3; the result
    /// stays a float.
    /// </summary>
    private FunctionReturnData FloorFloat(CustomFunction function, Context context)
    {
        FunctionReturnData returnValue = function.GetArg(0).GetValue(context);
        float argValue = returnValue.FloatValue;

        // The argument's return data is reused as the result, so it is not recycled here. The
        // caller receives it back with the floored value.
        returnValue.FloatValue = Mathf.Floor(argValue);
        
        return returnValue;
    }

    /// <summary>
    /// Mathf.Ceil rounds toward positive infinity, so 2.1 gives 3 and -2.7 gives -2; whole numbers
    /// such as 4 stay 4.
    /// </summary>
    private FunctionReturnData CeilFloat(CustomFunction function, Context context)
    {
        FunctionReturnData returnValue = function.GetArg(0).GetValue(context);
        float argValue = returnValue.FloatValue;

        // The argument's return data is reused as the result, as in FloorFloat, so it is not
        // recycled.
        returnValue.FloatValue = Mathf.Ceil(argValue);
        
        return returnValue;
    }

    private FunctionReturnData MaxFloat(CustomFunction function, Context context)
    {
        // The first argument's return data becomes the result. Only the second argument's data is
        // recycled.
        FunctionReturnData returnValue = function.GetArg(0).GetValue(context);
        FunctionReturnData argReturnData = function.GetArg(1).GetValue(context);

        // Both floats are read before the second wrapper is recycled, so the recycle cannot
        // disturb the values compared below.
        float argValue0 = returnValue.FloatValue;
        float argValue1 = argReturnData.FloatValue;
        
        RecycleReturnData(argReturnData);
        
        // For example 3.5 and -1 give 3.5, which is written back into the first argument's data
        // that the caller receives.
        returnValue.FloatValue = Mathf.Max(argValue0, argValue1);
        
        return returnValue;
    }


    private FunctionReturnData MinFloat(CustomFunction function, Context context)
    {
        // The first argument's return data becomes the result. Only the second argument's data is
        // recycled.
        FunctionReturnData returnValue = function.GetArg(0).GetValue(context);
        FunctionReturnData argReturnData = function.GetArg(1).GetValue(context);

        // Both values are captured before the second argument's data goes back to the pool.
        float argValue0 = returnValue.FloatValue;
        float argValue1 = argReturnData.FloatValue;
        
        RecycleReturnData(argReturnData);
        
        // For example 3.5 and -1 give -1, stored in the reused first-argument data; equal inputs
        // return that same value.
        returnValue.FloatValue = Mathf.Min(argValue0, argValue1);
        
        return returnValue;
    }
}
