// Stand-in for the SimpleJSON plug-in (namespace SimpleJSON): JSON.Parse and JSONNode with the members that the
// scripts call. Parsing is done with System.Text.Json; the node tree is our own.
// What the scripts rely on:
// - node["key"] / node[i] never throw: a missing key or index gives a "missing" node, which can be indexed further,
//   has Count 0 and casts to a null string. Indexing an object by number gives its i-th member's value.
// - (string)node and the implicit string conversion give the plain value: the text of a string, the JSON text of a
//   number, "true"/"false", null for a missing node or a JSON null, "" for an object or an array.
// - node.ToString() gives JSON text (a string comes back quoted and escaped) that JSON.Parse reads again; a missing
//   node gives "". Parse of an empty or blank text gives a missing node; text that is not JSON throws.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }

    public class JSONNode
    {
        private enum Kind { Missing, Null, String, Number, Bool, Array, Object }

        private readonly Kind kind;
        private readonly string scalar; // a string's text, a number's JSON text, "true"/"false"
        private readonly List<JSONNode> items; // array elements, or object member values in order
        private readonly List<string> keys; // object member names, parallel to items
        private readonly Dictionary<string, int> index; // object member name -> position (a repeated name: the last wins)

        private JSONNode(Kind kind, string scalar = null)
        {
            this.kind = kind;
            this.scalar = scalar;
            if (kind == Kind.Array || kind == Kind.Object)
                items = new List<JSONNode>();
            if (kind == Kind.Object)
            {
                keys = new List<string>();
                index = new Dictionary<string, int>();
            }
        }

        private static JSONNode Missing()
        {
            return new JSONNode(Kind.Missing);
        }

        public static JSONNode Parse(string aJSON)
        {
            if (aJSON == null)
                return Missing();
            string text = aJSON.Trim().TrimStart('\uFEFF').Trim();
            if (text.Length == 0)
                return Missing();
            var options = new JsonDocumentOptions
            {
                AllowTrailingCommas = true,
                CommentHandling = JsonCommentHandling.Skip,
                MaxDepth = 256
            };
            try
            {
                using (JsonDocument document = JsonDocument.Parse(text, options))
                    return FromElement(document.RootElement);
            }
            catch (JsonException e)
            {
                throw new Exception("JSON Parse: " + e.Message, e);
            }
        }

        private static JSONNode FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JSONNode(Kind.Object);
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        JSONNode value = FromElement(property.Value);
                        if (obj.index.TryGetValue(property.Name, out int at))
                        {
                            obj.items[at] = value;
                        }
                        else
                        {
                            obj.index[property.Name] = obj.items.Count;
                            obj.keys.Add(property.Name);
                            obj.items.Add(value);
                        }
                    }
                    return obj;
                case JsonValueKind.Array:
                    var array = new JSONNode(Kind.Array);
                    foreach (JsonElement item in element.EnumerateArray())
                        array.items.Add(FromElement(item));
                    return array;
                case JsonValueKind.String:
                    return new JSONNode(Kind.String, element.GetString());
                case JsonValueKind.Number:
                    return new JSONNode(Kind.Number, element.GetRawText());
                case JsonValueKind.True:
                    return new JSONNode(Kind.Bool, "true");
                case JsonValueKind.False:
                    return new JSONNode(Kind.Bool, "false");
                default:
                    return new JSONNode(Kind.Null);
            }
        }

        public JSONNode this[string aKey]
        {
            get
            {
                if (kind == Kind.Object && aKey != null && index.TryGetValue(aKey, out int at))
                    return items[at];
                return Missing();
            }
        }

        public JSONNode this[int aIndex]
        {
            get
            {
                if (items != null && aIndex >= 0 && aIndex < items.Count)
                    return items[aIndex];
                return Missing();
            }
        }

        public int Count
        {
            get { return items == null ? 0 : items.Count; }
        }

        public static implicit operator string(JSONNode d)
        {
            if (d is null)
                return null;
            switch (d.kind)
            {
                case Kind.Missing:
                case Kind.Null:
                    return null;
                case Kind.Array:
                case Kind.Object:
                    return "";
                default:
                    return d.scalar;
            }
        }

        public override string ToString()
        {
            if (kind == Kind.Missing)
                return "";
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        private void Write(StringBuilder sb)
        {
            switch (kind)
            {
                case Kind.Missing:
                case Kind.Null:
                    sb.Append("null");
                    break;
                case Kind.String:
                    WriteString(sb, scalar);
                    break;
                case Kind.Number:
                case Kind.Bool:
                    sb.Append(scalar);
                    break;
                case Kind.Array:
                    sb.Append('[');
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (i > 0)
                            sb.Append(',');
                        items[i].Write(sb);
                    }
                    sb.Append(']');
                    break;
                case Kind.Object:
                    sb.Append('{');
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (i > 0)
                            sb.Append(',');
                        WriteString(sb, keys[i]);
                        sb.Append(':');
                        items[i].Write(sb);
                    }
                    sb.Append('}');
                    break;
            }
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
