using System.Collections.Generic;

/// <summary>
/// Built-in trigger data: the variable type table keyed by type number and the variables keyed by
/// their ID.
/// </summary>
public class TriggerGameData : BaseGameData
{
    public Dictionary<int, TriggerVariableTypeInfo> TriggerVariableTypeInfoMap;
    public Dictionary<string, TriggerVariableInfo> VariableMap;
}
