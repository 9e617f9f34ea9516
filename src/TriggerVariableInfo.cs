/*
 * Plain records for trigger variables. TriggerVariableInfo and TriggerVariableData each read
 * themselves from a LitJson node, setting only the fields whose keys are present, and
 * TriggerVariableTypeInfo holds fields only, with no reader. TriggerUserData.Convert calls
 * TriggerVariableData.Convert for every saved variable.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class TriggerVariableTypeInfo
{
    public int Type;
    public int VariableValueType;
    public string  FunctionArgType;
}

public class TriggerVariableInfo
{
    public string ID;
    public int Type;
    public string Name;

    public static TriggerVariableInfo Convert(IJsonWrapper input)
    {
        var res = new TriggerVariableInfo();
        IJsonWrapper root;
        if (input.TryGetData ("ID", out root)) {
            res.ID = root?.GetString ();
        }
        if (input.TryGetData ("Type", out root)) {
            res.Type = root.GetInt ();
        }
        if (input.TryGetData ("Name", out root)) {
            res.Name = root?.GetString ();
        }
        return res;
    }
}

public class TriggerVariableData
{
    public string ID;
    public int IntValue;
    public float FloatValue;
    public bool BoolValue;
    public string StringValue;
    public List<int> IntList;
    public List<float> FloatList;
    public List<string> StringList;
        
    /// <summary>
    /// Missing keys leave the defaults of 0, 0f, false and null. Each list is created only when its
    /// saved array has at least one element, so an absent or empty array leaves the list null
    /// rather than empty.
    /// </summary>
    public static TriggerVariableData Convert(IJsonWrapper input)
    {
        var res = new TriggerVariableData();
        IJsonWrapper root;
        if (input.TryGetData ("ID", out root)) {
            res.ID = root.GetString ();
        }
        if (input.TryGetData ("IntValue", out root)) {
            res.IntValue = root.GetInt ();
        }
        if (input.TryGetData ("FloatValue", out root)) {
            res.FloatValue = root.GetFloat ();
        }
        if (input.TryGetData ("BoolValue", out root)) {
            res.BoolValue = root.GetBoolean ();
        }
        // StringValue is set only when the key is present and its node is non-null; otherwise it
        // stays null.
        if (input.TryGetData ("StringValue", out root) && root != null) {
            res.StringValue = root.GetString ();
        }
        if (input.TryGetData ("IntList", out root)) {
            var list = root as IList;
            if (list != null && list.Count > 0) {
                res.IntList = new List<int> ();
                foreach (var i in list) {
                    res.IntList.Add ((i as IJsonWrapper).GetInt());
                }
            }
        }
        if (input.TryGetData ("FloatList", out root)) {
            var list = root as IList;
            if (list != null && list.Count > 0) {
                res.FloatList = new List<float> ();
                foreach (var i in list) {
                    res.FloatList.Add ((i as IJsonWrapper).GetFloat());
                }
            }
        }
        if (input.TryGetData ("StringList", out root)) {
            var list = root as IList;
            if (list != null && list.Count > 0) {
                res.StringList = new List<string>();
                foreach (var i in list) {
                    // An element that is not an IJsonWrapper is added as null through the ?.,
                    // which keeps positions aligned with the saved array.
                    res.StringList.Add((i as IJsonWrapper)?.GetString ());
                }
            }
        }
        return res;
    }
}
