// Stand-in for the changed LitJson library the game uses: the read view of one JSON node that the
// game's converters receive. It is a list (array nodes) and an ordered dictionary (object nodes),
// as in LitJson; a missing key read through IDictionary gives null.
using System.Collections;
using System.Collections.Specialized;

namespace LitJson
{
    public interface IJsonWrapper : IList, IOrderedDictionary
    {
        bool IsArray { get; }
        bool IsBoolean { get; }
        bool IsDouble { get; }
        bool IsInt { get; }
        bool IsLong { get; }
        bool IsObject { get; }
        bool IsString { get; }

        JsonType GetJsonType();
        bool GetBoolean();
        double GetDouble();
        float GetFloat();
        int GetInt();
        long GetLong();
        string GetString();

        /// <summary>True when this object node has the key; the value is null for a JSON null.</summary>
        bool TryGetData(string key, out IJsonWrapper data);

        /// <summary>Maps this node onto T field by field. A converter registered for T itself is
        /// not used here (converters call this to read their own type); converters of the members
        /// are.</summary>
        T ToObject<T>();
    }
}
