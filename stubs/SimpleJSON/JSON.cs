// Stand-in for the SimpleJSON parser: read-only nodes over System.Text.Json (used for Tiled maps).
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
    /// <summary>
    /// Objects give 0 here; SimpleJSON counts their keys.
    /// </summary>
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            using (var doc = JsonDocument.Parse(text))
                return new JSONNode(doc.RootElement.Clone());
        }
    }

    // A missing key or index gives an empty node (Value "", AsInt 0), so lookups can be chained.
    public class JSONNode
    {
        readonly JsonElement e;

        internal JSONNode(JsonElement element) { e = element; }

        internal JSONNode() { }

        JsonValueKind Kind { get { return e.ValueKind; } }

        public JSONNode this[string key]
        {
            get { return Kind == JsonValueKind.Object && e.TryGetProperty(key, out var v) ? new JSONNode(v) : new JSONNode(); }
        }

        public JSONNode this[int index]
        {
            get { return Kind == JsonValueKind.Array && index >= 0 && index < e.GetArrayLength() ? new JSONNode(e[index]) : new JSONNode(); }
        }

        public int Count { get { return Kind == JsonValueKind.Array ? e.GetArrayLength() : 0; } }

        public string Value
        {
            get
            {
                switch (Kind)
                {
                    case JsonValueKind.String: return e.GetString();
                    case JsonValueKind.Undefined:
                    case JsonValueKind.Null: return "";
                    // Objects and arrays give their raw JSON text here, not SimpleJSON's empty
                    // string.
                    default: return e.GetRawText();
                }
            }
        }

        double Number
        {
            get { return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0; }
        }

        public int AsInt { get { return (int)Number; } }

        public float AsFloat { get { return (float)Number; } }

        /// <summary>
        /// Non-array nodes are wrapped too here; SimpleJSON gives null for them.
        /// </summary>
        public JSONArray AsArray { get { return new JSONArray(e); } }

        public override string ToString() { return Kind == JsonValueKind.Undefined ? "" : e.GetRawText(); }

        public static implicit operator string(JSONNode node) { return node == null ? null : node.Value; }
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JsonElement element) : base(element) { }
    }
}
