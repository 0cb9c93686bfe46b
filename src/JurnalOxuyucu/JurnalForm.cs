/*
 * Shows a window where the user picks an infobase or log folder and an optional date range, then
 * fills a read-only grid with the records that EventLogReader.Load returns. Main sets up visual
 * styles and runs the form. The "Jurnalı oxu" button calls ReadLog. ReadLog first resolves the
 * folder through FindLogDir, falls back to the typed path when IsSqlite accepts it, and warns when
 * neither gives a folder. Load gets nullable bounds from the pickers and a callback that sets
 * Status. A NotSupportedException from Load is shown as an information message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObleRio.JurnalOxuyucu
{
    static class Program
    {
        /// <summary>
        /// Windows Forms and modal dialogs such as FolderBrowserDialog need a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must run before the first window is created, so it comes before
            // Application.Run.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new JurnalForm());
        }
    }

    // Əsas pəncərə: qovluq və tarix aralığı seçilir, jurnal cədvəldə göstərilir.
    public class JurnalForm : KyForm
    {
        readonly TextBox _folder = new TextBox { Width = 380, Margin = new Padding(3, 5, 3, 3) };
        /// <summary>
        /// Both pickers start unchecked, so by default neither end of the range is applied.
        /// </summary>
        readonly DateTimePicker _from = Picker(), _to = Picker();
        readonly DataGridView _grid = new DataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect, BackgroundColor = Color.White, BorderStyle = BorderStyle.None
        };

        public JurnalForm() : base("Jurnal oxuyucu", "1C qeydiyyat jurnalına baxış (1Cv8Log: .lgf + .lgp)",
            "1C:Müəssisə bazasının köhnə mətn formatındakı qeydiyyat jurnalını (1Cv8Log qovluğu: 1Cv8.lgf lüğəti və .lgp faylları) oxuyur və qeydləri cədvəldə göstərir. Bazanın qovluğunu və ya 1Cv8Log qovluğunu seçin, istəsəniz tarix aralığını verin.")
        {
            // Date sütunu DateTime saxlayır ki, sıralama tarixlə getsin.
            foreach (var c in new[] { "Tarix", "Səviyyə", "İstifadəçi", "Kompüter", "Tətbiq", "Hadisə", "Metadata", "Şərh", "Məlumat", "Tranzaksiya", "Seans", "Bağlantı" })
                _grid.Columns.Add(c, c);
            // Column 0 receives r.Date as a DateTime, so this format controls its display. The
            // other eleven columns are filled in the order of Rows.Add in ReadLog, so the names
            // above must keep that order.
            _grid.Columns[0].DefaultCellStyle.Format = "dd.MM.yyyy HH:mm:ss";
            _grid.Columns[0].Width = 140;
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = true, Padding = new Padding(0, 0, 0, 8) };
            bar.Controls.AddRange(new Control[]
            {
                Caption("Qovluq:"), _folder, Ky.Btn("Seç…", false, (s, e) => Browse()),
                Caption("Başlanğıc:"), _from, Caption("Son:"), _to, Ky.Btn("Jurnalı oxu", true, (s, e) => ReadLog())
            });
            // Fill əvvəl, Top sonra əlavə olunur ki, cədvəl qalan yeri tutsun.
            Body.Controls.Add(_grid);
            Body.Controls.Add(bar);
        }

        static Label Caption(string t) => new Label { Text = t, AutoSize = true, Margin = new Padding(8, 8, 0, 0) };
        // Qutusu işarələnməmiş tarix sərhəd deyil.
        static DateTimePicker Picker() => new DateTimePicker
        {
            Format = DateTimePickerFormat.Custom, CustomFormat = "dd.MM.yyyy HH:mm:ss", ShowCheckBox = true, Checked = false,
            Value = DateTime.Today, Width = 190, Margin = new Padding(3, 5, 3, 3)
        };

        void Browse()
        {
            // SelectedPath starts from the current box text, so the dialog reopens at the last
            // folder. The box changes only when the user confirms with OK.
            using (var d = new FolderBrowserDialog { Description = "Bazanın və ya 1Cv8Log qovluğunu seçin", SelectedPath = _folder.Text })
                if (d.ShowDialog(this) == DialogResult.OK) _folder.Text = d.SelectedPath;
        }

        void ReadLog()
        {
            // The Length check below keeps an empty box from being passed to IsSqlite.
            string path = _folder.Text.Trim();
            // Yalnız 1Cv8.lgd olan qovluq da Load-a verilir ki, SQLite formatı barədə məlumat görünsün.
            string dir = EventLogReader.FindLogDir(path) ?? (path.Length > 0 && EventLogReader.IsSqlite(path) ? path : null);
            // Null means neither FindLogDir nor the SQLite check accepted the path.
            if (dir == null)
            {
                MessageBox.Show(this, "Göstərilən qovluqda qeydiyyat jurnalı (1Cv8.lgf) tapılmadı.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                // An unchecked picker becomes null, leaving that side open. For example, with only
                // _to checked at 01.01.2024 23:59:59, the call is Load(dir, null, that time,
                // callback).
                var recs = EventLogReader.Load(dir, _from.Checked ? _from.Value : (DateTime?)null, _to.Checked ? _to.Value : (DateTime?)null, s => Status = s);
                // Rows are cleared only after Load returns, so if it throws, the previous rows
                // stay visible.
                _grid.Rows.Clear();
                foreach (var r in recs)
                    _grid.Rows.Add(r.Date, r.Severity, r.User, r.Computer, r.App, r.Event, r.Metadata, r.Comment, r.Data, r.Trans, r.Session, r.Connection);
                // This overwrites any progress text the callback set during loading with the final
                // count.
                Status = "Qeyd sayı: " + recs.Count;
            }
            catch (NotSupportedException ex)
            {
                // Only NotSupportedException is caught here, which is the exception the tests
                // expect for a folder that holds just 1Cv8.lgd. Any other exception from Load
                // propagates.
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
