using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The trigger variables a mod declares, keyed by variable ID. A mod without trigger data gets an
/// empty map, so callers can walk it without a null check.
/// </summary>
public class TriggerModGameData
{
    public Dictionary<string, TriggerVariableInfo> VariableMap = new Dictionary<string, TriggerVariableInfo>();

    /// <summary>
    /// A missing or empty VariableMap leaves the map empty.
    /// </summary>
    public static TriggerModGameData Convert(IJsonWrapper input)
    {
        var res = new TriggerModGameData();
        if (input != null && input.TryGetData(nameof(VariableMap), out var data) && data is IDictionary dict)
        {
            foreach (DictionaryEntry entry in dict)
            {
                res.VariableMap[entry.Key as string] = TriggerVariableInfo.Convert(entry.Value as IJsonWrapper);
            }
        }
        return res;
    }
}
