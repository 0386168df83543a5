// Stand-in for the Unity engine (renders nothing): JsonUtility, which reads and writes the public
// and [SerializeField] fields of an object, as Unity's serializer sees them. Written from the
// project's callers.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// ToJson recurses through WriteObject and WriteValue over the fields World.SerializedFields
    /// lists, writing a null field as an empty string, array or object; FromJson fills a fresh
    /// instance through ReadFields and ReadValue and turns parse and type errors into
    /// ArgumentException.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
                WriteObject(w, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        // Malformed text, or text that is not an object, throws ArgumentException, as in Unity.
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // No type check comes first, so a type derived from UnityEngine.Object is created too,
            // whereas Unity's FromJson refuses such types, MonoBehaviour for one.
            object target = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
            Overwrite(json, target);
            return target;
        }

        static void Overwrite(string json, object target)
        {
            try
            {
                using var doc = JsonDocument.Parse(json);
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                ReadFields(doc.RootElement, target);
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        static void WriteObject(Utf8JsonWriter w, object obj)
        {
            w.WriteStartObject();
            foreach (var f in World.SerializedFields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type type)
        {
            switch (v)
            {
                case null when type == typeof(string): w.WriteStringValue(""); return;
                case null when typeof(IList).IsAssignableFrom(type): w.WriteStartArray(); w.WriteEndArray(); return;
                case null: w.WriteStartObject(); w.WriteEndObject(); return;
                case Object o: w.WriteStartObject(); w.WriteNumber("instanceID", o.GetInstanceID()); w.WriteEndObject(); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case Enum e: w.WriteNumberValue(Convert.ToInt64(e)); return;
                case float f: w.WriteNumberValue(f); return;
                case double d: w.WriteNumberValue(d); return;
                // A list whose elements are themselves lists or arrays is written as nested JSON
                // arrays here; Unity's serializer does not support such nested containers.
                case IList list:
                    var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    w.WriteStartArray();
                    foreach (var item in list) WriteValue(w, item, element);
                    w.WriteEndArray();
                    return;
            }
            if (type.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
            else WriteObject(w, v);
        }

        static void ReadFields(JsonElement json, object target)
        {
            foreach (var f in World.SerializedFields(target.GetType()))
                if (json.TryGetProperty(f.Name, out var value) && !(value.ValueKind == JsonValueKind.Object && typeof(Object).IsAssignableFrom(f.FieldType)))
                    f.SetValue(target, ReadValue(value, f.FieldType, f.GetValue(target)));
        }

        static object ReadValue(JsonElement json, Type type, object existing)
        {
            if (type == typeof(string)) return json.ValueKind == JsonValueKind.String ? json.GetString() : json.ToString();
            if (type == typeof(bool)) return json.GetBoolean();
            if (type.IsEnum) return Enum.ToObject(type, json.GetInt64());
            if (type == typeof(float)) return json.GetSingle();
            if (type == typeof(double)) return json.GetDouble();
            if (type.IsPrimitive) return Convert.ChangeType(json.GetInt64(), type);
            if (type.IsArray || typeof(IList).IsAssignableFrom(type))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new ArrayList();
                foreach (var item in json.EnumerateArray()) items.Add(ReadValue(item, element, null));
                if (type.IsArray) { var arr = Array.CreateInstance(element, items.Count); items.CopyTo(arr); return arr; }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            object obj = existing ?? (type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true));
            if (json.ValueKind != JsonValueKind.Object) throw new FormatException("expected an object for " + type.Name);
            ReadFields(json, obj);
            return obj;
        }
    }
}
