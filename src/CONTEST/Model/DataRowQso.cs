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

        public override int GetHashCode()
        {
            var result = 2;
            foreach (var n0 in Config.Included.Keys)
            {
                var n = n0;

                if (SwitchCall && n == "Call")
                {
                    n = "OwnCall";
                }

                if (Row.Table.Columns.Contains(n))
                {
                    switch (Row.Table.Columns[n].DataType.ToString())
                    {
                        case "System.Int32":
                            result *= (int)Row[n];
                            break;
                        case "System.String":
                            result *= Row[n].ToString().GetHashCode();
                            break;
                    }
                }
            }

            return result;
        }

        public override bool Equals(object obj)
        {
            var r = (DataRowQso)obj;
            DataRow @row = r.Row;

            foreach (var n0 in Config.Included.Keys)
            {
                var n = n0;
                if (r.SwitchCall && n == "Call")
                {
                    n = "OwnCall";
                }

                if (!Row.Table.Columns.Contains(n))
                {
                    continue;
                }

                if (@row.Table.Columns[n].DataType == typeof(DateTime))
                {
                    continue;
                }

                if (!@row[n0].Equals(Row[n]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
