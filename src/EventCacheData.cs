using LitJson;

/// <summary>
/// Two ints an event function works out once, when its trigger registers (a target time and a
/// compare type, or a day count and a start time), and reads back each time the event is checked.
/// </summary>
public struct EventCacheData
{
    public int Value1;
    public int Value2;

    public EventCacheData(int value1, int value2)
    {
        Value1 = value1;
        Value2 = value2;
    }

    /// <summary>
    /// Reads the object Export writes; a missing field stays 0.
    /// </summary>
    public static EventCacheData Convert(IJsonWrapper input)
    {
        var cache = new EventCacheData();
        if (input.TryGetData(nameof(Value1), out var data))
            cache.Value1 = data.GetInt();
        if (input.TryGetData(nameof(Value2), out data))
            cache.Value2 = data.GetInt();
        return cache;
    }

    public static void Export(EventCacheData value, JsonStreamWriter writer)
    {
        writer.WriteObjectStart();
        writer.WritePropertyName(nameof(Value1));
        writer.Write(value.Value1);
        writer.WritePropertyName(nameof(Value2));
        writer.Write(value.Value2);
        writer.WriteObjectEnd();
    }
}
