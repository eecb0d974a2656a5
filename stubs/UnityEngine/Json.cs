// Stand-in for the Unity engine: JsonUtility, as Unity's serializer does it. Public and [SerializeField] fields (not
// properties) of primitive, string, enum (as an int), [Serializable] class or struct, List<T> and T[] types; the
// top-level type needs no [Serializable]. FromJson leaves missing fields as the constructor set them, and nested class,
// list and array fields are never null afterwards; ToJson writes a null string as "" and a null list or object as empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    /// <summary>
    /// Serializes objects to JSON and back by reflection over their fields, using
    /// System.Text.Json's writer and nodes. ToJson writes the fields through WriteObject and
    /// WriteValue. FromJson parses a JSON object and creates the target, skipping the constructor
    /// when the type has no parameterless one. Populate and Read then fill that target, and
    /// FillNulls replaces null non-string reference fields with empty lists, arrays or objects.
    /// Fields and Supported choose the fields for both directions, and MaxDepth caps nesting in
    /// both.
    /// </summary>
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            JsonNode node;
            try { node = JsonNode.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            if (!(node is JsonObject o)) throw new ArgumentException("JSON must represent an object type.");
            var target = Create(type);
            Populate(target, o, 0);
            return target;
        }

        // ---- which fields ----
        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (var b = t; b != null && b != typeof(object) && b.Assembly != typeof(Object).Assembly; b = b.BaseType) chain.Insert(0, b);
            return chain.SelectMany(b => b.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Supported(f.FieldType, false));
        }

        static bool Supported(Type t, bool element)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum) return true;
            var item = ItemType(t);
            if (item != null) return !element && Supported(item, true);
            return !typeof(Object).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && !t.IsAbstract && !t.IsGenericTypeDefinition && t.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(IEnumerable).IsAssignableFrom(t);
        }

        static Type ItemType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        }

        static object Create(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        static object Empty(Type t, int depth)
        {
            var item = ItemType(t);
            if (t.IsArray) return Array.CreateInstance(item, 0);
            if (item != null) return Activator.CreateInstance(t);
            var o = Create(t);
            FillNulls(o, depth + 1);
            return o;
        }

        static void FillNulls(object o, int depth)
        {
            if (depth > MaxDepth) return;
            foreach (var f in Fields(o.GetType()))
                if (f.FieldType != typeof(string) && !f.FieldType.IsValueType && f.GetValue(o) == null) f.SetValue(o, Empty(f.FieldType, depth));
        }

        // ---- writing ----
        static void WriteObject(Utf8JsonWriter w, object o, int depth)
        {
            w.WriteStartObject();
            if (depth <= MaxDepth)
                foreach (var f in Fields(o.GetType())) { w.WritePropertyName(f.Name); WriteValue(w, f.GetValue(o), f.FieldType, depth); }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            var item = ItemType(t);
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(float)) w.WriteNumberValue((float)v);
            else if (t == typeof(double)) w.WriteNumberValue((double)v);
            else if (t == typeof(char)) w.WriteNumberValue((char)v);
            else if (t == typeof(ulong)) w.WriteNumberValue((ulong)v);
            else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
            else if (item != null)
            {
                w.WriteStartArray();
                if (v != null) foreach (var e in (IEnumerable)v) WriteValue(w, e, item, depth + 1);
                w.WriteEndArray();
            }
            else WriteObject(w, v ?? Empty(t, depth), depth + 1);
        }

        // ---- reading ----
        static void Populate(object target, JsonObject o, int depth)
        {
            foreach (var f in Fields(target.GetType()))
                if (o.TryGetPropertyValue(f.Name, out var node) && Read(node, f.FieldType, depth, out var value)) f.SetValue(target, value);
            FillNulls(target, depth);
        }

        static bool Read(JsonNode node, Type t, int depth, out object value)
        {
            value = null;
            var kind = node?.GetValueKind() ?? JsonValueKind.Null;
            var item = ItemType(t);
            if (t == typeof(string))
            {
                if (kind == JsonValueKind.String) value = node.GetValue<string>();
                else if (kind == JsonValueKind.Number || kind == JsonValueKind.True || kind == JsonValueKind.False) value = node.ToJsonString();
                return kind != JsonValueKind.Object && kind != JsonValueKind.Array;
            }
            if (t == typeof(bool)) { value = kind == JsonValueKind.True; return kind == JsonValueKind.True || kind == JsonValueKind.False; }
            if (t.IsPrimitive || t.IsEnum)
            {
                var s = kind == JsonValueKind.String ? node.GetValue<string>() : kind == JsonValueKind.Number ? node.ToJsonString() : null;
                if (s == null || !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return false;
                var target = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
                var n = target == typeof(float) || target == typeof(double) ? Convert.ChangeType(d, target, CultureInfo.InvariantCulture)
                    : long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l) ? Convert.ChangeType(l, target) : Convert.ChangeType(Math.Truncate(d), target);
                value = t.IsEnum ? Enum.ToObject(t, n) : n;
                return true;
            }
            if (item != null)
            {
                if (kind != JsonValueKind.Array) return false;
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
                foreach (var e in node.AsArray()) list.Add(Read(e, item, depth + 1, out var v) ? v : item.IsValueType ? Activator.CreateInstance(item) : item == typeof(string) ? null : Empty(item, depth + 1));
                if (t.IsArray) { var a = Array.CreateInstance(item, list.Count); list.CopyTo(a, 0); value = a; }
                else value = list;
                return true;
            }
            if (kind != JsonValueKind.Object) return false;
            if (depth >= MaxDepth) return false;
            value = Create(t);
            Populate(value, node.AsObject(), depth + 1);
            return true;
        }
    }
}
