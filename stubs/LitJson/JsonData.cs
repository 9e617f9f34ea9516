// Stand-in for the changed LitJson library the game uses: one parsed JSON node (object, array,
// string, number, boolean). JSON null is held as a null reference, as in LitJson. Object keys keep
// the order they were read in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;

namespace LitJson
{
    public class JsonData : IJsonWrapper
    {
        JsonType type;
        string stringValue;
        long longValue;
        double doubleValue;
        bool boolValue;
        List<JsonData> list;
        Dictionary<string, JsonData> map;
        List<string> keys;

        internal static JsonData NewObject()
        {
            return new JsonData { type = JsonType.Object, map = new Dictionary<string, JsonData>(), keys = new List<string>() };
        }

        internal static JsonData NewArray()
        {
            return new JsonData { type = JsonType.Array, list = new List<JsonData>() };
        }

        /// <summary>Wraps a plain value; JsonData passes through, null stays null.</summary>
        internal static JsonData From(object value)
        {
            switch (value)
            {
                case null: return null;
                case JsonData d: return d;
                case string s: return new JsonData { type = JsonType.String, stringValue = s };
                case bool b: return new JsonData { type = JsonType.Boolean, boolValue = b };
                case double d: return new JsonData { type = JsonType.Double, doubleValue = d };
                case float f: return new JsonData { type = JsonType.Double, doubleValue = f };
                case decimal m: return new JsonData { type = JsonType.Double, doubleValue = (double)m };
                case int i: return new JsonData { type = JsonType.Int, longValue = i };
                case ulong u: return new JsonData { type = JsonType.Long, longValue = unchecked((long)u) };
                case long l:
                    return new JsonData { type = l >= int.MinValue && l <= int.MaxValue ? JsonType.Int : JsonType.Long, longValue = l };
                case IConvertible c when value.GetType().IsPrimitive:
                    return From(c.ToInt64(CultureInfo.InvariantCulture));
                default:
                    throw new JsonException("Can't wrap a value of type " + value.GetType() + " as a JSON node");
            }
        }

        internal void AddMember(string key, JsonData value)
        {
            if (!map.ContainsKey(key))
            {
                keys.Add(key);
            }
            map[key] = value;
        }

        internal void AddElement(JsonData value)
        {
            list.Add(value);
        }

        internal IList<string> Keys => keys;
        internal IDictionary<string, JsonData> Members => map;
        internal IList<JsonData> Elements => list;

        public int Count => type == JsonType.Array ? list.Count : type == JsonType.Object ? keys.Count : 0;

        public JsonData this[int index]
        {
            get
            {
                if (type == JsonType.Array) return list[index];
                if (type == JsonType.Object) return map[keys[index]];
                throw new InvalidOperationException("Instance of JsonData is not a list or a dictionary");
            }
        }

        #region IJsonWrapper
        public bool IsArray => type == JsonType.Array;
        public bool IsBoolean => type == JsonType.Boolean;
        public bool IsDouble => type == JsonType.Double;
        public bool IsInt => type == JsonType.Int;
        public bool IsLong => type == JsonType.Long;
        public bool IsObject => type == JsonType.Object;
        public bool IsString => type == JsonType.String;

        public JsonType GetJsonType() => type;

        /// <summary>
        /// This stub also converts Int and Long (non-zero gives true) and parses a String node,
        /// unlike LitJson, whose GetBoolean throws InvalidOperationException for any node that is
        /// not a boolean.
        /// </summary>
        public bool GetBoolean()
        {
            switch (type)
            {
                case JsonType.Boolean: return boolValue;
                case JsonType.Int:
                case JsonType.Long: return longValue != 0;
                case JsonType.String: return bool.Parse(stringValue);
            }
            throw new InvalidOperationException("JsonData instance doesn't hold a boolean");
        }

        /// <summary>
        /// This stub also reads Int and Long nodes and parses a String node with the invariant
        /// culture, unlike LitJson, whose GetDouble throws InvalidOperationException for any node
        /// that is not a double.
        /// </summary>
        public double GetDouble()
        {
            switch (type)
            {
                case JsonType.Double: return doubleValue;
                case JsonType.Int:
                case JsonType.Long: return longValue;
                case JsonType.String: return double.Parse(stringValue, CultureInfo.InvariantCulture);
            }
            throw new InvalidOperationException("JsonData instance doesn't hold a double");
        }

        public float GetFloat() => (float)GetDouble();

        /// <summary>
        /// Int, Long, Double, Boolean and String nodes all convert here, and a Long is cut to 32
        /// bits without a check; LitJson's GetInt throws InvalidOperationException unless the node
        /// is an int.
        /// </summary>
        public int GetInt()
        {
            switch (type)
            {
                case JsonType.Int:
                case JsonType.Long: return unchecked((int)longValue);
                case JsonType.Double: return (int)doubleValue;
                case JsonType.Boolean: return boolValue ? 1 : 0;
                case JsonType.String: return int.Parse(stringValue, CultureInfo.InvariantCulture);
            }
            throw new InvalidOperationException("JsonData instance doesn't hold an int");
        }

        /// <summary>
        /// Int, Double and String nodes convert here too, unlike LitJson, whose GetLong throws
        /// InvalidOperationException unless the node is a long.
        /// </summary>
        public long GetLong()
        {
            switch (type)
            {
                case JsonType.Int:
                case JsonType.Long: return longValue;
                case JsonType.Double: return (long)doubleValue;
                case JsonType.String: return long.Parse(stringValue, CultureInfo.InvariantCulture);
            }
            throw new InvalidOperationException("JsonData instance doesn't hold a long");
        }

        /// <summary>
        /// Numbers and booleans are turned into text through ToString here, unlike LitJson, whose
        /// GetString throws InvalidOperationException unless the node is a string.
        /// </summary>
        public string GetString()
        {
            switch (type)
            {
                case JsonType.String: return stringValue;
                case JsonType.Int:
                case JsonType.Long:
                case JsonType.Double:
                case JsonType.Boolean: return ToString();
            }
            throw new InvalidOperationException("JsonData instance doesn't hold a string");
        }

        /// <summary>A member written as JSON null (an unset map or list of the saved object) reads as
        /// absent, so the game's readers keep their own defaults for it.</summary>
        public bool TryGetData(string key, out IJsonWrapper data)
        {
            if (type == JsonType.Object && map.TryGetValue(key, out JsonData value) && value != null)
            {
                data = value;
                return true;
            }
            data = null;
            return false;
        }

        public T ToObject<T>()
        {
            return (T)JsonMapper.ReadNode(typeof(T), this, false);
        }
        #endregion

        /// <summary>
        /// Numbers are formatted with the invariant culture, doubles with "R", booleans as
        /// lowercase "true"/"false", and objects and arrays as their JSON text; LitJson instead
        /// uses the current culture's ToString, gives "True"/"False", and returns the fixed texts
        /// "JsonData array" and "JsonData object".
        /// </summary>
        public override string ToString()
        {
            switch (type)
            {
                case JsonType.String: return stringValue;
                case JsonType.Int: return longValue.ToString(CultureInfo.InvariantCulture);
                case JsonType.Long: return longValue.ToString(CultureInfo.InvariantCulture);
                case JsonType.Double: return doubleValue.ToString("R", CultureInfo.InvariantCulture);
                case JsonType.Boolean: return boolValue ? "true" : "false";
                default: return JsonMapper.ToJson(this);
            }
        }

        #region collection views
        List<JsonData> EnsureList()
        {
            if (type != JsonType.Array)
                throw new InvalidOperationException("Instance of JsonData is not a list");
            return list;
        }

        Dictionary<string, JsonData> EnsureMap()
        {
            if (type != JsonType.Object)
                throw new InvalidOperationException("Instance of JsonData is not a dictionary");
            return map;
        }

        public bool IsFixedSize => false;
        public bool IsReadOnly => false;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;

        void ICollection.CopyTo(Array array, int index)
        {
            if (type == JsonType.Array)
            {
                ((ICollection)list).CopyTo(array, index);
                return;
            }
            foreach (string key in EnsureMapKeys())
            {
                array.SetValue(new DictionaryEntry(key, map[key]), index++);
            }
        }

        List<string> EnsureMapKeys()
        {
            EnsureMap();
            return keys;
        }

        public void Clear()
        {
            if (type == JsonType.Array) list.Clear();
            else if (type == JsonType.Object) { map.Clear(); keys.Clear(); }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            if (type == JsonType.Object)
            {
                return ((IDictionary)this).GetEnumerator();
            }
            return EnsureList().GetEnumerator();
        }

        object IList.this[int index]
        {
            get => this[index];
            set
            {
                if (type == JsonType.Array) list[index] = From(value);
                else map[EnsureMapKeys()[index]] = From(value);
            }
        }

        int IList.Add(object value)
        {
            EnsureList().Add(From(value));
            return list.Count - 1;
        }

        bool IList.Contains(object value) => EnsureList().Contains(value as JsonData);
        int IList.IndexOf(object value) => EnsureList().IndexOf(value as JsonData);
        void IList.Insert(int index, object value) => EnsureList().Insert(index, From(value));
        void IList.Remove(object value) => EnsureList().Remove(value as JsonData);

        void IList.RemoveAt(int index)
        {
            if (type == JsonType.Object) ((IOrderedDictionary)this).RemoveAt(index);
            else EnsureList().RemoveAt(index);
        }

        object IDictionary.this[object key]
        {
            get
            {
                if (key is string s && EnsureMap().TryGetValue(s, out JsonData value))
                    return value;
                return null;
            }
            set => AddMemberChecked(key, value);
        }

        void AddMemberChecked(object key, object value)
        {
            EnsureMap();
            if (!(key is string s))
                throw new ArgumentException("The key has to be a string");
            AddMember(s, From(value));
        }

        ICollection IDictionary.Keys => EnsureMapKeys().ToArray();

        ICollection IDictionary.Values
        {
            get
            {
                var values = new List<JsonData>();
                foreach (string key in EnsureMapKeys()) values.Add(map[key]);
                return values;
            }
        }

        void IDictionary.Add(object key, object value)
        {
            if (key is string s && EnsureMap().ContainsKey(s))
                throw new ArgumentException("An item with the same key has already been added: " + s);
            AddMemberChecked(key, value);
        }

        bool IDictionary.Contains(object key) => key is string s && EnsureMap().ContainsKey(s);

        void IDictionary.Remove(object key)
        {
            if (key is string s && EnsureMap().Remove(s))
                keys.Remove(s);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator() => new Enumerator(this);
        IDictionaryEnumerator IOrderedDictionary.GetEnumerator() => new Enumerator(this);

        void IOrderedDictionary.Insert(int index, object key, object value)
        {
            if (!(key is string s))
                throw new ArgumentException("The key has to be a string");
            if (EnsureMap().ContainsKey(s))
                keys.Remove(s);
            keys.Insert(index, s);
            map[s] = From(value);
        }

        void IOrderedDictionary.RemoveAt(int index)
        {
            string key = EnsureMapKeys()[index];
            keys.RemoveAt(index);
            map.Remove(key);
        }

        object IOrderedDictionary.this[int index]
        {
            get => map[EnsureMapKeys()[index]];
            set => map[EnsureMapKeys()[index]] = From(value);
        }

        /// <summary>Walks an object's members in order; the game also walks an array's elements this way
        /// (foreach over an IJsonWrapper), each element then standing as Current and Value.</summary>
        sealed class Enumerator : IDictionaryEnumerator
        {
            readonly JsonData owner;
            readonly string[] keys;
            int position = -1;

            public Enumerator(JsonData owner)
            {
                this.owner = owner;
                if (owner.type != JsonType.Array)
                    keys = owner.EnsureMapKeys().ToArray();
            }

            public DictionaryEntry Entry => keys == null ? new DictionaryEntry(position, owner.list[position]) : new DictionaryEntry(keys[position], owner.map[keys[position]]);
            public object Key => keys == null ? position : keys[position];
            public object Value => keys == null ? owner.list[position] : owner.map[keys[position]];
            public object Current => keys == null ? owner.list[position] : Entry;
            public bool MoveNext() => ++position < (keys == null ? owner.list.Count : keys.Length);
            public void Reset() => position = -1;
        }
        #endregion
    }
}
