// Stand-in for the FullSerializer library's fsJsonParser and fsJsonPrinter (library not in the tree), written from
// the game's calls: JSON text to fsData and back (compact form). Malformed text throws.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace FullSerializer {
    public static class fsJsonParser {
        public static fsData Parse(string input) {
            int i = 0;
            fsData result = ParseValue(input, ref i);
            SkipSpace(input, ref i);
            if (i != input.Length) throw Error(input, i);
            return result;
        }

        private static Exception Error(string s, int i) {
            return new FormatException("FullSerializer: bad JSON at " + i + " in: " + s);
        }

        private static void SkipSpace(string s, ref int i) {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        private static bool Take(string s, ref int i, string word) {
            if (string.CompareOrdinal(s, i, word, 0, word.Length) != 0) return false;
            i += word.Length;
            return true;
        }

        private static fsData ParseValue(string s, ref int i) {
            SkipSpace(s, ref i);
            if (i >= s.Length) throw Error(s, i);
            char c = s[i];
            if (c == '{') {
                var dict = new Dictionary<string, fsData>();
                i++; SkipSpace(s, ref i);
                if (i < s.Length && s[i] == '}') { i++; return new fsData(dict); }
                while (true) {
                    SkipSpace(s, ref i);
                    if (i >= s.Length || s[i] != '"') throw Error(s, i);
                    string key = ParseString(s, ref i);
                    SkipSpace(s, ref i);
                    if (i >= s.Length || s[i++] != ':') throw Error(s, i);
                    dict[key] = ParseValue(s, ref i);
                    SkipSpace(s, ref i);
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    if (i < s.Length && s[i] == '}') { i++; return new fsData(dict); }
                    throw Error(s, i);
                }
            }
            if (c == '[') {
                var list = new List<fsData>();
                i++; SkipSpace(s, ref i);
                if (i < s.Length && s[i] == ']') { i++; return new fsData(list); }
                while (true) {
                    list.Add(ParseValue(s, ref i));
                    SkipSpace(s, ref i);
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    if (i < s.Length && s[i] == ']') { i++; return new fsData(list); }
                    throw Error(s, i);
                }
            }
            if (c == '"') return new fsData(ParseString(s, ref i));
            if (Take(s, ref i, "true")) return new fsData(true);
            if (Take(s, ref i, "false")) return new fsData(false);
            if (Take(s, ref i, "null")) return fsData.Null;

            int start = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            string num = s.Substring(start, i - start);
            long l;
            double d;
            if (num.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 &&
                long.TryParse(num, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return new fsData(l);
            if (num.Length > 0 && double.TryParse(num, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return new fsData(d);
            throw Error(s, start);
        }

        private static string ParseString(string s, ref int i) {
            var sb = new StringBuilder();
            i++; // opening quote
            while (i < s.Length) {
                char c = s[i++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (i >= s.Length) break;
                char e = s[i++];
                switch (e) {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (i + 4 > s.Length) throw Error(s, i);
                        sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        i += 4;
                        break;
                    default: sb.Append(e); break; // \" \\ \/
                }
            }
            throw Error(s, i);
        }
    }

    public static class fsJsonPrinter {
        public static string CompressedJson(fsData data) {
            var sb = new StringBuilder();
            Write(sb, data);
            return sb.ToString();
        }

        private static void Write(StringBuilder sb, fsData data) {
            // Doubles print with "R" and get no ".0" added, unlike FullSerializer, which appends
            // ".0" to a double written without a point or exponent so that it stays a double; here
            // 3.0 prints as 3 and parses back as an Int64.
            if (data.IsNull) sb.Append("null");
            else if (data.IsBool) sb.Append(data.AsBool ? "true" : "false");
            else if (data.IsInt64) sb.Append(data.AsInt64.ToString(CultureInfo.InvariantCulture));
            else if (data.IsDouble) sb.Append(data.AsDouble.ToString("R", CultureInfo.InvariantCulture));
            else if (data.IsString) WriteString(sb, data.AsString);
            else if (data.IsList) {
                sb.Append('[');
                for (int i = 0; i < data.AsList.Count; i++) {
                    if (i > 0) sb.Append(',');
                    Write(sb, data.AsList[i]);
                }
                sb.Append(']');
            }
            else {
                sb.Append('{');
                bool first = true;
                foreach (var pair in data.AsDictionary) {
                    if (!first) sb.Append(',');
                    first = false;
                    WriteString(sb, pair.Key);
                    sb.Append(':');
                    Write(sb, pair.Value);
                }
                sb.Append('}');
            }
        }

        private static void WriteString(StringBuilder sb, string s) {
            sb.Append('"');
            foreach (char c in s) {
                switch (c) {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
