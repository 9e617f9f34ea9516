/*
 * Holds the function system of the trigger scripts: it loads the function and function-argument
 * config tables, answers lookups and catalog groupings for the editor, keeps a copy/paste
 * clipboard of function nodes, and evaluates nodes at run time. Execute is the run-time entry
 * point. It maps a node's FuncType string to a private method of this class with the same name,
 * binds it by reflection, and caches the delegate. Results travel in FunctionReturnData objects
 * taken from a shared stack pool. AfterLoadGameData fills that pool, GetReturnData hands objects
 * out, and RecycleReturnData takes them back. The GetArg helpers evaluate child nodes, copy out
 * the value and recycle the carrier, so handlers usually hold only the object they return.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public partial class FunctionModel : ModelBase<FunctionModel>, IModel
{
    private ILogService mLogService;

    /// <summary>
    /// Keyed by function type name; FunctionConfigMap and ReturnValueFunctionMap drive config
    /// lookup, sorting, catalog grouping and the Returned short-circuit in Execute.
    /// </summary>
    public FunctionGameData mGameData;           //功能配置表
    public FunctionArgGameData mArgGameData;     //功能参数配置表

    /// <summary>
    /// ReturnType of the most recent function that entered the clipboard;
    /// TryGetFunctionsFromClipboard compares it against the target component kind.
    /// </summary>
    string CopiedFunctionType = null;
    /// <summary>
    /// Holds clones made at copy time, so later edits to the source nodes do not reach the
    /// clipboard.
    /// </summary>
    List<CustomFunction> CopiedFunctions = new List<CustomFunction>();

    void IModel.InitModel(ILogService logService)
    {
        this.mLogService = logService;
        // mName is also the data file name passed to DataManager in LoadGameData and SaveGameData.
        mName = "Function";
        // The order of these entries is the secondary sort key in SortConfigList: TriggerEvent
        // gets index 0, SingleCondition 1 and Null 2.
        TypeList.Add("TriggerEvent");
        TypeList.Add("SingleCondition");
        TypeList.Add("Null");
        CopiedFunctions = new List<CustomFunction>();

    }
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {

    }
    void IModel.UnloadUserData()
    {

    }
    void IModel.AfterLoadUserData()
    {

    }
    void IModel.SaveMod(ulong modID)
    {

    }
    void IModel.SaveGame(string path)
    {

    }
    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        return 0;
    }
    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {

    }

    /// <summary>
    /// Comparison for sorting function config keys. It orders by catalog, then by the return type's
    /// position in TypeList, then by return type text, then by SortID (or the key itself) with the
    /// numeric comparer. Both keys must exist in FunctionConfigMap, or the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public int SortConfigList(string item1, string item2)
    {
        FunctionConfig firstConfig = mGameData.FunctionConfigMap[item1];
        FunctionConfig secondConfig = mGameData.FunctionConfigMap[item2];

        // A Catalog string that fails to parse leaves the out value at default(FunctionCatalog),
        // so such configs sort with the enum's zero member.
        System.Enum.TryParse(firstConfig.Catalog, out FunctionCatalog firstCatalog);
        System.Enum.TryParse(secondConfig.Catalog, out FunctionCatalog secondCatalog);
        if (firstCatalog != secondCatalog)
        {
            return firstCatalog.CompareTo(secondCatalog);
        }

        // Return types missing from TypeList get index -1 and so sort ahead of TriggerEvent,
        // SingleCondition and Null. Example: "Int" (-1) comes before "Null" (2).
        int firstIndex = TypeList.IndexOf(firstConfig.ReturnType);
        int secondIndex= TypeList.IndexOf(secondConfig.ReturnType);
        if (firstIndex != secondIndex)
        {
            return firstIndex.CompareTo(secondIndex);
        }

        // Reached only when both indexes are equal. That happens when both types are absent from
        // TypeList (both -1), or when they are the same listed type. Two unlisted types such as
        // "Float" and "Int" are then ordered by string comparison.
        if (firstConfig.ReturnType != secondConfig.ReturnType)
        {
            return firstConfig.ReturnType.CompareTo(secondConfig.ReturnType);
        }

        // SortID lets a config override its key as the final tie-breaker; numericComparer then
        // compares the two strings.
        string firstValue = firstConfig.SortID ?? item1;
        string secondValue = secondConfig.SortID ?? item2;
        return Custom.Util.numericComparer.Compare(firstValue, secondValue);
    }

    void IModel.LoadGameData()
    {
        mGameData = DataManager.Instance.Load<FunctionGameData>(mName, DataType.Game);
        mArgGameData = DataManager.Instance.Load<FunctionArgGameData>("FunctionArg", DataType.Game);
        // Loads nothing itself; it writes the key of every argument type config whose Name is null
        // or empty to the Unity log.
        foreach (KeyValuePair<string, FunctionArgTypeConfig> pair in mArgGameData.FunctionArgTypeConfigMap)
        {
            if (string.IsNullOrEmpty(pair.Value.Name))
            {
                Debug.Log(pair.Key);
            }
        }
    }
    void IModel.LoadInfo()
    {

    }
    void IModel.AfterLoadGameData()
    {
        // Pre-fills the return-data pool with 10 objects so early evaluations pop from the stack
        // instead of allocating. GetReturnData still allocates once the stack runs empty.
        for (int i = 0; i < 10; i++)
        {
            ReturnDataStack.Push(new FunctionReturnData());
        }
        // These run after the pool is filled and both tables are loaded, since trigger setup may
        // look up configs or evaluate functions.
        FunctionArg.Init();
        SingletonMonoBehaviour<TriggerModel>.Instance.InitCustomFunctions();
    }

    public override void PackGameData()
    {
        // Writes both tables as JSON into the pack directories that GlobalManager returns for
        // "Function" and "FunctionArg".
        JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("Function"), mGameData, true, false, null);
        JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("FunctionArg"), mArgGameData, true, false, null);
    }

    public void SaveGameData()
    {
        // Persists only the function table under mName; the argument table is not written here.
        DataManager.Instance.Save(mName, mGameData, DataType.Game);
    }

    /// <summary>
    /// Converts a config key to its CustomFunctionType by casting the config's integer EnumId. On a
    /// miss the out value is GetCacheGlobalObj, purely as a filler, and callers must rely on the
    /// false return.
    /// </summary>
    public bool TryParseFunctionType(string key, out CustomFunctionType functionType)
    {
        if (mGameData.FunctionConfigMap.TryGetValue(key, out FunctionConfig functionConfig))
        {
            functionType = (CustomFunctionType)functionConfig.EnumId;
            return true;
        }
        functionType = CustomFunctionType.GetCacheGlobalObj;
        return false;
    }

    /// <summary>
    /// Every object handed out is Reset first, whether it is pooled or new, so callers never see
    /// values left over from a previous use.
    /// </summary>
    public FunctionReturnData GetReturnData()
    {
        FunctionReturnData returnData;
        if (ReturnDataStack.Count > 0)
        {
            returnData = ReturnDataStack.Pop();
        }
        else
        {
            returnData = new FunctionReturnData();
        }
        returnData.Reset();
        return returnData;
    }

    /// <summary>
    /// Null is ignored, so callers can pass the possibly-null result of an evaluation. The same
    /// object must not be recycled twice, or two later GetReturnData calls would receive the same
    /// instance.
    /// </summary>
    public void RecycleReturnData(FunctionReturnData returnData)
    {
        if (returnData != null)
        {
            ReturnDataStack.Push(returnData);
        }
    }

    /// <summary>
    /// Evaluates argument node `index` and returns its IntValue, returning the temporary carrier to
    /// the pool. It yields 0 when the argument is missing or evaluates to null. The Float, Bool,
    /// Compound and Object variants below follow the same pattern.
    /// </summary>
    public int GetArgIntValue(CustomFunction function, int index, Context context)
    {
        FunctionReturnData arg = function.GetArg(index)?.GetValue(context);
        if (arg == null)
        {
            return 0;
        }
        int value = arg.IntValue;
        RecycleReturnData(arg);
        return value;
    }
    public CompoundKey GetArgCompoundValue(CustomFunction function, int index, Context context)
    {
        FunctionReturnData arg = function.GetArg(index)?.GetValue(context);
        if (arg == null)
        {
            // Fallback for a missing argument: CompoundKey built from 0 and -1, rather than a
            // default struct.
            return new CompoundKey(0, -1);
        }
        CompoundKey value = arg.CompoundValue;
        RecycleReturnData(arg);
        return value;
    }
    public float GetArgFloatValue(CustomFunction function, int index, Context context)
    {
        FunctionReturnData arg = function.GetArg(index)?.GetValue(context);
        if (arg == null)
        {
            return 0;
        }
        float value = arg.FloatValue;
        RecycleReturnData(arg);
        return value;
    }
    public bool GetArgBoolValue(CustomFunction function, int index, Context context)
    {
        FunctionReturnData arg = function.GetArg(index)?.GetValue(context);
        if (arg == null)
        {
            return false;
        }
        bool value = arg.BoolValue;
        RecycleReturnData(arg);
        return value;
    }
    /// <summary>
    /// The `as T` cast returns null when ObjectValue holds a different type. Example: a
    /// List&lt;int&gt; read as string gives null, while the carrier is still recycled.
    /// </summary>
    public T GetArgObjectValue<T>(CustomFunction function, int index, Context context) where T : class
    {
        FunctionReturnData arg = function.GetArg(index)?.GetValue(context);
        if (arg == null)
        {
            return null;
        }
        T value = arg.ObjectValue as T;
        RecycleReturnData(arg);
        return value;
    }

    /// <summary>
    /// Splits "map/region" text. "m1/r2" gives mapID "m1" and regionID "r2". "m1/r2/x" and "m1"
    /// fail because the part count is not exactly 2. "m1/" succeeds with an empty regionID.
    /// </summary>
    public bool TrySplitMapRegion(string input, out string mapID, out string regionID)
    {
        if (string.IsNullOrEmpty(input))
        {
            mapID = null;
            regionID = null;
            return false;
        }
        string[] allStrings = input.Split('/');
        if (allStrings.Length != 2)
        {
            mapID = null;
            regionID = null;
            return false;
        }
        mapID = allStrings[0];
        regionID = allStrings[1];
        return true;
    }

    /// <summary>
    /// Same split rule as TrySplitMapRegion, followed by a MapModel lookup. It returns true only
    /// when a RegionInfo was found for the pair.
    /// </summary>
    public bool TryGetRegionInfoFromMapRegion(string input, out RegionInfo regionInfo)
    {
        if (string.IsNullOrEmpty(input))
        {
            regionInfo = null;
            return false;
        }
        string[] allStrings = input.Split('/');
        if (allStrings.Length != 2)
        {
            regionInfo = null;
            return false;
        }

        regionInfo = MapModel.Instance.GetRegionInfo(allStrings[0], allStrings[1]);
        return regionInfo != null;
    }

    /// <summary>
    /// Only the list is emptied; CopiedFunctionType keeps its old value, but every reader checks
    /// Count first.
    /// </summary>
    public void ClearClipboard()
    {
        CopiedFunctions.Clear();
    }

    /// <summary>
    /// Replaces the clipboard with a single clone. The clipboard is cleared before the config
    /// check, so copying a node whose FuncType has no config leaves the clipboard empty.
    /// </summary>
    public void CopyFunction(CustomFunction function)
    {
        CopiedFunctions.Clear();
        FunctionConfig config = GetFunctionConfig(function.FuncType);
        if (config == null)
        {
            return;
        }
        CopiedFunctionType = config.ReturnType;
        CopiedFunctions.Add(function.CloneObject());
    }

    /// <summary>
    /// Appends without clearing and overwrites CopiedFunctionType. A mix of return types therefore
    /// keeps only the last one's type, which is checked against all entries at paste time.
    /// </summary>
    public void AddFunctionToClipboard(CustomFunction function)
    {
        FunctionConfig config = GetFunctionConfig(function.FuncType);
        if (config == null)
        {
            return;
        }
        CopiedFunctionType = config.ReturnType;
        CopiedFunctions.Add(function.CloneObject());
    }

    /// <summary>
    /// Replaces the clipboard with clones of every node that has a config and silently drops the
    /// rest. CopiedFunctionType ends as the ReturnType of the last copied node.
    /// </summary>
    public void CopyFunctions(List<CustomFunction> functions)
    {
        CopiedFunctions.Clear();
        foreach (CustomFunction function in functions)
        {
            FunctionConfig config = GetFunctionConfig(function.FuncType);
            if (config == null)
            {
                continue;
            }
            CopiedFunctionType = config.ReturnType;
            CopiedFunctions.Add(function.CloneObject());
        }
    }

    /// <summary>
    /// Returns the stored type together with a fresh clone of the first entry, so repeated pastes
    /// each get an independent node and the clipboard stays intact.
    /// </summary>
    public bool TryGetFunctionFromClipboard(out (string configKey, CustomFunction customFunction) result)
    {
        result = (null, null);
        if (CopiedFunctions.Count == 0)
        {
            return false;
        }
        result.configKey = CopiedFunctionType;
        result.customFunction = CopiedFunctions[0].CloneObject();
        return true;
    }

    /// <summary>
    /// Allows a paste only when the clipboard type matches the component kind: TriggerEvent for
    /// Event, SingleCondition for Condition, Null for Action. Any other componentType passes
    /// without a check.
    /// </summary>
    public bool TryGetFunctionsFromClipboard(TriggerComponentType componentType, out List<CustomFunction> result)
    {
        result = null;
        if (CopiedFunctions.Count == 0)
        {
            return false;
        }

        switch (componentType)
        {
            case TriggerComponentType.Event:
                if (CopiedFunctionType != "TriggerEvent")
                {
                    return false;
                }
                break;
            case TriggerComponentType.Condition:
                if (CopiedFunctionType != "SingleCondition")
                {
                    return false;
                }
                break;
            case TriggerComponentType.Action:
                if (CopiedFunctionType != "Null")
                {
                    return false;
                }
                break;
        }

        // Hands out the clipboard list itself, not clones, so changes the caller makes to this
        // list or its nodes show up in the clipboard.
        result = CopiedFunctions;
        return true;
    }


    /// <summary>
    /// Null or empty type returns null without touching the map; an unknown key also returns null.
    /// </summary>
    public FunctionConfig GetFunctionConfig(string type)
    {
        if (string.IsNullOrEmpty(type))
        {
            return null;
        }

        mGameData.FunctionConfigMap.TryGetValue(type, out FunctionConfig config);
        return config;
    }

    /// <summary>
    /// Unlike GetFunctionConfig there is no empty check; a null type makes Dictionary.TryGetValue
    /// throw ArgumentNullException.
    /// </summary>
    public FunctionArgTypeConfig GetFunctionArgConfig(string type)
    {
        mArgGameData.FunctionArgTypeConfigMap.TryGetValue(type, out FunctionArgTypeConfig config);
        return config;
    }

    /// <summary>
    /// Returns the stored list itself, or null when no function returns argType.
    /// </summary>
    public List<string> GetFuncListByReturnType(string argType)
    {
        mGameData.ReturnValueFunctionMap.TryGetValue(argType, out List<string> funcList);
        return funcList;
    }

    /// <summary>
    /// Groups every function key that returns argType by the integer value of its parsed Catalog.
    /// The SortedDictionary keeps catalogs in ascending enum order, and keys inside a bucket keep
    /// their order from ReturnValueFunctionMap. An unknown argType yields an empty map.
    /// </summary>
    public SortedDictionary<int, List<string>> GetCatalogMap(string argType, bool ignoreMulti)
    {
        SortedDictionary<int, List<string>> funcList = new SortedDictionary<int, List<string>>();
        List<string> result = GetFuncListByReturnType(argType);
        if (result != null)
        {
            foreach (string key in result)
            {
                FunctionConfig config = GetFunctionConfig(key);
                // With ignoreMulti set, a function is skipped as soon as any parameter carries the
                // Multi attribute.
                if (ignoreMulti)
                {
                    bool isMulti = false;
                    foreach (var param in config.ParamList)
                    {
                        if (param.Attributes.Contains(ParamConfigAttributes.Multi))
                        {
                            isMulti = true;
                            break;
                        }
                    }
                    if (isMulti)
                    {
                        continue;
                    }
                }
                // HideInMod functions never appear in the grouping. A Catalog that fails to parse
                // falls into bucket 0.
                if (!config.HideInMod)
                {
                    Enum.TryParse(config.Catalog, out FunctionCatalog catalog);
                    if (!funcList.TryGetValue((int)catalog, out List<string> keyList))
                    {
                        keyList = new List<string>();
                        funcList[(int)catalog] = keyList;
                    }
                    keyList.Add(key);
                }

            }
        }
        return funcList;
    }

    /// <summary>
    /// Variant for a node whose first argument names a trigger variable. The variable's type
    /// chooses which return type to group by, and the grouping otherwise matches the other overload
    /// without the Multi filter. An unknown variable name gives an empty map.
    /// </summary>
    public SortedDictionary<int, List<string>> GetCatalogMap(CustomFunction function)
    {
        SortedDictionary<int, List<string>> funcList = new SortedDictionary<int, List<string>>();
        TriggerVariableInfo varInfo = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableInfo(function.ArgList[0].StringValue);
        if (varInfo == null)
        {
            return funcList;
        }
        // Indexer access: a variable whose Type has no entry in TriggerVariableTypeInfoMap throws
        // KeyNotFoundException.
        TriggerVariableTypeInfo typeInfo = SingletonMonoBehaviour<TriggerModel>.Instance.mGameData.TriggerVariableTypeInfoMap[varInfo.Type];
        List<string> result = GetFuncListByReturnType(typeInfo.FunctionArgType);
        if (result != null)
        {
            foreach (string key in result)
            {
                FunctionConfig config = GetFunctionConfig(key);
                if (!config.HideInMod)
                {
                    Enum.TryParse(config.Catalog, out FunctionCatalog catalog);
                    if (!funcList.TryGetValue((int)catalog, out List<string> keyList))
                    {
                        keyList = new List<string>();
                        funcList[(int)catalog] = keyList;
                    }
                    keyList.Add(key);
                }
            }
        }
        return funcList;
    }

    /// <summary>
    /// Runs one function node and returns its result. The caller owns the returned object and may
    /// recycle it. The result is null for a short-circuited no-return function or when the handler
    /// itself returns null.
    /// </summary>
    public FunctionReturnData Execute(CustomFunction function, Context context)
    {
        // Once the context is marked Returned, functions whose ReturnType is "Null" are skipped
        // and yield null. Functions that produce values still run.
        if (context != null && context.Returned)
        {
            FunctionConfig config = GetFunctionConfig(function.FuncType);
            if (config.ReturnType == "Null")
            {
                return null;
            }
        }

        // Handlers are found by name: FuncType "IntToFloat" binds the private method IntToFloat.
        // Only successful lookups are cached, so a name with no method repeats the reflection
        // lookup on every call.
        if (!mFuncHandlerMap.TryGetValue(function.FuncType, out Func<CustomFunction, Context, FunctionReturnData> dele))
        {
            Type t = typeof(FunctionModel);
            MethodInfo method = t.GetMethod(function.FuncType, BindingFlags.NonPublic | BindingFlags.Instance);
            if (method != null)
            {
                // The delegate is bound to the FunctionModel singleton instance, not to `this`.
                // CreateDelegate throws ArgumentException if a method with that name has a
                // different signature, and this step is outside the try block.
                dele = (Func<CustomFunction, Context, FunctionReturnData>)Delegate.CreateDelegate(typeof(Func<CustomFunction, Context, FunctionReturnData>), SingletonMonoBehaviour<FunctionModel>.Instance, method);
                mFuncHandlerMap.Add(function.FuncType, dele);
            }
        }
        if (dele != null)
        {
            FunctionReturnData result = null;
            try
            {
                result = dele(function, context);
            }
            catch (Exception ex)
            {
                // A throwing handler is replaced by a fresh, reset return data object and the
                // exception is logged, so callers always get a usable object back. Any pooled
                // objects the handler had taken are not returned to the stack.
                result = GetReturnData();
                Debug.Log(ex.Message + "\n" + ex.StackTrace);
            }
            
            return result;
        }
        else
        {
            // Unknown function types also produce a reset, empty result rather than null.
            return GetReturnData();
        }
    }


    /// <summary>
    /// Reuses the argument's carrier as the result, so IntValue stays set next to the new
    /// FloatValue; for example 3 gives FloatValue 3.0.
    /// </summary>
    FunctionReturnData IntToFloat(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        data.FloatValue = data.IntValue;
        return data;
    }

    FunctionReturnData StringToFloat(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        string value = GetArgObjectValue<string>(function, 0, context);
        if (!string.IsNullOrEmpty(value))
        {
            // float.TryParse with no culture argument uses the current culture. On failure it
            // writes 0, so "abc" yields FloatValue 0. A null or empty string leaves the reset
            // value.
            float.TryParse(value, out float result);
            data.FloatValue = result;
        }

        return data;
    }

    FunctionReturnData StringToInt(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        string value = GetArgObjectValue<string>(function, 0, context);
        if (!string.IsNullOrEmpty(value))
        {
            // Same pattern as StringToFloat; "12" gives 12, while "12.5" fails to parse and yields
            // 0.
            int.TryParse(value, out int result);
            data.IntValue = result;
        }

        return data;
    }

    FunctionReturnData FloatToInt(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        // Rounds up, not toward zero: 2.1 becomes 3 and -2.7 becomes -2.
        data.IntValue = Mathf.CeilToInt(data.FloatValue);
        return data;
    }
    FunctionReturnData IntToString(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        // The result object is the argument's carrier, so its IntValue is still present alongside
        // the new string.
        data.ObjectValue = data.IntValue.ToString();
        return data;
    }
    FunctionReturnData FloatToString(CustomFunction function, Context context)
    {
        FunctionReturnData data = function.GetArg(0).GetValue(context);
        // float.ToString uses the current culture, so the decimal separator depends on the
        // machine's settings.
        data.ObjectValue = data.FloatValue.ToString();
        return data;
    }

    FunctionReturnData GetSchoolPrestige(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        data.IntValue = SingletonMonoBehaviour<SchoolModel>.Instance.GetPrestige();
        return data;
    }

    FunctionReturnData GetSchoolMoral(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        data.IntValue = SingletonMonoBehaviour<SchoolModel>.Instance.Moral;
        return data;
    }

    FunctionReturnData GetAllianceID(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        // The argument's string is copied into a fresh object and its carrier is recycled. A
        // non-string ObjectValue becomes null.
        FunctionReturnData arg = function.GetArg(0).GetValue(context);
        string value = arg.ObjectValue as string;
        RecycleReturnData(arg);
        data.ObjectValue = value;
        return data;
    }

    FunctionReturnData GetAllianceName(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        FunctionReturnData arg = function.GetArg(0).GetValue(context);
        string value = arg.ObjectValue as string;
        RecycleReturnData(arg);
        AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(value);
        // An unknown alliance ID gives a null name, not an empty string.
        data.ObjectValue = allianceInfo?.GetName();

        return data;
    }

    FunctionReturnData GetCharacterInfoID(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        FunctionReturnData arg = function.GetArg(0).GetValue(context);
        // The character is looked up by the argument's IntValue before the carrier is recycled. A
        // missing character yields an empty string rather than null.
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(arg.IntValue);
        RecycleReturnData(arg);
        if (chr != null)
        {
            data.ObjectValue = chr.InfoID;
        }
        else
        {
            data.ObjectValue = string.Empty;
        }

        return data;
    }

    FunctionReturnData GetCharacterAge(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        FunctionReturnData arg = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(arg.IntValue);
        RecycleReturnData(arg);
        if (chr != null)
        {
            // A missing character leaves IntValue at its reset value.
            data.IntValue = chr.GetRealAge();
        }
        return data;
    }
    FunctionReturnData GetCharacterProperty(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        FunctionReturnData arg1 = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(arg1.IntValue);
        RecycleReturnData(arg1);
        // The second argument, the property type, is evaluated only when the character exists. Its
        // integer is cast directly to CharacterPropertyType.
        if (chr != null)
        {
            FunctionReturnData arg2 = function.GetArg(1).GetValue(context);
            int type = arg2.IntValue;
            RecycleReturnData(arg2);
            data.IntValue = chr.GetCurrentValue((CharacterPropertyType)type);
        }
        else
        {
            data.IntValue = 0;
        }

        return data;
    }

    FunctionReturnData GetCharacterPropertyMax(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        FunctionReturnData arg1 = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(arg1.IntValue);
        RecycleReturnData(arg1);
        if (chr != null)
        {
            FunctionReturnData arg2 = function.GetArg(1).GetValue(context);
            int type = arg2.IntValue;
            RecycleReturnData(arg2);
            data.IntValue = chr.GetMaxValue((CharacterPropertyType)type);
        }
        else
        {
            data.IntValue = 0;
        }

        return data;
    }

    /// <summary>
    /// Returns the context's selected-character list object itself, so changes the caller makes to
    /// it reach the context.
    /// </summary>
    FunctionReturnData GetFilterCharacterList(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        data.ObjectValue = context.GetObjectArg<List<int>>(ContextArgType.SelectedCharacterList);

        return data;
    }

    FunctionReturnData ConfirmedAmount(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        // A missing ConfirmedAmount entry leaves 0 from the TryGet out parameter; the two getters
        // below do the same.
        context.TryGetIntArg(ContextArgType.ConfirmedAmount, out int result);
        data.IntValue = result;
        return data;
    }
    FunctionReturnData GetFilterValue(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        context.TryGetIntArg(ContextArgType.FilterValue, out int result);
        data.IntValue = result;
        return data;
    }

    FunctionReturnData GetFilterFloatValue(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        context.TryGetFloatArg(ContextArgType.FilterFloat, out float result);
        data.FloatValue = result;
        return data;
    }

    FunctionReturnData GetFilterString(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        data.ObjectValue = context.GetObjectArg<string>(ContextArgType.FilterString);
        return data;
    }

    FunctionReturnData GetFilterCharacter(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        // A missing FilterCharacter entry becomes -1 instead of 0, keeping it apart from an ID of
        // 0. The other integer ID getters below use the same -1 fallback.
        if (!context.TryGetIntArg(ContextArgType.FilterCharacter, out int result))
        {
            result = -1;
        }
        data.IntValue = result;
        return data;
    }
    FunctionReturnData GetFilterBattleCell(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        // This getter falls back to 1024 instead of the -1 used by the other ID getters.
        if (!context.TryGetIntArg(ContextArgType.FilterBattleCell, out int result))
        {
            result = 1024;
        }
        data.IntValue = result;
        return data;
    }

    /// <summary>
    /// These string getters pass the context's value through unchanged, including null when the
    /// entry is absent.
    /// </summary>
    FunctionReturnData GetEnumMartialID(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        string result = context.GetObjectArg<string>(ContextArgType.EnumMartialID);
        data.ObjectValue = result;
        return data;
    }

    FunctionReturnData GetFilterMartialID(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        string result = context.GetObjectArg<string>(ContextArgType.FilterMartialID);
        data.ObjectValue = result;
        return data;
    }
    FunctionReturnData GetFilterMove(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        string result = context.GetObjectArg<string>(ContextArgType.FilterMartialMove);
        data.ObjectValue = result;
        return data;
    }

    FunctionReturnData GetFilterMapRegion(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        string result = context.GetObjectArg<string>(ContextArgType.FilterMapRegion);
        data.ObjectValue = result;
        return data;
    }

    FunctionReturnData GetEnumKnowledgeID(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        string result = context.GetObjectArg<string>(ContextArgType.EnumKnowledgeID);
        data.ObjectValue = result;
        return data;
    }

    FunctionReturnData GetFilterKnowledgeID(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        string result = context.GetObjectArg<string>(ContextArgType.FilterKnowledgeID);
        data.ObjectValue = result;
        return data;
    }

    FunctionReturnData GetFilterAllianceID(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        string result = context.GetObjectArg<string>(ContextArgType.FilterAlliance);
        data.ObjectValue = result;
        return data;
    }

    /// <summary>
    /// Resolves item instance, then its item info, then the info's ContainKnowledge string field. A
    /// missing item skips the branch through the null-conditional InfoID, and ObjectValue stays at
    /// its reset value.
    /// </summary>
    FunctionReturnData GetKnowledgeIDFromBook(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        int arg1 = GetArgIntValue(function, 0, context);
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(arg1);
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out ItemInfo itemInfo))
        {
            itemInfo.TryGetStringField(ItemInfoStringField.ContainKnowledge, out string infoID);
            data.ObjectValue = infoID;
        }
        return data;
    }
    /// <summary>
    /// Finds the KnowledgeBooks entry whose InfoID equals this item's InfoID and returns its
    /// MaxLvl. When there is no match or no knowledge info, IntValue keeps its reset value.
    /// </summary>
    FunctionReturnData GetKnowledgeMaxLvlFromBook(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        int arg1 = GetArgIntValue(function, 0, context);
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(arg1);
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out ItemInfo itemInfo))
        {
            itemInfo.TryGetStringField(ItemInfoStringField.ContainKnowledge, out string infoID);
            KnowledgeSkillInfo skillInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(infoID);
            if (skillInfo?.KnowledgeBooks != null)
            {
                foreach (var book in skillInfo.KnowledgeBooks)
                {
                    if (book.InfoID == itemData.InfoID)
                    {
                        data.IntValue = book.MaxLvl;
                        break;
                    }
                }
            }
        }
        return data;
    }
    /// <summary>
    /// Same search as GetKnowledgeMaxLvlFromBook, returning the matching book's MinLvl instead.
    /// </summary>
    FunctionReturnData GetKnowledgeMinLvlFromBook(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        int arg1 = GetArgIntValue(function, 0, context);
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(arg1);
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out ItemInfo itemInfo))
        {
            itemInfo.TryGetStringField(ItemInfoStringField.ContainKnowledge, out string infoID);
            KnowledgeSkillInfo skillInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(infoID);
            if (skillInfo?.KnowledgeBooks != null)
            {
                foreach (var book in skillInfo.KnowledgeBooks)
                {
                    if (book.InfoID == itemData.InfoID)
                    {
                        data.IntValue = book.MinLvl;
                        break;
                    }
                }
            }
        }
        return data;
    }
    FunctionReturnData GetFilterModifierInfo(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        string result = context.GetObjectArg<string>(ContextArgType.FilterModifierInfo);
        // Only a non-empty string is stored, so an empty context value leaves ObjectValue at its
        // reset value rather than "".
        if (!string.IsNullOrEmpty(result))
        {
            data.ObjectValue = result;
        }
        return data;
    }

    FunctionReturnData GetFilterModifier(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        if (!context.TryGetIntArg(ContextArgType.FilterModifier, out int modifierID))
        {
            modifierID = -1;
        }
        data.IntValue = modifierID;

        return data;
    }

    FunctionReturnData GetEnumItem(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        if (!context.TryGetIntArg(ContextArgType.EnumItem, out int itemID))
        {
            itemID = -1;
        }
        data.IntValue = itemID;
        return data;
    }
    FunctionReturnData GetFilterItem(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        if (!context.TryGetIntArg(ContextArgType.FilterItem, out int result))
        {
            result = -1;
        }
        data.IntValue = result;
        return data;
    }

    FunctionReturnData GetFilterItemInfo(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        string result = context.GetObjectArg<string>(ContextArgType.FilterItemInfo);
        if (!string.IsNullOrEmpty(result))
        {
            data.ObjectValue = result;
        }
        return data;
    }

    FunctionReturnData GetItemAvailableTimes(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();

        int arg1 = GetArgIntValue(function, 0, context);
        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(arg1);
        if (itemData != null)
        {
            // The true flag is passed straight to GetProperty; an unknown item ID leaves IntValue
            // at its reset value.
            data.IntValue = itemData.GetProperty(ItemProperty.AvailableTimes, true);
        }
        return data;
    }

    FunctionReturnData GetGameLevel(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        // Shifts the Difficulty enum's integer by one, so the enum's zero member reports level 1.
        data.IntValue = (int)SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.Difficulty + 1;
        return data;
    }

    FunctionReturnData GetGameVersion(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        data.IntValue = GlobalManager.CurrentArchiveVersion;
        return data;
    }

    FunctionReturnData GetEnumCharacter(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        if (!context.TryGetIntArg(ContextArgType.EnumCharacter, out int result))
        {
            result = -1;
        }
        data.IntValue = result;
        return data;
    }
    FunctionReturnData GetEnumModifier(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        if (!context.TryGetIntArg(ContextArgType.EnumModifier, out int result))
        {
            result = -1;
        }
        data.IntValue = result;
        return data;
    }
    FunctionReturnData GetFilterMaterial(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        data.ObjectValue = context.GetObjectArg<RecipeMaterial>(ContextArgType.FilterMaterial);
        return data;
    }
    FunctionReturnData GetFilterBattleEntity(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        data.ObjectValue = context.GetObjectArg<BattleEntity>(ContextArgType.FilterBattleEntity);
        return data;
    }
    FunctionReturnData GetLastCreatedBattleEntity(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        // Looks up the entity by BattleManager's last created ID; the context argument is not
        // used.
        data.ObjectValue = BattleManager.Instance.GetEntityByID(BattleManager.Instance.LastCreatedEntityID);
        return data;
    }

    FunctionReturnData GetEnumBattleEntity(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        data.ObjectValue = context.GetObjectArg<BattleEntity>(ContextArgType.EnumBattleEntity);
        return data;
    }
    FunctionReturnData GetFilterCharacterEntity(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        data.ObjectValue = context.GetObjectArg<string>(ContextArgType.FilterCharacterEntity);

        return data;
    }
    FunctionReturnData GetEnumCharacterEntity(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        data.ObjectValue = context.GetObjectArg<string>(ContextArgType.EnumCharacterEntity);

        return data;
    }

    FunctionReturnData GetFilterMapEntity(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        data.ObjectValue = context.GetObjectArg<string>(ContextArgType.FilterMapEntity);

        return data;
    }

    FunctionReturnData GetEnumMapEntity(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        data.ObjectValue = context.GetObjectArg<string>(ContextArgType.EnumMapEntity);

        return data;
    }

    FunctionReturnData GetEnumMapEntityInfo(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        data.ObjectValue = context.GetObjectArg<string>(ContextArgType.EnumMapEntityInfo);

        return data;
    }

    FunctionReturnData GetFilterMapEntityInfo(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        data.ObjectValue = context.GetObjectArg<string>(ContextArgType.FilterMapEntityInfo);

        return data;
    }


    /// <summary>
    /// Reads the leader's character ID from CharacterModel user data; it needs no arguments or
    /// context.
    /// </summary>
    FunctionReturnData GetLeader(CustomFunction function, Context context)
    {
        FunctionReturnData data = GetReturnData();
        data.IntValue = SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID;
        return data;
    }

    FunctionReturnData GetCharacterFromEntityData(CustomFunction function, Context context)
    {
        // The argument's carrier becomes the result. ObjectValue keeps the entity ID string, and
        // IntValue becomes the target ID only for a Character entity; any other entity type or an
        // unknown ID gives -1.
        FunctionReturnData returnData =  function.GetArg(0).GetValue(context);
        string entityID = returnData.ObjectValue as string;
        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(entityID);
        if (entityData != null && entityData.GetEntityType() == MapEntityType.Character)
        {
            returnData.IntValue = entityData.TargetID;
        }
        else
        {
            returnData.IntValue = -1;
        }
        return returnData;
    }

    FunctionReturnData GetItemFromEntityData(CustomFunction function, Context context)
    {
        // Same as GetCharacterFromEntityData but accepts only Item entities; anything else gives
        // -1.
        FunctionReturnData returnData = function.GetArg(0).GetValue(context);
        string entityID = returnData.ObjectValue as string;
        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(entityID);
        if (entityData != null && entityData.GetEntityType() == MapEntityType.Item)
        {
            returnData.IntValue = entityData.TargetID;
        }
        else
        {
            returnData.IntValue = -1;
        }
        return returnData;
    }

    FunctionReturnData GetCharacterName(CustomFunction function, Context context)
    {
        // Reuses the argument carrier, so IntValue still holds the character ID next to the name.
        // An unknown ID yields an empty string.
        FunctionReturnData returnData = function.GetArg(0).GetValue(context);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(returnData.IntValue);
        if (chr != null)
        {
            returnData.ObjectValue = chr.GetName();
        }
        else
        {
            returnData.ObjectValue = string.Empty;
        }

        return returnData;
    }
}
