using System.Collections.Generic;
using Custom;

public class FunctionArgTypeConfig {
    public int ValueType;
    public int VariableType;
    public string Name;
    public bool CanEditValue;
    public bool HasDependentArg;
    public bool IsList;
    public ListElementType ElementType;
    public ContextArgType ElementEnumType;
    public ContextArgType ElementFilterType;
}

public class FunctionConfig {
    /// <summary>
    /// The FuncEnumId (Read from excel)
    /// </summary>
    public int EnumId;

    /// <summary>
    /// The unique function Name.
    /// </summary>
    public string Name;

    /// <summary>
    /// The Desc of the function.
    /// </summary>
    public string Desc;

    /// <summary>
    /// The Return type of the function
    /// </summary>
    public string ReturnType;

    /// <summary>
    /// The parameter list of the function
    /// </summary>
    public List<FunctionParamConfig> ParamList;

    /// <summary>
    /// Comment use to tell the detailed effection of the function (Read from excel)
    /// </summary>
    public string Comment;

    /// <summary>
    /// To fork with the old version, this can be set to be true to make this function not show in the function select window in mod
    /// </summary>
    public bool HideInMod;

    /// <summary>
    /// The catalog of the function
    /// </summary>
    public string Catalog;

    /// <summary>
    /// Mark if the config is obsolete
    /// </summary>
    public bool Obsolete;

    /// <summary>
    /// Set to Ture to tell the system use custom logic to evaluate the function need to be delayed by events
    /// </summary>
    public bool UseCustomEventEvaluation;

    /// <summary>
    /// Set to Ture to tell the system use custom logic to register flow event
    /// </summary>
    public bool UseCustomEventRegistration;

    /// <summary>
    /// Used to sort the function
    /// </summary>
    public string SortID;

    /// <summary>
    /// Builds the tooltip as the comment first, then, for non-obsolete functions, the parameter
    /// layout and return type.
    /// </summary>
    public string GetTooltip() {
        var builder = Util.GetStringBuilder();

        if (!string.IsNullOrEmpty(Comment)) {
            builder.Append(Comment);
            builder.Append("\n");
        }

        if (!Obsolete) {
            var contentBuilder = Util.GetStringBuilder();

            // Only a Desc containing a "{0}" placeholder gets the parameter-type line; Desc must
            // be non-null here or Contains throws.
            if (Desc.Contains("{0}")) {
                contentBuilder.AppendFormat("·<indent=1em>参数类型分布：{0}</indent>\n", Desc);

                for (var i = 0; i < ParamList.Count; i++) {
                    var param = ParamList[i];

                    // Multi parameters are skipped but still consume their index i, so the
                    // placeholder numbering stays aligned with ParamList positions.
                    if (param.Attributes.Contains(ParamConfigAttributes.Multi)) {
                        continue;
                    }

                    var indexPlaceholder = Singleton<LocalizationManager>.Instance.GetIndexPlaceholder(i);

                    var argConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionArgConfig(param.ArgType);

                    // Replace runs on the whole builder, so each parameter's placeholder in Desc
                    // is swapped for its type name in red and underlined.
                    contentBuilder.Replace(indexPlaceholder, Singleton<LocalizationManager>.Instance.Format("<color=#ff0000><u>{0}</u></color>", argConfig.Name));
                }
            }

            // The return-type line is added even when Desc has no placeholder; ReturnType must
            // name a known arg type or Name is read from a missing config.
            var returnConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionArgConfig(ReturnType);

            contentBuilder.AppendFormat("·<indent=1em>返回数据类型：{0}</indent>", returnConfig.Name);

            builder.Append(contentBuilder.ToString());

            Util.RecycleStringBuiler(contentBuilder);
        }

        // Nothing was appended only when Comment is empty and the function is obsolete; then the
        // localized "none" text is returned.
        if (builder.Length > 0) {
            var content = builder.ToString();
            // The pooled builder is recycled only after ToString, since its contents are needed
            // for the result.
            Util.RecycleStringBuiler(builder);
            return content;
        }

        Util.RecycleStringBuiler(builder);

        return Singleton<LocalizationManager>.Instance.GetText(ConstText.NoneText);
    }
}

public class FunctionGameData {
    public int NextEnumId;
    public Dictionary<string, FunctionConfig> FunctionConfigMap;
    public Dictionary<string, List<string>> ReturnValueFunctionMap;
}

public class FunctionArgGameData {
    public Dictionary<string, FunctionArgTypeConfig> FunctionArgTypeConfigMap;
}

/// <summary>
/// Holds one typed result; each setter also sets ReturnType, so the last value written decides
/// which getter is meaningful.
/// </summary>
public class FunctionReturnData {
    public FunctionReturnType ReturnType;

    private object objectValue;

    private int intValue;
    private float floatValue;
    private bool boolValue;
    private CompoundKey compoundValue;

    /// <summary>
    /// Clears the stored values but leaves ReturnType as it was.
    /// </summary>
    public void Reset() {
        objectValue = null;
        intValue = 0;
        floatValue = 0;
        boolValue = false;
        compoundValue = CompoundKey.zero;
    }

    /// <summary>
    /// Null unless the stored object is a string.
    /// </summary>
    public string StringValue => objectValue as string;

    public object ObjectValue {
        get => objectValue;
        set {
            ReturnType = FunctionReturnType.Object;
            objectValue = value;
        }
    }

    public int IntValue {
        get => intValue;
        set {
            ReturnType = FunctionReturnType.Int;
            intValue = value;
        }
    }

    public float FloatValue {
        get => floatValue;
        set {
            ReturnType = FunctionReturnType.Float;
            floatValue = value;
        }
    }

    public bool BoolValue {
        get => boolValue;
        set {
            ReturnType = FunctionReturnType.Bool;
            boolValue = value;
        }
    }

    public CompoundKey CompoundValue {
        get => compoundValue;
        set {
            ReturnType = FunctionReturnType.Compound;
            compoundValue = value;
        }
    }
}
