// Stand-in for the SimpleJSON library: JSON.Parse gives a tree of JSONNode (arrays, objects, strings, numbers,
// booleans, null), read by index or key and converted implicitly to the plain types. Parsing is done by
// System.Text.Json. A missing index or key reads as null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using UnityEngine;

namespace SimpleJSON
{
    public enum JSONNodeType { Array, Object, String, Number, Boolean, NullValue }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }

    public class JSONNode : IEnumerable<KeyValuePair<string, JSONNode>>
    {
        public JSONNodeType Tag { get; private set; }
        string text;
        double number;
        bool boolean;
        /// <summary>Children of an array (keys null) or an object.</summary>
        readonly List<KeyValuePair<string, JSONNode>> children = new List<KeyValuePair<string, JSONNode>>();

        JSONNode(JSONNodeType tag) { Tag = tag; }

        /// <summary>Null for empty or blank text; throws on text that is not JSON.</summary>
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON))
                return null;
            using (JsonDocument doc = JsonDocument.Parse(aJSON, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                return From(doc.RootElement);
        }

        static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Array:
                    {
                        JSONNode n = new JSONNode(JSONNodeType.Array);
                        foreach (JsonElement c in e.EnumerateArray())
                            n.children.Add(new KeyValuePair<string, JSONNode>(null, From(c)));
                        return n;
                    }
                case JsonValueKind.Object:
                    {
                        JSONNode n = new JSONNode(JSONNodeType.Object);
                        foreach (JsonProperty p in e.EnumerateObject())
                            n.children.Add(new KeyValuePair<string, JSONNode>(p.Name, From(p.Value)));
                        return n;
                    }
                case JsonValueKind.String:
                    return new JSONNode(JSONNodeType.String) { text = e.GetString() };
                case JsonValueKind.Number:
                    return new JSONNode(JSONNodeType.Number) { number = e.GetDouble() };
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return new JSONNode(JSONNodeType.Boolean) { boolean = e.GetBoolean() };
                default:
                    return new JSONNode(JSONNodeType.NullValue);
            }
        }

        /// <summary>The index-th child of an array or object, or null.</summary>
        public JSONNode this[int aIndex]
        {
            // An index out of range gives null here, and the indexer cannot be assigned;
            // SimpleJSON's array indexer instead returns a lazy creator node, which compares equal
            // to null and can be assigned to.
            get { return aIndex >= 0 && aIndex < children.Count ? children[aIndex].Value : null; }
        }

        /// <summary>The member of an object with that key, or null.</summary>
        public JSONNode this[string aKey]
        {
            get
            {
                // A missing key gives null here, and members cannot be set through this indexer;
                // in SimpleJSON a missing key gives a lazy creator node that compares equal to
                // null and adds the member when assigned to.
                foreach (KeyValuePair<string, JSONNode> p in children)
                    if (p.Key == aKey)
                        return p.Value;
                return null;
            }
        }

        public int Count
        {
            get { return children.Count; }
        }

        /// <summary>The text of a string, number or boolean; "" for the other kinds.</summary>
        public string Value
        {
            get
            {
                switch (Tag)
                {
                    case JSONNodeType.String: return text;
                    case JSONNodeType.Number: return number.ToString(CultureInfo.InvariantCulture);
                    case JSONNodeType.Boolean: return boolean ? "true" : "false";
                    default: return "";
                }
            }
        }

        public double AsDouble
        {
            get
            {
                if (Tag == JSONNodeType.Number) return number;
                if (Tag == JSONNodeType.Boolean) return boolean ? 1 : 0;
                double d;
                return Tag == JSONNodeType.String && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
            }
        }

        public float AsFloat { get { return (float)AsDouble; } }
        public int AsInt { get { return (int)AsDouble; } }

        public bool AsBool
        {
            get
            {
                if (Tag == JSONNodeType.Boolean) return boolean;
                if (Tag == JSONNodeType.String) return text.Equals("true", StringComparison.OrdinalIgnoreCase) || AsDouble != 0;
                return AsDouble != 0;
            }
        }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            return children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            switch (Tag)
            {
                case JSONNodeType.String: return JsonSerializer.Serialize(text);
                case JSONNodeType.NullValue: return "null";
                case JSONNodeType.Array:
                case JSONNodeType.Object:
                    {
                        bool isObject = Tag == JSONNodeType.Object;
                        List<string> parts = new List<string>();
                        foreach (KeyValuePair<string, JSONNode> p in children)
                            parts.Add((isObject ? JsonSerializer.Serialize(p.Key) + ":" : "") + p.Value.ToString());
                        return (isObject ? "{" : "[") + string.Join(",", parts) + (isObject ? "}" : "]");
                    }
                default: return Value;
            }
        }

        public static implicit operator JSONNode(string s) { return s == null ? null : new JSONNode(JSONNodeType.String) { text = s }; }
        public static implicit operator JSONNode(int n) { return new JSONNode(JSONNodeType.Number) { number = n }; }
        public static implicit operator JSONNode(float n) { return new JSONNode(JSONNodeType.Number) { number = n }; }
        public static implicit operator JSONNode(bool b) { return new JSONNode(JSONNodeType.Boolean) { boolean = b }; }
        public static implicit operator JSONNode(KeyValuePair<string, JSONNode> aKeyValue) { return aKeyValue.Value; }

        public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }
        public static implicit operator int(JSONNode d) { return d == null ? 0 : d.AsInt; }
        public static implicit operator float(JSONNode d) { return d == null ? 0 : d.AsFloat; }
        public static implicit operator bool(JSONNode d) { return d != null && d.AsBool; }

        /// <summary>From an array [x, y, z] or an object {"x":..,"y":..,"z":..}.</summary>
        public static implicit operator Vector3(JSONNode d)
        {
            if (d == null) return Vector3.zero;
            if (d.Tag == JSONNodeType.Object) return new Vector3(d["x"], d["y"], d["z"]);
            return new Vector3(d[0], d[1], d[2]);
        }

        /// <summary>Against null: whether the node is missing; against a string or number: whether the values match.</summary>
        public static bool operator ==(JSONNode a, object b)
        {
            // A parsed JSON null is a NullValue node, and here it compares unequal to null, while
            // SimpleJSON treats its JSONNull node as equal to null; two distinct nodes compare
            // only by reference here, while SimpleJSON's string and number nodes compare by value.
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return ReferenceEquals(a, null) && ReferenceEquals(b, null);
            if (b is JSONNode) return ReferenceEquals(a, b);
            if (b is string) return a.Tag != JSONNodeType.Array && a.Tag != JSONNodeType.Object && a.Value == (string)b;
            if (b is bool) return a.Tag == JSONNodeType.Boolean && a.boolean == (bool)b;
            if (b is IConvertible && a.Tag == JSONNodeType.Number) return a.number == Convert.ToDouble(b, CultureInfo.InvariantCulture);
            return false;
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
