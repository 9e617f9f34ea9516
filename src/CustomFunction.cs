/*
 * Models one configurable function call in a tree of nested calls: a function type key plus
 * arguments, each tied by ParamIndex to a parameter in the config that FunctionModel returns for
 * FuncType. Instances are read from and written to JSON, turned into readable text by filling
 * description placeholders with argument descriptions, shown as tree-view nodes, checked against
 * config, and executed through FunctionModel. An argument whose value is itself a CustomFunction
 * makes a nested call, and ReplaceArg, ResetFilter and Filter walk that nesting breadth-first with
 * a pooled queue. Parameters marked Multi may hold any number of arguments and are handled apart
 * from the others: they get no defaults and no text, but get their own child groups in the tree.
 */
using System.Collections.Generic;
using LitJson;
using Custom;
using System.Text;

public class CustomFunction : ITreeViewData
{
    /// <summary>
    /// Key passed to FunctionModel to look up the config (description, parameter list, Obsolete
    /// flag) for this call.
    /// </summary>
    public string FuncType;
    /// <summary>
    /// Arguments in no fixed order; each one's ParamIndex says which config parameter it fills, and
    /// a Multi parameter may have several entries with the same ParamIndex.
    /// </summary>
    public List<FunctionArg> ArgList = new List<FunctionArg>();
    /// <summary>
    /// Null or empty means no failure text; SetFailedTextID stores an empty string as null, and
    /// Export leaves out the property when the value is empty.
    /// </summary>
    public string FailedTextID;
    /// <summary>
    /// Set by Filter and cleared by ResetFilter. ToDesc reads it only when showFilterColor is true.
    /// It is not written by Export.
    /// </summary>
    public bool Filtered;

    /// <summary>
    /// Writes one JSON object. FuncType is always written, but FailedTextID and ArgList are left
    /// out when empty, so Convert must treat both as optional.
    /// </summary>
    public void Export(JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        writer.WritePropertyName("FuncType");
        writer.Write(this.FuncType);
        if(!string.IsNullOrEmpty(this.FailedTextID))
        {
            writer.WritePropertyName("FailedTextID");
            writer.Write(this.FailedTextID);
        }

        // With no arguments the ArgList key is missing entirely, and Convert then leaves the fresh
        // empty list in place.
        if (this.ArgList.Count > 0)
        {
            writer.WritePropertyName("ArgList");
            writer.WriteArrayStart();
            foreach (var arg in this.ArgList)
            {
                FunctionArg.Export(arg, writer);
            }
            writer.WriteArrayEnd(true);
        }
        writer.WriteObjectEnd(true);
    }

    /// <summary>
    /// Builds a new instance from parsed JSON. Null input gives null, and a missing key leaves that
    /// field at its default (null strings, empty list).
    /// </summary>
    public static CustomFunction Convert(IJsonWrapper input)
    {
        if (input == null)
            return null;

        var result = new CustomFunction() {
            ArgList = new List<FunctionArg>(),
        };

        IJsonWrapper item;
        if(input.TryGetData("FuncType", out item))
        {
            result.FuncType = item?.GetString();
        }
        if (input.TryGetData("FailedTextID", out item))
        {
            result.FailedTextID = item?.GetString();
        }
        if (input.TryGetData("ArgList", out item))
        {
            // The ArgList value is cast to IEnumerable and each element goes through
            // FunctionArg.Convert in order, so saved order is kept.
            foreach (IJsonWrapper arg in (System.Collections.IEnumerable)item)
            {
                result.ArgList.Add(FunctionArg.Convert(arg));
            }
        }
        return result;
    }

    /// <summary>
    /// Copies FuncType and the ArgList reference but not FailedTextID or Filtered; both objects
    /// then share one list, so adding or removing an argument on either shows in the other.
    /// </summary>
    public void Set(CustomFunction triggerComponent)
    {
        this.FuncType = triggerComponent.FuncType;
        this.ArgList = triggerComponent.ArgList;
    }

    /// <summary>
    /// Index is a list position, not a ParamIndex; an index at or past Count gives null instead of
    /// throwing.
    /// </summary>
    public FunctionArg GetArg(int index)
    {
        if (this.ArgList.Count > index)
            return this.ArgList[index];
        return null;
    }

    public bool TryGetArg(int index, out FunctionArg arg)
    {
        if(this.ArgList.Count > index)
        {
            arg = this.ArgList[index];
            return true;
        }
        arg = null;
        return false;
    }

    /// <summary>
    /// Appends every argument whose ParamIndex matches, to a list the caller owns, without clearing
    /// it first. Callers pass a pooled list.
    /// </summary>
    public void GetArgListByParamIndex(int paramIndex, List<FunctionArg> result)
    {
        for (int i = 0; i < this.ArgList.Count; ++i)
        {
            if (this.ArgList[i].ParamIndex == paramIndex)
                result.Add(this.ArgList[i]);
        }
    }

    public void AddArg(FunctionArg arg)
    {
        this.ArgList.Add(arg);
    }

    public void RemoveArg(FunctionArg arg)
    {
        this.ArgList.Remove(arg);
    }

    /// <summary>
    /// Casting both sides to object forces a reference comparison, so only the exact nested
    /// instance matches, never an equal-looking copy.
    /// </summary>
    public FunctionArg GetArgByFunctionValue(CustomFunction value)
    {
        for (int i = 0; i < this.ArgList.Count; ++i)
        {
            if ((object)this.ArgList[i].FunctionValue == (object)value)
                return this.ArgList[i];
        }
        return null;
    }

    /// <summary>
    /// Rebuilds the list from config with one fresh argument per non-Multi parameter. For example,
    /// parameters [Int, Multi, Bool] give two arguments with ParamIndex 0 and 2, and the Multi
    /// parameter starts with none.
    /// </summary>
    public void InitArgs()
    {
        this.ArgList.Clear();

        var config = FunctionModel.Instance.GetFunctionConfig(this.FuncType);
        for(int i=0;i< config.ParamList.Count; ++i)
        {
            var param = config.ParamList[i];
            string argType = param.ArgType;
            var argConfig = FunctionModel.Instance.GetFunctionArgConfig(argType);
            if(!param.Attributes.Contains(ParamConfigAttributes.Multi))
            {
                var arg = FunctionArg.Get(argConfig, i);
                arg.InitArg(argType, this);
                this.ArgList.Add(arg);
            }
        }
    }

    /// <summary>
    /// Reads by list position. When index is out of range it returns 0 without calling the
    /// argument; the other typed getters below do the same with 0f, false, CompoundKey.zero or
    /// string.Empty.
    /// </summary>
    public int GetIntValue(int index = 0, Context context = null)
    {
        FunctionArg arg;
        if (!this.TryGetArg(index, out arg))
            return default;

        return arg.GetIntValue(context);
    }

    public float GetFloatValue(int index, Context context)
    {
        FunctionArg arg;
        if (!this.TryGetArg(index, out arg))
            return default;

        return arg.GetFloatValue(context);
    }

    public CompoundKey GetCompoundValue(int index, Context context)
    {
        FunctionArg arg;
        if (!this.TryGetArg(index, out arg))
            return CompoundKey.zero;

        return arg.GetCompoundValue(context);
    }

    public bool GetBoolValue(int index, Context context)
    {
        FunctionArg arg;
        if (!this.TryGetArg(index, out arg))
            return default;

        return arg.GetBoolValue(context);
    }

    public string GetStringValue(int index, Context context)
    {
        FunctionArg arg;
        if (!this.TryGetArg(index, out arg))
            return string.Empty;

        return arg.GetStringValue(context);
    }

    /// <summary>
    /// Starts from the config description and replaces the placeholder for each non-Multi parameter
    /// index with that parameter's argument text. It also adds a default argument to ArgList for
    /// any parameter that has none, so calling it can change the object.
    /// </summary>
    public string ToDesc(bool withHref = false, bool showFilterColor = false)
    {
        var config = FunctionModel.Instance.GetFunctionConfig(this.FuncType);
        // An unknown FuncType gives a localized message that names the type instead of throwing.
        if(config == null)
            return Singleton<LocalizationManager>.Instance.Format("功能{0}已弃用，请重新编辑", this.FuncType);

        var sb = Util.GetStringBuilder();
                                  
        // Obsolete configs get a fixed prefix and never the filter colour, even when Filtered is
        // set.
        if(config.Obsolete)
        {
            sb.Append("[已弃用]").Append(config.Desc);
        }  
        else
        {
            if(showFilterColor && this.Filtered)
            {
                sb.Append("<color=#00ff80>").Append(config.Desc).Append("</color>");
            }
            else
            {
                sb.Append(config.Desc);
            }    
        }
            
        // Only the first argument found for each parameter index is described; extra entries with
        // the same ParamIndex do not show in the text.
        for (int i = 0; i < config.ParamList.Count; ++i)
        {
            var param = config.ParamList[i];
            if(param.Attributes.Contains(ParamConfigAttributes.Multi))
                continue;

            using (ListPool<FunctionArg>.Block(out List<FunctionArg> args))
            {
                this.GetArgListByParamIndex(i, args);
                FunctionArg arg;
                if (args.Count > 0)
                {
                    arg = args[0];
                }
                else
                {
                    string argType = param.ArgType;
                    var argConfig = FunctionModel.Instance.GetFunctionArgConfig(argType);
                    // Missing argument: a new one is made from the parameter's arg config and its
                    // value for its ValueType is reset to empty. It is then appended to ArgList,
                    // so later calls find it.
                    arg = FunctionArg.Get(argConfig, i);
                    switch ((FunctionValueType)arg.ValueType)
                    {
                        case FunctionValueType.Function:
                            arg.FunctionValue = default;
                            break;
                        case FunctionValueType.String:
                        case FunctionValueType.Variable:
                            arg.StringValue = string.Empty;
                            break;
                        case FunctionValueType.Int:
                            arg.IntValue = default;
                            break;
                        case FunctionValueType.Float:
                            arg.FloatValue = default;
                            break;
                        case FunctionValueType.Bool:
                            arg.BoolValue = default;
                            break;
                    }
                    this.ArgList.Add(arg);
                }
                var targetStr = arg.ToDesc(this, showFilterColor);
                string argStr;
                if (withHref)
                {
                    // The link id is the parameter index i as text, so a click on the link can be
                    // mapped back to the parameter it shows.
                    argStr = Singleton<LocalizationManager>.Instance.Format("<link={0}><u color=#E2AF63><color=#E2AF63><b>{1}</b></color></u></link>", i.ToString(), targetStr);
                }
                else
                {
                    argStr = targetStr;
                }
                // Placeholders are matched by index, so a description with placeholders for
                // indices 0 and 2 but only parameter 1 Multi gets both filled, and parameter 1
                // leaves the text unchanged.
                sb.Replace(Singleton<LocalizationManager>.Instance.GetIndexPlaceholder(i), argStr);
            }
        }

        var result = sb.ToString();
        // The builder came from Util.GetStringBuilder, so it is handed back only after ToString
        // has copied its content.
        Util.RecycleStringBuiler(sb);

        return result;
    }

    public FunctionReturnData Execute(Context context)
    {
        var result =  FunctionModel.Instance.Execute(this, context);
        return result;
    }

    /// <summary>
    /// An empty value clears the ID to null so Export drops it. Any other value is stored as given.
    /// </summary>
    public void SetFailedTextID(string value)
    {
        if(value.Length > 0)
        {
            this.FailedTextID = value;
        }
        else
        {
            this.FailedTextID = null;
        }
    }

    /// <summary>
    /// Adds a record only when an ID is set and the language data gives non-empty text for it.
    /// </summary>
    public void ShowFailedDesc(LanguageData languageData, Context context)
    {
        if (!string.IsNullOrEmpty(this.FailedTextID))
        {
            var failedDesc = languageData.GetText(this.FailedTextID);
            if(failedDesc.Length > 0)
            {

                // The PLAYER parameter is filled only when the context carries a trigger player id
                // that resolves to a character; otherwise the text keeps the parameter as written.
                if(context.TryGetIntArg(ContextArgType.TriggerPlayer, out int playerID))
                {
                    var playerChr = CharacterModel.Instance.GetChrByID(playerID);
                    if(playerChr != null)
                    {
                        failedDesc = failedDesc.ReplaceParam("PLAYER", playerChr.GetName());
                    }
                }

                RecordModel.Instance.AddRecord(CustomColor.Normal, Util.FormatTriggerFailedText(failedDesc));
            }
        }
    }

    /// <summary>
    /// Always empty: function nodes have no id of their own.
    /// </summary>
    public string GetID()
    {
        return string.Empty;
    }

    /// <summary>
    /// Builds this call's tree node. Only Multi parameters add children: each becomes a group node,
    /// under which every nested function in that parameter is converted the same way.
    /// </summary>
    public TreeViewData Convert()
    {
        var result = TreeViewData.Get(this, true, TreeViewAttributes.Remove | TreeViewAttributes.Copy); // the editors' Delete and Ctrl+C take it

        var config = FunctionModel.Instance.GetFunctionConfig(FuncType);
        if (config != null)
        {
            for (int i = 0; i < config.ParamList.Count; ++i)
            {
                var param = config.ParamList[i];
                if (param.Attributes.Contains(ParamConfigAttributes.Multi))
                {
                    var group = new TriggerComponentChildRoot()
                    {
                        Text = param.Name,
                        ParamIndex = i,
                        ParamConfig = param,
                    };
                    var groupData = group.Convert();
                    groupData.SetParent(result);

                    // Taken from the pool by hand, not with a using block, so the Recycle call
                    // below must stay on every path through this branch.
                    var args = ListPool<FunctionArg>.Get();

                    this.GetArgListByParamIndex(i, args);
                    for (int j = 0; j < args.Count; ++j)
                    {
                        var arg = args[j];
                        // Arguments with no nested function add no node, so a group can be empty.
                        if (arg.FunctionValue != null)
                        {
                            var functionData = arg.FunctionValue.Convert();
                            functionData.SetParent(groupData);
                        }
                    }

                    ListPool<FunctionArg>.Recycle(args);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Uses ValidateSingle, which leaves the list alone. On failure it wraps the plain description
    /// in a colour tag with a fixed marker label; on success it uses filter colouring. Both paths
    /// go through ToDesc, which can still add default arguments.
    /// </summary>
    public string GetText()
    {
        if (!this.ValidateSingle())
        {
            return Singleton<LocalizationManager>.Instance.Format("<color=#ff0000>{0}-{1}</color>", "待修改", this.ToDesc());
        }
        return this.ToDesc(withHref: false, showFilterColor: true);
    }

    public bool CanAddData(TreeViewData treeViewData)
    {
        return true;
    }

    /// <summary>
    /// Changes the list as it checks it: arguments whose ParamIndex is past the config are removed,
    /// and missing non-Multi parameters get defaults. The walk runs backwards so RemoveAt
    /// does not skip the next entry.
    /// </summary>
    public bool Validate()
    {
        // Missing or Obsolete config fails at once, before the list is touched.
        var config = FunctionModel.Instance.GetFunctionConfig(this.FuncType);
        if(config == null || config.Obsolete)
            return false;

        for (int i = this.ArgList.Count - 1; i >= 0; --i)
        {
            var arg = this.ArgList[i];
            if (arg.ParamIndex < config.ParamList.Count)
            {
                // Returns false at the first failing argument, so arguments later in the backward
                // walk are not checked, and removals already made stay done.
                if (!arg.Validate(this))
                    return false;
            }
            else
            {
                this.ArgList.RemoveAt(i);
            }
        }

        // Example: a config with parameters 0 and 1, and a list holding only ParamIndex 0 and
        // ParamIndex 5. The backward pass drops 5, then this pass adds a default for 1.
        for (int i = 0; i < config.ParamList.Count; ++i)
        {
            var param = config.ParamList[i];
            if(param.Attributes.Contains(ParamConfigAttributes.Multi))
                continue;

            // Fills only when no argument in the list carries this ParamIndex.
            if (!this.ArgList.Exists(a => a.ParamIndex == i))
            {
                string argType = param.ArgType;
                var argConfig = FunctionModel.Instance.GetFunctionArgConfig(argType);
                var arg = FunctionArg.Get(argConfig, i);
                arg.InitArg(argType, this);
                this.ArgList.Add(arg);
            }
        }

        return true;
    }

    /// <summary>
    /// Checks only non-Multi arguments, neither removing nor adding any, so it can run from GetText
    /// without changing the list.
    /// </summary>
    private bool ValidateSingle()
    {
        var config = FunctionModel.Instance.GetFunctionConfig(this.FuncType);
        if(config == null || config.Obsolete)
            return false;

        foreach (var arg in this.ArgList)
        {
            var param = config.ParamList[arg.ParamIndex];
            if(!param.Attributes.Contains(ParamConfigAttributes.Multi))
            {
                if (!arg.Validate(this))
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Breadth-first over this call and every nested call. In each, arguments whose parameter's
    /// ArgType equals the name of prop and whose IntValue equals srcValue are set to targetValue.
    /// Returns true if at least one was changed.
    /// </summary>
    public bool ReplaceArg(FunctionArgType prop, int srcValue, int targetValue)
    {
        using (QueuePool<CustomFunction>.Block(out Queue<CustomFunction> func_queue))
        {
            string argType = prop.ToString();
            bool result = false;
            func_queue.Enqueue(this);
            while (func_queue.Count > 0)
            {
                var func = func_queue.Dequeue();
                var config = FunctionModel.Instance.GetFunctionConfig(func.FuncType);
                foreach (var arg in func.ArgList)
                {
                    // Calls with unknown config, and arguments past the config's parameter list,
                    // are skipped rather than failing the walk.
                    if (config == null || config.ParamList.Count <= arg.ParamIndex)
                        continue;
                    // Function-valued arguments are queued for their own pass and never compared,
                    // even when the parameter type matches.
                    if (arg.ValueType == (int)FunctionValueType.Function)
                    {
                        if (arg.FunctionValue != null)
                        {
                            func_queue.Enqueue(arg.FunctionValue);
                        }
                        continue;
                    }
                    string propName = config.ParamList[arg.ParamIndex].ArgType;
                    if (propName != argType)
                        continue;
                    if (arg.IntValue == srcValue)
                    {
                        arg.IntValue = targetValue;
                        result = true;
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Same walk and matching rule as the int overload, comparing BoolValue.
    /// </summary>
    public bool ReplaceArg(FunctionArgType prop, bool srcValue, bool targetValue)
    {
        using (QueuePool<CustomFunction>.Block(out Queue<CustomFunction> func_queue))
        {
            string argType = prop.ToString();
            bool result = false;
            func_queue.Enqueue(this);
            while (func_queue.Count > 0)
            {
                var func = func_queue.Dequeue();
                var config = FunctionModel.Instance.GetFunctionConfig(func.FuncType);
                foreach (var arg in func.ArgList)
                {
                    if (config == null || config.ParamList.Count <= arg.ParamIndex)
                        continue;
                    if (arg.ValueType == (int)FunctionValueType.Function)
                    {
                        if (arg.FunctionValue != null)
                        {
                            func_queue.Enqueue(arg.FunctionValue);
                        }
                        continue;
                    }
                    string propName = config.ParamList[arg.ParamIndex].ArgType;
                    if (propName != argType)
                        continue;
                    if (arg.BoolValue == srcValue)
                    {
                        arg.BoolValue = targetValue;
                        result = true;
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Same walk as the int overload, comparing FloatValue with ==, so only bit-for-bit equal
    /// values are replaced (NaN never matches).
    /// </summary>
    public bool ReplaceArg(FunctionArgType prop, float srcValue, float targetValue)
    {
        using (QueuePool<CustomFunction>.Block(out Queue<CustomFunction> func_queue))
        {
            string argType = prop.ToString();
            bool result = false;
            func_queue.Enqueue(this);
            while (func_queue.Count > 0)
            {
                var func = func_queue.Dequeue();
                var config = FunctionModel.Instance.GetFunctionConfig(func.FuncType);
                foreach (var arg in func.ArgList)
                {
                    if (config == null || config.ParamList.Count <= arg.ParamIndex)
                        continue;
                    if (arg.ValueType == (int)FunctionValueType.Function)
                    {
                        if(arg.FunctionValue != null)
                        {
                            func_queue.Enqueue(arg.FunctionValue);
                        }
                        continue;
                    }
                    string propName = config.ParamList[arg.ParamIndex].ArgType;
                    if (propName != argType)
                        continue;
                    if (arg.FloatValue == srcValue)
                    {
                        arg.FloatValue = targetValue;
                        result = true;
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Same walk as the int overload, comparing StringValue by content with the string == operator.
    /// </summary>
    public bool ReplaceArg(FunctionArgType prop, string srcValue, string targetValue)
    {
        using (QueuePool<CustomFunction>.Block(out Queue<CustomFunction> func_queue))
        {
            string argType = prop.ToString();
            bool result = false;
            func_queue.Enqueue(this);
            while (func_queue.Count > 0)
            {
                var func = func_queue.Dequeue();
                var config = FunctionModel.Instance.GetFunctionConfig(func.FuncType);
                foreach (var arg in func.ArgList)
                {
                    if (config == null || config.ParamList.Count <= arg.ParamIndex)
                        continue;
                    if (arg.ValueType == (int)FunctionValueType.Function)
                    {
                        if (arg.FunctionValue != null)
                        {
                            func_queue.Enqueue(arg.FunctionValue);
                        }
                        continue;
                    }
                    string propName = config.ParamList[arg.ParamIndex].ArgType;
                    if (propName != argType)
                        continue;
                    if (arg.StringValue == srcValue)
                    {
                        arg.StringValue = targetValue;
                        result = true;
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Clears Filtered on this call and every nested call it can reach, using the same
    /// breadth-first queue as ReplaceArg.
    /// </summary>
    public void ResetFilter()
    {
        using(QueuePool<CustomFunction>.Block(out Queue<CustomFunction> func_queue))
        {
            func_queue.Enqueue(this);
            while(func_queue.Count > 0)
            {
                var func = func_queue.Dequeue();
                func.Filtered = false;

                foreach(var arg in func.ArgList)
                {
                    if(arg.ValueType == (int)FunctionValueType.Function)
                    {
                        if(arg.FunctionValue != null)
                        {
                            func_queue.Enqueue(arg.FunctionValue);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks every call in the tree whose FuncType equals funcName and clears the mark on the rest.
    /// Returns true if any matched.
    /// </summary>
    public bool Filter(string funcName)
    {
        // When funcName has no config, the early return below leaves nested calls' flags as they
        // were; only this root is cleared.
        this.Filtered = false;

        var funcConfig = FunctionModel.Instance.GetFunctionConfig(funcName);
        if(funcConfig == null)
            return false;

        bool isFind = false;

        using (QueuePool<CustomFunction>.Block(out Queue<CustomFunction> funcQueue))
        {
            funcQueue.Enqueue(this);
            while (funcQueue.Count > 0)
            {
                var func = funcQueue.Dequeue();
                if (func.FuncType == funcName)
                {
                    func.Filtered = true;
                    isFind = true;
                }
                else
                {
                    func.Filtered = false;
                }

                foreach (var arg in func.ArgList)
                {
                    if (arg.ValueType == (int)FunctionValueType.Function)
                    {
                        if (arg.FunctionValue != null)
                        {
                            funcQueue.Enqueue(arg.FunctionValue);
                        }
                    }
                }
            }
        }

        return isFind;
    }
}
