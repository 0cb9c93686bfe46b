/*
 * Tests ParseBraces directly, and tests EventLogReader against a log written to a fresh temporary
 * folder. Test parallelization is switched off for the whole assembly, so these tests and the form
 * tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ObleRio.EpfBaxici;
using ObleRio.JurnalOxuyucu;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObleRio.Tests
{
    public class ReaderTests
    {
        /// <summary>
        /// Every file that WriteLog writes starts with this header, and its entries follow the
        /// empty line.
        /// </summary>
        const string Head = "1CV8LOG(ver 2.0)\n7c6b7cd8-0000-0000-0000-000000000000\n\n";

        // Bazanın qovluğu: içində 1Cv8Log, lüğət və başlanğıc vaxtı ilə adlanan iki .lgp.
        // İkinci faylın qeydi faylın adından əvvəlki vaxtdadır ki, adla atlanması görünsün.
        internal static string WriteLog()
        {
            // An "N"-format GUID gives a new folder on every call, so each test reads its own
            // files; nothing deletes them afterwards.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), dir = Path.Combine(root, "1Cv8Log");
            Directory.CreateDirectory(dir);
            // Each entry's first number selects a table, and its last number is the id that
            // records refer to. The Load test shows this: app id 1 ("1CV8C") comes back as "Nazik
            // kliyent", while id 2 ("MyApp") is returned unchanged.
            File.WriteAllText(Path.Combine(dir, "1Cv8.lgf"), Head +
                "{1,a1a1a1a1-0000-0000-0000-000000000001,\"Admin\",1},\n{2,\"PC-1\",1},\n{3,\"1CV8C\",1},\n{3,\"MyApp\",2},\n" +
                "{4,\"_$Data$_.Post\",1},\n{4,\"_$Job$_.Retry\",2},\n{5,b2b2b2b2-0000-0000-0000-000000000001,\"Sənəd.Qaimə\",1},\n" +
                "{5,b2b2b2b2-0000-0000-0000-000000000002,\"Sənəd.Hesab\",2},\n{6,\"srv\",1},\n");
            // The first record uses user 1, app 1, event 1, metadata 1, transaction C and severity
            // I, and has presentation "Təqdimat". The second uses user 9, which the dictionary
            // lacks, app 2, event 2, metadata list {2,1,2} and an empty presentation, so its Data
            // falls back to "məlumat 2".
            File.WriteAllText(Path.Combine(dir, "20240101000000.lgp"), Head +
                "{20240101100000,C,\n{0,0},1,1,1,5,1,I,\"Şərh, \"\"dırnaq\"\" {x}\",1,{\"S\",\"məlumat\"},\"Təqdimat\",1,1,0,7,0,\n{0}\n},\n" +
                "{20240101110000,N,\n{0,0},9,1,2,6,2,E,\"\",{2,1,2},{\"S\",\"məlumat 2\"},\"\",1,1,0,8,0,\n{0}\n}");
            // This record is dated 01.01 12:00, but it sits in the file named for 02.01.
            File.WriteAllText(Path.Combine(dir, "20240102000000.lgp"), Head +
                "{20240101120000,R,\n{0,0},1,1,1,5,1,W,\"\",1,{\"U\"},\"\",1,1,0,9,0,\n{0}\n},\n");
            return root;
        }

        [Fact]
        public void ParseBraces_reads_lists_quoted_strings_and_tokens()
        {
            // The input covers spaces around tokens; a quoted string holding doubled quotes, a
            // comma, braces and a newline; an empty list; and a trailing comma. After that last
            // comma, Skip reaches '}' and the loop ends, so there are 4 items rather than 5.
            var l = (List<object>)V8.ParseBraces("{ a ,\"b \"\"q\"\", {c}\n\" ,{ {} ,x },\n 7 ,}");
            Assert.Equal(4, l.Count);
            Assert.Equal("a", l[0]);
            Assert.Equal("b \"q\", {c}\n", ((V8Str)l[1]).Value);
            var inner = (List<object>)l[2];
            // "{}" gives an empty list because the first Skip after '{' already finds '}'.
            Assert.Empty((List<object>)inner[0]);
            Assert.Equal("x", inner[1]);
            Assert.Equal("7", l[3]);
        }

        [Fact]
        public void Load_names_fields_from_dictionary_and_tables()
        {
            // Null bounds and a null status callback.
            var recs = EventLogReader.Load(Path.Combine(WriteLog(), "1Cv8Log"), null, null, null);
            Assert.Equal(3, recs.Count);
            var a = recs[0];
            Assert.Equal(new DateTime(2024, 1, 1, 10, 0, 0), a.Date);
            Assert.Equal(new[] { "Admin", "PC-1", "Nazik kliyent", "Məlumat: keçirilmə", "Məlumat", "Təsdiqlənib", "Sənəd.Qaimə", "Şərh, \"dırnaq\" {x}", "Təqdimat" },
                new[] { a.User, a.Computer, a.App, a.Event, a.Severity, a.Trans, a.Metadata, a.Comment, a.Data });
            Assert.Equal(7, a.Session);
            Assert.Equal(5, a.Connection);
            // Naməlum istifadəçi, naməlum tətbiq, siyahıdan kənar hadisə, siyahı şəklində metadata, təqdimatsız məlumat.
            var b = recs[1];
            Assert.Equal(new[] { "(istifadəçisiz)", "MyApp", "Job: Retry", "_$Job$_.Retry", "Xəta", "", "Sənəd.Qaimə, Sənəd.Hesab", "məlumat 2" },
                new[] { b.User, b.App, b.Event, b.EventRaw, b.Severity, b.Trans, b.Metadata, b.Data });
            Assert.Equal(new[] { "Xəbərdarlıq", "Ləğv edilib", "" }, new[] { recs[2].Severity, recs[2].Trans, recs[2].Data });
        }

        [Fact]
        public void Load_keeps_range_and_skips_files_named_after_to()
        {
            // The range 10:30 to 23:59:59 on 01.01 keeps the 11:00 record. The 12:00 record falls
            // inside the range, but its file is named 20240102000000, after the upper bound, and
            // the test expects it to be missing.
            var recs = EventLogReader.Load(Path.Combine(WriteLog(), "1Cv8Log"), new DateTime(2024, 1, 1, 10, 30, 0), new DateTime(2024, 1, 1, 23, 59, 59), null);
            Assert.Equal(new DateTime(2024, 1, 1, 11, 0, 0), Assert.Single(recs).Date);
        }

        [Fact]
        public void FindLogDir_and_sqlite_folder()
        {
            string root = WriteLog(), dir = Path.Combine(root, "1Cv8Log"), empty = Path.Combine(root, "boş");
            Directory.CreateDirectory(empty);
            // Both the infobase root and the 1Cv8Log folder itself resolve to the same folder.
            Assert.Equal(dir, EventLogReader.FindLogDir(root));
            Assert.Equal(dir, EventLogReader.FindLogDir(dir));
            Assert.Null(EventLogReader.FindLogDir(empty));
            Assert.Null(EventLogReader.FindLogDir(""));
            // An empty 1Cv8.lgd is enough for Load to throw; the form shows that exception as an
            // information message.
            File.WriteAllText(Path.Combine(empty, "1Cv8.lgd"), "");
            Assert.Throws<NotSupportedException>(() => EventLogReader.Load(empty, null, null, null));
        }
    }
}
