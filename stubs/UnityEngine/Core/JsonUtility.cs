// Stand-in for the Unity engine: JsonUtility. Writes and reads the fields Unity serializes (public or
// [SerializeField], not [NonSerialized], of serializable types) as JSON: enums as numbers, null strings as "",
// null arrays/lists as [], null [Serializable] objects as objects of defaults, engine objects as
// {"instanceID":n}. Reading leaves fields absent from the JSON untouched.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            // Both Unity and this stub return an empty string for null. Unity then throws
            // ArgumentException for engine objects other than MonoBehaviour and ScriptableObject,
            // but this stub has no such check.
            if (obj == null) return "";
            var t = obj.GetType();
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t.IsArray) return "{}";
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, SkipValidation = true }))
                WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        private static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            if (obj is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
            if (obj != null && depth < 10)
                foreach (var f in Cloner.SerializedFields(obj.GetType()))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
                }
            w.WriteEndObject();
        }
        private static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject(); w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0); w.WriteEndObject(); return;
            }
            if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
            if (t == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
            if (t.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
            if (t == typeof(float)) { float f = (float)v; if (float.IsNaN(f) || float.IsInfinity(f)) w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture), true); else w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture)); return; }
            if (t == typeof(double)) { w.WriteRawValue(((double)v).ToString("R", CultureInfo.InvariantCulture), true); return; }
            if (t == typeof(char)) { w.WriteNumberValue((char)v); return; }
            if (t.IsPrimitive) { w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            if (t == typeof(decimal)) { w.WriteNumberValue((decimal)v); return; }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v is IList l) foreach (var e in l) WriteValue(w, e, et, depth + 1);
                w.WriteEndArray();
                return;
            }
            if (v == null && !t.IsValueType) { v = TryCreate(t); }
            WriteObject(w, v, depth);
        }
        private static object TryCreate(Type t)
        {
            try
            {
                var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
            }
            catch { return null; }
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (type.IsAbstract || typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object obj = type.IsValueType ? Activator.CreateInstance(type) : TryCreate(type);
            Read(json, ref obj);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            // Unity throws ArgumentException when the target is an engine object other than a
            // MonoBehaviour or ScriptableObject. This stub skips that check and overwrites such
            // objects like any other.
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (objectToOverwrite.GetType().IsValueType) throw new ArgumentException("objectToOverwrite must not be a value type");
            Read(json, ref objectToOverwrite);
        }
        private static void Read(string json, ref object obj)
        {
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                obj = ReadInto(doc.RootElement, obj, 0);
            }
        }
        private static object ReadInto(JsonElement e, object obj, int depth)
        {
            if (e.ValueKind != JsonValueKind.Object || obj == null || depth > 10) return obj;
            foreach (var f in Cloner.SerializedFields(obj.GetType()))
            {
                if (!e.TryGetProperty(f.Name, out var p))
                {
                    bool found = false;
                    foreach (Serialization.FormerlySerializedAsAttribute a in f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false))
                        if (e.TryGetProperty(a.oldName, out p)) { found = true; break; }
                    if (!found) continue;
                }
                try { f.SetValue(obj, ReadValue(p, f.FieldType, f.GetValue(obj), depth + 1)); }
                catch (Exception ex) when (ex is InvalidOperationException || ex is FormatException || ex is OverflowException) { }
            }
            if (obj is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
            return obj;
        }
        private static object ReadValue(JsonElement e, Type t, object current, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t)) return current;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? "" : e.GetRawText();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
            if (t.IsEnum)
            {
                if (e.ValueKind == JsonValueKind.String) return Enum.Parse(t, e.GetString(), true);
                return Enum.ToObject(t, e.GetInt64());
            }
            if (t == typeof(char)) return e.ValueKind == JsonValueKind.String ? (e.GetString() is string s && s.Length > 0 ? s[0] : '\0') : (char)e.GetInt32();
            if (t.IsPrimitive || t == typeof(decimal))
            {
                if (e.ValueKind == JsonValueKind.String) return Convert.ChangeType(double.Parse(e.GetString(), CultureInfo.InvariantCulture), t, CultureInfo.InvariantCulture);
                if (t == typeof(float)) return (float)e.GetDouble();
                if (t == typeof(double)) return e.GetDouble();
                if (t == typeof(decimal)) return e.GetDecimal();
                if (t == typeof(long)) return e.GetInt64();
                if (t == typeof(ulong)) return e.GetUInt64();
                if (t == typeof(uint)) return e.GetUInt32();
                return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
            }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                if (e.ValueKind == JsonValueKind.Array) foreach (var x in e.EnumerateArray()) items.Add(ReadValue(x, et, et.IsValueType ? Activator.CreateInstance(et) : (typeof(Object).IsAssignableFrom(et) || et == typeof(string) ? null : TryCreate(et)), depth + 1));
                if (t.IsArray) { var a = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                var l = (IList)Activator.CreateInstance(t); foreach (var x in items) l.Add(x); return l;
            }
            if (e.ValueKind != JsonValueKind.Object) return current;
            object target = current ?? (t.IsValueType ? Activator.CreateInstance(t) : TryCreate(t));
            return ReadInto(e, target, depth);
        }
    }
}
