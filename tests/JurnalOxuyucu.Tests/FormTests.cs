/*
 * UI tests. One test drives a real JurnalForm in process against a log written by
 * ReaderTests.WriteLog. The other launches the built executable under mono in screenshot mode and
 * compares the sizes of the saved images.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObleRio.JurnalOxuyucu;
using Xunit;

namespace ObleRio.Tests
{
    public class FormTests
    {
        /// <summary>
        /// Flattens the control tree depth-first, each parent before its children, so lookups also
        /// find controls nested inside panels such as the toolbar.
        /// </summary>
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        [Fact]
        public void Form_reads_the_log_of_an_infobase_folder_into_the_grid()
        {
            using (var f = new JurnalForm())
            {
                f.Show();
                // Single() also asserts there is exactly one TextBox. WriteLog returns the
                // infobase root rather than 1Cv8Log, so the lookup from the root is exercised.
                All(f).OfType<TextBox>().Single().Text = ReaderTests.WriteLog();
                All(f).OfType<Button>().Single(b => b.Text == "Jurnalı oxu").PerformClick();
                var grid = All(f).OfType<DataGridView>().Single();
                // AllowUserToAddRows is false, so there is no placeholder row and Rows.Count
                // equals the number of records.
                Assert.Equal(3, grid.Rows.Count);
                // Cell 2 is the İstifadəçi column.
                Assert.Equal("Admin", grid.Rows[0].Cells[2].Value);
                Assert.Equal("Qeyd sayı: 3", f.Status);
            }
        }

        // Proqramın özü --kyshot ilə işə düşür, PNG yazıb özü çıxır.
        static Size Shot(params string[] args)
        {
            // A random name keeps separate runs from overwriting each other's image.
            string png = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            // xunit assembliyaları kölgə qovluğuna köçürür; exe və libdwmapi.so əsl bin qovluğundadır.
            var exe = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "JurnalOxuyucu.exe");
            using (var p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --kyshot=" + png + " " + string.Join(" ", args)) { UseShellExecute = false }))
            {
                bool exited = p.WaitForExit(60000);
                // The process is killed before the assertion, so a hung process is not left
                // running after the test fails.
                if (!exited) p.Kill();
                Assert.True(exited);
            }
            // Disposing the bitmap releases its lock on the file.
            using (var bmp = new Bitmap(png)) return bmp.Size;
        }

        [Fact]
        public void Screenshot_mode_saves_main_window_then_about_dialog()
        {
            Size main = Shot(), about = Shot("--kyabout");
            Assert.Equal(new Size(1200, 780), main);
            Assert.True(about.Width < main.Width && about.Height < main.Height);
        }
    }
}
