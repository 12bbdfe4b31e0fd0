/*
 * Reads the sample logs through ContestDataSet and checks several things. These are the parsed
 * fields, the confirmation and dupe marks between logs, and which rows are replaced when a log is
 * read again or the schema is set. The file also checks how CsvDataReader takes a field for each
 * rule type.
 */
using System;
using System.Data;
using System.IO;
using CONTEST.Model;
using CONTEST.Utilities;
using Xunit;

namespace CONTEST.Tests
{
    public class ContestDataSetTests
    {
        private static DataRow Qso(ContestDataSet data, string ownCall, string sentNumber)
        {
            // Picks a QSO by its log owner and sent number; the [0] throws when nothing matches,
            // which fails the test.
            return data.Tables["Qso"].Select(string.Format("OwnCall = '{0}' AND SNum = '{1}'", ownCall, sentNumber))[0];
        }

        [Fact]
        public void ReadingPutsEachFieldInItsColumn()
        {
            var data = Logs.Read(Logs.Folder(), "SP1ABC");

            Assert.Equal(3, data.Tables["Qso"].Rows.Count);
            var qso = Qso(data, "SP1ABC", "003");
            Assert.Equal("14000", qso["Band"]);
            Assert.Equal("CW", qso["Mode"]);
            Assert.Equal(new DateTime(2009, 5, 30, 0, 20, 0), qso["Time"]);
            Assert.Equal("SP2XYZ", qso["Call"]);
            Assert.Equal("007", qso["RNum"]);
            // 18 matches the minutes between this QSO at 00:20 and the log's first QSO at 00:02.
            Assert.Equal(18, qso["TimeM"]);
        }

        [Fact]
        public void AQsoFoundInTheOtherLogIsConfirmedBothWays()
        {
            // SP1ABC 002 and SP3QQQ 005 record the same contact from both ends. SP2XYZ 003 names
            // SP3QQQ, whose log has no QSO with SP2XYZ, so it is marked N.
            var data = Logs.Read(Logs.Folder(), "SP1ABC", "SP3QQQ", "SP2XYZ");

            var mine = Qso(data, "SP1ABC", "002");
            var theirs = Qso(data, "SP3QQQ", "005");
            Assert.Equal(theirs["Id"], mine["CorrId"]);
            Assert.Equal(mine["Id"], theirs["CorrId"]);
            Assert.Equal(string.Empty, mine["Status"]);
            Assert.Equal("N", Qso(data, "SP2XYZ", "003")["Status"]);
        }

        [Fact]
        public void TheLaterQsoWithTheSameCallIsADupe()
        {
            // SP1ABC 001 and 003 both work SP2XYZ on 14000 CW, 18 minutes apart. The later QSO
            // points at the earlier one through DupeId and is marked P.
            var data = Logs.Read(Logs.Folder(), "SP2XYZ", "SP1ABC");

            var first = Qso(data, "SP1ABC", "001");
            var dupe = Qso(data, "SP1ABC", "003");
            Assert.Equal(string.Empty, first["Status"]);
            Assert.Equal(first["Id"], dupe["DupeId"]);
            Assert.Equal("P", dupe["Status"]);
        }

        [Fact]
        public void AChangedLogReadAgainReplacesItsRows()
        {
            var folder = Logs.Folder();
            var data = Logs.Read(folder, "SP2XYZ", "SP1ABC");
            var rules = new CalcPropertyContainer { XsdFile = Logs.Xsd };
            var changed = (string[])Logs.SP1ABC.Clone();
            // Index 4 is the third QSO line, and its time 0020 becomes 0025.
            changed[4] = changed[4].Replace("0020", "0025");

            data.ReadLog(Logs.Write(folder, "SP1ABC", changed), rules.GetMapper(), System.Text.Encoding.GetEncoding(rules.CodePage));

            // Two SP2XYZ rows plus three SP1ABC rows: the first read's SP1ABC rows are gone rather
            // than kept beside the new ones. The link from SP2XYZ 002 now holds the new row's Id.
            Assert.Equal(5, data.Tables["Qso"].Rows.Count);
            Assert.Equal(new DateTime(2009, 5, 30, 0, 25, 0), Qso(data, "SP1ABC", "003")["Time"]);
            Assert.Equal(Qso(data, "SP1ABC", "001")["Id"], Qso(data, "SP2XYZ", "002")["CorrId"]);
            Assert.Equal(string.Empty, Qso(data, "SP2XYZ", "002")["Status"]);
        }

        [Fact]
        public void ANewSchemaStartsTheCheckAfresh()
        {
            var folder = Logs.Folder();
            var data = Logs.Read(folder, "SP1ABC");
            var rules = new CalcPropertyContainer { XsdFile = Logs.Xsd };

            // Assigning the schema drops the three rows already read, so only the 1 + 3 rows read
            // afterwards remain. SP3QQQ, now read first, gets TimeM 0.
            data.XsdSchema = rules.XsdSchema;
            data.ReadLog(Logs.Write(folder, "SP3QQQ", Logs.SP3QQQ), rules.GetMapper(), System.Text.Encoding.GetEncoding(rules.CodePage));
            data.ReadLog(Logs.Write(folder, "SP1ABC", Logs.SP1ABC), rules.GetMapper(), System.Text.Encoding.GetEncoding(rules.CodePage));

            Assert.Equal(4, data.Tables["Qso"].Rows.Count);
            Assert.Equal(0, Qso(data, "SP3QQQ", "005")["TimeM"]);
            Assert.Equal(string.Empty, Qso(data, "SP1ABC", "002")["Status"]);
        }

        [Fact]
        public void ATypeChangeMovesTheRuleBetweenRegexAndCalculated()
        {
            var rules = new CalcPropertyContainer { XsdFile = Logs.Xsd };
            var time = rules.Select("Column = 'Time'")[0];
            var pattern = time["Expression"];

            // Type and Expression change inside one edit, so the row is committed with the new
            // pair together.
            time.BeginEdit();
            time["Type"] = (int)CalcProperty.Types.Calculated;
            time["Expression"] = "Convert('2009-05-30 12:00', 'System.DateTime')";
            time.EndEdit();
            Assert.False(time.HasErrors);
            // A Calculated rule becomes the DataColumn expression in a data set built from the
            // schema.
            Assert.Equal(time["Expression"], new ContestDataSet { XsdSchema = rules.XsdSchema }.Tables["Qso"].Columns["Time"].Expression);

            time.BeginEdit();
            time["Type"] = (int)CalcProperty.Types.RegexByName;
            time["Expression"] = pattern;
            time.EndEdit();
            var data = new ContestDataSet { XsdSchema = rules.XsdSchema };
            data.ReadLog(Logs.Write(Logs.Folder(), "SP3QQQ", Logs.SP3QQQ), rules.GetMapper(), System.Text.Encoding.GetEncoding(rules.CodePage));
            // Back on RegexByName with the original pattern, Time is parsed from the log again:
            // SP3QQQ's QSO at 0010 gives 00:10.
            Assert.Equal(new DateTime(2009, 5, 30, 0, 10, 0), data.Tables["Qso"].Rows[0]["Time"]);
        }

        [Fact]
        public void CsvDataReaderTakesAValueByEachType()
        {
            var column = new DataTable().Columns.Add("Call");
            var p = new CalcProperty(column);
            var line = new CsvDataReader("QSO: 14000 CW  SP1ABC\tSP2XYZ\t599");

            p.Typ = CalcProperty.Types.Substring;
            // Characters 5 to 9 of the line are 14000. With Length 50 the substring runs past the
            // end, and the result is empty.
            p.Position = 5;
            p.Length = 5;
            Assert.Equal("14000", line.GetString(p));
            p.Length = 50;
            Assert.Equal(string.Empty, line.GetString(p));

            p.Typ = CalcProperty.Types.Space;
            p.Position = 3;
            // Runs of spaces count as one separator and tabs do not, so field 3 is everything
            // after CW.
            Assert.Equal("SP1ABC\tSP2XYZ\t599", line.GetString(p));

            p.Typ = CalcProperty.Types.Csv;
            p.Position = 1;
            // Csv fields are split on tabs, so field 1 is the part after the first tab.
            Assert.Equal("SP2XYZ", line.GetString(p));

            p.Typ = CalcProperty.Types.RegexById;
            p.Expression = "SP\\d\\w+";
            // The pattern matches SP1ABC first and SP2XYZ second. The expected value is the second
            // match, and Position is still 1.
            Assert.Equal("SP2XYZ", line.GetString(p));

            p.Typ = CalcProperty.Types.RegexByName;
            p.Expression = "CW +(?<Call>\\w+)";
            // The named group Call supplies the value; when the pattern finds no match, the result
            // is empty.
            Assert.Equal("SP1ABC", line.GetString(p));
            p.Expression = "SSB (?<Call>\\w+)";
            Assert.Equal(string.Empty, line.GetString(p));
        }
    }
}
