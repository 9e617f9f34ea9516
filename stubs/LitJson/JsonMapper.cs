// Stand-in for the changed LitJson library the game uses: maps objects to JSON and back.
// Registered converters (RegisterObjectConvert) read their exact type from a parsed node,
// registered exporters (RegisterExporter / RegisterStreamExporter) write their exact type, and
// everything else goes field by field (public fields and public properties, less those marked
// [NonSerializedProperty]; a [NonSerialized] field is not written, but read when the data holds it). Reading JSON text is handed on to the LitJson
// package's reader. Files are written and read through the handler that the game registers with
// RegisterFileHandler (its own FileUtil, which owns the encrypted format); without one, plain
// files are still read and written, and an encrypted one is refused.
extern alias LitJsonPackage;

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using PackageReader = LitJsonPackage::LitJson.JsonReader;
using PackageToken = LitJsonPackage::LitJson.JsonToken;

namespace LitJson
{
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);
    public delegate void StreamExporterFunc<T>(T obj, JsonStreamWriter writer);

    public static class JsonMapper
    {
        const int MaxDepth = 100;

        static readonly ConcurrentDictionary<Type, Func<IJsonWrapper, object>> converters = new ConcurrentDictionary<Type, Func<IJsonWrapper, object>>();
        static readonly ConcurrentDictionary<Type, Action<object, JsonStreamWriter>> streamExporters = new ConcurrentDictionary<Type, Action<object, JsonStreamWriter>>();
        static readonly ConcurrentDictionary<Type, Action<object, JsonWriter>> exporters = new ConcurrentDictionary<Type, Action<object, JsonWriter>>();
        static readonly ConcurrentDictionary<Type, Action<object>> validators = new ConcurrentDictionary<Type, Action<object>>();

        static Func<string, bool, string, string> fileReader;
        static Action<string, string, bool, string> fileWriter;

        #region registration
        public static void RegisterObjectConvert<T>(Func<IJsonWrapper, T> convert)
        {
            converters[typeof(T)] = input => convert(input);
        }

        public static void RegisterStreamExporter<T>(StreamExporterFunc<T> exporter)
        {
            streamExporters[typeof(T)] = (obj, writer) => exporter((T)obj, writer);
        }

        public static void RegisterExporter<T>(ExporterFunc<T> exporter)
        {
            exporters[typeof(T)] = (obj, writer) => exporter((T)obj, writer);
        }

        /// <summary>Runs after an object of type T has been read field by field.</summary>
        public static void RegisterValidateFunc<T>(Action<T> validate)
        {
            validators[typeof(T)] = obj => validate((T)obj);
        }

        /// <summary>
        /// The file reader (path, decrypt, password) and writer (path, text, encrypt, password)
        /// used by ToObject(path, decrypt) and ToJson(path, ...).
        /// </summary>
        public static void RegisterFileHandler(Func<string, bool, string, string> reader, Action<string, string, bool, string> writer)
        {
            fileReader = reader;
            fileWriter = writer;
        }
        #endregion

        #region writing
        public static string ToJson(object obj)
        {
            var writer = new JsonStreamWriter();
            WriteValue(obj, writer, 0);
            return writer.ToString();
        }

        /// <summary>Writes obj as JSON to the file at path; encrypt with the given password (or
        /// the default key when null), prettyPrint for indented text.</summary>
        public static void ToJson(string path, object obj, bool encrypt = false, bool prettyPrint = false, string password = null)
        {
            var writer = new JsonStreamWriter { PrettyPrint = prettyPrint };
            WriteValue(obj, writer, 0);
            string text = writer.ToString();
            if (fileWriter != null)
            {
                fileWriter(path, text, encrypt, password);
                return;
            }
            if (encrypt)
                throw new InvalidOperationException("JsonMapper: no file handler registered for encrypted files (" + path + ")");
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllText(path, text);
        }

        /// <summary>Writes obj into a writer that an exporter is filling.</summary>
        public static void WriteObject(object obj, JsonStreamWriter writer)
        {
            WriteValue(obj, writer, 0);
        }

        static void WriteValue(object obj, JsonWriter writer, int depth)
        {
            if (depth > MaxDepth)
                throw new JsonException("Max allowed object depth reached while trying to export from type " + obj.GetType());

            switch (obj)
            {
                case null: writer.Write(null); return;
                case JsonData node: WriteNode(node, writer, depth); return;
                case string s: writer.Write(s); return;
                case bool b: writer.Write(b); return;
                case int i: writer.Write(i); return;
                case long l: writer.Write(l); return;
                case ulong u: writer.Write(u); return;
                case float f: writer.Write(f); return;
                case double d: writer.Write(d); return;
                case decimal m: writer.Write(m); return;
                case uint ui: writer.Write((ulong)ui); return;
                case short sh: writer.Write(sh); return;
                case ushort us: writer.Write(us); return;
                case byte by: writer.Write(by); return;
                case sbyte sb: writer.Write(sb); return;
                case char c: writer.Write(c.ToString()); return;
                // A DateTime is written in the round-trip "o" format here, while LitJson's
                // built-in exporter writes it with Convert.ToString and the invariant
                // DateTimeFormatInfo.
                case DateTime dt: writer.Write(dt.ToString("o", CultureInfo.InvariantCulture)); return;
            }

            Type type = obj.GetType();
            if (type.IsEnum)
            {
                Type underlying = Enum.GetUnderlyingType(type);
                if (underlying == typeof(ulong))
                    writer.Write(Convert.ToUInt64(obj, CultureInfo.InvariantCulture));
                else if (underlying == typeof(long) || underlying == typeof(uint))
                    writer.Write(Convert.ToInt64(obj, CultureInfo.InvariantCulture));
                else
                    writer.Write(Convert.ToInt32(obj, CultureInfo.InvariantCulture));
                return;
            }

            if (writer is JsonStreamWriter streamWriter && streamExporters.TryGetValue(type, out var streamExporter))
            {
                streamExporter(obj, streamWriter);
                return;
            }
            if (exporters.TryGetValue(type, out var exporter))
            {
                exporter(obj, writer);
                return;
            }

            if (obj is IDictionary dictionary)
            {
                writer.WriteObjectStart();
                foreach (DictionaryEntry entry in dictionary)
                {
                    writer.WritePropertyName(KeyToString(entry.Key));
                    WriteValue(entry.Value, writer, depth + 1);
                }
                writer.WriteObjectEnd();
                return;
            }

            // Any other IEnumerable, such as a HashSet, is written as a JSON array here; LitJson
            // writes only arrays and IList values this way and maps other types through their
            // members.
            if (obj is IEnumerable sequence)
            {
                writer.WriteArrayStart();
                foreach (object element in sequence)
                    WriteValue(element, writer, depth + 1);
                writer.WriteArrayEnd();
                return;
            }

            writer.WriteObjectStart();
            foreach (MemberAccess member in GetMembers(type).Written)
            {
                writer.WritePropertyName(member.Name);
                WriteValue(member.Get(obj), writer, depth + 1);
            }
            writer.WriteObjectEnd();
        }

        static void WriteNode(JsonData node, JsonWriter writer, int depth)
        {
            if (node == null)
            {
                writer.Write(null);
                return;
            }
            switch (node.GetJsonType())
            {
                case JsonType.Object:
                    writer.WriteObjectStart();
                    foreach (string key in node.Keys)
                    {
                        writer.WritePropertyName(key);
                        WriteNode(node.Members[key], writer, depth + 1);
                    }
                    writer.WriteObjectEnd();
                    break;
                case JsonType.Array:
                    writer.WriteArrayStart();
                    foreach (JsonData element in node.Elements)
                        WriteNode(element, writer, depth + 1);
                    writer.WriteArrayEnd();
                    break;
                case JsonType.String: writer.Write(node.GetString()); break;
                case JsonType.Int: writer.Write(node.GetInt()); break;
                case JsonType.Long: writer.Write(node.GetLong()); break;
                case JsonType.Double: writer.Write(node.GetDouble()); break;
                case JsonType.Boolean: writer.Write(node.GetBoolean()); break;
            }
        }

        static string KeyToString(object key)
        {
            return key as string ?? Convert.ToString(key, CultureInfo.InvariantCulture);
        }
        #endregion

        #region reading
        public static T ToObject<T>(string json)
        {
            if (json == null)
                throw new ArgumentNullException(nameof(json));
            JsonData node = Parse(json, out bool empty);
            if (empty)
                return default(T);
            return (T)ReadNode(typeof(T), node, true);
        }

        /// <summary>Reads the file at path (decrypting it when asked) and maps it onto T; a missing
        /// file gives default(T).</summary>
        public static T ToObject<T>(string path, bool decrypt)
        {
            string text;
            if (fileReader != null)
            {
                text = fileReader(path, decrypt, null);
            }
            else if (decrypt)
            {
                throw new InvalidOperationException("JsonMapper: no file handler registered for encrypted files (" + path + ")");
            }
            else
            {
                text = File.Exists(path) ? File.ReadAllText(path) : null;
            }
            if (text == null)
                return default(T);
            return ToObject<T>(text);
        }

        static JsonData Parse(string json, out bool empty)
        {
            if (json.Length > 0 && json[0] == '\uFEFF')
                json = json.Substring(1);
            try
            {
                var reader = new PackageReader(json);
                if (!reader.Read())
                {
                    empty = true;
                    return null;
                }
                empty = false;
                return ParseValue(reader);
            }
            catch (JsonException)
            {
                throw;
            }
            catch (Exception ex) when (ex.GetType().FullName == "LitJson.JsonException")
            {
                throw new JsonException(ex.Message, ex);
            }
        }

        static JsonData ParseValue(PackageReader reader)
        {
            switch (reader.Token)
            {
                case PackageToken.ObjectStart:
                {
                    JsonData node = JsonData.NewObject();
                    while (reader.Read() && reader.Token != PackageToken.ObjectEnd)
                    {
                        string key = (string)reader.Value;
                        reader.Read();
                        node.AddMember(key, ParseValue(reader));
                    }
                    return node;
                }
                case PackageToken.ArrayStart:
                {
                    JsonData node = JsonData.NewArray();
                    while (reader.Read() && reader.Token != PackageToken.ArrayEnd)
                        node.AddElement(ParseValue(reader));
                    return node;
                }
                case PackageToken.Null:
                    return null;
                case PackageToken.Int:
                case PackageToken.Long:
                case PackageToken.Double:
                case PackageToken.String:
                case PackageToken.Boolean:
                    return JsonData.From(reader.Value);
            }
            throw new JsonException("Unexpected token " + reader.Token + " in JSON input");
        }

        /// <summary>Maps a parsed node onto type; the converter registered for type itself is used
        /// only when useConverter is set (members always use theirs).</summary>
        internal static object ReadNode(Type type, JsonData node, bool useConverter)
        {
            Type nullableOf = Nullable.GetUnderlyingType(type);
            // JSON null read into a non-nullable value type gives that type's default instance
            // here, unlike LitJson, which throws a JsonException saying null can't be assigned to
            // that type.
            if (node == null)
            {
                if (!type.IsValueType || nullableOf != null)
                    return null;
                return Activator.CreateInstance(type);
            }
            if (nullableOf != null)
                type = nullableOf;

            if (useConverter && converters.TryGetValue(type, out var convert))
                return convert(node);

            if (type == typeof(JsonData) || type == typeof(IJsonWrapper))
                return node;
            if (type == typeof(object))
                return node.IsObject || node.IsArray ? node : PlainValue(node);

            if (!node.IsObject && !node.IsArray)
                return ReadPrimitive(type, node);

            if (node.IsArray)
                return ReadArray(type, node);

            if (typeof(IDictionary).IsAssignableFrom(type))
                return ReadDictionary(type, node);

            if (type.IsAbstract || type.IsInterface)
                throw new JsonException("Can't create an instance of " + type + " from a JSON object (no converter registered)");

            object instance = CreateInstance(type);
            TypeMembers members = GetMembers(type);
            foreach (string key in node.Keys)
            {
                if (members.Read.TryGetValue(key, out MemberAccess member))
                    member.Set(instance, ReadNode(member.Type, node.Members[key], true));
            }
            if (validators.TryGetValue(type, out var validate))
                validate(instance);
            return instance;
        }

        static object PlainValue(JsonData node)
        {
            switch (node.GetJsonType())
            {
                case JsonType.String: return node.GetString();
                case JsonType.Int: return node.GetInt();
                case JsonType.Long: return node.GetLong();
                case JsonType.Double: return node.GetDouble();
                case JsonType.Boolean: return node.GetBoolean();
            }
            return node;
        }

        static object ReadPrimitive(Type type, JsonData node)
        {
            try
            {
                if (type == typeof(string))
                    return node.GetString();
                if (type.IsEnum)
                {
                    if (node.IsString)
                        return Enum.Parse(type, node.GetString());
                    return Enum.ToObject(type, node.GetLong());
                }
                if (type == typeof(bool))
                    return node.GetBoolean();
                if (type == typeof(char))
                {
                    string s = node.GetString();
                    return s.Length > 0 ? s[0] : '\0';
                }
                if (type == typeof(DateTime))
                    return DateTime.Parse(node.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                if (type == typeof(float))
                    return node.GetFloat();
                if (type == typeof(double))
                    return node.GetDouble();
                if (type == typeof(decimal))
                    return node.IsDouble ? (decimal)node.GetDouble() : node.IsString ? decimal.Parse(node.GetString(), CultureInfo.InvariantCulture) : node.GetLong();
                if (type == typeof(ulong))
                    return node.IsString ? ulong.Parse(node.GetString(), CultureInfo.InvariantCulture) : node.IsDouble ? (ulong)node.GetDouble() : unchecked((ulong)node.GetLong());
                if (type.IsPrimitive)
                {
                    object raw = node.IsDouble ? node.GetDouble() : node.IsString ? (object)node.GetString() : node.GetLong();
                    return Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex) when (!(ex is JsonException))
            {
                throw new JsonException("Can't assign value '" + node + "' (type " + node.GetJsonType() + ") to type " + type, ex);
            }
            throw new JsonException("Can't assign value '" + node + "' (type " + node.GetJsonType() + ") to type " + type);
        }

        static object ReadArray(Type type, JsonData node)
        {
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                Array array = Array.CreateInstance(elementType, node.Count);
                for (int i = 0; i < node.Count; i++)
                    array.SetValue(ReadNode(elementType, node.Elements[i], true), i);
                return array;
            }

            if (type.IsInterface && type.IsGenericType)
            {
                // IList<T>, ICollection<T>, IEnumerable<T>, IReadOnlyList<T>: a List<T> serves.
                type = typeof(List<>).MakeGenericType(type.GetGenericArguments()[0]);
            }

            if (typeof(IList).IsAssignableFrom(type))
            {
                Type elementType = ElementType(type) ?? typeof(object);
                var list = (IList)CreateInstance(type);
                foreach (JsonData element in node.Elements)
                    list.Add(ReadNode(elementType, element, true));
                return list;
            }

            Type collectionElement = ElementType(type);
            MethodInfo add = collectionElement == null ? null : type.GetMethod("Add", new[] { collectionElement });
            if (add == null)
                add = collectionElement == null ? null : type.GetMethod("Enqueue", new[] { collectionElement }) ?? type.GetMethod("Push", new[] { collectionElement });
            if (add != null)
            {
                object collection = CreateInstance(type);
                var args = new object[1];
                foreach (JsonData element in node.Elements)
                {
                    args[0] = ReadNode(collectionElement, element, true);
                    add.Invoke(collection, args);
                }
                return collection;
            }
            throw new JsonException("Type " + type + " can't act as an array");
        }

        static object ReadDictionary(Type type, JsonData node)
        {
            Type keyType = typeof(string);
            Type valueType = typeof(object);
            foreach (Type iface in type.GetInterfaces())
            {
                if (iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                {
                    Type[] args = iface.GetGenericArguments();
                    keyType = args[0];
                    valueType = args[1];
                    break;
                }
            }
            var dictionary = (IDictionary)CreateInstance(type);
            foreach (string key in node.Keys)
                dictionary[ReadKey(keyType, key)] = ReadNode(valueType, node.Members[key], true);
            return dictionary;
        }

        static object ReadKey(Type keyType, string key)
        {
            if (keyType == typeof(string) || keyType == typeof(object))
                return key;
            if (keyType.IsEnum)
                return Enum.Parse(keyType, key);
            try
            {
                return Convert.ChangeType(key, keyType, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                throw new JsonException("Can't use '" + key + "' as a key of type " + keyType, ex);
            }
        }

        static Type ElementType(Type type)
        {
            foreach (Type iface in type.GetInterfaces())
            {
                if (iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(ICollection<>))
                    return iface.GetGenericArguments()[0];
            }
            foreach (Type iface in type.GetInterfaces())
            {
                if (iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    return iface.GetGenericArguments()[0];
            }
            return null;
        }

        /// <summary>
        /// LitJson creates instances with Activator.CreateInstance and needs a public parameterless
        /// constructor; this stub also uses a non-public one and, when there is none, an
        /// uninitialized object on which no constructor or field initializer has run.
        /// </summary>
        static object CreateInstance(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }
        #endregion

        #region type members
        sealed class MemberAccess
        {
            public string Name;
            public Type Type;
            public Func<object, object> Get;
            public Action<object, object> Set;
        }

        sealed class TypeMembers
        {
            public readonly List<MemberAccess> Written = new List<MemberAccess>();
            public readonly Dictionary<string, MemberAccess> Read = new Dictionary<string, MemberAccess>();
        }

        static readonly ConcurrentDictionary<Type, TypeMembers> memberCache = new ConcurrentDictionary<Type, TypeMembers>();

        static TypeMembers GetMembers(Type type)
        {
            return memberCache.GetOrAdd(type, BuildMembers);
        }

        static TypeMembers BuildMembers(Type type)
        {
            var result = new TypeMembers();
            var written = new HashSet<string>();

            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.GetIndexParameters().Length > 0 || property.IsDefined(typeof(NonSerializedPropertyAttribute), true))
                    continue;
                PropertyInfo p = property;
                var access = new MemberAccess { Name = p.Name, Type = p.PropertyType };
                if (p.GetGetMethod() != null && written.Add(p.Name))
                {
                    access.Get = p.GetValue;
                    result.Written.Add(access);
                }
                if (p.GetSetMethod(true) != null && !result.Read.ContainsKey(p.Name))
                {
                    access.Set = p.SetValue;
                    result.Read[p.Name] = access;
                }
            }

            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (field.IsDefined(typeof(NonSerializedPropertyAttribute), true))
                    continue;
                FieldInfo f = field;
                var access = new MemberAccess { Name = f.Name, Type = f.FieldType, Get = f.GetValue, Set = f.SetValue };
                if (!field.IsDefined(typeof(NonSerializedAttribute), false) && written.Add(f.Name))
                    result.Written.Add(access);
                if (!result.Read.ContainsKey(f.Name))
                    result.Read[f.Name] = access;
            }
            return result;
        }
        #endregion
    }
}
