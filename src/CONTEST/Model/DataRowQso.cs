/*
 * Key wrapper that compares a DataRow by the key columns in its config, used both as an entry and
 * as a lookup key in the per-call indexes. With SwitchCall, the Call key reads the row's OwnCall,
 * so a QSO can be matched against the log of the station it worked.
 */
namespace CONTEST.Model
{
    using System;
    using System.Data;

    public class DataRowQso
    {
        public readonly DataRow Row;

        private readonly DataRowIndexConfig Config;
        private readonly bool SwitchCall;

        public DataRowQso(DataRow row, bool switchCall, DataRowIndexConfig cfg)
        {
            Row = row;
            Config = cfg;
            SwitchCall = switchCall;
        }

        /// <summary>
        /// Starts at 2 and multiplies in Int32 values and string hash codes. Columns of other
        /// types, DateTime among them, add nothing, and an Int32 of 0 makes the hash 0.
        /// </summary>
        public override int GetHashCode()
        {
            var result = 2;
            foreach (var key in Config.Included.Keys)
            {
                var column = key;

                if (SwitchCall && column == "Call")
                {
                    column = "OwnCall";
                }

                if (Row.Table.Columns.Contains(column))
                {
                    switch (Row.Table.Columns[column].DataType.ToString())
                    {
                        case "System.Int32":
                            result *= (int)Row[column];
                            break;
                        case "System.String":
                            result *= Row[column].ToString().GetHashCode();
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// When other has SwitchCall, other's Call is compared with this row's OwnCall. DateTime
        /// columns and columns missing from this table are skipped, and obj must be a DataRowQso.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = (DataRowQso)obj;
            DataRow otherRow = other.Row;

            foreach (var key in Config.Included.Keys)
            {
                var column = key;
                if (other.SwitchCall && column == "Call")
                {
                    column = "OwnCall";
                }

                if (!Row.Table.Columns.Contains(column))
                {
                    continue;
                }

                if (otherRow.Table.Columns[column].DataType == typeof(DateTime))
                {
                    continue;
                }

                if (!otherRow[key].Equals(Row[column]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
