/*
 * Holds the QSO rows read from one or more log files. For each QSO it keeps a duplicate link
 * (DupeId), a link to the matching QSO in the other station's log (CorrId), and whole minutes
 * since the first QSO read (TimeM). XsdSchema or SchemaPath must be set first; this builds the
 * tables, resets all state and hooks the Qso row events. ReadLog splits each tagged line into rows
 * and indexes every QSO under its OwnCall in a dupe index and a CQ index of DataRowQso keys.
 * RowChanging only queues new DupeId and TimeM values, and RowChanged writes them with the
 * handlers switched off.
 */
namespace CONTEST.Model
{
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CONTEST.Utilities;
using Infragistics.Win.UltraWinGrid.ExcelExport;

public class ContestDataSet : DataSet
{
    /// <summary>
    /// Rows created from each log file, keyed by the path given to ReadLog, so a reread can delete
    /// exactly those rows.
    /// </summary>
    private readonly Dictionary<string, List<DataRow>> reports = new Dictionary<string, List<DataRow>>();

    /// <summary>
    /// Non-QSO lines of each log, written back first by SaveLog. Its keys decide which files
    /// SaveLogs writes.
    /// </summary>
    private readonly Dictionary<string, StringBuilder> headers = new Dictionary<string, StringBuilder>();

    /// <summary>
    /// Index entries keyed by the row's Id. They are used to rebuild the indexes after a reread and
    /// to find rows for RowChanged to update.
    /// </summary>
    private readonly Dictionary<int, DataRowQso> Total = new Dictionary<int, DataRowQso>();

    /// <summary>
    /// Pending DupeId values, as row Id -&gt; Id of the latest earlier duplicate. SetDupe fills it
    /// and RowChanged applies it.
    /// </summary>
    private readonly Dictionary<int, int> NewDupeId = new Dictionary<int, int>();

    /// <summary>
    /// Pending TimeM values keyed by row Id, recorded when Time is edited.
    /// </summary>
    private readonly Dictionary<int, int> TimeMChanges = new Dictionary<int, int>();

    /// <summary>
    /// en-US with "-" as date separator, so a "/" in a Format pattern reads and writes a dash.
    /// </summary>
    private readonly CultureInfo Ci = new CultureInfo("en-US");

    /// <summary>
    /// Time of the first QSO added since the schema was set. TimeM counts minutes from it.
    /// </summary>
    private DateTime? t0;

    private int _dupeTime;

    /// <summary>
    /// Keyed "&lt;OwnCall&gt;:Dupe" and "&lt;OwnCall&gt;:CQ".
    /// </summary>
    private Dictionary<string, LogIndex> Indexes = new Dictionary<string, LogIndex>();

    private IndexConfig cqConfig = new IndexConfig(false, 0, true, false);

    private IndexConfig dupeConfig = new IndexConfig(true, 0, true, false);

    /// <summary>
    /// Set while this class writes DupeId or TimeM itself, so those writes do not re-enter the row
    /// handlers.
    /// </summary>
    private bool DisableHandlers;

    public ContestDataSet()
    {
        Ci.DateTimeFormat.DateSeparator = "-";
    }

    public int DupeTime
    {
        get
        {
            return _dupeTime;
        }

        set
        {
            // QSOs already added keep the DataRowQso built with the old config, even when a reread
            // rebuilds the indexes. Only QSOs read afterwards use the new value.
            dupeConfig = new IndexConfig(true, value, true, false);
            _dupeTime = value;
        }
    }

    public string XsdSchema
    {
        set
        {
            lock (this)
            {
                // Handlers are detached before ReadXmlSchema and attached again afterwards, so
                // loading and clearing start no QSO bookkeeping. The caches are emptied because
                // their rows and Ids no longer apply.
                if (Tables.Contains("Qso"))
                {
                    Tables["Qso"].RowChanging -= this.ContestDataSet_RowChanging;
                    Tables["Qso"].RowChanged -= this.ContestDataSet_RowChanged;
                }

                ReadXmlSchema(new StringReader(value));

                reports.Clear();
                Total.Clear();
                TimeMChanges.Clear();
                Indexes.Clear();
                NewDupeId.Clear();
                headers.Clear();
                t0 = null;
                Clear();

                if (Tables.Contains("Qso"))
                {
                    Tables["Qso"].RowChanging += this.ContestDataSet_RowChanging;
                    Tables["Qso"].RowChanged += this.ContestDataSet_RowChanged;
                }
            }
        }
    }

    public string SchemaPath
    {
        set
        {
            using (var f = new StreamReader(value))
            {
                XsdSchema = f.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// Applies what RowChanging queued: first this row's own DupeId, then DupeId for other rows
    /// found through Total, then TimeM values. DisableHandlers is set so these writes queue no new
    /// work.
    /// </summary>
    private void ContestDataSet_RowChanged(object sender, DataRowChangeEventArgs e)
    {
        if (DisableHandlers)
        {
            return;
        }

        var id = (int)e.Row["Id"];
        if (NewDupeId.ContainsKey(id))
        {
            var newDupe = NewDupeId[id];
            NewDupeId.Remove(id);
            var wasDupe = e.Row;

            DisableHandlers = true;
            wasDupe["DupeId"] = newDupe;
            DisableHandlers = false;

        }

        DisableHandlers = true;
        foreach (var i in NewDupeId.Keys)
        {
            var val = NewDupeId[i];
            var newDupe = Total[i].Row;
            newDupe["DupeId"] = val;
        }

        NewDupeId.Clear();

        foreach (var i in TimeMChanges.Keys)
        {
            var val = TimeMChanges[i];
            var newTimeM = Total[i].Row;
            newTimeM["TimeM"] = val;
        }

        TimeMChanges.Clear();

        DisableHandlers = false;
    }

    /// <summary>
    /// Only queues work. A changed CorrId re-evaluates duplicates for this row and for its parent
    /// in the CQ relation. A changed Time records the new TimeM; with t0 at 10:00, a Time of
    /// 10:12:50 gives 12. An added row runs SetDupe, which needs the row's Id already in Total.
    /// </summary>
    private void ContestDataSet_RowChanging(object sender, DataRowChangeEventArgs e)
    {
        if (DisableHandlers)
        {
            return;
        }

        if (e.Action == DataRowAction.Change && e.Row.HasVersion(DataRowVersion.Proposed))
        {
            if (e.Row["CorrId", DataRowVersion.Proposed].ToString() != e.Row["CorrId", DataRowVersion.Current].ToString())
            {
                SetDupe(e.Row);
                SetDupe(e.Row.GetParentRow("CQ"));
            }

            if (e.Row["Time", DataRowVersion.Proposed].ToString() != e.Row["Time", DataRowVersion.Current].ToString())
            {
                var id = (int)e.Row["Id"];
                if (TimeMChanges.ContainsKey(id))
                {
                    TimeMChanges[id] = (int)((DateTime)e.Row["Time", DataRowVersion.Proposed] - t0.Value).TotalMinutes;
                }
                else
                {
                    TimeMChanges.Add(id, (int)((DateTime)e.Row["Time", DataRowVersion.Proposed] - t0.Value).TotalMinutes);
                }
            }
        }

        if (e.Action == DataRowAction.Add)
        {
            SetDupe(e.Row);
        }
    }

    /// <summary>
    /// Looks the row's QSO up in its OwnCall's dupe index. Among matches that have a row, another
    /// Id, a Time no later than this one and an empty Status, it keeps the highest Id, so earlier
    /// matches 5 and 9 queue DupeId 9. With no such match nothing is queued and DupeId keeps its
    /// value.
    /// </summary>
    private void SetDupe(DataRow row)
    {
        if (row == null || !this.Total.ContainsKey((int)row["Id"]))
        {
            return;
        }

        var rowQso = this.Total[(int)row["Id"]];

        var dupeIndexName = string.Format("{0}:Dupe", row["OwnCall"]);

        foreach (var r in this.Indexes[dupeIndexName][rowQso])
        {
            if ((r.Row != null) && !r.Row["Id"].Equals(rowQso.Row["Id"]) && (DateTime)r.Row["Time"] <= (DateTime)rowQso.Row["Time"] && r.Row["Status"].ToString() == string.Empty)
            {
                //Dupe
                if (NewDupeId.ContainsKey((int)row["Id"]))
                {
                    if (NewDupeId[(int)row["Id"]] < (int)r.Row["Id"])
                    {
                        NewDupeId[(int)row["Id"]] = (int)r.Row["Id"];
                    }
                }
                else
                {
                    NewDupeId.Add((int)row["Id"], (int)r.Row["Id"]);
                }
            }
        }
    }

    public void ReadLog(string file, Dictionary<string, Dictionary<string, List<CalcProperty>>> mapper, Encoding encoding)
    {
        lock (this)
        {
            // Rereading a file first drops its QSOs from Total, deletes its rows and rebuilds both
            // indexes from the remaining QSOs.
            if (reports.ContainsKey(file))
            {
                foreach (var row in reports[file].Where(r => r.Table.TableName == "Qso"))
                {
                    Total.Remove((int)row["Id"]);
                }

                ClearReport(reports[file], Path.GetFileNameWithoutExtension(file).ToUpper());
                Indexes.Clear();
                foreach (var qso in Total.Values)
                {
                    AddToIndexes(qso);
                }
            }

            reports[file] = new List<DataRow>();
            headers[file] = new StringBuilder();

            // A line matching no tag goes to the header, except END-OF-LOG:, which SaveLog writes
            // itself. The first tag in dictionary order that the line starts with is used.
            foreach (var line in File.ReadAllLines(file, encoding))
            {
                var tag = mapper.Keys.FirstOrDefault(line.StartsWith);
                if (tag == null)
                {
                    if (!line.StartsWith("END-OF-LOG:"))
                    {
                        headers[file].AppendLine(line);
                    }

                    continue;
                }

                // One reader per line caches its split fields for all properties. last holds the
                // row just made for each table, so a table listed after its parent under the same
                // tag gets the parent's key through CheckRelations.
                var reader = new CsvDataReader(line);
                var last = new Dictionary<string, DataRow>();
                foreach (var table in mapper[tag].Keys)
                {
                    var t = Tables[table];
                    var values = new object[t.Columns.Count];
                    foreach (var p in mapper[tag][table])
                    {
                        var c = t.Columns[p.Name];
                        // Calculated columns take no text from the line, and empty text leaves the
                        // slot null. A DateTime column with a Format is parsed exactly; other
                        // values are converted with Ci, and a bad value throws out of ReadLog.
                        var value = p.Typ == CalcProperty.Types.Calculated ? string.Empty : reader.GetString(p).Trim();
                        if (value.Length > 0)
                        {
                            values[c.Ordinal] = c.DataType == typeof(DateTime) && !string.IsNullOrEmpty(p.Format)
                                ? DateTime.ParseExact(value, p.Format, Ci)
                                : Convert.ChangeType(value, c.DataType, Ci);
                        }
                    }

                    CheckRelations(t, values, last);
                    // A row whose non-auto-increment primary key is still null is skipped and is
                    // not recorded in last.
                    if (!CheckPrimaryKey(t, values))
                    {
                        continue;
                    }

                    var row = t.NewRow();
                    row.ItemArray = values;
                    if (table == "Qso")
                    {
                        AddQso(row);
                    }
                    else
                    {
                        t.Rows.Add(row);
                    }

                    reports[file].Add(row);
                    last[table] = row;
                }
            }
        }
    }

    /// <summary>
    /// TimeM is truncated whole minutes from t0, so t0 10:00:00 and Time 10:07:40 give 7. The QSO
    /// goes into Total and the indexes before the row is added, because adding raises RowChanging,
    /// and its SetDupe needs both.
    /// </summary>
    private void AddQso(DataRow row)
    {
        var time = (DateTime)row["Time"];
        t0 = t0 ?? time;
        row["TimeM"] = (int)(time - t0.Value).TotalMinutes;

        var qso = new DataRowQso(row, false, RowConfig(dupeConfig));
        Total.Add((int)row["Id"], qso);
        AddToIndexes(qso);
        row.Table.Rows.Add(row);

        // Searches the CQ index of the station this QSO worked, using a switched-call key so this
        // Call is matched against their OwnCall. The first unlinked result is then linked both
        // ways through CorrId, and each CorrId write passes through the row handlers.
        var worked = string.Format("{0}:CQ", row["Call"]);
        if (!Indexes.ContainsKey(worked))
        {
            return;
        }

        foreach (var other in Indexes[worked][new DataRowQso(row, true, RowConfig(cqConfig))])
        {
            if (other.Row["CorrId"] == DBNull.Value)
            {
                row["CorrId"] = other.Row["Id"];
                other.Row["CorrId"] = row["Id"];
                break;
            }
        }
    }

    private void AddToIndexes(DataRowQso qso)
    {
        AddToIndex(string.Format("{0}:Dupe", qso.Row["OwnCall"]), qso);
        AddToIndex(string.Format("{0}:CQ", qso.Row["OwnCall"]), new DataRowQso(qso.Row, false, RowConfig(cqConfig)));
    }

    private void AddToIndex(string name, DataRowQso qso)
    {
        if (!Indexes.ContainsKey(name))
        {
            Indexes.Add(name, new LogIndex());
        }

        Indexes[name].Add(qso);
    }

    /// <summary>
    /// Lists the key columns in Time, Call, Band order for the flags that are set, and passes the
    /// time delta on.
    /// </summary>
    private static DataRowIndexConfig RowConfig(IndexConfig config)
    {
        var keys = new List<string>();
        if (config.Time)
        {
            keys.Add("Time");
        }

        if (config.Call)
        {
            keys.Add("Call");
        }

        if (config.Band)
        {
            keys.Add("Band");
        }

        return new DataRowIndexConfig(config.TimeDelta, keys.ToArray());
    }

    /// <summary>
    /// Walks backward so rows added later, such as child rows made after their parent on a line,
    /// are deleted before earlier rows. A live CQ parent has its CorrId cleared first.
    /// AcceptChanges then removes the deleted rows.
    /// </summary>
    public void ClearReport(List<DataRow> r, string call)
    {
        for (var i = r.Count - 1; i >= 0; i--)
        {
            var row = r[i];
            var res = row.GetParentRows("CQ");

            if (res.Length > 0 && res[0].RowState != DataRowState.Deleted && res[0].RowState != DataRowState.Detached)
            {
                res[0]["CorrId"] = DBNull.Value;
            }

            row.Delete();
        }

        r.Clear();

        AcceptChanges();
    }

    private bool CheckPrimaryKey(DataTable t, object[] row)
    {
        foreach (DataColumn c in t.PrimaryKey)
        {
            if (!c.AutoIncrement && row[c.Ordinal] == null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// For each parent relation, copies the key columns of the last row made for the parent table
    /// into the matching child slots. With no parent row from this line, the slot keeps its value.
    /// </summary>
    private void CheckRelations(DataTable t, object[] row, Dictionary<string, DataRow> last)
    {
        foreach (DataRelation r in t.ParentRelations)
        {
            for (var i = 0; i < r.ChildColumns.Length; i++)
            {
                var child = r.ChildColumns[i];
                var parent = r.ParentColumns[i];
                if (last.ContainsKey(r.ParentTable.TableName))
                {
                    row[child.Ordinal] = last[r.ParentTable.TableName][parent];
                }
            }
        }
    }

    public void SaveLogs(string path, Encoding encoding)
    {
        foreach (var file in headers.Keys)
        {
            SaveLog(path, file, encoding);
        }
    }

    /// <summary>
    /// Writes &lt;name&gt;.chk into path: the saved header, one tab-separated "QSO: " line per
    /// current row whose OwnCall is the upper-cased file name, and END-OF-LOG:. For x.log the
    /// filter is OwnCall = 'X'. Hidden columns are left out, and a DateTime column with a non-empty
    /// Format is written with it.
    /// </summary>
    private void SaveLog(string path, string file, Encoding encoding)
    {
        var name = Path.GetFileName(file);
        var source = Path.Combine(path, Path.ChangeExtension(name, ".chk"));
        using (var f = new FileStream(source, FileMode.Create))
        {
            using (var w = new StreamWriter(f, encoding))
            {
                w.Write(headers[file].ToString());
                // Quotes in the name are doubled so the filter keeps a single string literal.
                var filter = string.Format("OwnCall = '{0}'", Path.GetFileNameWithoutExtension(file).ToUpper().Replace("'", "''"));
                var dv = new DataView(this.Tables["QSO"], filter, string.Empty, DataViewRowState.CurrentRows);
                for (var i = 0; i < dv.Count; i++)
                {
                    w.Write("QSO: ");
                    var row = dv[i];
                    for (var c = 0; c < dv.Table.Columns.Count; c++)
                    {
                        if (dv.Table.Columns[c].ExtendedProperties.ContainsKey("Hidden"))
                        {
                            continue;
                        }

                        var value = row[c].ToString();
                        if (dv.Table.Columns[c].ExtendedProperties.ContainsKey("Format")
                            && dv.Table.Columns[c].DataType == typeof(DateTime)
                            && !string.IsNullOrEmpty(dv.Table.Columns[c].ExtendedProperties["Format"].ToString()))
                        {
                            value = ((DateTime)row[c]).ToString(dv.Table.Columns[c].ExtendedProperties["Format"].ToString(), Ci);
                        }

                        w.Write(string.Format("\t{0}", value));
                    }

                    w.WriteLine();
                }

                w.WriteLine("END-OF-LOG:");
            }
        }

    }
}
}
