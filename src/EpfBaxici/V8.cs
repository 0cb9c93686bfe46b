using System.Collections.Generic;
using System.Text;

namespace ObleRio.EpfBaxici
{
    // 1C-nin mötərizəli mətni üçün dırnaqlı sətir: {"..."}.
    public class V8Str
    {
        public string Value;
        public V8Str(string value) { Value = value; }
    }

    // 1C-nin mötərizəli mətn formatı ({a,"b",{c}}), .lgf və .lgp fayllarında olduğu kimi.
    public static class V8
    {
        /// <summary>
        /// {…} List&lt;object&gt;, "…" V8Str, qalan hər şey kəsilmiş string verir. Mətn bir keçidlə oxunur.
        /// </summary>
        public static object ParseBraces(string text) { int i = 0; return Value(text, ref i); }

        static object Value(string s, ref int i)
        {
            Skip(s, ref i);
            if (i < s.Length && s[i] == '{')
            {
                var list = new List<object>();
                i++;
                for (Skip(s, ref i); i < s.Length && s[i] != '}'; Skip(s, ref i))
                {
                    list.Add(Value(s, ref i));
                    Skip(s, ref i);
                    if (i < s.Length && s[i] == ',') i++;
                }
                i++;
                return list;
            }
            if (i < s.Length && s[i] == '"')
            {
                var sb = new StringBuilder();
                // İki dırnaq ("") bir dırnaqdır; vergül, mötərizə və sətir sonu mətn kimi qalır.
                for (i++; i < s.Length; i++)
                {
                    if (s[i] != '"') sb.Append(s[i]);
                    else if (i + 1 < s.Length && s[i + 1] == '"') sb.Append(s[i++]);
                    else { i++; break; }
                }
                return new V8Str(sb.ToString());
            }
            int start = i;
            while (i < s.Length && s[i] != ',' && s[i] != '}') i++;
            return s.Substring(start, i - start).Trim();
        }

        static void Skip(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
    }
}
