/*
 * Reads one JSON object from text by recursive descent, with every reader sharing a single
 * position index that each call moves past what it consumed. Objects become SimpleJson, arrays
 * become List<object>, numbers become double, strings become string, and the literals become bool
 * or null. Any malformed or cut-off input throws somewhere inside, and Parse turns that into null.
 * Escape goes the other way: it builds a quoted literal for text sent out in JSON.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Martian.UI
{
    /// <summary>
    /// A small JSON object reader for the page bridges (Unity has no System.Text.Json). Getters give null
    /// when the key is missing or holds a value of another type.
    /// </summary>
    public class SimpleJson
    {
        /// <summary>
        /// Holds SimpleJson, List&lt;object&gt;, string, double, bool or null values; the typed
        /// getters cast to one of these.
        /// </summary>
        private readonly Dictionary<string, object> _values;

        private SimpleJson(Dictionary<string, object> values) { _values = values; }

        /// <summary>Null when the text is not one JSON object.</summary>
        public static SimpleJson Parse(string text)
        {
            if (text == null) return null;
            int pos = 0;
            // Cut-off text such as {"a": makes a reader index past the end and throw, and the
            // catch turns that into null; an empty or all-whitespace string throws the same way.
            try
            {
                var value = ReadValue(text, ref pos);
                SkipSpace(text, ref pos);
                // A top-level array, string or number parses but fails the cast and gives null;
                // trailing text, as in {}x, stops short of the end and gives null too.
                return pos == text.Length ? value as SimpleJson : null;
            }
            catch (System.Exception) { return null; }
        }

        public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;
        public SimpleJson GetObject(string key) => _values.TryGetValue(key, out var v) ? v as SimpleJson : null;
        /// <summary>
        /// Every number is kept as a double, so {"n":3} gives 3f here; a quoted "3" is a string and
        /// gives null.
        /// </summary>
        public float? GetFloat(string key) => _values.TryGetValue(key, out var v) && v is double d ? (float)d : (float?)null;
        public bool? GetBool(string key) => _values.TryGetValue(key, out var v) && v is bool b ? b : (bool?)null;

        /// <summary>A string as a quoted JSON literal; null gives the bare literal null.</summary>
        public static string Escape(string s)
        {
            if (s == null) return "null";
            var sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c == '\n') sb.Append("\\n");
                else if (c == '\r') sb.Append("\\r");
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }

        private static void SkipSpace(string t, ref int pos)
        {
            while (pos < t.Length && char.IsWhiteSpace(t[pos])) pos++;
        }

        private static object ReadValue(string t, ref int pos)
        {
            SkipSpace(t, ref pos);
            // The first non-space character picks the reader; each reader starts with pos on that
            // character.
            char c = t[pos];
            if (c == '{') return ReadObject(t, ref pos);
            if (c == '[') return ReadArray(t, ref pos);
            if (c == '"') return ReadString(t, ref pos);
            foreach (var literal in new[] { "true", "false", "null" })
                if (string.CompareOrdinal(t, pos, literal, 0, literal.Length) == 0)
                {
                    pos += literal.Length;
                    return literal == "null" ? null : (object)(literal == "true");
                }
            // Takes the longest run of number characters and lets double.Parse judge it, so 1-2
            // throws; a character outside the set, such as x, leaves an empty run that throws too.
            int start = pos;
            while (pos < t.Length && "+-.eE0123456789".IndexOf(t[pos]) >= 0) pos++;
            return double.Parse(t.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static SimpleJson ReadObject(string t, ref int pos)
        {
            var values = new Dictionary<string, object>();
            // Steps over the '{' that ReadValue looked at.
            pos++;
            SkipSpace(t, ref pos);
            // An empty object is handled here, so inside the loop a member must follow; a trailing
            // comma, as in {"a":1,}, reaches '}' where a quote is required and throws.
            if (t[pos] == '}') { pos++; return new SimpleJson(values); }
            while (true)
            {
                SkipSpace(t, ref pos);
                if (t[pos] != '"') throw new System.FormatException();
                string key = ReadString(t, ref pos);
                SkipSpace(t, ref pos);
                if (t[pos++] != ':') throw new System.FormatException();
                // A key that appears twice keeps its later value.
                values[key] = ReadValue(t, ref pos);
                SkipSpace(t, ref pos);
                // Reads and consumes the separator; only ',' continues and only '}' ends the
                // object.
                char next = t[pos++];
                if (next == '}') return new SimpleJson(values);
                if (next != ',') throw new System.FormatException();
            }
        }

        private static List<object> ReadArray(string t, ref int pos)
        {
            var items = new List<object>();
            pos++;
            SkipSpace(t, ref pos);
            if (t[pos] == ']') { pos++; return items; }
            while (true)
            {
                items.Add(ReadValue(t, ref pos));
                SkipSpace(t, ref pos);
                char next = t[pos++];
                if (next == ']') return items;
                if (next != ',') throw new System.FormatException();
            }
        }

        private static string ReadString(string t, ref int pos)
        {
            var sb = new StringBuilder();
            pos++;
            // A string with no closing quote runs off the end and throws.
            while (t[pos] != '"')
            {
                char c = t[pos++];
                if (c != '\\') { sb.Append(c); continue; }
                char e = t[pos++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u': sb.Append((char)int.Parse(t.Substring(pos, 4), NumberStyles.HexNumber)); pos += 4; break;
                    // Escapes such as \" \\ and \/ append the character itself, and so does any
                    // unknown letter: \q gives q.
                    default: sb.Append(e); break;
                }
            }
            // Steps over the closing quote.
            pos++;
            return sb.ToString();
        }
    }
}
