using System;
using LitJson;

/// <summary>
/// Key under which a trigger waits for an event: the event's function type and up to three int
/// values taken from the event (ids, string ids turned into ints by TriggerUserData, types).
/// Unused slots stay 0, so the key built at registration matches the one built at dispatch when
/// both fill the same slots in the same order. Default is the key returned on failure.
/// </summary>
public struct TriggerEventKey : IEquatable<TriggerEventKey>
{
    public CustomFunctionType Type;
    public int Value1;
    public int Value2;
    public int Value3;

    public TriggerEventKey(CustomFunctionType type, int value1 = 0, int value2 = 0, int value3 = 0)
    {
        Type = type;
        Value1 = value1;
        Value2 = value2;
        Value3 = value3;
    }

    public static TriggerEventKey Default => default;

    public bool Equals(TriggerEventKey other)
    {
        return Type == other.Type && Value1 == other.Value1 && Value2 == other.Value2 && Value3 == other.Value3;
    }

    public override bool Equals(object obj)
    {
        return obj is TriggerEventKey other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine((int)Type, Value1, Value2, Value3);
    }

    public static bool operator ==(TriggerEventKey a, TriggerEventKey b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(TriggerEventKey a, TriggerEventKey b)
    {
        return !a.Equals(b);
    }

    public override string ToString()
    {
        return $"[{Type}][{Value1}][{Value2}][{Value3}]";
    }

    /// <summary>
    /// Reads the object Export writes; a missing field stays 0.
    /// </summary>
    public static TriggerEventKey Convert(IJsonWrapper input)
    {
        var key = new TriggerEventKey();
        if (input.TryGetData(nameof(Type), out var data))
            key.Type = (CustomFunctionType)data.GetInt();
        if (input.TryGetData(nameof(Value1), out data))
            key.Value1 = data.GetInt();
        if (input.TryGetData(nameof(Value2), out data))
            key.Value2 = data.GetInt();
        if (input.TryGetData(nameof(Value3), out data))
            key.Value3 = data.GetInt();
        return key;
    }

    public static void Export(TriggerEventKey value, JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        writer.WritePropertyName(nameof(Type));
        writer.Write((int)value.Type);
        writer.WritePropertyName(nameof(Value1));
        writer.Write(value.Value1);
        writer.WritePropertyName(nameof(Value2));
        writer.Write(value.Value2);
        writer.WritePropertyName(nameof(Value3));
        writer.Write(value.Value3);
        writer.WriteObjectEnd();
    }
}
