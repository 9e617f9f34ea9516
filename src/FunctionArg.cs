/*
 * Holds one argument of a scripted function as a tagged value: ValueType says which payload field
 * (int, float, string, bool, compound key or nested CustomFunction) is meaningful, and ParamIndex
 * ties the argument to a slot in the owning function's parameter list. Convert and Export move it
 * to and from JSON, and CopyTo duplicates it. At run time, GetValue and the typed getters turn
 * literals, nested functions and trigger variables into values carried in pooled
 * FunctionReturnData, which callers hand back to FunctionModel. In the editor, ToDesc, Validate,
 * EditValue, InitArg and CheckDependentArg look up per-type private static handlers by the
 * parameter's ArgType name. Init finds those handlers by reflection and fills five static maps, so
 * it must run before any of those lookups can find a handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;

/// <summary>
/// Each instance can form a small tree, with an optional nested CustomFunction in FunctionValue and
/// an optional ExtraArg. Export, Convert, CopyTo and Validate all walk that tree recursively. All
/// state is in plain mutable fields, so an argument referenced from two places changes for both
/// unless CopyTo is used to make a separate one.
/// </summary>
public class FunctionArg
{
    /// <summary>
    /// Holds a FunctionValueType as an int, and decides which value field is in use. Setting it
    /// does not clear the other fields.
    /// </summary>
    public int ValueType;

    /// <summary>
    /// Slot of this argument in the owning function's ParamList. Many handlers index config and
    /// sibling arguments with it.
    /// </summary>
    public int ParamIndex;

    /// <summary>
    /// Written and read back as the third number of the "fields" array. Nothing else in this class
    /// reads it, and CopyTo does not copy it.
    /// </summary>
    public int SortIdx;

    /// <summary>
    /// Used to resolve Flag-qualified variables. It is expected to be set whenever Flag is not
    /// None.
    /// </summary>
    public FunctionArg ExtraArg;

    /// <summary>
    /// Common makes ToDesc, GetVariableValue and GetValue read the variable by its key alone. Every
    /// other value sends the lookup through ExtraArg. Export saves Flag only when ExtraArg is
    /// present.
    /// </summary>
    public VariableFlag Flag;

    /// <summary>
    /// The value properties are skipped by generic serialization and cloning. Export and CopyTo
    /// handle them explicitly instead.
    /// </summary>
    [NonSerializedProperty]
    [NonClonedProperty]
    public CompoundKey CompoundValue
    {
        // All six value properties are plain pass-throughs with no side effects. Handlers in this
        // class often read or write the backing fields directly, and that behaves exactly the same
        // as going through the property.
        get { return compoundValue; }
        set { compoundValue = value; }
    }

    [NonSerializedProperty]
    [NonClonedProperty]
    public int IntValue
    {
        // Many ArgTypes share the int payload: enum members, table IDs, list indexes, formation
        // and cell IDs, times and quest stages are all stored here. Each type's _Desc, _Edit and
        // _Validate handlers decide what the number means.
        get { return intValue; }
        set { intValue = value; }
    }

    [NonSerializedProperty]
    [NonClonedProperty]
    public float FloatValue
    {
        // Only the Float kind and the FloatValue handlers use this field. Export writes it with
        // the writer's float overload, and Convert reads it back as a double and narrows it.
        get { return floatValue; }
        set { floatValue = value; }
    }

    [NonSerializedProperty]
    [NonClonedProperty]
    public string StringValue
    {
        // Holds the String payload and, for the Variable kind, the variable key. Many ArgTypes
        // also keep IDs here, and some store composite text such as "skillID/moveID" or
        // "mapID/regionID" that their handlers split on '/'.
        get { return stringValue; }
        set { stringValue = value; }
    }

    [NonSerializedProperty]
    [NonClonedProperty]
    public bool BoolValue
    {
        // GetBoolValue and GetValue read it only for the Bool kind. BoolValue_Desc and
        // BoolValue_Edit are the handlers that show and set it.
        get { return boolValue; }
        set { boolValue = value; }
    }

    [NonSerializedProperty]
    [NonClonedProperty]
    public CustomFunction FunctionValue
    {
        // Meaningful only for the Function kind. GetValue and GetFunctionValue execute it when it
        // is set. When it is null they return fresh pooled data instead.
        get { return functionValue; }
        set { functionValue = value; }
    }

    private bool boolValue;

    private float floatValue;

    private int intValue;

    /// <summary>
    /// InitArg and TriggerVariable_Edit set it to a key built from the current mod ID and 0. The
    /// TerrainEffectTemplate handlers use it as their lookup key.
    /// </summary>
    private CompoundKey compoundValue;

    private string stringValue;

    private CustomFunction functionValue;

    /// <summary>
    /// Storage kept aside from the value fields. It is not copied, cloned or saved.
    /// </summary>
    private int cacheIntValue;

    /// <summary>
    /// Handler maps keyed by argument type name and filled only by Init. They are empty until Init
    /// runs, so every lookup falls back to the generic behaviour before that.
    /// </summary>
    private static Dictionary<string, Func<CustomFunction, FunctionArg, string>> mDescHandlerMap = new Dictionary<string, Func<CustomFunction, FunctionArg, string>>();

    /// <summary>
    /// The key is the ArgType name. InitArg looks it up with the key its caller passes in, not with
    /// one read from the function config.
    /// </summary>
    private static Dictionary<string, Action<CustomFunction, FunctionArg>> mInitHandlerMap = new Dictionary<string, Action<CustomFunction, FunctionArg>>();

    /// <summary>
    /// Validate consults this map only for literal kinds. TriggerVariableValue_Validate also
    /// consults it for the ArgType that the chosen variable's type maps to.
    /// </summary>
    private static Dictionary<string, Func<CustomFunction, FunctionArg, bool>> mValidateHandlerMap = new Dictionary<string, Func<CustomFunction, FunctionArg, bool>>();

    /// <summary>
    /// These handlers receive a slot index instead of an argument. CheckDependentArg always passes
    /// ParamIndex - 1.
    /// </summary>
    private static Dictionary<string, Func<CustomFunction, int, bool>> mCheckDependentHandlerMap = new Dictionary<string, Func<CustomFunction, int, bool>>();

    /// <summary>
    /// Both EditValue overloads and TriggerVariableValue_Edit use this map. A type with no entry
    /// falls back to a plain integer prompt.
    /// </summary>
    private static Dictionary<string, Action<CustomFunction, FunctionArg>> mEditHandlerMap = new Dictionary<string, Action<CustomFunction, FunctionArg>>();

    /// <summary>
    /// Copies the kind, the flag and all of the payload fields to target. ExtraArg and
    /// FunctionValue are cloned deeply, so editing the copy's nested function or extra argument
    /// does not change this instance. ParamIndex, SortIdx and cacheIntValue are not copied, so
    /// target keeps its own values for those.
    /// </summary>
    public void CopyTo(FunctionArg target)
    {
        target.ValueType = ValueType;
        target.Flag = Flag;
        // A null ExtraArg here sets target.ExtraArg to null as well, so copying replaces the
        // target's extra argument instead of merging with it.
        target.ExtraArg = ExtraArg?.CloneObject(true);
        target.boolValue = boolValue;
        target.floatValue = floatValue;
        target.intValue = intValue;
        // CompoundKey is assigned directly, with no clone call, unlike the two nested objects
        // above.
        target.compoundValue = compoundValue;
        target.stringValue = stringValue;
        // In the same way, a null FunctionValue clears target's nested function.
        target.functionValue = functionValue?.CloneObject(true);
    }

    /// <summary>
    /// Builds an argument from JSON in either of two layouts. The compact layout keeps ValueType,
    /// ParamIndex and SortIdx in a "fields" array, in that order, with the payload under "value".
    /// The keyed layout uses a separate property for each one and puts the payload under "Value".
    /// Export only ever writes the compact layout, so the keyed branch exists only to read input in
    /// the other shape.
    /// </summary>
    public static FunctionArg Convert(LitJson.IJsonWrapper input)
    {
        // When their keys are absent, ParamIndex, SortIdx and Flag keep the defaults of a new
        // object, which is 0 for the ints and the default member for Flag.
        var functionArg = new FunctionArg();
        // Only the presence of "fields" picks the layout. An input that has both "fields" and
        // keyed properties is read as compact, and its keyed ValueType, ParamIndex and SortIdx are
        // ignored.
        if (input.TryGetData("fields", out var dataArr))
        {
            // The position in this array is the meaning of each number: 0 is ValueType, 1 is
            // ParamIndex and 2 is SortIdx. This order has to match the order Export writes them
            // in.
            var list = (IList) dataArr;
            // The array must hold at least three entries. Reading a missing index throws instead
            // of falling back to a default.
            functionArg.ValueType = ((LitJson.IJsonWrapper) list[0]).GetInt();
            functionArg.ParamIndex = ((LitJson.IJsonWrapper) list[1]).GetInt();
            functionArg.SortIdx = ((LitJson.IJsonWrapper) list[2]).GetInt();
            // dataArr is reused for the payload. If "value" is absent, TryGetData leaves it as
            // whatever it sets on failure, and the type switch below has to cope with that.
            input.TryGetData("value", out dataArr);
        }
        else
        {
            // In the keyed layout each key is optional. A missing key leaves that field at 0.
            if (input.TryGetData("ValueType", out dataArr))
            {
                functionArg.ValueType = dataArr.GetInt();
            }

            if (input.TryGetData("ParamIndex", out dataArr))
            {
                functionArg.ParamIndex = dataArr.GetInt();
            }

            if (input.TryGetData("SortIdx", out dataArr))
            {
                functionArg.SortIdx = dataArr.GetInt();
            }

            // The keyed layout uses a capital "Value" key, while the compact branch reads
            // lowercase "value".
            input.TryGetData("Value", out dataArr);
        }

        // The payload is read according to ValueType, so ValueType must already be set before this
        // switch. For Int, Float and Bool, a missing payload falls back to 0, 0f or false. For
        // String and Variable, it falls back to null.
        switch ((FunctionValueType) functionArg.ValueType)
        {
            case FunctionValueType.Function:
                // The payload is passed to CustomFunction.Convert unchecked, even when it is
                // missing or is the JSON null that Export writes for an empty Function argument.
                functionArg.FunctionValue = CustomFunction.Convert(dataArr);
                break;
            case FunctionValueType.Int:
                functionArg.IntValue = dataArr?.GetInt() ?? default;
                break;
            case FunctionValueType.Compound:
                // CompoundKey.Convert also receives the payload without a null check. Compound is
                // the only value kind besides Function with no fallback here.
                functionArg.compoundValue = CompoundKey.Convert(dataArr);
                break;
            case FunctionValueType.Float:
                // JSON numbers are read as double and narrowed to float, so a value such as 0.1
                // comes back as the nearest float.
                functionArg.FloatValue = (float) (dataArr?.GetDouble() ?? default);
                break;
            case FunctionValueType.String:
            // A Variable argument stores the variable's key in StringValue, so it is read the same
            // way as a String.
            case FunctionValueType.Variable:
                functionArg.StringValue = dataArr?.GetString();
                break;
            case FunctionValueType.Bool:
                // The null test short-circuits, so a missing payload yields false without calling
                // GetBoolean.
                functionArg.BoolValue = dataArr != null && dataArr.GetBoolean();
                break;
        }

        // 其他数据
        if (input.TryGetData("flag", out dataArr))
        {
            // "flag" and "arg" are read in both layouts and after the payload, so keyed input can
            // carry them too.
            functionArg.Flag = (VariableFlag) dataArr.GetInt();
        }

        if (input.TryGetData("arg", out dataArr))
        {
            // ExtraArg is parsed by this same method, so an "arg" object can contain its own "arg"
            // and be read recursively.
            functionArg.ExtraArg = Convert(dataArr);
        }

        // Payload fields that do not match ValueType stay at their defaults, so a parsed argument
        // carries no stale values in the other fields.
        return functionArg;
    }

    /// <summary>
    /// Writes the compact "fields" layout that Convert reads first. The order of the three numbers
    /// in the array is part of the format.
    /// </summary>
    public static void Export(FunctionArg arg, LitJson.JsonStreamWriter writer)
    {
        // The object written has the shape
        // {"fields":[ValueType,ParamIndex,SortIdx],"flag":…,"arg":{…},"value":…}, and "flag" and
        // "arg" are optional.
        writer.WriteObjectStart();
        writer.WritePropertyName("fields");
        writer.WriteArrayStart();

        // For example, ValueType 2 in slot 1 with SortIdx 0 is written as "fields":[2,1,0].
        writer.Write(arg.ValueType);
        writer.Write(arg.ParamIndex);
        writer.Write(arg.SortIdx);

        writer.WriteArrayEnd(true);

        // "flag" and "arg" are written only when an ExtraArg exists. On reload, an argument
        // without one therefore gets Flag's default value, no matter what Flag held before it was
        // saved.
        if (arg.ExtraArg != null)
        {
            // Flag is written as its underlying int, and Convert casts the int straight back to
            // VariableFlag.
            writer.WritePropertyName("flag");
            writer.Write((int) arg.Flag);

            writer.WritePropertyName("arg");
            // The nested argument is written in the same object shape, inside "arg".
            Export(arg.ExtraArg, writer);
        }

        // The payload always goes under lowercase "value", which matches the compact branch of
        // Convert.
        writer.WritePropertyName("value");
        // Convert reads the payload before "flag" and "arg" but looks each key up by name, so it
        // does not depend on the order in which they are written.
        switch ((FunctionValueType) arg.ValueType)
        {
            case FunctionValueType.Function:
                if (arg.FunctionValue != null)
                {
                    // The nested function writes its own JSON object here, and Convert reads it
                    // back through CustomFunction.Convert.
                    arg.FunctionValue.Export(writer);
                }
                else
                {
                    // A Function argument with no function is written as JSON null. Convert then
                    // passes that value to CustomFunction.Convert.
                    writer.Write((string) null);
                }

                break;
            case FunctionValueType.Compound:
                // Compound serialization is handed to CompoundKey, and Convert hands the same
                // payload back to CompoundKey.Convert.
                CompoundKey.Export(arg.compoundValue, writer);
                break;
            case FunctionValueType.Int:
                writer.Write(arg.IntValue);
                break;
            case FunctionValueType.Float:
                writer.Write(arg.FloatValue);
                break;
            case FunctionValueType.Bool:
                writer.Write(arg.BoolValue);
                break;
            // String, Variable and any unlisted type all fall through to StringValue.
            default:
                // Because a null StringValue is written through the string overload, an unset
                // String or Variable argument round-trips as null.
                writer.Write(arg.StringValue);
                break;
        }

        writer.WriteObjectEnd(true);
    }

    public override string ToString()
    {
        // Gives the raw payload as text. ToDesc uses it when a type has no _Desc handler, and
        // TriggerVariableValue_Desc uses it for non-string types. A Function kind gives only a
        // fixed word here, not the nested description.
        switch ((FunctionValueType) ValueType)
        {
            case FunctionValueType.Function:
                return "Function";
            case FunctionValueType.Int:
                return intValue.ToString();
            case FunctionValueType.Compound:
                return compoundValue.ToString();
            case FunctionValueType.Float:
                // float.ToString uses the current culture, so a value such as 1.5 can be written
                // with a different decimal separator on different machines.
                return floatValue.ToString();
            case FunctionValueType.String:
            case FunctionValueType.Variable:
                // May return null for String or Variable kinds. ToDesc treats null the same as
                // empty.
                return stringValue;
            case FunctionValueType.Bool:
                return boolValue.ToString();
            default:
                // An unknown kind gives an empty string, which ToDesc replaces with the red type
                // name.
                return string.Empty;
        }
    }

    /// <summary>
    /// Returns the side int that CopyTo, Export and Convert never touch. A copied or reloaded
    /// argument therefore starts with 0 here.
    /// </summary>
    public int GetCacheIntValue()
    {
        return cacheIntValue;
    }

    public void SetCacheIntValue(int value)
    {
        this.cacheIntValue = value;
    }

    /// <summary>
    /// Makes a new argument for parameter slot index. If the config does not allow a literal value,
    /// the argument is forced to the Function kind, so it can only be filled by a nested function.
    /// </summary>
    public static FunctionArg Get(FunctionArgTypeConfig argConfig, int index)
    {
        // No payload is set here, so every value field starts at its type default until InitArg or
        // a setter fills it. SortIdx and Flag also keep their defaults.
        var arg = new FunctionArg()
        {
            ValueType = argConfig.CanEditValue ? argConfig.ValueType : (int) FunctionValueType.Function,
            ParamIndex = index,
        };

        return arg;
    }

    /// <summary>
    /// Fills the five static handler maps by reflection. For each argument type name in the game
    /// data, it looks for private static methods on this class named "&lt;TypeName&gt;_Desc",
    /// "_Init", "_Edit", "_Validate" and "_CheckDependentArg". A handler method is picked up only
    /// if its name matches a config key exactly. Renaming a method or a config key silently drops
    /// that handler, and the generic fallback is used instead.
    /// </summary>
    public static void Init()
    {
        var type = typeof(FunctionArg);
        // Dictionary.Add throws if a key is added twice. That means Init must run only once per
        // process, because a second call would fail on the first type that has a handler. Since
        // the maps are static, they also outlive any reload of the game data.
        foreach (var p in SingletonMonoBehaviour<FunctionModel>.Instance.mArgGameData.FunctionArgTypeConfigMap)
        {
            // Keys come from FunctionArgTypeConfigMap, so a handler method whose name prefix
            // matches no config key is never registered.
            var argTypeName = p.Key;

            // 描述文案生成方法
            var descMethodInfo = type.GetMethod(argTypeName + "_Desc", BindingFlags.Static | BindingFlags.NonPublic);
            // GetMethod returns null when no method has the name. It would throw
            // AmbiguousMatchException if two overloads shared the name, so each handler name must
            // be unique.
            if (descMethodInfo != null)
            {
                // CreateDelegate throws if the method's signature does not match the delegate
                // type, so a _Desc handler must take (CustomFunction, FunctionArg) and return
                // string.
                var descHandler =
                    (Func<CustomFunction, FunctionArg, string>) Delegate.CreateDelegate(
                        typeof(Func<CustomFunction, FunctionArg, string>), descMethodInfo);
                mDescHandlerMap.Add(argTypeName, descHandler);
            }

            // 初始化方法
            var initMethodInfo = type.GetMethod(argTypeName + "_Init", BindingFlags.Static | BindingFlags.NonPublic);
            if (initMethodInfo != null)
            {
                // An _Init handler must take (CustomFunction, FunctionArg) and return void, or
                // delegate creation throws during Init.
                var initHandler =
                    (Action<CustomFunction, FunctionArg>) Delegate.CreateDelegate(
                        typeof(Action<CustomFunction, FunctionArg>),
                        initMethodInfo);
                mInitHandlerMap.Add(argTypeName, initHandler);
            }

            // 编辑方法
            var editMethodInfo = type.GetMethod(argTypeName + "_Edit", BindingFlags.Static | BindingFlags.NonPublic);
            if (editMethodInfo != null)
            {
                // _Edit handlers have the same void signature as _Init handlers. They open a panel
                // and apply the result later through a callback.
                var editHandler =
                    (Action<CustomFunction, FunctionArg>) Delegate.CreateDelegate(typeof(Action<CustomFunction, FunctionArg>),
                        editMethodInfo);
                mEditHandlerMap.Add(argTypeName, editHandler);
            }

            // 验证方法
            var validateMethodInfo = type.GetMethod(argTypeName + "_Validate", BindingFlags.Static | BindingFlags.NonPublic);
            if (validateMethodInfo != null)
            {
                // A _Validate handler must return bool. A false result makes Validate fail.
                var validateHandler =
                    (Func<CustomFunction, FunctionArg, bool>) Delegate.CreateDelegate(
                        typeof(Func<CustomFunction, FunctionArg, bool>), validateMethodInfo);
                mValidateHandlerMap.Add(argTypeName, validateHandler);
            }

            // 依赖参数检查
            var checkDependentMethodInfo = type.GetMethod(argTypeName + "_CheckDependentArg",
                BindingFlags.Static | BindingFlags.NonPublic);
            if (checkDependentMethodInfo != null)
            {
                // A _CheckDependentArg handler takes an int slot index as its second parameter,
                // not a FunctionArg.
                var checkDependentHandler =
                    (Func<CustomFunction, int, bool>) Delegate.CreateDelegate(typeof(Func<CustomFunction, int, bool>),
                        checkDependentMethodInfo);
                mCheckDependentHandlerMap.Add(argTypeName, checkDependentHandler);
            }
        }
    }

    #region 编辑器方法

    /// <summary>
    /// Resets the value to the default for this argument type. A registered "_Init" handler takes
    /// priority. Without one, the value field that matches ValueType is cleared. The other value
    /// fields keep their old contents.
    /// </summary>
    public void InitArg(string argKey, CustomFunction customFunction)
    {
        // The key comes from the caller. ToDesc, Validate, EditValue and CheckDependentArg instead
        // read ArgType from the function config.
        if (mInitHandlerMap.TryGetValue(argKey, out var handler))
        {
            // A registered handler fully replaces the generic reset. ItemProperty_Init, for
            // example, writes only IntValue, and only if it finds a visible enum member.
            handler(customFunction, this);
        }
        else
        {
            // Without a handler, the reset follows the current ValueType, so ValueType must be set
            // before this call. An argument from Get already has it set.
            switch ((FunctionValueType) ValueType)
            {
                case FunctionValueType.Function:
                    // Only the nested function is dropped. ExtraArg and Flag are left as they
                    // were.
                    FunctionValue = null;
                    break;
                case FunctionValueType.String:
                case FunctionValueType.Variable:
                    // The reset uses an empty string, not null, so ToString and Export give "" for
                    // a freshly reset String or Variable.
                    StringValue = string.Empty;
                    break;
                case FunctionValueType.Int:
                    IntValue = default;
                    break;
                case FunctionValueType.Compound:
                    // A Compound value starts with the current mod's ID and 0. It is not
                    // CompoundKey.zero, so it stays tied to the mod being edited.
                    compoundValue = new CompoundKey(Custom.Distribution.ModManager.CurModID, 0);
                    break;
                case FunctionValueType.Float:
                    FloatValue = default;
                    break;
                case FunctionValueType.Bool:
                    BoolValue = default;
                    break;
            }
        }
    }

    /// <summary>
    /// Builds the readable text shown in the editor, which may contain TextMeshPro color tags. Red
    /// text marks an argument that is unset or does not resolve.
    /// </summary>
    public string ToDesc(CustomFunction customFunction, bool showFilterColor = false)
    {
        // 变量特例
        if (ValueType == (int) FunctionValueType.Variable)
        {
            var triggerVariableModel = SingletonMonoBehaviour<TriggerModel>.Instance;
            var triggerVariableInfo = triggerVariableModel.GetVariableInfo(stringValue);
            // A missing variable returns before Flag is checked, so an unknown key is reported
            // even when ExtraArg is also unset.
            if (triggerVariableInfo == null)
            {
                return "<color=#ff0000>未选择变量</color>";
            }

            switch (Flag)
            {
                case VariableFlag.Common:
                    // For example, a variable named Gold is shown as "(Gold)".
                    return $"({triggerVariableInfo.Name})";
                // Any Flag other than Common means the variable is read through ExtraArg, whose
                // nested function description goes in front of the variable's name.
                default:
                    // For any flag other than Common, both ExtraArg and its FunctionValue must be
                    // non-null here, because both are dereferenced directly.
                    var extraArgDesc = ExtraArg.FunctionValue.ToDesc(false, showFilterColor);
                    return $"{extraArgDesc} 的 ({triggerVariableInfo.Name})";
            }
        }

        // 参数描述
        var functionModel = SingletonMonoBehaviour<FunctionModel>.Instance;
        // customFunction must be non-null here, and its FuncType must resolve to a config, because
        // functionConfig is used without a null check.
        var functionConfig = functionModel.GetFunctionConfig(customFunction.FuncType);
        // ParamIndex outside the function's parameter list is shown as "not selected", which also
        // avoids the ParamList lookups below.
        if (functionConfig.ParamList.Count <= ParamIndex)
        {
            return "<color=#ff0000>未选择</color>";
        }

        // desc stays null for a Function argument with no nested function. The fallback below
        // turns that into the red type name.
        string desc = null;
        // 0 is the raw value compared against here, where the other branches compare against the
        // enum. The Function branch in Convert, InitArg and GetValue corresponds to this check.
        if (ValueType == 0)
        {
            // A Function argument is described only by its nested function. The ArgType's _Desc
            // handler is not consulted on this path.
            if (functionValue != null)
            {
                desc = $"({functionValue.ToDesc(false, showFilterColor)})";
            }
        }
        else
        {
            // Handlers are chosen by the parameter's ArgType from the config, not by ValueType.
            // Two parameters with the same ValueType can therefore be described differently.
            if (mDescHandlerMap.TryGetValue(functionConfig.ParamList[ParamIndex].ArgType, out var handler))
            {
                // The handler receives the owning function, so handlers that read sibling
                // arguments, such as QuestStage or Anim, see that function's current values.
                desc = handler(customFunction, this);
            }
            else
            {
                // With no handler, the raw payload text is used. For example, IntValue 42 shows as
                // "42" and a Bool shows as "True" or "False".
                desc = ToString();
            }
        }

        // Handlers return null or an empty string when the stored value does not resolve in the
        // game data. Both cases fall back to the type's display name in red, so a missing
        // reference is visible but the text is never blank.
        if (string.IsNullOrEmpty(desc))
        {
            // GetFunctionArgConfig must return a config for the parameter's ArgType, because its
            // Name is read without a check.
            var argTypeInfo =
                functionModel.GetFunctionArgConfig(functionConfig.ParamList[ParamIndex]
                    .ArgType);
            desc = $"<color=#ff0000>{argTypeInfo.Name}</color>";
        }

        // The result is either text from a handler or nested function, or red markup. It is never
        // null or empty.
        return desc;
    }

    /// <summary>
    /// Returns true only if the value is consistent with the game data and fits the parameter it
    /// fills. customFunction may be null. In that case functionConfig is looked up with a null
    /// FuncType, which skips the parameter-type checks below.
    /// </summary>
    public bool Validate(CustomFunction customFunction)
    {
        // ExtraArg is validated with no owning function, so only its own kind and contents are
        // checked, not which slot it occupies.
        if (ExtraArg != null && !ExtraArg.Validate(null))
        {
            // A failing ExtraArg makes the whole argument fail before this argument's own value is
            // examined.
            return false;
        }

        var functionModel = SingletonMonoBehaviour<FunctionModel>.Instance;
        var triggerVariableModel = SingletonMonoBehaviour<TriggerModel>.Instance;

        var functionConfig =
            functionModel.GetFunctionConfig(customFunction != null ? customFunction.FuncType : null);
        // TriggerVariableValue parameters take their expected type from the variable named by
        // argument 0 of the same function, not from their own config.
        if (functionConfig != null && functionConfig.ParamList[ParamIndex].ArgType == "TriggerVariableValue")
        {
            // Argument 0 is read as the target variable's key. TriggerVariableValue_Desc, _Edit
            // and _Validate read it the same way.
            var functionArg = customFunction.GetArg(0);
            var variableInfo = triggerVariableModel.GetVariableInfo(functionArg.StringValue);
            if (variableInfo != null)
            {
                if (ValueType == (int) FunctionValueType.Variable)
                {
                    // A variable passed as the value has to be of the same variable type as the
                    // target variable. A missing variable gives null, which never equals a real
                    // type.
                    if (variableInfo.Type !=
                        triggerVariableModel.GetVariableInfo(stringValue)?.Type)
                    {
                        return false;
                    }
                }
                else if (ValueType == (int) FunctionValueType.Function)
                {
                    // A Function argument with no nested function always fails, in this branch and
                    // in the general one below.
                    if (functionValue == null)
                    {
                        return false;
                    }

                    // An unknown FuncType on the nested function fails before its return type is
                    // compared.
                    var fc = functionModel.GetFunctionConfig(functionValue.FuncType);
                    if (fc == null)
                    {
                        return false;
                    }

                    // A function returning "Any" is accepted for any variable type. Otherwise its
                    // return type must map to an argument config whose VariableType is the same as
                    // the variable's type.
                    if (fc.ReturnType != "Any")
                    {
                        // The ReturnType name is used as an ArgType name, and that config's
                        // VariableType is what gets compared.
                        var argInfo = functionModel.GetFunctionArgConfig(fc.ReturnType);
                        if (argInfo == null)
                        {
                            return false;
                        }

                        if (argInfo.VariableType != variableInfo.Type)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // For literal values, the variable type is mapped to an argument type, and
                    // that argument type's ValueType must match this argument's kind.
                    var variableTypeInfo = triggerVariableModel.mGameData.TriggerVariableTypeInfoMap[variableInfo.Type];
                    // Every variable type must have an entry in TriggerVariableTypeInfoMap,
                    // because the indexer above throws when the key is missing.
                    var triggerVariableValueArgTypeInfo =
                        functionModel.GetFunctionArgConfig(variableTypeInfo.FunctionArgType);
                    // For example, if the variable's type maps to an ArgType whose ValueType is
                    // Int, then a Float literal here fails and an Int literal passes.
                    if (triggerVariableValueArgTypeInfo.ValueType != ValueType)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // When argument 0 names no variable, a TriggerVariableValue parameter fails
                // whatever this argument holds.
                return false;
            }
        }
        else
        {
            if (ValueType == (int) FunctionValueType.Variable)
            {
                // An unknown variable key always fails, even when there is no owning function to
                // compare the variable's type against.
                var variableInfo = triggerVariableModel.GetVariableInfo(StringValue);
                if (variableInfo != null)
                {
                    // With no owning function, any existing variable passes, because the
                    // parameter-type checks need functionConfig.
                    if (functionConfig != null)
                    {
                        var functionParamConfig = functionConfig.ParamList[ParamIndex];
                        // A "List" parameter takes any variable whose type maps to an argument
                        // config marked IsList.
                        if (functionParamConfig.ArgType == "List")
                        {
                            var variableTypeInfo =
                                triggerVariableModel.mGameData.TriggerVariableTypeInfoMap[variableInfo.Type];
                            var argInfo = functionModel.GetFunctionArgConfig(variableTypeInfo.FunctionArgType);
                            // argInfo is used without a null check, so every variable type's
                            // FunctionArgType must have an argument config.
                            if (!argInfo.IsList)
                            {
                                return false;
                            }
                        }
                        else if (functionParamConfig.ArgType != "Any")
                        {
                            var argInfo = functionModel.GetFunctionArgConfig(functionParamConfig.ArgType);
                            // For example, a parameter whose ArgType has VariableType X accepts
                            // only variables whose Type is X. The "Any" ArgType skips this
                            // comparison.
                            if (argInfo.VariableType != variableInfo.Type)
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            else if (ValueType == (int) FunctionValueType.Function)
            {
                // Unlike the TriggerVariableValue branch, this path also rejects obsolete
                // functions and validates the nested function recursively.
                if (functionValue == null)
                {
                    return false;
                }

                // An unknown FuncType on the nested function fails before the Obsolete flag or the
                // return type is examined.
                var fc = functionModel.GetFunctionConfig(functionValue.FuncType);
                if (fc == null)
                {
                    return false;
                }

                // Obsolete functions fail validation even when their return type would fit.
                if (fc.Obsolete)
                {
                    return false;
                }

                if (functionConfig != null)
                {
                    var functionParamConfig = functionConfig.ParamList[ParamIndex];
                    if (functionParamConfig.ArgType == "List")
                    {
                        var argInfo = functionModel.GetFunctionArgConfig(fc.ReturnType);
                        // A function returning "Any" passes a List parameter only if "Any" itself
                        // has an argument config marked IsList. The "Any" shortcut below applies
                        // only to non-List parameters.
                        if (argInfo == null || !argInfo.IsList)
                        {
                            return false;
                        }
                    }
                    else if (functionParamConfig.ArgType != "Any" &&
                             fc.ReturnType != "Any" &&
                             fc.ReturnType != functionParamConfig.ArgType)
                    {
                        // Reached only when the parameter and the return type are both concrete
                        // names and differ. For example, a function returning X can fill a
                        // parameter of ArgType X or "Any", and a function returning "Any" can fill
                        // any non-List parameter.
                        return false;
                    }
                }

                // The nested function is validated last, so its own arguments are checked
                // recursively.
                if (!functionValue.Validate())
                {
                    return false;
                }
            }
            else
            {
                // Literal values need functionConfig to be non-null. The kind must match the
                // argument config's ValueType before the type-specific handler runs.
                var functionArgTypeInfo =
                    functionModel.GetFunctionArgConfig(functionConfig.ParamList[ParamIndex].ArgType);
                // Because ExtraArg is validated with a null function, an ExtraArg that holds a
                // literal would reach this branch with no config. Only Function and Variable kinds
                // avoid that.
                if (functionArgTypeInfo.ValueType != ValueType)
                {
                    return false;
                }

                // Types with no "_Validate" handler pass once the kind matches.
                if (mValidateHandlerMap.TryGetValue(functionConfig.ParamList[ParamIndex].ArgType,
                        out var validateHandler))
                {
                    // The handler gets the owning function, so checks on sibling arguments, such
                    // as QuestStage reading argument 0, use the function being validated.
                    if (!validateHandler(customFunction, this))
                    {
                        return false;
                    }
                }
            }
        }

        // Every failure above returns at once, so reaching this line means every check that
        // applied has passed.
        return true;
    }

    /// <summary>
    /// Returns true when the argument this one depends on resolves. It returns false when the type
    /// declares no dependency at all, so callers cannot tell "no dependency" apart from "dependency
    /// missing".
    /// </summary>
    public bool CheckDependentArg(CustomFunction customFunction)
    {
        var functionModel = SingletonMonoBehaviour<FunctionModel>.Instance;
        // Like ToDesc, this needs a non-null function whose FuncType resolves, and ParamIndex must
        // be inside ParamList.
        var functionConfig = functionModel.GetFunctionConfig(customFunction.FuncType);
        if (mCheckDependentHandlerMap.TryGetValue(functionConfig.ParamList[ParamIndex].ArgType, out var handler))
        {
            // The dependency is passed as the slot just before this one. For example, ParamIndex 2
            // passes index 1. Some handlers ignore it and always read argument 0.
            return handler(customFunction, ParamIndex - 1);
        }

        // For example, a StringValue parameter has no _CheckDependentArg handler and so always
        // returns false here.
        return false;
    }

    /// <summary>
    /// True for kinds that are resolved when the script runs, and false for literals stored in the
    /// argument.
    /// </summary>
    public bool IsDynamicValue()
    {
        // Compound, Int, Float, String, Bool and unknown kinds all fall through to false.
        var functionValueType = (FunctionValueType) ValueType;
        switch (functionValueType)
        {
            case FunctionValueType.Function:
            case FunctionValueType.Variable:
                return true;
        }

        return false;
    }

    #endregion

    #region 具体值获取方法

    /// <summary>
    /// The typed getters return the literal for their own kind and resolve Function or Variable
    /// kinds when the script runs. Every other kind gives a default value: 0, 0f, CompoundKey.zero,
    /// false or "".
    /// </summary>
    public int GetIntValue(Context context)
    {
        var valueType = (FunctionValueType) ValueType;
        if (valueType == FunctionValueType.Int)
        {
            // The literal path needs no pooled object and returns the stored field directly.
            return intValue;
        }

        if (valueType == FunctionValueType.Function)
        {
            // The return data comes from a pool. The value is read out before the object is
            // recycled, because after recycling its fields may be reused.
            var functionReturnData = GetFunctionValue(context);
            var value = functionReturnData.IntValue;
            SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(functionReturnData);
            return value;
        }

        if (valueType == FunctionValueType.Variable)
        {
            var functionReturnData = GetVariableValue(context);
            var value = functionReturnData.IntValue;
            SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(functionReturnData);
            // The Variable path recycles in the same way. GetVariableValue has already recycled
            // any data taken from ExtraArg.
            return value;
        }

        // Kinds are never converted. For example, a Float argument holding 2.5 gives 0 here, not
        // 2.
        return 0;
    }

    public float GetFloatValue(Context context)
    {
        var valueType = (FunctionValueType) ValueType;
        if (valueType == FunctionValueType.Float)
        {
            return floatValue;
        }

        if (valueType == FunctionValueType.Function)
        {
            var functionReturnData = GetFunctionValue(context);
            var value = functionReturnData.FloatValue;
            SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(functionReturnData);
            return value;
        }

        if (valueType == FunctionValueType.Variable)
        {
            var functionReturnData = GetVariableValue(context);
            var value = functionReturnData.FloatValue;
            SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(functionReturnData);
            return value;
        }

        // For example, an Int argument holding 3 gives 0f here, not 3f.
        return 0f;
    }

    public CompoundKey GetCompoundValue(Context context)
    {
        var valueType = (FunctionValueType) ValueType;
        if (valueType == FunctionValueType.Compound)
        {
            return compoundValue;
        }

        if (valueType == FunctionValueType.Function)
        {
            var functionReturnData = GetFunctionValue(context);
            var value = functionReturnData.CompoundValue;
            SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(functionReturnData);
            return value;
        }

        if (valueType == FunctionValueType.Variable)
        {
            var functionReturnData = GetVariableValue(context);
            var value = functionReturnData.CompoundValue;
            SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(functionReturnData);
            return value;
        }

        // The fallback for other kinds is CompoundKey.zero, not the mod-scoped key that InitArg
        // stores.
        return CompoundKey.zero;
    }

    public bool GetBoolValue(Context context)
    {
        var valueType = (FunctionValueType) ValueType;
        if (valueType == FunctionValueType.Bool)
        {
            return boolValue;
        }

        if (valueType == FunctionValueType.Function)
        {
            var functionReturnData = GetFunctionValue(context);
            var value = functionReturnData.BoolValue;
            SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(functionReturnData);
            return value;
        }

        if (valueType == FunctionValueType.Variable)
        {
            var functionReturnData = GetVariableValue(context);
            var value = functionReturnData.BoolValue;
            SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(functionReturnData);
            return value;
        }

        // A non-Bool literal such as an Int of 1 gives false. It is not treated as truthy.
        return false;
    }

    /// <summary>
    /// A String literal is returned from StringValue here. GetValue, by contrast, puts it in
    /// ObjectValue.
    /// </summary>
    public string GetStringValue(Context context)
    {
        var valueType = (FunctionValueType) ValueType;
        if (valueType == FunctionValueType.String)
        {
            // A String literal is returned even when it is null. Only other literal kinds map to
            // "".
            return stringValue;
        }

        if (valueType == FunctionValueType.Function)
        {
            var functionReturnData = GetFunctionValue(context);
            var value = functionReturnData.StringValue;
            SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(functionReturnData);
            return value;
        }

        if (valueType == FunctionValueType.Variable)
        {
            var functionReturnData = GetVariableValue(context);
            var value = functionReturnData.StringValue;
            SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(functionReturnData);
            return value;
        }

        // Int, Float, Bool and Compound literals all give "" here, not their text form. ToString
        // produces the text form.
        return string.Empty;
    }

    /// <summary>
    /// Uses GetValue, so it works for every kind. The cast with as gives null when ObjectValue is
    /// not a T. The return data is recycled before returning, so only the extracted reference
    /// survives.
    /// </summary>
    public T GetObjectValue<T>(Context context) where T : class
    {
        // GetValue sets ObjectValue itself only for the String kind. Function and Variable kinds
        // depend on the executed function or the variable lookup to fill it.
        var functionReturnData = GetValue(context);
        var value = functionReturnData.ObjectValue as T;
        SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(functionReturnData);
        return value;
    }

    /// <summary>
    /// A Function argument with no function yields fresh pooled data, so the typed getters read
    /// that object's values.
    /// </summary>
    private FunctionReturnData GetFunctionValue(Context context)
    {
        if (functionValue != null)
        {
            // Execute's result is passed on without being recycled. Each typed getter recycles it
            // after reading one field.
            return functionValue.Execute(context);
        }

        return SingletonMonoBehaviour<FunctionModel>.Instance.GetReturnData();
    }

    /// <summary>
    /// With Flag None, the variable is read directly by its key. Any other flag first evaluates
    /// ExtraArg as an int and passes it with the flag and key, so ExtraArg must be set whenever
    /// Flag is not None.
    /// </summary>
    private FunctionReturnData GetVariableValue(Context context)
    {
        // returnData is taken from the pool before Flag is checked, so both branches fill the same
        // object and the caller recycles only this one.
        var returnData = SingletonMonoBehaviour<FunctionModel>.Instance.GetReturnData();
        switch (Flag)
        {
            case VariableFlag.Common:
                // The Common lookup uses only the key. ExtraArg is not evaluated on this path.
                SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableValue(stringValue, returnData);
                break;
            default:
                // ExtraArg is evaluated with GetValue, so it may be of any kind, but only its
                // IntValue is passed on as the qualifier.
                var returnData2 = ExtraArg.GetValue(context);
                var extraArgValue = returnData2.IntValue;
                // The flag, the evaluated int and the key go to TriggerModel together, and that
                // model decides how the flag qualifies the lookup.
                SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableValue(Flag, extraArgValue, stringValue,
                    returnData);
                // The data from the inner evaluation is recycled as soon as its int has been read.
                // The caller recycles the outer returnData.
                SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(returnData2);
                break;
        }

        return returnData;
    }

    /// <summary>
    /// Always hands back pooled FunctionReturnData that the caller must recycle through
    /// FunctionModel.RecycleReturnData. Each kind fills only its own field.
    /// </summary>
    public FunctionReturnData GetValue(Context context)
    {
        // The Variable case below repeats GetVariableValue step by step, so the two must be
        // changed together.
        FunctionReturnData returnData;
        switch ((FunctionValueType) ValueType)
        {
            case FunctionValueType.Function:
                if (functionValue != null)
                {
                    // The executed function's data is returned as is, and nothing is reset on this
                    // path.
                    returnData = functionValue.Execute(context);
                }
                else
                {
                    returnData = SingletonMonoBehaviour<FunctionModel>.Instance.GetReturnData();
                    // IntValue is set explicitly because the pooled object may still hold a value
                    // from its previous use.
                    returnData.IntValue = 0;
                }

                break;
            case FunctionValueType.Variable:
                // One pooled object is filled by the variable lookup and returned. The ExtraArg
                // result is a separate pooled object.
                returnData = SingletonMonoBehaviour<FunctionModel>.Instance.GetReturnData();
                switch (Flag)
                {
                    case VariableFlag.Common:
                        SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableValue(stringValue, returnData);
                        break;
                    default:
                        var returnData2 = ExtraArg.GetValue(context);
                        var extraArgValue = returnData2.IntValue;
                        SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableValue(Flag, extraArgValue, stringValue,
                            returnData);
                        SingletonMonoBehaviour<FunctionModel>.Instance.RecycleReturnData(returnData2);
                        break;
                }

                break;
            case FunctionValueType.Int:
                returnData = SingletonMonoBehaviour<FunctionModel>.Instance.GetReturnData();
                // Each literal case writes only its own field into the pooled object. The other
                // fields keep whatever GetReturnData supplies.
                returnData.IntValue = intValue;
                break;
            case FunctionValueType.Compound:
                returnData = SingletonMonoBehaviour<FunctionModel>.Instance.GetReturnData();
                returnData.CompoundValue = compoundValue;
                break;
            case FunctionValueType.Float:
                returnData = SingletonMonoBehaviour<FunctionModel>.Instance.GetReturnData();
                returnData.FloatValue = floatValue;
                break;
            case FunctionValueType.String:
                returnData = SingletonMonoBehaviour<FunctionModel>.Instance.GetReturnData();
                // Strings travel in ObjectValue, which is how GetObjectValue<string> reads them.
                returnData.ObjectValue = stringValue;
                break;
            case FunctionValueType.Bool:
                returnData = SingletonMonoBehaviour<FunctionModel>.Instance.GetReturnData();
                returnData.BoolValue = boolValue;
                break;
            // Unknown kinds yield 0 in IntValue rather than throwing.
            default:
                returnData = SingletonMonoBehaviour<FunctionModel>.Instance.GetReturnData();
                returnData.IntValue = 0;
                break;
        }

        // Callers must recycle what is returned. GetObjectValue does so, while the typed getters
        // call GetFunctionValue and GetVariableValue instead and never call this method.
        return returnData;
    }

    #endregion

    #region 回调函数

    /// <summary>
    /// Shows plain integer text, for example "42" for IntValue 42. The result is never empty, so an
    /// integer argument never shows the red fallback.
    /// </summary>
    private static string Value_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = arg.IntValue.ToString();
        return desc;
    }

    /// <summary>
    /// The parameter config can override either label through "TrueText" and "FalseText". Each
    /// label falls back to its own built-in text independently.
    /// </summary>
    private static string BoolValue_Desc(CustomFunction function, FunctionArg arg)
    {
        var functionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(function
            .FuncType);
        var paramConfig = functionConfig.ParamList[arg.ParamIndex];
        if (arg.BoolValue)
        {
            if (paramConfig.TryGetStringValue("TrueText", out var text))
            {
                return text;
            }

            return "是";
        }

        if (paramConfig.TryGetStringValue("FalseText", out var text2))
        {
            return text2;
        }

        return "不是";
    }

    /// <summary>
    /// The texts come from the parameter config's EnumTexts, keyed by IntValue. Enum_Edit offers
    /// exactly those entries.
    /// </summary>
    private static string Enum_Desc(CustomFunction function, FunctionArg arg)
    {
        var functionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(function
            .FuncType);
        var paramConfig = functionConfig.ParamList[arg.ParamIndex];
        // If the stored number has no text, this description resets arg.IntValue to the config's
        // "DefaultEnumID", or to 0 when that key is missing. Rendering the text can therefore
        // change the value.
        if (!paramConfig.EnumTexts.TryGetValue(arg.IntValue, out var text))
        {
            paramConfig.TryGetIntValue("DefaultEnumID", out var defaultID);
            arg.IntValue = defaultID;
            // If the default ID also has no text, text is left null and ToDesc shows the red type
            // name, but IntValue keeps the reset value.
            paramConfig.EnumTexts.TryGetValue(defaultID, out text);
        }

        return text;
    }

    /// <summary>
    /// Shows the stored flag string without checking that it exists. A null or empty flag falls
    /// through to ToDesc's red fallback, while MapFlag_Validate checks existence.
    /// </summary>
    private static string MapFlag_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = arg.StringValue;
        return desc;
    }

    /// <summary>
    /// Enum-backed handlers cast IntValue to the enum and show its ToChinese text. Validity is
    /// checked separately: WeatherType_Validate compares the number with the count of WeatherInfos.
    /// </summary>
    private static string WeatherType_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((Weather) arg.IntValue).ToChinese();
        return desc;
    }

    /// <summary>
    /// Formatted with the current culture, the same as ToString.
    /// </summary>
    private static string FloatValue_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = arg.FloatValue.ToString();
        return desc;
    }

    /// <summary>
    /// An empty string is returned as is, so ToDesc shows the red type name, which matches
    /// StringValue_Validate rejecting it.
    /// </summary>
    private static string StringValue_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = arg.StringValue;
        return desc;
    }

    /// <summary>
    /// The text comes from CharacterPropertyType, while ChrProperty_Validate requires the int to be
    /// a key in ChrPropertyInfoMap.
    /// </summary>
    private static string ChrProperty_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((CharacterPropertyType) arg.IntValue).ToChinese();
        return desc;
    }

    /// <summary>
    /// The DispatchType enum gives the text. Validation instead requires the same int to be a key
    /// in DispatchInfoMap.
    /// </summary>
    private static string DispatchType_Desc(CustomFunction function, FunctionArg arg)
    {
        var dispatchType = (DispatchType) arg.IntValue;
        var desc = dispatchType.ToChinese();
        return desc;
    }

    /// <summary>
    /// There is no MartialProperty_Validate, so any int passes Validate once the kind matches. Only
    /// the enum picker in MartialProperty_Edit limits the choice.
    /// </summary>
    private static string MartialProperty_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((MartialProperty) arg.IntValue).ToChinese();
        return desc;
    }

    private static string MartialMove_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        if (!string.IsNullOrEmpty(arg.StringValue))
        {
            // The value is stored as "skillID/moveID", the format written by MartialMove_Edit. For
            // example, "abc/3" means move 3 of skill abc.
            var split = arg.StringValue.Split('/');
            if (split.Length >= 2)
            {
                var skillID = split[0];
                // As in MartialMove_Validate, the part after '/' must parse as an int.
                var moveID = int.Parse(split[1]);
                var skillModel = SingletonMonoBehaviour<MartialSkillModel>.Instance;
                var skillInfo = skillModel.GetSkillInfoByID(skillID);
                if (skillInfo != null)
                {
                    // moveName is null when the skill has no move with that ID, which leaves desc
                    // null and shows the red type name.
                    var moveName = skillInfo.GetMovesText(moveID, "Name");
                    if (moveName != null)
                    {
                        // For example, skill name S and move name M give "S/M".
                        desc = $"{skillInfo.GetName()}/{moveName}";
                    }
                }
            }
        }

        return desc;
    }

    /// <summary>
    /// Uses the MartialMoveProperty enum. Like MartialProperty, this type has no _Validate handler.
    /// </summary>
    private static string MovesProperty_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((MartialMoveProperty) arg.IntValue).ToChinese();
        return desc;
    }

    private static string ModifierState_Desc(CustomFunction function, FunctionArg arg)
    {
        // Colour tags in the model's description are stripped, so any colouring comes only from
        // ToDesc's own markup.
        var desc =
            SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierStateDesc((ModifierState)
                arg.IntValue).StripColorTags();
        return desc;
    }

    /// <summary>
    /// Casts to ModifierFlags. ModifierFlag_Edit's enum picker returns one int, which is stored as
    /// is.
    /// </summary>
    private static string ModifierFlag_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((ModifierFlags) arg.IntValue).ToChinese();
        return desc;
    }

    /// <summary>
    /// Uses EntityProperty. CharacterEntityProperty below uses a different enum, even though its
    /// name is close.
    /// </summary>
    private static string EntityProperty_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((EntityProperty) arg.IntValue).ToChinese();
        return desc;
    }

    /// <summary>
    /// This ArgType uses the EntityPropertyForTrigger enum, not EntityProperty, and
    /// CharacterEntityProperty_Edit opens the same enum.
    /// </summary>
    private static string CharacterEntityProperty_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((EntityPropertyForTrigger) arg.IntValue).ToChinese();
        return desc;
    }
    
    /// <summary>
    /// BattleType, RegionAttributes, RegionDirection, BattleGridDirection and AllianceType all
    /// follow the same cast-and-translate pattern, and none has a _Validate handler.
    /// </summary>
    private static string BattleType_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((BattleType) arg.IntValue).ToChinese();
        return desc;
    }

    private static string RegionAttributes_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((RegionAttributes) arg.IntValue).ToChinese();
        return desc;
    }

    private static string RegionDirection_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((RegionDirection) arg.IntValue).ToChinese();
        return desc;
    }
    
    private static string BattleGridDirection_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((BattleGridDirection) arg.IntValue).ToChinese();
        return desc;
    }

    private static string AllianceType_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((AllianceType) arg.IntValue).ToChinese();
        return desc;
    }

    /// <summary>
    /// The text comes from MartialFeatureType, while MartialFeature_Validate treats the int as an
    /// index into MartialFeatureList.
    /// </summary>
    private static string MartialFeature_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((MartialFeatureType) arg.IntValue).ToChinese();
        return desc;
    }

    /// <summary>
    /// Looks up the Experience category of character settings. FamilyBackground_Desc does the same
    /// lookup in the Family category.
    /// </summary>
    private static string CharacterExperience_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var setting =
            SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting(ChrSettingType.Experience, arg
                .StringValue);
        if (setting != null)
        {
            desc = setting.Name;
        }

        return desc;
    }

    private static string SpecialFormation_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        // Only null is guarded. An empty key still goes to the ZhenFaMap lookup.
        if (arg.stringValue != null)
        {
            if (SingletonMonoBehaviour<BattleModel>.Instance.mGameData.ZhenFaMap.TryGetValue(arg.stringValue,
                    out var zhenFa))
            {
                desc = zhenFa.Name;
            }
        }

        return desc;
    }

    private static string NativeFX_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        // GetNativeFX returns the asset through its out parameter. The text shown is the stored
        // key, not a name taken from the asset.
        EditableAssetsManager.GetNativeFX(arg.stringValue, out var nativeFx);
        if (nativeFx != null)
        {
            desc = arg.stringValue;
        }

        return desc;
    }

    private static string FX_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        // Same pattern as NativeFX_Desc, but with the FX lookup.
        EditableAssetsManager.GetFX(arg.stringValue, out var anim);
        if (anim != null)
        {
            desc = arg.stringValue;
        }

        return desc;
    }

    private static string Characteristic_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        // A null result leaves desc null, which shows the red type name.
        var characteristic = SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(arg.stringValue);
        if (characteristic != null)
        {
            desc = characteristic.Name;
        }

        return desc;
    }

    private static string FamilyBackground_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var setting =
            SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting(ChrSettingType.Family, arg.StringValue);
        if (setting != null)
        {
            desc = setting.Name;
        }

        return desc;
    }

    /// <summary>
    /// Shows the stored ID when the localization table contains it, not the localized text.
    /// </summary>
    private static string LanguageText_Desc(CustomFunction function, FunctionArg arg)
    {
        if (Singleton<LocalizationManager>.Instance.ContainsText(arg.StringValue))
        {
            return arg.StringValue;
        }

        return null;
    }

    /// <summary>
    /// BattleActionType, BattleActionResult and BattleActionTargetType each have an _Edit handler
    /// that opens the same enum, and none has further validation beyond the kind check.
    /// </summary>
    private static string BattleActionType_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((BattleActionType) arg.IntValue).ToChinese();
        return desc;
    }

    private static string BattleActionResult_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((BattleActionResult) arg.IntValue).ToChinese();
        return desc;
    }

    private static string BattleActionTargetType_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((BattleActionTargetType) arg.IntValue).ToChinese();
        return desc;
    }

    private static string BattleTeamFilter_Desc(CustomFunction function, FunctionArg arg)
    {
        var characterEntityProperty = (BattleTeamFilter) arg.IntValue;
        var desc = characterEntityProperty.ToChinese();
        return desc;
    }

    /// <summary>
    /// The ArgType is Nature but the enum is ChrNature. Nature_Validate checks the number against
    /// the length of CharacterNatureTable.
    /// </summary>
    private static string Nature_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((ChrNature) arg.IntValue).ToChinese();
        return desc;
    }

    private static string RecordType_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((RecordType) arg.IntValue).ToChinese();
        return desc;
    }

    private static string BattleResult_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((BattleResult) arg.IntValue).ToChinese();
        return desc;
    }

    /// <summary>
    /// The MapActionType enum supplies the text, while MapAction_Validate requires the int to be a
    /// key in MapActionMap.
    /// </summary>
    private static string MapAction_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((MapActionType) arg.IntValue).ToChinese();
        return desc;
    }

    private static string Formular_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var formulaName = arg.StringValue;
        Formular formula = null;
        // A null name skips the lookup, so formula stays null and so does desc.
        if (formulaName != null)
        {
            formula = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(formulaName);
        }

        if (formula != null)
        {
            desc = formula.Name;
        }

        return desc;
    }

    private static string MartialID_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var martialID = arg.StringValue;
        // A null ID skips the lookup, while an empty ID is still passed to GetSkillInfoByID.
        if (martialID != null)
        {
            var info = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
            if (info != null)
            {
                desc = info.GetName();
            }
        }

        return desc;
    }

    private static string KnowledgeID_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var KnowledgeID = arg.StringValue;
        if (KnowledgeID != null)
        {
            // The same null-guarded lookup pattern as MartialID_Desc, against KnowledgeModel.
            var info = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(KnowledgeID);
            if (info != null)
            {
                desc = info.GetName();
            }
        }

        return desc;
    }

    /// <summary>
    /// MartialType maps to the MartialSkillType enum, which MartialType_Edit also opens.
    /// </summary>
    private static string MartialType_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((MartialSkillType) arg.IntValue).ToChinese();
        return desc;
    }

    /// <summary>
    /// This is the same BattleTeam enum whose TEAM_ENEMY and TEAM_PLAYER members filter the two
    /// formation types below.
    /// </summary>
    private static string BattleTeam_Desc(CustomFunction function, FunctionArg arg)
    {
        var characterEntityProperty = (BattleTeam) arg.IntValue;
        var desc = characterEntityProperty.ToChinese();
        return desc;
    }

    private static string BuildingInfoID_Desc(CustomFunction function, FunctionArg arg)
    {
        // BuildingInfoID_Edit takes this int from the BuildingType enum picker, and it is then
        // looked up here as a building info ID. The text shown is the localized NameID.
        var info = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingInfoByID(arg.IntValue);
        var desc = info != null ? Singleton<LocalizationManager>.Instance.GetText(info.NameID) : null;
        return desc;
    }

    private static string CharacterInfoID_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var info = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(arg.StringValue);
        if (info != null)
        {
            // Shows the name first and then the ID, because the format places argument {1} before
            // {0}.
            return Singleton<LocalizationManager>.Instance.Format("{1} {0}", info.ID, info.GetName());
        }

        return desc;
    }

    /// <summary>
    /// The ArgType name differs from its enum, CompareType. EqualOperator and ArithmeticOperator
    /// below map to EqualType and ArithmeticOperator.
    /// </summary>
    private static string ComparisonOperator_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((CompareType) arg.IntValue).ToChinese();
        return desc;
    }

    private static string EqualOperator_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((EqualType) arg.IntValue).ToChinese();
        return desc;
    }

    private static string ArithmeticOperator_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((ArithmeticOperator) arg.IntValue).ToChinese();
        return desc;
    }

    /// <summary>
    /// ItemQuality_Validate treats the same int as an index into QualityInfos.
    /// </summary>
    private static string ItemQuality_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((ItemQuality) arg.IntValue).ToChinese();
        return desc;
    }

    /// <summary>
    /// EquipmentPosition_Validate treats the int as an index into equipmentPositionInfos.
    /// </summary>
    private static string EquipmentPosition_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((EquipmentPosition) arg.IntValue).ToChinese();
        return desc;
    }

    /// <summary>
    /// ItemProperty_Init sets the starting value and skips members marked HideInEditor.
    /// </summary>
    private static string ItemProperty_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((ItemProperty) arg.IntValue).ToChinese();
        return desc;
    }

    /// <summary>
    /// ItemInfoAttributes_Init picks the starting value by the same rule as ItemProperty_Init.
    /// </summary>
    private static string ItemInfoAttributes_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((ItemInfoAttributes) arg.IntValue).ToChinese();
        return desc;
    }

    /// <summary>
    /// EntityEvent and PlayerEvent each pair with an _Edit handler that opens the same enum, and
    /// neither has a _Validate handler.
    /// </summary>
    private static string EntityEvent_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((EntityEvent) arg.IntValue).ToChinese();
        return desc;
    }

    private static string PlayerEvent_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((PlayerEvent) arg.IntValue).ToChinese();
        return desc;
    }

    /// <summary>
    /// The "{1} {0}" format shows the colourless name first and then the ID. ItemEntity_Desc and
    /// EnvironmentObjEntity_Desc use the identical lookup, so none of the three checks what kind of
    /// entity the ID refers to.
    /// </summary>
    private static string CharacterEntity_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(arg.StringValue);
        if (entityData != null)
        {
            var name = entityData.GetColorlessName();
            desc = Singleton<LocalizationManager>.Instance.Format("{1} {0}", entityData.ID, name);
        }

        return desc;
    }

    private static string ItemEntity_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(arg.StringValue);
        if (entityData != null)
        {
            var name = entityData.GetColorlessName();
            desc = Singleton<LocalizationManager>.Instance.Format("{1} {0}", entityData.ID, name);
        }

        return desc;
    }

    private static string EnvironmentObjEntity_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(arg.StringValue);
        if (entityData != null)
        {
            var name = entityData.GetColorlessName();
            desc = Singleton<LocalizationManager>.Instance.Format("{1} {0}", entityData.ID, name);
        }

        return desc;
    }

    /// <summary>
    /// Uses MapEntityType, which EntityType_Edit also opens.
    /// </summary>
    private static string EntityType_Desc(CustomFunction function, FunctionArg arg)
    {
        var type = (MapEntityType) arg.IntValue;
        return type.ToChinese();
    }

    private static string ItemInfo_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(arg.StringValue, out var itemInfo))
        {
            // The colourless name is used, so the item's own colour markup does not mix with
            // ToDesc's red markup.
            desc = itemInfo.ColorlessName;
        }

        return desc;
    }

    /// <summary>
    /// Formations are looked up by int ID within the current mod.
    /// </summary>
    private static string BattleFormation_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var formation =
            SingletonMonoBehaviour<BattleModel>.Instance.GetFormation(Custom.Distribution.ModManager.CurModID, arg
                .intValue);
        // Each of these formation handlers accepts only formations of its own type. An ID that
        // belongs to a player formation is not described as an enemy formation, and the reverse is
        // also true.
        if (formation != null && formation.Type == (int)BattleTeam.TEAM_ENEMY)
        {
            desc = formation.Name;
        }

        return desc;
    }

    private static string MartialSpecial_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        // An unknown ID leaves desc null. MartialSpecial_Validate uses the same
        // TryGetMartialSpecial lookup.
        if (SingletonMonoBehaviour<MartialSkillModel>.Instance.TryGetMartialSpecial(arg.intValue,
                out var martialSpecial))
        {
            desc = martialSpecial.Name;
        }

        return desc;
    }

    private static string BattleFormationPlayer_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var formation =
            SingletonMonoBehaviour<BattleModel>.Instance.GetFormation(Custom.Distribution.ModManager.CurModID, arg
                .intValue);
        if (formation != null && formation.Type == (int)BattleTeam.TEAM_PLAYER)
        {
            desc = formation.Name;
        }

        return desc;
    }

    /// <summary>
    /// The cell lookup uses the grid held by BattleManager.Instance, so the result depends on which
    /// grid is currently loaded.
    /// </summary>
    private static string BattleGridCellID_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        // Only the cell's existence is checked. The text shows the numeric ID and nothing about
        // the cell itself.
        if (BattleManager.Instance.mGrid.TryGetCell(arg.intValue, out var cell))
        {
            // For example, cell 12 is shown as the fixed label followed by "12".
            desc = Singleton<LocalizationManager>.Instance.Format("位置{0}", arg.intValue.ToString());
        }

        return desc;
    }

    private static string ItemType_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        // The ItemType enum picker supplies the int, which is then resolved through the model's
        // item type info and its localized NameID.
        var itemInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetItemTypeInfo(arg.IntValue);
        if (itemInfo != null)
        {
            desc = Singleton<LocalizationManager>.Instance.GetText(itemInfo.NameID);
        }

        return desc;
    }

    private static string ItemSubType_Desc(CustomFunction function, FunctionArg arg)
    {
        // Same as ItemType_Desc, but with sub-type info. ItemSubType_Validate instead checks
        // ItemSubTypeInfoMap directly.
        var subItemInfo = SingletonMonoBehaviour<ItemModel>.Instance.GetSubItemTypeInfo(arg.IntValue);
        if (subItemInfo != null)
        {
            return Singleton<LocalizationManager>.Instance.GetText(subItemInfo.NameID);
        }

        return null;
    }

    private static string Gender_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        // Resolves the GenderType value picked in Gender_Edit to its type info and localized name.
        var itemInfo = SingletonMonoBehaviour<CharacterModel>.Instance.GetGenderTypeInfo(arg.IntValue);
        if (itemInfo != null)
        {
            desc = Singleton<LocalizationManager>.Instance.GetText(itemInfo.NameID);
        }

        return desc;
    }

    /// <summary>
    /// EntityTempValue_Init sets the starting member by skipping those marked HideInEditor.
    /// </summary>
    private static string EntityTempValue_Desc(CustomFunction function, FunctionArg arg)
    {
        return ((EntityTempValue) arg.IntValue).ToChinese();
    }

    /// <summary>
    /// A null QuestInfo returns null, which shows the red type name.
    /// </summary>
    private static string Quest_Desc(CustomFunction function, FunctionArg arg)
    {
        var questInfo = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(arg.StringValue);
        if (questInfo != null)
        {
            return questInfo.GetName();
        }

        return null;
    }

    private static string QuestStage_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        // Quest stage and requirement arguments depend on argument 0 of the same function being
        // the quest ID.
        var questInfo = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(function.ArgList[0].StringValue);
        if (questInfo != null)
        {
            // -1 is the "not yet accepted" stage. It is described and validated even though the
            // quest defines no such stage.
            if (arg.IntValue == -1)
            {
                // For example, IntValue -1 is shown as "[-1]" followed by the fixed label.
                desc = Singleton<LocalizationManager>.Instance.Format("[{0}]*未接取*", arg.IntValue.ToString());
            }
            else
            {
                var questAllStageInfo = questInfo.GetStage(arg.IntValue);
                if (questAllStageInfo != null)
                {
                    // For example, stage 3 named N is shown as "[3]N".
                    desc = Singleton<LocalizationManager>.Instance.Format("[{0}]{1}", arg.IntValue.ToString(),
                        questAllStageInfo.GetName());
                }
            }
        }

        return desc;
    }

    private static string QuestRequirement_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var questInfo =
            SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(function.ArgList[0].StringValue);
        // The requirement's text comes from the quest's own language data, not from the global
        // localization manager.
        if (questInfo != null && questInfo.TryGetRequirenment(arg.intValue, out var objective))
        {
            var languageData = questInfo.GetLanguageData();
            desc = languageData.GetText(objective.TextID);
        }

        return desc;
    }

    private static string Anim_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        // The skill ID is read from the argument just before this one, so ParamIndex must be at
        // least 1. Anim_CheckDependentArg and Anim_Edit use the same slot.
        var martialInfo =
            SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(function.ArgList[arg.ParamIndex - 1]
                .StringValue);
        if (martialInfo != null)
        {
            var animInfo = martialInfo.GetAnimInfo(arg.intValue);
            if (animInfo != null)
            {
                // For example, anim 4 named N is shown as "4 N".
                desc = Singleton<LocalizationManager>.Instance.Format("{0} {1}", arg.IntValue.ToString(), animInfo.Name);
            }
        }

        return desc;
    }

    /// <summary>
    /// Returns true only when argument 0 exists and names a known quest. QuestStage_Desc, _Edit and
    /// _Validate depend on the same condition.
    /// </summary>
    private static bool QuestStage_CheckDependentArg(CustomFunction function, int dependencyParamIndex)
    {
        var depQuestIDArg = function.GetArg(0);
        if (depQuestIDArg == null)
        {
            return false;
        }

        var questInfo = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(depQuestIDArg.StringValue);
        if (questInfo == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same check as QuestStage_CheckDependentArg, because requirements also depend on the quest ID
    /// in argument 0.
    /// </summary>
    private static bool QuestRequirement_CheckDependentArg(CustomFunction function, int dependencyParamIndex)
    {
        var depQuestIDArg = function.GetArg(0);
        if (depQuestIDArg == null)
        {
            return false;
        }

        var questInfo = SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(depQuestIDArg.StringValue);
        if (questInfo == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Uses the index it is passed, so the skill ID must be in the preceding slot. For example, an
    /// Anim parameter at ParamIndex 2 needs a valid skill ID in slot 1.
    /// </summary>
    private static bool Anim_CheckDependentArg(CustomFunction function, int dependencyParamIndex)
    {
        var depMartialIDArg = function.GetArg(dependencyParamIndex);
        if (depMartialIDArg == null)
        {
            return false;
        }

        var martialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(depMartialIDArg
            .StringValue);
        if (martialInfo == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// True once argument 0 names a known variable, which the TriggerVariableValue description,
    /// editor and validation all need.
    /// </summary>
    private static bool TriggerVariableValue_CheckDependentArg(CustomFunction function, int dependencyParamIndex)
    {
        var triggerVariableTypeArg = function.GetArg(0);
        if (triggerVariableTypeArg == null)
        {
            return false;
        }

        var triggerVariableModel = SingletonMonoBehaviour<TriggerModel>.Instance;
        var variableInfo = triggerVariableModel.GetVariableInfo(triggerVariableTypeArg.StringValue);
        if (variableInfo == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Delegates to the description handler of the argument type that the chosen variable's type
    /// maps to, so the value reads like a value of that variable's type.
    /// </summary>
    private static string TriggerVariableValue_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var triggerVariableTypeArg = function.GetArg(0);
        var triggerVariableModel = SingletonMonoBehaviour<TriggerModel>.Instance;
        // Argument 0 must exist, because its StringValue is read without a check.
        var variableInfo = triggerVariableModel.GetVariableInfo(triggerVariableTypeArg.StringValue);
        if (variableInfo != null)
        {
            var variableTypeInfo = triggerVariableModel.mGameData.TriggerVariableTypeInfoMap[variableInfo.Type];
            if (mDescHandlerMap.TryGetValue(variableTypeInfo.FunctionArgType,
                    out var handler))
            {
                // The same argument is passed on, so the mapped handler reads this argument's
                // payload as if it had the variable's own ArgType.
                desc = handler(function, arg);
            }
            else
            {
                if (arg.StringValue != null)
                {
                    var functionArgInfo = SingletonMonoBehaviour<FunctionModel>.Instance
                        .GetFunctionArgConfig(variableTypeInfo.FunctionArgType);
                    // A variable of String type with an empty value is shown as "none" instead of
                    // falling back to the red placeholder.
                    if (functionArgInfo.ValueType == (int) FunctionValueType.String)
                    {
                        desc = arg.StringValue;
                        if (string.IsNullOrEmpty(desc))
                        {
                            // For example, a String-type variable compared against "" is shown
                            // with the "none" label instead of red text.
                            desc = "无";
                        }
                    }
                    else
                    {
                        // Non-string types use the raw ToString text, for example "7" for an Int
                        // value of 7.
                        desc = arg.ToString();
                    }
                }
            }
        }

        return desc;
    }

    /// <summary>
    /// Opens the editor of the variable's own type. If that type has none, an integer prompt
    /// between -100000000 and 100000000 is used. Nothing opens when argument 0 names no variable.
    /// </summary>
    private static void TriggerVariableValue_Edit(CustomFunction function, FunctionArg arg)
    {
        var triggerVariableTypeArg = function.GetArg(0);
        var triggerVariableModel = SingletonMonoBehaviour<TriggerModel>.Instance;
        var variableInfo = triggerVariableModel.GetVariableInfo(triggerVariableTypeArg.StringValue);
        if (variableInfo != null)
        {
            var variableTypeInfo = triggerVariableModel.mGameData.TriggerVariableTypeInfoMap[variableInfo.Type];
            if (mEditHandlerMap.TryGetValue(variableTypeInfo.FunctionArgType, out var handler))
            {
                // Dispatch goes by the variable type's FunctionArgType, so this argument opens the
                // same picker that a parameter of that type would.
                handler(function, arg);
            }
            else
            {
                Action<int> done = value =>
                {
                    // The fallback writes intValue directly and does not change ValueType.
                    arg.intValue = value;
                    EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
                };
                PanelEditorInteger.Open(arg.intValue, -100000000, 100000000, "变量值",
                    done);
            }
        }
    }

    /// <summary>
    /// Fails when argument 0 names no variable. Types with no handler pass.
    /// </summary>
    private static bool TriggerVariableValue_Validate(CustomFunction function, FunctionArg arg)
    {
        var triggerVariableTypeArg = function.GetArg(0);
        var triggerVariableModel = SingletonMonoBehaviour<TriggerModel>.Instance;
        var variableInfo = triggerVariableModel.GetVariableInfo(triggerVariableTypeArg.StringValue);
        if (variableInfo == null)
        {
            // An unknown variable in argument 0 fails here. Validate's TriggerVariableValue branch
            // does not reach this handler, because it never calls _Validate handlers.
            return false;
        }

        var variableTypeInfo = triggerVariableModel.mGameData.TriggerVariableTypeInfoMap[variableInfo.Type];
        if (mValidateHandlerMap.TryGetValue(variableTypeInfo.FunctionArgType,
                out var handler))
        {
            // The delegated check sees this argument as if it had the mapped ArgType, and uses the
            // same function for any lookups of sibling arguments.
            return handler(function, arg);
        }

        return true;
    }

    private static string Map_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        if (!string.IsNullOrEmpty(arg.StringValue))
        {
            var mapID = arg.StringValue;
            var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mapID);
            if (mapInfo != null)
            {
                // For example, map "m1" named N is shown as "m1 - N".
                desc = Singleton<LocalizationManager>.Instance.Format("{0} - {1}", mapID, mapInfo.GetName());
            }
        }

        return desc;
    }

    /// <summary>
    /// Shows the stored key without checking that the asset exists. Audio_Validate makes that
    /// check.
    /// </summary>
    private static string Audio_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        if (!string.IsNullOrEmpty(arg.StringValue))
        {
            desc = arg.stringValue;
        }

        return desc;
    }

    /// <summary>
    /// Same pattern as Audio_Desc. Sprite_Validate asks EditableAssetsManager whether the sprite
    /// exists.
    /// </summary>
    private static string Sprite_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        if (!string.IsNullOrEmpty(arg.StringValue))
        {
            desc = arg.stringValue;
        }

        return desc;
    }

    private static string MapRegion_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        if (!string.IsNullOrEmpty(arg.StringValue))
        {
            // The value is stored as "mapID/regionID", as written by MapRegion_Edit. For example,
            // "m1/r2" means region r2 on map m1.
            var subStrs = arg.StringValue.Split('/');
            //先确保地图ID和地域ID齐全
            var mapID = subStrs[0];
            var regionID = subStrs[1];
            var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(mapID);
            // mapInfoName is computed before the combined null check below, which is why the
            // null-conditional is needed.
            var mapInfoName = mapInfo?.GetName();
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
            if (mapInfo != null && regionInfo != null)
            {
                //地域名称可能有颜色要去掉
                var regionName = regionInfo.GetName().StripColorTags();
                // For example, "m1/r2" with names A and B is shown as "m1 A / r2 B".
                desc = Singleton<LocalizationManager>.Instance.Format("{0} {1} / {2} {3}", mapID, mapInfoName,
                    regionID,
                    regionName);
            }
        }

        return desc;
    }

    private static string MapEntityData_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(arg.StringValue);
        if (entityData != null)
        {
            var name = entityData.GetColorlessName();
            desc = Singleton<LocalizationManager>.Instance.Format("{1} {0}", entityData.ID, name);
        }

        return desc;
    }

    /// <summary>
    /// Uses GetEntityInfo, not the GetOriginData lookup of the entity handlers above, but shows the
    /// name and ID in the same order.
    /// </summary>
    private static string MapEntityInfo_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(arg.StringValue);
        if (entityInfo != null)
        {
            var name = entityInfo.GetName();
            desc = Singleton<LocalizationManager>.Instance.Format("{1} {0}", entityInfo.ID, name);
        }

        return desc;
    }

    private static string ValueAlterMode_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((ValueAlterMode) arg.IntValue).ToChinese();
        return desc;
    }

    private static string Trigger_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        // Shows the trigger's TriggerName. An unknown key gives null and the red fallback.
        var trigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(arg.StringValue);
        if (trigger != null)
        {
            desc = trigger.TriggerName;
        }

        return desc;
    }

    private static string TimeNumber_Desc(CustomFunction function, FunctionArg arg)
    {
        // The int is a time number that TimeModel turns into a date string.
        var desc = SingletonMonoBehaviour<TimeModel>.Instance.ConvertToChineseDate(arg.IntValue);
        return desc;
    }

    private static string TimeQuarter_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc =
            SingletonMonoBehaviour<TimeModel>.Instance.GetDurationChineseDate(arg.IntValue, TimeUnit.Quater,
                TimeUnit.Quater);
        return desc;
    }

    private static string GeneralInteractionType_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        // The name comes from MapInteractionModel, while GeneralInteractionType_Validate checks
        // GeneralInteractionMap for the same int.
        desc = SingletonMonoBehaviour<MapInteractionModel>.Instance.GetGeneralInteractionName(arg.IntValue);
        return desc;
    }

    private static string MapEntityState_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((EntityState) arg.IntValue).ToChinese();
        return desc;
    }

    private static string MapType_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((MapInfoType) arg.IntValue).ToChinese();
        return desc;
    }

    private static string FairylandID_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var info = SingletonMonoBehaviour<FairylandModel>.Instance.GetFairylandInfo(arg.StringValue);
        if (info != null)
        {
            desc = Singleton<LocalizationManager>.Instance.GetText(info.NameID);
        }

        return desc;
    }

    private static string FairylandState_Desc(CustomFunction function, FunctionArg arg)
    {
        var desc = ((FairylandState) arg.IntValue).ToChinese();
        return desc;
    }

    private static string SingleCondition_Desc(CustomFunction function, FunctionArg arg)
    {
        // Describes the nested function with colour filtering off, whatever showFilterColor was in
        // ToDesc. A null FunctionValue gives null and the red fallback.
        var desc = arg.FunctionValue?.ToDesc(false, false);
        return desc;
    }

    private static string Family_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc;
        // Returns the alliance name for a known ID and null otherwise. Family_Validate uses the
        // same lookup.
        var allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(arg.StringValue);
        if (allianceInfo != null)
        {
            desc = allianceInfo.GetName();
        }
        else
        {
            desc = null;
        }

        return desc;
    }

    private static string AccumulatePoint_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc;
        // Same shape as Family_Desc, but against PointStoreModel's accumulate point info.
        var allianceInfo = SingletonMonoBehaviour<PointStoreModel>.Instance.GetAccumulatePointInfo(arg.StringValue);
        if (allianceInfo != null)
        {
            desc = allianceInfo.GetName();
        }
        else
        {
            desc = null;
        }

        return desc;
    }

    private static string FamilyRelationLevel_Desc(CustomFunction function, FunctionArg arg)
    {
        // FamilyRelationLevel maps to the AllianceRelationLevel enum, which
        // FamilyRelationLevel_Edit also opens.
        var desc = ((AllianceRelationLevel) arg.IntValue).ToChinese();
        return desc;
    }

    private static string TextColor_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc;
        // An empty value means the default colour label. Any other value is shown exactly as
        // stored.
        if (string.IsNullOrEmpty(arg.StringValue))
        {
            desc = "默认";
        }
        else
        {
            desc = arg.StringValue;
        }

        return desc;
    }

    private static string BattleID_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc;
        // Never returns an empty string, so this type never shows the red fallback.
        if (string.IsNullOrEmpty(arg.StringValue))
        {
            desc = "无";
        }
        else
        {
            desc = arg.StringValue;
        }

        return desc;
    }

    private static string PresetBattleID_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc;
        // An unknown preset shows the "none" label instead of red text, although
        // PresetBattleID_Validate fails for it.
        if (!SingletonMonoBehaviour<BattleModel>.Instance.TryGetProvokeBattlePreset(arg.IntValue,
                out var provokeBattlePresetInfo))
        {
            desc = "无";
        }
        else
        {
            desc = provokeBattlePresetInfo.Name;
        }

        return desc;
    }

    private static string TriggerVariable_Desc(CustomFunction function, FunctionArg arg)
    {
        // The name comes directly from TriggerModel by key. TriggerVariable_Validate checks that
        // the same key resolves.
        var desc = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableName(arg.StringValue);
        return desc;
    }

    private static string WeiqiKifu_Desc(CustomFunction function, FunctionArg arg)
    {
        // Shows as is the number chosen in the Weiqi editor.
        var desc = arg.IntValue.ToString();
        return desc;
    }

    private static string ModifierInfoID_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var id = arg.StringValue;
        var template = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(id);
        if (template != null)
        {
            // For example, a template named N with ID "x" is shown as "N x".
            desc = template.GetText("Name") + " " + arg.stringValue;
        }

        return desc;
    }

    private static string TerrainEffectTemplate_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        // Keyed by the compound payload, not by an int or a string.
        if (SingletonMonoBehaviour<BattleModel>.Instance.TryGetTerrainEffectTemplate(arg.compoundValue,
                out var effectTemplate))
        {
            desc = effectTemplate.GetName();
        }

        return desc;
    }

    private static string InjuryID_Desc(CustomFunction function, FunctionArg arg)
    {
        string desc = null;
        var injuryID = arg.StringValue;
        // A null info leaves desc null. InjuryID_Validate uses the same GetInjuryInfoByID lookup.
        var info = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(injuryID);
        if (info != null)
        {
            desc = info.GetName();
        }

        return desc;
    }

    private static string BattleDamageType_Desc(CustomFunction function, FunctionArg arg)
    {
        var type = (BattleDamageType) arg.IntValue;
        return type.ToChinese();
    }

    private static string DamageSourceType_Desc(CustomFunction function, FunctionArg arg)
    {
        var type = (DamageSourceType) arg.IntValue;
        return type.ToChinese();
    }

    private static string LunWuState_Desc(CustomFunction function, FunctionArg arg)
    {
        var type = (LunWuState) arg.IntValue;
        return type.ToChinese();
    }
    
    private static string ModifierGroup_Desc(CustomFunction function, FunctionArg arg)
    {
        // An unknown group gives null and the red fallback.
        var group = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierGroup(arg.StringValue);
        return group != null ? group.Name : null;
    }


    #endregion

    #region 编辑函数

    /// <summary>
    /// Opens the picker for this parameter's ArgType. The generic fallback is an integer prompt
    /// limited to ±100000000. Every picker writes the chosen value back through a callback and then
    /// broadcasts UpdateArgInfo so that displays refresh.
    /// </summary>
    public void EditValue(CustomFunction function)
    {
        // The handler is chosen the same way as in ToDesc, from the parameter's ArgType in the
        // function config.
        var functionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(function.FuncType);
        if (mEditHandlerMap.TryGetValue(functionConfig.ParamList[ParamIndex].ArgType, out var handler))
        {
            handler(function, this);
        }
        else
        {
            Action<int> done = value =>
            {
                IntValue = value;
                EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
            };
            // The prompt starts at the current IntValue. After the callback only IntValue changes,
            // and ValueType stays as it was.
            PanelEditorInteger.Open(IntValue, -100000000, 100000000, "整数", done);
        }
    }

    /// <summary>
    /// Same as EditValue(CustomFunction), but with no owning function. Handlers that read the
    /// function's config or its other arguments cannot work on this path.
    /// </summary>
    public void EditValue(string argType)
    {
        if (mEditHandlerMap.TryGetValue(argType, out var handler))
        {
            // Among the registered handlers, Value_Edit, BoolValue_Edit, Enum_Edit, the Quest
            // handlers, Anim_Edit, TriggerVariable_Edit and TriggerVariableValue_Edit all read
            // function.
            handler(null, this);
        }
        else
        {
            Action<int> done = value =>
            {
                IntValue = value;
                EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
            };
            PanelEditorInteger.Open(IntValue, -100000000, 100000000, "整数", done);
        }
    }

    /// <summary>
    /// Enum-picker editors like this open the shared EditorEnum panel with an enum type and store
    /// the chosen int in IntValue. No current value is passed, so the picker is not preselected.
    /// </summary>
    private static void ChrProperty_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum,
            typeof(CharacterPropertyType), done);
    }

    /// <summary>
    /// Same EditorEnum pattern. The chosen BattleActionType int is stored and read back by
    /// BattleActionType_Desc.
    /// </summary>
    private static void BattleActionType_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(BattleActionType),
            done);
    }

    private static void BattleActionResult_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(BattleActionResult),
            done);
    }

    private static void BattleActionTargetType_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(BattleActionTargetType),
            done);
    }

    private static void BattleTeamFilter_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(BattleTeamFilter),
            done);
    }

    /// <summary>
    /// The picker uses ChrNature, the same enum that Nature_Desc casts to.
    /// </summary>
    private static void Nature_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(ChrNature),
            done);
    }

    private static void RecordType_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(RecordType),
            done);
    }

    private static void BattleResult_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(BattleResult),
            done);
    }

    /// <summary>
    /// The picker lists MapActionType members, but MapAction_Validate accepts only ints that are
    /// keys in MapActionMap.
    /// </summary>
    private static void MapAction_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(MapActionType),
            done);
    }

    private static void BattleDamageType_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(BattleDamageType),
            done);
    }

    private static void DamageSourceType_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(DamageSourceType), done);
    }

    private static void LunWuState_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(LunWuState), done);
    }
    
    private static void ModifierGroup_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<string> done = groupID =>
        {
            arg.StringValue = groupID;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // A mod ID of 0 is passed when no mod is being edited.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorModifierGroup, Custom.Distribution.ModManager.CurInEditMod != null ? Custom.Distribution.ModManager.CurInEditMod.Id : (ulong)0, done);
    }

    private static void DispatchType_Edit(CustomFunction function, FunctionArg arg)
    {
        var type = arg.IntValue;
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(DispatchType),
            done);
    }

    private static void MartialProperty_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(MartialProperty),
            done);
    }

    private static void MartialMove_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<string, int> done = (martialID, moveID) =>
        {
            // Stores the choice as "skillID/moveID", the format that MartialMove_Desc and
            // MartialMove_Validate split on '/'.
            arg.StringValue = martialID + "/" + moveID;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // Only the callback is passed, so the move picker does not receive the currently stored
        // move.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMove, done);
    }

    private static void MovesProperty_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(MartialMoveProperty),
            done);
    }

    private static void MartialType_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum,
            typeof(MartialSkillType), done);
    }

    private static void Formular_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<string> done = newValue =>
        {
            arg.StringValue = newValue;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // Passes the current formula name together with the callback. The chosen name replaces
        // StringValue unchanged.
        SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.EditorFormularList, arg.StringValue, done);
    }

    private static void MartialID_Edit(CustomFunction function, FunctionArg arg)
    {
        // The pooled list is returned when the using block ends. SetArgs receives it while it is
        // still held.
        using (ListPool<string>.Block(out var all))
        {
            SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillList(-1, all);
            Action<List<string>> done = list =>
            {
                // Only the first selected ID is kept, because the picker is opened with a limit of
                // 1.
                arg.StringValue = list[0];
                EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
            };
            PanelSelectMartialSkill.SetArgs(all, done, 1, -1);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMartialSkill);
        }
    }

    private static void KnowledgeID_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<List<string>> done = knowledgeIDList =>
        {
            // Only the first ID is kept, and MaxCount 1 limits the selection.
            arg.StringValue = knowledgeIDList[0];
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // The ID list is copied from the model's dictionary keys into a new list, so the picker
        // never holds the model's own key collection.
        var args = new SelectKnowledgeArgs
        {
            KnowledgeIDList =
                new List<string>(
                    SingletonMonoBehaviour<KnowledgeModel>.Instance.GetAllKnowledgeSkillInfos().Keys),
            MaxCount = 1,
            Callback = done,
            ChrID = -1
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectKnowledge, args);
    }

    /// <summary>
    /// The picker lists BuildingType enum members, and the chosen int is later looked up as a
    /// building info ID by the description and validation handlers.
    /// </summary>
    private static void BuildingInfoID_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(BuildingType),
            done);
    }

    private static void CharacterInfoID_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<List<string>> done = chrInfoIDList =>
        {
            // Only the first ID of the returned list is stored.
            arg.StringValue = chrInfoIDList[0];
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacterInfo, done, 1);
    }

    private static void ModifierInfoID_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<string> done = value =>
        {
            arg.StringValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.SelectModifier, done, arg.StringValue);
    }

    private static void TerrainEffectTemplate_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<CompoundKey> done = value =>
        {
            // Writes compoundValue directly. It is the key that TerrainEffectTemplate_Desc and
            // _Validate look up.
            arg.compoundValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.Open(PanelEnum.TerrainEffectEditor, arg.compoundValue, done);
    }

    private static void InjuryID_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<string> done = value =>
        {
            arg.StringValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectInjury, done);
    }

    private static void Value_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        var functionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(function
            .FuncType);
        var paramConfig = functionConfig.ParamList[arg.ParamIndex];

        // The default range is ±100000000. The parameter config's "MinValue" and "MaxValue"
        // override each bound separately.
        var min = -100000000;
        var max = 100000000;
        if (paramConfig.TryGetIntValue("MinValue", out var minValue))
        {
            min = minValue;
        }

        if (paramConfig.TryGetIntValue("MaxValue", out var maxValue))
        {
            max = maxValue;
        }

        // For example, a config with MinValue 0 and no MaxValue gives a range of 0 to 100000000.
        PanelEditorInteger.Open(arg.IntValue, min, max, "整数", done);
    }

    private static void BoolValue_Edit(CustomFunction function, FunctionArg arg)
    {
        var functionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(function
            .FuncType);
        var paramConfig = functionConfig.ParamList[arg.ParamIndex];

        Action<bool> done = value =>
        {
            arg.BoolValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        paramConfig.TryGetStringValue("TrueText", out var trueText);
        paramConfig.TryGetStringValue("FalseText", out var falseText);
        // The same TrueText and FalseText keys that BoolValue_Desc reads are passed to the editor,
        // so the picker and the description show matching labels when both keys are configured.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorBoolean, arg.BoolValue, trueText,
            falseText, done);
    }

    private static void Enum_Edit(CustomFunction function, FunctionArg arg)
    {
        var functionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(function
            .FuncType);
        var paramConfig = functionConfig.ParamList[arg.ParamIndex];

        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // Offers exactly the EnumTexts entries that Enum_Desc can describe.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnumArg, paramConfig.EnumTexts,
            done);
    }

    private static void FloatValue_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<float> done = value =>
        {
            arg.FloatValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // The current value is passed, so the float editor opens at it.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorFloat, arg.FloatValue, done);
    }

    private static void StringValue_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<string> done = value =>
        {
            //先把{}掐掉，配表策划咁大把图填样式标签，还纯文本输入。。。
            if (!string.IsNullOrEmpty(value))
            {
                // StripIndexPlaceholders runs only on non-empty input. An empty or null result is
                // stored as is, and StringValue_Validate later rejects it.
                value = value.StripIndexPlaceholders();
            }

            arg.StringValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // Multi-line input with an empty first argument. BattleID_Edit uses a single-line form.
        EditorStringArgs args = new EditorStringArgs(string.Empty, arg.StringValue, TMP_InputField.LineType.MultiLineSubmit, done);
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString, args);
    }

    private static void ComparisonOperator_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(CompareType), done);
    }

    private static void EqualOperator_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(EqualType), done);
    }

    private static void ArithmeticOperator_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(ArithmeticOperator),
            done);
    }

    private static void EntityEvent_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(EntityEvent),
            done);
    }

    private static void PlayerEvent_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(PlayerEvent),
            done);
    }

    private static void CharacterEntity_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<List<string>> done = valueList =>
        {
            arg.StringValue = valueList[0];
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        var instanceID = arg.StringValue;
        // If the current entity resolves, the picker opens at that entity's location. The fourth
        // argument differs between these pickers: 0 for characters, 1 for items, 2 for environment
        // objects and -1 for any entity.
        if (instanceID?.Length > 0)
        {
            var originData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(instanceID);
            if (originData != null)
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMapEntityData, done,
                    1, 0, originData.LocationID);
            }
            else
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMapEntityData, done,
                    1, 0);
            }
        }
        else
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMapEntityData, done,
                1, 0);
        }
    }

    private static void ItemEntity_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<List<string>> done = valueList =>
        {
            arg.StringValue = valueList[0];
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        var instanceID = arg.StringValue;
        // Opens at the entity's location the same way as CharacterEntity_Edit, folded into one
        // conditional, with kind argument 1.
        var originData = instanceID?.Length > 0
            ? SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(instanceID)
            : null;
        if (originData != null)
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMapEntityData, done,
                1, 1, originData.LocationID);
        }
        else
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMapEntityData, done,
                1, 1);
        }
    }

    private static void EnvironmentObjEntity_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<List<string>> done = valueList =>
        {
            arg.StringValue = valueList[0];
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        var instanceID = arg.StringValue;
        // Same as ItemEntity_Edit, with kind argument 2.
        var originData = instanceID?.Length > 0
            ? SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(instanceID)
            : null;
        if (originData != null)
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMapEntityData, done,
                1, 2, originData.LocationID);
        }
        else
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMapEntityData, done,
                1, 2);
        }
    }

    private static void EntityType_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(MapEntityType),
            done);
    }

    private static void ItemInfo_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<List<string>> done = value =>
        {
            arg.StringValue = value[0];
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // The item list is filled into a pooled list, which is returned when the using block ends,
        // after the panel has received it.
        using (ListPool<ItemInfo>.Block(out var all))
        {
            SingletonMonoBehaviour<ItemModel>.Instance.GetItemInfoListByType(-1, all);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectItemList, all, 1, done,
                arg.StringValue);
        }
    }

    private static void BattleFormation_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.intValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // Passes TEAM_ENEMY, the formation type that BattleFormation_Desc and _Validate accept.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectFormation,
            (int)BattleTeam.TEAM_ENEMY, arg.intValue, done);
    }

    private static void MartialSpecial_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.intValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMartialSpecial, done);
    }

    private static void BattleFormationPlayer_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.intValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // Passes TEAM_PLAYER, matching BattleFormationPlayer_Desc and _Validate.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectFormation,
            (int)BattleTeam.TEAM_PLAYER, arg.intValue, done);
    }

    private static void BattleGridCellID_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.intValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // The current cell ID is passed so the picker opens at it. Validity still depends on the
        // loaded grid.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectBattleCell, arg.intValue, done);
    }

    private static void ItemType_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // Picks an ItemType member, which ItemType_Desc and _Validate then resolve through
        // GetItemTypeInfo.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(ItemType), done);
    }

    private static void ItemSubType_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(ItemSubType), done);
    }

    private static void Gender_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(GenderType), done);
    }

    private static void EntityTempValue_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(EntityTempValue),
            done);
    }

    private static void ItemQuality_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(ItemQuality),
            done);
    }

    private static void EquipmentPosition_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(EquipmentPosition),
            done);
    }

    private static void ItemProperty_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(ItemProperty), done);
    }

    private static void ItemInfoAttributes_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(ItemInfoAttributes),
            done);
    }

    private static void Quest_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<string> done = value =>
        {
            arg.StringValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectQuest, arg.StringValue, done);
    }

    private static void QuestStage_Edit(CustomFunction function, FunctionArg arg)
    {
        var questInfo =
            SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(function.ArgList[0]
                .StringValue);
        // Nothing opens when argument 0 names no quest, so a stage cannot be chosen before the
        // quest.
        if (questInfo != null)
        {
            Action<int> done = value =>
            {
                arg.IntValue = value;
                EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectQuestStage, questInfo,
                done);
        }
    }

    private static void QuestRequirement_Edit(CustomFunction function, FunctionArg arg)
    {
        var questInfo =
            SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(function.ArgList[0]
                .StringValue);
        // Nothing opens without a valid quest in argument 0, the same rule as QuestStage_Edit.
        if (questInfo != null)
        {
            Action<int> done = value =>
            {
                arg.IntValue = value;
                EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
            };
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectQuestObjective, questInfo,
                done);
        }
    }

    private static void Anim_Edit(CustomFunction function, FunctionArg arg)
    {
        var martialInfo =
            SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(
                function.ArgList[arg.ParamIndex - 1].StringValue);
        // Nothing opens unless the preceding argument names a known skill, the same slot that
        // Anim_Desc reads.
        if (martialInfo != null)
        {
            Action<int> done = selectedAnimID =>
            {
                arg.IntValue = selectedAnimID;
                EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
            };

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorCharacterAvatar, done,
                martialInfo.ID, arg.IntValue);
        }
    }

    private static void Map_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<List<string>> done = selectedMapIDs =>
        {
            // Only the first selected map ID is stored.
            arg.StringValue = selectedMapIDs[0];
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMap, arg.StringValue, done, 1);
    }

    private static void Audio_Edit(CustomFunction function, FunctionArg arg)
    {
        // The current asset info is passed to the picker, which may be null when the stored key
        // resolves to nothing.
        var info = EditableAssetsManager.GetAudio(arg.stringValue);
        Action<IEditableAsset> done = o =>
        {
            // The asset's LongName is stored, which is the key that GetAudio, GetFX and
            // GetNativeFX look up.
            arg.stringValue = o.LongName;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditableAssetPicker, EditableAssetType.Audio,
            info, done);
    }

    private static void Sprite_Edit(CustomFunction function, FunctionArg arg)
    {
        var panelSprite = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ImagePicker) as
            PanelImagePicker;
        // The callback is attached after the panel opens, so OpenUnique must return a
        // PanelImagePicker, because OnSelect is set on the as-cast result without a check.
        panelSprite.OnSelect = s =>
        {
            arg.stringValue = s.LongName;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
    }

    private static void MapRegion_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<List<KeyValuePair<string, string>>> done = list =>
        {
            // Joins the picked map and region with '/', the format that MapRegion_Desc and
            // MapRegion_Validate read back.
            arg.StringValue = list[0].Key + "/" + list[0].Value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // arg.StringValue must be non-null here, because Split is called on it directly.
        var split = arg.StringValue.Split('/');
        string mapID = null;
        // With no stored region, the picker opens on whichever map the dictionary yields first. If
        // there are no maps, mapID stays null.
        if (split.Length >= 2)
        {
            mapID = split[0];
        }
        else
        {
            var mapInfos = SingletonMonoBehaviour<MapModel>.Instance.GetAllMapInfos();
            //先随便选择一个地图
            foreach (var p in mapInfos)
            {
                mapID = p.Key;
                break;
            }
        }

        // For example, a stored "m1/r2" opens the region picker on map m1.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectAllRegion, mapID, 1, done);
    }

    private static void MapEntityData_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<List<string>> done = valueList =>
        {
            arg.StringValue = valueList[0];
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        var instanceID = arg.StringValue;
        if (instanceID?.Length > 0)
        {
            var originData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(instanceID);
            if (originData != null)
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMapEntityData, done,
                    1, -1, originData.LocationID);
            }
            else
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMapEntityData, done,
                    1, -1);
            }
        }
        else
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMapEntityData, done,
                1, -1);
        }
    }

    private static void MapEntityInfo_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<List<string>> done = entityIDList =>
        {
            // An empty selection leaves the value and the display unchanged.
            if (entityIDList.Count > 0)
            {
                arg.StringValue = entityIDList[0];
                EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
            }
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMapEntity, done, 1,
            arg.StringValue, 0ul);
    }

    private static void MapFlag_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<string> done = value =>
        {
            arg.StringValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        using (ListPool<string>.Block(out var mapFlags))
        {
            // A non-zero mod ID lists only that mod's map flags. ID 0 lists the base game's flags.
            if (Custom.Distribution.ModManager.CurModID != 0)
            {
                var modMapModel = SingletonMonoBehaviour<MapModel>.Instance.GetModGameData(Custom.Distribution.ModManager.CurModID);
                if (modMapModel != null && modMapModel.AllMapFlags != null)
                {
                    // Lists the mod's flags only, not merged with the base game's, although
                    // MapFlag_Validate accepts either set.
                    foreach (var mapFlag in modMapModel.AllMapFlags)
                    {
                        mapFlags.Add(mapFlag);
                    }
                }
            }
            else
            {
                foreach (var mapFlag in SingletonMonoBehaviour<MapModel>.Instance.mGameData.AllMapFlags)
                {
                    mapFlags.Add(mapFlag);
                }
            }
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectString, mapFlags, done);
        }
    }

    private static void GeneralInteractionType_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum,
            typeof(GeneralInteractionType), done);
    }

    private static void WeatherType_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(Weather),
            done);
    }

    private static void MapEntityState_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum,
            typeof(EntityState), done);
    }

    private static void MapType_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(MapInfoType), done);
    }

    private static void FairylandID_Edit(CustomFunction function, FunctionArg arg)
    {
        using (ListPool<string>.Block(out var all))
        {
            foreach (var p in SingletonMonoBehaviour<FairylandModel>.Instance.mGameData.FairylandInfoMap)
            {
                // The list holds IDs, and descHandler turns each one into a localized name for
                // display. The ID is what gets stored.
                all.Add(p.Key);
            }

            Action<string> done = value =>
            {
                arg.StringValue = value;
                EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
            };

            Func<string, string> descHandler = id =>
            {
                var info = SingletonMonoBehaviour<FairylandModel>.Instance.GetFairylandInfo(id);
                // info is used without a null check. Every ID comes from the keys of
                // FairylandInfoMap, so the lookup is expected to succeed.
                return Singleton<LocalizationManager>.Instance.GetText(info.NameID);
            };

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectString, all, done,
                descHandler);
        }
    }

    private static void FairylandState_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum,
            typeof(FairylandState), done);
    }

    private static void ValueAlterMode_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(ValueAlterMode),
            done);
    }

    private static void Trigger_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<string> done = newValue =>
        {
            arg.StringValue = newValue;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        var value = arg.StringValue;
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectTrigger, value, done);
    }

    private static void TimeNumber_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // The time editor opens at the current number, and TimeNumber_Desc formats that number as
        // a date.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorTime, arg.IntValue, done);
    }

    private static void TimeQuarter_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorTimePeriod, arg.IntValue, done,
            2);
    }

    private static void Family_Edit(CustomFunction function, FunctionArg arg)
    {
        // Cancelling or choosing an empty ID leaves the value and the display unchanged.
        Action<string> done = familyID =>
        {
            if (!string.IsNullOrEmpty(familyID))
            {
                arg.StringValue = familyID;
                EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
            }
        };
        // The current ID is passed so the alliance picker can open at it.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectAlliance, arg.StringValue,
            done);
    }

    private static void AccumulatePoint_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<string> done = id =>
        {
            arg.StringValue = id;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectAccumulatePoint, done);
    }

    private static void FamilyRelationLevel_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum,
            typeof(AllianceRelationLevel), done);
    }

    private static void ModifierState_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum,
            typeof(ModifierState), done);
    }

    private static void ModifierFlag_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum,
            typeof(ModifierFlags), done);
    }

    private static void EntityProperty_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum,
            typeof(EntityProperty), done);
    }

    private static void CharacterEntityProperty_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum,
            typeof(EntityPropertyForTrigger), done);
    }
    
    private static void BattleType_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(BattleType), done);
    }
    
    private static void RegionAttributes_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(RegionAttributes), done);
    }

    private static void RegionDirection_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(RegionDirection), done);
    }
    
    private static void BattleGridDirection_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(BattleGridDirection), done);
    }
    
    private static void AllianceType_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(AllianceType), done);
    }

    private static void MartialFeature_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(MartialFeatureType),
            done);
    }

    private static void CharacterExperience_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<CharacterSetting> done = setting =>
        {
            // Stores the ID of the chosen setting, which CharacterExperience_Desc and _Validate
            // look up in the Experience category.
            arg.StringValue = setting.ID;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectChrSetting,
            ChrSettingType.Experience, done);
    }

    private static void FamilyBackground_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<CharacterSetting> done = setting =>
        {
            // Stores the setting ID for the Family category read by FamilyBackground_Desc and
            // _Validate.
            arg.StringValue = setting.ID;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectChrSetting, ChrSettingType.Family,
            done);
    }

    private static void SpecialFormation_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<string> done = id =>
        {
            arg.StringValue = id;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectZhenfa, done);
    }

    private static void NativeFX_Edit(CustomFunction function, FunctionArg arg)
    {
        // Passes the current asset, or null when the key resolves to nothing. The chosen asset's
        // LongName replaces StringValue.
        EditableAssetsManager.GetNativeFX(arg.stringValue, out var nativeFx);
        Action<IEditableAsset> done = item =>
        {
            arg.StringValue = item.LongName;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditableAssetPicker, EditableAssetType.NativeFX,
            nativeFx, done);
    }

    private static void FX_Edit(CustomFunction function, FunctionArg arg)
    {
        EditableAssetsManager.GetFX(arg.stringValue, out var fx);
        Action<IEditableAsset> done = item =>
        {
            arg.StringValue = item.LongName;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditableAssetPicker, EditableAssetType.FX,
            fx, done);
    }

    private static void Characteristic_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<List<string>> done = ids =>
        {
            arg.StringValue = ids[0];
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // Only the first selected characteristic ID is kept.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectCharacteristic, true, done);
    }

    private static void LanguageText_Edit(CustomFunction function, FunctionArg arg)
    {
        // Localization IDs are ints but are stored as strings. An unparsable stored value opens
        // the editor at 0.
        Action<int> done = id =>
        {
            arg.StringValue = id.ToString();
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        int.TryParse(arg.StringValue, out var id1);
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorLocalization, id1, done);
    }

    private static void BattleTeam_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorEnum, typeof(BattleTeam), done);
    }

    private static void BattleID_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<string> done = value =>
        {
            arg.StringValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // Single-line free text. BattleID_Desc shows whatever is stored, and there is no
        // BattleID_Validate.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorString,
            new EditorStringArgs(arg.StringValue, done, TMP_InputField.LineType.SingleLine));
    }

    private static void TextColor_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<string> done = value =>
        {
            arg.StringValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // The colour picker opens at the stored string. An empty result is shown with the default
        // label by TextColor_Desc.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectColor, arg.StringValue, done);
    }

    /// <summary>
    /// After a variable is picked, argument 1 of the same function is reset to the kind and default
    /// value of that variable's type. This keeps the comparison value consistent with the new
    /// variable. The reset mirrors the defaults in InitArg.
    /// </summary>
    private static void TriggerVariable_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<string> done = value =>
        {
            arg.StringValue = value;
            // A key that resolves to no variable is still stored, but the reset of argument 1 is
            // skipped.
            var triggerVariableInfo = SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableInfo(arg.StringValue);
            if (triggerVariableInfo != null)
            {
                var variableTypeInfo =
                    SingletonMonoBehaviour<TriggerModel>.Instance.mGameData.TriggerVariableTypeInfoMap[
                        triggerVariableInfo.Type];
                var functionArgTypeInfo =
                    SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionArgConfig(
                        variableTypeInfo.FunctionArgType);

                //参数1用作占位比较值
                var paramFunctionArg = function.GetArg(1);
                // function.GetArg(1) must return an argument. Its kind is replaced before its
                // value is reset, so the switch below writes the field that matches the new kind.
                paramFunctionArg.ValueType = functionArgTypeInfo.ValueType;
                switch ((FunctionValueType) functionArgTypeInfo.ValueType)
                {
                    case FunctionValueType.Function:
                        paramFunctionArg.FunctionValue = null;
                        break;
                    case FunctionValueType.String:
                    case FunctionValueType.Variable:
                        paramFunctionArg.StringValue = string.Empty;
                        break;
                    case FunctionValueType.Int:
                        paramFunctionArg.IntValue = default;
                        break;
                    case FunctionValueType.Compound:
                        paramFunctionArg.CompoundValue =
                            new CompoundKey(Custom.Distribution.ModManager.CurModID, 0);
                        break;
                    case FunctionValueType.Float:
                        paramFunctionArg.FloatValue = default;
                        break;
                    case FunctionValueType.Bool:
                        paramFunctionArg.BoolValue = default;
                        break;
                }
            }

            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        PanelSelectTriggerVariable.SetArgs(Custom.Distribution.ModManager.CurInEditMod != null ? Custom.Distribution.ModManager.CurInEditMod.Id : (ulong)0, arg.stringValue, done, null);
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectTriggerVariable);
    }

    private static void WeiqiKifu_Edit(CustomFunction function, FunctionArg arg)
    {
        Action<int> done = value =>
        {
            arg.IntValue = value;
            EventDispatcher.Broadcast(EventEnum.UpdateArgInfo);
        };
        // The Weiqi editor returns an int that is stored directly in IntValue, and WeiqiKifu_Desc
        // shows it as a number.
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EditorWeiqi, done);
    }

    #endregion

    #region 验证函数

    /// <summary>
    /// A flag is valid if it exists in the base game or in the current mod's data.
    /// </summary>
    private static bool MapFlag_Validate(CustomFunction function, FunctionArg arg)
    {
        // The base game's flags are checked first. The current mod's flags are consulted only when
        // the flag is not a base flag.
        if(SingletonMonoBehaviour<MapModel>.Instance.mGameData.AllMapFlags.Contains(arg.StringValue))
        {
            return true;
        }
        var modMapModel = SingletonMonoBehaviour<MapModel>.Instance.GetModGameData(Custom.Distribution.ModManager.CurModID);
        if (modMapModel != null && modMapModel.AllMapFlags != null && modMapModel.AllMapFlags.Contains(arg.StringValue))
        {
            return true;
        }
        return false;
    }

    private static bool PresetBattleID_Validate(CustomFunction function, FunctionArg arg)
    {
        // The out value is discarded. Only whether the preset exists matters.
        return SingletonMonoBehaviour<BattleModel>.Instance.TryGetProvokeBattlePreset(arg.IntValue, out _);
    }

    private static bool WeatherType_Validate(CustomFunction function, FunctionArg arg)
    {
        // Range checks like this one treat the value as an index. Values below the table's count
        // pass, and negative values are not rejected here.
        return SingletonMonoBehaviour<TimeModel>.Instance.mGameData.WeatherInfos.Count > arg.IntValue;
    }

    private static bool StringValue_Validate(CustomFunction function, FunctionArg arg)
    {
        // Only null and "" fail. A string of spaces passes.
        var result = !string.IsNullOrEmpty(arg.StringValue);
        return result;
    }

    private static bool ChrProperty_Validate(CustomFunction function, FunctionArg arg)
    {
        // Unlike the range checks, a key lookup rejects negative numbers and any gaps that have no
        // entry.
        return SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.ChrPropertyInfoMap
            .ContainsKey(arg.IntValue);
    }

    private static bool DispatchType_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.DispatchInfoMap.ContainsKey(arg.IntValue);
    }

    private static bool MartialMove_Validate(CustomFunction function, FunctionArg arg)
    {
        var result = false;
        if (!string.IsNullOrEmpty(arg.StringValue))
        {
            var split = arg.StringValue.Split('/');
            if (split.Length >= 2)
            {
                var skillID = split[0];
                // The part after '/' must be an integer. int.Parse throws on anything else.
                var moveID = int.Parse(split[1]);
                var skillModel = SingletonMonoBehaviour<MartialSkillModel>.Instance;
                var skillInfo = skillModel.GetSkillInfoByID(skillID);
                if (skillInfo != null && skillInfo.GetMoveInfo(moveID) != null)
                {
                    result = true;
                }
            }
        }
        
        return result;
    }

    private static bool MartialFeature_Validate(CustomFunction function, FunctionArg arg)
    {
        // For example, a list of 5 features accepts 0 through 4 and rejects 5.
        return SingletonMonoBehaviour<MartialSkillModel>.Instance.mGameData.MartialFeatureList.Count >
               arg.IntValue;
    }

    private static bool CharacterExperience_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting(ChrSettingType.Experience, arg
            .StringValue) != null;
    }

    private static bool FamilyBackground_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<CharacterModel>.Instance.GetChrSetting(ChrSettingType.Family, arg
            .StringValue) != null;
    }

    private static bool SpecialFormation_Validate(CustomFunction function, FunctionArg arg)
    {
        // A null key fails before the map is consulted.
        return arg.stringValue != null &&
               SingletonMonoBehaviour<BattleModel>.Instance.mGameData.ZhenFaMap.ContainsKey(arg.stringValue);
    }

    private static bool NativeFX_Validate(CustomFunction function, FunctionArg arg)
    {
        EditableAssetsManager.GetNativeFX(arg.stringValue, out var nativeFx);
        return nativeFx != null;
    }

    private static bool FX_Validate(CustomFunction function, FunctionArg arg)
    {
        EditableAssetsManager.GetFX(arg.stringValue, out var fx);
        return fx != null;
    }

    private static bool Sprite_Validate(CustomFunction function, FunctionArg arg)
    {
        return EditableAssetsManager.IsSpriteExists(arg.stringValue);
    }

    private static bool Audio_Validate(CustomFunction function, FunctionArg arg)
    {
        var info = EditableAssetsManager.GetAudio(arg.stringValue);
        // Both the asset info and its Audio must be non-null. A known key with no clip fails.
        return info?.Audio != null;
    }

    private static bool Characteristic_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<CharacterModel>.Instance.GetCharacteristic(arg.StringValue) != null;
    }

    private static bool LanguageText_Validate(CustomFunction function, FunctionArg arg)
    {
        return Singleton<LocalizationManager>.Instance.ContainsText(arg.StringValue);
    }

    private static bool Nature_Validate(CustomFunction function, FunctionArg arg)
    {
        // For example, a nature table of length 4 accepts 0 through 3.
        return SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.CharacterNatureTable.Length >
               arg.IntValue;
    }

    private static bool MapAction_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<MapModel>.Instance.mGameData.MapActionMap.ContainsKey(arg.IntValue);
    }

    private static bool Formular_Validate(CustomFunction function, FunctionArg arg)
    {
        // Equivalent to requiring a non-null name that FormularModel can resolve.
        var result = true;
        var formulaName = arg.StringValue;
        Formular formula = null;
        if (formulaName != null)
        {
            formula = SingletonMonoBehaviour<FormularModel>.Instance.GetFormula(formulaName);
        }

        if (formula != null)
        {
            result = true;
        }
        else
        {
            result = false;
        }

        return result;
    }

    private static bool MartialID_Validate(CustomFunction function, FunctionArg arg)
    {
        var result = false;
        var martialID = arg.StringValue;
        // A null ID fails without a lookup. Any other string passes only if GetSkillInfoByID finds
        // it.
        if (martialID != null)
        {
            var info = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
            if (info != null)
            {
                result = true;
            }
            else
            {
                result = false;
            }
        }
        else
        {
            result = false;
        }

        return result;
    }

    private static bool KnowledgeID_Validate(CustomFunction function, FunctionArg arg)
    {
        var result = false;
        var martialID = arg.StringValue;
        // Same as MartialID_Validate, against KnowledgeModel.
        if (martialID != null)
        {
            var info = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(martialID);
            if (info != null)
            {
                result = true;
            }
            else
            {
                result = false;
            }
        }
        else
        {
            result = false;
        }

        return result;
    }

    private static bool BuildingInfoID_Validate(CustomFunction function, FunctionArg arg)
    {
        // The int is resolved as a building info ID, although the editor picks it from the
        // BuildingType enum.
        var result = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingInfoByID(arg.IntValue) != null;
        return result;
    }

    private static bool CharacterInfoID_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<CharacterModel>.Instance.GetChrInfoByID(arg.StringValue) != null;
    }

    private static bool ItemQuality_Validate(CustomFunction function, FunctionArg arg)
    {
        // For example, with 3 QualityInfos, values 0 to 2 pass.
        return SingletonMonoBehaviour<ItemModel>.Instance.mGameData.QualityInfos.Length > arg.IntValue;
    }

    private static bool EquipmentPosition_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<ItemModel>.Instance.mGameData.equipmentPositionInfos.Length >
               arg.IntValue;
    }

    private static bool CharacterEntity_Validate(CustomFunction function, FunctionArg arg)
    {
        // These three entity validators share one lookup and never check the entity's kind, so any
        // placed entity ID passes all three.
        return SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(arg.StringValue) != null;
    }

    private static bool ItemEntity_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(arg.StringValue) != null;
    }

    private static bool EnvironmentObjEntity_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(arg.StringValue) != null;
    }

    private static bool ItemInfo_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(arg.StringValue, out _);
    }

    private static bool BattleFormation_Validate(CustomFunction function, FunctionArg arg)
    {
        var formation =
            SingletonMonoBehaviour<BattleModel>.Instance.GetFormation(Custom.Distribution.ModManager.CurModID, arg
                .intValue);
        // Only enemy-team formations pass. A player formation with the same ID fails here.
        return formation != null && formation.Type == (int)BattleTeam.TEAM_ENEMY;
    }

    private static bool MartialSpecial_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<MartialSkillModel>.Instance.TryGetMartialSpecial(arg.intValue,
            out _);
    }

    private static bool BattleFormationPlayer_Validate(CustomFunction function, FunctionArg arg)
    {
        var formation =
            SingletonMonoBehaviour<BattleModel>.Instance.GetFormation(Custom.Distribution.ModManager.CurModID, arg
                .intValue);
        return formation != null && formation.Type == (int)BattleTeam.TEAM_PLAYER;
    }
    
    private static bool BattleGridCellID_Validate(CustomFunction function, FunctionArg arg)
    {
        // Validity depends on the grid that BattleManager currently holds.
        return BattleManager.Instance.mGrid.TryGetCell(arg.intValue, out _);
    }

    private static bool ItemType_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<ItemModel>.Instance.GetItemTypeInfo(arg.IntValue) != null;
    }

    private static bool ItemSubType_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<ItemModel>.Instance.mGameData.ItemSubTypeInfoMap.ContainsKey(arg.IntValue);
    }

    private static bool Gender_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<CharacterModel>.Instance.GetGenderTypeInfo(arg.IntValue) != null;
    }

    private static bool Quest_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(arg.StringValue) != null;
    }

    private static bool QuestStage_Validate(CustomFunction function, FunctionArg arg)
    {
        var questInfo =
            SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(function.ArgList[0]
                .StringValue);
        if (questInfo != null)
        {
            if (arg.IntValue == -1)
            {
                return true;
            }

            var stage = questInfo.GetStage(arg.IntValue);
            return stage != null;
        }

        return false;
    }

    private static bool QuestRequirement_Validate(CustomFunction function, FunctionArg arg)
    {
        var questInfo =
            SingletonMonoBehaviour<QuestModel>.Instance.GetQuestInfo(function.ArgList[0]
                .StringValue);
        if (questInfo != null)
        {
            // The requirement must exist in the quest named by argument 0, so changing the quest
            // can invalidate this argument.
            return questInfo.TryGetRequirenment(arg.intValue, out _);
        }

        return false;
    }

    private static bool Map_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(arg.StringValue) != null;
    }

    private static bool MapRegion_Validate(CustomFunction function, FunctionArg arg)
    {
        var result = false;
        if (!string.IsNullOrEmpty(arg.StringValue))
        {
            var subStrs = arg.StringValue.Split('/');
            //先确保地图ID和地域ID齐全
            var mapID = subStrs[0];
            var regionID = subStrs[1];
            // Only the region lookup decides the result. Unlike MapRegion_Desc, the map's own info
            // is not required.
            var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
            if (regionInfo != null)
            {
                result = true;
            }
        }

        return result;
    }

    private static bool MapEntityData_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(arg.StringValue) != null;
    }

    private static bool MapEntityInfo_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(arg.StringValue) != null;
    }

    private static bool ValueAlterMode_Validate(CustomFunction function, FunctionArg arg)
    {
        // Values at or above the ValueAlterMode.Count sentinel fail, so Max itself is never a valid
        // choice.
        if (arg.IntValue >= (int) ValueAlterMode.Count)
        {
            return false;
        }

        return true;
    }

    private static bool Trigger_Validate(CustomFunction function, FunctionArg arg)
    {
        // The key must resolve to a trigger in TriggerModel.
        return SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(arg.StringValue) != null;
    }

    private static bool GeneralInteractionType_Validate(CustomFunction function, FunctionArg arg)
    {
        // Checks GeneralInteractionMap, while the editor offers GeneralInteractionType enum
        // members.
        return SingletonMonoBehaviour<MapInteractionModel>.Instance.mGameData.GeneralInteractionMap.ContainsKey(
            arg.IntValue);
    }

    private static bool FairylandID_Validate(CustomFunction function, FunctionArg arg)
    {
        var fairylandInfo = SingletonMonoBehaviour<FairylandModel>.Instance.GetFairylandInfo(arg.StringValue);
        // FairylandID_Edit offers only keys of FairylandInfoMap, so a freshly picked ID passes.
        return fairylandInfo != null;
    }

    private static bool Family_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(arg.StringValue) != null;
    }

    private static bool AccumulatePoint_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<PointStoreModel>.Instance.GetAccumulatePointInfo(arg.StringValue) !=
               null;
    }

    private static bool TriggerVariable_Validate(CustomFunction function, FunctionArg arg)
    {
        // The key must name an existing trigger variable, the same lookup used by
        // TriggerVariable_Edit.
        return SingletonMonoBehaviour<TriggerModel>.Instance.GetVariableInfo(arg.StringValue) != null;
    }

    private static bool ModifierInfoID_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(arg.StringValue) != null;
    }

    private static bool TerrainEffectTemplate_Validate(CustomFunction function, FunctionArg arg)
    {
        // Keyed by the compound payload, the same key TerrainEffectTemplate_Desc uses.
        return SingletonMonoBehaviour<BattleModel>.Instance.TryGetTerrainEffectTemplate(arg.compoundValue,
            out _);
    }

    private static bool InjuryID_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(arg.StringValue) != null;
    }

    private static bool ModifierGroup_Validate(CustomFunction function, FunctionArg arg)
    {
        return SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierGroup(arg.StringValue) != null;
    }

    #endregion

    #region 初始化方法

    /// <summary>
    /// Picks the first enum value not marked HideInEditor, in Enum.GetValues order, which sorts by
    /// underlying value. If every value is hidden, IntValue keeps its previous value.
    /// </summary>
    private static void ItemProperty_Init(CustomFunction function, FunctionArg arg)
    {
        var values = Enum.GetValues(typeof(ItemProperty));
        foreach (var value in values)
        {
            if (((Enum) value).HasAttributes<HideInEditorAttribute>())
            {
                continue;
            }

            // For example, if the first two members are hidden, the third becomes IntValue.
            arg.IntValue = (int) value;
            break;
        }
    }

    /// <summary>
    /// Same rule as ItemProperty_Init: the first value not marked HideInEditor is used.
    /// </summary>
    private static void ItemInfoAttributes_Init(CustomFunction function, FunctionArg arg)
    {
        var values = Enum.GetValues(typeof(ItemInfoAttributes));
        foreach (var value in values)
        {
            if (((Enum) value).HasAttributes<HideInEditorAttribute>())
            {
                continue;
            }

            // Stops at the first visible member, so adding a hidden member in front of it does not
            // change the default.
            arg.IntValue = (int) value;
            break;
        }
    }

    /// <summary>
    /// Same rule as ItemProperty_Init: the first value not marked HideInEditor is used.
    /// </summary>
    private static void EntityTempValue_Init(CustomFunction function, FunctionArg arg)
    {
        var values = Enum.GetValues(typeof(EntityTempValue));
        foreach (var value in values)
        {
            if (((Enum) value).HasAttributes<HideInEditorAttribute>())
            {
                continue;
            }

            // If every member were hidden, the loop would end without writing, and IntValue would
            // keep its previous value.
            arg.IntValue = (int) value;
            break;
        }
    }

    #endregion
}
