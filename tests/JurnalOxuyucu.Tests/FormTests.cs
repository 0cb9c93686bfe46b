using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObleRio.JurnalOxuyucu;
using Xunit;

namespace ObleRio.Tests
{
    public class FormTests
    {
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        [Fact]
        public void Form_reads_the_log_of_an_infobase_folder_into_the_grid()
        {
            using (var f = new JurnalForm())
            {
                f.Show();
                All(f).OfType<TextBox>().Single().Text = ReaderTests.WriteLog();
                All(f).OfType<Button>().Single(b => b.Text == "Jurnalı oxu").PerformClick();
                var grid = All(f).OfType<DataGridView>().Single();
                Assert.Equal(3, grid.Rows.Count);
                Assert.Equal("Admin", grid.Rows[0].Cells[2].Value);
                Assert.Equal("Qeyd sayı: 3", f.Status);
            }
        }
    }
}
