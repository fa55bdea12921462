// Stands in for Unity's UnityEngine.JsonUtility and ISerializationCallbackReceiver, with Unity's rules, writing and
// parsing through Newtonsoft.Json: the fields Unity serializes (see SerializationRules), no properties or dictionaries,
// enums as integers, objects only at the top level.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static partial class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        /// <summary>The object's serialized fields as JSON; "" for null and "{}" for a value that is not an object (arrays, primitives).</summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsArray || SerializationRules.IsListType(t) || obj is IEnumerable && !(obj is Object)) return "{}";
            var sw = new StringWriter(CultureInfo.InvariantCulture);
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
            {
                w.FloatFormatHandling = FloatFormatHandling.Symbol;
                WriteObject(w, obj, 0);
            }
            return sw.ToString();
        }

        static void WriteObject(JsonWriter w, object obj, int depth)
        {
            if (obj is ISerializationCallbackReceiver receiver) receiver.OnBeforeSerialize();
            w.WriteStartObject();
            if (obj is Rect r)
            {
                w.WritePropertyName("x"); w.WriteValue(r.x);
                w.WritePropertyName("y"); w.WriteValue(r.y);
                w.WritePropertyName("width"); w.WriteValue(r.width);
                w.WritePropertyName("height"); w.WriteValue(r.height);
            }
            else
            {
                foreach (FieldInfo f in SerializationRules.SerializedFields(obj.GetType()))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
                }
            }
            w.WriteEndObject();
        }

        static void WriteValue(JsonWriter w, object value, Type type, int depth)
        {
            if (type == typeof(string)) { w.WriteValue((string)value ?? ""); return; }
            if (type.IsEnum) { w.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture)); return; }
            if (type == typeof(bool)) { w.WriteValue((bool)value); return; }
            if (type == typeof(char)) { w.WriteValue((int)(char)value); return; }
            if (type == typeof(float)) { w.WriteValue((float)value); return; }
            if (type == typeof(double)) { w.WriteValue((double)value); return; }
            if (type == typeof(ulong)) { w.WriteValue((ulong)value); return; }
            if (type.IsPrimitive) { w.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture)); return; }
            if (typeof(Object).IsAssignableFrom(type))
            {
                w.WriteStartObject();
                w.WritePropertyName("instanceID");
                w.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
                return;
            }
            Type element = SerializationRules.ElementType(type);
            if (element != null)
            {
                w.WriteStartArray();
                if (value != null) foreach (object item in (IEnumerable)value) WriteValue(w, item, element, depth + 1);
                w.WriteEndArray();
                return;
            }
            if (depth > 10) { w.WriteStartObject(); w.WriteEndObject(); return; }
            WriteObject(w, value ?? SerializationRules.CreateInstance(type), depth);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsAbstract || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object obj = SerializationRules.CreateInstance(type);
            return ReadObject(Parse(json), obj);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            ReadObject(Parse(json), objectToOverwrite);
        }

        static JObject Parse(string json)
        {
            JToken token;
            try
            {
                using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
                token = JToken.ReadFrom(reader);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            if (token is JObject o) return o;
            throw new ArgumentException("JSON must represent an object type.");
        }

        static object ReadObject(JObject json, object target)
        {
            if (target is Rect r)
            {
                r.x = ReadFloat(json["x"], r.x);
                r.y = ReadFloat(json["y"], r.y);
                r.width = ReadFloat(json["width"], r.width);
                r.height = ReadFloat(json["height"], r.height);
                target = r;
            }
            else
            {
                foreach (FieldInfo f in SerializationRules.SerializedFields(target.GetType()))
                {
                    JToken token = json[f.Name];
                    if (token == null)
                    {
                        foreach (var former in f.GetCustomAttributes<UnityEngine.Serialization.FormerlySerializedAsAttribute>())
                            if ((token = json[former.oldName]) != null) break;
                    }
                    if (token == null)
                    {
                        // Unity's serializer keeps no null for a serializable class: one the JSON leaves out is made empty.
                        Type ft = f.FieldType;
                        if (!ft.IsValueType && ft != typeof(string) && !typeof(Object).IsAssignableFrom(ft) && SerializationRules.ElementType(ft) == null && f.GetValue(target) == null)
                            f.SetValue(target, SerializationRules.CreateInstance(ft));
                        continue;
                    }
                    f.SetValue(target, ReadValue(token, f.FieldType, f.GetValue(target)));
                }
            }
            if (target is ISerializationCallbackReceiver receiver) receiver.OnAfterDeserialize();
            return target;
        }

        static float ReadFloat(JToken token, float fallback) =>
            token != null && (token.Type == JTokenType.Float || token.Type == JTokenType.Integer) ? token.Value<float>() : fallback;

        static object ReadValue(JToken token, Type type, object current)
        {
            try
            {
                if (type == typeof(string)) return token.Type == JTokenType.Null ? current : token.Type == JTokenType.String ? token.Value<string>() : token.ToString(Formatting.None);
                if (type.IsEnum) return token.Type == JTokenType.Integer ? Enum.ToObject(type, token.Value<long>()) : current;
                if (type == typeof(bool)) return token.Type == JTokenType.Boolean ? token.Value<bool>() : token.Type == JTokenType.Integer ? token.Value<long>() != 0 : current;
                if (type == typeof(char)) return token.Type == JTokenType.Integer ? (char)token.Value<int>() : current;
                if (type.IsPrimitive)
                {
                    if (token.Type != JTokenType.Integer && token.Type != JTokenType.Float) return current;
                    return Convert.ChangeType(((JValue)token).Value, type, CultureInfo.InvariantCulture);
                }
                if (typeof(Object).IsAssignableFrom(type)) return current;
                Type element = SerializationRules.ElementType(type);
                if (element != null)
                {
                    if (!(token is JArray array)) return current;
                    IList list = type.IsArray ? Array.CreateInstance(element, array.Count) : (IList)Activator.CreateInstance(type);
                    for (int i = 0; i < array.Count; i++)
                    {
                        object item = ReadValue(array[i], element, DefaultOf(element));
                        if (type.IsArray) list[i] = item;
                        else list.Add(item);
                    }
                    return list;
                }
                if (!(token is JObject obj)) return current ?? SerializationRules.CreateInstance(type);
                return ReadObject(obj, current ?? SerializationRules.CreateInstance(type));
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                return current;
            }
        }

        static object DefaultOf(Type t) =>
            t.IsValueType ? Activator.CreateInstance(t) : t == typeof(string) || typeof(Object).IsAssignableFrom(t) ? null : SerializationRules.CreateInstance(t);
    }
}
