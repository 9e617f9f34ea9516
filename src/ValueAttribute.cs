/*
 * Field attributes for enum members. Each one stores its constructor arguments in public fields,
 * which the matching Extension helper reads back by reflection from a value's member.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class ToolTipAttribute : Attribute
{
    public string Tooltip;
    public ToolTipAttribute(string tooltip)
    {
        Tooltip = tooltip;
    }
}

[AttributeUsage(AttributeTargets.Field)]
public class BoolAttribute : Attribute
{
    public bool Value;

    public BoolAttribute(bool value)
    {
        Value = value;
    }
}

[AttributeUsage(AttributeTargets.Field)]
public class CustomFlagAttribute : Attribute
{
    public string Flag;

    public CustomFlagAttribute(string flag)
    {
        Flag = flag;
    }
}

[AttributeUsage(AttributeTargets.Field)]
public class RangeIntAttribute : Attribute
{
    /// <summary>
    /// Min and Max are stored as given and returned as a (Min, Max) tuple by GetRangeInt.
    /// </summary>
    public int Min;
    public int Max;
    public RangeIntAttribute(int min,int max)
    {
        Min = min;
        Max = max;
    }
}

[AttributeUsage(AttributeTargets.Field)]
public class LanguageTextAttribute : Attribute
{
    public string TextID;
    public LanguageTextAttribute(string textID)
    {
        TextID = textID;
    }
}
