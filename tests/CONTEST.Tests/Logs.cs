/*
 * Supplies the sample logs and shared helpers. It makes a fresh temporary folder per test and
 * writes logs in code page 1251. It reads logs in a given order into a ContestDataSet configured
 * from the Contest.xsd beside the test binaries, and waits on a condition while pumping window
 * messages.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CONTEST.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CONTEST.Tests
{
    // Three stations that worked each other: SP1ABC worked SP2XYZ twice (the second a dupe)
    // and SP3QQQ; SP2XYZ logged SP3QQQ, who did not log SP2XYZ.
    internal static class Logs
    {
        public static readonly string Xsd = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Contest.xsd");

        /// <summary>
        /// After the band, mode, date and time, each QSO line holds the own call, RST and sent
        /// number, then the worked call, RST and received number.
        /// </summary>
        public static readonly string[] SP1ABC =
        {
            "START-OF-LOG: 3.0",
            "CALLSIGN: SP1ABC",
            "QSO: 14000 CW 2009-05-30 0002 SP1ABC        599 001    SP2XYZ        599 002",
            "QSO:  7000 CW 2009-05-30 0010 SP1ABC        599 002    SP3QQQ        599 005",
            "QSO: 14000 CW 2009-05-30 0020 SP1ABC        599 003    SP2XYZ        599 007",
            "END-OF-LOG:"
        };

        public static readonly string[] SP2XYZ =
        {
            "START-OF-LOG: 3.0",
            "CALLSIGN: SP2XYZ",
            "QSO: 14000 CW 2009-05-30 0002 SP2XYZ        599 002    SP1ABC        599 001",
            "QSO: 14000 CW 2009-05-30 0030 SP2XYZ        599 003    SP3QQQ        599 009",
            "END-OF-LOG:"
        };

        public static readonly string[] SP3QQQ =
        {
            "START-OF-LOG: 3.0",
            "CALLSIGN: SP3QQQ",
            "QSO:  7000 CW 2009-05-30 0010 SP3QQQ        599 005    SP1ABC        599 002",
            "END-OF-LOG:"
        };

        public static string Folder()
        {
            // A new GUID name on every call, so no two tests share log or output files.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string Write(string folder, string call, string[] lines)
        {
            var file = Path.Combine(folder, call + ".log");
            // Written in windows-1251; reading must use a matching code page for non-ASCII text,
            // though these lines are plain ASCII.
            File.WriteAllLines(file, lines, Encoding.GetEncoding("windows-1251"));
            return file;
        }

        // Reads the logs in the given order, as the logs folder hands them to the loader.
        public static ContestDataSet Read(string folder, params string[] calls)
        {
            var rules = new CalcPropertyContainer { XsdFile = Xsd };
            var data = new ContestDataSet { XsdSchema = rules.XsdSchema, DupeTime = rules.DupeTime };
            foreach (var call in calls)
            {
                // Any name other than SP1ABC or SP2XYZ gets the SP3QQQ lines.
                var lines = call == "SP1ABC" ? SP1ABC : call == "SP2XYZ" ? SP2XYZ : SP3QQQ;
                // Logs are read one at a time in the order given, each through a freshly built
                // mapper.
                data.ReadLog(Write(folder, call, lines), rules.GetMapper(), Encoding.GetEncoding(rules.CodePage));
            }

            return data;
        }

        public static void WaitFor(Func<bool> done)
        {
            // Polls for up to 20 seconds. DoEvents lets queued window messages run between checks,
            // and the final assert fails the test on timeout.
            var end = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }

            Assert.True(done());
        }
    }
}
