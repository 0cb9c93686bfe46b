/*
 * Reads a 1C:Enterprise 8 event log stored in the text format. The .lgf file is a dictionary that
 * maps numeric ids to users, computers, applications, event codes, metadata and servers. Each .lgp
 * file holds brace-delimited records that refer to those ids. FindLogDir locates the folder. Load
 * builds the dictionary through LoadDict, walks the .lgp files in name order, parses each with the
 * brace parser, filters rows by date and turns each kept row into a LogRec with names resolved.
 * Application, event, severity and transaction codes become Azerbaijani labels through fixed
 * tables, falling back to the raw code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ObleRio.JurnalOxuyucu
{
    // Klassik qeydiyyat jurnalının oxuyucusu (1Cv8Log, `.lgf` + `.lgp`).
    // Yeni SQLite formatı (`1Cv8.lgd`) dəstəklənmir.
    public class LogRec
    {
        /// <summary>
        /// Parsed from the row's first field in yyyyMMddHHmmss form with no time-zone adjustment.
        /// </summary>
        public DateTime Date;
        /// <summary>
        /// EventRaw keeps the dictionary event code and Event holds its display label; the other
        /// strings are resolved display text, empty when unresolved.
        /// </summary>
        public string Severity, User, Computer, App, Event, EventRaw, Metadata, Comment, Data, Trans;
        /// <summary>
        /// Connection comes from row index 6; Session comes from index 16 when the row is that long
        /// and is 0 otherwise.
        /// </summary>
        public long Session, Connection;
    }

    public static class EventLogReader
    {
        /// <summary>
        /// Accepts either the log folder itself (it contains 1Cv8.lgf) or its parent holding a
        /// 1Cv8Log subfolder. The subfolder is returned whenever it exists, even without a .lgf
        /// inside. Empty input or no match gives null.
        /// </summary>
        public static string FindLogDir(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (File.Exists(Path.Combine(path, "1Cv8.lgf"))) return path;
            var inner = Path.Combine(path, "1Cv8Log");
            return Directory.Exists(inner) ? inner : null;
        }

        /// <summary>
        /// Load only rejects a folder when this file exists and 1Cv8.lgf does not, so a folder
        /// holding both is read as text.
        /// </summary>
        public static bool IsSqlite(string dir) => File.Exists(Path.Combine(dir, "1Cv8.lgd"));

        /// <summary>
        /// One id-to-name map per dictionary entry type; a repeated id overwrites the earlier name.
        /// </summary>
        class Dict
        {
            public Dictionary<long, string> Users = new Dictionary<long, string>();
            public Dictionary<long, string> Computers = new Dictionary<long, string>();
            public Dictionary<long, string> Apps = new Dictionary<long, string>();
            public Dictionary<long, string> Events = new Dictionary<long, string>();
            public Dictionary<long, string> Meta = new Dictionary<long, string>();
            public Dictionary<long, string> Servers = new Dictionary<long, string>();
        }

        /// <summary>
        /// The file header before the first '{' is dropped, and the rest is wrapped in one extra
        /// pair of braces so the parser returns a single list whose items are the dictionary
        /// entries.
        /// </summary>
        static Dict LoadDict(string dir)
        {
            var d = new Dict();
            // Server lüğəti də yazmaq üçün açıq saxlaya bilər, .lgp faylları kimi oxunur.
            string txt = ReadShared(Path.Combine(dir, "1Cv8.lgf"));
            int i = txt.IndexOf('{');
            if (i < 0) return d;
            var root = EpfBaxici.V8.ParseBraces("{" + txt.Substring(i) + "}") as List<object>;
            if (root == null) return d;
            foreach (var o in root)
            {
                var e = o as List<object>;
                // Items that are not lists, or that have fewer than three elements, are skipped.
                if (e == null || e.Count < 3) continue;
                long type = Num(e[0]);
                string name; long id;
                // Types 1 and 5 keep the name at index 2 and the id at index 3, while the other
                // types use indexes 1 and 2. An empty user name gets the same "no user" label as
                // in Load.
                if (type == 1 || type == 5)
                { name = Str(e[2]); id = Num(e[3]); if (type == 1 && name.Length == 0) name = "(istifadəçisiz)"; }
                else { name = Str(e[1]); id = Num(e[2]); }
                // Type codes outside 1–6 are parsed but not stored.
                switch (type)
                {
                    case 1: d.Users[id] = name; break;
                    case 2: d.Computers[id] = name; break;
                    case 3: d.Apps[id] = name; break;
                    case 4: d.Events[id] = name; break;
                    case 5: d.Meta[id] = name; break;
                    case 6: d.Servers[id] = name; break;
                }
            }
            return d;
        }

        /// <summary>
        /// Parses the value's string form as an invariant integer; null or non-numeric input yields
        /// 0, so an unparseable id looks up id 0.
        /// </summary>
        static long Num(object o) { long x; long.TryParse(o?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out x); return x; }
        /// <summary>
        /// Unwraps the parser's V8Str to its text; other values use ToString, and null becomes "".
        /// </summary>
        static string Str(object o) => o is EpfBaxici.V8Str s ? s.Value : (o?.ToString() ?? "");
        /// <summary>Jurnalı yüklə. <paramref name="to"/> verilərsə, adındakı vaxt ondan sonra olan .lgp faylları oxunmur.</summary>
        public static List<LogRec> Load(string dir, DateTime? from, DateTime? to, Action<string> progress)
        {
            if (IsSqlite(dir) && !File.Exists(Path.Combine(dir, "1Cv8.lgf")))
                throw new NotSupportedException("Bu bazanın jurnalı yeni SQLite formatındadır (1Cv8.lgd). Tətbiq köhnə mətn formatını (.lgf/.lgp) oxuyur.\n\nKonfiqurator-da: Administrasiya → Hadisə jurnalının parametrləri → \"Köhnə format (lgf)\" seçib keçid edə bilərsiniz.");
            var d = LoadDict(dir);
            var res = new List<LogRec>();
            // Names are timestamps, so sorting by path reads the files in chronological order.
            var files = Directory.GetFiles(dir, "*.lgp").OrderBy(f => f).ToList();
            int fi = 0;
            foreach (var fp in files)
            {
                fi++;
                // .lgp adı = faylın başlanğıc vaxtı (yyyyMMddHHmmss)
                DateTime ft;
                // A file is skipped only when a "to" bound is set and its name parses as a start
                // time after it; files with other names are still read. There is no pruning by
                // "from", because a file that started earlier may still contain later records.
                if (to != null && DateTime.TryParseExact(Path.GetFileNameWithoutExtension(fp), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out ft) && ft > to.Value) continue;
                // fi also counts skipped files, so "(3/10)" is the position in the full list.
                if (progress != null) progress("Oxunur: " + Path.GetFileName(fp) + " (" + fi + "/" + files.Count + ")");
                string txt = ReadShared(fp);
                // Records begin at the first line that starts with '{', and files without such a
                // line are skipped.
                int k = txt.IndexOf("\n{", StringComparison.Ordinal);
                if (k < 0) continue;
                // Rows are comma-separated with a trailing comma. After trimming, the text is
                // wrapped so the parser returns a list of rows; for example "{a},\n{b},\n" becomes
                // "{{a},\n{b}}".
                var rows = EpfBaxici.V8.ParseBraces("{" + txt.Substring(k + 1).TrimEnd().TrimEnd(',') + "}") as List<object>;
                if (rows == null) continue;
                foreach (var o in rows)
                {
                    var r = o as List<object>;
                    DateTime dt;
                    // Rows shorter than 13 items, or whose first field is not a valid timestamp,
                    // are dropped silently.
                    if (r == null || r.Count < 13 || !DateTime.TryParseExact(r[0].ToString(), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) continue;
                    // Both bounds are inclusive.
                    if (from != null && dt < from.Value) continue;
                    if (to != null && dt > to.Value) continue;
                    var rec = new LogRec
                    {
                        Date = dt,
                        Trans = TransName(r[1].ToString()),
                        User = Get(d.Users, r[3]),
                        Computer = Get(d.Computers, r[4]),
                        App = AppName(Get(d.Apps, r[5])),
                        Connection = Num(r[6]),
                        EventRaw = Get(d.Events, r[7]),
                        Severity = SevName(r[8].ToString()),
                        Comment = Str(r[9]),
                        Metadata = MetaName(d, r[10]),
                        Data = DataText(r.Count > 12 ? r[12] : null, r[11]),
                        Session = r.Count > 16 ? Num(r[16]) : 0
                    };
                    // Set after the initializer because the label is derived from EventRaw.
                    rec.Event = EventName(rec.EventRaw);
                    // A user id missing from the dictionary resolves to "" and gets the same "no
                    // user" label.
                    if (rec.User.Length == 0) rec.User = "(istifadəçisiz)";
                    res.Add(rec);
                }
            }
            return res;
        }

        /// <summary>
        /// FileShare.ReadWrite allows reading a file that the server still holds open for writing.
        /// The whole file is read as UTF-8, and a byte order mark, if present, is honoured.
        /// </summary>
        static string ReadShared(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(fs, Encoding.UTF8)) return sr.ReadToEnd();
        }

        /// <summary>
        /// A missing id maps to "" rather than null, which the Length checks in callers rely on.
        /// </summary>
        static string Get(Dictionary<long, string> dict, object id) { string v; return dict.TryGetValue(Num(id), out v) ? v : ""; }

        /// <summary>
        /// The metadata field is either a single id or a list. For a list, the first element is
        /// skipped, the remaining ids are resolved, unresolved ones are dropped and the names are
        /// joined with ", ".
        /// </summary>
        static string MetaName(Dict d, object o)
        {
            var l = o as List<object>;
            if (l != null) return string.Join(", ", l.Skip(1).Select(x => Get(d.Meta, x)).Where(x => x.Length > 0));
            return Get(d.Meta, o);
        }

        /// <summary>
        /// The presentation text (row index 12) is preferred. Otherwise, if the data (index 11) is
        /// a list whose second item is a plain value, that item's text is used; anything nested
        /// gives "".
        /// </summary>
        static string DataText(object presentation, object data)
        {
            string p = Str(presentation);
            if (p.Length > 0) return p;
            var l = data as List<object>;
            if (l != null && l.Count >= 2 && !(l[1] is List<object>)) return Str(l[1]);
            return "";
        }

        /// <summary>
        /// Unknown severity codes pass through unchanged.
        /// </summary>
        static string SevName(string s) { switch (s) { case "I": return "Məlumat"; case "E": return "Xəta"; case "W": return "Xəbərdarlıq"; case "N": return "Qeyd"; } return s; }
        /// <summary>
        /// Unlike SevName, any unknown code becomes "".
        /// </summary>
        static string TransName(string s) { switch (s) { case "C": return "Təsdiqlənib"; case "R": return "Ləğv edilib"; case "U": return "Tamamlanmayıb"; } return ""; }

        /// <summary>
        /// The lookup is case-insensitive, and names not in the table are returned as they are.
        /// </summary>
        static string AppName(string a) { string v; return Apps.TryGetValue(a ?? "", out v) ? v : a; }
        /// <summary>
        /// Looks in the table first. Other codes of the form "_$Group$_.Name" are split:
        /// "_$Foo$_.Bar" finds "$_" at 5 and gives "Foo: Bar". Anything else is returned unchanged,
        /// and null or "" gives "".
        /// </summary>
        public static string EventName(string e)
        {
            if (string.IsNullOrEmpty(e)) return "";
            string v;
            if (Events.TryGetValue(e, out v)) return v;
            if (e.StartsWith("_$"))
            {
                int n = e.IndexOf("$_", 2);
                if (n > 0) return e.Substring(2, n - 2) + ": " + e.Substring(n + 2).TrimStart('.');
            }
            return e;
        }

        /// <summary>
        /// Case-insensitive display names keyed by the application name stored in the dictionary.
        /// </summary>
        static readonly Dictionary<string, string> Apps = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"1CV8","Qalın kliyent"},{"1CV8C","Nazik kliyent"},{"WebClient","Veb kliyent"},{"Designer","Konfiqurator"},{"COMConnection","COM bağlantısı"},
            {"BackgroundJob","Fon tapşırığı"},{"SrvrConsole","Server konsolu"},{"WSConnection","Veb-servis"},{"HTTPServiceConnection","HTTP-servis"},
            {"ODataConnection","OData"},{"JobScheduler","Tapşırıq planlayıcısı"},{"MobileClient","Mobil kliyent"},{"COMConsole","COM konsolu"},{"RAS","Administrasiya serveri"}
        };
        /// <summary>
        /// Case-insensitive labels for known raw event codes; codes missing here fall back to the
        /// generic split in EventName.
        /// </summary>
        static readonly Dictionary<string, string> Events = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"_$Session$_.Start","Seans: başlanğıc"},{"_$Session$_.Finish","Seans: bitmə"},{"_$Session$_.Authentication","Seans: autentifikasiya"},
            {"_$Session$_.AuthenticationError","Seans: autentifikasiya xətası"},{"_$Session$_.ConfigExtensionApplyError","Seans: genişlənmə tətbiqi xətası"},
            {"_$Data$_.New","Məlumat: əlavə edilmə"},{"_$Data$_.Update","Məlumat: dəyişdirilmə"},{"_$Data$_.Delete","Məlumat: silinmə"},
            {"_$Data$_.Post","Məlumat: keçirilmə"},{"_$Data$_.Unpost","Məlumat: keçirilmənin ləğvi"},{"_$Data$_.NewPredefinedData","Məlumat: əvvəlcədən təyin edilmiş"},
            {"_$Data$_.TotalsPeriodUpdate","Məlumat: yekunların dövrü"},{"_$Data$_.TotalsMaxPeriodUpdate","Məlumat: yekunların maks. dövrü"},
            {"_$Data$_.DeletePredefinedData","Məlumat: əvvəlcədən təyin edilmişin silinməsi"},
            {"_$InfoBase$_.ConfigUpdate","Baza: konfiqurasiyanın dəyişməsi"},{"_$InfoBase$_.DBConfigUpdate","Baza: konfiqurasiyanın yenilənməsi"},
            {"_$InfoBase$_.DBConfigUpdateStart","Baza: yenilənmənin başlanması"},{"_$InfoBase$_.ExclusiveModeChange","Baza: eksklüziv rejim"},
            {"_$InfoBase$_.PredefinedDataUpdate","Baza: əvvəlcədən təyin edilmiş məlumatlar"},{"_$InfoBase$_.EventLogSettingsUpdate","Baza: jurnal parametrləri"},
            {"_$InfoBase$_.EventLogReduce","Baza: jurnalın qısaldılması"},{"_$InfoBase$_.InfoBaseAdmParamsUpdate","Baza: inzibatçı parametrləri"},
            {"_$InfoBase$_.ConfigExtensionUpdate","Baza: genişlənmənin dəyişməsi"},{"_$InfoBase$_.SetPredefinedDataUpdate","Baza: əvvəlcədən təyin edilmişlərin yenilənməsi"},
            {"_$InfoBase$_.DumpIB","Baza: .dt yükləmə"},{"_$InfoBase$_.RestoreIB","Baza: .dt-dən bərpa"},
            {"_$InfoBase$_.SecondFactorAuthTemplateUpdate","Baza: ikifaktorlu giriş"},{"_$InfoBase$_.ParametersUpdate","Baza: parametrlərin dəyişməsi"},
            {"_$InfoBase$_.RegionalSettingsUpdate","Baza: regional parametrlər"},
            {"_$Job$_.Start","Fon tapşırığı: başlanğıc"},{"_$Job$_.Finish","Fon tapşırığı: bitmə"},{"_$Job$_.Fail","Fon tapşırığı: xəta"},
            {"_$Job$_.Cancel","Fon tapşırığı: ləğv"},{"_$Job$_.Terminate","Fon tapşırığı: dayandırılma"},
            {"_$User$_.New","İstifadəçi: yaradılma"},{"_$User$_.Update","İstifadəçi: dəyişmə"},{"_$User$_.Delete","İstifadəçi: silinmə"},
            {"_$User$_.NewError","İstifadəçi: yaratma xətası"},{"_$User$_.UpdateError","İstifadəçi: dəyişmə xətası"},
            {"_$Transaction$_.Begin","Tranzaksiya: başlanğıc"},{"_$Transaction$_.Commit","Tranzaksiya: təsdiq"},{"_$Transaction$_.Rollback","Tranzaksiya: ləğv"},
            {"_$PerformError$_","İcra xətası"},{"_$Access$_.Access","Giriş: icazə"},{"_$Access$_.AccessDenied","Giriş: qadağan"},
            {"_$OpenIDProvider$_.PositiveAssertion","OpenID: təsdiq"},{"_$OpenIDProvider$_.NegativeAssertion","OpenID: rədd"}
        };
    }
}
