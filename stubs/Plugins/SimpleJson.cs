// Stand-in of SimpleJson (the copy bundled with the Pomelo .NET client): JsonObject, JsonArray and the
// static SimpleJson parser/writer. Numbers parse as long (integers) or double (with '.', 'e' or 'E'),
// objects as JsonObject (a Dictionary<string, object>: reading a missing key throws
// KeyNotFoundException), arrays as JsonArray (a List<object>).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace SimpleJson
{
    /// <summary>
    /// A JSON object. As in the game's copy of SimpleJson it is a Dictionary&lt;string, object&gt; (the game
    /// assigns JsonObjects to Dictionary variables and casts back), so a missing key throws
    /// KeyNotFoundException and keys enumerate in the order they were added (while none is removed).
    /// </summary>
    public class JsonObject : Dictionary<string, object>
    {
        /// <summary>The value at the given position in enumeration (insertion) order.</summary>
        public object this[int index]
        {
            get
            {
                if (index >= 0)
                {
                    foreach (KeyValuePair<string, object> kv in this)
                    {
                        if (index-- == 0)
                            return kv.Value;
                    }
                }
                throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>Compact JSON text of the object.</summary>
        public override string ToString()
        {
            return SimpleJson.SerializeObject(this);
        }
    }

    /// <summary>A JSON array: a plain List&lt;object&gt;, so callers may cast it to List&lt;object&gt;.</summary>
    public class JsonArray : List<object>
    {
        /// <summary>Compact JSON text of the array.</summary>
        public override string ToString()
        {
            return SimpleJson.SerializeObject(this);
        }
    }

    /// <summary>JSON text to JsonObject/JsonArray/long/double/string/bool/null and back.</summary>
    public static class SimpleJson
    {
        public static object DeserializeObject(string json)
        {
            object obj;
            if (TryDeserializeObject(json, out obj))
                return obj;
            throw new FormatException("Invalid JSON string");
        }

        /// <summary>Parses and casts the result to T (JsonObject, JsonArray, ...); numbers convert to numeric T.</summary>
        public static T DeserializeObject<T>(string json)
        {
            object obj = DeserializeObject(json);
            if (obj is T)
                return (T)obj;
            if (obj == null && !typeof(T).IsValueType)
                return default(T);
            if (obj is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
                return (T)Convert.ChangeType(obj, typeof(T), CultureInfo.InvariantCulture);
            // Only a direct cast and an IConvertible conversion are tried here, so a T such as a
            // plain class or struct is never filled from a JsonObject's keys and ends in this
            // InvalidCastException; SimpleJson's own DeserializeObject<T> builds such objects from
            // the parsed keys through its serializer strategy.
            throw new InvalidCastException("JSON value " + (obj == null ? "null" : obj.GetType().Name) + " is not a " + typeof(T).Name);
        }

        /// <summary>False (and null) for text that is not one JSON value with only whitespace around it.</summary>
        public static bool TryDeserializeObject(string json, out object obj)
        {
            obj = null;
            if (json == null)
                return false;
            var p = new Parser(json);
            try
            {
                p.SkipSpace();
                object v = p.ParseValue();
                p.SkipSpace();
                if (p.pos != json.Length)
                    return false;
                obj = v;
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public static string SerializeObject(object obj)
        {
            var sb = new StringBuilder();
            Write(sb, obj);
            return sb.ToString();
        }

        class Parser
        {
            readonly string s;
            public int pos;

            public Parser(string text)
            {
                s = text;
            }

            FormatException Error(string what)
            {
                return new FormatException("JSON: " + what + " at " + pos);
            }

            public void SkipSpace()
            {
                while (pos < s.Length && char.IsWhiteSpace(s[pos]))
                    pos++;
            }

            char Peek()
            {
                if (pos >= s.Length)
                    throw Error("unexpected end");
                return s[pos];
            }

            public object ParseValue()
            {
                char c = Peek();
                switch (c)
                {
                    case '{': return ParseObject();
                    case '[': return ParseArray();
                    case '"': return ParseString();
                    case 't': Expect("true"); return true;
                    case 'f': Expect("false"); return false;
                    case 'n': Expect("null"); return null;
                }
                if (c == '-' || (c >= '0' && c <= '9'))
                    return ParseNumber();
                throw Error("unexpected '" + c + "'");
            }

            void Expect(string word)
            {
                if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0)
                    throw Error("expected " + word);
                pos += word.Length;
            }

            JsonObject ParseObject()
            {
                var obj = new JsonObject();
                pos++;
                SkipSpace();
                if (Peek() == '}')
                {
                    pos++;
                    return obj;
                }
                while (true)
                {
                    SkipSpace();
                    if (Peek() != '"')
                        throw Error("expected a key");
                    string key = ParseString();
                    SkipSpace();
                    if (Peek() != ':')
                        throw Error("expected ':'");
                    pos++;
                    SkipSpace();
                    obj[key] = ParseValue();
                    SkipSpace();
                    char c = Peek();
                    pos++;
                    if (c == '}')
                        return obj;
                    if (c != ',')
                        throw Error("expected ',' or '}'");
                }
            }

            JsonArray ParseArray()
            {
                var arr = new JsonArray();
                pos++;
                SkipSpace();
                if (Peek() == ']')
                {
                    pos++;
                    return arr;
                }
                while (true)
                {
                    SkipSpace();
                    arr.Add(ParseValue());
                    SkipSpace();
                    char c = Peek();
                    pos++;
                    if (c == ']')
                        return arr;
                    if (c != ',')
                        throw Error("expected ',' or ']'");
                }
            }

            string ParseString()
            {
                var sb = new StringBuilder();
                pos++;
                while (true)
                {
                    char c = Peek();
                    pos++;
                    if (c == '"')
                        return sb.ToString();
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    char e = Peek();
                    pos++;
                    switch (e)
                    {
                        case '"': sb.Append('"'); break;
                        case '\\': sb.Append('\\'); break;
                        case '/': sb.Append('/'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            int code;
                            if (pos + 4 > s.Length || !int.TryParse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                                throw Error("bad \\u escape");
                            sb.Append((char)code);
                            pos += 4;
                            break;
                        default: throw Error("bad escape");
                    }
                }
            }

            object ParseNumber()
            {
                int start = pos;
                bool isDouble = false;
                while (pos < s.Length)
                {
                    char c = s[pos];
                    if (c == '.' || c == 'e' || c == 'E')
                        isDouble = true;
                    else if (!(c == '-' || c == '+' || (c >= '0' && c <= '9')))
                        break;
                    pos++;
                }
                string text = s.Substring(start, pos - start);
                long l;
                if (!isDouble && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
                    return l;
                double d;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return d;
                throw Error("bad number " + text);
            }
        }

        static void Write(StringBuilder sb, object v)
        {
            if (v == null)
            {
                sb.Append("null");
                return;
            }
            if (v is string || v is char)
            {
                WriteString(sb, v.ToString());
                return;
            }
            if (v is bool)
            {
                sb.Append((bool)v ? "true" : "false");
                return;
            }
            if (v is Enum)
            {
                sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                return;
            }
            if (v is float || v is double)
            {
                double d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
                if (double.IsNaN(d) || double.IsInfinity(d))
                    sb.Append("null");
                else
                    sb.Append(((IFormattable)v).ToString("R", CultureInfo.InvariantCulture));
                return;
            }
            if (v is IConvertible && IsInteger(v) || v is decimal)
            {
                sb.Append(((IFormattable)v).ToString(null, CultureInfo.InvariantCulture));
                return;
            }
            var dict = v as IDictionary<string, object>;
            if (dict != null)
            {
                WriteObject(sb, dict);
                return;
            }
            var idict = v as IDictionary;
            if (idict != null)
            {
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry e in idict)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    WriteString(sb, Convert.ToString(e.Key, CultureInfo.InvariantCulture));
                    sb.Append(':');
                    Write(sb, e.Value);
                }
                sb.Append('}');
                return;
            }
            var list = v as IEnumerable;
            if (list != null)
            {
                sb.Append('[');
                bool first = true;
                foreach (object o in list)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    Write(sb, o);
                }
                sb.Append(']');
                return;
            }
            // A plain object or struct: its public instance fields (properties are left out, so that
            // values such as Vector3.normalized do not recurse without end).
            var fields = new JsonObject();
            foreach (FieldInfo f in v.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                fields[f.Name] = f.GetValue(v);
            WriteObject(sb, fields);
        }

        static bool IsInteger(object v)
        {
            return v is int || v is long || v is short || v is byte || v is sbyte || v is uint || v is ulong || v is ushort;
        }

        static void WriteObject(StringBuilder sb, IEnumerable<KeyValuePair<string, object>> dict)
        {
            sb.Append('{');
            bool first = true;
            foreach (var kv in dict)
            {
                if (!first) sb.Append(',');
                first = false;
                WriteString(sb, kv.Key);
                sb.Append(':');
                Write(sb, kv.Value);
            }
            sb.Append('}');
        }

        static void WriteString(StringBuilder sb, string str)
        {
            sb.Append('"');
            foreach (char c in str)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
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
