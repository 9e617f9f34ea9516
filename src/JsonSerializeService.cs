/*
 * Implements ISerializeService by handing objects and JSON text to LitJson's JsonMapper.
 */
using LitJson;

public class JsonSerializeService : ISerializeService
{
    public string Serialize(object obj)
    {
        return JsonMapper.ToJson(obj);
    }

    public T Deserialize<T>(string json)
    {
        return JsonMapper.ToObject<T>(json);
    }
}
