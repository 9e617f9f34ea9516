using System.Collections.Generic;
using LitJson;

/// <summary>
/// A scripted trigger: the events it waits for, the conditions it checks and the actions it runs,
/// each a list of CustomFunction. The public fields are read by the JSON mapper; Export writes the
/// same names. Its texts (name and messages) live in the language data set by SetLanguageData.
/// </summary>
public class Trigger
{
    public string ID;
    public ulong ModID;
    public string TriggerName;
    public string Catalog;
    public string Comment;
    public bool Enable;
    public bool AutoDisable;
    public bool Ignore;
    public List<CustomFunction> mEvents;
    public List<CustomFunction> mConditions;
    public List<CustomFunction> mActions;

    [NonSerializedProperty]
    public bool NeedFix { get; private set; }

    private LanguageData mLanguageData;

    public LanguageData GetLanguageData()
    {
        return mLanguageData;
    }

    public void SetLanguageData(LanguageData languageData)
    {
        mLanguageData = languageData;
    }

    /// <summary>
    /// Empty when the trigger has no language data.
    /// </summary>
    public string GetText(string key)
    {
        if (mLanguageData == null)
            return string.Empty;
        return mLanguageData.GetText(key);
    }

    public void SetText(string key, string value)
    {
        if (mLanguageData == null)
            return;
        mLanguageData.SetText(key, value);
    }

    /// <summary>
    /// The live list for the component type; null when the trigger has none of that kind.
    /// </summary>
    public List<CustomFunction> GetFunctions(TriggerComponentType componentType)
    {
        switch (componentType)
        {
            case TriggerComponentType.Event:
                return mEvents;
            case TriggerComponentType.Condition:
                return mConditions;
            default:
                return mActions;
        }
    }

    /// <summary>
    /// Appends to the list of the component type, creating the list when it is missing.
    /// </summary>
    public void AddFunction(TriggerComponentType componentType, CustomFunction function)
    {
        switch (componentType)
        {
            case TriggerComponentType.Event:
                if (mEvents == null) mEvents = new List<CustomFunction>();
                mEvents.Add(function);
                break;
            case TriggerComponentType.Condition:
                if (mConditions == null) mConditions = new List<CustomFunction>();
                mConditions.Add(function);
                break;
            default:
                if (mActions == null) mActions = new List<CustomFunction>();
                mActions.Add(function);
                break;
        }
    }

    /// <summary>
    /// Checks every function against its config; stops at the first that fails and sets NeedFix.
    /// </summary>
    public bool Validate()
    {
        NeedFix = !ValidateList(mEvents) || !ValidateList(mConditions) || !ValidateList(mActions);
        return !NeedFix;
    }

    private static bool ValidateList(List<CustomFunction> functions)
    {
        if (functions == null)
            return true;
        foreach (var function in functions)
        {
            if (function == null || !function.Validate())
                return false;
        }
        return true;
    }

    /// <summary>
    /// Clears the search highlight on every function of the trigger.
    /// </summary>
    public void ResetFilter()
    {
        ResetFilter(mEvents);
        ResetFilter(mConditions);
        ResetFilter(mActions);
    }

    private static void ResetFilter(List<CustomFunction> functions)
    {
        if (functions == null)
            return;
        foreach (var function in functions)
        {
            function?.ResetFilter();
        }
    }

    /// <summary>
    /// Rewrites every argument, nested ones included, whose parameter type is propertyKey and whose
    /// string value is srcValue to targetValue; returns whether anything changed.
    /// </summary>
    public bool ReplaceProperty(string propertyKey, string srcValue, string targetValue)
    {
        bool changed = false;
        var funcList = new List<CustomFunction>();
        if (mEvents != null) funcList.AddRange(mEvents);
        if (mConditions != null) funcList.AddRange(mConditions);
        if (mActions != null) funcList.AddRange(mActions);
        while (funcList.Count > 0)
        {
            var nested = new List<CustomFunction>();
            foreach (var function in funcList)
            {
                if (function == null)
                    continue;
                var config = FunctionModel.Instance.GetFunctionConfig(function.FuncType);
                foreach (var arg in function.ArgList)
                {
                    if (arg.ValueType == (int)FunctionValueType.Function)
                    {
                        if (arg.FunctionValue != null)
                            nested.Add(arg.FunctionValue);
                    }
                    else if (config != null && arg.ParamIndex < config.ParamList.Count
                        && config.ParamList[arg.ParamIndex].ArgType == propertyKey
                        && arg.StringValue == srcValue)
                    {
                        arg.StringValue = targetValue;
                        changed = true;
                    }
                }
            }
            funcList = nested;
        }
        return changed;
    }

    /// <summary>
    /// Writes the fields the JSON mapper reads back; lists that are null are left out.
    /// </summary>
    public static void Export(Trigger trigger, JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        writer.WritePropertyName(nameof(ID));
        writer.Write(trigger.ID);
        writer.WritePropertyName(nameof(ModID));
        writer.Write(trigger.ModID);
        if (!string.IsNullOrEmpty(trigger.TriggerName))
        {
            writer.WritePropertyName(nameof(TriggerName));
            writer.Write(trigger.TriggerName);
        }
        if (trigger.Catalog != null)
        {
            writer.WritePropertyName(nameof(Catalog));
            writer.Write(trigger.Catalog);
        }
        if (!string.IsNullOrEmpty(trigger.Comment))
        {
            writer.WritePropertyName(nameof(Comment));
            writer.Write(trigger.Comment);
        }
        writer.WritePropertyName(nameof(Enable));
        writer.Write(trigger.Enable);
        writer.WritePropertyName(nameof(AutoDisable));
        writer.Write(trigger.AutoDisable);
        writer.WritePropertyName(nameof(Ignore));
        writer.Write(trigger.Ignore);
        ExportList(nameof(mEvents), trigger.mEvents, writer);
        ExportList(nameof(mConditions), trigger.mConditions, writer);
        ExportList(nameof(mActions), trigger.mActions, writer);
        writer.WriteObjectEnd();
    }

    private static void ExportList(string name, List<CustomFunction> functions, JsonStreamWriter writer)
    {
        if (functions == null)
            return;
        writer.WritePropertyName(name);
        writer.WriteArrayStart();
        foreach (var function in functions)
        {
            function.Export(writer);
        }
        writer.WriteArrayEnd();
    }
}
