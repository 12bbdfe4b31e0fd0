/*
 * Tests three helpers one by one. InputFileConfig reads an XML settings file, and FolderWatcher
 * reports matching files without overlapping two reads. DataTableProxy holds list-change notices
 * back during an update until Flush.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CONTEST.Model.Config;
using CONTEST.Utilities;
using Utilities;
using Xunit;

namespace CONTEST.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void InputFileConfigGivesTheColumnOfEachQsoField()
        {
            var file = Path.Combine(Logs.Folder(), "Input.xml");
            File.WriteAllText(file, "<InputFileConfig><CodePage>1250</CodePage><Properties>" +
                "<ColumnIndex><Column>Mode</Column><Index>4</Index></ColumnIndex>" +
                "<ColumnIndex><Column>Call</Column><Index>8</Index></ColumnIndex>" +
                "</Properties></InputFileConfig>");

            var config = InputFileConfig.Read(file);

            Assert.Equal(1250, config.CodePage);
            // One slot per QSO field: only Mode (slot 1) and Call (slot 6) are given, and the rest
            // stay 0.
            Assert.Equal(new[] { 0, 4, 0, 0, 0, 0, 8, 0, 0 }, config.PropertiesIndex);
        }

        [Fact]
        public void FolderWatcherReportsTheFilesWithItsExtension()
        {
            var folder = Logs.Folder();
            // The upper-case .LOG is still reported under the extension .log, while notes.txt
            // never is.
            File.WriteAllText(Path.Combine(folder, "SP1ABC.LOG"), string.Empty);
            File.WriteAllText(Path.Combine(folder, "notes.txt"), string.Empty);
            var reported = new List<string>();
            var reading = 0;
            var most = 0;
            var gate = new ManualResetEvent(false);
            var watcher = new FolderWatcher { FolderPath = folder, Extension = ".log" };
            // The handler blocks on gate. reading counts the handlers running at once, and most
            // keeps the highest count seen.
            watcher.OnFileChanged += name =>
            {
                lock (reported) { reported.Add(name); most = System.Math.Max(most, ++reading); }
                gate.WaitOne();
                lock (reported) { reading--; }
            };

            watcher.Run = true;
            Logs.WaitFor(() => { lock (reported) { return reported.Count > 0; } });
            // The 300 ms pause gives a second read the time to overlap. most staying 1 shows that
            // it waits for the first read to finish.
            watcher.Run = true; // Check, while a log is still being read
            Thread.Sleep(300);
            gate.Set();
            Logs.WaitFor(() => { lock (reported) { return reported.Count > 1; } });
            // Leaves time for any extra report before the watcher stops: exactly two reports, one
            // per Run, are expected.
            Thread.Sleep(200);
            watcher.Run = false;

            Assert.Equal(1, most);
            Assert.Equal(new[] { Path.Combine(folder, "SP1ABC.LOG"), Path.Combine(folder, "SP1ABC.LOG") }, reported);
        }

        [Fact]
        public void DataTableProxyHoldsChangesWhileUpdatingUntilFlush()
        {
            var table = new DataTable();
            table.Columns.Add("Call");
            table.Rows.Add("SP1ABC");
            using (var control = new Control())
            {
                var proxy = new DataTableProxy(table.DefaultView, control);
                var changes = new List<ListChangedType>();
                proxy.ListChanged += (s, e) => changes.Add(e.ListChangedType);

                // While updating, the table changes raise no notices, and the proxy still lists
                // only the first row.
                proxy.IsUpdating = true;
                table.Rows.Add("SP2XYZ");
                table.Rows[0]["Call"] = "SP3QQQ";
                Assert.Empty(changes);
                Assert.Single(proxy);

                proxy.IsUpdating = false;
                proxy.Flush();
                // Flush replays the held changes in the order they happened, and each item is the
                // row's values as an object array.
                Assert.Equal(new[] { ListChangedType.ItemAdded, ListChangedType.ItemChanged }, changes.ToArray());
                Assert.Equal(new object[] { "SP3QQQ" }, proxy[0]);
                Assert.Equal(new object[] { "SP2XYZ" }, proxy[1]);

                // With updating off, the deleted row drops out of the proxy at once, and the
                // modified row stays.
                table.AcceptChanges();
                table.Rows[1]["Call"] = "SP4AAA";
                table.Rows[0].Delete();
                Assert.Equal(DataRowState.Modified, table.Rows[1].RowState);
                Assert.Equal(new object[] { "SP4AAA" }, proxy.Single());
            }
        }
    }
}
