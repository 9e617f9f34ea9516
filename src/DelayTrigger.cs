/*
 * Builds a DelayTrigger from a LitJson wrapper by copying each of the five known keys that is
 * present. An absent key leaves its field at the default: 0, null or false.
 */
using System;
using LitJson;

public class DelayTrigger
{
    public int Type;
    public int ID;
    public int QuarterTime;
    public string TriggerID;
    public bool SetEnabled;

    public static DelayTrigger Convert(IJsonWrapper input)
    {
        DelayTrigger output = new DelayTrigger();
        IJsonWrapper child;
        if (input.TryGetData("Type", out child))
        {
            output.Type = child.GetInt();
        }

        if (input.TryGetData("ID", out child))
        {
            output.ID = child.GetInt();
        }

        if (input.TryGetData("QuarterTime", out child))
        {
            output.QuarterTime = child.GetInt();
        }

        if (input.TryGetData("TriggerID", out child))
        {
            // The null-conditional call leaves TriggerID null when the lookup succeeds but yields
            // a null child.
            output.TriggerID = child?.GetString();
        }

        if (input.TryGetData("SetEnabled", out child))
        {
            output.SetEnabled = child.GetBoolean();
        }

        return output;
    }
}
