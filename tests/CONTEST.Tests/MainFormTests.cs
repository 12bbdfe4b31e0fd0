/*
 * Drives MainForm as a user would. The tests start from the toolbar's first state, open the
 * configuration, watch a folder holding the three sample logs and wait until all six QSOs show.
 * They then check rule edits, rechecking, saving the configuration and the checked logs, Excel
 * export and the coloured log view.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CONTEST.Model;
using Infragistics.Win.UltraWinGrid;
using MiniExcelLibs;
using Xunit;

namespace CONTEST.Tests
{
    public class MainFormTests
    {
        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches child controls at any depth by name; the [0] throws if no control has that
            // name.
            return (T)form.Controls.Find(name, true)[0];
        }

        // Starts the program, opens the shipped configuration and chooses a folder with the three logs.
        private static MainForm Started(string folder)
        {
            // The logs are written before the folder is watched, so the watcher finds all three.
            // The 6 awaited rows are 3 + 2 + 1 QSOs.
            Logs.Write(folder, "SP2XYZ", Logs.SP2XYZ);
            Logs.Write(folder, "SP1ABC", Logs.SP1ABC);
            Logs.Write(folder, "SP3QQQ", Logs.SP3QQQ);
            var form = new MainForm();
            form.Show();
            form.OpenConfiguration(Logs.Xsd);
            form.WatchFolder(folder);
            Logs.WaitFor(() => Find<UltraGrid>(form, "qsoGrid").Rows.Count == 6);
            return form;
        }

        private static string[] Column(UltraGrid grid, string key)
        {
            // Reads one grid column as text, taking each row's cell by its key.
            return grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[key].Value.ToString()).ToArray();
        }

        [Fact]
        public void TheMainWindowStartsWithItsToolbar()
        {
            using (var form = new MainForm())
            {
                form.Show();
                var buttons = Find<ToolStrip>(form, "toolStrip").Items.Cast<ToolStripItem>().ToList();

                Assert.Equal(8, buttons.Count);
                // Seven of eight, because View log has no image. Before a configuration is open,
                // only Open configuration is enabled.
                Assert.Equal(7, buttons.Count(b => b.Image != null));
                Assert.Equal(new[] { "Open configuration" }, buttons.Where(b => b.Enabled).Select(b => b.Text));
            }
        }

        [Fact]
        public void TheLogsFolderShowsEveryQsoWithItsStatus()
        {
            using (var form = Started(Logs.Folder()))
            {
                var statuses = Column(Find<UltraGrid>(form, "qsoGrid"), "Status");

                // The two marked QSOs are SP1ABC 003, a dupe, and SP2XYZ 003, which is not
                // confirmed.
                Assert.Equal(4, statuses.Count(s => s == string.Empty));
                Assert.Equal(2, statuses.Count(s => s != string.Empty));
            }
        }

        [Fact]
        public void ARuleEditReachesTheQsosAndABadOneIsMarked()
        {
            using (var form = Started(Logs.Folder()))
            {
                var rules = (CalcPropertyContainer)Find<UltraGrid>(form, "rulesGrid").DataSource;
                var status = rules.Select("Column = 'Status'")[0];

                // Setting the Status rule's expression reaches the calculated Status column
                // through MainForm, so every QSO at once shows X.
                status["Expression"] = "'X'";
                Assert.All(Column(Find<UltraGrid>(form, "qsoGrid"), "Status"), s => Assert.Equal("X", s));

                // An unparsable expression is flagged on the rule row, and the QSOs keep the last
                // good value.
                status["Expression"] = "IIF(";
                Assert.NotEmpty(status.GetColumnError("Expression"));
                Assert.All(Column(Find<UltraGrid>(form, "qsoGrid"), "Status"), s => Assert.Equal("X", s));
            }
        }

        [Fact]
        public void CheckReadsTheLogsAgainWithTheCurrentRules()
        {
            using (var form = Started(Logs.Folder()))
            {
                var rules = (CalcPropertyContainer)Find<UltraGrid>(form, "rulesGrid").DataSource;
                // Moving Mode to field 1 makes it pick up the band, but only once Check reads the
                // logs again into a fresh data set.
                rules.Select("Column = 'Mode'")[0]["Position"] = 1;

                form.Check();

                Logs.WaitFor(() => Find<UltraGrid>(form, "qsoGrid").Rows.Count == 6);
                Assert.Contains("7000", Column(Find<UltraGrid>(form, "qsoGrid"), "Mode"));
            }
        }

        [Fact]
        public void TheConfigurationIsSavedWithItsEdits()
        {
            var file = Path.Combine(Logs.Folder(), "Copy.xsd");
            using (var form = new MainForm())
            {
                form.OpenConfiguration(Logs.Xsd);
                var rules = (CalcPropertyContainer)Find<UltraGrid>(form, "rulesGrid").DataSource;
                rules.Select("Column = 'Call'")[0]["Position"] = 9;
                // After saving, DupeTime is read back from this DupeRule expression.
                rules.Select("Column = 'DupeRule'")[0]["Expression"] = "45";

                form.SaveConfiguration(file);
            }

            var saved = new CalcPropertyContainer { XsdFile = file };
            Assert.Equal(9, saved.Select("Column = 'Call'")[0]["Position"]);
            Assert.Equal(45, saved.DupeTime);
        }

        [Fact]
        public void CheckedLogsAreSavedOneAFile()
        {
            var folder = Logs.Folder();
            using (var form = Started(folder))
            {
                // The checked logs go into the folder that holds the logs, one .chk file per log.
                form.SaveLogs(folder);
            }

            var chk = File.ReadAllLines(Path.Combine(folder, "SP1ABC.chk"));
            Assert.Equal(new[] { "START-OF-LOG: 3.0", "CALLSIGN: SP1ABC" }, chk.Take(2));
            // The fields are joined by tabs without the RST values, and the line ends in a tab.
            Assert.Equal("QSO: \t14000\tCW\t2009-05-30 0002\tSP1ABC\t001\tSP2XYZ\t002\t", chk[2]);
            Assert.Equal(3, chk.Count(l => l.StartsWith("QSO:")));
            Assert.Equal("END-OF-LOG:", chk.Last());
            Assert.Equal(3, Directory.GetFiles(folder, "*.chk").Length);
        }

        [Fact]
        public void TheQsosAreExportedToExcel()
        {
            var file = Path.Combine(Logs.Folder(), "Qso.xlsx");
            using (var form = Started(Logs.Folder()))
            {
                form.Export(file);
            }

            var rows = MiniExcel.Query(file, useHeaderRow: true).Cast<System.Collections.Generic.IDictionary<string, object>>().ToList();
            // One spreadsheet row per QSO, with the first row used as column headers.
            Assert.Equal(6, rows.Count);
            Assert.Equal(3, rows.Count(r => (string)r["OwnCall"] == "SP1ABC"));
        }

        [Fact]
        public void TheLogViewColoursEachQsoByItsStatus()
        {
            using (var form = Started(Logs.Folder()))
            {
                form.ViewLog();

                // ViewLog shows its form as owned by the main form, and the grid is that form's
                // first control.
                var grid = (UltraGrid)form.OwnedForms.Single().Controls[0];
                foreach (DataGridViewRow row in grid.Rows)
                {
                    var status = (string)row.Cells["Status"].Value;
                    // P rows are violet, N rows are red, and every other row keeps the default
                    // colour.
                    Assert.Equal(status == "P" ? Color.Violet : status == "N" ? Color.Red : Color.Empty, row.DefaultCellStyle.BackColor);
                }

                Assert.Contains(grid.Rows.Cast<DataGridViewRow>(), r => r.DefaultCellStyle.BackColor == Color.Red);
                // CorrId is hidden, and Time is formatted as hours and minutes.
                Assert.False(grid.Columns["CorrId"].Visible);
                Assert.Contains("00:02", grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Time"].FormattedValue));
            }
        }
    }
}
