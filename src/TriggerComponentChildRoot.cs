/// <summary>
/// Group node of the trigger editor's tree for one Multi parameter of a function: its children are
/// the functions passed in that parameter, and only functions returning the parameter's type fit.
/// </summary>
public class TriggerComponentChildRoot : ITreeViewData
{
    public string Text;
    public int ParamIndex;
    public FunctionParamConfig ParamConfig;

    public TreeViewData Convert()
    {
        // The group takes children and copies or pastes them as a whole; it cannot be removed,
        // copied or dragged by itself.
        return TreeViewData.Get(this, true, TreeViewAttributes.AddChild | TreeViewAttributes.CopyChild);
    }

    public string GetID()
    {
        return string.Empty;
    }

    public string GetText()
    {
        return Text;
    }

    public bool CanAddData(TreeViewData treeViewData)
    {
        CustomFunction function = treeViewData?.mContent as CustomFunction;
        if (function == null || ParamConfig == null)
        {
            return false;
        }
        FunctionConfig config = FunctionModel.Instance.GetFunctionConfig(function.FuncType);
        return config != null && config.ReturnType == ParamConfig.ArgType;
    }
}
