/// <summary>
/// Turns any object into a string and a string back into a caller-chosen type T.
/// </summary>
public interface ISerializeService
{
    string Serialize(object obj);
    T Deserialize<T>(string json);
}
